/*
 * Checks the chip model catalogue: lookup by name or by maker and model numbers, bank size limits,
 * the EPC bank image with its CRC and PC word, and the SGTIN serial derived from a TID. The serial
 * cases run stock chips and a local subclass through the same packing of a header above the low 35
 * serial bits, so the packing is pinned down apart from any one chip's header.
 */
using System;
using Alnotor.RFID;
using Alnotor.RFID.BinaryCoding;
using Xunit;

namespace Tests
{
    public class RfidTests
    {
        [Fact]
        public void ModelFoundByNameAndByMdidTmn()
        {
            // Name lookup is case-sensitive: the lowercase spelling further down finds nothing.
            Assert.Same(RfidChipModels.Monza4E, RfidChipModels.Get("Monza 4E"));
            Assert.Same(RfidChipModels.Monza4D, RfidChipModels.Get(0x801, 0x100));
            Assert.Same(RfidChipModels.Monza5, RfidChipModels.Get(0x801, 0x130));
            Assert.Same(RfidChipModels.Monza6, RfidChipModels.Get(0x801, 0x160));
            Assert.Same(RfidChipModels.Higgs3, RfidChipModels.Get(0x003, 0x412));
            Assert.Same(RfidChipModels.G2XL, RfidChipModels.Get(0x006, 0x004));
            Assert.Same(RfidChipModels.G2IL, RfidChipModels.Get(0x806, 0x806));
            // Unknown maker and model pairs give null, but the pair 0, 0 falls back to the generic
            // 96-bit model.
            Assert.Null(RfidChipModels.Get(0x006, 0x002));
            Assert.Null(RfidChipModels.Get(0x001, 0x100));
            Assert.Null(RfidChipModels.Get("monza 4e"));
            Assert.Same(RfidChipModels.Default96bit, RfidChipModels.Get(0, 0));
            Assert.Equal(512u, RfidChipModels.Higgs3.GetBankMaxSize(RfidBankId.USER));
            Assert.Equal(96u, RfidChipModels.Monza5.GetBankSize(RfidBankId.TID));
            Assert.Equal(64u, RfidChipModels.Monza4QT.GetBankSize(RfidBankId.RESERVED));
        }

        [Fact]
        public void DataTooBigForBankRaisesMessage()
        {
            var chip = RfidChipModels.Monza5; // 160-bit EPC bank: CRC, PC and a 128-bit EPC
            // Each hex character is 4 bits, so 40 characters fill exactly 160 bits and 41
            // characters (164 bits) overflow.
            chip.ThrowIfDataTooBig(new string('A', 40), RfidBankId.EPC);
            var ex = Assert.Throws<ArgumentException>(() => chip.ThrowIfDataTooBig(new string('A', 41), RfidBankId.EPC));
            Assert.Equal("Data " + new string('A', 41) + " do not fit the EPC memory bank of 160 bits of chip Monza 5", ex.Message);
            // Monza 5 rejects any USER data, while null data passes the check for every bank.
            Assert.Throws<ArgumentException>(() => chip.ThrowIfDataTooBig("00", RfidBankId.USER));
            chip.ThrowIfDataTooBig((string)null, RfidBankId.USER);

            // EPCs of 24 and 32 hex characters (96 and 128 bits) fit, and 36 characters (144 bits)
            // are rejected.
            chip.ThrowIfDataTooBig(new ObjectIdentity("3034257BF400B78000000001"));
            chip.ThrowIfDataTooBig(new ObjectIdentity("3034257BF400B7800000000100000001"));
            Assert.Throws<ArgumentException>(() => chip.ThrowIfDataTooBig(new ObjectIdentity("3034257BF400B78000000001000000010000")));
            chip.ThrowIfDataTooBig((ObjectIdentity)null);
        }

