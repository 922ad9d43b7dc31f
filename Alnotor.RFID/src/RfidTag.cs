namespace Alnotor.RFID
{
    using System;
    using Alnotor.RFID.BinaryCoding;

    public enum RfidBankId
    {
        RESERVED = 0,
        EPC = 1,
        TID = 2,
        USER = 3
    }

    /// <summary>
    /// An encoded EPC identity, given by its hex.
    /// </summary>
    public class ObjectIdentity
    {
        public ObjectIdentity(string hex)
        {
            Alnotor.Core.ThrowHelper.ArgumentNull.NotNull("hex", hex);
            this.Hex = hex.ToUpperInvariant();
        }

        public string Hex { get; private set; }
    }

    public class RfidTag
    {
        /// <summary>
        /// The EPC/UII memory bank image: CRC-16, PC word, then the EPC padded to whole words.
        /// </summary>
        public class EPCUII_BANK
        {
            public EPCUII_BANK(ObjectIdentity oi)
            {
                Alnotor.Core.ThrowHelper.ArgumentNull.NotNull("oi", oi);
                string epc = oi.Hex.PadRight((oi.Hex.Length + 3) / 4 * 4, '0');
                // PC word: EPC length in words in bits 15..11, the other flags clear.
                string pcAndEpc = ((epc.Length / 4) << 11).ToString("X4") + epc;
                this.BinaryString = Crc16(pcAndEpc).ToString("X4") + pcAndEpc;
            }

            public string BinaryString { get; private set; }

            /// <summary>
            /// Gen2 CRC-16 (polynomial 0x1021, preset 0xFFFF, ones' complement) over the PC word and EPC.
            /// </summary>
            private static ushort Crc16(string hex)
            {
                var bits = new BitStream(hex);
                uint crc = 0xFFFF;
                for (int i = 0; i < bits.Length; i++)
                {
                    bool top = ((crc >> 15) & 1) != bits[i, 1];
                    crc = (crc << 1) & 0xFFFF;
                    if (top)
                    {
                        crc ^= 0x1021;
                    }
                }
                return (ushort)~crc;
            }
        }
    }

    /// <summary>
    /// Parameters of a chip write command.
    /// </summary>
    public class RfidCommandWriteParam
    {
    }

    internal static class SR
    {
        /// <summary>
        /// {0} the data in hex, {1} the bank size in bits, {2} the bank, {3} the chip.
        /// </summary>
        internal const string Data_are_out_of_memory_bank = "Data {0} do not fit the {2} memory bank of {1} bits of chip {3}";
    }
}
