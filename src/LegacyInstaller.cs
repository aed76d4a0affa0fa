/*
 * Placeholder IMUPInstaller for legacy installers: every member throws NotImplementedException.
 * The instance that InstallerCreatorFactory returns for "legacy" therefore fails on its first
 * call, and nothing here installs anything.
 */
using System;
using System.Collections.Generic;

namespace ObdaRel
{
    class LegacyInstaller : IMUPInstaller
    {
        public string FormCmdLineParas(string installName, Dictionary<string, string> LegacyDict)
        {
            throw new NotImplementedException();
        }

        public string getInstallStatus(int retCode, Dictionary<int, string> mapRetCodes)
        {
            throw new NotImplementedException();
        }

        public Dictionary<int, String> getInstallerReturnCodes(MUPDefinition mupDef)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The parameter names here describe command-line parameters where INFInstaller takes a
        /// directory or INF path, but the body throws before using them.
        /// </summary>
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
