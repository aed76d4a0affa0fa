/*
 * Runs the program on the example package and checks the result through PowerShell's
 * provisioned-package list. The cases cover a first install, a repeated run that replaces the app,
 * /appxonly, an app with no license or dependency, a missing dependency, a broken package and a
 * folder name with a space.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management.Automation;
using Xunit;

namespace ObdaRel.Tests
{
    public class AppxTests
    {
        /// <summary>
        /// Uses a new PowerShell instance for each call and returns the PackageName of every
        /// provisioned package.
        /// </summary>
        private static string[] ProvisionedPackages()
        {
            using (PowerShell powerShell = PowerShell.Create())
            {
                powerShell.AddScript("Get-AppProvisionedPackage -Online");
                return powerShell.Invoke().Select(package => package.Properties["PackageName"].Value.ToString()).ToArray();
            }
        }

        [Fact]
        public void AppIsProvisionedAfterTheDriversAndASecondRunReplacesIt()
        {
            TestPackage package = new TestPackage();

            Assert.Equal(0, package.Run());
            Assert.Equal(new string[] { "base.inf", "ext.inf" }, TestPackage.StoredINFs);
            Assert.Equal(new string[] { "Contoso.AudioConsole_1.0.0.0_x64" }, ProvisionedPackages());

            // The second run must de-provision the existing copy first, so exactly one entry
            // remains.
            Assert.Equal(0, package.Run());
            Assert.Contains("Appx-Package De-Provisioned Successfully.", package.Log);
            Assert.Equal(new string[] { "Contoso.AudioConsole_1.0.0.0_x64" }, ProvisionedPackages());
        }

        [Fact]
        public void AppxOnlyLeavesTheDriverStoreAlone()
        {
            TestPackage package = new TestPackage();

            Assert.Equal(0, package.Run("/appxonly"));
            // /appxonly skips the whole INF branch, so the driver store stays empty.
            Assert.Empty(TestPackage.StoredINFs);
            Assert.Equal(new string[] { "Contoso.AudioConsole_1.0.0.0_x64" }, ProvisionedPackages());
        }

        [Fact]
        public void AppWithoutLicenceOrDependencyIsProvisionedWithSkipLicense()
        {
            TestPackage package = new TestPackage();
            string mupPath = Path.Combine(package.Dir, "mup.xml");
            // Drops every mup.xml line naming a license or dependency file, so only the app
            // remains and it must be provisioned with -SkipLicense.
            string[] lines = File.ReadAllLines(mupPath).Where(line => !line.Contains("appxtype=\"license\"") && !line.Contains("appxtype=\"dependency\"")).ToArray();
            File.WriteAllLines(mupPath, lines);

            Assert.Equal(0, package.Run("/appxonly"));
            Assert.Contains("-SkipLicense", package.Log);
            Assert.Equal(new string[] { "Contoso.AudioConsole_1.0.0.0_x64" }, ProvisionedPackages());
        }

        [Fact]
        public void MissingDependencyFailsAndRollsTheDriversBack()
        {
            TestPackage package = new TestPackage();
            // Without dep.appx the appx install fails after the INFs are in, so the INFs must be
            // rolled back and no package may remain.
            File.Delete(Path.Combine(package.Dir, "dep.appx"));

            Assert.Equal(1, package.Run());
            Assert.Empty(TestPackage.StoredINFs);
            Assert.Empty(ProvisionedPackages());
            Assert.Contains("ext.inf is uninstalled successfully", package.Log);
        }

        [Fact]
        public void BadPackageReportedWithoutEndingThePipelineFails()
        {
            TestPackage package = new TestPackage();
            string appPath = Path.Combine(package.Dir, "app.appx");
            File.Delete(appPath);
            // Replaces the app with a zip that holds only a readme, which is not a valid package;
            // Install must still return nonzero so that Main returns 1.
            using (ZipArchive app = ZipFile.Open(appPath, ZipArchiveMode.Create))
            {
                app.CreateEntry("readme.txt");
            }

            Assert.Equal(1, package.Run("/appxonly"));
            Assert.Empty(ProvisionedPackages());
        }

        [Fact]
        public void PackageInAFolderWithASpaceIsProvisioned()
        {
            TestPackage package = new TestPackage();
            // Makes a sibling folder whose name contains a space and runs from there, because Main
            // reads mup.xml from the current folder.
            string spacedDir = Path.Combine(package.Dir, "..", "my package");
            TestPackage.CopyFolder(package.Dir, spacedDir);
            Directory.SetCurrentDirectory(spacedDir);

            Assert.Equal(0, package.Run("/appxonly"));
            Assert.Equal(new string[] { "Contoso.AudioConsole_1.0.0.0_x64" }, ProvisionedPackages());
        }
    }
}
