using System;
using System.IO;
using Alnotor;
using Alnotor.Infrastructure;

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

            // 008: строка подключения (или короткая ссылка) из второго аргумента
            if (args.Length > 1)
            {
                try
                {
                    MSConnectionString cs = MSConnectionString.Parse(args[1]);
                    Console.WriteLine("Scheme: " + cs.UrlScheme + ", host: " + cs.MainHost + ", port: " + cs.Port + ", base: " + cs.BaseIdentifier);
                    Console.WriteLine("Alt hosts: " + string.Join(",", cs.AltHosts) + ", gate: " + cs.GateUrl + " " + cs.GateConnectionId + ", tempuid: " + cs.TempUid);
                    Console.WriteLine("Print: " + cs.Print());
                }
                catch (MSConnectionExcetion ex)
                {
                    Console.WriteLine("Error: " + ex.Trouble.Caption + " " + ex.Trouble.ShortURL);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error: " + ex.Message);
                }
            }
        }
    }
}
