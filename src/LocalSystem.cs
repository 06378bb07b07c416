/*
 * Queries and changes machine state ahead of a firmware install. It covers BitLocker protection on
 * boot volumes, the system firmware's UEFI resource GUID, and BIOS settings read through WMI
 * wrapper classes. SuspendBitLockerIfEnabled chains the BitLocker checks in order: it refuses
 * while any boot volume is converting, stops if none is protected, then suspends protectors.
 * GetSystemFirmwareGUID asks the Win32_PnPEntity WMI class first and falls back to walking the
 * UEFI Enum registry tree, and both paths yield nothing when more than one System Firmware entry
 * is found. The BIOS members scan WMI instances for one name and map its value to a bool or
 * status, logging exceptions instead of throwing them.
 */
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Management.Automation;
using System.Text.RegularExpressions;

namespace ObdaRel
{
    /// <summary>
    /// Every member is static and the only fields are string constants, so calls need no instance
    /// and share no state beyond WMI, the registry and the log file.
    /// </summary>
    public class LocalSystem
    {
        // WMI Class constants
        private const string CAPSULE_FIRMWARE_UPDATE = "CapsuleFirmwareUpdate";
        /// <summary>
        /// PASSWORD_BYPASS and the capsule-update name above are compared with AttributeName
        /// ignoring case, by IsBypassPasswordEnabled and IsCapsuleUpdateEnabled.
        /// </summary>
        private const string PASSWORD_BYPASS = "PasswordBypass";
        /// <summary>
        /// Compared with PasswordObject.NameId by plain string inequality, which is ordinal and
        /// case-sensitive, so the casing must match what the firmware reports.
        /// </summary>
        private const string BIOSPASSWORD = "Admin";

        #region BitLocker Functions
        /// <summary>
        /// Looks at every encryptable volume, not only boot volumes, and stops at the first whose
        /// protection is on or suspended, so a suspended volume counts as enabled. With no volumes
        /// the result is false. The outcome is logged on every call.
        /// </summary>
        public static bool IsBitLockerEnabledOnAnyVolume()
        {
            bool bitlockerEnabled = false;
            foreach (EncryptableVolume bitLockerVolume in EncryptableVolume.GetInstances())
            {
                bitLockerVolume.GetProtectionStatus(out uint protectionstatus);
                if (protectionstatus == (uint)BitLockerVolumeProtection.BitLockerOn || protectionstatus == (uint)BitLockerVolumeProtection.BitLockerSuspended)
                {
                    bitlockerEnabled = true;
                    break;
                }
            }
            string logMessage = string.Empty;
            if (bitlockerEnabled)
            {
                logMessage = "[" + DateTime.Now.ToString() + "] BitLocker is Enabled on at least one drive";
            }
            else
            {
                logMessage = "[" + DateTime.Now.ToString() + "] BitLocker is Disabled";
            }
            FileLogger.WriteToFile(logMessage);
            return bitlockerEnabled;
        }

