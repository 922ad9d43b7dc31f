namespace Alnotor.RFID
{
    /// <summary>
    /// Chip manufacturer with its 12-bit mask designer id (MDID) as written in the TID.
    /// </summary>
    public class RfidChipManufacturer
    {
        /// <summary>
        /// The XTID bit, the top bit of the MDID field, set when the TID has an extended part.
        /// </summary>
        public const uint XTID_BIT = 0x800;

        public RfidChipManufacturer(string name, uint mdid)
        {
            this.Name = name;
            this.MDIDnoXTID = mdid;
        }

        public string Name { get; private set; }

        public uint MDIDnoXTID { get; private set; }

        public uint MDIDwithXTID
        {
            get { return this.MDIDnoXTID | XTID_BIT; }
        }

        public override string ToString()
        {
            return this.Name;
        }
    }

    public static class RfidChipManufacturers
    {
        public static readonly RfidChipManufacturer Unknown = new RfidChipManufacturer("Unknown", 0x000);
        public static readonly RfidChipManufacturer Impinj = new RfidChipManufacturer("Impinj", 0x001);
        public static readonly RfidChipManufacturer Alien = new RfidChipManufacturer("Alien", 0x003);
        public static readonly RfidChipManufacturer NXP = new RfidChipManufacturer("NXP", 0x006);
    }
}