        [Fact]
        public void EpcBankImageHasCrcAndPcWord()
        {
            string image = new RfidTag.EPCUII_BANK(new ObjectIdentity("3034257bf400b78000000001")).BinaryString;
            // The first four hex characters are the CRC and are skipped; the PC word 0x3000
            // carries the EPC length of 6 words shifted left by 11.
            Assert.Equal("3000" + "3034257BF400B78000000001", image.Substring(4));
            Assert.Equal("0800ABCD", new RfidTag.EPCUII_BANK(new ObjectIdentity("ABCD")).BinaryString.Substring(4));
            // Twenty bits round up to two words, so the EPC is zero-padded to ABCDE000 and the PC
            // word becomes 2 << 11 = 0x1000.
            Assert.Equal("1000ABCDE000", new RfidTag.EPCUII_BANK(new ObjectIdentity("ABCDE")).BinaryString.Substring(4));
            // Gen2 check: the CRC register run over PC, EPC and the stored CRC ends at residue 0x1D0F.
            var bits = new BitStream(image.Substring(4) + image.Substring(0, 4));
            // CRC-16 register starting at 0xFFFF with polynomial 0x1021, fed one bit per step,
            // most significant first.
            uint crc = 0xFFFF;
            for (int i = 0; i < bits.Length; i++)
                crc = ((crc << 1) & 0xFFFF) ^ ((((crc >> 15) & 1) != bits[i, 1]) ? 0x1021u : 0u);
            Assert.Equal(0x1D0Fu, crc);
        }

        [Fact]
        public void MonzaSerialFromTid()
        {
            // The low 35 bits of serial 0x12345678ABCD are 0x4_5678_ABCD, and bit 35 above them is
            // set.
            Assert.Equal(0x8_0000_0000UL | 0x4_5678_ABCD, RfidChipModels.Monza4D.GetSgtinSerial("E2801100200012345678ABCD"));
            Assert.Equal(0xF_FFFF_FFFFUL, RfidChipModels.Monza5.GetSgtinSerial("E28011302000FFFFFFFFFFFF"));
            Assert.True(RfidChipModels.Monza6R_P.SupportsMcsSerialization);
            // Chips without MCS serialization return 0, and Monza 3 does so even with a TID of
            // only 32 bits.
            Assert.Equal(0UL, RfidChipModels.G2XM.GetSgtinSerial("E2006003000011112222"));
            Assert.Equal(0UL, RfidChipModels.Monza3.GetSgtinSerial("E2801093"));
        }

        [Fact]
        public void TidOfOtherChipOrTooShortRejected()
        {
            // The TID prefix E2, then 12-bit maker 0x001 and model 0x130, differs from Monza 4D's
            // 0x801 and 0x100.
            Assert.Throws<NotSupportedException>(() => RfidChipModels.Monza4D.GetSgtinSerial("E2001130200012345678ABCD"));
            Assert.Throws<NotSupportedException>(() => RfidChipModels.Monza4D.GetSgtinSerial("E2006003200012345678ABCD"));
            // Twelve hex characters give only 48 bits, too short to hold the serial.
            Assert.Throws<ArgumentException>(() => RfidChipModels.Monza4D.GetSgtinSerial("E28011002000"));
            Assert.Throws<ArgumentNullException>(() => RfidChipModels.Monza4D.GetSgtinSerial(null));
            Assert.Throws<FormatException>(() => RfidChipModels.Monza4D.GetSgtinSerial("E2801100XYZ"));
        }

        /// <summary>
        /// Minimal model that supplies its own header and serial slice.
        /// </summary>
        private class HeaderTwoChip : RfidChipModel
        {
            public HeaderTwoChip() : base("Header two test chip", 96) { }
            public override bool SupportsMcsSerialization { get { return true; } }
            protected override ulong McsHeader { get { return 2; } }
            /// <summary>
            /// Skips the first 16 bits and takes the next 48 as the raw serial.
            /// </summary>
            protected override ulong GetSelfSerializationSerialNumber(BitStream bits) { return bits[16, 48]; }
        }

        /// <summary>
        /// Raw serial 0x000800000001 keeps only its low 35 bits, which give 1, and header 2 shifted
        /// left by 35 adds 0x10_0000_0000.
        /// </summary>
        [Fact]
        public void SerialKeepsThirtyFiveBitsUnderTheHeader()
        {
            // Serial bit 35 set: only 35 bits may stay, or it would turn header 010 into 011.
            Assert.Equal(0x10_0000_0001UL, new HeaderTwoChip().GetSgtinSerial("E200000800000001"));
        }
    }
}
