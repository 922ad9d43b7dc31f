/*
 * Groups multiline, word-wrap and alignment settings for text layout.
 */
namespace Alnotor.Printing.Labels
{
    public struct TextFormatOptions
    {
        public bool Multiline { get; set; }
        public bool WordWrap { get; set; }
        public TextAlignment TextAlignment { get; set; }
    }
}
