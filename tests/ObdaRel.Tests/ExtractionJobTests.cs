/*
 * Runs the program's extraction modes against a temporary package and checks what ends up in the
 * drivers folder and in the log. Each test builds a package whose mup.xml has two device groups,
 * then calls Extract with the silent switch, the log and payload folders, a drivers path and an
 * option. It then checks the exit code and the files left behind. The package never creates the
 * payload folder itself, so a test that needs it makes its subfolders first.
 */
using System.IO;
using Xunit;

namespace ObdaRel.Tests
{
    public class ExtractionJobTests
    {
        /// <summary>
        /// Two empty device groups, 17763 and 19041; the dch test expects one copied folder per
        /// build number, named after it.
        /// </summary>
        private const string Groups = "<devicegroup buildNumber=\"17763\" /><devicegroup buildNumber=\"19041\" />";

        /// <summary>
        /// Returns the program's exit code. The payload switch always points at Root/payload,
        /// whether or not it exists, and option is passed as a bare last argument.
        /// </summary>
        private static int Extract(TestPackage package, string drivers, string option)
        {
            return package.Run("/s", "/log=" + package.LogFolder, "/payload=" + Path.Combine(package.Root, "payload"), "/drivers=" + drivers, option);
        }

        /// <summary>
        /// A payload folder's subfolders, as ObdaRel joins them with "\".
        /// </summary>
        private static string Sub(string folder, string name)
        {
            // Where backslash is not a directory separator, as under mono on Unix, the result is
            // one entry name such as payload\19041 beside payload, so tests must build paths this
            // same way to meet the program's files.
            return folder + "\\" + name;
        }

        [Fact]
        public void DchCopiesEachDeviceGroupAndTheAppxFolder()
        {
            using (TestPackage package = new TestPackage(TestPackage.Mup("Audio", Groups)))
            {
                string payload = Path.Combine(package.Root, "payload");
                string drivers = Path.Combine(package.Root, "drivers");
                foreach (string name in new[] { "17763", "19041", "Appx" })
                {
                    // Each source holds a nested folder, so the check below proves the copy is
                    // recursive; the file text is its folder name, so a mix-up between groups
                    // would show.
                    Directory.CreateDirectory(Path.Combine(Sub(payload, name), "sub"));
                    File.WriteAllText(Path.Combine(Sub(payload, name), "sub", "file.txt"), name);
                }

                // Appx is copied along with the two build folders, and 0 means the run succeeded.
                Assert.Equal(0, Extract(package, drivers, "dch"));
                foreach (string name in new[] { "17763", "19041", "Appx" })
                    Assert.Equal(name, File.ReadAllText(Path.Combine(Sub(drivers, name), "sub", "file.txt")));
            }
        }

        [Fact]
        public void DchLegacyMovesWhatTheDriversFolderHoldsUnderLegacyAndPassesOverAMissingOne()
        {
            using (TestPackage package = new TestPackage(TestPackage.Mup("Audio", Groups)))
            {
                string drivers = Path.Combine(package.Root, "drivers");
                // This first run happens before the drivers folder exists and must still exit with
                // 0.
                Assert.Equal(0, Extract(package, drivers, "dch_legacy"));
                Directory.CreateDirectory(drivers);
                File.WriteAllText(Path.Combine(drivers, "old.inf"), "old");

                Assert.Equal(0, Extract(package, drivers, "dch_legacy"));
                Assert.Equal("old", File.ReadAllText(Path.Combine(Sub(drivers, "Legacy"), "old.inf")));
                // The original is gone, so existing content is moved under Legacy rather than
                // copied.
                Assert.False(File.Exists(Path.Combine(drivers, "old.inf")));
            }
        }

        [Fact]
        public void EmptyDriversPathIsRefused()
        {
            using (TestPackage package = new TestPackage(TestPackage.Mup("Audio", Groups)))
            {
                // An empty drivers value ends with exit code 1 and the validation message in the
                // log file.
                Assert.Equal(1, Extract(package, string.Empty, "dch"));
                Assert.Contains("Path validation failed with error: Path cannot be empty for driversPath.", package.Log);
            }
        }
    }
}
