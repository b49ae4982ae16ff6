/*
 * Adds the given instance ID to the shared shutDownList kept by DLL.
 */
namespace DebenuPDFLibraryDLL0913
{
    partial class DLL
    {
        public void RegisterForShutdown(int instanceID)
        {
            shutDownList.Add(instanceID);
        }
    }
}
