using System;
using System.Windows.Forms;

namespace JALLAVIK_PowerPoint03_Print
{
    static class Program
    {
        // Started by the agent as: "<document path>" <copies>.
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new PowerPoint03Print(args[0], Int32.Parse(args[1])));
        }
    }
}
