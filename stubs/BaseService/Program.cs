// Stand-in for the base web service and the update host that RenmeDor.exe talks to (see Server).
// Usage: BaseService.exe [port, default 8088] [program folder, default "program" beside this exe]
using System;
using System.IO;
using System.Threading;

namespace BaseService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8088;
            string here = AppDomain.CurrentDomain.BaseDirectory;
            string programFolder = args.Length > 1 ? args[1] : Path.Combine(here, "program");

            new Server(port, programFolder, here).Start();
            Console.WriteLine("BaseService stand-in on http://localhost:{0}/, serving {1}", port, programFolder);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
