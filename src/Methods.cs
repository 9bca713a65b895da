using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using ProcessPrivileges;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Management;
using System.Threading;
using System.Configuration;

namespace yuc
{
    // Списки путей, которые заполняют и читают Program и Methods
    class PathsList
    {
        public static List<string> baseFolderList = new List<string>();
        public static List<string> pathslist = new List<string>();
        public static List<string> badFolders = new List<string>();
        public static List<string> filteredPathslist = new List<string>();
        public static List<string> filePaths = new List<string>();
    }

    class Methods
    {

        // Здесь мы будем создавать методы для это программы
        public static bool firstRun = true;

        // Добавление записи в лог файл
        public static bool WriteToLog(string message)
        {
            string logPath = Environment.GetEnvironmentVariable("systemdrive") + @"\YUC_uninstall_log.txt";

            try
            {
                // The four branches cover every combination of "log file exists" and "first call
                // in this run": on the first call an old log is replaced, on later calls the file
                // is appended to, and a file that vanished mid-run is recreated with a note saying
                // so.
                if (File.Exists(logPath) && Methods.firstRun)
                {
                    // удаляем старый файл.
                    File.Delete(logPath);

                    //создаем новый
                    StreamWriter sw = new StreamWriter(logPath);

                    sw.WriteLine("{0}  Old log was found and deleted.", DateTime.Now);
                    // Passing Environment.NewLine writes an empty line with no timestamp; any
                    // other message gets a timestamp prefix.
                    if (message == Environment.NewLine)
                    {
                        sw.WriteLine("");
                        sw.Close();

                        // firstRun is cleared only after a successful write, so if the first write
                        // throws, the next call still takes the first-run path.
                        Methods.firstRun = false;
                    }
                    else
                    {
                        sw.WriteLine("{0}  {1}", DateTime.Now, message);
                        sw.Close();

                        Methods.firstRun = false;
                    }


                }
                else if (!File.Exists(logPath) && !Methods.firstRun)
                {
                    if (message == Environment.NewLine)
                    {
                        StreamWriter sw = new StreamWriter(logPath);
                        sw.WriteLine("{0}  Log was not found, and that shouldn't be so.", DateTime.Now);
                        sw.WriteLine("");
                        sw.Close();
                    }
                    else
                    {
                        StreamWriter sw = new StreamWriter(logPath);
                        sw.WriteLine("{0}  Log was not found, and that shouldn't be so.", DateTime.Now);
                        sw.WriteLine("{0}  {1}", DateTime.Now, message);
                        sw.Close();
                    }

                }
                else if (!File.Exists(logPath) && Methods.firstRun)
                {
                    StreamWriter sw = new StreamWriter(logPath);

                    if (message == Environment.NewLine)
                    {
                        sw.WriteLine("");
                        sw.Close();
                        Methods.firstRun = false;
                    }
                    else
                    {
                        sw.WriteLine("{0}  {1}", DateTime.Now, message);
                        sw.Close();
                        Methods.firstRun = false;
                    }

                }
                else if (File.Exists(logPath) && !Methods.firstRun)
                {
                    // The append flag is what keeps earlier lines; every other branch creates the
                    // file from scratch.
                    StreamWriter sw = new StreamWriter(logPath, true);

                    if(message == Environment.NewLine)
                    {
                        sw.WriteLine("");
                        sw.Close();
                    }
                    else
                    {
                        sw.WriteLine("{0}  {1}", DateTime.Now, message);
                        sw.Close();
                    }

                }

            }


            catch (Exception ex)
            {
                // In silent mode the error is swallowed and the method falls through to return
                // true, so a false result only happens when a message box was shown.
                if (!Program.silentMode)
                {
                    MessageBox.Show("Unable to save log! " + ex.Message, "Error");
                    return false;
                }
            }

            return true;
        }




        // Это метод для сканирования директорий для создания плоского списка папок.
        // Этот метод рекурсивен
        // Процент прогресса в метод сканирования директорий не встроить — итак плохо работает, из-за рекурсии.
        public static void Dirscan(string subfolder)
        {
            try
            {
                // Subfolders are listed before the folder is added, so a folder that cannot be
                // read goes only into badFolders and never into pathslist.
                string[] allfolders = Directory.GetDirectories(subfolder, "*", SearchOption.TopDirectoryOnly);

                // Добавляем папку в список папок (объект класса PathsList из Methods.cs), если не было исключений
                PathsList.pathslist.Add(subfolder);
                WriteToLog(subfolder + " is a subfolder");

                // Повтор для каждой поданной папки.
                foreach (string folder in allfolders)
                {
                    // Recursion depth equals folder depth; only UnauthorizedAccessException is
                    // caught here, so any other IO error stops the whole scan.
                    Dirscan(folder);
                }
            }

            // Ловим исключение и не добавляем список каталогов, на который не хватает доступа
            catch (UnauthorizedAccessException)
            {
                PathsList.badFolders.Add(subfolder);
                WriteToLog("Excluded folder: " + subfolder);
            }
        }

