using System;
using System.IO;
using System.Linq;
using Xunit;

// The program keeps static state (the log path, the installed INF list, the staging delay, Globals).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObdaRel.Tests
{
    /// <summary>
    /// A copy of a package from the repository in a new temporary folder, made the current folder
    /// as a user would start the program there, with a log folder and WMI data of its own.
    /// </summary>
    internal sealed class TestPackage
    {
        public static readonly string RepoDir = FindRepoDir();
        public readonly string Dir;
        public readonly string LogDir;

        public TestPackage(string packageName = "example")
        {
            string root = Path.Combine(Path.GetTempPath(), "ObdaRel.Tests", Guid.NewGuid().ToString("N"));
            Dir = Path.Combine(root, "package");
            LogDir = Directory.CreateDirectory(Path.Combine(root, "log")).FullName;
            CopyFolder(Path.Combine(RepoDir, packageName), Dir);
            Directory.SetCurrentDirectory(Dir);
            SetWmi("19045", string.Empty);
            Directory.CreateDirectory(DriverStore);
            foreach (string file in Directory.GetFiles(DriverStore))
            {
                File.Delete(file);
            }
            INFInstaller.getinstalledINFs().Clear();
            Environment.SetEnvironmentVariable("APPX_STORE", Path.Combine(root, "appx"));
            Environment.SetEnvironmentVariable("PSModulePath", Path.Combine(RepoDir, "stubs"));
        }

        public static string DriverStore
        {
            get { return Environment.GetEnvironmentVariable("DRIVER_STORE"); }
        }

        /// <summary>
        /// The file names of the INFs in the newdev.dll stand-in's store.
        /// </summary>
        public static string[] StoredINFs
        {
            get { return Directory.GetFiles(DriverStore).Select(Path.GetFileName).OrderBy(name => name).ToArray(); }
        }

        public string Log
        {
            get { return File.ReadAllText(Path.Combine(LogDir, "ObdaRel.log")); }
        }

        public int Run(params string[] extraArgs)
        {
            string[] args = new string[] { "/s", "/log=" + LogDir, "16299" };
            string[] all = new string[args.Length + extraArgs.Length];
            args.CopyTo(all, 0);
            extraArgs.CopyTo(all, args.Length);
            return Program.Main(all);
        }

        /// <summary>
        /// Writes WMI data for this system: its OS build and, unless empty, its firmware GUID.
        /// </summary>
        public void SetWmi(string buildNumber, string firmwareGuid)
        {
            string path = Path.Combine(Dir, "..", "wmi.xml");
            string firmware = firmwareGuid.Length == 0 ? string.Empty : "<Win32_PnPEntity PNPClass=\"Firmware\" DeviceID=\"UEFI\\RES_{" + firmwareGuid + "}\\0\" />";
            File.WriteAllText(path, "<WMI><Win32_OperatingSystem BuildNumber=\"" + buildNumber + "\" />" + firmware + "</WMI>");
            Environment.SetEnvironmentVariable("WMI_DATA", path);
        }

        public static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            foreach (string folder in Directory.GetDirectories(from))
            {
                CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
            }
        }

        private static string FindRepoDir()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "ObdaRel.slnx")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }
    }
}
