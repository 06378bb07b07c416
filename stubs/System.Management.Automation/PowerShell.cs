// Stand-in for Windows PowerShell's hosting API and its Appx provisioning cmdlets, which this
// host does not have. Invoke runs the script's one command: its first word names the cmdlet and
// $args[N] stands for the N-th AddArgument value, bound as it is: a string is one path, even
// with commas in it, and only an array gives several. The provisioned packages are records in the
// folder named by the environment variable APPX_PROVISIONED_STORE: a file named by the
// package's PackageName (Name_Version) that holds its DisplayName (Name).
//   Get-AppProvisionedPackage -Online                  lists the records
//   Add-AppxProvisionedPackage -Online -PackagePath p [-DependencyPackagePath d]
//       [-LicensePath l | -SkipLicense]                reads Name and Version from the
//                                                      AppxManifest.xml inside the package (a zip)
//   Remove-AppxProvisionedPackage -Online -PackageName n   deletes the record
// A missing file, a package without a manifest or an unknown command ends the invocation in
// state Failed with an ErrorRecord.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace System.Management.Automation
{
    public enum PSInvocationState
    {
        NotStarted,
        Running,
        Stopping,
        Stopped,
        Completed,
        Failed,
        Disconnected,
    }

    public class PowerShell : IDisposable
    {
        public PSCommand Commands { get; } = new PSCommand();

        public PSInvocationStateInfo InvocationStateInfo { get; private set; } = new PSInvocationStateInfo(PSInvocationState.NotStarted);

        public PSDataStreams Streams { get; } = new PSDataStreams();

        public bool HadErrors
        {
            get { return Streams.Error.Count > 0; }
        }

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public PowerShell AddScript(string script)
        {
            Commands.Script = script;
            return this;
        }

        public PowerShell AddArgument(object value)
        {
            Commands.Arguments.Add(value);
            return this;
        }

        /// <summary>
        /// Every failure, from a malformed script to a missing file, is caught here and recorded as
        /// an ErrorRecord with state Failed, so this Invoke never throws; the real Invoke throws
        /// when the script can't be parsed or a terminating error occurs.
        /// </summary>
        public Collection<PSObject> Invoke()
        {
            Collection<PSObject> output = new Collection<PSObject>();
            try
            {
                string[] words = Commands.Script.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                Dictionary<string, object> parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                for (int i = 1; i < words.Length; i++)
                {
                    if (!words[i].StartsWith("-"))
                        throw new ArgumentException("A positional parameter cannot be found that accepts argument '" + words[i] + "'.");
                    bool hasValue = i + 1 < words.Length && !words[i + 1].StartsWith("-");
                    parameters[words[i].Substring(1)] = hasValue ? Argument(words[++i]) : string.Empty;
                }
                string store = Environment.GetEnvironmentVariable("APPX_PROVISIONED_STORE");
                switch (words[0].ToLowerInvariant())
                {
                    case "get-appprovisionedpackage":
                        foreach (string record in Directory.GetFiles(store))
                            output.Add(new PSObject(File.ReadAllText(record), Path.GetFileName(record)));
                        break;
                    case "add-appxprovisionedpackage":
                        AddPackage(store, parameters);
                        break;
                    case "remove-appxprovisionedpackage":
                        string path = Path.Combine(store, (string)parameters["PackageName"]);
                        if (!File.Exists(path))
                            throw new FileNotFoundException("The package " + parameters["PackageName"] + " is not provisioned.");
                        File.Delete(path);
                        break;
                    default:
                        throw new ArgumentException("The term '" + words[0] + "' is not recognized as the name of a cmdlet.");
                }
                InvocationStateInfo = new PSInvocationStateInfo(PSInvocationState.Completed);
            }
            catch (Exception e)
            {
                Streams.Error.Add(new ErrorRecord(e));
                InvocationStateInfo = new PSInvocationStateInfo(PSInvocationState.Failed);
            }
            return output;
        }

        /// <summary>
        /// Does nothing here, while the real Dispose releases the runspace the instance runs in.
        /// </summary>
        public void Dispose()
        {
        }

        private object Argument(string word)
        {
            if (word.StartsWith("$args[") && word.EndsWith("]"))
                return Commands.Arguments[int.Parse(word.Substring(6, word.Length - 7))];
            return word;
        }

        private static void AddPackage(string store, Dictionary<string, object> parameters)
        {
            List<string> files = new List<string> { (string)parameters["PackagePath"] };
            if (parameters.ContainsKey("DependencyPackagePath"))
                files.AddRange(parameters["DependencyPackagePath"] as string[] ?? new[] { (string)parameters["DependencyPackagePath"] });
            if (parameters.ContainsKey("LicensePath"))
                files.Add((string)parameters["LicensePath"]);
            foreach (string file in files.Where(file => !File.Exists(file)))
                throw new FileNotFoundException("The system cannot find the file specified: " + file);
            using (ZipArchive package = ZipFile.OpenRead((string)parameters["PackagePath"]))
            {
                ZipArchiveEntry manifest = package.GetEntry("AppxManifest.xml");
                if (manifest == null)
                    throw new InvalidDataException("The package has no AppxManifest.xml.");
                XElement identity;
                using (Stream stream = manifest.Open())
                    identity = XDocument.Load(stream).Descendants().First(element => element.Name.LocalName == "Identity");
                string name = (string)identity.Attribute("Name");
                File.WriteAllText(Path.Combine(store, name + "_" + (string)identity.Attribute("Version")), name);
            }
        }
    }

    public class PSCommand
    {
        internal string Script { get; set; } = string.Empty;

        internal List<object> Arguments { get; } = new List<object>();

        public PSCommand Clear()
        {
            Script = string.Empty;
            Arguments.Clear();
            return this;
        }
    }

    public class PSInvocationStateInfo
    {
        internal PSInvocationStateInfo(PSInvocationState state)
        {
            State = state;
        }

        public PSInvocationState State { get; }
    }

    public class PSDataStreams
    {
        public List<ErrorRecord> Error { get; } = new List<ErrorRecord>();
    }

    public class ErrorRecord
    {
        public ErrorRecord(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    /// <summary>
    /// Carries only DisplayName and PackageName, whereas the objects the real provisioning cmdlets
    /// return hold more properties, such as Version; any other name read through Properties gives
    /// null here.
    /// </summary>
    public class PSObject
    {
        private readonly Dictionary<string, object> properties;

        internal PSObject(string displayName, string packageName)
        {
            properties = new Dictionary<string, object> { { "DisplayName", displayName }, { "PackageName", packageName } };
        }

        public PSMemberInfoCollection Properties
        {
            get { return new PSMemberInfoCollection(properties); }
        }
    }

    public class PSMemberInfoCollection
    {
        private readonly Dictionary<string, object> properties;

        internal PSMemberInfoCollection(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public PSPropertyInfo this[string name]
        {
            get { return properties.ContainsKey(name) ? new PSPropertyInfo(properties[name]) : null; }
        }
    }

    public class PSPropertyInfo
    {
        internal PSPropertyInfo(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }
}
