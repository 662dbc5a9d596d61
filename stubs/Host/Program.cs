// Stand-in host program for Decal: loads a plug-in DLL and plays game events read from standard input.
using System;

namespace DecalHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono DecalHost.exe <path of the plug-in DLL> < events");
                return 2;
            }
            new Session(args[0], Console.Out).Run(Console.In);
            return 0;
        }
    }
}