        // Это метод для присвоения прав на удаление папке Driverstorage (необходим, чтобы
        // пользователь, от имени которого запущен процесс мог удалить её).
        // Потенциально опасен.
        public static void driverStorageScanning()
        {
            string systemroot, folderpath;

            systemroot = Environment.GetEnvironmentVariable(@"systemroot");

            // Получаем список подпапок в папке FileRepository (тем самым обеспечивая совместимость для XP и Vista)
            folderpath = systemroot + @"\System32\DriverStore\FileRepository";

            string[] subfolders = Directory.GetDirectories(folderpath, "*", SearchOption.TopDirectoryOnly);
            List<string> driverstorage_list = new List<string>();

            // Цикл, который перебирает все подпапки в driverstore и рекурсивно сканирует их
            foreach (string subfolder in subfolders)
            {
                // Список файлов в папке
                string[] filesininfsubfolder = Directory.GetFiles(subfolder, "*.inf", SearchOption.TopDirectoryOnly);

                List<string> infPaths = new List<string>();
                // Folders whose inf names match these patterns are skipped even when the inf
                // identifies itself as ATI; the same patterns appear in FilesAndFoldersFiltering
                // and should stay in step with it.
                string removeinftype = ".*(atiilhag).*|.*(atiriol6).*|.*(igdlh).*|.*(atihdw76).*|.*(ATITool).*";

                // Исключаем стандартные *.inf файлы, которые не нужны для удаления
                foreach (string path in filesininfsubfolder)
                {
                    // The pattern is matched against the full path, so a match in any folder name
                    // on the path also excludes the file.
                    if (Regex.IsMatch(path, removeinftype))
                    {
                        WriteToLog(path + " was excluded");
                        continue;
                    }
                    else
                    {
                        infPaths.Add(path);
                        WriteToLog(path + " was included");
                        continue;
                    }
                }

                // Проверяем все inf файлы из списка на соответствие
                foreach (string path in infPaths)
                {
                    // An inf whose folder was deleted for an earlier inf is gone with it.
                    if (!File.Exists(path)) continue;
                    StreamReader infReader = new StreamReader(path);
                    string[] content = new string[20];

                    // Exactly the first 20 lines are read; an inf shorter than that leaves the
                    // remaining entries null, and a null entry is no match.
                    for (int i = 0; i < 20; i++)
                    {
                        content[i] = infReader.ReadLine();
                    }
                    infReader.Close();

                    // Only the first 20 lines are searched for this header text, so an inf that
                    // puts it further down is not recognised.
                    string infMask = ".*(ATI Display Information file).*";
                    foreach (string line in content)
                    {
                        if (line != null && Regex.IsMatch(line, infMask))
                        {
                            WriteToLog(path + " is an ATI inf.");

                            // Присваиваем права на удаление папки и выполняемся, только
                            // если хотя бы 1 из inf файлов идентифицирован в подпапке
                            WindowsIdentity self = System.Security.Principal.WindowsIdentity.GetCurrent();
                            SecurityIdentifier user = self.User;

                            // Ownership and full control are taken on the folder first, then on
                            // every subfolder and file, because Directory.Delete with recursion
                            // needs rights on each item inside, not only on the top folder.
                            AddDirectorySecurity(subfolder, user, FileSystemRights.FullControl, AccessControlType.Allow, true);

                            // Повторяем присваивание прав для каждой дочерней папки в папке driverstore,
                            // если это необходимо
                            string[] driverStorageSubdirectories = Directory.GetDirectories(subfolder, "*", SearchOption.AllDirectories);
                            foreach (string dsSubdirectory in driverStorageSubdirectories)
                            {
                                AddDirectorySecurity(dsSubdirectory, user, FileSystemRights.FullControl, AccessControlType.Allow, true);
                            }

                            // Повторяем присваивание прав на каждый файл в папке driverstore, и в её подпапках
                            string[] driverStorageSubdirectoryFiles = Directory.GetFiles(subfolder, "*", SearchOption.AllDirectories);
                            foreach (string dsFile in driverStorageSubdirectoryFiles)
                            {
                                AddFileSecurity(dsFile, user, FileSystemRights.FullControl, AccessControlType.Allow, true);
                            }


                            // Пробуем удалить каталоги, и затем уже файлы
                            try
                            {
                                Directory.Delete(subfolder, true);
                                driverstorage_list.Add(subfolder);
                            }
                            catch (Exception e)
                            {
                                WriteToLog("Unable to delete driverstorage: " + e.Message);
                            }
                            // The folder is dealt with once, whatever the inf's later lines hold.
                            break;
                        }
                    }





                } // конец обработки inf файлов



            } // конец цикла по подпапкам папки фаилреаозитори Driverstore.

            // Only folders that were actually deleted are listed; folders that matched but failed
            // to delete appear solely as "Unable to delete" lines.
            if (driverstorage_list.Count!=0)
            {
                driverstorage_list.ForEach(delegate(string dir)
                {
                    WriteToLog("Deleted: " + dir);
                });
            }
            else WriteToLog("Directories containing ATI drivers were not found.");
 
        }



