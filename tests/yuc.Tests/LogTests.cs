/*
 * Checks the log's write rules, starting from a log left over from an earlier run. The first write
 * replaces that log and notes it. Each entry is prefixed by a stamp that ends in a digit and two
 * spaces. Writing a bare line break adds an empty line.
 */
using System;
using System.IO;
using Xunit;

namespace yuc.Tests
{
    public class LogTests : TempSystem
    {
        [Fact]
        public void FirstWriteReplacesOldLogLaterWritesAppendAndDeletedLogIsWrittenAgain()
        {
            File.WriteAllText(LogPath, "log of an earlier run" + Environment.NewLine);

            Methods.WriteToLog("Arguments: ");
            Methods.WriteToLog("-silent");
            Methods.WriteToLog(Environment.NewLine);

            string[] lines = File.ReadAllLines(LogPath);
            Assert.Equal(4, lines.Length);
            Assert.EndsWith("  Old log was found and deleted.", lines[0]);
            Assert.Matches(@"^\S.*\d  Arguments: $", lines[1]);
            Assert.Matches(@"^\S.*\d  -silent$", lines[2]);
            Assert.Equal("", lines[3]);

            // Deleting the log mid-run makes the next write first note that it was missing.
            File.Delete(LogPath);
            Methods.WriteToLog("Deleting cards:");

            lines = File.ReadAllLines(LogPath);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith("  Log was not found, and that shouldn't be so.", lines[0]);
            Assert.EndsWith("  Deleting cards:", lines[1]);
        }
    }
}
