using System.Drawing;
using System.IO;

namespace Alnotor.Printing.Labels
{
    /// <summary>
    /// ESC/POS: the page as a GS v 0 raster image or, in column format, as ESC * 24-dot bands
    /// (set bits print). ESC/POS has no copy count, so the page is sent once a copy.
    /// </summary>
    public class EscPosPrinterLanguage : PrinterLanguage
    {
        private const byte ESC = 0x1B;
        private const byte GS = 0x1D;
        private readonly MemoryStream _page = new MemoryStream();

        public EscPosPrinterLanguage(Stream stream, PrintLabelSettings printLabelSettings)
            : base(stream, printLabelSettings)
        {
        }

        public override void BeginPage(PrintLabelSettings printLabelSettings)
        {
            Write(new byte[] { ESC, (byte)'@' });
            // GS ( K: function 49 selects the print density, function 50 the print speed.
            if (printLabelSettings.Contrast != null)
                Write(new byte[] { GS, (byte)'(', (byte)'K', 2, 0, 49, (byte)Clamp(printLabelSettings.Contrast.Value, -6, 6) });
            if (SendSpeedAndMedia && printLabelSettings.Speed != null)
                Write(new byte[] { GS, (byte)'(', (byte)'K', 2, 0, 50, (byte)Clamp(printLabelSettings.Speed.Value, 1, 9) });
            _page.SetLength(0);
            // ESC { turns upside-down printing on or off.
            _page.Write(new byte[] { ESC, (byte)'{', (byte)(printLabelSettings.InvertLabel ? 1 : 0) }, 0, 3);
        }

        public override void DrawImage(Point point, byte[] data, int width, int height, bool darkIsSet)
        {
            byte[] dots = Dots(data, darkIsSet, true);
            // GS L: left margin.
            Add(GS, (byte)'L', (byte)point.X, (byte)(point.X >> 8));
            if (Settings.IsColumnFormat)
            {
                int columns = width * 8;
                // ESC 3 24: line spacing of one band, then ESC * 33 (24-dot double density) bands.
                Add(ESC, (byte)'3', 24);
                for (int top = 0; top < height; top += 24)
                {
                    Add(ESC, (byte)'*', 33, (byte)columns, (byte)(columns >> 8));
                    var band = new byte[columns * 3];
                    for (int x = 0; x < columns; x++)
                        for (int dy = 0; dy < 24 && top + dy < height; dy++)
                            if ((dots[(top + dy) * width + x / 8] & (0x80 >> (x % 8))) != 0)
                                band[x * 3 + dy / 8] |= (byte)(0x80 >> (dy % 8));
                    _page.Write(band, 0, band.Length);
                    Add(0x0A);
                }
                Add(ESC, (byte)'2');
            }
            else
            {
                // GS v 0: raster bit image, width in bytes and height in dots.
                Add(GS, (byte)'v', (byte)'0', 0, (byte)width, (byte)(width >> 8), (byte)height, (byte)(height >> 8));
                _page.Write(dots, 0, dots.Length);
            }
        }

        public override void EndPage()
        {
            byte[] page = _page.ToArray();
            for (int i = 0; i < Settings.Count; i++)
                Write(page);
        }

        private void Add(params byte[] bytes)
        {
            _page.Write(bytes, 0, bytes.Length);
        }
    }
}