        // Метод для запуска Blat.exe, который является закрытой компонентой, по-этому распаковываем
        // её в отдельную папку и запускаем
        public static bool ExtractBlatFromAssemblyAndRun()
        {

            MainMenu form1 = new MainMenu();

            ManagementObjectSearcher mosBIOS = new System.Management.ManagementObjectSearcher
                        ("select * from Win32_BIOS");


            ManagementObjectCollection mobBIOS = mosBIOS.Get();

            string biosversion = "";
            string biosmanufacturer = "";

            // If WMI returns several BIOS objects, only the last one's values are kept.
            foreach (ManagementObject moBIOS in mobBIOS)
            {
                biosmanufacturer = moBIOS.GetPropertyValue("Manufacturer").ToString();
                biosversion = moBIOS.GetPropertyValue("Name").ToString();
            }

            WriteToLog("Manufacturer is: " + biosmanufacturer + ", version is:  " + biosversion);
            // "End of log" is written before the log is attached to the mail, so it is the last
            // line the recipient sees.
            WriteToLog("End of log");


            string blatPath = Application.LocalUserAppDataPath + @"\blat.exe";
            string logPath = Environment.GetEnvironmentVariable("systemdrive") + @"\YUC_uninstall_log.txt";

            // Any copy left from an earlier run is deleted first because the extraction below
            // opens the file with FileMode.CreateNew, which throws if the file already exists.
            if (File.Exists(blatPath)) File.Delete(blatPath);

            Assembly assm = Assembly.GetExecutingAssembly();
            // The resource name is the default namespace plus the file name; renaming the embedded
            // file or the namespace makes this return null.
            Stream input = assm.GetManifestResourceStream("yuc.blat.exe");
            FileStream fileOut = File.Open(blatPath, FileMode.CreateNew);

            input.CopyTo(fileOut);
            fileOut.Close();

            Process blatProcess = new Process();

            blatProcess.StartInfo.CreateNoWindow = true;
            blatProcess.StartInfo.UseShellExecute = false;

            blatProcess.StartInfo.FileName = blatPath;
            // The mail account is read from yuc.exe.config and handed to blat in an option file
            // beside it, so it stands neither in the program nor on the command line.
            string optionsPath = Application.LocalUserAppDataPath + @"\blat_options.txt";
            File.WriteAllText(optionsPath, "-u " + ConfigurationManager.AppSettings["smtpUser"] + " -pw " + ConfigurationManager.AppSettings["smtpPassword"]);
            blatProcess.StartInfo.Arguments = " -s \"YUC log\" -body \"YUC log autosend\" -t developer@mail.example -server 203.0.113.10:2525 -f logbot@mail.example -of \"" + optionsPath + "\" -attacht " + logPath;
            blatProcess.Start();
            // Waits at most 60000 ms, that is one minute, matching the wording of both status
            // messages.
            bool result = blatProcess.WaitForExit(60000);

            if (result == true)
            {
                Program._message = "Blat succesfully ended within one minute.";
                form1.f();

                try
                {
                    File.Delete(optionsPath);
                    File.Delete(blatPath);
                }
                catch (Exception ex)
                {
                    WriteToLog("Unable to delete Blat: " + ex.ToString());
                }
                return true;
            }
            else
            {
                Program._message = "Blat failed to end within one minute.";

                try
                {
                    // Kill and delete share one try, so if Kill throws, the file deletion is
                    // skipped and only the log line records it.
                    blatProcess.Kill();
                    File.Delete(optionsPath);
                    File.Delete(blatPath);
                }
                catch (Exception ex)
                {
                    WriteToLog("Unable to delete Blat: " + ex.ToString());
                }
                return false;
            }
        }





