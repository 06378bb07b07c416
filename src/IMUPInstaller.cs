/*
 * Declares the public installer contract: parse a package definition, build a command line, run
 * pre-install and install steps that report reboots through an out flag, map exit codes to status,
 * and uninstall.
 */
using System.Collections.Generic;

namespace ObdaRel
{
    public interface IMUPInstaller
    {
        void ParseMUPXmlData(MUPDefinition mupDef);

        string FormCmdLineParas(string installName, Dictionary<string, string> appxDict);

        int PreInstall(string installName, string cmdLineParas, out bool rebootFlag);

        int Install(string installName, string cmdLineParas, out bool rebootFlag);

        Dictionary<int, string> getInstallerReturnCodes(MUPDefinition mupDef);

        string getInstallStatus(int retCode, Dictionary<int, string> mapRetCodes);

        int Uninstall(string installName, string infFile);
    }
}
