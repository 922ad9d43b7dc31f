/*
 * Connects the shared bitmap label renderer to DPL output. Each finished page is encoded by a
 * DPLPrinterLanguage, which writes into the memory buffer the base class passes in.
 */
using System.IO;
using System.Drawing;

namespace Alnotor.Printing.Labels
{
    public class ImgPrintingGraphicsDPL : ImgPrintingGraphicsCommon
    {
        public ImgPrintingGraphicsDPL(Size sizeInPoints, PrintLabelSettings printLabelSettings, float coefficientX, float coefficientY)
            : base(sizeInPoints, printLabelSettings, coefficientX, coefficientY)
        {
        }

        public override PrinterLanguage GetPrinterLanguage(Stream stream, PrintLabelSettings printLabelSettings)
        {
            return new DPLPrinterLanguage(stream, printLabelSettings);
        }
    }
}
