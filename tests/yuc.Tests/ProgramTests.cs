/*
 * Runs the built executable, the restore-point steps and the ATI-setup search under the test
 * system, and checks only the log lines and return values they leave.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace yuc.Tests
{
    public class ProgramTests : TempSystem
    {
        [Fact]
        public void SwitchesAreLoggedInLowerCaseBeforeTheRun()
        {
            // Silent, so no prompt; on Mono the run then stops at WindowsIdentity.GetCurrent().User.
            Process run = Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "yuc.exe"), "-Silent -NOVIDEOCHECK -bogus");
            // A bounded wait, so a hung run fails the test instead of stalling the suite.
            Assert.True(run.WaitForExit(60000));

            string[] lines = File.ReadAllLines(LogPath);
            // The run's log starts with an empty line. The switches follow in command-line order
            // and in lower case, the unknown -bogus included.
            Assert.Equal("", lines[0]);
            Assert.EndsWith("  Arguments: ", lines[1]);
            Assert.EndsWith("  -silent", lines[2]);
            Assert.EndsWith("  -novideocheck", lines[3]);
            Assert.EndsWith("  -bogus", lines[4]);
            Assert.EndsWith("  End of arguments", lines[5]);
        }

        [Fact]
        public void RestorePointFailsWithZeroWithoutSystemRestore()
        {
            long status;
            Assert.False(SysRestore.StartRestore("YUC restore point", SysRestore.RestoreType.ModifySettings, out status));
            Assert.Equal(0, status);
            // EndRestore with the zero number must also return quietly here.
            SysRestore.EndRestore(status);
        }

        [Fact]
        public void MissingAtiSetupIsLogged()
        {
            Methods.FindATISetupAndRun();

            Assert.Contains("  ATI Setup was not found.", Log);
        }
    }
}
