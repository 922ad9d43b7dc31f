using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using Alnotor;
using Alnotor.Infrastructure;
using Alnotor.RFID;
using Alnotor.RFID.BinaryCoding;
using Alnotor.Printing.Labels;
using Alnotor.Warehouse.SupportHelpers;

namespace Examples
{
    /// <summary>
    /// Examples.exe log &lt;folder&gt; | connection &lt;string&gt; | tid &lt;hex&gt; [...] | label &lt;language&gt; &lt;file&gt; [angle] | upload &lt;file&gt; [...]
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // Every example needs at least one argument after its name. "label" also reads
            // args[2], so it needs three.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: Examples.exe log <folder> | connection <string> | tid <hex> [<hex> ...] | label <language> <file> [angle] | upload <file> [<file> ...]");
                return 1;
            }
            switch (args[0])
            {
                case "log":
                    // Лог в папку из командной строки
                    string folder = Path.GetFullPath(args[1]);
                    Directory.CreateDirectory(folder);
                    Log.Initialize(Path.Combine(folder, "example.log"));
                    Log.Write("Example started");
                    Console.WriteLine("Log written to " + Log.FilePath);
                    return 0;
                case "connection":
                    // Строка подключения или короткая ссылка
                    try
                    {
                        // An unusable string gives MSConnectionExcetion with a Trouble to show.
                        // Other failures, such as ArgumentOutOfRangeException for an unknown query
                        // key, go to the second catch. Both exit with 2.
                        MSConnectionString cs = MSConnectionString.Parse(args[1]);
                        Console.WriteLine("Scheme: " + cs.UrlScheme + ", host: " + cs.MainHost + ", port: " + cs.Port + ", base: " + cs.BaseIdentifier);
                        Console.WriteLine("Alt hosts: " + string.Join(",", cs.AltHosts) + ", gate: " + cs.GateUrl + " " + cs.GateConnectionId + ", tempuid: " + cs.TempUid);
                        Console.WriteLine("Print: " + cs.Print());
                        return 0;
                    }
                    catch (MSConnectionExcetion ex)
                    {
                        Console.WriteLine("Error: " + ex.Trouble.Caption + " " + ex.Trouble.ShortURL);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error: " + ex.Message);
                    }
                    return 2;
                case "tid":
                    // Модель чипа по TID и его серийный номер
                    for (int i = 1; i < args.Length; i++)
                    {
                        var bits = new BitStream(args[i]);
                        // Two 12-bit fields of the TID, at bits 8 and 20, pick the chip model.
                        // Null means the pair is not known.
                        RfidChipModel chip = RfidChipModels.Get((uint)bits[8, 12], (uint)bits[20, 12]);
                        if (chip == null)
                            Console.WriteLine(args[i] + ": unknown chip");
                        else if (!chip.SupportsMcsSerialization)
                            Console.WriteLine(args[i] + ": " + chip + ", no chip-based serial");
                        else
                        {
                            ulong serial = chip.GetSgtinSerial(args[i]);
                            // The serial is split at bit 35, and 35 bits always fit in nine hex
                            // digits. For example, 0x800000001 prints header 1 and 0x000000001.
                            Console.WriteLine(args[i] + ": " + chip + ", serial " + serial + " (header " + (serial >> 35) + ", 35 bits 0x" + (serial & 0x7FFFFFFFF).ToString("X9") + ")");
                        }
                    }
                    return 0;
                case "label":
                    // Этикетка 2x1" с текстом и линией для языка принтера из командной строки
                    var printer = new PrinterSetting(new Dictionary<string, object> { { "language", args[1] }, { "hdpi", "203" }, { "vdpi", "203" } });
                    // Angle is set only when a fourth argument is given. A non-numeric one makes
                    // int.Parse throw, and nothing here catches it.
                    var job = new PrintLabelSettings { Angle = args.Length > 3 ? int.Parse(args[3]) : (int?)null };
                    job.Check(printer);
                    // 200x100 points at the 100 dpi of the DpiScale below make the 2x1-inch label.
                    // The text and the line from x 10 to 190 use the same points, leaving a
                    // 10-point margin.
                    job.Check(new DesignPageInfo { PrintingPageInfo = new PrintingPageInfo { PaperSize = new Alnotor.Reporting.PaperSizeInfo { PaperWidth = 200, PaperHeight = 100 } } });
                    var page = ImgPrintingGraphicsCommon.FromSizeInSourcePoints(new Size(200, 100), job, new DpiScale(100, 100), printer.LanguageType);
                    page.BeginPage();
                    using (var font = new Font(FontFamily.GenericSansSerif, 20, FontStyle.Bold))
                        page.Graphics.DrawString("Alnotor", font, Brushes.Black, 10, 10);
                    using (var pen = new Pen(Color.Black, 3))
                        page.Graphics.DrawLine(pen, 10, 70, 190, 70);
                    using (var file = File.Create(args[2]))
                        page.FinishAndRenderPage(file);
                    Console.WriteLine(printer.LanguageType + " label " + job.SizeLabel.Value.Width + "x" + job.SizeLabel.Value.Height + " mm written to " + args[2]);
                    return 0;
                case "upload":
                    // Файлы для поддержки на сервер загрузки
                    QServerHelper.UploadFileComplete += (s, e) => Console.WriteLine("Sent " + s);
                    string id = QServerHelper.SendFilesToQServer(args.Skip(1));
                    Console.WriteLine(string.IsNullOrEmpty(id) ? "Upload failed" : "Upload id: " + id);
                    // A null or empty id is the only failure signal, and it gives exit code 2.
                    return string.IsNullOrEmpty(id) ? 2 : 0;
            }
            Console.Error.WriteLine("Unknown example: " + args[0]);
            return 1;
        }
    }
}
