/*
 * Static helpers: a WMI query for the running Windows build number, the usage text shown for bad
 * arguments, and a file-existence check that treats null or empty paths as absent.
 */
using System;
using System.Linq;
using System.Management;

namespace ObdaRel
{
    public class CommonUtilities
    {
        /// <summary>
        /// Returns 0 when the Win32_OperatingSystem query yields no row, and callers treat 0 as
        /// failure. The BuildNumber text, such as "19045", is converted with Convert.ToUInt64,
        /// which throws on non-numeric text.
        /// </summary>
        public static UInt64 getOSBuildNumber()
        {
            UInt64 osBuildNumber = 0;
            using (ManagementObjectSearcher mosOS = new ManagementObjectSearcher("SELECT BuildNumber FROM Win32_OperatingSystem"))
            using (ManagementObjectCollection queryResults = mosOS.Get())
            using (ManagementObject queryObj = queryResults.Cast<ManagementObject>().FirstOrDefault())
            {
                if (queryObj == null)
                {
                    FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] WMI query for Win32_OperatingSystem returned no results");
                    return osBuildNumber;
                }

                osBuildNumber = Convert.ToUInt64(queryObj.Properties["BuildNumber"].Value.ToString());
            }
            return osBuildNumber;
        }

        public static String getHelpMessage()
        {
            return ("\n"
                        + "Improper command line parameters Usage" + "\n\n"
                        + "Usage: ObdaRel.exe /s /log=logfilepath baseosbuildnumber" + "\n\n"
                        + "logfilepath:          Path where the log file is to be saved" + "\n"
                        + "baseosbuildnumber:    value can be retrieved from mup.xml" + "\n\n"
                        + "Ex:    ObdaRel.exe /s /log=C:\\Sample\\DUPLogDir 16299" + "\n");
        }

        public static Boolean isFilePresent(string infPath)
        {
            if (infPath == null || infPath.Length == 0)
                return false;
            if (!System.IO.File.Exists(infPath))
                return false;
            return true;
        }
    }
}
