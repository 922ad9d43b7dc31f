namespace Alnotor.Printing.Labels
{
    /// <summary>
    /// Printer command languages; parsed by name from printer settings.
    /// </summary>
    public enum PrinterLanguageType
    {
        CPCL,
        ZPL,
        TSPL,
        EscPos,
        EZPL,
        TPCL,
        DPL
    }

    public enum TextAlignment
    {
        Left,
        Center,
        Right
    }

    public enum FitText
    {
        None,
        Shrink,
        Grow
    }

    /// <summary>
    /// Resolution in dots per inch on each axis.
    /// </summary>
    public class DpiScale
    {
        public DpiScale(float dpiX, float dpiY)
        {
            DpiX = dpiX;
            DpiY = dpiY;
        }

        public float DpiX { get; private set; }
        public float DpiY { get; private set; }
    }

    /// <summary>
    /// The designed page of a label.
    /// </summary>
    public class DesignPageInfo
    {
        public PrintingPageInfo PrintingPageInfo { get; set; }
    }

    public class PrintingPageInfo
    {
        public Alnotor.Reporting.PaperSizeInfo PaperSize { get; set; }
    }
}

namespace Alnotor.Reporting
{
    /// <summary>
    /// Paper size in hundredths of an inch.
    /// </summary>
    public class PaperSizeInfo
    {
        public int PaperWidth { get; set; }
        public int PaperHeight { get; set; }
    }
}
