/*
 * Runs a package's pre-install helper the same way PostInstaller runs the post-install one, but
 * reads the PreInstall section of a MUPDefinition. The executable name and parameter values feed
 * formCommandLineParameters. install takes that string apart, refuses executables outside the
 * current directory and returns the helper's exit code. getInstallerReturnCodes builds the
 * code-to-name map that getInstallStatus consults.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;


namespace ObdaRel
{
    class PreInstaller : IInstall
    {
        public string getInstallerExeName(MUPDefinition mupDef)
        {
            #region getInstallerExeName
            // When the definition has no PreInstall section, an empty name is returned.
            if (mupDef.packageinformation.PreInstall == null)
                return string.Empty;
            else
                return mupDef.packageinformation.PreInstall.executablename;
            #endregion
        }

        public int install(string exeName, string clParas, string dir)
        {
            #region install
            // Only run executables located inside the staging root (working folder)
            string baseDir = System.IO.Path.GetFullPath(
                System.IO.Directory.GetCurrentDirectory()).TrimEnd(System.IO.Path.DirectorySeparatorChar);
            string safePrefix = baseDir + System.IO.Path.DirectorySeparatorChar;
            // The resolved path must sit below the working folder plus a separator. For example,
            // with root "C:\stage", "C:\stage\tools\a.exe" passes, while "C:\stagex\a.exe" and
            // "..\a.exe" fail; the comparison ignores case.
            string fullExePath = System.IO.Path.GetFullPath(exeName);
            if (!fullExePath.StartsWith(safePrefix, StringComparison.OrdinalIgnoreCase))
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Security: PreInstall exe path outside staging root: " + exeName);
                return -1;
            }

            string args = string.Empty;
            // A command string such as "pre.exe /s" loses its leading "pre.exe" and the white
            // space after it, leaving "/s" as the arguments. A string not starting with the exact
            // name is passed through whole.
            if (!string.IsNullOrEmpty(exeName) && clParas.StartsWith(exeName))
                args = clParas.Substring(exeName.Length).TrimStart(new char[] { });
            else
                args = clParas;

            ProcessStartInfo processInfo = new ProcessStartInfo();
            processInfo.FileName = fullExePath;
            processInfo.Arguments = args;
            processInfo.RedirectStandardOutput = true;
            processInfo.UseShellExecute = false;
            processInfo.CreateNoWindow = true;

            // Stays -1 only until ExitCode is read; a refused path returns -1 earlier.
            int intExitCode = -1;
            using (Process ps = new Process())
            {
                ps.StartInfo = processInfo;
                ps.Start();
                // The output is read to its end, so a helper that writes more than the pipe holds
                // is not left blocked. This blocks until the helper ends, with no timeout.
                ps.StandardOutput.ReadToEnd();
                ps.WaitForExit();
                intExitCode = ps.ExitCode;
            }
            return intExitCode;
            #endregion
        }

        public string formCommandLineParameters(string exeName, List<string> clParas)
        {
            #region formCommandLineParameters
            string installerCommand = exeName + " ";
            // Each value is appended directly after the previous one, so only the single space
            // after exeName separates anything.
            foreach(string param in clParas)
            {
                installerCommand = installerCommand + param;
            }

            return installerCommand;
            #endregion
        }

        public string getInstallStatus(int retCode, Dictionary<int,string> mapRetCodes)
        {
            #region getInstallStatus
            // A code missing from the map gives an empty string, not an exception.
            if ( (mapRetCodes.ContainsKey(retCode) == true) )
                return mapRetCodes[retCode];
            else
                return string.Empty;
            #endregion
        }

        public List<string> getInstallerCommandLineParas(MUPDefinition mupDef)
        {
            #region getInstallerCommandLineParas
            List<string> lstInstallerClParams = new List<string>();
            // Requires PreInstall and its requiredparameters to be non-null, since neither is
            // checked here.
            foreach ( T_CommandLineParameter t_clParam in mupDef.packageinformation.PreInstall.requiredparameters)
            {
                lstInstallerClParams.Add(t_clParam.Value);
            }

            return lstInstallerClParams;

            #endregion
        }

        public Dictionary<int, string> getInstallerReturnCodes(MUPDefinition mupDef)
        {
            #region getInstallerReturnCodes
            T_VendorReturnCodeMapping[] t_vendorRetCodes = mupDef.packageinformation.PreInstall.returncodes;
            Dictionary<int, string> dictVendorReturnCodes = new Dictionary<int, string>();
            foreach ( T_VendorReturnCodeMapping t_venderReturnMapping in t_vendorRetCodes)
            {
                string retValue = t_venderReturnMapping.name.ToString();
                int[] retCodes = t_venderReturnMapping.vendorreturncode;
                foreach ( int retCode in retCodes)
                {
                    // A vendor code listed twice makes Add throw ArgumentException, aborting the
                    // whole map.
                    dictVendorReturnCodes.Add(retCode, retValue);
                }
                
            }
            return dictVendorReturnCodes;
            #endregion
        }
    }
}
