/*
 * Runs the whole job from the command line. It checks the arguments, opens the log, reads mup.xml
 * and picks the device group build that applies to this system. It then either copies one type of
 * driver folder out of a payload, or installs INFs and then an appx. A failed INF step rolls back
 * the INFs. A failed appx step rolls back the appx and, unless /appxonly was given, the INFs too.
 * Globals.isBIOSDup and Globals.biosGUID are set before any INF is selected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ObdaRel
{
    public class Program
    {
        /// <summary>
        /// ObdaRel /s /log=logfolder baseosbuildnumber [/appxonly], or to extract drivers:
        /// ObdaRel /s /log=logfolder /payload=payloadfolder /drivers=driversfolder base|extension|component
        /// </summary>
        /// <returns>0 on success, 1 on a bad command line or a failed install, 2 when the log folder is not found</returns>
        public static int Main(string[] args)
        {
            string logPath = string.Empty;
            long selectedBuildNumber = 0;
            bool appxOnly = false;
            string payloadPath = string.Empty;
            string driversPath = string.Empty;
            string extractionType = string.Empty;
            CLParserValidator clParserValidator = new CLParserValidator();
            // The third argument picks the mode: if it contains "/payload", the drivers are
            // extracted instead of installed.
            bool extractDrivers = args.Length > 2 && args[2].Contains("/payload");
            // The length check short-circuits before the parser, so the parser never sees too few
            // arguments; for example ["/s"] prints help and returns 1.
            bool validLine = extractDrivers
                ? args.Length >= 5 && clParserValidator.ParseValidateExtractDriversCLParas(args, ref logPath, ref payloadPath, ref driversPath, ref extractionType)
                : args.Length >= 3 && clParserValidator.ParseValidateCLParas(args, ref logPath, ref selectedBuildNumber, ref appxOnly);
            if (!validLine)
            {
                Console.WriteLine(CommonUtilities.getHelpMessage());
                return 1;
            }
            // The log folder is never created here, and a missing one gets its own exit code 2.
            if (!Directory.Exists(logPath))
            {
                Console.WriteLine("FAIL: Log folder not found: " + logPath);
                return 2;
            }
            // The instance is discarded. Constructing it sets the file that the static WriteToFile
            // calls below write to, so it must come before any of them.
            new FileLogger(Path.Combine(logPath, "ObdaRel.log"));
            FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] ObdaRel started: " + string.Join(" ", args));

            // Extraction reads mup.xml from the payload folder, while installation reads it from
            // the current folder, so the program must be started inside the package.
            string extDir = extractDrivers ? payloadPath : Directory.GetCurrentDirectory();
            MUPDefinition mupDef = new MUPXMLSerializer().MupXmlDeSerializer(Path.Combine(extDir, "mup.xml"));
            if (mupDef == null)
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Unable to read mup.xml in " + extDir + ". Exiting...");
                return 1;
            }
            ContentNodeProcessor contentNodeProcessor = new ContentNodeProcessor();
            // Flattens every content node, device group and device.
            Globals.isBIOSDup = mupDef.packageinformation.content.SelectMany(content => content.Items).SelectMany(deviceGroup => deviceGroup.Device).Any(device => device.componentID == 159);
            Globals.biosGUID = CommonUtilities.getBIOSGUID();
            // Extraction considers every device group build, while installation considers only
            // those that match the selected build. With a system build of 19045 and groups 22621,
            // 16299 and 17134, the result is 17134, the newest group not above the system. If no
            // group qualifies, or the candidates repeat, the result is 0.
            ulong appBuildNumber = contentNodeProcessor.FindApplicableDGBuildNumber(CommonUtilities.getOSBuildNumber(), extractDrivers ? contentNodeProcessor.getAllDGBuildNumbers(mupDef) : contentNodeProcessor.FindAllDGBuildNumbers(mupDef, selectedBuildNumber));
            if (appBuildNumber == 0)
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] No device group in mup.xml applies to this system. Exiting...");
                return 1;
            }
            FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Applicable device group build number: " + appBuildNumber.ToString());
            if (extractDrivers)
            {
                // Extraction ends here, and nothing is installed.
                return ExtractDrivers(contentNodeProcessor.SelectINFFiles(appBuildNumber, mupDef), extractionType, payloadPath, driversPath);
            }

            bool rebootFlag = false;
            // With /appxonly this stays null; the INF rollback after an appx failure is guarded by
            // !appxOnly, so it never receives null.
            IMUPInstaller infInstaller = null;
            if (!appxOnly)
            {
                infInstaller = InstallerCreatorFactory.createInstallerInstance("inf");
                Dictionary<string, List<string>> infFilesDict = contentNodeProcessor.SelectINFFiles(appBuildNumber, mupDef);
                bool dirFlagValue = false;
                // If infdirinstall is present and true, the package folder is staged in one
                // pre-install; otherwise each INF is installed in turn. Either path can set
                // rebootFlag.
                bool infsInstalled = contentNodeProcessor.getInfDirInstallFlag(mupDef, ref dirFlagValue) && dirFlagValue
                    ? INFInstaller.preInstallAllINFFiles(infInstaller, extDir, infFilesDict, out rebootFlag)
                    : INFInstaller.installAllINFFiles(infInstaller, extDir, infFilesDict, out rebootFlag);
                if (!infsInstalled)
                {
                    FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] INF installation failed. Rolling back the installed INFs...");
                    // Uninstalls the INFs that went in before the failure. For example, if ext.inf
                    // is missing, base.inf is removed.
                    INFInstaller.UninstallFailedINFs(infInstaller, extDir);
                    return 1;
                }
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] INF installation completed.");
            }

            Dictionary<string, string> appxFilesDict = contentNodeProcessor.SelectAppxFiles(appBuildNumber, mupDef);
            // The appx step runs only when an "appx" file was selected; otherwise the INF result
            // alone decides the outcome.
            if (appxFilesDict.ContainsKey("appx"))
            {
                // The name is stored in the same dictionary that is later passed to
                // FormCmdLineParas, and it is also used as installName.
                appxFilesDict["AppxName"] = contentNodeProcessor.getAppxName(appBuildNumber, mupDef);
                IMUPInstaller appxInstaller = InstallerCreatorFactory.createInstallerInstance("appx");
                Dictionary<int, string> appxRetCodes = appxInstaller.getInstallerReturnCodes(mupDef);
                bool appxReboot = false;
                int appxRetCode = appxInstaller.Install(appxFilesDict["AppxName"], appxInstaller.FormCmdLineParas(extDir, appxFilesDict), out appxReboot);
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Appx install status: " + appxInstaller.getInstallStatus(appxRetCode, appxRetCodes));
                // A reboot is needed if either the INF step or the appx step asked for one.
                rebootFlag = rebootFlag || appxReboot;
                // Any nonzero code counts as a failure, whatever status text it maps to.
                if (appxRetCode != 0)
                {
                    AppxInstaller.UninstallFailedAppx(appxInstaller, extDir, appxFilesDict, appxRetCodes);
                    if (!appxOnly)
                    {
                        FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Rolling back the installed INFs...");
                        INFInstaller.UninstallFailedINFs(infInstaller, extDir);
                    }
                    return 1;
                }
            }

            // A needed reboot is reported to both the log and the console, but the exit code stays
            // 0.
            if (rebootFlag)
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Reboot required");
                Console.WriteLine("Reboot required");
            }
            return 0;
        }

        /// <summary>
        /// Copies the folder of each INF of the given type (the INF and the files beside it) from the
        /// payload folder to the same relative folder under the drivers folder.
        /// </summary>
        private static int ExtractDrivers(Dictionary<string, List<string>> infFilesDict, string extractionType, string payloadPath, string driversPath)
        {
            // A type with no INFs in the applicable group exits with 1 before anything is copied.
            if (!infFilesDict.ContainsKey(extractionType))
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] mup.xml holds no " + extractionType + " INF to extract. Exiting...");
                return 1;
            }
            foreach (string infFile in infFilesDict[extractionType])
            {
                // For base/base.inf this is "base", recreated under the drivers folder.
                string infFolder = Path.GetDirectoryName(infFile);
                Directory.CreateDirectory(Path.Combine(driversPath, infFolder));
                // Only the files directly in the INF's folder are copied, not its subfolders.
                // Overwriting lets a repeated extraction replace earlier copies.
                foreach (string file in Directory.GetFiles(Path.Combine(payloadPath, infFolder)))
                {
                    File.Copy(file, Path.Combine(driversPath, infFolder, Path.GetFileName(file)), true);
                }
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Extracted " + infFile + " to " + Path.Combine(driversPath, infFolder));
            }
            return 0;
        }
    }
}
