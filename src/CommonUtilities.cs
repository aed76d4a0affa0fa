using System;
using System.Management;
using System.Linq;

namespace ObdaRel
{
    public class CommonUtilities
    {
        /// <summary>
        /// Fetches the OS Build Number to the Page using the Managemnet Object Search
        /// </summary>
        /// <returns>The Build number returns in UInt64</returns>
        public static ulong getOSBuildNumber()
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher
                            ("SELECT * FROM Win32_OperatingSystem");
            return Convert.ToUInt64(searcher.Get().Cast<System.Management.ManagementObject>().FirstOrDefault().Properties["BuildNumber"].Value.ToString());
        }

        /// <summary>
        /// Fetches the system's firmware GUID from the Firmware PnP entity, whose DeviceID has the form UEFI\RES_{guid}\0
        /// </summary>
        /// <returns>The GUID, or an empty string when the system has no firmware entity</returns>
        public static string getBIOSGUID()
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher
                            ("SELECT * FROM Win32_PnPEntity");
            System.Management.ManagementObject firmware = searcher.Get().Cast<System.Management.ManagementObject>().FirstOrDefault(entity => "Firmware".Equals(entity.Properties["PNPClass"].Value));
            if (firmware == null)
            {
                return string.Empty;
            }
            string deviceID = firmware.Properties["DeviceID"].Value.ToString();
            int guidStart = deviceID.IndexOf('{') + 1;
            return deviceID.Substring(guidStart, deviceID.IndexOf('}') - guidStart);
        }

        /// <summary>
        /// Provides the Help Screen
        /// </summary>
        /// <returns>Help Screen Command to the Users</returns>
        public static string getHelpMessage()
        {
            string helpMsg = "\nImproper command line parameters Usage\n\n" +
            "Usage: ObdaRel.exe /s /log=logfilepath baseosbuildnumber\n\n" +
            "logfilepath:          Path where the log file is to be saved\n" +
            "baseosbuildnumber:    value can be retrieved from mup.xml\n\n" +
            "Ex:    ObdaRel.exe /s /log=C:\\Sample\\DUPLogDir 16299\n";
            return helpMsg;
        }
        
        public static bool isFilePresent(String infPath)
        {
            if (infPath == null || infPath.Length == 0)
            {
                return false;
            }
            if (!System.IO.File.Exists(infPath))
            {
                return false;
            }
            return true;
        }
    }
}
