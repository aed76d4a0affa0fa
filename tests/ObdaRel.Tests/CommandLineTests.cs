/*
 * Checks command-line validation and Main's exit codes for bad input. It also checks that a
 * content node without baseOSBuildNumber does not stop a run.
 */
using System;
using System.IO;
using Xunit;

namespace ObdaRel.Tests
{
    public class CommandLineTests
    {
        [Fact]
        public void ValidLineIsAcceptedAndRead()
        {
            new TestPackage();
            string logPath = string.Empty;
            long buildNumber = 0;
            bool appxOnly = false;

            // The order is /s, then /log=folder, then the build number, then an optional
            // /appxonly.
            Assert.True(new CLParserValidator().ParseValidateCLParas(new string[] { "/s", "/log=/tmp/logs", "16299", "/appxonly" }, ref logPath, ref buildNumber, ref appxOnly));
            Assert.Equal("/tmp/logs", logPath);
            Assert.Equal(16299, buildNumber);
            Assert.True(appxOnly);
        }

        /// <summary>
        /// The third case has an empty log path and is refused even though the build numbers are
        /// fine.
        /// </summary>
        [Theory]
        [InlineData("/log=/tmp/logs", "17134", "19045")] // a build number that mup.xml does not hold
        [InlineData("/log=/tmp/logs", "16299", "15063")] // mup.xml's build number, above the system's
        [InlineData("/log=", "16299", "19045")]
        public void BadLineIsRefused(string logSwitch, string buildNumber, string systemBuildNumber)
        {
            // The system build is written to WMI data first, because validation compares the
            // selected build against it.
            new TestPackage().SetWmi(systemBuildNumber, string.Empty);
            string logPath = string.Empty;
            long selectedBuildNumber = 0;
            bool appxOnly = false;

            Assert.False(new CLParserValidator().ParseValidateCLParas(new string[] { "/s", logSwitch, buildNumber }, ref logPath, ref selectedBuildNumber, ref appxOnly));
        }

        [Fact]
        public void MainPrintsHelpForTooFewArgumentsAndExits2ForMissingLogFolder()
        {
            new TestPackage();

            // Too few arguments print help and return 1, while a missing log folder returns 2
            // before any log is written.
            Assert.Equal(1, Program.Main(new string[] { "/s" }));
            Assert.Equal(2, Program.Main(new string[] { "/s", "/log=/nonexistent/ObdaRel", "16299" }));
        }

        [Fact]
        public void ContentWithoutBaseOSBuildNumberIsPassedOver()
        {
            TestPackage package = new TestPackage();
            string mupPath = Path.Combine(package.Dir, "mup.xml");
            // Inserts, ahead of the package's own content, a content node without
            // baseOSBuildNumber that lists only base.inf.
            File.WriteAllText(mupPath, File.ReadAllText(mupPath).Replace("<packageinformation>", "<packageinformation><content dchSupport=\"true\"><DeviceGroup supportedOSBuildNumber=\"15063\"><Device componentID=\"101\"><Image type=\"DRVR\" inftype=\"base\"><file>base/base.inf</file></Image></Device></DeviceGroup></content>"));

            Assert.Equal(0, package.Run("/appxonly"));
        }
    }
}
