/*
 * Renders a whole label page as one bitmap and encodes it in a printer command language chosen by
 * each subclass. FromSizeInSourcePoints scales a source size to printer dots by the DPI ratio,
 * caps the printed width at MaxWidthMM and picks the subclass for the requested language.
 * FinishAndRenderPage rotates the page bitmap when an angle is set and converts it to a byte
 * array. It writes begin, image and end commands into a memory buffer through the
 * GetPrinterLanguage encoder, then copies that buffer to the caller's stream. Rotated copies are
 * disposed here; the inherited _currentPage is not.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Alnotor.Printing.Labels
{
    public abstract class ImgPrintingGraphicsCommon : ImgPrintingGraphics
    {
        private int copies;

        public ImgPrintingGraphicsCommon(Size sizeInPoints, PrintLabelSettings printLabelSettings, float coefficientX, float coefficientY)
            : base(sizeInPoints, printLabelSettings, coefficientX, coefficientY)
        {
        }

        /// <summary>
        /// Each subclass returns its own encoder. The encoder gets the memory buffer, not the
        /// caller's stream, so nothing reaches the caller's stream if encoding throws before the
        /// copy.
        /// </summary>
        public abstract PrinterLanguage GetPrinterLanguage(Stream stream, PrintLabelSettings printLabelSettings);

        public override void BeginPage()
        {
            base.BeginPage();
        }

        /// <summary>
        /// Returns the source itself for any angle other than 90, 180 or 270 (the unused copy is
        /// disposed), and a rotated copy otherwise; callers must dispose only a returned copy.
        /// </summary>
        public static Bitmap RotateBitmap(Bitmap source, float angle)
        {
            Bitmap result = (Bitmap)source.Clone();
            int iAngle = (int)angle;
            RotateFlipType rotateAngle = RotateFlipType.RotateNoneFlipNone;
            switch (iAngle)
            {
                case 90:
                    rotateAngle = RotateFlipType.Rotate90FlipNone;
                    break;
                case 180:
                    rotateAngle = RotateFlipType.Rotate180FlipNone;
                    break;
                case 270:
                    rotateAngle = RotateFlipType.Rotate270FlipNone;
                    break;
            }
            if (rotateAngle == RotateFlipType.RotateNoneFlipNone)
            {
                result.Dispose();
                return source;
            }
            result.RotateFlip(rotateAngle);
            return result;
        }

        /// <summary>
        /// Disposes only a copy made by RotateBitmap. When no rotation was applied the bitmap is
        /// _currentPage itself and is left untouched.
        /// </summary>
        private void CheckCurrentPage(Bitmap drawPage)
        {
            if ((drawPage != _currentPage) && (drawPage != null))
                drawPage.Dispose();
        }

        public override void FinishAndRenderPage(Stream stream)
        {
            // With a null stream no encoder is created and nothing is rendered.
            if(stream == null)
                return;

            var bs = new MemoryStream();
            
            var printerLanguage = GetPrinterLanguage(bs, PrintLabelSettings);
            printerLanguage.BeginPage(PrintLabelSettings);
            int width, height;
            int x = 0;
            if (PrintLabelSettings.LabelLeft.HasValue)
            {
                // LabelLeft is in millimetres and becomes a dot offset, rounded up. For example, 3
                // mm at 203 dpi gives 3*203/25.4 = 23.98, so x = 24.
                x = (int)Math.Ceiling(PrintLabelSettings.LabelLeft.Value * PrintLabelSettings.Dpi.DpiX / 25.4f);
            }
            int? angle = PrintLabelSettings.Angle;
            Bitmap pageToDrawing = _currentPage;
            // A null or zero angle draws _currentPage directly. Any other value goes through
            // RotateBitmap, which still returns _currentPage unless the angle is 90, 180 or 270.
            if (angle != null && angle != 0)
            {
                pageToDrawing = RotateBitmap(_currentPage, (int)angle);
            }
            var bitmap = ConverterBitMapToByteArray.GetBitmapArray(pageToDrawing, out width, out height, true);
            printerLanguage.DrawImage(new Point(x, 0), bitmap, width, height, true);

            printerLanguage.EndPage();

            // Rewinds the buffer so CopyTo starts at the first command written.
            bs.Position = 0;

            // A copy error is held until the rotated copy has been disposed, and is then rethrown.
            Exception exception = null;
            try
            {
                bs.CopyTo(stream);
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            CheckCurrentPage(pageToDrawing);

            if (exception != null)
                throw exception;
        }

        private static void CheckWidthInPixel(ref int widthInPx, ref int heightInPx, PrintLabelSettings printLabelSettings, float coefficientX)
        {
            // Without MaxWidthMM both sizes pass through unchanged.
            if (printLabelSettings.MaxWidthMM == null)
                return;
            int? angle = printLabelSettings.Angle != null ? printLabelSettings.Angle : 0;
            int tmpWidthInPx = widthInPx;
            // At 90 or 270 degrees the bitmap height becomes the printed width after rotation, so
            // the height is measured and capped instead.
            if (angle == 90 || angle == 270)
                tmpWidthInPx = heightInPx;
            // Example with coefficientX 3: 1500 px gives 1500*25.4/300 = 127 mm.
            int widthInMM = (int)System.Math.Ceiling((tmpWidthInPx * 25.4F / (100 * coefficientX)));

            if (widthInMM > printLabelSettings.MaxWidthMM)
            {
                // Converts the cap back to pixels and rounds down to a multiple of 8. With
                // coefficientX 3, a cap of 104 mm gives ceil(1228.3) = 1229, which becomes 1224.
                int tmp = (int)System.Math.Ceiling((int)printLabelSettings.MaxWidthMM * 100 * coefficientX / 25.4F);
                tmp = tmp / 8 * 8;
                if (angle == 90 || angle == 270)
                    heightInPx = tmp;
                else
                    widthInPx = tmp;
            }
        }

        public static ImgPrintingGraphicsCommon FromSizeInSourcePoints(Size sizeInPoints, PrintLabelSettings printLabelSettings, DpiScale sourceDpi, PrinterLanguageType printerLanguageType)
        {
            DpiScale dpi = printLabelSettings.Dpi;

            // Coefficients are printer dots per source unit. A 203 dpi printer over a 96 dpi
            // source gives 2.1146, so a width of 400 becomes ceil(845.8) = 846 px.
            float coefficientX = dpi.DpiX / sourceDpi.DpiX;
            float coefficientY = dpi.DpiY / sourceDpi.DpiY;

            int widthInPx = (int)Math.Ceiling(sizeInPoints.Width * coefficientX);
            int heightInPx = (int)Math.Ceiling(sizeInPoints.Height * coefficientY);

            // The cap is applied before construction, so the page object is created with the
            // capped size.
            CheckWidthInPixel(ref widthInPx, ref heightInPx, printLabelSettings, coefficientX);

            Size sizeInPx = new Size(widthInPx, heightInPx);

            ImgPrintingGraphicsCommon result = null;

            // Any language without its own case here falls back to ZPL.
            switch (printerLanguageType)
            {
                case PrinterLanguageType.CPCL:
                    result = new ImgPrintingGraphicsCPCL(sizeInPx, printLabelSettings, coefficientX, coefficientY);
                    break;
                case PrinterLanguageType.ZPL:
                    result = new ImgPrintingGraphicsZPL(sizeInPx, printLabelSettings, coefficientX, coefficientY);
                    break;
                case PrinterLanguageType.TSPL:
                    result = new ImgPrintingGraphicsTSPL(sizeInPx, printLabelSettings, coefficientX, coefficientY);
                    break;
                case PrinterLanguageType.EscPos:
                    result = new ImgPrintingGraphicsEscPos(sizeInPx, printLabelSettings, coefficientX, coefficientY);
                    break;
                case PrinterLanguageType.EZPL:
                    result = new ImgPrintingGraphicsEZPL(sizeInPx, printLabelSettings, coefficientX, coefficientY);
                    break;
                case PrinterLanguageType.TPCL:
                    result = new ImgPrintingGraphicsTPCL(sizeInPx, printLabelSettings, coefficientX, coefficientY);
                    break;
                case PrinterLanguageType.DPL:
                    result = new ImgPrintingGraphicsDPL(sizeInPx, printLabelSettings, coefficientX, coefficientY);
                    break;
                default:
                    result = new ImgPrintingGraphicsZPL(sizeInPx, printLabelSettings, coefficientX, coefficientY);
                    break;
            }
            // Source DPI is set only after the constructor has run, so constructors cannot see it.
            result.SetSourceDpi(sourceDpi);
            return result;
        }
    }
}
