/*
 * Declares what every payload installer provides: building a command line from the selected files,
 * pre-install, install and uninstall steps that return a code, and turning a code into status
 * text.
 */
using System;
using System.Collections.Generic;

namespace ObdaRel
{
    /// <summary>
    /// One installer per payload kind, as created by InstallerCreatorFactory.
    /// </summary>
    public interface IMUPInstaller
    {
        string FormCmdLineParas(string installName, Dictionary<string, string> filesDict);

        /// <summary>
        /// Program passes in the map from getInstallerReturnCodes, so that Install's code is logged
        /// as readable text.
        /// </summary>
        string getInstallStatus(int retCode, Dictionary<int, string> mapRetCodes);

        Dictionary<int, String> getInstallerReturnCodes(MUPDefinition mupDef);

        int PreInstall(string installName, string cmdLineParas, out bool rebootFlag);

        int Install(string installName, string cmdLineParas, out bool rebootFlag);

        int Uninstall(string installName, string cmdLineParas);
    }
}