        /// <summary>
        /// Finds boot volumes whose protection is on or suspended. The ref flag limits logging:
        /// when it comes in false the status is logged and the flag set to true, so later calls
        /// with the same variable stay silent. The return value is computed the same way either
        /// way.
        /// </summary>
        public static bool IsBitLockerEnabledOnAnyOSVolume(ref bool isBitlockerStatusLogged)
        {
            List<EncryptableVolume> bitLockerEnabledOslist = new List<EncryptableVolume>();

            // Boot volumes are picked here and joined to encryptable volumes by DeviceID, so only
            // encryptable volumes that are also boot volumes are checked. The filter and join run
            // when the foreach enumerates, and the same query shape is repeated in the next two
            // methods.
            IEnumerable<Volume> bootVolumes = from volume in Volume.GetInstances().Cast<Volume>()
                                              where volume.BootVolume.Equals(true)
                                              select volume;
            foreach (EncryptableVolume bitLockerVolume in from encryptedvolume in EncryptableVolume.GetInstances().Cast<EncryptableVolume>()
                                                          join osVolume in bootVolumes
                                                          on encryptedvolume.DeviceID equals osVolume.DeviceID
                                                          select encryptedvolume)
            {
                bitLockerVolume.GetProtectionStatus(out uint protectionstatus);
                if (protectionstatus == (uint)BitLockerVolumeProtection.BitLockerOn || protectionstatus == (uint)BitLockerVolumeProtection.BitLockerSuspended)
                {
                    bitLockerEnabledOslist.Add(bitLockerVolume);
                }
            }
            if (!isBitlockerStatusLogged)
            {
                string logMessage = string.Empty;
                if (bitLockerEnabledOslist.Any())
                {
                    // The count is of boot volumes that are on or suspended, so two protected boot
                    // volumes log (2).
                    logMessage = "[" + DateTime.Now.ToString() + "] BitLocker is enabled on at least (" + bitLockerEnabledOslist.Count + ") OS volume(s)";
                }
                else
                {
                    logMessage = "[" + DateTime.Now.ToString() + "] Bitlocker is not enabled on any OS volume";
                }
                FileLogger.WriteToFile(logMessage);
                isBitlockerStatusLogged = true;
            }
            return bitLockerEnabledOslist.Any();
        }

        /// <summary>
        /// Returns true when at least one boot volume is mid-encryption or mid-decryption, and
        /// writes one log line per boot volume. A locked volume, or any other non-success code from
        /// GetConversionStatus, is logged but never makes the result true.
        /// </summary>
        public static bool IsBitLockerOperationInProgress()
        {
            List<EncryptableVolume> bitLockerOslist = new List<EncryptableVolume>();
            IEnumerable<Volume> bootVolumes = from volume in Volume.GetInstances().Cast<Volume>()
                                              where volume.BootVolume.Equals(true)
                                              select volume;
            foreach (EncryptableVolume bitLockerVolume in from encryptedvolume in EncryptableVolume.GetInstances().Cast<EncryptableVolume>()
                                                          join osVolume in bootVolumes
                                                          on encryptedvolume.DeviceID equals osVolume.DeviceID
                                                          select encryptedvolume)
            {
                // Only the conversion status output is used here. The method's own return code
                // picks the branch, and cstatus is only read after S_OK.
                uint bitlockerConversionStatus = bitLockerVolume.GetConversionStatus(0, out uint cstatus, out uint epercentage, out uint ebytes, out uint eflags, out uint shextra);
                if (bitlockerConversionStatus == (uint)BitLockerProtectionStatus.S_OK)
                {
                    if (cstatus == (uint)BitLockerConversionStatus.EncryptionInProgress || cstatus == (uint)BitLockerConversionStatus.DecryptionInProgress)
                    {
                        string logMessage = string.Empty;
                        // A volume without a drive letter is named by DeviceID instead, and every
                        // per-volume log line in this region uses that same fallback.
                        if (!string.IsNullOrEmpty(bitLockerVolume.DriveLetter))
                        {
                            logMessage = "[" + DateTime.Now.ToString() + "] BitLocker activity is detected for Volume [" + bitLockerVolume.DriveLetter + " ]";
                        }
                        else
                        {
                            logMessage = "[" + DateTime.Now.ToString() + "] BitLocker activity is detected for DeviceID [" + bitLockerVolume.DeviceID + " ]";
                        }
                        FileLogger.WriteToFile(logMessage);
                        bitLockerOslist.Add(bitLockerVolume);
                    }
                    else
                    {
                        string logMessage = string.Empty;
                        if (!string.IsNullOrEmpty(bitLockerVolume.DriveLetter))
                        {
                            logMessage = "[" + DateTime.Now.ToString() + "] BitLocker activity is not detected for Volume [" + bitLockerVolume.DriveLetter + " ]";
                        }
                        else
                        {
                            logMessage = "[" + DateTime.Now.ToString() + "] BitLocker activity is not detected for DeviceID [" + bitLockerVolume.DeviceID + " ]";
                        }
                        FileLogger.WriteToFile(logMessage);
                    }
                }
                else if (bitlockerConversionStatus == (uint)BitLockerProtectionStatus.FVE_E_LOCKED_VOLUME)
                {
                    string logMessage = string.Empty;
                    if (!string.IsNullOrEmpty(bitLockerVolume.DriveLetter))
                    {
                        logMessage = "[" + DateTime.Now.ToString() + "] BitLocker has a locked volume for [" + bitLockerVolume.DriveLetter + " ]";
                    }
                    else
                    {
                        logMessage = "[" + DateTime.Now.ToString() + "] BitLocker has is has a locked DeviceID [" + bitLockerVolume.DeviceID + " ]";
                    }
                    FileLogger.WriteToFile(logMessage);
                }
                else
                {
                    // Any other return code is logged as a warning and the volume is not counted
                    // as in progress.
                    FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Warning unable to check if BitLocker operation is in progress." +
                             "BitLocker has return code: " + bitlockerConversionStatus.ToString());
                }
            }
            return bitLockerOslist.Any();
        }

