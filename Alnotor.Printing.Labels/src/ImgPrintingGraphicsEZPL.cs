/*
 * Connects the shared bitmap label renderer to EZPL output. Each finished page is encoded by an
 * EZPLPrinterLanguage, which writes into the memory buffer the base class passes in.
 */
using System.IO;
using System.Drawing;

namespace Alnotor.Printing.Labels
{
    public class ImgPrintingGraphicsEZPL : ImgPrintingGraphicsCommon
    {
        public ImgPrintingGraphicsEZPL(Size sizeInPoints, PrintLabelSettings printLabelSettings, float coefficientX, float coefficientY)
            : base(sizeInPoints, printLabelSettings, coefficientX, coefficientY)
        {
        }

        public override PrinterLanguage GetPrinterLanguage(Stream stream, PrintLabelSettings printLabelSettings)
        {
            return new EZPLPrinterLanguage(stream, printLabelSettings);
        }
    }
}
