/*
 * Describes an RFID chip model by its manufacturer, TMN, MDID and the sizes of its four memory
 * banks. Every model built through the internal constructor registers itself in RfidChipModels, so
 * it can later be found by name or by MDID and TMN. The size checks turn data into a byte count
 * and compare it with GetBankMaxSize, which subclasses can widen. GetSgtinSerial checks a TID
 * against this model, then combines McsHeader with the serial a subclass extracts. The base class
 * leaves serialization switched off, so a subclass must override these members together.
 */
namespace Alnotor.RFID
{
    using System;
    using Alnotor.RFID.BinaryCoding;

    // RFID chip model specification
    public class RfidChipModel
    {
        /// <summary>
        /// Validation happens before any assignment, so a rejected call never reaches OptionalAdd.
        /// A model whose MDID and TMN key is already registered is still constructed but stays out
        /// of the lookup.
        /// </summary>
        internal RfidChipModel(RfidChipManufacturer manufacturer, uint tmn, bool xtid, string displayName,
            uint reservedBankSize, uint epcuiiBankSize, uint tidBankSize, uint userBankSize)
        {
            if (manufacturer == null)
            {
                throw new ArgumentNullException("manufacturer");
            }
            if (string.IsNullOrEmpty(displayName))
            {
                throw new ArgumentNullException("displayName");
            }

            this.WritingVariableEPCBankSize = -1;

            this.Manufacturer = manufacturer;
            this.TMN = tmn;
            // The manufacturer carries two MDID values; xtid picks the one that GetSgtinSerial
            // later expects to find in the TID.
            this.MDID = xtid ? manufacturer.MDIDwithXTID : manufacturer.MDIDnoXTID;
            this.DisplayName = displayName;
            this.ReservedBankSize = reservedBankSize;
            this.EpcUiiBankSize = epcuiiBankSize;
            this.TidBankSize = tidBankSize;
            this.UserBankSize = userBankSize;
            // A subclass built on this constructor is registered before its own constructor body
            // runs.
            RfidChipModels.OptionalAdd(this);
        }

        // for the chips with unknown MDID
        public RfidChipModel(string displayName, uint reservedBankSize, uint epcuiiBankSize, uint tidBankSize,
            uint userBankSize)
            : this(
                RfidChipManufacturers.Unknown, 0, false, displayName, reservedBankSize, epcuiiBankSize, tidBankSize,
                userBankSize)
        {
        }

        /// <summary>
        /// Leaves the user bank at 0. Like the other public overloads it uses TMN 0 and the Unknown
        /// manufacturer, so all such models get the same lookup key while Unknown reports the same
        /// MDID, and OptionalAdd keeps only the first of them.
        /// </summary>
        public RfidChipModel(string displayName, uint reservedBankSize, uint epcuiiBankSize, uint tidBankSize)
            : this(
                RfidChipManufacturers.Unknown, 0, false, displayName, reservedBankSize, epcuiiBankSize, tidBankSize, 0)
        {
        }

        /// <summary>
        /// Assumes a 64-bit TID bank and no user bank.
        /// </summary>
        public RfidChipModel(string displayName, uint reservedBankSize, uint epcuiiBankSize)
            : this(RfidChipManufacturers.Unknown, 0, false, displayName, reservedBankSize, epcuiiBankSize, 64, 0)
        {
        }

        /// <summary>
        /// Also assumes a 64-bit reserved bank.
        /// </summary>
        public RfidChipModel(string displayName, uint epcuiiBankSize)
            : this(RfidChipManufacturers.Unknown, 0, false, displayName, 64, epcuiiBankSize, 64, 0)
        {
        }

        public RfidChipManufacturer Manufacturer { get; private set; }

        public uint MDID { get; private set; }

        public uint TMN { get; private set; }

        public string DisplayName { get; private set; }

        public uint ReservedBankSize { get; private set; }

        public uint EpcUiiBankSize { get; private set; }

        public uint TidBankSize { get; private set; }

        public uint UserBankSize { get; private set; }

        /// <summary>
        /// A null identity is ignored; otherwise it is first encoded as an EPC/UII bank image and
        /// that image is checked against the EPC bank.
        /// </summary>
        public void ThrowIfDataTooBig(ObjectIdentity oi)
        {
            if (oi == null)
            {
                return;
            }

            this.ThrowIfDataTooBig(new RfidTag.EPCUII_BANK(oi).BinaryString, RfidBankId.EPC);
        }

        public void ThrowIfDataTooBig(RfidTag.EPCUII_BANK bank01)
        {
            if (bank01 == null)
            {
                return;
            }

            this.ThrowIfDataTooBig(bank01.BinaryString, RfidBankId.EPC);
        }