        /// <summary>
        /// Suspends protection on each boot volume whose status is on or already suspended. Returns
        /// true when at least one succeeded, even if others were locked or failed. The out list
        /// gets just the volumes that were suspended, in enumeration order, and is empty rather
        /// than null when none were.
        /// </summary>
        public static bool SuspendBitLockerOnOSVolume(out IList<EncryptableVolume> bitLockerOsVolumes)
        {
            bool blSuspended = false;
            bitLockerOsVolumes = new List<EncryptableVolume>();

            IEnumerable<Volume> bootVolumes = from volume in Volume.GetInstances().Cast<Volume>()
                                              where volume.BootVolume.Equals(true)
                                              select volume;

            foreach (EncryptableVolume bitLockerVolume in from encryptedvolume in EncryptableVolume.GetInstances().Cast<EncryptableVolume>()
                                                          join osVolume in bootVolumes
                                                          on encryptedvolume.DeviceID equals osVolume.DeviceID
                                                          select encryptedvolume)
            {
                bitLockerVolume.GetProtectionStatus(out uint protectionstatus);
                if (protectionstatus == (uint)BitLockerVolumeProtection.BitLockerOn || protectionstatus == (uint)BitLockerVolumeProtection.BitLockerSuspended)
                {
                    // DisableKeyProtectors is given the RebootOneTime reboot count as its disable
                    // count. A volume that is already suspended is suspended again here rather
                    // than skipped.
                    uint bitLckrKeyProtectorStatus = bitLockerVolume.DisableKeyProtectors((uint)BitLockerRebootCount.RebootOneTime);
                    if (bitLckrKeyProtectorStatus == (uint)BitLockerProtectionStatus.S_OK)
                    {
                        string logMessage = string.Empty;
                        if (!string.IsNullOrEmpty(bitLockerVolume.DriveLetter))
                        {
                            logMessage = "[" + DateTime.Now.ToString() + "] BitLocker has been suspended for volume for [" + bitLockerVolume.DriveLetter + " ]";
                        }
                        else
                        {
                            logMessage = "[" + DateTime.Now.ToString() + "] BitLocker has been suspended for DeviceID [" + bitLockerVolume.DeviceID + " ]";
                        }
                        FileLogger.WriteToFile(logMessage);
                        blSuspended = true;
                        bitLockerOsVolumes.Add(bitLockerVolume);
                    }
                    else if (bitLckrKeyProtectorStatus == (uint)BitLockerProtectionStatus.FVE_E_LOCKED_VOLUME)
                    {
                        string logMessage = string.Empty;
                        if (!string.IsNullOrEmpty(bitLockerVolume.DriveLetter))
                        {
                            logMessage = "[" + DateTime.Now.ToString() + "] BitLocker has a locked volume for [" + bitLockerVolume.DriveLetter + " ]";
                        }
                        else
                        {
                            logMessage = "[" + DateTime.Now.ToString() + "] BitLocker has is has a locked DeviceID [" + bitLockerVolume.DeviceID + " ]";
                        }
                        FileLogger.WriteToFile(logMessage);
                    }
                    else
                    {
                        // Other return codes are logged and the volume is left out of the out
                        // list.
                        FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Unable to suspend BitLocker.Return code: " + bitLckrKeyProtectorStatus.ToString());
                    }
                }
            }
            return blSuspended;
        }

