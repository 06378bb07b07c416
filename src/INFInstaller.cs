/*
 * Installs, pre-installs and uninstalls driver INF files through DCHUDirectDriverInstaller and
 * DCHUDirectDriverUnInstaller, reporting each outcome as an integer where 0 is success. The
 * instance methods Install, PreInstall and Uninstall each act on one path. The static helpers
 * resolve relative INF names under an extraction directory, call the instance method for each
 * name, and stop at the first nonzero code. installAllINFFiles runs the groups in a fixed order
 * with pauses between them, and installINFFiles records each installed name in a static list that
 * UninstallFailedINFs later walks to remove them. Reboot requests from any call are merged into
 * one out flag.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ObdaRel
{
    /// <summary>
    /// Implements IMUPInstaller for INF drivers; instances hold no state of their own, while the
    /// static installedINFs list is shared by every caller in the process.
    /// </summary>
    class INFInstaller : IMUPInstaller
    {
        /****
         * Get the command line parameters that will be used for the installation of inf files
         ***/
        public string FormCmdLineParas(string installName, Dictionary<string,string> infDict)
        {
            throw new NotImplementedException();
        }
        /***
         * Get the return codes of MUP installs
         **/
        public string getInstallStatus(int retCode, Dictionary<int, string> mapRetCodes)
        {
            throw new NotImplementedException();
        }
        /**
         * Get the known return codes of inf installations
         **/
        public Dictionary<int, string> getInstallerReturnCodes(MUPDefinition mupDef)
        {
            // Builds a fresh dictionary on each call, so a caller may change it without affecting
            // later calls; key 0 is the only entry whose text does not begin with "Fail".
            return new Dictionary<int, string>
            {
                {0, "Suceess" },
                {-1, "Fail: ERROR_ACCESS_DENIED" },
                {-2, "Fail: ERROR_FILE_NOT_FOUND"},
                {-3, "Fail: ERROR_INVALID_FLAGS"},
                {-4, "Fail: ERROR_IN_WOW64"},
                {-5, "Fail: FILE_PATH_EMPTY_OR_NULL"},
                {1, "Fail: ERROR_IN_INF_INSTALLATION"}
            };
        }
        /**
         * This function will pre-install All INF files present inside Tools Folder
         */
        public int PreInstall(string installName, string infFileDir, out bool rebootFlag)
        {
            rebootFlag = false;
            bool reboot = false;
            // Starts at 1 so that an exception thrown before the driver call returns the failure
            // code 1.
            int installationReturnCode = 1;
            // Unlike Install, which passes flags 0, pre-install passes this fixed flag value
            // together with a whole directory rather than a single file.
            uint flags = 64u;
            
                
               
            try
            {

                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Pre-Installing inf files present inside: " + infFileDir);
                // The driver call sets reboot by ref; it is copied to rebootFlag only when true,
                // so rebootFlag otherwise keeps its initial false.
                installationReturnCode = DCHUDirectDriverInstaller.InstallDCHUDriver(IntPtr.Zero, infFileDir, flags, ref reboot);
                if (reboot)
                {
                    rebootFlag = reboot;
                }
                return installationReturnCode;

            }
            catch (Exception e)
            {
                // The exception is logged, not rethrown, so callers see the failure only as the
                // code 1.
                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Pre-Install Driver failed with error:" + e);
            }
            return installationReturnCode;

        }
        /***
         * This function will be used to install INF files in USING DCHU API
         */
        public int Install(string installName, string infFile, out bool rebootFlag)
        {
            rebootFlag = false;
            bool reboot = false;
            int installationReturnCode = 1;
            try
            {
                // A missing file returns 1 before any driver call, leaving rebootFlag false.
                if (!CommonUtilities.isFilePresent(infFile))
                {
                    FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Error: inf file is not present in the location. Exiting.. " + infFile);
                    return 1;
                }


                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Installing inf file: " + infFile);

                // Flags 0 installs the single INF at infFile, and the returned code is passed
                // through unchanged.
                installationReturnCode = DCHUDirectDriverInstaller.InstallDCHUDriver(IntPtr.Zero, infFile, 0, ref reboot);
                if (reboot)
                {
                    rebootFlag = reboot;
                }
                return installationReturnCode;

            }
            catch (Exception e)
            {
                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Install Driver failed with error:" + e);
            }
            return installationReturnCode;

        }
        /**
         * parse all the INF data available from the MUP.xml
         */
        public void ParseMUPXmlData(MUPDefinition mupDef)
        {
            throw new NotImplementedException();
        }
        /**
         * This function will be used to install a list of inf files available
         * This will also keep track of installed inf files
         */
        public static bool installINFFiles(IMUPInstaller mupInstaller, string extDir, List<string> infFiles, out bool rebootFlag)
        {
            rebootFlag = false;
            // Normalizes extDir to an absolute path ending in exactly one separator, so the prefix
            // test below cannot match a sibling directory: with base C:\ext\, the path
            // C:\ext2\a.inf fails StartsWith while C:\ext\a.inf passes.
            string baseDir = Path.GetFullPath(extDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            foreach (var infFile in infFiles)
            {
                // Rooted names are refused because Path.Combine returns a rooted second argument
                // unchanged and discards baseDir.
                if (string.IsNullOrEmpty(infFile) || Path.IsPathRooted(infFile))
                {
                    FileLogger.WriteToFile($"[{DateTime.Now}] Security: INF path rejected (rooted or empty): {infFile}");
                    return false;
                }
                // GetFullPath resolves "." and ".." segments, so ..\a.inf under C:\ext\ becomes
                // C:\a.inf and fails the prefix test; the comparison ignores case, as Windows
                // paths do.
                string fullPath = Path.GetFullPath(Path.Combine(baseDir, infFile));
                if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                {
                    FileLogger.WriteToFile($"[{DateTime.Now}] Security: INF path traversal blocked for {infFile}");
                    return false;
                }
                bool rFlag = false;
                // The absolute path goes to the instance Install, which checks that the file
                // exists; installName is passed empty.
                int installationStatus = mupInstaller.Install("", fullPath, out rFlag);
                if (installationStatus != 0)
                {
                    FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Installation failed for {fullPath}" + "with return code " + installationStatus);
                    // Returns at the first failure; names installed earlier in this call remain in
                    // installedINFs.
                    return false;
                }
                // rebootFlag becomes true if any file asks for a reboot and is never reset inside
                // the loop.
                if (rFlag)
                {
                    rebootFlag = true;
                }
                // Stores the relative name rather than fullPath, so UninstallFailedINFs can
                // resolve it again against an extraction directory.
                installedINFs.Add(infFile);
            }
            return true;
        }
        /**
         * This function will be used to Uninstall a list of INF files
         */
        public static bool UninstallINFFiles(IMUPInstaller mupInstaller, string extDir, List<string> infFiles)
        {
            // Uses the same base normalization and path checks as installINFFiles, and rejects the
            // whole list at the first bad entry.
            string baseDir = Path.GetFullPath(extDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            foreach (var infFile in infFiles)
            {
                if (string.IsNullOrEmpty(infFile) || Path.IsPathRooted(infFile))
                {
                    FileLogger.WriteToFile($"[{DateTime.Now}] Security: INF uninstall path rejected (rooted or empty): {infFile}");
                    return false;
                }
                string fullPath = Path.GetFullPath(Path.Combine(baseDir, infFile));
                if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                {
                    FileLogger.WriteToFile($"[{DateTime.Now}] Security: INF uninstall path traversal blocked for {infFile}");
                    return false;
                }
                // Stops at the first nonzero code, leaving the later entries uninstalled.
                int uninstallationStatus = mupInstaller.Uninstall("", fullPath);
                if (uninstallationStatus != 0)
                {
                    FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Uninstallation failed for {fullPath}" + "with return code " + uninstallationStatus);
                    return false;
                }
            }
            return true;
        }
        /**
         * This function will be used to uninstall one inf file with DCHU API
         */
        public int Uninstall(string installName, string infFile)
        {
            bool reboot = false;

            try
            {

                // Returns 1 for a missing file without calling the uninstaller.
                if (!CommonUtilities.isFilePresent(infFile))
                {
                    FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Error: inf file is not present in the location. Exiting.. " + infFile);
                    return 1;
                }
                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Uninstalling inf file: " + infFile);

                int uninstallationReturnCode = DCHUDirectDriverUnInstaller.UninstallDCHUDriver(IntPtr.Zero, infFile, 0, ref reboot);
                return uninstallationReturnCode;

            }
            catch (Exception e)
            {
                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Uninstallation of Driver failed with error:" + e);
            }
            // Reached only after a caught exception, and gives the failure code 1.
            return 1;
        }

        /// <summary>
        /// Uninstalls every name recorded by installINFFiles, resolving each against extDir, and
        /// returns 0 when all succeed or 1 otherwise.
        /// </summary>
        public static int UninstallFailedINFs(IMUPInstaller mupInstaller, string extDir)
        {
            string logMsg = string.Empty;
            List<string> installedINF = getinstalledINFs();
            if (UninstallINFFiles(mupInstaller, extDir, installedINF))
            {
                FileLogger.WriteToFile(logMsg);
                return 0;
            }
            logMsg = $"[{DateTime.Now.ToString()}] Overall INF uninstallations failed. Exiting...";
            FileLogger.WriteToFile(logMsg);
            return 1;
        }

        /**
         * API to pre-install both base and extension packages
         */
        public static bool preInstallAllINFFiles(IMUPInstaller mupInstaller, string extDir, Dictionary<string, List<string>> infFilesDict, out bool rebootFlag)
        {
            rebootFlag = false;
            bool rFlag = false;

            //If we are installing the INF files present inside tool folder for base and extension packages we are installing them together
            int installationStatus = mupInstaller.PreInstall("", extDir, out rFlag);
            // Waits three seconds after the pre-install call, whatever its result, before the
            // status is checked.
            System.Threading.Thread.Sleep(3000);
            if (installationStatus != 0)
            {
                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Pre-Installation failed for infs present in {extDir}" + "with return code "+ installationStatus);
                return false;
            }
            if (rFlag)
            {
                rebootFlag = rFlag;
            }
            return true;
        }
        /**
       * API to install both base and extension packages
       */
        public static bool installAllINFFiles(IMUPInstaller mupInstaller, string extDir, Dictionary<string, List<string>> infFilesDict, out bool rebootFlag)
        {
            List<string> infFiles = new List<string>();
            rebootFlag = false;
            bool rFlag = false;
            // Groups run in the order base, extension, component; each is optional, and the first
            // group that fails ends the method with false and skips the rest.
            if (infFilesDict.ContainsKey("base"))
            {
                infFiles = infFilesDict["base"];
                bool retflag = installINFFiles(mupInstaller, extDir, infFiles, out rFlag);
                // The three-second pause follows the base group and is taken before its result is
                // checked.
                System.Threading.Thread.Sleep(3000);
                if (!retflag)
                {
                    FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Base INF installation failed:" + string.Join(", ", infFiles)); return false;
                }
                if (rFlag)
                {
                    rebootFlag = rFlag;
                }

            }
            // The staging delay is in seconds and is clamped: 0, negatives and values above 10
            // become 10, so 5 waits 5 s and 15 waits 10 s; the wait runs even when there is no
            // base group.
            int delayForStage = ContentNodeProcessor.getStagingDelay();

            if (delayForStage > 10 || delayForStage <= 0)
            {
                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] delay in MUP.xml is greater than 10 or less than or equal to 0. Delay is considered as 10");
                delayForStage = 10;
            }

            FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] delay is initiated: {delayForStage}");

            System.Threading.Thread.Sleep(delayForStage * 1000);
            if (infFilesDict.ContainsKey("extension"))
            {
                infFiles = infFilesDict["extension"];
                // rFlag is reused across groups; installINFFiles sets it to false on entry, and
                // rebootFlag is only ever raised, so a reboot request from any group survives.
                if (!installINFFiles(mupInstaller, extDir, infFiles, out rFlag))
                {
                    FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Extension INF installation failed: " + string.Join(", ", infFiles)); return false;
                }
                if (rFlag)
                {
                    rebootFlag = rFlag;
                }

            }
            if (infFilesDict.ContainsKey("component"))
            {
                infFiles = infFilesDict["component"];
                if (!installINFFiles(mupInstaller, extDir, infFiles, out rFlag))
                {
                    FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Component INF installation failed: " + string.Join(", ", infFiles)); return false;
                }
                if (rFlag)
                {
                    rebootFlag = rFlag;
                }

            }
            return true;
        }

        /// <summary>
        /// Shared by all instances and calls in the process; installINFFiles appends to it and
        /// getinstalledINFs exposes it.
        /// </summary>
        private static List<String> installedINFs = new List<string>();
        /**
           * Get the list of all installed infs
           */
        public static List<string> getinstalledINFs()
        {
            // Returns the field itself, not a copy, so later additions by installINFFiles are
            // visible to the caller and any change the caller makes alters the record.
            return installedINFs;
        }

    }
}
