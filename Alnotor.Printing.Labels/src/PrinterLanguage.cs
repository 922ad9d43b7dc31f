using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;

namespace Alnotor.Printing.Labels
{
    /// <summary>
    /// Writes one label page in a printer's command language: the page set-up, the page image and
    /// the print command. Sizes in the job settings are in mm; positions given here are in dots.
    /// </summary>
    public abstract class PrinterLanguage
    {
        protected PrinterLanguage(Stream stream, PrintLabelSettings printLabelSettings)
        {
            Stream = stream;
            Settings = printLabelSettings;
        }

        protected Stream Stream { get; private set; }

        protected PrintLabelSettings Settings { get; private set; }

        public abstract void BeginPage(PrintLabelSettings printLabelSettings);

        /// <param name="width">Bytes in a row of data.</param>
        /// <param name="height">Rows of data.</param>
        /// <param name="darkIsSet">true when set bits in data are the dots to print.</param>
        public abstract void DrawImage(Point point, byte[] data, int width, int height, bool darkIsSet);

        public abstract void EndPage();

        protected void Write(string text)
        {
            Write(Encoding.ASCII.GetBytes(text));
        }

        protected void Write(byte[] data)
        {
            Stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Speed and media are sent only while the job allows it.
        /// </summary>
        protected bool SendSpeedAndMedia
        {
            get { return Settings.UseSpeedAndContinuousLabel; }
        }

        protected int DotsX(double mm)
        {
            return (int)Math.Round(mm * Settings.Dpi.DpiX / 25.4);
        }

        protected int DotsY(double mm)
        {
            return (int)Math.Round(mm * Settings.Dpi.DpiY / 25.4);
        }

        protected static int Clamp(double value, int min, int max)
        {
            return (int)Math.Max(min, Math.Min(max, Math.Round(value)));
        }

        protected static string Number(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The image bits with set bits as the dots to print (printIsSet) or as the dots left white.
        /// </summary>
        protected static byte[] Dots(byte[] data, bool darkIsSet, bool printIsSet)
        {
            var result = (byte[])data.Clone();
            if (darkIsSet != printIsSet)
                Invert(result);
            return result;
        }

        internal static void Invert(byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)~data[i];
        }

        protected static string ToHex(byte[] data, int offset, int count)
        {
            var sb = new StringBuilder(count * 2);
            for (int i = offset; i < offset + count; i++)
                sb.Append(data[i].ToString("X2"));
            return sb.ToString();
        }
    }
}
