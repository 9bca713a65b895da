// Stand-in for devcon.exe, Windows' device console, which can't be had here. It keeps the display
// devices in the text file named by the environment variable DEVCON_DEVICES, one device a line:
// hardware ID, name and driver file, separated by commas; a line that starts with '#' is a
// removed device. No file, or an empty one, means no devices. It answers the calls the program
// makes, in devcon's own output shape.
using System;
using System.Collections.Generic;
using System.IO;

namespace devcon
{
    class Program
    {
        static int Main(string[] args)
        {
            string table = Environment.GetEnvironmentVariable("DEVCON_DEVICES");
            List<string> lines = new List<string>();
            if (!string.IsNullOrEmpty(table) && File.Exists(table))
            {
                lines.AddRange(File.ReadAllLines(table));
            }
            lines.RemoveAll(line => line.Trim() == "");

            string command = args.Length > 0 ? args[0] : "";
            int count = 0;
            for (int i = 0; i < lines.Count; i++)
            {
                bool removed = lines[i].StartsWith("#");
                string[] device = lines[i].TrimStart('#').Split(',');
                string hardwareId = device[0].Trim(), name = device[1].Trim(), driver = device[2].Trim();
                string instance = hardwareId + @"\4&" + i;

                if (command == "rescan" && removed)
                {
                    // Windows brings the device back with its standard VGA driver once the
                    // vendor's driver is gone.
                    lines[i] = hardwareId + "," + name + ",vgapnp.sys";
                    count++;
                }
                else if (removed)
                {
                    continue;
                }
                else if (command == "hwids")
                {
                    Console.WriteLine(instance);
                    Console.WriteLine("    Name: " + name);
                    Console.WriteLine("    Hardware IDs:");
                    Console.WriteLine("        " + hardwareId);
                    count++;
                }
                else if (command == "driverfiles")
                {
                    Console.WriteLine(instance);
                    Console.WriteLine("    Name: " + name);
                    Console.WriteLine("    1 file(s) used by driver:");
                    Console.WriteLine(@"        C:\Windows\system32\DRIVERS\" + driver);
                    count++;
                }
                else if (command == "remove" && args.Length > 1
                         && hardwareId.StartsWith(args[1], StringComparison.OrdinalIgnoreCase))
                {
                    lines[i] = "#" + lines[i];
                    Console.WriteLine(instance + ": Removed");
                    count++;
                }
            }

            switch (command)
            {
                case "hwids":
                case "driverfiles":
                    Console.WriteLine(count + " matching device(s) found.");
                    break;
                case "remove":
                    Console.WriteLine(count > 0 ? count + " device(s) were removed." : "No devices removed.");
                    break;
                case "rescan":
                    Console.WriteLine("Scanning for new hardware.");
                    Console.WriteLine("Scanning completed.");
                    break;
                default:
                    Console.WriteLine("devcon: unknown command " + command);
                    return 1;
            }

            if (count > 0 && (command == "remove" || command == "rescan"))
            {
                File.WriteAllLines(table, lines);
            }
            return 0;
        }
    }
}
