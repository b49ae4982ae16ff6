// Stand-in for the Word interop assembly (Microsoft.Office.Interop.Word), at compile time only:
// Word is a host program that is not here. It holds what the Word printer program (JALLAVIK_Word_Print) and the agent use.
// Application is a COM class as in the real interop, so creating it goes through COM activation
// and fails there when Word is missing (on Mono, which has no COM, the process ends there).
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    [ComImport, Guid("B1621A84-32F6-4C1E-A834-0E273E224E86"), CoClass(typeof(ApplicationClass))]
    public interface Application : _Application
    {
    }

    [ComImport, Guid("E8A470BA-EA0F-40FC-BD5B-67CBCE8E588C")]
    public interface _Application
    {
        bool Visible { get; set; }
        string Version { get; }
        Documents Documents { get; }
        void Quit(ref object saveChanges, ref object option2, ref object option3);
    }

    // The class id the Word printer program creates Word by.
    [ComImport, Guid("000209FF-0000-0000-C000-000000000046")]
    public class ApplicationClass
    {
    }

    [ComImport, Guid("CABFA344-0451-448D-957B-9633D2B08B2B")]
    public interface Documents
    {
        Document Open(ref object fileName, ref object option2, ref object readOnly, ref object option4,
            ref object option5, ref object option6, ref object option7, ref object option8,
            ref object option9, ref object option10, ref object option11, ref object option12,
            ref object option13, ref object option14, ref object option15, ref object option16);
    }

    [ComImport, Guid("4ECE403F-F00E-4EC8-A960-2A3A259BC981")]
    public interface Document : _Document
    {
    }

    [ComImport, Guid("53BA3886-B6C0-4655-80CF-B542AEBC5516")]
    public interface _Document
    {
        Sections Sections { get; }
        void PrintOut(ref object background, ref object appendToFile, ref object range, ref object fromPage,
            ref object toPage, ref object item, ref object printWhat, ref object copies, ref object pages,
            ref object pageType, ref object collate, ref object activePrinter, ref object printToFile,
            ref object pageScaling, ref object manualDuplex, ref object option16, ref object isStrict,
            ref object zoom);
        void Close(ref object saveChanges, ref object option2, ref object option3);
    }

    [ComImport, Guid("8524C0FB-4034-41A0-8F76-440BBEE04EE2")]
    public interface Sections : IEnumerable
    {
    }

    [ComImport, Guid("7EE740A0-5219-40D6-AD8B-1C2CE28F603C")]
    public interface Section
    {
        PageSetup PageSetup { get; }
    }

    [ComImport, Guid("FE077160-9F9E-43A9-ACDF-5D8AA7BA5058")]
    public interface PageSetup
    {
        float TopMargin { get; }
        float BottomMargin { get; }
        float LeftMargin { get; }
        float RightMargin { get; }
        float PageWidth { get; }
        float PageHeight { get; }
    }

    public enum WdPrintOutRange
    {
        wdPrintAllDocument = 0
    }

    public enum WdPrintOutItem
    {
        wdPrintDocumentContent = 0
    }

    public enum WdPrintOutPages
    {
        wdPrintAllPages = 0
    }

    public enum WdSaveOptions
    {
        wdDoNotSaveChanges = 0
    }
}
