/*
 * Installs, stages and removes INF driver packages behind the IMUPInstaller interface. Single-file
 * Install and Uninstall check that the INF exists and then call DCHUDirectDriverInstaller or
 * DCHUDirectDriverUnInstaller, while PreInstall hands a whole directory to the installer in one
 * call. Static helpers run these over lists of INF names relative to an extraction directory,
 * installing the "base", "extension" and "component" groups in that order with pauses between
 * them. Each successful install is recorded in a shared static list, so UninstallFailedINFs can
 * later remove exactly those packages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace ObdaRel
{
    class INFInstaller : IMUPInstaller
    {
        /// <summary>
        /// Shared by all instances and calls; holds INF names as given (relative to extDir), added
        /// only after Install returns 0, and returned by getinstalledINFs as this same list object.
        /// </summary>
        static List<string> installedINFs = new List<string>();

        public string FormCmdLineParas(string installName, Dictionary<string, string> infDict)
        {
            throw new NotImplementedException();
        }

        public string getInstallStatus(int retCode, Dictionary<int, string> mapRetCodes)
        {
            throw new NotImplementedException();
        }

        public Dictionary<int, String> getInstallerReturnCodes(MUPDefinition mupDef)
        {
            // Builds a new fixed table of code-to-message entries on every call.
            return new Dictionary<int, String>
                    {
                        {0, "Suceess"},
                        {-1, "Fail: ERROR_ACCESS_DENIED" },
                        {-2, "Fail: ERROR_FILE_NOT_FOUND" },
                        {-3, "Fail: ERROR_INVALID_FLAGS"},
                        {-4, "Fail: ERROR_IN_WOW64"},
                        {-5, "Fail: FILE_PATH_EMPTY_OR_NULL"},
                        {1, "Fail: ERROR_IN_INF_INSTALLATION"},
                        
                    };
        }

        /// <summary>
        /// Stages all INF packages in infFileDir with one InstallDCHUDriver call and returns its
        /// code; rebootFlag is true only when that call asks for a reboot. If the install call
        /// throws, the exception is logged and DCHUErrorCodes.ERROR is returned, because retValue
        /// still holds its initial value.
        /// </summary>
        public int PreInstall(string installName, string infFileDir, out bool rebootFlag)
        {
            rebootFlag = false;
            bool needReboot = false;
            int retValue = DCHUErrorCodes.ERROR;
            // Fixed flag value used for staging; Install passes 0 instead.
            UInt32 flags = 0x00000040;
            try
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Pre-Installing inf files present inside: " + infFileDir);
                retValue = DCHUDirectDriverInstaller.InstallDCHUDriver(new IntPtr(0), infFileDir, flags, ref needReboot);
                
                if (needReboot)
                {
                    rebootFlag = needReboot;
                }
                return retValue;
            }
            catch (Exception e)
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Pre-Install Driver failed with error:" + e.ToString());
            }
            return retValue;
        }

        /// <summary>
        /// Installs one INF given by full path. A missing file returns DCHUErrorCodes.ERROR before
        /// the driver API is touched; otherwise the installer's code is returned as is and
        /// rebootFlag mirrors its reboot request. A caught exception is logged and also ends in
        /// ERROR.
        /// </summary>
        public int Install(string installName, string infFile, out bool rebootFlag)
        {
            rebootFlag = false;
            bool needReboot = false;
            int retValue = DCHUErrorCodes.ERROR;
            try
            {
                bool isInfFilePresent = CommonUtilities.isFilePresent(infFile);
                if (!isInfFilePresent)
                {
                    FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Error: inf file is not present in the location. Exiting.. " + infFile);
                    return DCHUErrorCodes.ERROR;
                }
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Installing inf file: " + infFile);
                retValue = DCHUDirectDriverInstaller.InstallDCHUDriver(new IntPtr(0), infFile, 0x00000000, ref needReboot);
                if (needReboot)
                {
                    rebootFlag = needReboot;
                }

                return retValue;
            }
            catch (Exception e)
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Install Driver failed with error:" + e.ToString());
            }
            return retValue;
        }

        public void ParseMUPXmlData(MUPDefinition mupDef)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Installs infFiles in list order, each joined to extDir, and stops at the first nonzero
        /// code. Earlier INFs stay installed and recorded: for [a, b, c] with b failing, a is in
        /// installedINFs, c is never tried and false is returned. rebootFlag ends true if any
        /// completed install asked for a reboot.
        /// </summary>
        public static bool installINFFiles(IMUPInstaller mupInstaller, string extDir, List<string> infFiles, out bool rebootFlag)
        {
            rebootFlag = false;
            foreach (var infFile in infFiles)
            {
                var fullPath = Path.Combine(extDir, infFile);
                bool infReboot = false;

                var retCode = mupInstaller.Install("", fullPath, out infReboot);
                if (retCode != 0)
                {
                    FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Installation failed for " + fullPath + "with return code " + retCode.ToString());
                    return false; 
                }
                if (infReboot)
                {
                    rebootFlag = true;
                }
                // Recorded only after success, so a rollback never targets an INF that failed to
                // install; the bare name is stored and joined to extDir again on removal.
                installedINFs.Add(infFile);  
            }
            return true;
        }
        /// <summary>
        /// Removes infFiles in order and stops at the first nonzero code, leaving later entries
        /// installed; installedINFs is not changed here.
        /// </summary>
        public static bool UninstallINFFiles(IMUPInstaller mupInstaller, string extDir, List<string> infFiles)
        {
            foreach (var infFile in infFiles)
            {
                var fullPath = Path.Combine(extDir, infFile);

                var retCode = mupInstaller.Uninstall("", fullPath);
                if (retCode != 0)
                {
                    FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Uninstallation failed for " + fullPath + "with return code " + retCode.ToString());
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The native call's reboot request lands in needReboot and is dropped, so callers get only
        /// the code: SUCCESS or the Win32 error from UninstallDCHUDriver, or ERROR when the file is
        /// missing or an exception is caught.
        /// </summary>
        public int Uninstall(string installName, string infFile)
        {
            bool needReboot = false;
            try
            {
                bool isInfFilePresent = CommonUtilities.isFilePresent(infFile);
                if (!isInfFilePresent)
                {
                    FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Error: inf file is not present in the location. Exiting.. " + infFile);
                    return DCHUErrorCodes.ERROR;
                }
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Uninstalling inf file: " + infFile);
                return DCHUDirectDriverUnInstaller.UninstallDCHUDriver(new IntPtr(0), infFile, 0x00000000, ref needReboot);
                
            }
            catch (Exception e)
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Uninstallation of Driver failed with error:" + e.ToString());
            }
            return DCHUErrorCodes.ERROR;
        }

        /// <summary>
        /// Removes every INF recorded in installedINFs, resolved against extDir, and returns 0 when
        /// all succeed or 1 at the first failure; extDir must be the directory used for the
        /// installs.
        /// </summary>
        public static int UninstallFailedINFs(IMUPInstaller mupInstaller, string extDir)
        {

            string log = string.Empty;
            var infFiles = getinstalledINFs();
            if (UninstallINFFiles(mupInstaller, extDir, infFiles))
            {
                FileLogger.WriteToFile(log);
                return 0;
            }
            else
            {
                log = "[" + DateTime.Now.ToString() + "] Overall INF uninstallations failed. Exiting...";
                FileLogger.WriteToFile(log);
                return 1;
            }
        }
        /// <summary>
        /// Stages the whole extDir through mupInstaller.PreInstall in one call, then sleeps 3
        /// seconds whatever the result before checking it.
        /// </summary>
        public static bool preInstallAllINFFiles(IMUPInstaller mupInstaller, string extDir, Dictionary<string, List<string>> infFilesDict, out bool rebootFlag)
        {
            rebootFlag = false;
            bool infReboot = false;

            var retCode = mupInstaller.PreInstall("", extDir, out infReboot);
            Thread.Sleep(3000);
            if (retCode != 0)
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Pre-Installation failed for infs present in " + extDir + "with return code " + retCode.ToString());
                return false;
            }
            if (infReboot)
            {
                rebootFlag = infReboot;
            }
            return true;
        }
        /// <summary>
        /// Installs the groups in a fixed order: "base", then a staging delay, then "extension",
        /// then "component". A missing key skips its group, but the delay always runs. Any failing
        /// group ends the method with false and leaves earlier groups installed. Once rebootFlag is
        /// set, it stays true.
        /// </summary>
        public static bool installAllINFFiles(IMUPInstaller mupInstaller, string extDir, Dictionary<string, List<string>> infFilesDict, out bool rebootFlag)
        {
            List<string> infFiles = new List<string>();
            rebootFlag = false;
            bool infReboot = false;
            if (infFilesDict.ContainsKey("base"))
            {
                infFiles = infFilesDict["base"];
                bool isSuccess = installINFFiles(mupInstaller, extDir, infFiles, out infReboot);
                // Fixed 3-second pause after the base group, taken before its result is checked,
                // so it also runs on failure.
                Thread.Sleep(3000);
                if (!isSuccess)
                {
                    FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Base INF installation failed:" + string.Join(", ", infFiles));
                    return false;
                }
                if (infReboot)
                {
                    rebootFlag = infReboot;
                }
            }
            int delay = ContentNodeProcessor.getStagingDelay();
            // Clamps the delay to 1..10 seconds: any value outside that range, such as 0, -3 or
            // 15, becomes 10, while 4 stays 4 and gives a 4000 ms sleep.
            if ((delay > 10) || (delay <= 0))
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] delay in MUP.xml is greater than 10 or less than or equal to 0. Delay is considered as 10");
                delay = 10;
            }
            FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] delay is initiated: " + delay.ToString());
            Thread.Sleep(delay * 1000);
            if (infFilesDict.ContainsKey("extension"))
            {
                infFiles = infFilesDict["extension"];
                bool isSuccess = installINFFiles(mupInstaller, extDir, infFiles, out infReboot);
                if (!isSuccess)
                {
                    FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Extension INF installation failed: " + string.Join(", ", infFiles));
                    return false;
                }

                if (infReboot)
                {
                    rebootFlag = infReboot;
                }
            }
            if (infFilesDict.ContainsKey("component"))
            {
                infFiles = infFilesDict["component"];
                bool isSuccess = installINFFiles(mupInstaller, extDir, infFiles, out infReboot);
                if (!isSuccess)
                {
                    FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Component INF installation failed: " + string.Join(", ", infFiles));
                    return false;
                }
                if (infReboot)
                {
                    rebootFlag = infReboot;
                }
            }
            return true;
        }
        public static List<string> getinstalledINFs()
        {
            return installedINFs;
        }
    }
}