        /// <summary>
        /// Resumes protection on volumes from a list such as the one SuspendBitLockerOnOSVolume
        /// fills; volumes already on are skipped. The result starts true and turns false only on an
        /// unlisted code from EnableKeyProtectors. A missing key protector or a volume that is not
        /// activated is logged but does not make the result false, and an empty list returns true.
        /// </summary>
        public static bool ReEnableBitLockerOnOSVolume(List<EncryptableVolume> bitLockerOsVolumes)
        {
            bool isResumed = true;
            foreach (EncryptableVolume bitLockerVolume in bitLockerOsVolumes)
            {
                bitLockerVolume.GetProtectionStatus(out uint protectionstatus);
                if (protectionstatus == (uint)BitLockerVolumeProtection.BitLockerOff || protectionstatus == (uint)BitLockerVolumeProtection.BitLockerSuspended)
                {
                    //Resumed the bitlocker protection
                    uint bitLckrKeyProtectorStatus = bitLockerVolume.EnableKeyProtectors();
                    if (bitLckrKeyProtectorStatus == (uint)BitLockerProtectionStatus.S_OK)
                    {
                        string logMessage = string.Empty;
                        if (!string.IsNullOrEmpty(bitLockerVolume.DriveLetter))
                        {
                            logMessage = "[" + DateTime.Now.ToString() + "] BitLocker protection is resumed for volume [" + bitLockerVolume.DriveLetter + " ]";
                        }
                        else
                        {
                            logMessage = "[" + DateTime.Now.ToString() + "] BitLocker protection is resumed for DeviceID [" + bitLockerVolume.DeviceID + " ]";
                        }
                        FileLogger.WriteToFile(logMessage);
                    }
                    else if (bitLckrKeyProtectorStatus == (uint)BitLockerProtectionStatus.FVE_E_SECURE_KEY_REQUIRED) //KeyProtectorNotPresent
                    {
                        string logMessage = string.Empty;
                        if (!string.IsNullOrEmpty(bitLockerVolume.DriveLetter))
                        {
                            logMessage = "[" + DateTime.Now.ToString() + "] No key protectors exist for volume [" + bitLockerVolume.DriveLetter + " ]";
                        }
                        else
                        {
                            logMessage = "[" + DateTime.Now.ToString() + "] No key protectors exist for DeviceID [" + bitLockerVolume.DeviceID + " ]";
                        }
                        FileLogger.WriteToFile(logMessage);
                    }
                    else if (bitLckrKeyProtectorStatus == (uint)BitLockerProtectionStatus.FVE_E_NOT_ACTIVATED)
                    {
                        string logMessage = string.Empty;
                        if (!string.IsNullOrEmpty(bitLockerVolume.DriveLetter))
                        {
                            logMessage = "[" + DateTime.Now.ToString() + "] Bitlocker is not enabled for volume [" + bitLockerVolume.DriveLetter + " ]";
                        }
                        else
                        {
                            logMessage = "[" + DateTime.Now.ToString() + "] Bitlocker is not enabled for DeviceID [" + bitLockerVolume.DeviceID + " ]";
                        }
                        FileLogger.WriteToFile(logMessage);
                    }
                    else
                    {
                        FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Failed to resume BitLocker protection. Return code: " + bitLckrKeyProtectorStatus.ToString());
                        // One failure makes the whole result false, but the loop still tries the
                        // remaining volumes.
                        isResumed = false;
                    }
                }
            }
            return isResumed;
        }

