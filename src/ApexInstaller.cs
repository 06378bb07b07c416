/*
 * Provisions an appx package on the running Windows image through in-process PowerShell, after
 * first removing any provisioned package whose display name matches. FormCmdLineParas turns a
 * dictionary of package file names into one argument string. Install parses that string back with
 * ParseCmdLineArgs, checks that the named files exist, and picks one of four
 * Add-AppxProvisionedPackage variants depending on whether a license and dependencies were given.
 * Each install variant calls UnInstallPackage before running its own PowerShell instance, and each
 * reports 0 for success and 1 for failure, matching the map from getInstallerReturnCodes that
 * getInstallStatus turns into text. Progress and PowerShell error records are written to
 * FileLogger along the way.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;

namespace ObdaRel
{
    /// <summary>
    /// Implements IMUPInstaller. PreInstall and Uninstall do no work and return -1, which has no
    /// entry in the return-code map, so installs go through Install and removal goes through the
    /// static UninstallFailedAppx.
    /// </summary>
    class ApexInstaller : IMUPInstaller
    {
        /// <summary>
        /// Error is pinned to 1, the failure code of getInstallerReturnCodes.
        /// </summary>
        private enum AppxInstallStatus { Success, Error = 1 }

        #region IMUPInstaller interface implementation

        /// <summary>
        /// Check if file present at the given file path
        /// </summary>
        /// <param name="filePath"></param>
        private bool IsFilePresent(string filePath)
        {
            // The missing path is logged before false is returned, so every failed check in
            // Install leaves the exact path in the log.
            if (!System.IO.File.Exists(filePath))
            {
                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] {filePath} NOT FOUND.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validate if the passed parameter is invalid
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="parameterName"></param>
        private static bool ValidParameter(string parameter, string parameterName)
        {
            // Null and empty both count as missing. The log line names the parameter by the label
            // the caller passes, not by its command-line key.
            if (string.IsNullOrEmpty(parameter))
            {
                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Mandatory Argument: " + parameterName + " not passed.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks up provisioned packages by display name, then removes the match by its full
        /// package name, because removal takes the package name rather than the display name.
        /// Returns 0 when the package was removed, when nothing matched, and also when the lookup
        /// did not complete, since that branch only logs. Returns 1 only when the removal does not
        /// complete or an exception is thrown.
        /// </summary>
        public int UnInstallPackage(string appxName)
        {
            try
            {
                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Checking if Appx-Package is already present, if present then need to de-provision it first.");
                // Each method creates and disposes its own PowerShell instance, so no pipeline
                // state carries over from this removal to the install that follows.
                using (PowerShell PowerShellInstance = PowerShell.Create())
                {
                    FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] PowerShell Command to Fetch the Provisioned Appx Packages: Get-AppProvisionedPackage -Online");
                    PowerShellInstance.AddScript(@"Get-AppProvisionedPackage -Online");
                    // PSOutput holds one PSObject per provisioned package, and its DisplayName and
                    // PackageName properties are read below.
                    Collection<PSObject> PSOutput = PowerShellInstance.Invoke();
                    // Only the invocation state decides the branch; the error records are looked
                    // at just when the state is not Completed.
                    if (PowerShellInstance.InvocationStateInfo.State == PSInvocationState.Completed)
                    {
                        FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] PowerShell Invoke completed successfully for Get-AppProvisionedPackage.");
                        string existingAppxPackageName = string.Empty;
                        // When several packages share the display name, each match overwrites the
                        // previous one, so only the last match is removed. A package object
                        // without a DisplayName property throws here, and the catch turns that
                        // into 1.
                        foreach (PSObject psObject in PSOutput)
                        {
                            if (psObject != null && psObject.Properties["DisplayName"].Value.Equals(appxName))
                            {
                                existingAppxPackageName = psObject.Properties["PackageName"].Value.ToString();
                                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Found Appx-Provisioned Package Name: " + existingAppxPackageName);
                            }
                        }
                        // De-provision of the existing Appx-Package here
                        if (!string.IsNullOrEmpty(existingAppxPackageName))
                        {
                            FileLogger.WriteToFile($"[{DateTime.Now.ToString()}]  PowerShell Command to De-Provision Appx-Package: Remove-AppxProvisionedPackage -Online -PackageName" + existingAppxPackageName);
                            // Commands still holds the Get script from the first call. Without
                            // clearing it, the remove script would be appended to that pipeline
                            // instead of running alone.
                            PowerShellInstance.Commands.Clear();
                            // The package name is bound as $args[0] instead of being concatenated
                            // into the script text, so it reaches -PackageName as one value
                            // whatever characters it holds.
                            PowerShellInstance.AddScript(@"Remove-AppxProvisionedPackage -Online -PackageName $args[0]");
                            PowerShellInstance.AddArgument(existingAppxPackageName);
                            PowerShellInstance.Invoke();
                            if (PowerShellInstance.InvocationStateInfo.State == PSInvocationState.Completed)
                            {
                                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] PowerShell Invoke completed successfully for Remove-AppxProvisionedPackage.");
                                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Appx-Package De-Provisioned Successfully.");
                            }
                            else
                            {
                                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Failed to De-Provisioning existing Appx-Package. PowerShell Invoke failed.");
                                if (PowerShellInstance.HadErrors)
                                {
                                    foreach (ErrorRecord error in PowerShellInstance.Streams.Error)
                                    {
                                        FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] PowerShell Error: " + error.Exception.Message);
                                    }
                                }
                                return 1; // Error
                            }
                        }
                        else
                        {
                            FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Appx-Package not Installed/Provisioned to De-provision it.");
                        }
                    }
                    else
                    {
                        FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] PowerShell Invoke failed for Get-AppProvisionedPackage.");
                        if (PowerShellInstance.HadErrors)
                        {
                            foreach (ErrorRecord error in PowerShellInstance.Streams.Error)
                            {
                                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] PowerShell Error: " + error.Exception.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Error De-Provisioning existing Appx-Package: " + ex.Message);
                return 1; // Error
            }
            FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] UnInstallPackage completed successfully.");
            return 0;
        }

        /// <summary>
        /// Removes any provisioned copy first and ignores that result, so a failed removal still
        /// lets the add go ahead. Install calls this only when both a license and at least one
        /// dependency path are given.
        /// </summary>
        public int InstallAppx(string appxPath, string appxName, string licensePath, string dependencyPackagePath)
        {
            try
            {
                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Installing Appx-Package with Dependency and License.");
                // De-provision if already existing Appx-Package
                UnInstallPackage(appxName);
                using (PowerShell PowerShellInstance = PowerShell.Create())
                {
                    // The log shows the dependency list as one comma-separated string, while the
                    // script below receives it already split.
                    FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] PowerShell Command to Install/Provision Appx-Package: Add-AppxProvisionedPackage -Online -PackagePath " + appxPath + " -DependencyPackagePath " + dependencyPackagePath + " -LicensePath " + licensePath);
                    // dependencyPackagePath is a single string that may hold comma-separated
                    // paths. It is split, so that each path binds as one element through $args.
                    PowerShellInstance.AddScript(@"Add-AppxProvisionedPackage -Online -PackagePath $args[0] -DependencyPackagePath $args[1] -LicensePath $args[2]");
                    PowerShellInstance.AddArgument(appxPath);
                    PowerShellInstance.AddArgument(dependencyPackagePath.Split(','));
                    PowerShellInstance.AddArgument(licensePath);
                    PowerShellInstance.Invoke();
                    // Exceptions from Invoke go to the catch below. A state other than Completed
                    // falls through to the Error return after the error records are logged.
                    if (PowerShellInstance.InvocationStateInfo.State == PSInvocationState.Completed)
                    {
                        FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] PowerShell Invoke completed successfully for Add-AppxProvisionedPackage.");
                        FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Appx-Package Installed Successfully.");
                        return (int)AppxInstallStatus.Success; // Success
                    }
                    else
                    {
                        FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Error Installing Appx-Package. PowerShell Invoke failed.");
                        if (PowerShellInstance.HadErrors)
                        {
                            foreach (ErrorRecord error in PowerShellInstance.Streams.Error)
                            {
                                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] PowerShell Error: " + error.Exception.Message);
                            }
                        }
                    }
                }
                return (int)AppxInstallStatus.Error; // Error
            }
            catch (Exception ex)
            {
                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Error Installing Appx-Package: " + ex.Message);
                return (int)AppxInstallStatus.Error; // Error
            }
        }

        /// <summary>
        /// Same flow as InstallAppx but without -LicensePath. Install chooses it when dependencies
        /// are given and no license is.
        /// </summary>
        public int InstallAppxWithDependencyAppx(string appxPath, string appxName, string dependencyPackagePath)
        {
            try
            {
                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Installing Appx-Package with Dependency.");
                UnInstallPackage(appxName);
                using (PowerShell PowerShellInstance = PowerShell.Create())
                {
                    FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] PowerShell Command to Install/Provision Appx-Package: Add-AppxProvisionedPackage -Online -PackagePath " + appxPath + " -DependencyPackagePath " + dependencyPackagePath);
                    PowerShellInstance.AddScript(@"Add-AppxProvisionedPackage -Online -PackagePath $args[0] -DependencyPackagePath $args[1]");
                    PowerShellInstance.AddArgument(appxPath);
                    // Splitting "C:\x\a.appx,C:\x\b.appx" gives a two-element array, which is
                    // passed as a single argument so that $args[1] carries both paths.
                    PowerShellInstance.AddArgument(dependencyPackagePath.Split(','));
                    PowerShellInstance.Invoke();
                    if (PowerShellInstance.InvocationStateInfo.State == PSInvocationState.Completed)
                    {
                        FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] PowerShell Invoke completed successfully for Add-AppxProvisionedPackage.");
                        FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Appx-Package Installed Successfully." + dependencyPackagePath);
                        return (int)AppxInstallStatus.Success; // Success
                    }
                    else
                    {
                        FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Error Installing Appx-Package. PowerShell Invoke failed.");
                        if (PowerShellInstance.HadErrors)
                        {
                            foreach (ErrorRecord error in PowerShellInstance.Streams.Error)
                            {
                                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] PowerShell Error: " + error.Exception.Message);
                            }
                        }
                    }
                }
                return (int)AppxInstallStatus.Error; // Error
            }
            catch (Exception ex)
            {
                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Error Installing Appx-Package: " + ex.Message);
                return (int)AppxInstallStatus.Error; // Error
            }
        }

        /// <summary>
        /// Same flow with a license and no dependencies. Install chooses it when only a license
        /// path is given.
        /// </summary>
        public int InstallAppxWithLicense(string appxPath, string appxName, string licensePath)
        {
            try
            {
                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Installing Appx-Package with License.");
                UnInstallPackage(appxName);
                using (PowerShell PowerShellInstance = PowerShell.Create())
                {
                    FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] PowerShell Command to Install/Provision Appx-Package: Add-AppxProvisionedPackage -Online -PackagePath " + appxPath + " -LicensePath " + licensePath);
                    PowerShellInstance.AddScript(@"Add-AppxProvisionedPackage -Online -PackagePath $args[0] -LicensePath $args[1]");
                    PowerShellInstance.AddArgument(appxPath);
                    PowerShellInstance.AddArgument(licensePath);
                    PowerShellInstance.Invoke();
                    if (PowerShellInstance.InvocationStateInfo.State == PSInvocationState.Completed)
                    {
                        FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] PowerShell Invoke completed successfully for Add-AppxProvisionedPackage.");
                        FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Appx-Package Installed Successfully." + licensePath);
                        return (int)AppxInstallStatus.Success; // Success
                    }
                    else
                    {
                        FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Error Installing Appx-Package. PowerShell Invoke failed.");
                        if (PowerShellInstance.HadErrors)
                        {
                            foreach (ErrorRecord error in PowerShellInstance.Streams.Error)
                            {
                                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] PowerShell Error: " + error.Exception.Message);
                            }
                        }
                    }
                }
                return (int)AppxInstallStatus.Error; // Error
            }
            catch (Exception ex)
            {
                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Error Installing Appx-Package: " + ex.Message);
                return (int)AppxInstallStatus.Error; // Error
            }
        }

        /// <summary>
        /// Used when neither a license nor dependencies are given; -SkipLicense lets the add
        /// proceed without a license file.
        /// </summary>
        public int InstallAppxDefault(string appxPath, string appxName)
        {
            try
            {
                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Installing Appx-Package with Default (SkipLicense).");
                UnInstallPackage(appxName);
                using (PowerShell PowerShellInstance = PowerShell.Create())
                {
                    FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] PowerShell Command to Install/Provision Appx-Package: Add-AppxProvisionedPackage -Online -PackagePath " + appxPath + " -SkipLicense");
                    PowerShellInstance.AddScript(@"Add-AppxProvisionedPackage -Online -PackagePath $args[0] -SkipLicense");
                    PowerShellInstance.AddArgument(appxPath);
                    PowerShellInstance.Invoke();
                    if (PowerShellInstance.InvocationStateInfo.State == PSInvocationState.Completed)
                    {
                        FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] PowerShell Invoke completed successfully for Add-AppxProvisionedPackage.");
                        FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Appx-Package Installed Successfully." + appxPath);
                        return (int)AppxInstallStatus.Success; // Success
                    }
                    else
                    {
                        FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Error Installing Appx-Package. PowerShell Invoke failed.");
                        if (PowerShellInstance.HadErrors)
                        {
                            foreach (ErrorRecord error in PowerShellInstance.Streams.Error)
                            {
                                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] PowerShell Error: " + error.Exception.Message);
                            }
                        }
                    }
                }
                return (int)AppxInstallStatus.Error; // Error
            }
            catch (Exception ex)
            {
                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Error Installing Appx-Package: " + ex.Message);
                return (int)AppxInstallStatus.Error; // Error
            }
        }

        /// <summary>
        /// Builds the argument string that Install later parses. The main package and license names
        /// are each prefixed with extDir as a whole, while the dependency value is split on commas
        /// and each part is prefixed separately. For extDir "C:\x" and entries AppxName "App", appx
        /// "m.appx" and dependency "a.appx,b.appx", the result is "-AppName App -MainAppx
        /// C:\x\m.appx -DependencyAppx C:\x\a.appx,C:\x\b.appx".
        /// </summary>
        public string FormCmdLineParas(string extDir, Dictionary<string, string> appxFilesDict)
        {
            string AppName = string.Empty;
            string MainAppx, AppxLicense, DependencyAppx;
            Dictionary<string, string> AppxPackageFiles = new Dictionary<string, string>();
            if (appxFilesDict.ContainsKey("AppxName"))
            {
                AppName = appxFilesDict["AppxName"];
            }
            // AppxName is always added, even when it is empty. That gives a bare "-AppName " with
            // no value, and the parser then reads it as empty.
            AppxPackageFiles.Add("AppxName", AppName);

            if (appxFilesDict.ContainsKey("appx"))
            {
                MainAppx = extDir + "\\" + appxFilesDict["appx"];
                AppxPackageFiles.Add("MainAppxPackage", MainAppx);
            }
            if (appxFilesDict.ContainsKey("license"))
            {
                AppxLicense = extDir + "\\" + appxFilesDict["license"];
                AppxPackageFiles.Add("AppxLicense", AppxLicense);
            }
            if (appxFilesDict.ContainsKey("dependency"))
            {
                // The dependency value keeps its raw comma-separated form here; the extDir prefix
                // is applied to each element further down.
                DependencyAppx = appxFilesDict["dependency"];
                AppxPackageFiles.Add("DependencyAppxPackage", DependencyAppx);
            }
            // Pieces are appended in a fixed order: name, main package, license, then
            // dependencies. A key absent from appxFilesDict simply produces no switch.
            string arguments = string.Empty;
            // AppName
            if (AppxPackageFiles.ContainsKey("AppxName"))
            {
                arguments += "-AppName ";
                arguments += AppxPackageFiles["AppxName"];
            }
            // Main Appx Package
            if (AppxPackageFiles.ContainsKey("MainAppxPackage"))
            {
                arguments += " -MainAppx ";
                arguments += AppxPackageFiles["MainAppxPackage"];
            }
            // Main Appx License
            if (AppxPackageFiles.ContainsKey("AppxLicense"))
            {
                arguments += " -AppxLicense ";
                arguments += AppxPackageFiles["AppxLicense"];
            }
            // Dependencies if any
            if (AppxPackageFiles.ContainsKey("DependencyAppxPackage"))
            {
                arguments += " -DependencyAppx ";
                string dependencyAppx = AppxPackageFiles["DependencyAppxPackage"];
                string[] dependencyAppxList = dependencyAppx.Split(',');
                foreach (string element in dependencyAppxList)
                {
                    // Giving every element a trailing comma lets the loop treat all elements
                    // alike; the comma left after the last one is removed by the TrimEnd below.
                    DependencyAppx = extDir + "\\" + element + ",";
                    arguments += DependencyAppx;
                }
            }
            // The dependency list is appended last, so this strips the separator left after its
            // final element.
            arguments = arguments.TrimEnd(','); // Trim last comma
            return arguments;
        }

        /// <summary>
        /// Returns the text for a known code and an empty string otherwise, for example for the -1
        /// from PreInstall or Uninstall.
        /// </summary>
        public string getInstallStatus(int retCode, Dictionary<int, string> mapRetCodes)
        {
            if (mapRetCodes.ContainsKey(retCode))
            {
                return mapRetCodes[retCode];
            }
            return string.Empty;
        }

        /// <summary>
        /// The map is fixed. mupDef is not read, so every call returns the same three entries.
        /// </summary>
        public Dictionary<int, string> getInstallerReturnCodes(MUPDefinition mupDef)
        {
            Dictionary<int, string> retCodes = new Dictionary<int, string>();
            retCodes.Add(0, "SUCCESS");// MUP Return Code to indicate Success
            retCodes.Add(1, "FAIL: Installation failure");// MUP Return Code to indicate Failure
            retCodes.Add(2, "FAIL: Log folder not found");// MUP Return Code to indicate Failure
            return retCodes;
        }

        public int PreInstall(string installName, string cmdLineParas, out bool rebootFlag)
        {
            rebootFlag = false;
            return -1;
        }

        /// <summary>
        /// Reverses FormCmdLineParas, and the keys it reads keep their leading dash. Checks run in
        /// order (main path, package name, then whether the main, license and each dependency file
        /// exist), and the first failure returns 1. Otherwise the presence of a license and of
        /// dependencies picks the install variant. For example, a string with -AppxLicense but no
        /// -DependencyAppx goes to InstallAppxWithLicense. installName is not read, and rebootFlag
        /// is always false.
        /// </summary>
        public int Install(string installName, string cmdLineParas, out bool rebootFlag)
        {
            rebootFlag = false;
            Dictionary<string, string> parameters = ParseCmdLineArgs(cmdLineParas);

            string appName = parameters.ContainsKey("-AppName") ? parameters["-AppName"] : string.Empty;
            string appxPath = parameters.ContainsKey("-MainAppx") ? parameters["-MainAppx"] : string.Empty;
            string licensePath = parameters.ContainsKey("-AppxLicense") ? parameters["-AppxLicense"] : string.Empty;
            string dependencyAppxs = parameters.ContainsKey("-DependencyAppx") ? parameters["-DependencyAppx"] : string.Empty;

            // Because && short-circuits, an empty main path is the only thing logged, and the name
            // is not checked.
            if (ValidParameter(appxPath, "Main Appx-Package") && ValidParameter(appName, "Appx-Package Name"))
            {
                if (!IsFilePresent(appxPath))
                {
                    FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Error Installing Appx-Package. File not present."); return (int)AppxInstallStatus.Error;
                }
                if (!string.IsNullOrEmpty(licensePath) && !IsFilePresent(licensePath))
                {
                    FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Error Installing Appx-Package. File not present."); return (int)AppxInstallStatus.Error;
                }
                if (!string.IsNullOrEmpty(dependencyAppxs))
                {
                    // Each comma-separated path is checked on its own, so
                    // "C:\x\a.appx,C:\x\b.appx" needs both files. The first missing file stops the
                    // install.
                    string[] dependencyAppxList = dependencyAppxs.Split(',');
                    foreach (string dependencyAppx in dependencyAppxList)
                    {
                        if (!IsFilePresent(dependencyAppx))
                        {
                            FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Error Installing Appx-Package. File not present."); return (int)AppxInstallStatus.Error;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(licensePath) && !string.IsNullOrEmpty(dependencyAppxs)) // Install Appx with License and Dependent Appx
                {
                    return InstallAppx(appxPath, appName, licensePath, dependencyAppxs);
                }
                else if (!string.IsNullOrEmpty(licensePath)) // Install Appx with License
                {
                    return InstallAppxWithLicense(appxPath, appName, licensePath);
                }
                else if (!string.IsNullOrEmpty(dependencyAppxs)) // Install Appx with Dependent Appx
                {
                    return InstallAppxWithDependencyAppx(appxPath, appName, dependencyAppxs);
                }
                else
                {
                    return InstallAppxDefault(appxPath, appName);
                }
            }
            else return (int)AppxInstallStatus.Error; // error
        }

        public int Uninstall(string installName, string cmdLineParas)
        {
            return -1;
        }

        /// <summary>
        /// Removes the provisioned package named by the AppxName entry of appxFilesDict and logs
        /// its return code and status text. mupInstaller must be an ApexInstaller, or the cast
        /// throws, and appxFilesDict must contain AppxName, or the lookup throws
        /// KeyNotFoundException. extDir is not read. An empty name leaves the result at 1 without
        /// any removal attempt.
        /// </summary>
        public static int UninstallFailedAppx(IMUPInstaller mupInstaller, string extDir, Dictionary<string, string> appxFilesDict, Dictionary<int, string> appxRetCodes)
        {
            FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Uninstalling Appx: ");
            ApexInstaller apexInstaller = (ApexInstaller)mupInstaller;
            int retVal = 1;
            if (ValidParameter(appxFilesDict["AppxName"], "Appx-Package Name"))
            {
                retVal = apexInstaller.UnInstallPackage(appxFilesDict["AppxName"]);
                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Appx uninstall return code: " + retVal.ToString());
                string status = mupInstaller.getInstallStatus(retVal, appxRetCodes);
                FileLogger.WriteToFile($"[{DateTime.Now.ToString()}] Appx package uninstall status: " + status);
            }
            return retVal;
        }

        public void ParseMUPXmlData(MUPDefinition mupDef)
        {
        }

        #endregion
        /// <summary>
        /// Splits on spaces and pairs each "-key" with the tokens that follow it up to the next
        /// "-key", joined again with their spaces, so that "-AppName Foo -MainAppx C:\a b.appx"
        /// gives MainAppx "C:\a b.appx". A value that starts with "-" causes its key to be dropped.
        /// </summary>
        private Dictionary<string, string> ParseCmdLineArgs(string cmdLine)
        {
            
            Dictionary<string, string> result = new Dictionary<string, string>();
            // Splitting on single spaces keeps an empty token wherever two spaces meet. An empty
            // app name gives "-AppName  -MainAppx", the empty token becomes the value, and AppName
            // comes out as "".
            string[] splat = cmdLine.Split(' ');
            for (int idx = 0; idx < splat.Length; idx++)
            {
                // Tokens before the first key are skipped, and so are keys with nothing after
                // them. A repeated key is overwritten by its later value.
                if (splat[idx].StartsWith("-") && idx + 1 < splat.Length && !splat[idx + 1].StartsWith("-"))
                {
                    string key = splat[idx];
                    result[key] = splat[idx + 1];
                    // Steps past the value just stored. After the while loop, the for loop's own
                    // increment lands on the token after the last one absorbed.
                    idx++;
                    // Any token that starts with "-" ends the value and is read as the next key,
                    // even when it was part of a path containing " -".
                    while (idx + 1 < splat.Length && !splat[idx + 1].StartsWith("-"))
                        result[key] += " " + splat[++idx];
                }
            }
            return result;
        }
    }
}
