/*
 * Writes one label as CPCL text through PrinterLanguage. BeginPage emits the session header and
 * set-up lines, DrawImage adds the page bitmap, and EndPage closes with FORM and PRINT. Sizes come
 * from DotsX and DotsY.
 */
using System.Drawing;
using System.IO;

namespace Alnotor.Printing.Labels
{
    /// <summary>
    /// CPCL: the "!" session header with the label height and copies, the page as EG (hex) or
    /// CG (binary) graphics, FORM and PRINT.
    /// </summary>
    public class CPCLPrinterLanguage : PrinterLanguage
    {
        public CPCLPrinterLanguage(Stream stream, PrintLabelSettings printLabelSettings)
            : base(stream, printLabelSettings)
        {
        }

        public override void BeginPage(PrintLabelSettings printLabelSettings)
        {
            // Without a label size the header height is 0. For example, DpiX and DpiY of 203, no
            // SizeLabel and Count 2 give "! 0 203 203 0 2".
            int height = printLabelSettings.SizeLabel != null ? DotsY(printLabelSettings.SizeLabel.Value.Height) : 0;
            Write("! 0 " + (int)printLabelSettings.Dpi.DpiX + " " + (int)printLabelSettings.Dpi.DpiY + " " + height + " " + printLabelSettings.Count + "\r\n");
            if (printLabelSettings.SizeLabel != null)
                Write("PAGE-WIDTH " + DotsX(printLabelSettings.SizeLabel.Value.Width) + "\r\n");
            // Contrast goes through Clamp with bounds 0 and 3, and speed below with bounds 0 and
            // 5.
            if (printLabelSettings.Contrast != null)
                Write("CONTRAST " + Clamp(printLabelSettings.Contrast.Value, 0, 3) + "\r\n");
            if (SendSpeedAndMedia)
            {
                if (printLabelSettings.Speed != null)
                    Write("SPEED " + Clamp(printLabelSettings.Speed.Value, 0, 5) + "\r\n");
                // Continuous media (JOURNAL) takes precedence over black mark (BAR-SENSE), and gap
                // sensing is the default.
                Write(printLabelSettings.IsContinuousLabel ? "JOURNAL\r\n" : printLabelSettings.IsBlackMark ? "BAR-SENSE\r\n" : "GAP-SENSE\r\n");
            }
        }

        public override void DrawImage(Point point, byte[] data, int width, int height, bool darkIsSet)
        {
            byte[] dots = Dots(data, darkIsSet, true);
            // The operands are width, height, then the x and y of the image's top-left corner.
            string position = " " + width + " " + height + " " + point.X + " " + point.Y + " ";
            if (Settings.IsHexBitmapPrint)
            {
                // EG sends the bytes as hex text, while CG writes them raw, so the stream must
                // carry binary data unchanged.
                Write("EG" + position + ToHex(dots, 0, dots.Length));
            }
            else
            {
                Write("CG" + position);
                Write(dots);
            }
            Write("\r\n");
        }

        public override void EndPage()
        {
            // FORM feeds to the top of the next label; journal media has none.
            if (!(SendSpeedAndMedia && Settings.IsContinuousLabel))
                Write("FORM\r\n");
            Write("PRINT\r\n");
        }
    }
}
