/*
 * Text-fitting mode plus the font size range it may use.
 */
namespace Alnotor.Printing.Labels
{
    public struct TextFitOptions
    {
        public FitText FitText { get; set; }
        public float MinFontSize { get; set; }
        public float MaxFontSize { get; set; }
    }

   
}
