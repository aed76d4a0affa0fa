/*
 * Checks the INF path. The cases cover per-INF install with a logged reboot, staging through one
 * pre-install when infdirinstall is true, rollback after a failed INF and the choice of the
 * applicable device group build.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace ObdaRel.Tests
{
    public class DriverInstallTests
    {
        [Fact]
        public void BaseAndExtensionINFsReachTheStoreAndTheRebootIsLogged()
        {
            TestPackage package = new TestPackage();

            Assert.Equal(0, package.Run());
            Assert.Equal(new string[] { "base.inf", "ext.inf" }, TestPackage.StoredINFs);
            Assert.Contains("Reboot required", package.Log);
        }

        [Fact]
        public void InfDirInstallStagesThePackageFolderInOnePreInstall()
        {
            TestPackage package = new TestPackage();
            string mupPath = Path.Combine(package.Dir, "mup.xml");
            // Switches the package to a single pre-install of its whole folder.
            File.WriteAllText(mupPath, File.ReadAllText(mupPath).Replace("infdirinstall=\"false\"", "infdirinstall=\"true\""));

            Assert.Equal(0, package.Run());
            Assert.Equal(new string[] { "base.inf", "ext.inf" }, TestPackage.StoredINFs);
            Assert.Contains("Pre-Installing inf files present inside: " + package.Dir, package.Log);
            // No per-INF install may run when the folder is staged as a whole.
            Assert.DoesNotContain("Installing inf file:", package.Log);
        }

        [Fact]
        public void FailedStageRollsBackTheINFsInstalledBeforeIt()
        {
            TestPackage package = new TestPackage();
            // Removing ext.inf makes the second INF fail after base.inf is installed, so the
            // rollback must remove base.inf again.
            File.Delete(Path.Combine(package.Dir, "extension", "ext.inf"));

            Assert.Equal(1, package.Run());
            Assert.Empty(TestPackage.StoredINFs);
            Assert.Contains("base.inf is uninstalled successfully", package.Log);
        }

        [Fact]
        public void ApplicableDeviceGroupIsTheNewestTheSystemReaches()
        {
            // Opens the log the same way Main does before the processor is used on its own.
            new FileLogger(Path.Combine(new TestPackage().LogDir, "ObdaRel.log"));
            ContentNodeProcessor processor = new ContentNodeProcessor();

            // 22621 is above the system build 19045, so the newest remaining build, 17134, is
            // chosen.
            Assert.Equal(17134UL, processor.FindApplicableDGBuildNumber(19045, new List<ulong> { 22621, 16299, 17134 }));
            Assert.Equal(0UL, processor.FindApplicableDGBuildNumber(15063, new List<ulong> { 16299, 17134 }));
            // The build is present twice, and that gives 0, not 17134.
            Assert.Equal(0UL, processor.FindApplicableDGBuildNumber(19045, new List<ulong> { 17134, 17134 }));
        }
    }
}
