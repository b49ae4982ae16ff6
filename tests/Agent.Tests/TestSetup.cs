using Microsoft.Win32;
using Utilities;
using Xunit;

// The tests share the current user's registry (under Mono, files under $HOME; the README runs
// them with a temporary HOME), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AgentTests
{
    static class TestSetup
    {
        public const string SettingsKey = "Software\\\\Obrefen\\\\Obrefen PrintBack";

        /// <summary>
        /// A settings manager on a fresh profile: the key is removed first, so the first-run
        /// defaults are written again.
        /// </summary>
        public static SafeDataManager FreshSettings(out UtilitiesManager utilities)
        {
            Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false);
            utilities = new UtilitiesManager(System.IO.Path.GetTempPath() + "AgentTestLogs", "\\tests.log");
            return new SafeDataManager(utilities);
        }
    }
}
