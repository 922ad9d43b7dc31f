using System.Drawing;
using System.IO;

namespace Alnotor.Printing.Labels
{
    /// <summary>
    /// DPL: the page is downloaded as a Datamax 7-bit ASCII image (set bits print), then placed by
    /// a label format that sets heat, speed and quantity. Distances are in inch mode (0.01").
    /// </summary>
    public class DPLPrinterLanguage : PrinterLanguage
    {
        private const string STX = "\u0002";
        private const string ImageName = "LABEL";
        private string _imageField;

        public DPLPrinterLanguage(Stream stream, PrintLabelSettings printLabelSettings)
            : base(stream, printLabelSettings)
        {
        }

        public override void BeginPage(PrintLabelSettings printLabelSettings)
        {
            Write(STX + "n\r");
            if (SendSpeedAndMedia)
            {
                // <STX>c sets a continuous paper length (0000: sensed labels); e gap, r black mark sensor.
                if (printLabelSettings.IsContinuousLabel && printLabelSettings.SizeLabel != null)
                    Write(STX + "c" + Hundredths(printLabelSettings.SizeLabel.Value.Height).ToString("0000") + "\r");
                else
                    Write(STX + "c0000\r" + STX + (printLabelSettings.IsBlackMark ? "r" : "e") + "\r");
            }
            if (printLabelSettings.LabelTop != null)
                Write(STX + "O" + Clamp(Hundredths(printLabelSettings.LabelTop.Value), 0, 9999).ToString("0000") + "\r");
        }

        public override void DrawImage(Point point, byte[] data, int width, int height, bool darkIsSet)
        {
            byte[] dots = Dots(data, darkIsSet, true);
            Write(STX + "IDF" + ImageName + "\r");
            for (int row = 0; row < height; row++)
                Write("80" + width.ToString("X2") + ToHex(dots, row * width, width) + "\r");
            Write("FFFF\r");
            // 1Y11000rrrrcccc: rotation 1, image font Y, no multiplication, row and column in 0.01".
            _imageField = "1Y11000" + (point.Y * 100 / (int)Settings.Dpi.DpiY).ToString("0000")
                + (point.X * 100 / (int)Settings.Dpi.DpiX).ToString("0000") + ImageName + "\r";
        }

        public override void EndPage()
        {
            Write(STX + "L\rD11\r");
            if (Settings.Contrast != null)
                Write("H" + Clamp(Settings.Contrast.Value, 0, 30).ToString("00") + "\r");
            // Speed letters run from A (1 ips) in steps of 0.5 ips.
            if (SendSpeedAndMedia && Settings.Speed != null)
                Write("P" + (char)('A' + Clamp((Settings.Speed.Value - 1) * 2, 0, 25)) + "\r");
            if (_imageField != null)
                Write(_imageField);
            Write("Q" + Settings.Count.ToString("0000") + "\rE\r");
        }

        private static int Hundredths(double mm)
        {
            return (int)System.Math.Round(mm * 100 / 25.4);
        }
    }
}
