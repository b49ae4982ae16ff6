/*
 * Two-value enum that tells a file apart from a folder.
 */
namespace ZenviBex
{
    public enum BoxDeleteType
    {
        File,
        Folder
    };
}
