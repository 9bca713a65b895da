/*
 * Drives one complete driver cleanup run. It first turns command-line switches into static option
 * fields, which MainMenu can then change when not in silent mode. It then performs a fixed
 * sequence of steps: restore point, setup tool, device removal, optional rescan, scanning System32
 * and SysWOW64 folders, stopping processes, deleting package folders and collected files, driver
 * store scan, registry step and setup log. Before each step Main assigns _message and calls
 * MainMenu.f so the progress window follows along. It ends by optionally mailing the log and then
 * either rebooting or telling the user to wait.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Security.Permissions;

namespace yuc
{
    class Program
    {
        // Exit windows declarations
        [Flags]
        public enum ExitWindowsFlags : int
        {
            EWX_LOGOFF = 0x00000000,
            EWX_SHUTDOWN = 0x00000001,
            EWX_REBOOT = 0x00000002,
            EWX_FORCE = 0x00000004,
            EWX_POWEROFF = 0x00000008,
            EWX_FORCEIFHUNG = 0x00000010,
            EWX_RESTARTAPPS = 0x00000040,
        }

        /// <summary>
        /// Returns false on failure, which is ignored here. Windows requires the shutdown privilege
        /// for it, which LastCheck enables around the call.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "ExitWindowsEx")]
        public static extern bool ExitWindowsEx(ExitWindowsFlags uFlag, uint dwReserved);

        public static Thread mainThread;
        /// <summary>
        /// Text for the progress window. Assigning it without a following MainMenu.f call leaves
        /// the window showing the previous step.
        /// </summary>
        public static string _message = "";
        /// <summary>
        /// Built when Program's static fields are initialized, whether or not -? is passed.
        /// </summary>
        public static ArgInfoForm argForm = new ArgInfoForm();

        // Options
        // Main options
        public static bool checkCards = true;
        public static bool silentMode = false;
        /// <summary>
        /// Holds "Undefined" until a switch or the menu sets "true" or "false". The final mail step
        /// treats "Undefined" like "true".
        /// </summary>
        public static string sendMessage = "Undefined";
        public static bool rescan = false;
        public static bool waitForRescan = true;
        public static bool createRestorePoint = true;

        // Message option
        public static string msgNick = "";
        public static string msgEmail = "";

        /// <summary>
        /// Set by MainMenu's start button so that closing the menu from there does not end the
        /// process.
        /// </summary>
        public static bool exitedThroughStartButton = false;

        static void Main(string[] args)
        {
            Application.EnableVisualStyles();

            mainThread = Thread.CurrentThread;

            // Get args
            if (args.Length >= 1)
            {
                Methods.WriteToLog(Environment.NewLine);
                Methods.WriteToLog("Arguments: ");

                // Process args
                foreach (string str in args)
                {
                    // Switches are matched case-insensitively. Unknown ones are logged and
                    // skipped, and each known switch sets a fixed value.
                    string arg = str.ToLower();
                    Methods.WriteToLog(arg);

                    switch (arg)
                    {
                        case "-novideocheck":
                            checkCards = false;
                            break;
                        case "-silent":
                            silentMode = true;
                            // This only fills in a default. "-silent" alone gives "false", while
                            // "-sendmessage -silent" and "-silent -sendmessage" both end with
                            // "true".
                            if (sendMessage == "Undefined")
                            {
                                sendMessage = "false";
                            }
                            break;
                        case "-sendmessage":
                            sendMessage = "true";
                            break;
                        case "-norescanwait":
                            waitForRescan = false;
                            break;
                        case "-norestorepoint":
                            createRestorePoint = false;
                            break;
                        case "-rescan":
                            rescan = true;
                            break;
                        case "-?":
                            // Shows the help form modally, then goes on with the remaining
                            // switches.
                            argForm.ShowDialog();
                            break;
                        default:
                            continue;
                    }
                }
                Methods.WriteToLog("End of arguments");
            }
            else
            {
                Methods.WriteToLog("No arguments specified, using default options");
            }

            // Created in silent mode too, since every step calls fWelcome.f, which does nothing
            // while silentMode is set.
            MainMenu fWelcome = new MainMenu();

            #region Main options handling
            // In silent mode neither the question nor the menu is shown, so only the switches and
            // the field defaults decide the options.
            if (!silentMode)
            {
                DialogResult res = MessageBox.Show("Do you want to start YUC?", "Question", MessageBoxButtons.YesNo);
                if (res == DialogResult.Yes)
                {
                    // Blocks until the menu closes. Its handlers have already written the chosen
                    // options into the static fields, which is why the modes are logged only after
                    // this.
                    fWelcome.ShowDialog();

                    Methods.WriteToLog(Environment.NewLine);
                    Methods.WriteToLog("Modes: \r\n" +
                    "     Check cards: " + checkCards + "\r\n     Silent mode: " + silentMode + "\r\n     SendMessage: " + sendMessage +
                    "\r\n     Rescan: " + rescan + "\r\n     Create Restore Point: " + createRestorePoint);
                    Methods.WriteToLog(Environment.NewLine);

                    _message = "Why so serious?";
                    // Let's update messages
                    fWelcome.f();
                }
                else
                {
                    // Declining exits with code 1 before anything on the system is changed.
                    Environment.Exit(1);
                }
            }
            #endregion

            long curStatus = 0;

            if (createRestorePoint)
            {
                _message = "Creating restore point...";
                fWelcome.f();
                // The backup privilege is enabled only inside this using block. The status
                // StartRestore returns is handed to EndRestore to finish the same restore point.
                using (new ProcessPrivileges.PrivilegeEnabler(Process.GetCurrentProcess(), ProcessPrivileges.Privilege.Backup))
                {
                    SysRestore.StartRestore("YUC restore point", SysRestore.RestoreType.ModifySettings, out curStatus);
                    SysRestore.EndRestore(curStatus);
                }
            }

            #region Enviroment Variables
            _message = "Getting enviroment variables...";
            fWelcome.f();
            
            // Enviroment variables
            string systemInstallationDrive = Environment.GetEnvironmentVariable("COMMONPROGRAMFILES"); // "C:\Program Files\Common Files" OR "C:\Program Files (x86)\Common Files"
            string thisVersion = Assembly.GetEntryAssembly().GetName().Version.ToString(); // Assembly version
            string systemRoot = Environment.GetFolderPath(Environment.SpecialFolder.Windows, Environment.SpecialFolderOption.None); // "C:\Windows" OR SystemPartitionLetter:\Windows
            string systemDrive = Environment.GetEnvironmentVariable("systemdrive"); // "C:" OR SystemPartitionLetter
            string programFilesDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolderOption.Create); // "C:\Program Files"
            string programFilesDirectory86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86, Environment.SpecialFolderOption.Create); // "C:\Program Files (x86)"
            string currentUsername = Environment.UserName; // Current username
            // This SID is granted full control over package folders and files before they are
            // deleted.
            SecurityIdentifier currentUser = WindowsIdentity.GetCurrent().User; // Current user SecurityIdentifier

            _message = "Checking number of videocards...";
            fWelcome.f();
            // The progress message is shown even when the check is skipped.
            if (checkCards)
            {
                Methods.ExtractDevconFromAssemblyAndRun("CheckCards");
            }

            Methods.WriteToLog(Environment.NewLine);
            Methods.WriteToLog("YUC - " + thisVersion + " - launched!");
            Methods.WriteToLog(Environment.NewLine);
            #endregion

            #region Packages list
            _message = "Getting packages path from registry key...";
            fWelcome.f();
            string packagesRegistry = ""; // Where ATI put packages for installing after reboot
            try
            {
                // Registry.GetValue returns null when the key is missing, so ToString throws and
                // the catch logs it. A missing value yields the "" default instead, which skips
                // the log line.
                packagesRegistry = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ATI Technologies\Install\ccc-60-utility64",
                                                                "InstallDir", "").ToString();
                if (packagesRegistry != "")
                {
                    // Only logged: the 64-bit Program Files prefix is swapped for the x86 one,
                    // e.g. C:\Program Files\X becomes C:\Program Files (x86)\X.
                    string packagesRegistryFixed = packagesRegistry.Replace(programFilesDirectory, programFilesDirectory86);
                    Methods.WriteToLog("Packages registry key content: " + packagesRegistryFixed);
                }
            }
            catch (NullReferenceException)
            {
                Methods.WriteToLog("Unable to find packages registry key");
            }
            #endregion

            _message = "Trying to run ATI Setup...";
            fWelcome.f();
            Methods.FindATISetupAndRun();

            Methods.WriteToLog(Environment.NewLine);
            Methods.WriteToLog("Deleting cards:");
            _message = "Deleting cards...";
            fWelcome.f();
            Methods.ExtractDevconFromAssemblyAndRun("DeleteCards");
            Methods.WriteToLog(Environment.NewLine);

            #region Rescanning
            // Forcing Windows to rescan
            bool driversStillInstalling = false;
            if (rescan)
            {
                _message = "Rescanning...";
                fWelcome.f();
                // Only the true or false result is used; false is taken to mean drivers may still
                // be installing.
                bool driversInstalled = Methods.DevconRescanAndWait();
                if (driversInstalled)
                {
                    _message = "Drivers were installed.";
                    fWelcome.f();
                    Methods.WriteToLog("Standard drivers were installed in 2 minutes.");
                }
                else
                {
                    _message = "Drivers were not installed after 120 seconds.";
                    fWelcome.f();
                    Methods.WriteToLog("Standard drivers were not installed in 2 minutes.");
                    driversStillInstalling = true;
                }
            }
            #endregion

            Methods.WriteToLog(Environment.NewLine);
            Methods.WriteToLog("Folders that must or must not be scanned:");
            _message = "Getting directories list...";
            fWelcome.f();

            #region Getting list of folders that contain \System32\ or \SysWOW64\

            // Lists only direct subfolders of the Windows folder; the Windows folder itself is
            // never added.
            string[] BaseFolders = Directory.GetDirectories(systemRoot, "*", SearchOption.TopDirectoryOnly);
            foreach (string folder in BaseFolders)
            {
                // The match is case-sensitive and can hit anywhere in the full path.
                // C:\Windows\System32 and C:\Windows\SysWOW64 match; C:\Windows\system32 in lower
                // case and C:\Windows\Fonts do not.
                string dirMask = @".*(System32).*|.*(SysWOW64).*"; // Search for System32\ and SysWOW64\
                if (Regex.IsMatch(folder, dirMask))
                {
                    Methods.WriteToLog(folder + " will be scanned");
                    PathsList.baseFolderList.Add(folder);
                }
                else
                {
                    Methods.WriteToLog(folder + " must not be scanned");
                }
            }
            #endregion

            #region Directory scanning
            // Dirscan runs once per matched folder, in the order GetDirectories returned them.
            foreach (string baseFolder in PathsList.baseFolderList)
            {
                Methods.Dirscan(baseFolder);
            }
            #endregion

            #region Files and folders cleaning

            Methods.WriteToLog(Environment.NewLine);
            Methods.WriteToLog("Folders filtering:");
            // Runs only after every base folder has been scanned.
            Methods.FilesAndFoldersFiltering();

            #endregion

            #region Killing SG processes and WDM

            _message = "Finding and stopping HWA-using processes...";
            fWelcome.f();
            // Two fixed files in the Windows folder join PathsList.filePaths, so they are part of
            // the snapshot taken below.
            string[] fileList = 
            {
                systemRoot + @"\ativpsrm.bin",
                systemRoot + @"\atiogl.xml"
            };

            foreach (string fileStr in fileList)
            {
                PathsList.filePaths.Add(fileStr);
            }

            Methods.WriteToLog(Environment.NewLine);
            Methods.WriteToLog("SG processes killing:");
            // The result is only logged; cleaning continues either way.
            bool processesKilled = Methods.EndSGProcessesAndDWM();

            if (processesKilled)
            {
                Methods.WriteToLog("SG processes were killed succesfully");
            }
            else
            {
                Methods.WriteToLog("SG processes were not killed");
            }
            #endregion

            #region Killing processes that using NOT caugh files
            Methods.WriteToLog(Environment.NewLine);
            Methods.WriteToLog("Killing other processes:");
            // The list is copied into an array here. Files added to filePaths after this point
            // are not deleted by the file deletion loop.
            string[] filesToKill = PathsList.filePaths.ToArray();
            // InUseDetection gets the same snapshot that the file deletion loop later uses.
            InUseDetection.GetProcessesUsingFiles(filesToKill);
            #endregion

            Methods.WriteToLog(Environment.NewLine);
            #region Deleting packages

            // The per-user entries are built from the system drive and user name, so they point
            // under \Users on that drive.
            string[] packagePaths =
            {
                programFilesDirectory86 + @"\ATI Technologies",
                systemDrive + @"\Users\" + currentUsername + @"\AppData\Local\ATI",
                systemDrive + @"\Users\" + currentUsername + @"\AppData\Roaming\ATI",
                programFilesDirectory + @"\ATI",
                systemDrive + @"\ProgramData\ATI",
                systemInstallationDrive + @"\ATI Technologies\Multimedia",
                programFilesDirectory86 + @"\AMD APP",
                programFilesDirectory + @"\ATI Technologies"
            };

            Methods.WriteToLog(Environment.NewLine);
            Methods.WriteToLog("Deleting packages:");
            _message = "Deleting packages...";
            fWelcome.f();

            foreach (string packagePath in packagePaths)
            {
                // Deleting directories
                try
                {
                    // GetFiles throws for a folder that does not exist, so a missing package goes
                    // to the catch, is logged and skipped.
                    string[] tmpFiles = Directory.GetFiles(packagePath, "*", SearchOption.AllDirectories);
                    InUseDetection.GetProcessesUsingFiles(tmpFiles);

                    // The folder and then every file in it get full control for the current user
                    // before the recursive delete. A failure anywhere skips only this package and
                    // leaves the remaining ones to run.
                    Methods.AddDirectorySecurity(packagePath, currentUser, FileSystemRights.FullControl, AccessControlType.Allow, true);
                    foreach (string file in tmpFiles)
                    {
                        Methods.AddFileSecurity(file, currentUser, FileSystemRights.FullControl, AccessControlType.Allow, true);
                    }
                    Directory.Delete(packagePath, true);
                    Methods.WriteToLog(packagePath + " was deleted");
                }
                catch (Exception ex)
                {
                    Methods.WriteToLog(ex.Message);
                    continue;
                }
            }
            #endregion

            Methods.WriteToLog(Environment.NewLine);
            #region Files deletion

            Methods.WriteToLog("File deletion:");
            _message = "Changing permissions of files...";
            fWelcome.f();

            // Iterates the snapshot, not PathsList.filePaths, so the files deleted are the ones
            // checked for using processes.
            foreach (string filePath in filesToKill)
            {
                try
                {
                    Methods.AddFileSecurity(filePath, currentUser, FileSystemRights.FullControl, AccessControlType.Allow, true);
                    // Set on every pass, so the window reads "Deleting files..." from the first
                    // file onward.
                    _message = "Deleting files...";
                    fWelcome.f();
                    File.Delete(filePath);
                    Methods.WriteToLog(filePath + " was deleted");
                }
                catch (FileNotFoundException)
                {
                    Methods.WriteToLog(filePath + " was not not found");
                }
                catch (Exception ex)
                {
                    Methods.WriteToLog(filePath + " was not deleted because of " + ex.Message);
                }
            }

            #endregion

            Methods.WriteToLog(Environment.NewLine);
            #region Driver Storage scanning

            Methods.WriteToLog("Driver Storage scanning");
            _message = "Scanning DriverStorage...";
            fWelcome.f();

            Methods.driverStorageScanning();

            #endregion

            Methods.WriteToLog(Environment.NewLine);
            _message = "Cleaning registry...";
            fWelcome.f();
            Methods.ExtractAddonRemoveFromAssemblyAndRun();

            Methods.WriteToLog(Environment.NewLine);
            #region Checking ATISetup log and output it to YUC log

            try
            {
                // Reads the setup tool's log from this application's local app-data folder; only a
                // missing file is caught here.
                string atiSetupLog = File.ReadAllText(Application.LocalUserAppDataPath + @"\cim_log.txt");

                _message = "Appending ATI Setup log...";
                fWelcome.f();
                Methods.WriteToLog("Ati Setup log starts here:");
                Methods.WriteToLog("------------------------------------");
                Methods.WriteToLog(atiSetupLog);
                Methods.WriteToLog("------------------------------------");
            }
            catch (FileNotFoundException)
            {
                Methods.WriteToLog("ATI Setup log was not found");
            }

            #endregion

            #region Asking user if he wants to send log to me

            // Asking user if he wants to send log to me 
            if ((sendMessage == "true") || (sendMessage == "Undefined"))
            {
                // Silent runs mail without asking and pass false to LastCheck even after a failed
                // rescan, so they always go to the reboot branch.
                if (silentMode)
                {
                    Methods.ExtractBlatFromAssemblyAndRun();
                    LastCheck(false);
                }            
                else
                {
                    DialogResult res = MessageBox.Show("Do you want to send YUC log to ValbeNor?" + Environment.NewLine + "File that will be sent: " + systemDrive + @"\YUC_uninstall_log.txt", "Question", MessageBoxButtons.YesNo);
                    if (res == DialogResult.Yes)
                    {
                        _message = "Sending message, please wait...";
                        fWelcome.f();

                        // msgNick and msgEmail are logged after this form closes, so any values it
                        // assigns to them appear in the log.
                        MessageForm fMessage = new MessageForm();
                        fMessage.ShowDialog();
                        Methods.WriteToLog("User nick: " + msgNick);
                        Methods.WriteToLog("User email: " + msgEmail);

                        bool blatResult = Methods.ExtractBlatFromAssemblyAndRun(); //***Extracting Blat from resoureces and sending message***

                        if (blatResult)
                        {
                            MessageBox.Show("Message was sent.", "Information", MessageBoxButtons.OK);
                        }
                        else
                        {
                            MessageBox.Show("Failed to send message.", "Error", MessageBoxButtons.OK);
                        }

                        // Called whatever the mail result was, so a failed send still ends in a
                        // reboot or the wait message.
                        LastCheck(driversStillInstalling);
                    }
                    else
                    {
                        Methods.WriteToLog("End of log");
                        LastCheck(driversStillInstalling);
                    }
                }
            }
            else if ((sendMessage == "false") && silentMode)
            // Exiting silent mode
            {
                Methods.WriteToLog("End of log");
                LastCheck(false);
            }

            #endregion
        }



        /// <summary>
        /// With drivers still installing, it tells the user, starts explorer through cmd and exits
        /// the process with code 0; otherwise it asks Windows to reboot. The shutdown privilege is
        /// enabled for the whole block, which ExitWindowsEx needs.
        /// </summary>
        private static void LastCheck(bool driversStillInstalling)
        {
            using (new ProcessPrivileges.PrivilegeEnabler(Process.GetCurrentProcess(), ProcessPrivileges.Privilege.Shutdown))
            {
                if (driversStillInstalling)
                {
                    MessageBox.Show("Drivers may still be installing! Wait for them to install and restart your computer", "Information", MessageBoxButtons.OK);
                    try
                    {
                        // Explorer is started through cmd /c with no console window, and the
                        // process is not waited on before exiting.
                        Process explorerProcess = new Process
                        {
                            StartInfo = { FileName = "cmd", RedirectStandardOutput = true, UseShellExecute = false, CreateNoWindow = true, Arguments = @" /c explorer" }
                        }; explorerProcess.Start();
                    }
                    catch (Exception ex)
                    {
                        Methods.WriteToLog("Unable to start Explorer, exception message is: " + ex.Message);
                    }
                    
                    Environment.Exit(0);
                }
                else
                {
                    // EWX_REBOOT is passed without EWX_FORCE, so running applications are asked to
                    // close rather than being forced. Main ends once this call returns.
                    ExitWindowsEx(ExitWindowsFlags.EWX_REBOOT, 0);
                }
            }
        }    
   }
}
