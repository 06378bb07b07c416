/*
 * Exercises a full driver install run: argument checks, choosing the device group for the OS
 * build, pre- and post-installer scripts, INF installation and rollback. DriverPackage builds an
 * audio package with groups 17763 and 19041, but writes only the 19041 INFs. It also writes two
 * scripts whose exit codes the test picks. Most tests then call Install and read the exit code,
 * the log and the driver store. The exit codes seen here are 0 for success, 1 for failure and 2
 * when a reboot is needed.
 */
using System.IO;
using Xunit;

namespace ObdaRel.Tests
{
    public class InstallJobTests
    {
        /// <summary>
        /// The 17763 group's INF is never written to disk; with the machine at 19045, group 19041
        /// is chosen and 17763 is not touched.
        /// </summary>
        private const string DriverGroups =
            "<devicegroup buildNumber=\"17763\"><inf type=\"base\" path=\"17763/old.inf\" /></devicegroup>"
            + "<devicegroup buildNumber=\"19041\"><inf type=\"base\" path=\"19041/base/audio.inf\" />"
            + "<inf type=\"extension\" path=\"19041/ext/audioext.inf\" /></devicegroup>";

        /// <summary>
        /// more adds elements ahead of the content node. preExit and postExit become the scripts'
        /// exit codes, which the installer definitions name SUCCESS for 0 and ERROR for 1.
        /// </summary>
        private static TestPackage DriverPackage(string more = "", int preExit = 0, int postExit = 0)
        {
            return new TestPackage(TestPackage.Mup("Audio", DriverGroups, more
                    + TestPackage.Installer("PreInstall", "pre.sh") + TestPackage.Installer("PostInstall", "post.sh")))
                .With("19041/base/audio.inf").With("19041/ext/audioext.inf")
                .WithScript("pre.sh", preExit).WithScript("post.sh", postExit);
        }

        [Fact]
        public void TooFewArgumentsPrintTheUsage()
        {
            using (TestPackage package = DriverPackage())
            {
                // Without a base build number the run prints usage to standard output and exits 1.
                // It writes no log file, so Log is empty.
                Assert.Equal(1, package.Run("/s", "/log=" + package.LogFolder));
                Assert.Contains("Usage: ObdaRel.exe /s /log=logfilepath baseosbuildnumber", package.Output);
                Assert.Equal(string.Empty, package.Log);
            }
        }

        [Fact]
        public void DriverPackageRunsEachStepAndInstallsTheClosestDeviceGroup()
        {
            using (TestPackage package = DriverPackage())
            {
                Assert.Equal(0, package.Install());
                // The base INF is stored before the extension INF.
                Assert.Equal(new[] { "19041/base/audio.inf", "19041/ext/audioext.inf" }, package.StoredDrivers);
                string log = package.Log;
                Assert.Contains("Applicable Build Number: 19041", log);
                Assert.Contains("Preinstaller install status: SUCCESS", log);
                Assert.Contains("Overall INF installations Passed", log);
                Assert.Contains("Postinstaller install status: SUCCESS", log);
                Assert.Contains("ObdaRel: Overall installation is successful.", log);
            }
        }

        [Fact]
        public void BaseBuildThatMupDoesNotHaveIsRefused()
        {
            using (TestPackage package = DriverPackage())
            {
                // 17134 differs from the mup's baseOSBuildNumber of 16299, so validation fails
                // with exit 1 before any driver is stored.
                Assert.Equal(1, package.Run("/s", "/log=" + package.LogFolder, "17134"));
                Assert.Contains("The base OS build number provided is invalid", package.Output);
                Assert.Contains("Command line parameter validation failed", package.Log);
                Assert.Empty(package.StoredDrivers);
            }
        }

