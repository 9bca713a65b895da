using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace yuc.Tests
{
    public class RegistryTests : TempSystem
    {
        [Fact]
        public void AddonRemoveImportDeletesAtiKey()
        {
            // The regedit stand-in is built beside the tests.
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", AppDomain.CurrentDomain.BaseDirectory + Path.PathSeparator + path);
            // Closed at once, so that this process keeps no cached copy of the key.
            using (RegistryKey ati = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\ATI\CBT"))
            {
                ati.SetValue("ReleaseVersion", "8.881");
            }

            Methods.ExtractAddonRemoveFromAssemblyAndRun();
            Environment.SetEnvironmentVariable("PATH", path);

            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ATI"));
            // The method's own check is not asserted: Mono's Registry.GetValue gives the default
            // value, not null, for a missing key, so here it logs "Registry was not purged".
        }
    }
}
