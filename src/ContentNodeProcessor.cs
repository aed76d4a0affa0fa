using System;
using System.Collections.Generic;
using System.Linq;

namespace ObdaRel
{
    public class ContentNodeProcessor
    {
        /// <summary>  
        /// Finds a list of OSBuildNumbers for all devices. 
        /// </summary>  
        /// <param name="mupDef" Parsed MUP definition. 

        /// <returns>
        /// Returns a List of OSBuild numbers for all devices, otherwise returns empty list.
        /// </returns>  
        public List<ulong> FindAllDGBuildNumbers(MUPDefinition mupDef, Int64 selectedBuildNumber)
        {
            List<ulong> buildNumbers = new List<ulong>();

            if (mupDef.packageinformation.content == null)
            {
                return buildNumbers;
            }

            foreach (T_Content content in mupDef.packageinformation.content)
            {
                if (content.dchSupport == true && content.baseOSBuildNumber != null && Int64.Parse(content.baseOSBuildNumber) == selectedBuildNumber)
                {
                    foreach (T_ContentDeviceGroup deviceGroup in content.Items)
                    {
                        ulong buildNumber = deviceGroup.supportedOSBuildNumber;
                        buildNumbers.Add(buildNumber);
                    }
                }
            }

            return buildNumbers;
        }

        /// <summary>  
        /// Gets the infdirinstall flag(true/false) All Drivers present in MUP
        /// </summary>  
        /// <param name="mupDef" Parsed MUP definition. 
        /// <param name="dirFlagValue" Value of the infdirinstall flag. 

        /// <returns>
        /// bool flag to say that infdirinstall flag is present in mup file
        /// </returns>  
        public bool getInfDirInstallFlag(MUPDefinition mupDef, ref bool dirFlagValue)
        {
            bool retValue = false;
            if (mupDef.packageinformation.content == null)
            {
                retValue = false;
                return retValue;
            }
            foreach (T_Content content in mupDef.packageinformation.content)
            {
                if (content.infdirinstallSpecified == true)
                {
                    retValue = true;
                    dirFlagValue = content.infdirinstall;
                    break;
                }
            }
            return retValue;
        }

        /// <summary>  
        /// Gets a list of OSBuild numbers for all devices. 
        /// </summary>  
        /// <param name="mupDef" Parsed MUP definition. 
        /// <returns>
        /// Returns a list of OSBuild numbers for all devices, otherwise returns empty list.
        /// </returns>  
        public List<ulong> getAllDGBuildNumbers(MUPDefinition mupDef)
        {
            List<ulong> buildNumbers = new List<ulong>();

            if (mupDef.packageinformation.content == null)
            {
                return buildNumbers;
            }

            foreach (T_Content content in mupDef.packageinformation.content)
            {
                if (content.dchSupport == true)
                {
                    foreach (T_ContentDeviceGroup deviceGroup in content.Items)
                    {
                        ulong buildNumber = deviceGroup.supportedOSBuildNumber;
                        buildNumbers.Add(buildNumber);
                    }
                }
            }

            return buildNumbers;
        }

        /// <summary>  
        /// Gets applicable OSBuild number for the device from a list of OSBuild numbers. 
        /// </summary>  
        /// <param name="systemBuildNumber" OS Build Number of the current system. 
        /// <param name="List<ulong>" List of all available OSBuildNumbers for the device. </param>

        /// <returns>
        /// Returns a list of OSBuild numbers for all devices, otherwise returns empty list.
        /// </returns>  
        public ulong FindApplicableDGBuildNumber(ulong systemBuildNumber, List<ulong> buildNumbers)
        {
            // Duplicates are rejected because the selectors below match device groups by build
            // number alone, so two groups would be merged.
            if (buildNumbers.Count != buildNumbers.Distinct().Count())
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Duplicate build numbers exist");
                return 0;
            }
            ulong appBuildNumber = 0;
            foreach (ulong buildNumber in buildNumbers)
            {
                if (buildNumber <= systemBuildNumber)
                {
                    if (appBuildNumber < buildNumber)
                    {
                        appBuildNumber = buildNumber;
                    }
                }
            }
            return appBuildNumber;
        }



