// Stand-in for the Office shared types (Microsoft.Office.Core), at compile time only: Office is a
// host program that is not here. It holds what the PowerPoint printer programs (009, 010) use.
namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0
    }
}
