using System.Drawing;
using System.IO;

namespace Alnotor.Printing.Labels
{
    /// <summary>
    /// A label page drawn into a white bitmap of the printer's size in dots. The caller draws on
    /// Graphics in source units; FinishAndRenderPage writes the page for the printer.
    /// </summary>
    public abstract class ImgPrintingGraphics
    {
        private readonly Size _sizeInDots;
        private readonly float _coefficientX;
        private readonly float _coefficientY;
        private DpiScale _sourceDpi;

        protected Bitmap _currentPage;

        protected ImgPrintingGraphics(Size sizeInDots, PrintLabelSettings printLabelSettings, float coefficientX, float coefficientY)
        {
            _sizeInDots = sizeInDots;
            PrintLabelSettings = printLabelSettings;
            _coefficientX = coefficientX;
            _coefficientY = coefficientY;
        }

        public PrintLabelSettings PrintLabelSettings { get; private set; }

        /// <summary>
        /// Draws on the current page in source units (points of the source dpi).
        /// </summary>
        public Graphics Graphics { get; private set; }

        /// <summary>
        /// The dpi of the source units; font sizes in points are measured against it.
        /// </summary>
        public void SetSourceDpi(DpiScale sourceDpi)
        {
            _sourceDpi = sourceDpi;
        }

        public virtual void BeginPage()
        {
            if (Graphics != null)
                Graphics.Dispose();
            if (_currentPage != null)
                _currentPage.Dispose();
            _currentPage = new Bitmap(_sizeInDots.Width, _sizeInDots.Height);
            if (_sourceDpi != null)
                _currentPage.SetResolution(_sourceDpi.DpiX, _sourceDpi.DpiY);
            Graphics = Graphics.FromImage(_currentPage);
            Graphics.Clear(Color.White);
            Graphics.ScaleTransform(_coefficientX, _coefficientY);
        }

        public abstract void FinishAndRenderPage(Stream stream);
    }
}
