// Stand-in for the Office shared types (Microsoft.Office.Core), at compile time only: Office is a
// host program that is not here. It holds what the PowerPoint printer programs (JALLAVIK_PowerPoint03_Print, JALLAVIK_PowerPoint_Print) use.
namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0
    }
}
