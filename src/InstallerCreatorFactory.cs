/*
 * Maps a type string to a new IMUPInstaller: "appx", "inf" or "legacy" by exact, case-sensitive
 * match; any other string yields null, which callers must check.
 */
using System;

namespace ObdaRel
{
    public static class InstallerCreatorFactory
    {
        public static IMUPInstaller createInstallerInstance(string value)
        {
            IMUPInstaller resultInstance = null;
            if (value.Equals("appx"))
            {
                resultInstance = new AppxInstaller();
            }
            else if(value.Equals("inf"))
            {
                resultInstance = new INFInstaller();
            }
            else if(value.Equals("legacy"))
            {
                resultInstance = new LegacyInstaller();
            }
            return resultInstance;
        }
    }
}
