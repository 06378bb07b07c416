/*
 * Builds a throwaway package under a fresh temporary Root and runs the built ObdaRel.exe on it
 * under mono. The constructor writes mup.xml into Folder and a wmi.xml describing the machine into
 * Root; With and WithScript add files and can be chained. Run starts the program with Folder as
 * working directory and environment variables pointing at wmi.xml, the driver store file, the appx
 * store and a registry folder. Install adds the usual /s, log and 16299 arguments. Results are
 * read back through Output, Log and StoredDrivers, and Dispose deletes Root with everything in it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ObdaRel.Tests
{
    /// <summary>
    /// A driver package unpacked in a temporary folder whose name holds a space, as program
    /// folders do, and the machine that the stand-ins describe: runs the built ObdaRel.exe under
    /// mono inside it.
    /// </summary>
    sealed class TestPackage : IDisposable
    {
        /// <summary>
        /// A Win32_OperatingSystem instance reporting build 19045; it is the default machine, and
        /// callers that pass their own instances start from it.
        /// </summary>
        public const string OsBuild19045 =
            "<instance namespace=\"root\\cimv2\" class=\"Win32_OperatingSystem\"><property name=\"BuildNumber\">19045</property></instance>";

        /// <summary>
        /// A new GUID per instance keeps tests that run in parallel out of each other's folders.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "obdarel-" + Guid.NewGuid().ToString("N"));

        public TestPackage(string mupXml, string wmiInstances = OsBuild19045)
        {
            // Creating Folder also creates Root. The appx store must exist before a run, while the
            // logs and the driver store file are left for the program to create.
            Directory.CreateDirectory(Folder);
            Directory.CreateDirectory(AppxStore);
            File.WriteAllText(Path.Combine(Folder, "mup.xml"), mupXml);
            File.WriteAllText(Path.Combine(Root, "wmi.xml"), "<wmi>" + wmiInstances + "</wmi>");
        }

        public string Folder => Path.Combine(Root, "package folder");
        public string AppxStore => Path.Combine(Root, "appxstore");
        public string DriverStore => Path.Combine(Root, "driverstore.txt");
        public string LogFolder => Path.Combine(Root, "logs");
        public string Output { get; private set; }
        /// <summary>
        /// The log is looked up as logs\ObdaRel.log, joined with a backslash; where that is not a
        /// separator this is one file named so in Root. With no such file, the result is an empty
        /// string, which shows no log was written.
        /// </summary>
        public string Log => File.Exists(LogFolder + "\\ObdaRel.log") ? File.ReadAllText(LogFolder + "\\ObdaRel.log") : string.Empty;

        /// <summary>The INF paths, relative to the package folder, that the driver store holds.</summary>
        public string[] StoredDrivers => File.Exists(DriverStore)
            ? File.ReadAllLines(DriverStore).Select(line => line.Split('\t')[0].Replace(Folder + "/", "")).ToArray()
            : new string[0];

        /// <summary>
        /// Mup.xml of a package with the given content (device groups) and further elements.
        /// </summary>
        public static string Mup(string subsystem, string content, string more = "")
        {
            // The content node always declares base build 16299 and DCH support; more is inserted
            // after delay, before content.
            return "<MUPDefinition xmlns=\"http://schemas.torritix.com/openmanage/cm/2/0/mupdefinition.xsd\"><packageinformation>"
                + "<subsystem>" + subsystem + "</subsystem><delay>1</delay>" + more
                + "<content baseOSBuildNumber=\"16299\" dchSupport=\"true\">" + content + "</content></packageinformation></MUPDefinition>";
        }

        public static string Installer(string step, string script)
        {
            // Vendor return code 0 is named SUCCESS and 1 is named ERROR, the names the log
            // reports for a script's status.
            return "<" + step + "><executablename>" + script + "</executablename><requiredparameters>/quiet</requiredparameters>"
                + "<returncodes name=\"SUCCESS\"><vendorreturncode>0</vendorreturncode></returncodes>"
                + "<returncodes name=\"ERROR\"><vendorreturncode>1</vendorreturncode></returncodes></" + step + ">";
        }

        /// <summary>
        /// The default text is a minimal INF with a Version section. An existing file is
        /// overwritten, which is how a test replaces one INF.
        /// </summary>
        public TestPackage With(string relativePath, string text = "[Version]\nSignature=\"$WINDOWS NT$\"\n")
        {
            string path = Path.Combine(Folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return this;
        }

        /// <summary>A shell script that writes the given number of bytes to its output.</summary>
        public TestPackage WithScript(string name, int exitCode, int outputBytes = 0)
        {
            // head -c copies that many zero bytes from /dev/zero, so outputBytes sets exactly how
            // much the script prints; 0 prints nothing.
            With(name, "#!/bin/sh\nhead -c " + outputBytes + " /dev/zero\nexit " + exitCode + "\n");
            // The script is made executable so the program can start it directly. Waiting for
            // chmod ensures this is done before any run.
            Process.Start("chmod", "+x \"" + Path.Combine(Folder, name) + "\"").WaitForExit();
            return this;
        }

        public int Run(params string[] args)
        {
            // Arguments are joined with spaces and not quoted, so each one must be free of spaces;
            // Root has none, only Folder does.
            ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObdaRel.exe") + " " + string.Join(" ", args))
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["WMI_REPOSITORY"] = Path.Combine(Root, "wmi.xml");
            start.EnvironmentVariables["DRIVER_STORE"] = DriverStore;
            start.EnvironmentVariables["APPX_PROVISIONED_STORE"] = AppxStore;
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "registry");
            using (Process process = Process.Start(start))
            {
                // A run that hangs is ended after a minute and fails as exit code -1.
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                // Standard output is read asynchronously from before the wait, so a program
                // writing much to it cannot stall on a full pipe while the test waits.
                bool exited = process.WaitForExit(60000);
                if (!exited)
                    process.Kill();
                // Result blocks until the read ends, which follows the process's exit or kill.
                Output = output.Result;
                return exited ? process.ExitCode : -1;
            }
        }

        public int Install(params string[] switches)
        {
            // 16299 matches the base build that every Mup declares, and the given switches follow
            // it.
            return Run(new[] { "/s", "/log=" + LogFolder, "16299" }.Concat(switches).ToArray());
        }

        public void Dispose()
        {
            // The recursive delete removes the package, logs, stores and wmi.xml together.
            Directory.Delete(Root, true);
        }
    }
}
