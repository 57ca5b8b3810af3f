// Stand-in for devcon.exe under Mono, with the two commands the installer runs:
// "-f dp_delete NAME" removes the published package NAME (and its .PNF) from the inf folder of
// the stand-in Windows folder; "remove @ID" deletes the device entry HKLM\...\Enum\ID.
// Both exit 0, or 2 when there is nothing to remove or NAME is not an .inf name.
using System;
using System.IO;
using Microsoft.Win32;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length == 3 && args[0] == "-f" && args[1].ToLower() == "dp_delete")
        {
            string inf = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows) + @"\inf", args[2]);
            if (!File.Exists(inf) || Path.GetExtension(inf).ToLower() != ".inf")
            {
                return 2;
            }
            File.Delete(inf);
            File.Delete(Path.ChangeExtension(inf, ".PNF"));
            Console.WriteLine("Driver package '" + args[2] + "' deleted.");
            return 0;
        }
        if (args.Length == 2 && args[0] == "remove" && args[1].StartsWith("@"))
        {
            string key = @"SYSTEM\CurrentControlSet\Enum\" + args[1].Substring(1);
            using (RegistryKey entry = Registry.LocalMachine.OpenSubKey(key))
            {
                if (entry == null)
                {
                    return 2;
                }
            }
            Registry.LocalMachine.DeleteSubKeyTree(key);
            Console.WriteLine(args[1].Substring(1) + ": Removed");
            return 0;
        }
        return 2;
    }
}
