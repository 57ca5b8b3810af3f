// Stand-in for pnputil.exe under Mono. "-i -a PATH" publishes the .inf as oemN.inf, with the
// first free N, in the inf folder of the stand-in Windows folder, and creates the service that
// its AddService line names.
using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 3 || args[0] != "-i" || args[1] != "-a" || !File.Exists(args[2]))
        {
            return 2;
        }
        string infDir = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + @"\inf";
        Directory.CreateDirectory(infDir);
        int n = 0;
        while (File.Exists(Path.Combine(infDir, "oem" + n + ".inf")))
        {
            n++;
        }
        File.Copy(args[2], Path.Combine(infDir, "oem" + n + ".inf"));
        foreach (string line in File.ReadAllLines(args[2]))
        {
            Match service = Regex.Match(line, @"^\s*AddService\s*=\s*([^,\s]+)", RegexOptions.IgnoreCase);
            if (service.Success)
            {
                Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\services\" + service.Groups[1].Value).Close();
            }
        }
        Console.WriteLine("Published " + args[2] + " as oem" + n + ".inf");
        return 0;
    }
}
