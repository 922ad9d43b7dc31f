namespace Alnotor.RFID
{
    using System;
    using Alnotor.RFID.BinaryCoding;

    /// <summary>
    /// Impinj Monza chips with a serialized TID: E2, MDID with XTID, TMN, the 16-bit XTID header and
    /// the 48-bit serial number in TID bits 48-95. They take part in the multi-vendor chip-based
    /// serialization, where Impinj's 3-bit code is 001.
    /// </summary>
    public abstract class ImpinjMonzaChip : RfidChipModel
    {
        internal ImpinjMonzaChip(uint tmn, string displayName, uint reservedBankSize, uint epcuiiBankSize, uint tidBankSize, uint userBankSize)
            : base(RfidChipManufacturers.Impinj, tmn, true, displayName, reservedBankSize, epcuiiBankSize, tidBankSize, userBankSize)
        {
        }

        public override bool SupportsMcsSerialization
        {
            get { return true; }
        }

        protected override ulong McsHeader
        {
            get { return 0x1; }
        }

        protected override ulong GetSelfSerializationSerialNumber(BitStream bits)
        {
            return bits[48, 48];
        }
    }

    public class Monza4Chip : ImpinjMonzaChip
    {
        public Monza4Chip(uint tmn, string displayName, uint reservedBankSize, uint epcuiiBankSize, uint tidBankSize, uint userBankSize)
            : base(tmn, displayName, reservedBankSize, epcuiiBankSize, tidBankSize, userBankSize)
        {
        }
    }

    public class Monza5Chip : ImpinjMonzaChip
    {
        /// <summary>
        /// Monza 5 model number (TMN) from the datasheet.
        /// </summary>
        public const uint MONZA5_TMN = 0x130;

        public Monza5Chip(string displayName, uint reservedBankSize, uint epcuiiBankSize, uint tidBankSize, uint userBankSize)
            : base(MONZA5_TMN, displayName, reservedBankSize, epcuiiBankSize, tidBankSize, userBankSize)
        {
        }
    }

    public class Monza6ChipCommon : ImpinjMonzaChip
    {
        public Monza6ChipCommon(uint tmn, string displayName, uint reservedBankSize, uint epcuiiBankSize, uint tidBankSize, uint userBankSize)
            : base(tmn, displayName, reservedBankSize, epcuiiBankSize, tidBankSize, userBankSize)
        {
        }
    }

    public class Monza6Chip : Monza6ChipCommon
    {
        /// <summary>
        /// Monza R6 model number (TMN) from the datasheet.
        /// </summary>
        public const uint MONZA6_TMN = 0x160;

        public Monza6Chip(string displayName, uint reservedBankSize, uint epcuiiBankSize, uint tidBankSize, uint userBankSize)
            : base(MONZA6_TMN, displayName, reservedBankSize, epcuiiBankSize, tidBankSize, userBankSize)
        {
        }
    }

    /// <summary>
    /// Alien Higgs chips; bank sizes from the datasheets: Higgs 3 has a 480-bit EPC and 512 bits of
    /// user memory, Higgs 4 a 128-bit EPC and 128 bits of user memory; both a 64-bit unique TID.
    /// </summary>
    public class HiggsChip : RfidChipModel
    {
        public const uint HIGGS3_TMN = 0x412;

        public HiggsChip(uint tmn, string displayName)
            : this(tmn, displayName, tmn == HIGGS3_TMN ? 512u : 160u, tmn == HIGGS3_TMN ? 512u : 128u)
        {
        }

        internal HiggsChip(uint tmn, string displayName, uint epcuiiBankSize, uint userBankSize)
            : base(RfidChipManufacturers.Alien, tmn, false, displayName, 64, epcuiiBankSize, 96, userBankSize)
        {
        }
    }

    /// <summary>
    /// Alien Higgs EC: 128-bit EPC, 128 bits of user memory, 96-bit TID (datasheet).
    /// </summary>
    public class HiggsEC_Chip : HiggsChip
    {
        public const uint HIGGS_EC_TMN = 0x811;

        public HiggsEC_Chip()
            : base(HIGGS_EC_TMN, "Higgs EC", 160, 128)
        {
        }
    }

    public class NxpChip : RfidChipModel
    {
        public NxpChip(uint tmn, bool xtid, string displayName, uint reservedBankSize, uint epcuiiBankSize, uint tidBankSize, uint userBankSize)
            : base(RfidChipManufacturers.NXP, tmn, xtid, displayName, reservedBankSize, epcuiiBankSize, tidBankSize, userBankSize)
        {
        }
    }
}
