// Stand-in for the Excel interop assembly (Microsoft.Office.Interop.Excel), at compile time only:
// Excel is a host program that is not here. It holds what the Excel printer program (JALLAVIK_Excel_Print) and the agent use.
// Application is a COM class as in the real interop, so creating it goes through COM activation
// and fails there when Excel is missing (on Mono, which has no COM, the process ends there).
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    [ComImport, Guid("2D309E24-072B-4B0C-9A8C-8CE67F9C727A"), CoClass(typeof(ApplicationClass))]
    public interface Application
    {
        bool Visible { get; set; }
        string Version { get; }
        Workbooks Workbooks { get; }
        void Quit();
    }

    // The class id the Excel printer program creates Excel by.
    [ComImport, Guid("00024500-0000-0000-C000-000000000046")]
    public class ApplicationClass
    {
    }

    [ComImport, Guid("A4948E92-9561-4778-8575-C468633AE3CE")]
    public interface Workbooks
    {
        Workbook Open(string fileName, object option2, object option3, object option4, object option5,
            object option6, object option7, object option8, object option9, object option10,
            object option11, object option12, object option13, object option14, object option15);
    }

    [ComImport, Guid("63254B8D-E594-40E9-9BFF-09205DFC440D")]
    public interface Workbook
    {
        void PrintOutEx(object from, object to, object copies, object collate, object prActCopy,
            object preview, object activePrinter, object printToFile, object prToFileName);
        void Close(object saveChanges, object option2, object option3);
    }
}
