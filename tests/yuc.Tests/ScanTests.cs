/*
 * Tests that build fake system folders and processes under the temporary root from TempSystem,
 * call the static Methods routines, and check the shared PathsList lists and the log text. Because
 * the lists are static, each test clears or ignores the earlier state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace yuc.Tests
{
    /// <summary>
    /// The Windows folder scan, the driver file filtering, the driver store and the process
    /// stopping, on folders and processes that the tests make.
    /// </summary>
    public class ScanTests : TempSystem
    {
        /// <summary>
        /// Creates any missing parent folders so nested relative paths work, and returns the full
        /// path for use in assertions.
        /// </summary>
        private string Touch(string relative, params string[] lines)
        {
            string path = Path.Combine(Root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void FilteringListsVendorFilesOutsideExcludedFolders()
        {
            // These lists outlive each test, so they are emptied before scanning.
            foreach (var list in new[] { PathsList.pathslist, PathsList.badFolders, PathsList.filteredPathslist, PathsList.filePaths })
            {
                list.Clear();
            }
            string system32 = Path.Combine(Root, "System32");
            string driver = Touch("System32/atikmdag.sys");
            string igd = Touch("System32/igdumd64.dll");
            Touch("System32/igdDiag.dll");
            Touch("System32/readme.txt");
            Touch("System32/atiilhag/atiilhag.dll");
            Touch("System32/DriverStore/FileRepository/atiumdag.inf_amd64/atiumdag.dll");
            Touch("Store/DriverStore/Temp/atiuxpag.dll");

            // Dirscan has to fill the lists before FilesAndFoldersFiltering reads them.
            Methods.Dirscan(system32);
            // Mono joins the paths it lists with '/', so this folder is handed in as Windows
            // writes it.
            Methods.Dirscan(Root + @"\Store\DriverStore\Temp\");
            Methods.FilesAndFoldersFiltering();

            Assert.Equal(new[] { system32, Path.Combine(system32, "DriverStore"), Root + @"\Store\DriverStore\Temp\" },
                         PathsList.filteredPathslist);
            // "ig*.dll" stands twice among the masks.
            Assert.Equal(new[] { driver, igd, igd }, PathsList.filePaths.OrderBy(p => p));
            Assert.Contains("igdDiag.dll must not be included!", Log);
            Assert.Contains(@"DriverStore\Temp\/atiuxpag.dll must not be included!", Log);
        }

        [Fact]
        public void DriverStoreWithoutAtiInfsIsLeftAlone()
        {
            // driverStorageScanning looks under systemroot, so it is pointed at the temporary
            // root.
            Environment.SetEnvironmentVariable("systemroot", Root);
            string[] display = Enumerable.Range(1, 25).Select(i => "; line " + i).ToArray();
            // Puts the header on the third of 25 lines.
            display[2] = "; NVIDIA Display Information file";
            Touch("System32/DriverStore/FileRepository/nv_disp.inf_amd64/nv_disp.inf", display);
            Touch("System32/DriverStore/FileRepository/prnms001.inf_x86/prnms001.inf", "[Version]", "Signature=\"$Windows NT$\"");
            Touch("System32/DriverStore/FileRepository/atiilhag.inf_amd64/atiilhag.inf", "; ATI Display Information file");

            Methods.driverStorageScanning();

            Assert.Contains("atiilhag.inf was excluded", Log);
            Assert.Contains("prnms001.inf was included", Log);
            Assert.Contains("  Directories containing ATI drivers were not found.", Log);
            // None of the three store folders is deleted.
            Assert.Equal(3, Directory.GetDirectories(Path.Combine(Root, "System32/DriverStore/FileRepository")).Length);
        }

        [Fact]
        public void EndSGProcessesKillsUnifLAndGoesOnPastMissingServiceAndCmd()
        {
            string program = Path.Combine(Root, "UnifLTest");
            // A copy of sleep gives a process named UnifLTest, which the method is expected to
            // stop.
            File.Copy("/bin/sleep", program);
            Process.Start("chmod", "+x " + program).WaitForExit();
            // Sixty seconds outlasts the wait below, so a timely exit shows the process was
            // stopped.
            Process plugin = Process.Start(program, "60");

            bool ended = Methods.EndSGProcessesAndDWM();

            Assert.True(plugin.WaitForExit(5000));
            Assert.True(ended);
            // DWM and CMD cannot be found here, yet the method still returns true and logs both
            // failures.
            Assert.Contains("  Unable to stop DWM: ", Log);
            Assert.Contains("  Unable to start CMD, exception message is: ", Log);
        }
    }
}