        [Fact]
        public void FailingPreInstallerStopsBeforeTheDrivers()
        {
            using (TestPackage package = DriverPackage(preExit: 1))
            {
                // The preinstaller's exit 1 maps to ERROR, and the run stops with 1 before
                // installing any INF.
                Assert.Equal(1, package.Install());
                Assert.Contains("Preinstaller installations is failed. Error message:ERROR", package.Log);
                Assert.Empty(package.StoredDrivers);
            }
        }

        [Fact]
        public void HelpersWritingMoreThanAPipeHoldsDoNotHangTheInstall()
        {
            // Each script writes 200000 bytes to its output, more than a typical pipe buffer. A
            // run that waited for the helper without reading its output would block until
            // TestPackage's one-minute limit and return -1.
            using (TestPackage package = DriverPackage().WithScript("pre.sh", 0, 200000).WithScript("post.sh", 0, 200000))
            {
                Assert.Equal(0, package.Install());
                Assert.Contains("Postinstaller install status: SUCCESS", package.Log);
            }
        }

        [Fact]
        public void InfAskingForRebootEndsWithExitTwo()
        {
            // This overwrites the extension INF with a DefaultInstall section holding Reboot, and
            // the run reports the needed reboot as exit code 2.
            using (TestPackage package = DriverPackage().With("19041/ext/audioext.inf", "[Version]\n[DefaultInstall]\nReboot\n"))
            {
                Assert.Equal(2, package.Install());
                Assert.Contains("need reboot to complete", package.Log);
            }
        }

        /// <summary>
        /// Either the infdirinstall flag in mup.xml or the /arm switch makes the run stage the
        /// whole package folder as one entry instead of per INF.
        /// </summary>
        [Theory]
        [InlineData("<infdirinstall>true</infdirinstall>", "")]
        [InlineData("", "/arm")]
        public void DirFlagOrArmStagesTheWholePackageFolder(string more, string arm)
        {
            using (TestPackage package = DriverPackage(more))
            {
                Assert.Equal(0, package.Install(arm));
                // The store then holds a single line: the package folder, a tab and 64.
                Assert.Equal(package.Folder + "\t64\n", File.ReadAllText(package.DriverStore));
                Assert.Contains("Overall INF Pre-installations Passed", package.Log);
            }
        }

        [Fact]
        public void MissingExtensionInfRollsBackTheBaseInf()
        {
            using (TestPackage package = DriverPackage())
            {
                // With the extension INF gone, its install fails after the base INF is in place.
                // The base INF is then uninstalled, as the log shows with its forward-slash path,
                // so the store ends empty.
                File.Delete(Path.Combine(package.Folder, "19041/ext/audioext.inf"));
                Assert.Equal(1, package.Install());
                Assert.Contains("Uninstalling inf file: " + package.Folder + "/19041/base/audio.inf", package.Log);
                Assert.Empty(package.StoredDrivers);
            }
        }

        [Fact]
        public void InfPathOutsideThePackageIsBlocked()
        {
            // The path climbs out of the package folder to a file that does exist in Root, so the
            // refusal comes from the path check and not from a missing file.
            string groups = "<devicegroup buildNumber=\"19041\"><inf type=\"base\" path=\"../outside.inf\" /></devicegroup>";
            using (TestPackage package = new TestPackage(TestPackage.Mup("Audio", groups)))
            {
                File.WriteAllText(Path.Combine(package.Root, "outside.inf"), "[Version]\n");
                Assert.Equal(1, package.Install());
                Assert.Contains("Security: INF path traversal blocked for ../outside.inf", package.Log);
                Assert.Empty(package.StoredDrivers);
            }
        }

        [Fact]
        public void FailingPostInstallerRollsBackTheInfs()
        {
            using (TestPackage package = DriverPackage(postExit: 1))
            {
                Assert.Equal(1, package.Install());
                Assert.Contains("Postinstaller installations is failed", package.Log);
                // This rollback removes the INFs but logs no Appx uninstall; this package declares
                // no appx.
                Assert.DoesNotContain("Uninstalling Appx", package.Log);
                Assert.Empty(package.StoredDrivers);
            }
        }
    }
}
