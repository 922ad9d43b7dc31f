/*
 * Holds the registry of chip models and the predefined instances. Each static field below
 * constructs a model, and the constructor registers it through OptionalAdd into lookup, keyed by
 * MDID and TMN. The first model with a given key wins, and later ones are skipped silently. Get
 * finds a model by key or by display name and returns null when nothing matches, and every access
 * to lookup is locked on the RfidChipModel type object.
 */
namespace Alnotor.RFID
{
    using System.Collections.Generic;

    public static class RfidChipModels
    {
        #region Chip Model types descriptions
        // TMN == Chip Model Number

        static Dictionary<uint, RfidChipModel> lookup = new Dictionary<uint, RfidChipModel>();

        /// <summary>
        /// Both defaults use the Unknown manufacturer with TMN 0, so they share one key while
        /// Unknown reports the same MDID. default96bit registers first, which leaves default224bit
        /// out of lookup, where neither Get can find it.
        /// </summary>
        static RfidChipModel default96bit = new RfidChipModel("Default 96 bit EPC/UII", 32 /*reserved bank*/, 128 /*epcuii bank*/,
                                                              64 /*tid bank*/, 0 /*user bank*/);
        static RfidChipModel default224bit = new RfidChipModel("Default 224 bit EPC/UII", 32 /*reserved bank*/, 256 /*epcuii bank*/,
                                                               64 /*tid bank*/, 0 /*user bank*/);

        /// <summary>
        /// Monza 3 is the only model here built directly on the base constructor with a
        /// manufacturer; xtid true gives it the manufacturer's with-XTID MDID.
        /// </summary>
        static RfidChipModel monza3 = new RfidChipModel(RfidChipManufacturers.Impinj, 147, true, "Monza 3", 32, 128, 32, 0);

        static RfidChipModel monza4d = new Monza4Chip(256, "Monza 4D", 64, 128, 96, 32);

        static RfidChipModel monza4e = new Monza4Chip(268, "Monza 4E", 64, 496, 96, 128);

        static RfidChipModel monza4qt = new Monza4Chip(261, "Monza 4QT", 64, 160, 96, 512);

        static RfidChipModel monza5 = new Monza5Chip("Monza 5", 64, 160, 96, 0);

        static RfidChipModel monza6 = new Monza6Chip("Monza 6", 240, 128, 96, 0);

        static RfidChipModel monza6R_P = new Monza6ChipCommon(368, "Monza 6R_P", 64, 128, 96, 32);

        static RfidChipModel higgs3 = new HiggsChip(HiggsChip.HIGGS3_TMN, "Higgs 3");

        static RfidChipModel higgs4 = new HiggsChip(1044, "Higgs 4");

        static RfidChipModel higgsEC = new HiggsEC_Chip();

        /// <summary>
        /// The NXP models pass TMN values in hexadecimal and choose the XTID form per model: G2IL
        /// and G2IL Plus use it, the others don't.
        /// </summary>
        static RfidChipModel g2il = new NxpChip(0x806, true, "NXP G2IL", 64, 128, 64, 0);

        static RfidChipModel g2ilplus = new NxpChip(0x807, true, "NXP G2IL Plus", 64, 128, 64, 0);

        static RfidChipModel g2xm = new NxpChip(3, false, "NXP G2XM", 64, 272, 64, 512);

        static RfidChipModel g2xl = new NxpChip(4, false, "NXP G2XL", 64, 272, 64, 512);

        static RfidChipModel g2im = new NxpChip(0x80a, false, "NXP G2IM", 64, 256, 96, 512);
        static RfidChipModel g2implus = new NxpChip(0x80b, false, "NXP G2IM Plus", 64, 512, 96, 640);

        #endregion

        /// <summary>
        /// Scans every registered model and compares names with ordinal, case-sensitive string
        /// equality. When two models share a name, dictionary enumeration order decides which is
        /// returned, and a model skipped by OptionalAdd is never found.
        /// </summary>
        public static RfidChipModel Get(string displayName)
        {
            lock (typeof(RfidChipModel))
            {
                foreach (var pair in lookup)
                {
                    if (pair.Value.DisplayName == displayName)
                    {
                        return pair.Value;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null rather than throwing when the pair is not registered.
        /// </summary>
        public static RfidChipModel Get(uint mdid, uint tmn)
        {
            RfidChipModel result;
            // Keys put the MDID above the 12-bit TMN, so every pair has its own key.
            lock (typeof(RfidChipModel))
            {
                if (lookup.TryGetValue(Key(mdid, tmn), out result))
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// For MDID 1 and TMN 147 this gives 4096 + 147 = 4243.
        /// </summary>
        private static uint Key(uint mdid, uint tmn)
        {
            return (mdid << 12) | tmn;
        }

        /// <summary>
        /// Duplicate keys are ignored rather than replaced, so the first registration for a key
        /// stays.
        /// </summary>
        internal static void OptionalAdd(RfidChipModel chip)
        {
            var mdidAndTmn = Key(chip.MDID, chip.TMN);
            // Registration runs during static initialization and from the public constructors, so
            // adds, like the lookups, are serialized on the RfidChipModel type object.
            lock (typeof(RfidChipModel))
            {
                if (!lookup.ContainsKey(mdidAndTmn))
                {
                    lookup.Add(mdidAndTmn, chip);
                }
            }
        }

        #region Pre-Defined instances

        /// <summary>
        /// Each property returns the instance created during static initialization, so repeated
        /// calls give the same object.
        /// </summary>
        public static RfidChipModel Default96bit { get { return default96bit; } }
        public static RfidChipModel Default224bit { get { return default224bit; } }
        public static RfidChipModel Monza3 { get { return monza3; } }
        public static RfidChipModel Monza4D { get { return monza4d; } }
        public static RfidChipModel Monza4E { get { return monza4e; } }
        public static RfidChipModel Monza4QT { get { return monza4qt; } }
        public static RfidChipModel Monza5 { get { return monza5; } }
        public static RfidChipModel Monza6 { get { return monza6; } }
        public static RfidChipModel Monza6R_P { get { return monza6R_P; } }
        public static RfidChipModel Higgs3 { get { return higgs3; } }
        public static RfidChipModel Higgs4 { get { return higgs4; } }
        public static RfidChipModel HiggsEC { get { return higgsEC; } }
        public static RfidChipModel G2IL { get { return g2il; } }
        public static RfidChipModel G2IL_Plus { get { return g2ilplus; } }
        public static RfidChipModel G2XM { get { return g2xm; } }
        public static RfidChipModel G2XL { get { return g2xl; } }
        public static RfidChipModel G2IM { get { return g2im; } }
        public static RfidChipModel G2IM_Plus { get { return g2implus; } }
        #endregion
    }
}
