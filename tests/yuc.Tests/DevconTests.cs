/*
 * Runs Methods' video-card steps against the devcon program, which reads its device list from the
 * file named by DEVCON_DEVICES, here devices.txt under the test root. Each test writes that file
 * first, one device per line as hardware ID, name and driver, where a leading '#' marks a removed
 * device. It then checks the log or the rewritten file.
 */
using System;
using System.IO;
using Xunit;

namespace yuc.Tests
{
    /// <summary>
    /// The video card steps, run through the embedded devcon stand-in over a device file.
    /// </summary>
    public class DevconTests : TempSystem
    {
        private const string Amd = @"PCI\VEN_1002&DEV_6741&SUBSYS_1C921043,AMD Radeon HD 6650M,atikmdag.sys";
        private const string Intel = @"PCI\VEN_8086&DEV_0126&SUBSYS_1C921043,Intel(R) HD Graphics 3000,igdkmd64.sys";
        private const string Other = @"PCI\VEN_10DE&DEV_0DF4,NVIDIA GeForce GT 540M,nvlddmkm.sys";

        private string Devices => Path.Combine(Root, "devices.txt");

        /// <summary>
        /// xUnit builds a new instance for each test, so the variable and the static waitForRescan
        /// are set before every test.
        /// </summary>
        public DevconTests()
        {
            Environment.SetEnvironmentVariable("DEVCON_DEVICES", Devices);
            Program.waitForRescan = true;
        }

        [Fact]
        public void CheckCardsCountsEachCardOnce()
        {
            File.WriteAllLines(Devices, new[] { Amd, Intel });

            Methods.ExtractDevconFromAssemblyAndRun("CheckCards");

            Assert.Contains("  2 videocards found, continuing", Log);
        }

        [Fact]
        public void DeleteCardsRemovesListedCardsOnly()
        {
            File.WriteAllLines(Devices, new[] { Amd, Intel, Other });

            Methods.ExtractDevconFromAssemblyAndRun("DeleteCards");

            // Removed devices gain a leading '#', while the third line is left as written.
            Assert.Equal(new[] { "#" + Amd, "#" + Intel, Other }, File.ReadAllLines(Devices));
            Assert.Contains("1 device(s) were removed.", Log);
            Assert.DoesNotContain("No cards found", Log);
        }

        [Fact]
        public void DeleteCardsWithNoDevicesLogsNoCards()
        {
            // No device file is written, so devcon finds a missing file and reports no devices.
            Methods.ExtractDevconFromAssemblyAndRun("DeleteCards");

            Assert.Contains("  No cards found", Log);
        }

        [Fact]
        public void RescanFindsStandardDriverUnlessNotWaiting()
        {
            // The single device starts removed; a rescan brings it back with the standard driver
            // in place of its own.
            File.WriteAllLines(Devices, new[] { "#" + Amd });

            Assert.True(Methods.DevconRescanAndWait());
            Assert.Equal(@"PCI\VEN_1002&DEV_6741&SUBSYS_1C921043,AMD Radeon HD 6650M,vgapnp.sys", File.ReadAllText(Devices).Trim());

            // With waiting off the method returns false. The flag is static and shared, so it is
            // set back afterwards.
            Program.waitForRescan = false;
            Assert.False(Methods.DevconRescanAndWait());
            Program.waitForRescan = true;
        }
    }
}
