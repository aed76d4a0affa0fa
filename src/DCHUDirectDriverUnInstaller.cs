/*
 * Removes a driver package given its INF path through the Windows DiUninstallDriverW API in
 * newdev.dll, logs the outcome and turns the Boolean result into an int code.
 */
using System;
using System.Runtime.InteropServices;

namespace ObdaRel
{
    public static class DCHUDirectDriverUnInstaller
    {
        /// <summary>
        /// SetLastError = true makes the runtime keep the native error, so
        /// Marshal.GetLastWin32Error can read it after a false return.
        /// </summary>
        [DllImport("newdev.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool DiUninstallDriverW([In] IntPtr hwndParent, [In] String FullInfPath, [In] UInt32 flags, ref Boolean needReboot);

        /// <summary>
        /// Returns DCHUErrorCodes.SUCCESS on success, otherwise the raw Win32 error code;
        /// needReboot is filled by the native call.
        /// </summary>
        public static int UninstallDCHUDriver([In] IntPtr hwndParent, [In] String FullInfPath, [In] UInt32 flags, ref Boolean needReboot)
        {
            int errorCode = DCHUErrorCodes.ERROR;
            if (DiUninstallDriverW(hwndParent, FullInfPath, flags, ref needReboot))
            {
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] inf file " + FullInfPath + " is uninstalled successfully");
                return DCHUErrorCodes.SUCCESS;
            }
            else
            {
                errorCode = Marshal.GetLastWin32Error();
                FileLogger.WriteToFile("[" + DateTime.Now.ToString() + "] inf file " + FullInfPath + " uninstallation is failed with return code" + errorCode.ToString());
                return errorCode;
            }
            
        }
    }
}
