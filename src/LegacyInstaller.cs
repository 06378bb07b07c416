/*
 * Implements IMUPInstaller for the "legacy" kind that InstallerCreatorFactory creates. Each of its
 * seven members throws NotImplementedException when called, so no argument is read, no command
 * line is formed and nothing is installed. A caller that obtains this type from the factory will
 * get that exception from any installer call.
 */
using System;
using System.Collections.Generic;

namespace ObdaRel
{
    class LegacyInstaller : IMUPInstaller
    {
        public string FormCmdLineParas(string installName, Dictionary<string,string> LegacyDict)
        {
            throw new NotImplementedException();
        }

        public string getInstallStatus(int retCode, Dictionary<int, string> mapRetCodes)
        {
            throw new NotImplementedException();
        }

        public Dictionary<int, string> getInstallerReturnCodes(MUPDefinition mupDef)
        {
            throw new NotImplementedException();
        }
        public int PreInstall(string installName, string cmdLineParas, out bool rebootFlag)
        {
            throw new NotImplementedException();
        }
        public int Install(string installName, string cmdLineParas, out bool rebootFlag)
        {
            throw new NotImplementedException();
        }

        public int Uninstall(string installName, string cmdLineParas)
        {
            throw new NotImplementedException();
        }

        public void ParseMUPXmlData(MUPDefinition mupDef)
        {
            throw new NotImplementedException();
        }

    }
}