        /// <summary>
        /// Does nothing for null input. The length is counted in bytes, rounding an odd character
        /// count up: 24 characters give 12 bytes and 25 give 13. The limit comes from
        /// GetBankMaxSize rather than GetBankSize, so an override there changes what is accepted.
        /// The exception message carries the data, the limit, the bank and the model name.
        /// </summary>
        public void ThrowIfDataTooBig(string hex, RfidBankId bankId)
        {
            if (hex == null)
            {
                return;
            }

            int length = (hex.Length + 1) / 2; // round up
            uint maxLength = this.GetBankMaxSize(bankId);
            if (length > maxLength.InBytesFloor())
            {
                throw new ArgumentException(string.Format(SR.Data_are_out_of_memory_bank, hex, maxLength, bankId, this.DisplayName));
            }
        }

        /// <summary>
        /// If current chip supports serialization using mcs, this value will be true
        /// </summary>
        public virtual bool SupportsMcsSerialization
        {
            get { return false; }
        }
        /// <summary>
        /// mcs header value on success
        /// </summary>
        protected virtual UInt64 McsHeader
        {
            get { return 0; }
        }

        protected virtual ulong ExtendedMcsHeader 
        {
            get { return 0; }
        }

        /// <summary>
        /// Throws for null input and returns 0 when the model doesn't support MCS serialization.
        /// Otherwise the TID must start with class 0xE2 and this model's 12-bit MDID, checked
        /// before its length, and must be at least TidBankSize long. The serial that
        /// GetSelfSerializationSerialNumber extracts is then combined with McsHeader.
        /// </summary>
        public ulong GetSgtinSerial(string hex)
        {
            Alnotor.Core.ThrowHelper.ArgumentNull.NotNull("hex", hex);
            if (!this.SupportsMcsSerialization)
            {
                return 0;
            }
            var bits = new BitStream(hex);
            var classId = bits[0, 8];
            var mdid = bits[8, 12];
            if (classId != 0xE2 || mdid != this.MDID)
            {
                throw new NotSupportedException("Incorrect tid value for current chip");
            }
            if (bits.Length < this.TidBankSize)
            {
                throw new ArgumentException("Tid value too short");
            }
            
            var serial = this.GetSelfSerializationSerialNumber(bits);
            // The header sits above bit 35 and the serial is masked to its low 35 bits; for a
            // header of 1 and serial 5 the result is 0x8_0000_0005.
            return (this.McsHeader << 35) | (serial & 0x07_ffff_ffff);
        }

        /// <summary>
        /// The base model has no serial number format and returns null; subclasses may override
        /// this.
        /// </summary>
        public virtual string GetSerialNumber(BitStream bits)
        {
            return null;
        }

        /// <summary>
        /// Only reached through GetSgtinSerial when SupportsMcsSerialization is true, so a subclass
        /// that enables that property must override this as well.
        /// </summary>
        protected virtual UInt64 GetSelfSerializationSerialNumber(BitStream bits)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Maps each bank to the size given at construction; a value outside the four known banks
        /// throws ArgumentException.
        /// </summary>
        public uint GetBankSize(RfidBankId bankid)
        {
            switch (bankid)
            {
                case RfidBankId.EPC:
                    return this.EpcUiiBankSize;
                case RfidBankId.RESERVED:
                    return this.ReservedBankSize;
                case RfidBankId.TID:
                    return this.TidBankSize;
                case RfidBankId.USER:
                    return this.UserBankSize;
                default:
                    throw new ArgumentException("bankid");
            }
        }

        /// <summary>
        /// This is the limit ThrowIfDataTooBig checks against; the base returns the configured bank
        /// size unchanged.
        /// </summary>
        public virtual uint GetBankMaxSize(RfidBankId bankid)
        {
            return this.GetBankSize(bankid);
        }

        /// <summary>
        /// Use this value to calculate target epc bank size only while writing a chip
        /// This value is used to take into account the page size set via global params
        /// Setting to a value smaller than zero disables this check and sets actual EPC bank size as required
        /// </summary>
        public virtual int WritingVariableEPCBankSize { get; set; }

        /// <summary>
        /// The base model needs no EPC initialization write and returns null.
        /// </summary>
        public virtual RfidCommandWriteParam CreateEPCInitializationWriteParam()
        {
            return null;
        }

        /// <summary>
        /// DisplayName is only set in the constructor, which rejects null or empty names, so this
        /// never returns null.
        /// </summary>
        public override string ToString()
        {
            return this.DisplayName;
        }
    }
}
