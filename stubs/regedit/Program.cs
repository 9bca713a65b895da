// Stand-in for regedit.exe, Windows' registry editor, which Linux has not. Given "/s <file>", it
// imports a registry script into Mono's registry: a "[-KEY]" line deletes that key with its
// subkeys, as the program's addon_remove.reg asks.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace regedit
{
    class Program
    {
        static readonly Dictionary<string, RegistryKey> Roots = new Dictionary<string, RegistryKey>
        {
            { "HKEY_LOCAL_MACHINE", Registry.LocalMachine },
            { "HKEY_CURRENT_USER", Registry.CurrentUser },
            { "HKEY_CLASSES_ROOT", Registry.ClassesRoot },
            { "HKEY_USERS", Registry.Users }
        };

        static int Main(string[] args)
        {
            if (args.Length < 2 || args[0] != "/s")
            {
                Console.Error.WriteLine("usage: regedit /s <file>");
                return 1;
            }

            foreach (string raw in File.ReadAllLines(args[1]))
            {
                string line = raw.Trim();
                if (!line.StartsWith("[-") || !line.EndsWith("]"))
                {
                    continue;
                }
                string key = line.Substring(2, line.Length - 3);
                int slash = key.IndexOf('\\');
                Roots[key.Substring(0, slash)].DeleteSubKeyTree(key.Substring(slash + 1), false);
            }
            return 0;
        }
    }
}