        // Метод для запуска Devcon.exe, который является закрытой компонентой, по-этому распаковываем
        // её в отдельную папку и запускаем
        public static void ExtractDevconFromAssemblyAndRun(string option)
        {
            MainMenu form1 = new MainMenu();

            // Пишем devcon в папку Локал сеттингс, чтобы пользователь его не увидел (Vista+)
            string devconPath = Application.LocalUserAppDataPath + @"\devcon.exe";


            // Deleted first for the same reason as blat.exe: CreateNew below fails on an existing
            // file.
            if (File.Exists(devconPath)) File.Delete(devconPath);


            Assembly assm = Assembly.GetExecutingAssembly();
            Stream input = assm.GetManifestResourceStream("yuc.devcon.exe");
            FileStream fileOut = File.Open(devconPath, FileMode.CreateNew);

            input.CopyTo(fileOut);
            fileOut.Close();

            // Проверка на несколько видеокарт
            if (option == "CheckCards")
            {
                // переменная devcon есть, теперь её запускаем на чтение и проверяем, не больше ли у нас одной
                // видеокарты установлено в системе
                // Если меньше, то нет.

                int deviceCount = 0;

                Process findCardsProcess = new Process();

                // Включаем в запуске возможность анализа возвращаемой ошибки.
                findCardsProcess.StartInfo.RedirectStandardOutput = true;
                findCardsProcess.StartInfo.RedirectStandardError = true;

                findCardsProcess.StartInfo.CreateNoWindow = true;
                findCardsProcess.StartInfo.UseShellExecute = false;

                findCardsProcess.StartInfo.FileName = devconPath;
                findCardsProcess.StartInfo.Arguments = " hwids =display";
                findCardsProcess.Start();

                // Standard output is read to the end before WaitForExit, so devcon can never block
                // on a full output pipe while this process waits for it to exit.
                string findCardsOutput = findCardsProcess.StandardOutput.ReadToEnd();

                findCardsProcess.WaitForExit();

                // Разбиваем строки на массив и анализируем
                string lineofoutput = "Name";
                // The output is split on the literal word "Name", so each piece holds the text
                // that follows one "Name" label; a piece counts once, at its first vendor pattern.
                string[] linesofoutput = Regex.Split(findCardsOutput, lineofoutput);

                // Список устройств, найденных дэвконом при запросе.
                string[] devices_names = { ".*(ATI).*", ".*(AMD).*", ".*(Intel).*", ".*(Radeon).*" };

                Methods.WriteToLog(Environment.NewLine);
                Methods.WriteToLog("Evaluating number of videocards:");

                // Сравниваем содержимое этих строк вывода со списком названий имён видеокарт
                foreach (string idName in linesofoutput)
                {
                    foreach (string cardName in devices_names)
                    {
                        if (Regex.IsMatch(idName, cardName))
                        {
                            // One per device: "AMD Radeon" matches two patterns, and counts once.
                            deviceCount++;
                            break;
                        }
                    }
                }

                // Fewer than two matches ends the whole process with exit code 1 after logging and
                // removing devcon.exe, so callers never see a return for this case.
                if (deviceCount >= 2)
                {
                    WriteToLog(deviceCount + " videocards found, continuing");
                    WriteToLog(Environment.NewLine);

                }
                else
                {
                    if (!Program.silentMode) MessageBox.Show(deviceCount + " videocard(s) found, aborting", "Error", MessageBoxButtons.OK);
                    Methods.WriteToLog(deviceCount + " videocard(s) found, aborting");
                    try
                    {
                        File.Delete(devconPath);
                    }
                    catch (Exception ex)
                    {
                        WriteToLog("Unable to delete devcon: " + ex.ToString());
                    }
                    Environment.Exit(1);
                }
            }


            // Начинаем делать видеокарты из коробки.
            if (option == "DeleteCards")
            {
                // Объявляем список удаляемых карт
                Program._message = "Removing cards...";
                form1.f();
                List<string> devconDeletedCards = new List<string>();

                // VEN_1002 and VEN_8086 are the PCI vendor IDs for ATI/AMD and Intel; each entry
                // is passed to devcon remove as a hardware ID.
                string[] cardsToDelete = { @"PCI\VEN_1002&DEV_6741",
                    @"PCI\VEN_1002&DEV_6763", @"PCI\VEN_1002&DEV_9804", @"PCI\VEN_1002&DEV_9805",
                    @"PCI\VEN_1002&DEV_9807", @"PCI\VEN_1002&DEV_9802", @"PCI\VEN_1002&DEV_9803",
                    @"PCI\VEN_1002&DEV_68E5", @"PCI\VEN_1002&DEV_68E4", @"PCI\VEN_1002&DEV_9806",
                    @"PCI\VEN_1002&DEV_9643", @"PCI\VEN_1002&DEV_6760", @"PCI\VEN_1002&DEV_6761",
                    @"PCI\VEN_1002&DEV_9648", @"PCI\VEN_1002&DEV_68C1", @"PCI\VEN_1002&DEV_9647",
                    @"PCI\VEN_1002&DEV_68C0", @"PCI\VEN_1002&DEV_6750", @"PCI\VEN_1002&DEV_9641",
                    @"PCI\VEN_1002&DEV_6742", @"PCI\VEN_1002&DEV_6740", @"PCI\VEN_1002&DEV_68A8",
                    @"PCI\VEN_1002&DEV_6720", @"PCI\VEN_1002&DEV_9649", @"PCI\VEN_1002&DEV_9713",
                    @"PCI\VEN_1002&DEV_94C9", @"PCI\VEN_1002&DEV_94C8", @"PCI\VEN_1002&DEV_9581",
                    @"PCI\VEN_1002&DEV_9583", @"PCI\VEN_1002&DEV_95C4", @"PCI\VEN_1002&DEV_95C2",
                    @"PCI\VEN_1002&DEV_9591", @"PCI\VEN_1002&DEV_9593", @"PCI\VEN_1002&DEV_9504",
                    @"PCI\VEN_1002&DEV_9506", @"PCI\VEN_1002&DEV_9508", @"PCI\VEN_1002&DEV_9509",
                    @"PCI\VEN_1002&DEV_9712", @"PCI\VEN_1002&DEV_9552", @"PCI\VEN_1002&DEV_9555",
                    @"PCI\VEN_1002&DEV_9553", @"PCI\VEN_1002&DEV_9480", @"PCI\VEN_1002&DEV_9488",
                    @"PCI\VEN_1002&DEV_94A0", @"PCI\VEN_1002&DEV_944A", @"PCI\VEN_1002&DEV_94A1",
                    @"PCI\VEN_1002&DEV_945A", @"PCI\VEN_1002&DEV_68E0", @"PCI\VEN_1002&DEV_68E1",
                    @"PCI\VEN_1002&DEV_68C7", @"PCI\VEN_1002&DEV_68A0", @"PCI\VEN_1002&DEV_68A1",
                    @"PCI\VEN_1002&DEV_9613", @"PCI\VEN_1002&DEV_9612", @"PCI\VEN_8086&DEV_0046",
                    @"PCI\VEN_8086&DEV_0042", @"PCI\VEN_8086&DEV_0106", @"PCI\VEN_8086&DEV_0126",
                    @"PCI\VEN_8086&DEV_0112", @"PCI\VEN_8086&DEV_0102", @"PCI\VEN_8086&DEV_0122",
                    @"PCI\VEN_8086&DEV_010A", @"PCI\VEN_8086&DEV_0116", @"PCI\VEN_8086&DEV_0126",
                    @"PCI\VEN_8086&DEV_2A42"};
                    



                // Настраиваем запуск
                // Включаем в запуск возможность анализа возвращаемой ошибки.

                Process removeCardsProcess = new Process();

                removeCardsProcess.StartInfo.RedirectStandardOutput = true;
                removeCardsProcess.StartInfo.RedirectStandardError = true;
                removeCardsProcess.StartInfo.CreateNoWindow = true;
                removeCardsProcess.StartInfo.UseShellExecute = false;
                removeCardsProcess.StartInfo.FileName = devconPath;



                // Цикл для удаления карт из коробки, списком
                foreach (string hwid in cardsToDelete)
                {
                    // The same Process object is restarted once per hardware ID; only the
                    // Arguments change between runs, and each run is read to the end and waited
                    // for before the next Start.
                    removeCardsProcess.StartInfo.Arguments = " remove \"" + hwid + "\"";
                    removeCardsProcess.Start();

                    // The output of each remove call is collected first, and on the next line
                    // every entry containing "No devices removed." is dropped, so the list keeps
                    // only hardware IDs that devcon actually removed.
                    devconDeletedCards.Add(removeCardsProcess.StandardOutput.ReadToEnd());

                    devconDeletedCards.RemoveAll(delegate(string card)
                    {
                        string IsCardDetaching = @"No devices removed.";
                        return Regex.IsMatch(card, IsCardDetaching);
                    });


                    // Waiting after reading the output keeps the runs strictly one at a time, so
                    // the next Start never overlaps a running devcon.
                    removeCardsProcess.WaitForExit();
                }

                if (devconDeletedCards.Count != 0)
                {
                    devconDeletedCards.ForEach(delegate(string name)
                    {
                        WriteToLog(name);
                    });
                }
                else
                {
                    WriteToLog("No cards found");
                }

                // После всего это дело удаляем
                try
                {
                    // Removed only at the end of the DeleteCards path; the CheckCards success path
                    // keeps the file on disk.
                    File.Delete(devconPath);
                }
                catch (Exception ex)
                {
                    WriteToLog("Unable to delete devcon: " + ex.ToString());
                }

            }
        }