        /// <summary>  
        /// This function selects the appx files from the MUP depending on the applicable Build Number.
        /// </summary>  
        /// <param name="appbuildNumber" OS Build Number of the current system. 
        /// <param name="mupDef" Parsed MUP definition. </param>
        public Dictionary<string, string> SelectAppxFiles(ulong appbuildNumber, MUPDefinition mupDef)
        {
            Dictionary<string, string> appxFilesDict = new Dictionary<string, string>();
            string appxFiles = string.Empty;
            string licenseFiles = string.Empty;
            string dependencyFiles = string.Empty;
            foreach (T_Content content in mupDef.packageinformation.content)
            {            
                if (content.dchSupport == true && content.baseOSBuildNumber != null)
                {
                    foreach (T_ContentDeviceGroup deviceGroup in content.Items)
                    {
                        // Get build number from system. 
                        if (deviceGroup.supportedOSBuildNumber == appbuildNumber)
                        {
                            // This is the one that we want to install.
                            foreach (T_ContentDeviceGroupDevice device in deviceGroup.Device)
                            {
                                foreach (T_ContentDeviceGroupDeviceImage image in device.Image)
                                {
                                    if (image.type.ToString() == "APP")
                                    {
                                        foreach (T_ContentDeviceGroupDeviceImageFile imageFile in image.file)
                                        {
                                            if (imageFile.appxtype.ToString() == "appx")
                                            {
                                                appxFiles=imageFile.Value;

                                            }
                                            else if(imageFile.appxtype.ToString() == "license")
                                            {
                                               licenseFiles = imageFile.Value;
                                            }
                                            else if (imageFile.appxtype.ToString() == "dependency")
                                            {
                                                dependencyFiles = dependencyFiles + imageFile.Value + ",";
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                }

            }
            dependencyFiles = dependencyFiles.TrimEnd(',');
            if (appxFiles.Length > 0)
            {
                appxFilesDict.Add("appx", appxFiles);
            }
            if (licenseFiles.Length > 0)
            {
                appxFilesDict.Add("license", licenseFiles);
 
            }
            if (dependencyFiles.Length > 0)
            {
                appxFilesDict.Add("dependency", dependencyFiles);
            }
            return appxFilesDict;
        }
        /// <summary>  
        /// This function returns the appx package name from the MUP depending on the applicable Build Number.
        /// </summary>  
        /// <param name="appbuildNumber" OS Build Number of the current system. 
        /// <param name="mupDef" Parsed MUP definition. </param>
        public string getAppxName(ulong appbuildNumber, MUPDefinition mupDef)
        {
            
            foreach (T_Content content in mupDef.packageinformation.content)
            {
                if (content.dchSupport == true)
                {
                    foreach (T_ContentDeviceGroup deviceGroup in content.Items)
                    {
                        // Get build number from system. 
                        if (deviceGroup.supportedOSBuildNumber == appbuildNumber)
                        {
                            // This is the one that we want to install.
                            foreach (T_ContentDeviceGroupDevice device in deviceGroup.Device)
                            {
                                foreach (T_ContentDeviceGroupDeviceImage image in device.Image)
                                {
                                    if (image.type.ToString() == "APP")
                                    {
                                        return image.packagefullname.ToString();
                                    }
                                }
                            }
                        }
                    }
                }

            }
            return string.Empty;
        }

        /// <summary>  
        /// This function selects the inf files from the MUP depending on the ApplicableBuildNumber.
        /// </summary>  
        /// <param name="appbuildNumber" OS Build Number of the current system. 
        /// <param name="mupDef" Parsed MUP definition. </param>
        public Dictionary<string, List<string>> SelectINFFiles(ulong appbuildNumber, MUPDefinition mupDef)
        {
            Dictionary<string, List<string>> infFilesDict = new Dictionary<string, List<string>>();
            List<string> baseFiles = new List<string>();
            List<string> extensionFiles = new List<string>();
            List<string> componentFiles = new List<string>();
            foreach (T_Content content in mupDef.packageinformation.content)
            {
                if (content.dchSupport == true)
                {
                    foreach (T_ContentDeviceGroup deviceGroup in content.Items)
                    {
                        // Get build number from system. 
                        if (deviceGroup.supportedOSBuildNumber == appbuildNumber)
                        {
                            // This is the one that we want to install.
                            foreach (T_ContentDeviceGroupDevice device in deviceGroup.Device)
                            {
                                // In BIOS mode only devices with componentID 159 and exactly one
                                // GUID equal to biosGUID are kept. The comparison ignores case.
                                if ( Globals.isBIOSDup )
                                {
                                    if ( device.componentID != 159)
                                    {
                                        FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] " + "Ignoring INF having GUID = " + string.Join(", ", device.Generic) + " as it is not a BIOS component");
                                        continue;
                                    }

                                    if( device.Generic.Count() > 1)
                                    {
                                        FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] " + "Ignoring INF as it is having multiple GUIDs. For BIOS only one GUID is allowed");
                                        continue;
                                    }

                                    if ( !device.Generic.FirstOrDefault().Equals(Globals.biosGUID, StringComparison.OrdinalIgnoreCase) )
                                    {
                                        FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] " + "Ignoring INF having GUID = " + device.Generic.FirstOrDefault() + " as it is not matched");
                                        continue;
                                    }

                                    FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] " + "Selecting INF having GUID = " + device.Generic.FirstOrDefault() + " as it is matched with system");
                                }

                                foreach (T_ContentDeviceGroupDeviceImage image in device.Image)
                                {
                                    if (image.type.ToLower() == "drvr")
                                    {
                                        foreach (T_ContentDeviceGroupDeviceImageFile imageFile in image.file)
                                        {
                                            if (imageFile.Value.ToLower().Contains(".inf"))
                                            {
                                                if (image.inftype.ToLower() == "base")
                                                {
                                                    baseFiles.Add(imageFile.Value);
                                                }
                                                else if (image.inftype.ToLower() == "extension")
                                                {
                                                    extensionFiles.Add(imageFile.Value);
                                                    // An extension INF without a delay ends the whole
                                                    // process with exit code 1.
                                                    if( image.delay == null)
                                                    {
                                                        FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] " + "ERROR : Staging delay for extension inf is not specified in Mup.xml. Exiting...");
                                                        Environment.Exit(1);
                                                    }
                                                    if (image.delay != null)
                                                    {
                                                        // Stored in a static field, so when there are
                                                        // several extension images the last one parsed sets
                                                        // the delay returned by getStagingDelay.
                                                        stagingDelay = int.Parse(image.delay);
                                                    }
                                                }
                                                else if (image.inftype.ToLower() == "component")
                                                {
                                                    componentFiles.Add(imageFile.Value);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }
            if (baseFiles.Count > 0)
            {
                // In BIOS mode more than one base INF means no "base" key is added, so no base
                // driver is installed.
                if (Globals.isBIOSDup && (baseFiles.Count > 1))
                {
                    FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] " + "Multiple Payload INF Guids matched with system. Aborting installation...");
                }
                else
                {
                    infFilesDict.Add("base", baseFiles);
                }
            }
            
            if (extensionFiles.Count > 0)
            {
                infFilesDict.Add("extension", extensionFiles);
            }
            if (componentFiles.Count > 0)
            {
                infFilesDict.Add("component", componentFiles);
            }

            return infFilesDict;
        }

        /// <summary>
        /// Set only as a side effect of SelectINFFiles, so getStagingDelay returns 0 until that
        /// method has seen an extension INF.
        /// </summary>
        private static int stagingDelay;
        public static int getStagingDelay()
        {
            return stagingDelay;
        }
    }
}
