using System;
using System.Windows.Forms;
using Utilities;

namespace ZenviBex
{ 
    static class AgentMain
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main( string[] args = null )
        {
            // args[0] will be 0 or 1: start silent or normal
            int initialView = 0;
            // The runtime passes an empty array, not null, when there are no arguments. args[0]
            // then throws and the catch keeps initialView at 0.
            if ( args != null )
            {
                try
                {
                    // A non-numeric argument also leaves the silent start (0).
                    initialView = Int32.Parse( args[0] );
                }
                catch ( Exception e )
                {
                    e.HelpLink = "";
                }
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault( false );

            Application.Run( new Obrefen_Express_Print_Agent( initialView ) );
        }
    }
}
