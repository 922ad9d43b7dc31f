using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Alnotor.Printing.Labels
{
    /// <summary>
    /// Turns a page into 1 bit a pixel: rows padded to whole bytes, the leftmost pixel in the most
    /// significant bit.
    /// </summary>
    public static class ConverterBitMapToByteArray
    {
        /// <param name="width">Bytes in a row.</param>
        /// <param name="height">Rows.</param>
        /// <param name="darkIsSet">true: dark pixels are set bits; false: light pixels and the row padding are.</param>
        public static byte[] GetBitmapArray(Bitmap bitmap, out int width, out int height, bool darkIsSet)
        {
            width = (bitmap.Width + 7) / 8;
            height = bitmap.Height;
            var result = new byte[width * height];
            var rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            BitmapData data = bitmap.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                var row = new int[bitmap.Width];
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(IntPtr.Add(data.Scan0, y * data.Stride), row, 0, row.Length);
                    for (int x = 0; x < row.Length; x++)
                    {
                        int argb = row[x];
                        int luminance = (299 * ((argb >> 16) & 0xFF) + 587 * ((argb >> 8) & 0xFF) + 114 * (argb & 0xFF)) / 1000;
                        bool dark = ((argb >> 24) & 0xFF) >= 128 && luminance < 128;
                        if (dark)
                            result[y * width + x / 8] |= (byte)(0x80 >> (x % 8));
                    }
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            if (!darkIsSet)
                PrinterLanguage.Invert(result);
            return result;
        }
    }
}
