/*
 * Declares an internal installer contract for reading the executable name, parameters and return
 * codes from a package definition, running the installer, and mapping its exit code to status
 * text.
 */
using System.Collections.Generic;

namespace ObdaRel
{
    internal interface IInstall
    {
        string getInstallerExeName(MUPDefinition mupDef);

        List<string> getInstallerCommandLineParas(MUPDefinition mupDef);

        Dictionary<int, string> getInstallerReturnCodes(MUPDefinition mupDef);

        int install(string exeName, string clParas, string dir);

        string formCommandLineParameters(string exeName, List<string> clParas);

        string getInstallStatus(int retCode, Dictionary<int, string> mapRetCodes);
    }
}
