/*
 * Calls the program's classes directly instead of running the executable. The tests cover MUP XML
 * serialization, device-group build selection, INF and appx selection, and driver API return
 * codes. Definition wraps content in a Mup document, writes it to a temp file, deserializes it and
 * deletes the file. One test sets the static Globals flags for firmware mode and restores them in
 * finally, because they stay set for later tests in the same process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace ObdaRel.Tests
{
    public class RuleTests
    {
        private static MUPDefinition Definition(string content)
        {
            // GetTempFileName creates an empty file; finally deletes it even when deserializing
            // throws.
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, TestPackage.Mup("Audio", content));
                return new MUPXMLSerializer().MupXmlDeSerializer(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void WritingADefinitionOverAnExistingFileThrows()
        {
            string path = Path.GetTempFileName();
            try
            {
                // GetTempFileName has already created the file at path, so serializing to it
                // throws IOException instead of overwriting it.
                Assert.Throws<IOException>(() => new MUPXMLSerializer().MUPXmlSerializer(new MUPDefinition(), path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ClosestDeviceGroupIsTheHighestBuildNotAboveTheOs()
        {
            ContentNodeProcessor processor = new ContentNodeProcessor();
            MUPDefinition mupDef = Definition("<devicegroup buildNumber=\"22000\" /><devicegroup buildNumber=\"17763\" /><devicegroup buildNumber=\"19041\" />");
            // 16299 is the mup's baseOSBuildNumber, so the build numbers of all three groups come
            // back.
            List<ulong> builds = processor.FindAllDGBuildNumbers(mupDef, 16299);

            // For OS 19045, 22000 is too high and 19041 beats 17763, giving 19041. For 17000 every
            // group is higher, and 0 means none applies.
            Assert.Equal(19041UL, processor.FindApplicableDGBuildNumber(19045, builds));
            Assert.Equal(0UL, processor.FindApplicableDGBuildNumber(17000, builds));
            // A base build other than the mup's 16299 yields no groups.
            Assert.Empty(processor.FindAllDGBuildNumbers(mupDef, 17134));
        }

        [Fact]
        public void FirmwarePackageSelectsOnlyTheInfOfTheFirmwareIdIgnoringCase()
        {
            ContentNodeProcessor processor = new ContentNodeProcessor();
            MUPDefinition mupDef = Definition("<devicegroup buildNumber=\"19041\">"
                + "<inf type=\"base\" path=\"fw.inf\"><PNPID>UEFI\\RES_{AB}</PNPID></inf>"
                + "<inf type=\"base\" path=\"acpi.inf\"><ACPIID>ACPI\\XYZ0001</ACPIID></inf>"
                + "<inf type=\"component\" path=\"comp.inf\"><PNPID>UEFI\\RES_{CD}</PNPID></inf></devicegroup>");
            try
            {
                // Outside firmware mode, each base INF is returned in document order, whether it
                // carries a PNPID or an ACPIID. comp.inf has type component, so it is not in the
                // base list.
                Assert.Equal(new[] { "fw.inf", "acpi.inf" }, processor.SelectINFFiles(19041, mupDef)["base"]);
                // In firmware mode with a lowercase biosGUID, only fw.inf matches, by PNPID
                // ignoring case. acpi.inf has no PNPID and comp.inf's ID differs, so the component
                // key disappears entirely.
                Globals.isBIOSDup = true;
                Globals.biosGUID = "UEFI\\RES_{ab}";
                Dictionary<string, List<string>> infFiles = processor.SelectINFFiles(19041, mupDef);
                Assert.Equal(new[] { "base" }, infFiles.Keys);
                Assert.Equal(new[] { "fw.inf" }, infFiles["base"]);
            }
            finally
            {
                // Globals are static, and resetting them keeps later tests in the process out of
                // firmware mode.
                Globals.isBIOSDup = false;
                Globals.biosGUID = string.Empty;
            }
        }

        [Fact]
        public void AppxFilesAreKeyedByTypeWithDependenciesJoined()
        {
            ContentNodeProcessor processor = new ContentNodeProcessor();
            MUPDefinition mupDef = Definition("<devicegroup buildNumber=\"19041\"><appx Id=\"Contoso.App\">"
                + "<file type=\"appx\">a.appx</file><file type=\"dependency\">d1.appx</file><file type=\"dependency\">d2.appx</file>"
                + "</appx></devicegroup><devicegroup buildNumber=\"17763\" />");

            // Files are keyed by their type attribute, and several files of one type are joined
            // with commas in document order.
            Assert.Equal(new Dictionary<string, string> { { "appx", "a.appx" }, { "dependency", "d1.appx,d2.appx" } }, processor.SelectAppxFiles(19041, mupDef));
            // The name comes from the appx element's Id attribute.
            Assert.Equal("Contoso.App", processor.getAppxName(19041, mupDef));
            // The 17763 group has no appx, so the result is an empty dictionary rather than an
            // error.
            Assert.Empty(processor.SelectAppxFiles(17763, mupDef));
        }

        [Fact]
        public void DriverApiFailuresMapToTheInstallerReturnCodes()
        {
            bool reboot = false;
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".inf");

            // An empty path gives -5, and a path to a file that does not exist gives -2, for
            // install and uninstall alike.
            Assert.Equal(-5, DCHUDirectDriverInstaller.InstallDCHUDriver(IntPtr.Zero, string.Empty, 0, ref reboot));
            Assert.Equal(-2, DCHUDirectDriverInstaller.InstallDCHUDriver(IntPtr.Zero, missing, 0, ref reboot));
            Assert.Equal(-2, DCHUDirectDriverUnInstaller.UninstallDCHUDriver(IntPtr.Zero, missing, 0, ref reboot));
        }
    }
}
