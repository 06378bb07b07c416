using System;
using System.Collections.Generic;
using System.Linq;

namespace ObdaRel
{
    /// <summary>
    /// Picks from the package definition the device group that fits the system, and the INF and
    /// Appx files of that group.
    /// </summary>
    public class ContentNodeProcessor
    {
        /// <summary>
        /// Every device group's build number, each once.
        /// </summary>
        public List<ulong> getAllDGBuildNumbers(MUPDefinition mupDef)
        {
            return mupDef.packageinformation.content
                .SelectMany(content => content.devicegroup ?? new T_DeviceGroup[0])
                .Select(deviceGroup => deviceGroup.buildNumber).Distinct().ToList();
        }

        /// <summary>
        /// The device-group build numbers of the content whose baseOSBuildNumber is baseBuildNumber;
        /// empty when no content has it.
        /// </summary>
        public List<ulong> FindAllDGBuildNumbers(MUPDefinition mupDef, long baseBuildNumber)
        {
            List<ulong> buildNumbers = new List<ulong>();
            foreach (T_Content content in mupDef.packageinformation.content)
            {
                if (long.Parse(content.baseOSBuildNumber) == baseBuildNumber && content.devicegroup != null)
                {
                    buildNumbers.AddRange(content.devicegroup.Select(deviceGroup => deviceGroup.buildNumber));
                }
            }
            return buildNumbers;
        }

        /// <summary>
        /// The highest build number that is not above the OS build; 0 when all are above it.
        /// </summary>
        public ulong FindApplicableDGBuildNumber(ulong osBuildNumber, List<ulong> buildNumbers)
        {
            return buildNumbers.Where(buildNumber => buildNumber <= osBuildNumber).DefaultIfEmpty(0UL).Max();
        }

        /// <summary>
        /// The device group's INF paths keyed by INF type ("base", "extension", "component"). A
        /// firmware package keeps only the INFs whose hardware id is the system firmware's.
        /// </summary>
        public Dictionary<string, List<string>> SelectINFFiles(ulong buildNumber, MUPDefinition mupDef)
        {
            Dictionary<string, List<string>> infFiles = new Dictionary<string, List<string>>();
            T_DeviceGroup deviceGroup = findDeviceGroup(buildNumber, mupDef);
            if (deviceGroup == null || deviceGroup.inf == null)
                return infFiles;
            foreach (T_INF inf in deviceGroup.inf)
            {
                if (Globals.isBIOSDup && !string.Equals(inf.Item, Globals.biosGUID, StringComparison.OrdinalIgnoreCase))
                    continue;
                string infType = inf.type.ToString();
                if (!infFiles.ContainsKey(infType))
                    infFiles.Add(infType, new List<string>());
                infFiles[infType].Add(inf.path);
            }
            return infFiles;
        }

        /// <summary>
        /// Returns whether the package defines the INF DIR install flag; flagValue gets its value.
        /// </summary>
        public bool getInfDirInstallFlag(MUPDefinition mupDef, ref bool flagValue)
        {
            flagValue = mupDef.packageinformation.infdirinstall;
            return mupDef.packageinformation.infdirinstallSpecified;
        }

        /// <summary>
        /// The device group's Appx files keyed by file type ("appx", "license", "dependency");
        /// several files of one type are joined with ",".
        /// </summary>
        public Dictionary<string, string> SelectAppxFiles(ulong buildNumber, MUPDefinition mupDef)
        {
            Dictionary<string, string> appxFiles = new Dictionary<string, string>();
            T_DeviceGroup deviceGroup = findDeviceGroup(buildNumber, mupDef);
            if (deviceGroup == null || deviceGroup.appx == null || deviceGroup.appx.file == null)
                return appxFiles;
            foreach (T_File file in deviceGroup.appx.file)
            {
                string fileType = file.type.ToString();
                appxFiles[fileType] = appxFiles.ContainsKey(fileType) ? appxFiles[fileType] + "," + file.Value : file.Value;
            }
            return appxFiles;
        }

        public string getAppxName(ulong buildNumber, MUPDefinition mupDef)
        {
            T_DeviceGroup deviceGroup = findDeviceGroup(buildNumber, mupDef);
            if (deviceGroup == null || deviceGroup.appx == null)
                return string.Empty;
            return deviceGroup.appx.Id;
        }

        /// <summary>
        /// The staging delay in seconds from mup.xml of the current folder; 0 when absent.
        /// </summary>
        public static int getStagingDelay()
        {
            MUPDefinition mupDef = new MUPXMLSerializer().MupXmlDeSerializer("mup.xml");
            if (mupDef == null)
                return 0;
            return mupDef.packageinformation.delay;
        }

        private T_DeviceGroup findDeviceGroup(ulong buildNumber, MUPDefinition mupDef)
        {
            return mupDef.packageinformation.content
                .SelectMany(content => content.devicegroup ?? new T_DeviceGroup[0])
                .FirstOrDefault(deviceGroup => deviceGroup.buildNumber == buildNumber);
        }
    }
}
