// Stand-in for the PowerPoint interop assembly (Microsoft.Office.Interop.PowerPoint), at compile
// time only: PowerPoint is a host program that is not here. It holds what the PowerPoint printer
// programs (JALLAVIK_PowerPoint03_Print, JALLAVIK_PowerPoint_Print) and the agent use. Application is a COM class as in the real interop, so creating it goes
// through COM activation and fails there when PowerPoint is missing (on Mono, which has no COM,
// the process ends there).
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    [ComImport, Guid("801E4DF2-26B5-4F5E-A8F4-0F8588599865"), CoClass(typeof(ApplicationClass))]
    public interface Application
    {
        PpWindowState WindowState { get; set; }
        string Version { get; }
        Presentations Presentations { get; }
        void Quit();
    }

    // The class id the PowerPoint printer programs create PowerPoint by.
    [ComImport, Guid("91493441-5A91-11CF-8700-00AA0060263B")]
    public class ApplicationClass
    {
    }

    [ComImport, Guid("A7C5EFC8-EDCB-4E43-8F34-8EEFCFAB0B20")]
    public interface Presentations
    {
        Presentation Open(string fileName, MsoTriState readOnly, MsoTriState option3, MsoTriState option4);
    }

    [ComImport, Guid("E23C45D2-7171-49CA-91B8-62A3C7209554")]
    public interface Presentation : _Presentation
    {
    }

    [ComImport, Guid("193782E2-241C-43CF-9632-78DDAB926FD0")]
    public interface _Presentation
    {
        Slides Slides { get; }
        void PrintOut(int fromPage, int toPage, string printToFileName, int copies, MsoTriState option5);
        void Close();
    }

    [ComImport, Guid("01D46C03-D999-4FB8-9C4D-E8975F3A0EEC")]
    public interface Slides
    {
        int Count { get; }
    }

    public enum PpWindowState
    {
        ppWindowMinimized = 2
    }
}
