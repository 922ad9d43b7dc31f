using System.Drawing;
using System.IO;
using System.Text;

namespace Alnotor.Printing.Labels
{
    /// <summary>
    /// TPCL: label size (D), feed and density adjustment (AX, AY), clear (C), the page as an SG
    /// graphic in nibble (hex) or hex-mode (binary) form, set bits print, and the issue command XS.
    /// Lengths are in 0.1 mm; each command is framed by ESC and LF NUL.
    /// </summary>
    public class TPCLPrinterLanguage : PrinterLanguage
    {
        public TPCLPrinterLanguage(Stream stream, PrintLabelSettings printLabelSettings)
            : base(stream, printLabelSettings)
        {
        }

        private void Command(string text)
        {
            Write("\u001B" + text + "\n\0");
        }

        public override void BeginPage(PrintLabelSettings printLabelSettings)
        {
            if (printLabelSettings.SizeLabel != null)
            {
                int length = printLabelSettings.SizeLabel.Value.Height * 10;
                int gap = printLabelSettings.IsContinuousLabel ? 0 : printLabelSettings.GapLength * 10;
                Command("D" + (length + gap).ToString("0000") + "," + (printLabelSettings.SizeLabel.Value.Width * 10).ToString("0000") + "," + length.ToString("0000"));
            }
            if (printLabelSettings.LabelTop != null)
                Command("AX;" + Signed(printLabelSettings.LabelTop.Value * 10, "000") + ",+000,+00");
            if (printLabelSettings.Contrast != null)
                Command("AY;" + Signed(Clamp(printLabelSettings.Contrast.Value, -10, 10), "00") + ",1");
            Command("C");
        }

        public override void DrawImage(Point point, byte[] data, int width, int height, bool darkIsSet)
        {
            byte[] dots = Dots(data, darkIsSet, true);
            bool nibble = Settings.IsHexBitmapPrint;
            Write("\u001BSG;" + point.X.ToString("0000") + "D," + point.Y.ToString("0000") + "D," + (width * 8).ToString("0000") + ","
                + height.ToString("0000") + "," + (nibble ? "0" : "1") + ",");
            if (nibble)
            {
                // Nibble mode: 4 dots a byte, sent as 30H-3FH.
                var sb = new StringBuilder(dots.Length * 2);
                foreach (byte d in dots)
                    sb.Append((char)(0x30 + (d >> 4))).Append((char)(0x30 + (d & 0x0F)));
                Write(sb.ToString());
            }
            else
            {
                Write(dots);
            }
            Write("\n\0");
        }

        public override void EndPage()
        {
            // XS;I,copies,cut interval, sensor (0 none, 1 reflective, 2 transmissive), batch mode,
            // speed, direct thermal, print direction (0 bottom first, 1 top first), no status.
            char sensor = SendSpeedAndMedia && Settings.IsContinuousLabel ? '0' : SendSpeedAndMedia && Settings.IsBlackMark ? '1' : '2';
            string speed = SendSpeedAndMedia && Settings.Speed != null ? Clamp(Settings.Speed.Value, 1, 15).ToString("X") : "3";
            Command("XS;I," + Settings.Count.ToString("0000") + ",000" + sensor + "C" + speed + "0" + (Settings.InvertLabel ? "1" : "0") + "0");
        }

        private static string Signed(int value, string format)
        {
            return (value < 0 ? "-" : "+") + System.Math.Abs(value).ToString(format);
        }
    }
}