        public static bool DevconRescanAndWait()
        {
            MainMenu form1 = new MainMenu();

            // Пишем devcon в папку Локал сеттингс, чтобы пользователь его не увидел (Vista+)
            string devconPath = Application.LocalUserAppDataPath + @"\devcon.exe";


            // The extraction is repeated here so this method does not depend on an earlier call
            // having left devcon.exe in place.
            if (File.Exists(devconPath)) File.Delete(devconPath);


            Assembly assm = Assembly.GetExecutingAssembly();
            Stream input = assm.GetManifestResourceStream("yuc.devcon.exe");
            FileStream fileOut = File.Open(devconPath, FileMode.CreateNew);

            input.CopyTo(fileOut);
            fileOut.Close();



            // Сканирование выполняется единожды и последний раз
            Process rescanProcess = new Process();

            rescanProcess.StartInfo.RedirectStandardOutput = true;
            rescanProcess.StartInfo.RedirectStandardError = true;
            rescanProcess.StartInfo.CreateNoWindow = true;
            rescanProcess.StartInfo.UseShellExecute = false;

            rescanProcess.StartInfo.FileName = devconPath;
            rescanProcess.StartInfo.Arguments = " rescan";
            rescanProcess.Start();

            // Output is read before WaitForExit so devcon never stalls on a full pipe, even though
            // the text itself is not used.
            rescanProcess.StandardOutput.ReadToEnd();
            rescanProcess.WaitForExit();

            // Запускаем цикл в 200 оборотов, в каждом обороте проверяем, не появился ли
            // в списке файлов драйверов vgapnp.sys
            // Если цикл завершён, инсталляция неудачная и необходимо перезагрузка.
            if (Program.waitForRescan == true)
            {
                Process verifyProcess = new Process();

                verifyProcess.StartInfo.RedirectStandardOutput = true;
                verifyProcess.StartInfo.RedirectStandardError = true;
                verifyProcess.StartInfo.CreateNoWindow = true;
                verifyProcess.StartInfo.UseShellExecute = false;

                verifyProcess.StartInfo.FileName = devconPath;
                verifyProcess.StartInfo.Arguments = " driverfiles =display";
                Program._message = "Waiting 100 seconds for Windows to reinstall drivers...";
                form1.f();


                // Цикл...
                byte count = 0;
                // 200 passes with a 500 ms sleep each give the 100 seconds named in the progress
                // message, plus the time devcon itself takes per pass.
                while (count < 200)
                {
                    verifyProcess.Start();

                    // Регулярное выражение для разбивки ответа в стандартном выводе
                    String filesProcess_output = verifyProcess.StandardOutput.ReadToEnd();
                    // Splitting on Environment.NewLine gives one driver file path per element.
                    string[] linesofoutput = Regex.Split(filesProcess_output, Environment.NewLine);

                    verifyProcess.WaitForExit();

                    string reinstallDriver = ".*(vgapnp.sys).*";
                    int deviceCount = 0;

                    foreach (string idName in linesofoutput)
                    {
                        
                            if (Regex.IsMatch(idName, reinstallDriver))
                            {
                                deviceCount++;
                            }
                        

                    }

                    // One line naming vgapnp.sys in the display driver files is enough to treat
                    // the generic driver as reinstalled and return at once.
                    if (deviceCount >= 1)
                    {
                        return true;
                    }

                        
                    // 500 ms between checks.
                    System.Threading.Thread.Sleep(500);
                    count++;
                }

            }


            // Reached both when the wait loop runs out and when Program.waitForRescan is false, so
            // false here does not by itself mean the rescan failed.
            return false;
        }


