/*
 * Reads WMI instances into typed wrappers and calls methods on them. Each wrapper class's static
 * GetInstances runs SELECT * over its class in a fixed namespace and wraps every ManagementObject
 * it gets back. Properties then read the wrapped object's values by name, and methods call
 * InvokeMethod and read their uint outputs with OutValue. The classes cover BitLocker volumes,
 * system volumes, and two BIOS classes for password state and enumerated settings. Getters go
 * through Convert, so a null property value reads as an empty string, false or 0 instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace ObdaRel
{
    /// <summary>
    /// Typed access to the instances of one WMI class, in the manner of generated WMI class
    /// wrappers: each property and method goes to the late-bound ManagementObject.
    /// </summary>
    public abstract class WmiClassWrapper
    {
        /// <summary>
        /// Every getter and method of a subclass reads from or calls this one object, which the
        /// constructor sets once.
        /// </summary>
        protected readonly ManagementObject PrivateLateBoundObject;

        protected WmiClassWrapper(ManagementObject theObject)
        {
            PrivateLateBoundObject = theObject;
        }

        protected static List<T> GetInstances<T>(string wmiNamespace, string className, Func<ManagementObject, T> wrap)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(wmiNamespace, "SELECT * FROM " + className))
            {
                // ToList runs the query and wraps every result before the using block disposes the
                // searcher; a lazy Select returned from here would be enumerated only after
                // disposal.
                return searcher.Get().Cast<ManagementObject>().Select(wrap).ToList();
            }
        }

        /// <summary>
        /// Calls the method, with its one in parameter when a name is given, and returns its out
        /// parameters, ReturnValue among them.
        /// </summary>
        protected ManagementBaseObject InvokeMethod(string methodName, string inParameterName = null, object inValue = null)
        {
            // Stays null for methods called without inputs, so the call then passes no
            // in-parameter object at all.
            ManagementBaseObject inParams = null;
            if (inParameterName != null)
            {
                // GetMethodParameters gives the method's in-parameter object, and only the one
                // named parameter is set on it, so a method that needs several inputs can't be
                // called through this helper.
                inParams = PrivateLateBoundObject.GetMethodParameters(methodName);
                inParams[inParameterName] = inValue;
            }
            return PrivateLateBoundObject.InvokeMethod(methodName, inParams, null);
        }

        /// <summary>
        /// Converts one named output to uint: a null value gives 0 and a string value is parsed, as
        /// Convert.ToUInt32 does.
        /// </summary>
        protected static uint OutValue(ManagementBaseObject outParams, string name)
        {
            return Convert.ToUInt32(outParams.Properties[name].Value);
        }
    }

    /// <summary>
    /// Win32_EncryptableVolume: a BitLocker volume.
    /// </summary>
    public class EncryptableVolume : WmiClassWrapper
    {
        public EncryptableVolume(ManagementObject theObject) : base(theObject)
        {
        }

        public static List<EncryptableVolume> GetInstances()
        {
            return GetInstances(@"root\CIMV2\Security\MicrosoftVolumeEncryption", "Win32_EncryptableVolume", o => new EncryptableVolume(o));
        }

        public string DeviceID
        {
            get { return Convert.ToString(PrivateLateBoundObject["DeviceID"]); }
        }

        public string DriveLetter
        {
            get { return Convert.ToString(PrivateLateBoundObject["DriveLetter"]); }
        }

        public uint GetProtectionStatus(out uint ProtectionStatus)
        {
            ManagementBaseObject outParams = InvokeMethod("GetProtectionStatus");
            // ProtectionStatus is read whether or not the call succeeded; the method's own result
            // is the separate ReturnValue.
            ProtectionStatus = OutValue(outParams, "ProtectionStatus");
            return OutValue(outParams, "ReturnValue");
        }

        public uint GetConversionStatus(uint PrecisionFactor, out uint ConversionStatus, out uint EncryptionPercentage, out uint EncryptionFlags, out uint WipingStatus, out uint WipingPercentage)
        {
            // PrecisionFactor is the one input; all five status values are read from the same
            // result object before ReturnValue is returned.
            ManagementBaseObject outParams = InvokeMethod("GetConversionStatus", "PrecisionFactor", PrecisionFactor);
            ConversionStatus = OutValue(outParams, "ConversionStatus");
            EncryptionPercentage = OutValue(outParams, "EncryptionPercentage");
            EncryptionFlags = OutValue(outParams, "EncryptionFlags");
            WipingStatus = OutValue(outParams, "WipingStatus");
            WipingPercentage = OutValue(outParams, "WipingPercentage");
            return OutValue(outParams, "ReturnValue");
        }

        public uint DisableKeyProtectors(uint DisableCount)
        {
            // DisableCount is passed as the method's only input, and ReturnValue is the result.
            return OutValue(InvokeMethod("DisableKeyProtectors", "DisableCount", DisableCount), "ReturnValue");
        }

        public uint EnableKeyProtectors()
        {
            return OutValue(InvokeMethod("EnableKeyProtectors"), "ReturnValue");
        }
    }

    /// <summary>
    /// Win32_Volume: a storage volume of the system.
    /// </summary>
    public class Volume : WmiClassWrapper
    {
        public Volume(ManagementObject theObject) : base(theObject)
        {
        }

        public static List<Volume> GetInstances()
        {
            return GetInstances(@"root\cimv2", "Win32_Volume", o => new Volume(o));
        }

        public string DeviceID
        {
            get { return Convert.ToString(PrivateLateBoundObject["DeviceID"]); }
        }

        public bool BootVolume
        {
            // Convert.ToBoolean gives false for a null value, so a volume without this property
            // counts as not the boot volume.
            get { return Convert.ToBoolean(PrivateLateBoundObject["BootVolume"]); }
        }
    }

    /// <summary>
    /// PasswordObject: the BIOS vendor's class for the state of each BIOS password.
    /// </summary>
    public class PasswordObject : WmiClassWrapper
    {
        public PasswordObject(ManagementObject theObject) : base(theObject)
        {
        }

        public static List<PasswordObject> GetInstances()
        {
            return GetInstances(@"root\torritix\wmisecurity", "PasswordObject", o => new PasswordObject(o));
        }

        public string NameId
        {
            get { return Convert.ToString(PrivateLateBoundObject["NameId"]); }
        }

        public uint IsPasswordSet
        {
            // Kept as the raw uint instead of a bool, so callers compare it with the numbers the
            // class defines.
            get { return Convert.ToUInt32(PrivateLateBoundObject["IsPasswordSet"]); }
        }
    }

    /// <summary>
    /// EnumerationAttribute: the BIOS vendor's class for the BIOS settings that take one of a
    /// list of values.
    /// </summary>
    public class EnumerationAttribute : WmiClassWrapper
    {
        public EnumerationAttribute(ManagementObject theObject) : base(theObject)
        {
        }

        public static List<EnumerationAttribute> GetInstances()
        {
            return GetInstances(@"root\torritix\biosattributes", "EnumerationAttribute", o => new EnumerationAttribute(o));
        }

        public string AttributeName
        {
            get { return Convert.ToString(PrivateLateBoundObject["AttributeName"]); }
        }

        public string CurrentValue
        {
            get { return Convert.ToString(PrivateLateBoundObject["CurrentValue"]); }
        }
    }
}
