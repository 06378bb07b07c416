/*
 * Checks the installer's command-line arguments and returns parsed values through ref parameters.
 * ParseValidateCLParas expects /s, then /log=path, then either /drivers=path or a base OS build
 * number, which IsBaseOSBuildNumberValid must find in mup.xml and compare with the running OS
 * build. It prints a console message and returns false on the first problem.
 * ParseValidateExtractDriversCLParas expects a fixed five-argument form and reports most failures
 * silently. Both use getPath to strip a switch prefix from an argument.
 */
using System;

namespace ObdaRel
{
    public class CLParserValidator
    {
        #region public methods
        /// <summary>
        /// Positions 0 to 2 are checked by index, and only /appxonly may appear anywhere. When the
        /// third argument names /drivers, no build number is parsed or validated,
        /// selectedBuildNumber keeps the caller's value, and the drivers path is only checked for
        /// being non-empty. appxOnly is only ever set to true here, never reset.
        /// </summary>
        public bool ParseValidateCLParas(string[] cmdArgs, ref string logPath, ref Int64 selectedBuildNumber, ref bool appxOnly, MUPDefinition mupDef = null)
        {
            if (cmdArgs == null || cmdArgs.Length < 3)
            {
                Console.WriteLine("Invalid command line parameters. Expected at least 3 arguments.");
                return false;
            }

            if (!cmdArgs[0].Equals("/s"))
            {
                Console.WriteLine("Invalid command line parameter. The first switch must be /s");
                return false;
            }
            String LOG_SWITCH = "/log=";
            logPath = getPath(cmdArgs[1], LOG_SWITCH);
            if (string.IsNullOrEmpty(logPath))
            {
                Console.WriteLine("Invalid command line parameter. Log file path cannot be empty.");
                return false;
            }

            if (cmdArgs[2].Contains("/drivers"))
            {
                String DRIVERS_SWITCH = "/drivers=";
                string driversPath = getPath(cmdArgs[2], DRIVERS_SWITCH);
                if (string.IsNullOrEmpty(driversPath))
                {
                    Console.WriteLine("Invalid command line parameter. The drivers extraction path cannot be empty.");
                    return false;
                }
            }
            else
            {
                if (!Int64.TryParse(cmdArgs[2], out selectedBuildNumber))
                {
                    Console.WriteLine("Invalid command line parameter. The build number must be numeric.");
                    return false;
                }
                if (!IsBaseOSBuildNumberValid(selectedBuildNumber, mupDef))
                {
                    return false;
                }
            }

            foreach(string arg in cmdArgs)
            {
                // The test uses Contains rather than equality, so any argument holding the text
                // /appxonly, at any position, sets the flag.
                if(arg.Contains("/appxonly"))
                {
                    appxOnly = true;
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads mup.xml from the current directory when no definition is passed. A number is
        /// accepted only if some content entry has dchSupport set and a baseOSBuildNumber equal to
        /// it, and the running OS build is at least that number. With an entry 16299, selecting
        /// 16299 passes on build 17763 but fails on build 15063.
        /// </summary>
        private bool IsBaseOSBuildNumberValid(Int64 selectedBuildNumber, MUPDefinition mupDef = null)
        {
            // Validate whether the baseOsBuildNumber is available in mup.xml or not.
            if (mupDef == null)
            {
                MUPXMLSerializer mupXmlSerializer = new MUPXMLSerializer();
                mupDef = mupXmlSerializer.MupXmlDeSerializer("mup.xml");
            }
            if (mupDef == null)
            {
                Console.WriteLine("Unable to access mup.xml for validation.");
                return false;
            }

            if (mupDef.packageinformation.content == null)
            {
                Console.WriteLine("Failed to get the baseOSBuildNumber from mup.xml for parameter validation. Please verify that the mup.xml contains baseOSBuildNumber");
                return false;
            }

            // getOSBuildNumber returns 0 when WMI yields no row, so 0 is treated as failure.
            var osBuildNumber = CommonUtilities.getOSBuildNumber();
            if(osBuildNumber == 0)
            {
                Console.WriteLine("Fetching OS Build number failed for parameter validation.");
                return false;
            }

            bool paramValid = false;
            foreach (T_Content content in mupDef.packageinformation.content)
            {
                // long.Parse throws on a non-numeric baseOSBuildNumber, and nothing in this method
                // catches it.
                if (content.dchSupport &&
                    long.Parse(content.baseOSBuildNumber) == selectedBuildNumber &&
                    osBuildNumber >= (ulong)selectedBuildNumber)
                {
                    paramValid = true;
                    break;
                }
            }
            if (!paramValid)
            {
                Console.WriteLine("Invalid command line parameter. The base OS build number provided is invalid.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Positions are fixed: /s, /log=, /payload=, /drivers=, then the extraction type, which is
        /// returned lowercased, so "Full" becomes "full". Apart from a short argument list,
        /// failures return false without printing anything.
        /// </summary>
        public bool ParseValidateExtractDriversCLParas(string[] cmdArgs, ref string logPath, ref string payloadPath
                                                     , ref string driversPath, ref string extractionType)
        {
            if (cmdArgs == null || cmdArgs.Length < 5)
            {
                Console.WriteLine("Invalid command line parameters. Expected at least 5 arguments for extract drivers.");
                return false;
            }

            if (!cmdArgs[0].Equals("/s"))
            {
                return false;
            }
            String LOG_SWITCH = "/log=";
            logPath = getPath(cmdArgs[1], LOG_SWITCH);
            if (string.IsNullOrEmpty(logPath))
            {
                return false;
            }

            if (cmdArgs[2].Contains("/payload"))
            {
                String PAYLOAD_SWITCH = "/payload=";
                payloadPath = getPath(cmdArgs[2], PAYLOAD_SWITCH);
                if (string.IsNullOrEmpty(payloadPath))
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            if (cmdArgs[3].Contains("/drivers"))
            {
                String DRIVERS_SWITCH = "/drivers=";
                driversPath = getPath(cmdArgs[3], DRIVERS_SWITCH);
                if (string.IsNullOrEmpty(driversPath))
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            extractionType = cmdArgs[4].ToLower();
            return true;
        }

        /// <summary>
        /// Removes every occurrence of switchText anywhere in argument. For example, "/log=C:\L"
        /// gives "C:\L", while an argument without switchText gives an empty string.
        /// </summary>
        public static string getPath(string argument, string switchText)
        {
            if (argument == null || switchText == null) return string.Empty;
            // An argument that is only the switch text yields an empty string, which callers treat
            // as a missing value.
            if (argument.Contains(switchText) && argument.IndexOf(switchText) >= 0)
                return (argument.Replace(switchText, ""));
            else
                return string.Empty;
        }
        #endregion
    }
}