        // Метод для запуска addon_remove.reg, который является закрытой компонентой, по-этому распаковываем
        // её в отдельную папку и запускаем
        public static void ExtractAddonRemoveFromAssemblyAndRun()
        {
            string addonRemovePath = Application.LocalUserAppDataPath + @"\addon_remove.reg";

            if (File.Exists(addonRemovePath)) File.Delete(addonRemovePath);

            Assembly assm = Assembly.GetExecutingAssembly();
            Stream input = assm.GetManifestResourceStream("yuc.addon_remove.reg");
            FileStream fileOut = File.Open(addonRemovePath, FileMode.CreateNew);

            input.CopyTo(fileOut);
            fileOut.Close();

            // Экранируем кавычки для второго каталога
            string quotedRegPath = "\"" + addonRemovePath + "\"";

            Process addonRemoveProcess = new Process();

            addonRemoveProcess.StartInfo.UseShellExecute = false;
            addonRemoveProcess.StartInfo.FileName = "regedit.exe";
            // /s imports the .reg file silently, without the confirmation dialog regedit shows
            // otherwise.
            addonRemoveProcess.StartInfo.Arguments = "/s " + quotedRegPath;

            addonRemoveProcess.Start();
            addonRemoveProcess.WaitForExit();

            // Проверяем, удалился ли каталог в реестре.
            // Ключ, который удаляется при помощи addon_remove.reg.
            try
            {
                // Registry.GetValue returns null when the key does not exist, ignoring the default
                // value 1, so ToString throws NullReferenceException; that exception is the signal
                // that the key was removed. If the key exists but has no default value, 1 is
                // returned and the key is reported as not purged.
                Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ATI", "", 1).ToString();
                WriteToLog("Registry was not purged");
            }
            catch (NullReferenceException)
            {
                WriteToLog("Registry purged succesfully");
            }
            finally
            {
                // Runs whether or not the check threw, so the .reg file is always attempted to be
                // removed.
                try
                {
                    File.Delete(addonRemovePath);
                }
                catch (Exception ex)
                {
                    WriteToLog("Unable to delete addon_remove: " + ex.ToString());
                }

            }

        }


        // метод для поиска и запуска ATI Setup.exe
        public static void FindATISetupAndRun()
        {
            // With SpecialFolderOption.Create the folder path is created if it does not exist; on
            // a 64-bit process this is the 64-bit Program Files folder.
            string programFilesDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolderOption.Create);
            try
            {
                // создаем объект, чтобы он нам очки засчитал.
                MainMenu form1 = new MainMenu();

                // Если файл есть, запускаем.
                if (File.Exists(programFilesDirectory + @"\ATI\CIM\Bin64\ATISetup.exe"))
                {
                    Process atiSetupProcess = new Process();

                    atiSetupProcess.StartInfo.CreateNoWindow = true;
                    atiSetupProcess.StartInfo.UseShellExecute = false;

                    atiSetupProcess.StartInfo.FileName = programFilesDirectory + @"\ATI\CIM\Bin64\ATISetup.exe";
                    atiSetupProcess.StartInfo.Arguments = " -Uninstall -Output \"" + Application.LocalUserAppDataPath + "\\cim_log.txt\" -Loglevel 3";
                    Program._message = "Running ATI Setup...";
                    form1.f();

                    atiSetupProcess.Start();





                    // Waits at most 600000 ms, that is 10 minutes, before killing the uninstaller.
                    bool result = atiSetupProcess.WaitForExit(600000);

                    if (result == false)
                    {
                        WriteToLog("ATI Setup failed to end after 10 minutes. I assume that it is unresponsive and kill it with FIRE!");
                        atiSetupProcess.Kill();
                    }
                    else
                    {
                        Program._message = "Ati Setup ended, continuing...";
                        form1.f();
                        WriteToLog("ATI Setup ended within 10 minutes, continuing");
                    }



                }
                else
                    WriteToLog("ATI Setup was not found.");
            }
            catch (FileNotFoundException e)
            {
                WriteToLog("ATI Setup was found, but something went wrong: " + e.Message);
            }

        }


