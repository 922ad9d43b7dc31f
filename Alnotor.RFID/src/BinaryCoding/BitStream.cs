namespace Alnotor.RFID.BinaryCoding
{
    using System;

    /// <summary>
    /// Bits of a hex string, read most significant bit first.
    /// </summary>
    public class BitStream
    {
        private readonly string _hex;

        public BitStream(string hex)
        {
            Alnotor.Core.ThrowHelper.ArgumentNull.NotNull("hex", hex);
            foreach (char c in hex)
            {
                if (!Uri.IsHexDigit(c))
                {
                    throw new FormatException("Not a hex string: " + hex);
                }
            }
            _hex = hex;
        }

        /// <summary>
        /// Length in bits.
        /// </summary>
        public int Length
        {
            get { return _hex.Length * 4; }
        }

        /// <summary>
        /// count bits (at most 64) from bit start, the first bit read being the most significant.
        /// </summary>
        public ulong this[int start, int count]
        {
            get
            {
                if (start < 0 || count < 0 || count > 64 || start + count > this.Length)
                {
                    throw new ArgumentOutOfRangeException("start", "Bits " + start + ".." + (start + count) + " are out of " + this.Length);
                }
                ulong result = 0;
                for (int i = start; i < start + count; i++)
                {
                    int nibble = Convert.ToInt32(_hex[i / 4].ToString(), 16);
                    result = (result << 1) | (ulong)((nibble >> (3 - i % 4)) & 1);
                }
                return result;
            }
        }
    }

    public static class BitSizeExtensions
    {
        /// <summary>
        /// Whole bytes that fit in the given number of bits.
        /// </summary>
        public static uint InBytesFloor(this uint bits)
        {
            return bits / 8;
        }
    }
}
