/*
 * Runs Main in extraction mode and checks that only the folders of the requested INF type are
 * copied, and that an absent type fails with a logged message.
 */
using System;
using System.IO;
using Xunit;

namespace ObdaRel.Tests
{
    public class ExtractionTests
    {
        [Fact]
        public void ExtractionCopiesJustTheFoldersOfTheINFsOfThatType()
        {
            TestPackage package = new TestPackage();
            string driversDir = Path.Combine(package.LogDir, "..", "drivers");
            // The current folder is the log folder, so mup.xml can only come from the /payload
            // folder.
            Directory.SetCurrentDirectory(package.LogDir);

            // "Base" copies the base folder, but the extension folder must not appear.
            Assert.Equal(0, Program.Main(new string[] { "/s", "/log=" + package.LogDir, "/payload=" + package.Dir, "/drivers=" + driversDir, "Base" }));
            Assert.True(File.Exists(Path.Combine(driversDir, "base", "base.inf")));
            Assert.False(Directory.Exists(Path.Combine(driversDir, "extension")));

            // The example package holds no component INF, so this call returns 1 and copies
            // nothing.
            Assert.Equal(1, Program.Main(new string[] { "/s", "/log=" + package.LogDir, "/payload=" + package.Dir, "/drivers=" + driversDir, "component" }));
            Assert.Contains("mup.xml holds no component INF to extract", package.Log);
        }
    }
}