        // Метод для убивания процессов explorer, sidebar; иконка в трее, через hkcmd (?); kobila pen daemon,
        // catalyst control center, AMD control Center, saphire tools
        public static bool EndSGProcessesAndDWM()
        {
            MainMenu form1 = new MainMenu();

            Program._message = "Waiting for DWM to stop...";
            form1.f();

            // Подождать, пока DWM не остановится. Если его убить, то в некоторых операционных
            // system явление dwm.exe - bad image - файл образа поврежден
            ServiceController sc = new ServiceController("UxSms");
            System.TimeSpan timeout;

            try
            {
                // вместо количества секунд можно, ограничить по времени TimeSpan.FromSeconds(20);
                timeout = System.TimeSpan.FromSeconds(3.5);
                sc.Stop();
                sc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
            }
            catch (Exception e)
            {
                WriteToLog("Unable to stop DWM: " + e.Message);
            }




            try
            {

                Program._message = "Killing explorer processes...";
                form1.f();

                Process cmdprocess;
                cmdprocess = new Process();
                // taskkill runs through cmd /c so cmd exits once the command completes, letting
                // WaitForExit return.
                cmdprocess.StartInfo.FileName = "cmd";

                cmdprocess.StartInfo.RedirectStandardOutput = true;
                cmdprocess.StartInfo.UseShellExecute = false;
                cmdprocess.StartInfo.CreateNoWindow = true;


                cmdprocess.StartInfo.Arguments = " /c taskkill /f /im explorer.exe";
                cmdprocess.Start();
                // Each taskkill gets at most 20 seconds; the same Process object is reused for the
                // second command after the first is waited for.
                cmdprocess.WaitForExit(20000); // 20 секунд

                Program._message = "Killing IExplorer processes...";
                form1.f();
                cmdprocess.StartInfo.Arguments = " /c taskkill /f /im iexplore.exe";
                cmdprocess.Start();
                cmdprocess.WaitForExit(20000); // 20 секунд


            }
            catch (Exception e)
            {
                WriteToLog("Unable to start CMD, exception message is: " + e.Message);
            }


            // Stays true unless a Kill in the list loop below throws.
            bool areSgProcessesEnded = true;
            // Cетевые - ati externalevents.exe потоковая передача, ati tray tools, amd external events util,
            // system settings for ati, process for showing I o states, msi process, процесс настройки
            // C центра катализатора, иконка в трее с кнопкой меню catalyst, Everest Ultimate/Also System OSD
            // , mipsticon=иконка в трее асуса сетевые настройки и плагины, asus splendid, Hotkey events
            // manager, service provider, tipsprocess, оверлей материнки asus ai suite,
            // Some Hely from GPU Tweak (MSI), cpu monitor,
            // GPU Chief/ColorChief Process (may be?)
            string[] sgeProcessList = new string[] {"atieclxx",
                    "atiesrxx", "CCC", "igfxpers", "igfxext", "igfxsrvc", "igfxtray", "hkcmd",
                    "MOM", "SVPMgr", "VESMgrSub", "explorer", "sidebar", "DWM"};

            // The pattern matches "UnifL" anywhere in the process name, case-sensitive.
            string atipluginMask = ".*(UnifL).*";


            // Убиваем все процессы, в имени которых есть UnifL.
            
            Process[] allProcesses = Process.GetProcesses();
            foreach (Process proc in allProcesses)
            {
                // A process that exits or denies access between listing and killing is logged,
                // and the rest are still killed.
                try
                {
                    if (Regex.IsMatch(proc.ProcessName, atipluginMask)) proc.Kill();
                }
                catch (Exception e)
                {
                    WriteToLog(e.Message);
                }
            }

            
            // Убиваем процессы AMD
            foreach (String sgeProcess in sgeProcessList)
            {
                Program._message = "Killing SG processes...";
                form1.f();

                Process[] processes;
                // GetProcessesByName takes the name without ".exe"; a name with no running process
                // returns an empty array and is skipped.
                processes = Process.GetProcessesByName(sgeProcess);

                foreach (Process process in processes)
                {

                    try
                    {
                        // A failure here is logged and the loop moves on, so one process that
                        // cannot be killed does not stop the rest.
                        process.Kill();
                    }
                    catch (Exception e)
                    {
                        WriteToLog(e.Message);
                        areSgProcessesEnded = false;
                        continue;
                    }


                }


            }

            return areSgProcessesEnded;
        }

