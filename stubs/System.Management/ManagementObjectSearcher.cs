// Stand-in for the WMI part of System.Management, a Windows service this host does not have.
// The machine's instances come from the XML file named by the environment variable
// WMI_REPOSITORY (no instances when it is unset):
//   <wmi><instance namespace="root\cimv2" class="Win32_OperatingSystem">
//     <property name="BuildNumber">19045</property>
//     <method name="GetProtectionStatus"><out name="ReturnValue">0</out>...</method>
//   </instance></wmi>
// Queries of the form SELECT ... FROM class [WHERE a = 'x' AND b LIKE '%y%'] filter the
// instances of the scope's namespace (root\cimv2 when none is given), ignoring case; a method
// call answers with the out values of the instance's <method> element.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly Regex Query = new Regex(@"^\s*SELECT\s+.+?\s+FROM\s+(\w+)(?:\s+WHERE\s+(.+?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex Condition = new Regex(@"^\s*(\w+)\s*(=|LIKE)\s*'(.*)'\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private readonly string scope;
        private readonly string queryString;

        public ManagementObjectSearcher(string queryString) : this(@"root\cimv2", queryString)
        {
        }

        public ManagementObjectSearcher(string scope, string queryString)
        {
            this.scope = scope;
            this.queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            Match query = Query.Match(queryString);
            if (!query.Success)
                throw new ManagementException("Invalid query");
            string[] conditions = query.Groups[2].Success ? Regex.Split(query.Groups[2].Value, @"\s+AND\s+", RegexOptions.IgnoreCase) : new string[0];
            string repository = Environment.GetEnvironmentVariable("WMI_REPOSITORY");
            IEnumerable<XElement> instances = string.IsNullOrEmpty(repository) ? Enumerable.Empty<XElement>() : XDocument.Load(repository).Root.Elements("instance");
            return new ManagementObjectCollection(instances
                .Where(instance => SameName((string)instance.Attribute("namespace"), scope) && SameName((string)instance.Attribute("class"), query.Groups[1].Value))
                .Select(instance => new ManagementObject(instance))
                .Where(instance => conditions.All(condition => Matches(instance, condition)))
                .ToList());
        }

        public void Dispose()
        {
        }

        internal static bool SameName(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static bool Matches(ManagementObject instance, string condition)
        {
            Match match = Condition.Match(condition);
            if (!match.Success)
                throw new ManagementException("Invalid query");
            string value = Convert.ToString(instance[match.Groups[1].Value]) ?? string.Empty;
            if (match.Groups[2].Value == "=")
                return SameName(value, match.Groups[3].Value);
            // Only % and _ are translated, so the [ ] ranges that WQL LIKE also accepts are
            // matched as literal text here.
            string pattern = "^" + Regex.Escape(match.Groups[3].Value).Replace("%", ".*").Replace("_", ".") + "$";
            return Regex.IsMatch(value, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> instances;

        internal ManagementObjectCollection(List<ManagementObject> instances)
        {
            this.instances = instances;
        }

        public int Count
        {
            get { return instances.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return instances.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementBaseObject : IDisposable
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public void Dispose()
        {
        }

        /// <summary>
        /// A property the instance lacks reads as null here, while real System.Management throws a
        /// ManagementException for an unknown name.
        /// </summary>
        public object this[string propertyName]
        {
            get { return values.TryGetValue(propertyName, out object value) ? value : null; }
            set { values[propertyName] = value; }
        }

        public PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(this); }
        }
    }

    public class PropertyDataCollection
    {
        private readonly ManagementBaseObject owner;

        internal PropertyDataCollection(ManagementBaseObject owner)
        {
            this.owner = owner;
        }

        public PropertyData this[string propertyName]
        {
            get { return new PropertyData { Value = owner[propertyName] }; }
        }
    }

    public class PropertyData
    {
        public object Value { get; set; }
    }

    public class ManagementObject : ManagementBaseObject
    {
        private readonly XElement instance;

        /// <summary>
        /// Every property value is kept as its XML text string, whereas the real object holds typed
        /// values such as UInt32 or Boolean.
        /// </summary>
        internal ManagementObject(XElement instance)
        {
            this.instance = instance;
            foreach (XElement property in instance.Elements("property"))
                this[(string)property.Attribute("name")] = property.Value;
        }

        /// <summary>
        /// Returns an empty object that accepts any name, unlike the real call, which builds the
        /// object from the method's declared inputs.
        /// </summary>
        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            return new ManagementBaseObject();
        }

        /// <summary>
        /// The in-parameters and options are ignored here: the answer is always the fixed out
        /// values of the instance's method element.
        /// </summary>
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            XElement method = instance.Elements("method").FirstOrDefault(m => ManagementObjectSearcher.SameName((string)m.Attribute("name"), methodName));
            if (method == null)
                throw new ManagementException("Method not found: " + methodName);
            ManagementBaseObject outParameters = new ManagementBaseObject();
            foreach (XElement value in method.Elements("out"))
                outParameters[(string)value.Attribute("name")] = value.Value;
            return outParameters;
        }
    }

    public class InvokeMethodOptions
    {
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }
}
