using System;
using System.IO;
using Alnotor;

namespace Examples
{
    static class Program
    {
        static void Main(string[] args)
        {
            // 007: лог в папку из командной строки
            string folder = Path.GetFullPath(args.Length > 0 ? args[0] : Path.GetTempPath());
            Directory.CreateDirectory(folder);
            Log.Initialize(Path.Combine(folder, "example.log"));
            Log.Write("Example started");
            Console.WriteLine("Log written to " + Log.FilePath);
        }
    }
}
