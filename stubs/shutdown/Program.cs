// Stand-in for shutdown.exe under Mono: says that the machine would restart now, and with
// which arguments, and restarts nothing.
using System;

static class Program
{
    static int Main(string[] args)
    {
        Console.WriteLine("shutdown.exe: the machine would restart now (" + string.Join(" ", args) + ")");
        return 0;
    }
}
