// Stand-in for CPMain4.exe, the main program that RenmeDor.exe starts: it prints the arguments it
// was given and appends them as one line to CPMain4.log beside itself, then exits.
using System;
using System.IO;

namespace CPMain4
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string line = string.Join(" ", args);
            Console.WriteLine(line);
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CPMain4.log"), line + Environment.NewLine);
        }
    }
}
