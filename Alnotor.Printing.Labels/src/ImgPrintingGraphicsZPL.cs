/*
 * Connects the shared bitmap label renderer to ZPL output, which is also its fallback language.
 * Each finished page is encoded by a ZPLPrinterLanguage writing into the base class's buffer.
 */
using System.IO;
using System.Drawing;

namespace Alnotor.Printing.Labels
{
    public class ImgPrintingGraphicsZPL : ImgPrintingGraphicsCommon
    {
        public ImgPrintingGraphicsZPL(Size sizeInPoints, PrintLabelSettings printLabelSettings, float coefficientX, float coefficientY)
            : base(sizeInPoints, printLabelSettings, coefficientX, coefficientY)
        {
        }

        public override PrinterLanguage GetPrinterLanguage(Stream stream, PrintLabelSettings printLabelSettings)
        {
            return new ZPLPrinterLanguage(stream, printLabelSettings);
        }

    }
}
