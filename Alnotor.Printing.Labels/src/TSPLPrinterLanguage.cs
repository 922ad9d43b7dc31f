using System.Drawing;
using System.IO;

namespace Alnotor.Printing.Labels
{
    /// <summary>
    /// TSPL: SIZE, GAP / BLINE, CLS, the page as a BITMAP (cleared bits print) and PRINT.
    /// </summary>
    public class TSPLPrinterLanguage : PrinterLanguage
    {
        public TSPLPrinterLanguage(Stream stream, PrintLabelSettings printLabelSettings)
            : base(stream, printLabelSettings)
        {
        }

        public override void BeginPage(PrintLabelSettings printLabelSettings)
        {
            if (printLabelSettings.SizeLabel != null)
                Write("SIZE " + printLabelSettings.SizeLabel.Value.Width + " mm," + printLabelSettings.SizeLabel.Value.Height + " mm\r\n");
            if (SendSpeedAndMedia)
            {
                // Continuous beats black mark; with speed and media off, neither the gap nor the
                // speed is sent.
                if (printLabelSettings.IsContinuousLabel)
                    Write("GAP 0,0\r\n");
                else
                    Write((printLabelSettings.IsBlackMark ? "BLINE " : "GAP ") + printLabelSettings.GapLength + " mm,0 mm\r\n");
                if (printLabelSettings.Speed != null)
                    Write("SPEED " + Number(printLabelSettings.Speed.Value) + "\r\n");
            }
            if (printLabelSettings.Contrast != null)
                Write("DENSITY " + Clamp(printLabelSettings.Contrast.Value, 0, 15) + "\r\n");
            Write("DIRECTION " + (printLabelSettings.InvertLabel ? 1 : 0) + "\r\n");
            if (printLabelSettings.LabelTop != null)
                Write("SHIFT " + DotsY(printLabelSettings.LabelTop.Value) + "\r\n");
            // CLS clears the buffer, so it must come after the set-up and before any BITMAP.
            Write("REFERENCE 0,0\r\nCLS\r\n");
        }

        public override void DrawImage(Point point, byte[] data, int width, int height, bool darkIsSet)
        {
            // width is in bytes a row; mode 0 overwrites what is already in the buffer.
            Write("BITMAP " + point.X + "," + point.Y + "," + width + "," + height + ",0,");
            // TSPL prints cleared bits, so the data is inverted when darkIsSet is true.
            Write(Dots(data, darkIsSet, false));
            Write("\r\n");
        }

        public override void EndPage()
        {
            Write("PRINT " + Settings.Count + "\r\n");
        }
    }
}