        /// <summary>
        /// Runs the BitLocker steps in a fixed order: it refuses while any boot volume is
        /// converting, returns false when no boot volume is protected, then suspends. True means at
        /// least one boot volume was suspended. Every other outcome, including an exception from
        /// any step, returns false after logging.
        /// </summary>
        public static bool SuspendBitLockerIfEnabled()
        {
            try
            {
                if (IsBitLockerOperationInProgress())
                {
                    FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] BitLocker operation is in progress, cannot suspend bitlocker");
                    return false;
                }

                bool status = false;
                // A fresh false flag is passed, so IsBitLockerEnabledOnAnyOSVolume always writes
                // its status line on this path; the flag's new value is not read afterward.
                if (!IsBitLockerEnabledOnAnyOSVolume(ref status))
                {
                    FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] BitLocker is not enabled on any OS volume, no need to suspend BitLocker");
                    return false;
                }
                // The suspended-volume list is not kept here and ReEnableBitLockerOnOSVolume is
                // not called on this path; the log line relies on protection coming back after the
                // reboot.
                if (SuspendBitLockerOnOSVolume(out IList<EncryptableVolume> bitLockerEnabledOslist))
                {
                    FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Bitlocker protection suspended, will get re-enabled after reboot");
                    return true;
                }
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Unable to suspend BitLocker protection");
                return false;
            }
            catch (Exception ex)
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Error while SuspendBitLockerIsEnabled " + ex.Message);
            }
            return false;
        }
        #endregion

        #region Get System Firmware GUID
        /// <summary>
        /// Returns the named value as a string, or empty when the value is missing or reading it
        /// throws, so callers can log the result without null checks. For a binary or multi-string
        /// value, ToString gives the array type name rather than its contents.
        /// </summary>
        private static string GetRegistryValue(RegistryKey key, string valueName)
        {
            try
            {
                return key.GetValue(valueName)?.ToString() ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        private static string ExtractDeviceLabel(string deviceDesc)
        {
            if (string.IsNullOrWhiteSpace(deviceDesc))
            {
                return string.Empty;
            }

            int semicolonIndex = deviceDesc.LastIndexOf(';');
            // The upper bound rules out a trailing semicolon. For "abc;" the index is 3 and the
            // length is 4, so nothing follows and empty is returned.
            if (semicolonIndex >= 0 && semicolonIndex < deviceDesc.Length - 1)
            {
                return deviceDesc.Substring(semicolonIndex + 1).Trim();
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns false only when the query finds more than one System Firmware entity, which
        /// makes GetSystemFirmwareGUID give up. Otherwise it returns true: with the GUID when a
        /// DeviceID matches, or with an empty GUID when none matches or an exception is caught,
        /// which sends the caller to the registry fallback.
        /// </summary>
        private static bool GetSystemFirmwareGUIDUsingWMI(out string inventoriedGUID)
        {
            inventoriedGUID = string.Empty;
            try
            {
                // The LIKE pattern with % on both sides matches any name containing "System
                // Firmware", and PNPClass narrows the search to firmware devices.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE PNPClass = 'Firmware' AND Name LIKE '%System Firmware%'"))
                {
                    ManagementObjectCollection pnpEntities = searcher.Get();
                    if (pnpEntities.Count > 1)
                    {
                        FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Warning: Multiple System Firmware entries found. This may indicate a misconfiguration.");
                        FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Aborting firmware Installation");
                        return false;
                    }
                    foreach (ManagementObject pnpEntity in pnpEntities.Cast<ManagementObject>())
                    {
                        string deviceID = pnpEntity["DeviceID"]?.ToString();
                        // The pattern is anchored at the start and ends at the closing brace. For
                        // a DeviceID such as UEFI\RES_{1234-ABCD}\0000 the match is
                        // UEFI\RES_{1234-ABCD}, without the instance suffix. A null DeviceID makes
                        // Regex.Match throw, and the outer catch logs it.
                        Match match = Regex.Match(deviceID, @"^UEFI\\RES_\{[0-9A-Fa-f\-]+\}");
                        if (match.Success)
                        {
                            FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] System Firmware GUID Inventoried: " + deviceID);
                            // The registry path uses the full DeviceID, suffix included, to reach
                            // that device's Device Parameters key. Version and status are only
                            // logged, and a missing key does not change the result.
                            string deviceRegKeyPath = @"SYSTEM\CurrentControlSet\Enum\" + deviceID + @"\Device Parameters";
                            using (RegistryKey deviceKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(deviceRegKeyPath))
                            {
                                if (deviceKey != null)
                                {
                                    string firmwareVersion = GetRegistryValue(deviceKey, "FirmwareVersion");
                                    string firmwareStatus = GetRegistryValue(deviceKey, "FirmwareStatus");
                                    FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Firmware Version found on system: " + firmwareVersion);
                                    FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Firmware Status: " + firmwareStatus);
                                }
                            }
                            inventoriedGUID = match.Value;
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Error reading PnPDevices" + ex.Message);
            }
            // Reached when no entity matched or after a caught exception. True with an empty GUID
            // tells the caller to try the registry.
            return true;
        }
        /// <summary>
        /// Walks HKLM\SYSTEM\CurrentControlSet\Enum\UEFI. For each child key whose name contains
        /// RES_{...}, it checks every instance subkey for a display name containing "System
        /// Firmware", ignoring case. Each hit adds one entry, so two matching instances of one GUID
        /// give two entries. Returns the single match upper-cased, or empty when there are none or
        /// several. After an exception, the matches gathered so far are still judged.
        /// </summary>
        private static string GetSystemFirmwareGUIDUsingRegistry()
        {
            List<string> firmwareMatches = new List<string>();
            string inventoriedGUID = string.Empty;
            try
            {
                string uefiPath = @"SYSTEM\CurrentControlSet\Enum\UEFI";
                using (RegistryKey uefiKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(uefiPath))
                {
                    if (uefiKey == null)
                    {
                        FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] No UEFI firmware entries found.");
                        return inventoriedGUID;
                    }

                    foreach (string deviceKeyName in uefiKey.GetSubKeyNames())
                    {
                        FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Device Key: " + deviceKeyName);

                        // The braces are literal because they do not form a valid quantifier, and
                        // the match is not anchored. match.Value keeps RES_{...} with its braces,
                        // so key RES_{1234-ABCD} yields UEFI\RES_{1234-ABCD}, the same shape the
                        // WMI path returns.
                        Match match = Regex.Match(deviceKeyName, @"RES_{([0-9a-fA-F\-]+)}");
                        if (!match.Success)
                        {
                            FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] No GUID found in key name.");
                            continue;
                        }

                        string extractedGUID = $"UEFI\\{match.Value}";
                        FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Extracted GUID: " + extractedGUID);

                        using (RegistryKey deviceParentKey = uefiKey.OpenSubKey(deviceKeyName))
                        {
                            if (deviceParentKey == null)
                            {
                                continue;
                            }

                            // Each device key holds one subkey per device instance, and every
                            // instance is checked.
                            foreach (string deviceSubKeyName in deviceParentKey.GetSubKeyNames())
                            {
                                using (RegistryKey deviceSubKey = deviceParentKey.OpenSubKey(deviceSubKeyName))
                                {
                                    if (deviceSubKey == null)
                                    {
                                        continue;
                                    }

                                    string friendlyName = GetRegistryValue(deviceSubKey, "FriendlyName");
                                    string deviceLabel = ExtractDeviceLabel(GetRegistryValue(deviceSubKey, "DeviceDesc"));
                                    // FriendlyName wins. Otherwise the label after the semicolon
                                    // in DeviceDesc is used, and if both are blank the name is
                                    // empty and cannot match.
                                    string displayName = !string.IsNullOrWhiteSpace(friendlyName) ? friendlyName :
                                                         !string.IsNullOrWhiteSpace(deviceLabel) ? deviceLabel : string.Empty;

                                    if (displayName?.IndexOf("System Firmware", StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] System Firmware GUID Inventoried: " + extractedGUID);

                                        using (RegistryKey deviceParameters = deviceSubKey.OpenSubKey(@"Device Parameters"))
                                        {
                                            if (deviceParameters == null)
                                            {
                                                // This continue moves to the next instance, so a
                                                // matching device without Device Parameters is not
                                                // added to firmwareMatches even though its GUID was
                                                // already logged as inventoried.
                                                continue;
                                            }

                                            string firmwareVersion = GetRegistryValue(deviceParameters, "FirmwareVersion");
                                            string firmwareStatus = GetRegistryValue(deviceParameters, "FirmwareStatus");
                                            FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Firmware Version found on system: " + firmwareVersion);
                                            FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Firmware Status: " + firmwareStatus);
                                        }

                                        firmwareMatches.Add(extractedGUID);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Error reading UEFI Firmware Registry" + ex.Message);
            }

            // More than one hit, even the same GUID from two instances, aborts with an empty
            // result.
            if (firmwareMatches.Count > 1)
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Warning: Multiple System Firmware entries found. This may indicate a misconfiguration.");
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Aborting firmware Installation");
                return inventoriedGUID;
            }
            // ToUpper turns UEFI\RES_{ab-cd} into UEFI\RES_{AB-CD}. With no hits, FirstOrDefault
            // is null and the empty string is returned.
            return firmwareMatches.FirstOrDefault()?.ToUpper() ?? inventoriedGUID;
        }

        /// <summary>
        /// Tries WMI first and returns empty at once when WMI reports several firmware entities,
        /// without trying the registry. An empty WMI result falls back to the registry walk.
        /// Callers get the GUID or an empty string, never null.
        /// </summary>
        public static string GetSystemFirmwareGUID()
        {
            if (!GetSystemFirmwareGUIDUsingWMI(out string inventoriedGUID))
            {
                return string.Empty;
            }
            if (string.IsNullOrWhiteSpace(inventoriedGUID))
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Not able to inventory System Firmware GUID using PnP WMI Class");
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Lets try using UEFI Enum registry");
                inventoriedGUID = GetSystemFirmwareGUIDUsingRegistry();
                if (string.IsNullOrWhiteSpace(inventoriedGUID))
                {
                    FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] No UEFI firmware entries found using registry as well.");
                }
                else
                {
                    FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Final Inventoried PnP GUID." + inventoriedGUID);
                }
            }
            return inventoriedGUID;
        }
        #endregion

        #region BIOS
        /// <summary>
        /// Delegates to IsBypassPasswordEnabled with no other logic.
        /// </summary>
        public static bool IsBypassBiosAdminPwdEnabled()
        {
            return IsBypassPasswordEnabled();
        }

        /// <summary>
        /// Maps IsPasswordSet 0 to PasswordNotSet and 1 to PasswordSet. Any other value, or a null
        /// instance, gives Unknown.
        /// </summary>
        private static BiosPasswordStatus GetPasswordStatus(PasswordObject instance)
        {
            BiosPasswordStatus returnValue = BiosPasswordStatus.Unknown;
            if (instance != null)
            {
                switch (instance.IsPasswordSet)
                {
                    case 0:
                        return BiosPasswordStatus.PasswordNotSet;
                    case 1:
                        return BiosPasswordStatus.PasswordSet;
                    default:
                        return BiosPasswordStatus.Unknown;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the status of the first password instance whose NameId equals passwordType
        /// exactly. Returns Unknown when none matches or enumeration fails. An exception on one
        /// instance is logged and the loop moves on to the next.
        /// </summary>
        public static BiosPasswordStatus GetBiosPasswordStatusFromWmi(string passwordType)
        {
            BiosPasswordStatus returnValue = BiosPasswordStatus.Unknown;
            try
            {
                foreach (PasswordObject instance in PasswordObject.GetInstances())
                {
                    try
                    {
                        if (instance.NameId != passwordType)
                        {
                            continue;
                        }
                        return GetPasswordStatus(instance);
                    }
                    catch (Exception ex)
                    {
                        FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Unable to get Password Set value from WMI class instance: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Unable to get Password Set value from WMI class: " + ex.Message);
            }
            return returnValue;
        }

        public static bool IsBiosPasswordSet()
        {
            // Only PasswordSet gives true. PasswordNotSet and Unknown, including a failed WMI
            // read, both give false.
            return (GetBiosPasswordStatusFromWmi(BIOSPASSWORD) == BiosPasswordStatus.PasswordSet);
        }

        /// <summary>
        /// Scans BIOS enumeration attributes for PasswordBypass. The first such instance with
        /// RebootBypass gives true, and the first with Disabled gives false. Any other value,
        /// parsed or not, is passed over and the scan continues. No decisive instance, or an error,
        /// gives false.
        /// </summary>
        public static bool IsBypassPasswordEnabled()
        {
            try
            {
                foreach (EnumerationAttribute instance in EnumerationAttribute.GetInstances())
                {
                    try
                    {
                        string attributeName = instance.AttributeName;
                        string currentValue = instance.CurrentValue;

                        // TryParse ignores case, and like any Enum.TryParse it also accepts a
                        // numeric string, converting it to the enum value with that number.
                        if (PASSWORD_BYPASS.Equals(attributeName, StringComparison.OrdinalIgnoreCase) &&
                            Enum.TryParse<BypassPassword>(currentValue, true, out BypassPassword bypassPassword))
                        {
                            if (bypassPassword == BypassPassword.RebootBypass)
                            {
                                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Password Bypass Property is Enabled");
                                return true;
                            }
                            else if (bypassPassword == BypassPassword.Disabled)
                            {
                                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Password Bypass Property is Disabled");
                                return false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Error fetching value for Password Bypass BIOS Property: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Unable to get the 'PasswordBypass' wmi class instance: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Same scan as IsBypassPasswordEnabled, for the capsule-update attribute. Enabled gives
        /// true and Disabled gives false. Everything else, including no matching attribute or an
        /// enumeration error, also gives false.
        /// </summary>
        public static bool IsCapsuleUpdateEnabled()
        {
            try
            {
                foreach (EnumerationAttribute instance in EnumerationAttribute.GetInstances())
                {
                    try
                    {
                        string attributeName = instance.AttributeName;
                        string currentValue = instance.CurrentValue;

                        if (CAPSULE_FIRMWARE_UPDATE.Equals(attributeName, StringComparison.OrdinalIgnoreCase) &&
                            Enum.TryParse<CapsuleUpdate>(currentValue, true, out CapsuleUpdate capsuleUpdate))
                        {
                            if (capsuleUpdate == CapsuleUpdate.Enabled)
                            {
                                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Capsule Update BIOS Property is Enabled");
                                return true;
                            }
                            else if (capsuleUpdate == CapsuleUpdate.Disabled)
                            {
                                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Capsule Update BIOS Property is Disabled");
                                return false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Error fetching value for Capsule Update BIOS Property: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Unable to get the 'CapsuleFirmwareUpdate' wmi class instance: " + ex.Message);
            }
            return false;
        }
        #endregion
    }
}
