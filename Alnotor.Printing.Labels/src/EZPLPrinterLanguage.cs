using System.Drawing;
using System.IO;

namespace Alnotor.Printing.Labels
{
    /// <summary>
    /// EZPL: set-up commands (^Q, ^W, ^S, ^H, ^P), then ^L, the page as a Q graphic (binary, set
    /// bits print) and E.
    /// </summary>
    public class EZPLPrinterLanguage : PrinterLanguage
    {
        public EZPLPrinterLanguage(Stream stream, PrintLabelSettings printLabelSettings)
            : base(stream, printLabelSettings)
        {
        }

        public override void BeginPage(PrintLabelSettings printLabelSettings)
        {
            if (printLabelSettings.SizeLabel != null)
            {
                int length = printLabelSettings.SizeLabel.Value.Height;
                // ^Q length, gap: die-cut labels; length, mark, offset+: black mark; length, 0, 0: plain paper.
                if (SendSpeedAndMedia)
                    Write(printLabelSettings.IsContinuousLabel ? "^Q" + length + ",0,0\r\n"
                        : printLabelSettings.IsBlackMark ? "^Q" + length + "," + printLabelSettings.GapLength + ",0+\r\n"
                        : "^Q" + length + "," + printLabelSettings.GapLength + "\r\n");
                Write("^W" + printLabelSettings.SizeLabel.Value.Width + "\r\n");
            }
            if (SendSpeedAndMedia && printLabelSettings.Speed != null)
                Write("^S" + Clamp(printLabelSettings.Speed.Value, 1, 6) + "\r\n");
            if (printLabelSettings.Contrast != null)
                Write("^H" + Clamp(printLabelSettings.Contrast.Value, 0, 19).ToString("00") + "\r\n");
            Write("^P" + printLabelSettings.Count + "\r\n^L\r\n");
        }

        public override void DrawImage(Point point, byte[] data, int width, int height, bool darkIsSet)
        {
            Write("Q" + point.X + "," + point.Y + "," + width + "," + height + "\r\n");
            Write(Dots(data, darkIsSet, true));
            Write("\r\n");
        }

        public override void EndPage()
        {
            Write("E\r\n");
        }
    }
}
