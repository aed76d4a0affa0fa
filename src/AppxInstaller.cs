using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;

namespace ObdaRel
{
    /// <summary>
    /// Installs an appx app from an extracted package and returns a status from AppxInstallStatus.
    /// </summary>
    class AppxInstaller : IMUPInstaller
    {
        /// <summary>
        /// Status codes returned by the install and de-provision methods; getInstallerReturnCodes
        /// maps 0 and 1 to log text.
        /// </summary>
        enum AppxInstallStatus
        {
            Success = 0,
            Error = 1
        }
        /// <summary>
        /// Check whether given file is present or not
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private bool IsFilePresent(string filePath)
        {
            // Logs the missing path before returning false, so the caller's generic "File not
            // present" message is tied to a specific file.
            if (!File.Exists(filePath))
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] " + filePath + " NOT FOUND.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks whether given parameter is valid or not
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        private static bool ValidParameter(string parameter, string parameterName)
        {
            // Both null and empty count as missing, and the parameter name is written to the log.
            if (string.IsNullOrEmpty(parameter))
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Mandatory Argument: " + parameterName + " not passed.");
                return false;
            }
            return true;
        }

        /// <summary>  
        /// checks whether the appx App Exists and removes it
        /// </summary>
        /// <param name="appxName" Name of the appx App from mup.xml  > 
        /// <returns></returns>Returns integer value indicating success or failure of uninstallation
        public int UnInstallPackage(String appxName)
        {
            try
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Checking if Appx-Package is already present, if present then need to de-provision it first.");
                // A provisioned package has to be found by its full PackageName, so the display
                // name from mup.xml is first matched against every provisioned package.
                using (PowerShell powerShellInstance = PowerShell.Create())
                {
                    powerShellInstance.AddScript("Get-AppProvisionedPackage -Online");
                    Collection<PSObject> psOutput = powerShellInstance.Invoke();
                    // If the listing does not reach Completed, nothing is removed and the method
                    // still returns Success.
                    if (powerShellInstance.InvocationStateInfo.State == PSInvocationState.Completed)
                    {
                        FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] PowerShell Command to Fetch the Provisioned Appx Packages: Get-AppProvisionedPackage -Online");

                        string appxFullName = string.Empty;
                        foreach (PSObject psObject in psOutput)
                        {
                            // The comparison is an exact, case-sensitive Equals on DisplayName. If
                            // several packages match, the last one seen wins.
                            if (psObject != null && psObject.Properties["DisplayName"].Value.Equals(appxName))
                            {
                                appxFullName = psObject.Properties["PackageName"].Value.ToString();
                                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Found Appx-Provisioned Package Name: " + appxFullName);
                            }

                        }

                        if (!string.IsNullOrEmpty(appxFullName))
                        {
                            // The listing script and its errors have to be cleared first, or it would
                            // run again together with the remove command on this same instance, and
                            // its errors would count against the remove.
                            powerShellInstance.Commands.Clear();
                            powerShellInstance.Streams.Error.Clear();
                            powerShellInstance.AddCommand("Remove-AppxProvisionedPackage").AddParameter("Online").AddParameter("PackageName", appxFullName);
                            powerShellInstance.Invoke();
                            FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "]  PowerShell Command to De-Provision Appx-Package: Remove-AppxProvisionedPackage -Online -PackageName" + appxFullName);
                            if (powerShellInstance.InvocationStateInfo.State == PSInvocationState.Completed && !powerShellInstance.HadErrors)
                            {
                                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Appx-Package De-Provisioned Successfully.");

                            }
                            else
                            {
                                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Failed to De-Provisioning existing Appx-Package");
                                return (int)AppxInstallStatus.Error;
                            }

                        }
                        else
                        {
                            FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Appx-Package not Installed/Provisioned to De-provision it.");

                        }

                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Error De-Provisioning existing Appx-Package:" + ex.Message);
                return (int)AppxInstallStatus.Error;

            }
            // Success also covers the case where no matching package was provisioned.
            return (int)AppxInstallStatus.Success;
        }

        /// <summary>  
        /// Installs the appx App
        /// </summary>
        /// <param name="appxPath" Path to the appx App setup file > 
        /// <param name="appxName" Name of the appx App from mup.xml > 
        /// <param name="licensePath" Path to the license file> 
        /// <param name="dependencyPackagePath" Path to the dependency Appx App setup file> 
        /// <returns></returns>Returns integer value indicating success or failure of installation 
        public int InstallAppx(string appxPath, string appxName, string licensePath, string dependencyPackagePath)
        {
            try
            {
                // Any older provisioned copy is removed first. Its result is ignored, so a failed
                // de-provision does not stop the install.
                UnInstallPackage(appxName);
                using (PowerShell powerShellInstance = PowerShell.Create())
                {
                    // The comma-separated dependency list is passed as a string array so each path
                    // is bound as a separate value. For example, "a.appx,b.appx" becomes two
                    // paths.
                    powerShellInstance.AddCommand("Add-AppxProvisionedPackage").AddParameter("Online").AddParameter("PackagePath", appxPath).AddParameter("DependencyPackagePath", dependencyPackagePath.Split(',')).AddParameter("LicensePath", licensePath);
                    powerShellInstance.Invoke();
                    FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] PowerShell Command to Install/Provision Appx-Package: Add-AppxProvisionedPackage -Online -PackagePath " + appxPath + " -DependencyPackagePath " + dependencyPackagePath + " -LicensePath " + licensePath);
                    // Success needs the pipeline state Completed and no error written by the cmdlet,
                    // as it writes some failures without ending the pipeline.
                    if (powerShellInstance.InvocationStateInfo.State == PSInvocationState.Completed && !powerShellInstance.HadErrors)
                    {
                        FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Appx-Package Installed Successfully.");
                        return (int)AppxInstallStatus.Success;

                    }
                    else
                    {
                        FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Error Installing Appx-Package.");
                        return (int)AppxInstallStatus.Error;
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Error Installing Appx-Package" + ex.Message);
                return (int)AppxInstallStatus.Error;
            }
        }

        /// <summary>  
        /// Installs the appx App
        /// </summary>
        /// <param name="appxPath" Path to the appx App setup file > 
        /// <param name="appxName" Name of the appx App from mup.xml > 
        /// <param name="dependencyPackagePath" Path to the dependency Appx App setup file> 
        /// <returns></returns>Returns integer value indicating success or failure of installation 
        public int InstallAppxWithDependencyAppx(string appxPath, string appxName, string dependencyPackagePath)
        {
            try
            {
                // Same remove-then-provision order as InstallAppx, without a licence.
                UnInstallPackage(appxName);
                using (PowerShell powerShellInstance = PowerShell.Create())
                {
                    powerShellInstance.AddCommand("Add-AppxProvisionedPackage").AddParameter("Online").AddParameter("PackagePath", appxPath).AddParameter("DependencyPackagePath", dependencyPackagePath.Split(','));
                    powerShellInstance.Invoke();
                    FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] PowerShell Command to Install/Provision Appx-Package: Add-AppxProvisionedPackage -Online -PackagePath " + appxPath + " -DependencyPackagePath " + dependencyPackagePath);
                    if (powerShellInstance.InvocationStateInfo.State == PSInvocationState.Completed && !powerShellInstance.HadErrors)
                    {
                        FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Appx-Package Installed Successfully." + dependencyPackagePath);
                        return (int)AppxInstallStatus.Success;

                    }
                    else
                    {
                        FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Error Installing Appx-Package.");
                        return (int)AppxInstallStatus.Error;
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Error Installing Appx-Package" + ex.Message);
                return (int)AppxInstallStatus.Error;
            }
        }

        /// <summary>  
        /// Installs the appx App
        /// </summary>
        /// <param name="appxPath" Path to the appx App setup file > 
        /// <param name="appxName" Name of the appx App from mup.xml > 
        /// <param name="licensePath" Path to the license file> 
        /// <returns></returns>Returns integer value indicating success or failure of installation 
        public int InstallAppxWithLicense(string appxPath, string appxName, string licensePath)
        {
            try
            {
                // Same remove-then-provision order as InstallAppx, without dependencies.
                UnInstallPackage(appxName);
                using (PowerShell powerShellInstance = PowerShell.Create())
                {
                    powerShellInstance.AddCommand("Add-AppxProvisionedPackage").AddParameter("Online").AddParameter("PackagePath", appxPath).AddParameter("LicensePath", licensePath);
                    powerShellInstance.Invoke();
                    FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] PowerShell Command to Install/Provision Appx-Package: Add-AppxProvisionedPackage -Online -PackagePath " + appxPath + " -LicensePath " + licensePath);
                    if (powerShellInstance.InvocationStateInfo.State == PSInvocationState.Completed && !powerShellInstance.HadErrors)
                    {
                        FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Appx-Package Installed Successfully." + licensePath);
                        return (int)AppxInstallStatus.Success;

                    }
                    else
                    {
                        FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Error Installing Appx-Package.");
                        return (int)AppxInstallStatus.Error;
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Error Installing Appx-Package" + ex.Message);
                return (int)AppxInstallStatus.Error;

            }
        }

        /// <summary>  
        /// Installs the appx App
        /// </summary>
        /// <param name="appxPath" Path to the appx App setup file > 
        /// <param name="appxName" Name of the appx App from mup.xml > 
        /// <returns></returns>Returns integer value indicating success or failure of installation 
        public int InstallAppxDefault(string appxPath, string appxName)
        {
            try
            {
                UnInstallPackage(appxName);
                using (PowerShell powerShellInstance = PowerShell.Create())
                {
                    // With no licence file, SkipLicense is passed.
                    powerShellInstance.AddCommand("Add-AppxProvisionedPackage").AddParameter("Online").AddParameter("PackagePath", appxPath).AddParameter("SkipLicense");
                    powerShellInstance.Invoke();
                    FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] PowerShell Command to Install/Provision Appx-Package: Add-AppxProvisionedPackage -Online -PackagePath " + appxPath + "-SkipLicense");
                    if (powerShellInstance.InvocationStateInfo.State == PSInvocationState.Completed && !powerShellInstance.HadErrors)
                    {
                        FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Appx-Package Installed Successfully." + appxPath);
                        return (int)AppxInstallStatus.Success;

                    }
                    else
                    {
                        FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Error Installing Appx-Package.");
                        return (int)AppxInstallStatus.Error;
                    }
                }
            }
            catch (Exception ex)
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Error Installing Appx-Package" + ex.Message);
                return (int)AppxInstallStatus.Error;
            }
        }

        /// <summary>  
        /// This method forms command line parameters with file names
        /// </summary>
        /// <param name="extDir" path to the Extracted appx folder > 
        /// <param name="appxFilesDict" List of the appx App file(s) > 
        /// <returns></returns>The command line parameters for the specific MUP
        public string FormCmdLineParas(string extDir, Dictionary<string, string> appxFilesDict)
        {
            // AppxName is always emitted, as an empty value when the dictionary lacks it. Install
            // then fails validation on the empty name.
            string appxFile = string.Empty;

            Dictionary<string, string> cmdParas = new Dictionary<string, string>();
            if (appxFilesDict.ContainsKey("AppxName"))
            {
                appxFile = appxFilesDict["AppxName"];
            }
            cmdParas.Add("AppxName", appxFile);
            //MainAppxPackage
            if (appxFilesDict.ContainsKey("appx"))
            {
                string mainAppxPath = Path.Combine(extDir, appxFilesDict["appx"]);
                cmdParas.Add("MainAppxPackage", mainAppxPath);
            }
            //Appx license file in MUP
            if (appxFilesDict.ContainsKey("license"))
            {
                string licensepath = Path.Combine(extDir, appxFilesDict["license"]);
                cmdParas.Add("AppxLicense", licensepath);
            }
            //Dependency packages available in MUP
            if (appxFilesDict.ContainsKey("dependency"))
            {
                // The dependency value is stored unprefixed here and gets extDir added per entry
                // further down.
                string dependencyAppx = appxFilesDict["dependency"];
                cmdParas.Add("DependencyAppxPackage", dependencyAppx);
            }

            string commandLineString = string.Empty;
            //Add appx name
            if (cmdParas.ContainsKey("AppxName"))
            {
                // The switch names here must match the keys ParseCmdLineArgs looks up in Install.
                // Each value is quoted, so that a name or path containing a space stays one value.
                commandLineString += "-AppName ";
                commandLineString += "\"" + cmdParas["AppxName"] + "\"";
            }
            //Add appx path
            if (cmdParas.ContainsKey("MainAppxPackage"))
            {
                commandLineString += " -MainAppx ";
                commandLineString += "\"" + cmdParas["MainAppxPackage"] + "\"";
            }
            //Add Appx license path 
            if (cmdParas.ContainsKey("AppxLicense"))
            {
                commandLineString += " -AppxLicense ";
                commandLineString += "\"" + cmdParas["AppxLicense"] + "\"";
            }
            //Add dependency Appx package path 
            if (cmdParas.ContainsKey("DependencyAppxPackage"))
            {
                commandLineString += " -DependencyAppx ";
                string dependencyAppx = cmdParas["DependencyAppxPackage"];
                // Each dependency is joined to extDir, quoted, and gets a trailing comma. For
                // example, "a.appx,b.appx" with extDir /x gives "/x/a.appx","/x/b.appx", (C:\x\a.appx
                // on Windows), and the last comma is trimmed below.
                string[] dependencyPackages = dependencyAppx.Split(',');
                foreach (string dependency in dependencyPackages)
                {
                    string dependencypath = "\"" + Path.Combine(extDir, dependency) + "\",";
                    commandLineString += dependencypath;
                }
            }
            // TrimEnd would also strip commas at the end of any other last value, but only the
            // dependency list ever ends with one.
            commandLineString = commandLineString.TrimEnd(',');
            return commandLineString;
        }

        /// <summary>  
        /// Get install status based on the MUP's exit code
        /// </summary>
        /// <param name="retCode" Return value from MUP> 
        /// <param name="mapRetCodes" Available return codes from MUP> 
        /// <returns></returns>Install status for MUP
        public string getInstallStatus(int retCode, Dictionary<int, string> mapRetCodes)
        {
            // Codes not in the map give an empty status string rather than an exception.
            if (mapRetCodes.ContainsKey(retCode))
            {
                return mapRetCodes[retCode];
            }
            return string.Empty;
        }

        /// <summary>  
        /// It maps codes for actual error codes
        /// </summary>
        /// <param name="MUPDefinition" MUP Data > 
        /// <returns></returns>Dictinary object of MUP retcodes-ERROR MAP
        public Dictionary<int, string> getInstallerReturnCodes(MUPDefinition mupDef)
        {
            // The fixed map ignores mupDef. Code 2 is never returned by this class.
            Dictionary<int, string> returnCodes = new Dictionary<int, string>(){
                                                {0, "SUCCESS"},
                                                {1, "FAIL: Installation failure"},
                                                {2, "FAIL: Log folder not found"},
            };
            return returnCodes;
        }

        /// <summary>  
        /// Installs the supported Appx files from given MUP
        /// </summary>
        /// <param name="installName" > Mup name, that is Appx App name as specified in mup.xml > 
        /// <param name="cmdLineParas" command line parameters to install MUP.>
        /// <param name="rebootFlag" reboot required or not flag> 
        /// <returns></returns>Returns Integer value indicating success of install.
        /// <remarks>cmdLineParas will be derived from FormCmdLineParas method.</remarks>
        public int Install(string installName, string cmdLineParas, out bool rebootFlag)
        {
            rebootFlag = false;
            // The parameter string is expected in the format produced by FormCmdLineParas.
            Dictionary<string, string> cmdLineParasDict = ParseCmdLineArgs(cmdLineParas);
            string appxName = cmdLineParasDict.ContainsKey("-AppName") ? cmdLineParasDict["-AppName"] : string.Empty;
            string mainAppxPackage = cmdLineParasDict.ContainsKey("-MainAppx") ? cmdLineParasDict["-MainAppx"] : string.Empty;
            string licensePath = cmdLineParasDict.ContainsKey("-AppxLicense") ? cmdLineParasDict["-AppxLicense"] : string.Empty;
            string dependencyPackagePath = cmdLineParasDict.ContainsKey("-DependencyAppx") ? cmdLineParasDict["-DependencyAppx"] : string.Empty;
            // The main package and name are mandatory. The licence and dependencies are optional,
            // but any that are given must exist on disk before anything is removed or provisioned.
            if (ValidParameter(mainAppxPackage, "Main Appx-Package") && ValidParameter(appxName, "Appx-Package Name"))
            {
                if (!this.IsFilePresent(mainAppxPackage))
                {
                    FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Error Installing Appx-Package. File not present.");
                    return (int)AppxInstallStatus.Error;
                }
                if (!string.IsNullOrEmpty(licensePath) && !this.IsFilePresent(licensePath))
                {
                    FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Error Installing Appx-Package. File not present.");
                    return (int)AppxInstallStatus.Error;
                }
                if (!string.IsNullOrEmpty(dependencyPackagePath))
                {
                    string[] dependencyFiles = dependencyPackagePath.Split(',');
                    foreach (string dependencyFile in dependencyFiles)
                    {
                        if (!this.IsFilePresent(dependencyFile))
                        {
                            FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Error Installing Appx-Package. File not present.");
                            return (int)AppxInstallStatus.Error;
                        }
                    }
                }
                // The combination of optional files chooses which Add-AppxProvisionedPackage
                // variant runs.
                if (!string.IsNullOrEmpty(licensePath) && !string.IsNullOrEmpty(dependencyPackagePath))
                {
                    return InstallAppx(mainAppxPackage, appxName, licensePath, dependencyPackagePath);
                }
                else if (!string.IsNullOrEmpty(licensePath))
                {
                    return InstallAppxWithLicense(mainAppxPackage, appxName, licensePath);
                }
                else if (!string.IsNullOrEmpty(dependencyPackagePath))
                {
                    return InstallAppxWithDependencyAppx(mainAppxPackage, appxName, dependencyPackagePath);
                }
                else
                {
                    return InstallAppxDefault(mainAppxPackage, appxName);
                }
            }
            return (int)AppxInstallStatus.Error;
        }

        public int PreInstall(string installName, string cmdLineParas, out bool rebootFlag)
        {
            rebootFlag = false;
            return -1;
        }

        public int Uninstall(string installName, string cmdLineParas)
        {
            return -1;
        }

        public static int UninstallFailedAppx(IMUPInstaller mupInstaller, string extDir, Dictionary<string, string> appxFilesDict, Dictionary<int, string> appxRetCodes)
        {
            FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Uninstalling Appx: ");
            int result = (int)AppxInstallStatus.Error;
            // The indexer throws KeyNotFoundException when "AppxName" is absent, and the cast
            // throws if mupInstaller is not an AppxInstaller.
            if (ValidParameter(appxFilesDict["AppxName"], "Appx-Package Name"))
            {
                result = ((AppxInstaller)mupInstaller).UnInstallPackage(appxFilesDict["AppxName"]);
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Appx uninstall return code: " + result.ToString());
                string uninstallStatus = mupInstaller.getInstallStatus(result, appxRetCodes);
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Appx package uninstall status: " + uninstallStatus);
            }
            return result;
        }

        /// <summary>
        /// Reads "-Key value" pairs, where a quoted part of a value may hold spaces and the quotes are
        /// dropped. A switch followed by another switch, or at the end, is dropped. A repeated key
        /// keeps its last value.
        /// </summary>
        private Dictionary<string, string> ParseCmdLineArgs(string cmdLine)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            string[] tokens = Regex.Matches(cmdLine, "(?:\"[^\"]*\"|\\S)+").Select(match => match.Value.Replace("\"", "")).ToArray();

            for (int i = 0; i < tokens.Length; i++)
            {
                if (tokens[i].StartsWith("-") && i + 1 < tokens.Length && !tokens[i + 1].StartsWith("-"))
                {
                    args[tokens[i]] = tokens[i + 1];
                    i++; // Skip the next token as it is the value
                }
            }

            return args;
        }
    }
}
