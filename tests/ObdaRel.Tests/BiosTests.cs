/*
 * Checks a BIOS package: only the INF whose GUID matches the firmware GUID in the WMI data is
 * installed, and a firmware GUID that matches none of the INFs leaves the store empty.
 */
using System;
using Xunit;

namespace ObdaRel.Tests
{
    public class BiosTests
    {
        [Fact]
        public void OnlyTheBiosINFMatchingTheSystemFirmwareIsInstalled()
        {
            TestPackage package = new TestPackage("example-bios");
            package.SetWmi("19045", "b2c4d6e8-1a3b-4c5d-8e9f-0a1b2c3d4e5f");

            Assert.Equal(0, package.Run());
            Assert.Equal(new string[] { "firmware-b.inf" }, TestPackage.StoredINFs);
            Assert.Contains("Ignoring INF having GUID = A1B2C3D4-5E6F-4A7B-8C9D-0E1F2A3B4C5D as it is not matched", package.Log);
            // An INF that does not belong to the BIOS device is skipped for a different reason
            // than an INF with the wrong GUID.
            Assert.Contains("Ignoring INF having GUID = 6f3b1c3e-0d7a-4c61-9d2e-3a5b7c9e1f20 as it is not a BIOS component", package.Log);

            package = new TestPackage("example-bios");
            package.SetWmi("19045", "00000000-0000-0000-0000-000000000000");

            Assert.Equal(0, package.Run());
            Assert.Empty(TestPackage.StoredINFs);
        }
    }
}
