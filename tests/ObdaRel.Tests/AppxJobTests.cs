using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace ObdaRel.Tests
{
    public class AppxJobTests
    {
        private static string AppxGroup(bool license)
        {
            return "<devicegroup buildNumber=\"19041\"><appx Id=\"Contoso.AudioControl\">"
                + "<file type=\"appx\">app.appx</file>" + (license ? "<file type=\"license\">license.xml</file>" : "")
                + "<file type=\"dependency\">dep1.appx</file><file type=\"dependency\">dep2.appx</file>"
                + "</appx></devicegroup>";
        }

        /// <summary>
        /// The Appx files lie where ObdaRel joins the package folder and their names with "\".
        /// </summary>
        private static string AppxFile(TestPackage package, string name)
        {
            return package.Folder + "\\" + name;
        }

        private static void WriteAppx(TestPackage package, string version)
        {
            // With ZipArchiveMode.Create, ZipFile.Open refuses a file that already exists, so the
            // old archive is deleted before a new version is written.
            File.Delete(AppxFile(package, "app.appx"));
            using (ZipArchive zip = ZipFile.Open(AppxFile(package, "app.appx"), ZipArchiveMode.Create))
            using (StreamWriter manifest = new StreamWriter(zip.CreateEntry("AppxManifest.xml").Open()))
            {
                manifest.Write("<Package xmlns=\"http://schemas.microsoft.com/appx/manifest/foundation/windows10\">"
                    + "<Identity Name=\"Contoso.AudioControl\" Version=\"" + version + "\" /></Package>");
            }
        }

        private static TestPackage AppxPackage(bool license = true)
        {
            TestPackage package = new TestPackage(TestPackage.Mup("Audio", AppxGroup(license)));
            // license.xml and the dependencies only need to exist, so they get placeholder text;
            // app.appx must be a real zip with a manifest, which WriteAppx builds.
            foreach (string name in new[] { "license.xml", "dep1.appx", "dep2.appx" })
                File.WriteAllText(AppxFile(package, name), name);
            WriteAppx(package, "1.0.0.0");
            return package;
        }

        private static string[] Provisioned(TestPackage package)
        {
            return Directory.GetFiles(package.AppxStore).Select(Path.GetFileName).ToArray();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AppxOnlyProvisionsThePackageWithItsDependenciesAndANewerVersionReplacesIt(bool license)
        {
            using (TestPackage package = AppxPackage(license))
            {
                Assert.Equal(0, package.Install("/appxonly"));
                Assert.Equal(new[] { "Contoso.AudioControl_1.0.0.0" }, Provisioned(package));
                // Both dependency paths reach the log as one comma-joined argument, the way
                // SelectAppxFiles joins several files of one type.
                Assert.Contains("-DependencyAppx " + AppxFile(package, "dep1.appx") + "," + AppxFile(package, "dep2.appx"), package.Log);

                WriteAppx(package, "2.0.0.0");
                Assert.Equal(0, package.Install("/appxonly"));
                Assert.Equal(new[] { "Contoso.AudioControl_2.0.0.0" }, Provisioned(package));
                Assert.Contains("Appx-Package De-Provisioned Successfully.", package.Log);
            }
        }

        [Fact]
        public void MissingDependencyFailsBeforeProvisioning()
        {
            using (TestPackage package = AppxPackage())
            {
                File.Delete(AppxFile(package, "dep2.appx"));
                // Exit code 1 and the NOT FOUND line come with an empty store, so the missing file
                // stops the run before anything is provisioned.
                Assert.Equal(1, package.Install("/appxonly"));
                Assert.Contains(AppxFile(package, "dep2.appx") + " NOT FOUND.", package.Log);
                Assert.Empty(Provisioned(package));
            }
        }
    }
}
