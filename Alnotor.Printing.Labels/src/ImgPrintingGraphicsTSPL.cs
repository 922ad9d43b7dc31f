/*
 * Connects the shared bitmap label renderer to TSPL output. Each finished page is encoded by a
 * TSPLPrinterLanguage, which writes into the memory buffer the base class passes in.
 */
using System.IO;
using System.Drawing;

namespace Alnotor.Printing.Labels
{
    public class ImgPrintingGraphicsTSPL : ImgPrintingGraphicsCommon
    {
        public ImgPrintingGraphicsTSPL(Size sizeInPoints, PrintLabelSettings printLabelSettings, float coefficientX, float coefficientY)
            : base(sizeInPoints, printLabelSettings, coefficientX, coefficientY)
        {
        }

        public override PrinterLanguage GetPrinterLanguage(Stream stream, PrintLabelSettings printLabelSettings)
        {
            return new TSPLPrinterLanguage(stream, printLabelSettings);
        }
    }
}
