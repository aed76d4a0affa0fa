/*
 * Installs a driver package from an INF path through the newdev.dll DiInstallDriver call. It turns
 * the call's boolean result and the thread's last Win32 error into an int status, and records each
 * outcome in the file log.
 */
using System;
using System.Runtime.InteropServices;

namespace ObdaRel
{

    /// <summary>
    /// Status values for driver installs. InstallDCHUDriver returns SUCCESS or the raw Win32 error,
    /// and 259 is the value it treats as a non-failure.
    /// </summary>
    static public class DCHUErrorCodes
    {
        public static int ERROR_ACCESS_DENIED = -1;
        public static int ERROR_FILE_NOT_FOUND = -2;
        public static int ERROR_INVALID_FLAGS = -3;
        public static int ERROR_IN_WOW64 = -4;
        public static int FILE_PATH_EMPTY_OR_NULL = -5;
        public static int SUCCESS = 0;
        public static int ERROR = 1;
        public static int ERROR_NO_MORE_ITEMS = 259;
    }

    static public class DCHUDirectDriverInstaller
    {

        //To use DiInstallDriver(); method from .dll
        [DllImport("newdev.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint ="DiInstallDriver")]
        public static extern bool DiInstallDriver([In]IntPtr hwndParent, [In]string FullInfPath, [In]uint flags, ref bool needReboot);

        /// <summary>  
        /// DCHU Driver installation using inf file.
        /// </summary>  
        /// <param name="hwndParent" Window Handle
        /// <param name="FullInfPath" inf file path
        /// <param name="flags" flag
        /// <param name="needReboot" bool value to specify is it requires reboot or not after driver installation.
        /// <returns>
        /// status
        /// </returns>  
        public static int InstallDCHUDriver([In]IntPtr hwndParent, [In]string FullInfPath, [In]uint flags, ref bool needReboot)
        {
            int hrStatus = DCHUErrorCodes.SUCCESS;

            if (DiInstallDriver(hwndParent, FullInfPath, flags, ref needReboot))
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] inf file " + FullInfPath + " is installed successfully");
                return DCHUErrorCodes.SUCCESS;
            }
            else
            {
                // Read right after the failed call and before logging, since later Win32 calls can
                // overwrite the thread's last error. SetLastError on the import is what makes this
                // value available.
                hrStatus = Marshal.GetLastWin32Error();
                // Error 259 is logged as the driver not being a better match than the installed
                // one and is reported as success, so callers do not count it as a failure.
                if (hrStatus == DCHUErrorCodes.ERROR_NO_MORE_ITEMS)
                {
                    FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] Driver provided in inf file " + FullInfPath + "  is not a better match than the current driver" + hrStatus.ToString());
                    return DCHUErrorCodes.SUCCESS;
                }
                else
                {
                    FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] inf file " + FullInfPath + " installation is failed with return code" + hrStatus.ToString());
                    return hrStatus;
                }
            }
        }

    } 

}