        // Функция, предоставляющая фильтр для каждой папки и списка фаилов. В зависимости от надобности,
        // возможно добавление новых элементов в список, ниже указанный код позволяет удалить только
        // определенные папки
        public static void FilesAndFoldersFiltering()
        {
            MainMenu form1 = new MainMenu();

            // приводим папки к виду неразрывного списка
            Program._message = "Filtering folders...";
            form1.f();
            PathsList.pathslist.ForEach(name =>
                    {
                        // Any path containing these names, including FileRepository, is kept out
                        // of the filtered list, so file deletion never reaches into the driver
                        // store.
                        string foldertype = ".*(atiilhag).*|.*(atiriol6).*|.*(igdlh).*|.*(atihdw76).*|.*(ATITool).*|.*(FileRepository).*";

                        if (Regex.IsMatch(name, foldertype))
                        {
                            WriteToLog(name + " must not be included!");
                        }
                        else
                        {
                            WriteToLog(name + " was added  to filtered folderlist");
                            PathsList.filteredPathslist.Add(name);
                        }


                    }
                );


            // Фильтруем папки, чтобы убрать те фалы, которые не принадлежат ATI/AMD.
            // Это регулярное выражение позволяет только исключить.
            Program._message = "Filtering files...";
            form1.f();
            // Some masks appear twice; every mask is searched separately, so a file matched by two
            // masks is added to filePaths twice.
            string[] filetypes = { "ati*.dll", "ati*.dat", "ati*.exe", "ati*.blb", "ati*.cap",
                                    "ati*.sys", "ati*.dll", "ati*.dat", "ati*.blb", "ati*.cap",
                                    "ig*.bin", "ig*.dll", "ig*.bin", "ig*.dll", "ig*.exe",
                                    "ig*.lrc", "ig*.vp", "ig*.cpl", "ig*.sys", "Gfxres.*.resources",
                                    "IccLibDll_x64.dll", "difx64.exe", "gfxSrvc.dll", "GfxUI.exe",
                                    "GfxUI.exe.config", "hkcmd.exe", "hccutils.dll", "iglhxa64.cpa",
                                    "amdpcom32.dll", "amdpcom64.dll"};
            // Добавлены одиночный сервер и консоль AMD

            Methods.WriteToLog(Environment.NewLine);
            Methods.WriteToLog("Files filtering:");

            // Решаем проблему, что плохой список не обрабатывается на этапе фильтрации, выполняя
            // сначала исключение элементов одного списка из другого.
            PathsList.filteredPathslist = PathsList.filteredPathslist.Except(PathsList.badFolders).ToList();

            foreach (string folder in PathsList.filteredPathslist)
            {

                foreach (string type in filetypes)
                {

                    // Здесь заносим в PathsList.filePaths для каждой из папок в filteredPathslist
                    // файлы, которые подходят под маску
                    //
                    // Set type of file search
                    string[] filteredTypes = Directory.GetFiles(
                        folder,
                        type,
                        SearchOption.TopDirectoryOnly);

                        foreach (string file in filteredTypes)
                        {
                            string badfiletype = ".*(igdDiag.dll).*";
                            // The doubled backslashes make the regex match a literal
                            // "DriverStore\Temp\" segment in the path.
                            string badfiletype2 = ".*(DriverStore\\\\Temp\\\\).*";

                            // Если мы запускаем регулярное выражение списком, то мы сравниваем, идневны
                            // ли эти файлы хотя бы для одного регексп-выражения, определены в badfiletype
                            // или badfiletype2.
                            if (Regex.IsMatch(file, badfiletype) || Regex.IsMatch(file, badfiletype2))
                            {
                                WriteToLog(file + " must not be included!");
                            }
                            else
                            {
                                WriteToLog(file + " is a file to delete");
                                PathsList.filePaths.Add(file);
                            }
                        }
                       
                }
               
            }


        }


        // Методы по добавлению прав на каталоги (с доп. параметрами)
        //
        public static void AddDirectorySecurity(string folderPath, SecurityIdentifier account,
                                                FileSystemRights Rights, AccessControlType ControlType,
                                                bool changeOwner)
        {
            // Если был поднят флаг changeOwner, то включаем эту привилегию для текущего процесса
            // и затем меняем владельца на текущего пользователя (обычно это administrator)
            // Эта привилегия необходима для метода SetOwner и для того, чтобы заходить внутрь папок. 
            if (changeOwner)
            {
                // TakeOwnership is enabled only inside this using block; leaving the block
                // restores the privilege to its earlier state.
                using (new PrivilegeEnabler(Process.GetCurrentProcess(), Privilege.TakeOwnership))
                {
                    var dInfo = new DirectoryInfo(folderPath);
                    DirectorySecurity dSecurity = dInfo.GetAccessControl();
                    // Ownership is set before the access rule is added because, as owner, the
                    // account can always rewrite the folder's ACL even without write rights.
                    dSecurity.SetOwner(account);
                    dInfo.SetAccessControl(dSecurity);
                }
            }

            DirectoryInfo dInfo2 = new DirectoryInfo(folderPath);
            DirectorySecurity dSecurity2 = dInfo2.GetAccessControl();
            // The new rule is added to the rules already on the folder; existing entries are kept.
            dSecurity2.AddAccessRule(new FileSystemAccessRule(account, Rights, ControlType));

            try
            {
                // Only UnauthorizedAccessException is caught here; the ownership change above has
                // no try, so a failure there leaves the method.
                dInfo2.SetAccessControl(dSecurity2);
            }
            catch (UnauthorizedAccessException ex)
            {
                WriteToLog("Unable to set ACL for folder named " + folderPath + ", exception message is: " + ex.Message);
            }



        }


        public static void AddFileSecurity(string fileName, SecurityIdentifier account,
                                           FileSystemRights rights, AccessControlType controlType,
                                           bool changeOwner)
        {
            // Если был поднят флаг changeOwner, то включаем эту привилегию для текущего процесса
            // и затем меняем владельца на текущего пользователя (обычно это administrator)
            // Эта привилегия необходима для метода SetOwner и для того, чтобы заходить внутрь папок. 
            if (changeOwner)
            {
                using (new PrivilegeEnabler(Process.GetCurrentProcess(), Privilege.TakeOwnership))
                {
                    // Reading and writing the owner must stay inside the using block, since that
                    // is where TakeOwnership is enabled.
                    FileSecurity fSecurity = File.GetAccessControl(fileName);
                    fSecurity.SetOwner(account);
                    File.SetAccessControl(fileName, fSecurity);
                }
            }

            // Add access rule for the account, and set the new access control settings.
            FileSecurity fSecurity2 = File.GetAccessControl(fileName);

            // As with folders, the rule is added next to the existing ones rather than replacing
            // them.
            fSecurity2.AddAccessRule(new FileSystemAccessRule(account, rights, controlType));

            try
            {
                 // Any exception while writing the ACL is logged and swallowed, so callers cannot
                 // tell whether the rule was applied.
                 File.SetAccessControl(fileName, fSecurity2);
            }
            catch (Exception ex)
            {
                 WriteToLog("Unable to set ACL for file " + fileName + ", Exception message is: " + ex.Message);
            }
           



        }
    }
}
