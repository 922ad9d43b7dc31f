/*
 * Holds one printer's configuration: language, resolution, bitmap and template flags, default
 * speed, contrast and offsets, a directory, file search patterns and a list of BthInfo identities
 * to match. It is built either from typed constructor arguments or from a string-keyed dictionary
 * whose values arrive as strings and are parsed. PrintLabelSettings carries the options for one
 * print job. Its Check methods merge a PrinterSetting into those options and fill in the label
 * size from the design page when none was given.
 */
using System;
using System.Collections.Generic;

namespace Alnotor.Printing.Labels
{
    public class PrinterSetting
    {
        /// <summary>
        /// Backing field for Directory. A null or empty value makes Directory fall back to Name.
        /// </summary>
        private string directory;
        /// <summary>
        /// Filled only by the dictionary constructor from "bthinfo" entries. Otherwise it stays
        /// null, and CheckBthInfo then returns false.
        /// </summary>
        private List<BthInfo> _bthInfos;

        /// <summary>
        /// Root of the typed constructor chain: every other typed constructor reaches it, so they
        /// share these defaults. The dictionary constructor does not chain and sets the same
        /// defaults itself.
        /// </summary>
        public PrinterSetting(PrinterLanguageType languageType, DpiScale dpi)
        {
            LanguageType = languageType;
            Dpi = dpi;
            IsHexBitmapPrint = false;
            UseTemplate = true;
            UseSpeedAndContinuousLabel = true;
        }

        public PrinterSetting(string name, PrinterLanguageType languageType, DpiScale dpi)
            : this(languageType, dpi)
        {
            Name = name;
        }

        public PrinterSetting(float dpiX, float dpiY, PrinterLanguageType languageType)
            : this(languageType, new DpiScale(dpiX, dpiY))
        {
        }

        public PrinterSetting(
            string name,
            float dpiX,
            float dpiY,
            PrinterLanguageType languageType)
            : this(dpiX, dpiY, languageType)
        {
            Name = name;
        }

        /// <summary>
        /// Runs after the chained defaults, so these explicit flags replace them.
        /// </summary>
        public PrinterSetting(float dpiX, float dpiY, PrinterLanguageType languageType, bool isHexBitmapPrint, bool useTemplate, bool zipBitmap)
            : this(dpiX, dpiY, languageType)
        {
            IsHexBitmapPrint = isHexBitmapPrint;
            ZipBitmap = zipBitmap;
            UseTemplate = useTemplate;
        }

        public PrinterSetting(
            string name,
            float dpiX,
            float dpiY,
            PrinterLanguageType languageType,
            bool isHexBitmapPrint,
            bool useTemplate,
            bool zipBitmap)
            : this(dpiX, dpiY, languageType, isHexBitmapPrint, useTemplate, zipBitmap)
        {
            Name = name;
        }

        /// <summary>
        /// IsHexBitmapPrint, ZipBitmap and UseTemplate keep the chained defaults here.
        /// </summary>
        public PrinterSetting(
            string name,
            float dpiX,
            float dpiY,
            PrinterLanguageType languageType,
            bool useSpeedAndContinuousLabel) : 
            this(dpiX, dpiY, languageType)
        {
            Name = name;
            UseSpeedAndContinuousLabel = useSpeedAndContinuousLabel;
        }

        public PrinterLanguageType LanguageType { get; set; }
        public DpiScale Dpi { get; set; }
        public bool IsHexBitmapPrint { get; set; }
        public bool ZipBitmap { get; set; }
        public bool UseTemplate { get; set; }
        public double? Speed { get; set; }
        public int? Contrast { get; set; }
        public int? LabelTop { get; set; }
        public int? LabelLeft { get; set; }

        public string Name { get; set; }
        public string Directory
        {
            // Example: with no directory set and Name "P1", Directory returns "P1". Setting it
            // back to "" restores that fallback.
            get { return string.IsNullOrEmpty(directory) ? Name : directory; }
            set { directory = value; }
        }
        public string SearchPattern { get; set; }
        public string[] SearchPatterns { get; set; }
        public bool UseSpeedAndContinuousLabel { get; set; }
        public int? MaxWidthMM { get; set; }
        public bool IsColumnFormat { get; set; }

        /// <summary>
        /// Splits on '|' and trims each part, so "*.zpl | *.prn" gives {"*.zpl", "*.prn"}. A null
        /// or empty pattern, or one with no '|', leaves SearchPatterns unchanged and the single
        /// value only in SearchPattern.
        /// </summary>
        private void CheckSearchPatterns()
        {
            if (string.IsNullOrEmpty(SearchPattern))
            {
                return;
            }
            var arr = SearchPattern.Split('|');
            if (arr.Length == 1)
            {
                return;
            }
            for (var i = 0; i < arr.Length; i++)
            {
                arr[i] = arr[i].Trim();
            }
            SearchPatterns = arr;
        }

        /// <summary>
        /// One identity that CheckBthInfo accepts. Any field whose key is missing from its source
        /// dictionary stays 0.
        /// </summary>
        internal class BthInfo
        {
            internal uint MajorClass { get; set; }
            internal byte Version { get; set; }
            internal ushort Subversion { get; set; }
            internal ushort Manufacturer { get; set; }
        }

        /// <summary>
        /// Returns true at the first matching entry. MajorClass, Manufacturer and Subversion must
        /// be equal. Version is compared only when the stored value is nonzero, so a stored 0
        /// accepts any version; for example, stored Version 0 matches version 5.
        /// </summary>
        public bool CheckBthInfo(uint majorClass, byte version, ushort subversion, ushort manufacturer)
        {
            if (_bthInfos != null)
            {
                foreach (BthInfo bthInfo in _bthInfos)
                {
                    uint majorClassDesired = bthInfo.MajorClass;
                    ushort subversionDesired = bthInfo.Subversion;
                    ushort manufacturerDesired = bthInfo.Manufacturer;
                    bool isCorrect = (majorClass == majorClassDesired) && 
                        (manufacturer == manufacturerDesired) &&
                        (subversion == subversionDesired);
                    if (isCorrect && bthInfo.Version != 0)
                        isCorrect = (version == bthInfo.Version);
                    if (isCorrect)
                        return isCorrect;
                }
            }
            return false;
        }

        /// <summary>
        /// Keys match regardless of case, and unknown keys are ignored. Each value is cast to
        /// string and then parsed, so a non-string value throws InvalidCastException. An
        /// out-of-range value such as version "300" throws OverflowException from Byte.Parse.
        /// </summary>
        private BthInfo LoadBthInfo(Dictionary<string, object> dict)
        {
            BthInfo bthInfo = new BthInfo();
            foreach (KeyValuePair<string, object> kv1 in dict)
            {
                switch (kv1.Key.ToLower())
                {
                    case "majorclass":
                        bthInfo.MajorClass = UInt32.Parse((string)kv1.Value);
                        break;
                    case "version":
                        bthInfo.Version = Byte.Parse((string)kv1.Value);
                        break;
                    case "subversion":
                        bthInfo.Subversion = UInt16.Parse((string)kv1.Value);
                        break;
                    case "manufacturer":
                        bthInfo.Manufacturer = UInt16.Parse((string)kv1.Value);
                        break;
                }
            }
            return bthInfo;
        }

        /// <summary>
        /// Accepts a list of dictionaries, a list of objects that are each cast to a dictionary, or
        /// a single dictionary. Entries are appended, so keys such as "BthInfo" and "bthinfo" in
        /// the same source both add to the list.
        /// </summary>
        private void LoadBthInfo(KeyValuePair<string, object> kv)
        {
            if (_bthInfos == null)
                _bthInfos = new List<BthInfo>();
            if (kv.Value is List<Dictionary<string, object>>)
            {
                foreach (var dict in kv.Value as List<Dictionary<string, object>>)
                {
                    _bthInfos.Add(LoadBthInfo(dict));
                }
            }
            else if (kv.Value is List<object>)
            {
                foreach (var dict in kv.Value as List<object>)
                {
                    _bthInfos.Add(LoadBthInfo((Dictionary<string, object>)dict));
                }
            }
            else
            {
                _bthInfos.Add(LoadBthInfo(kv.Value as Dictionary<string, object>));
            }
        }

        /// <summary>
        /// Sets the defaults itself before the loop, so keys present in the dictionary override
        /// them. Keys match regardless of case and unknown keys are skipped. Every value is cast to
        /// string, and a parse failure throws out of the constructor.
        /// </summary>
        public PrinterSetting(Dictionary<string, object> dict)
        {
            float? dpiX = null;
            float? dpiY = null;
            IsHexBitmapPrint = false;
            UseTemplate = true;
            UseSpeedAndContinuousLabel = true;
            foreach (var kv in dict)
            {
                switch (kv.Key.ToLower())
                {
                    case "name":
                        Name = (string)kv.Value;
                        break;
                    case "language":
                        // The enum name is matched ignoring case. An unrecognised name makes
                        // Enum.Parse throw ArgumentException.
                        LanguageType = (PrinterLanguageType)Enum.Parse(typeof(PrinterLanguageType), (string)kv.Value, true);
                        break;
                    case "hdpi":
                        dpiX = float.Parse((string)kv.Value);
                        break;
                    case "vdpi":
                        dpiY = float.Parse((string)kv.Value);
                        break;
                    case "directory":
                        Directory = (string)kv.Value;
                        break;
                    case "speed":
                        Speed = double.Parse((string)kv.Value);
                        break;
                    case "contrast":
                        Contrast = int.Parse((string)kv.Value);
                        break;
                    case "labeltop":
                        LabelTop = int.Parse((string)kv.Value);
                        break;
                    case "labelleft":
                        LabelLeft = int.Parse((string)kv.Value);
                        break;
                    case "usetemplate":
                        UseTemplate = bool.Parse((string)kv.Value);
                        break;
                    case "ishexbitmapprint":
                        IsHexBitmapPrint = bool.Parse((string)kv.Value);
                        break;
                    case "zipbitmap":
                        ZipBitmap = bool.Parse((string)kv.Value);
                        break;
                    case "searchpattern":
                        SearchPattern = (string)kv.Value;
                        break;
                    case "usespeedandcontinuouslabel":
                        UseSpeedAndContinuousLabel = bool.Parse((string)kv.Value);
                        break;
                    case "bthinfo":
                        LoadBthInfo(kv);
                        break;
                    case "maxwidthmm":
                        MaxWidthMM = int.Parse((string)kv.Value);
                        break;
                    case "iscolumnformat":
                        IsColumnFormat = bool.Parse((string)kv.Value);
                        break;
                }
            }
            // Dpi is set only when both hdpi and vdpi were given. Otherwise it stays null, and
            // PrintLabelSettings.Check cannot take a resolution from this setting.
            if (dpiX != null && dpiY != null)
            {
                Dpi = new DpiScale((float)dpiX, (float)dpiY);
            }
            // Runs after the loop, so the pattern is split whatever position the searchpattern key
            // had.
            CheckSearchPatterns();
        }
    }

    /// <summary>
    /// Options for one print job, with GapLength and Count defaulting to 1. The nullable members
    /// mean "not chosen yet", which Check(PrinterSetting) uses to decide what to take from the
    /// printer.
    /// </summary>
    public class PrintLabelSettings
    {
        public PrintLabelSettings()
        {
            GapLength = 1;
            Count = 1;
            IsContinuousLabel = false;
            IsHexBitmapPrint = false;
            UseTemplate = true;
            UseSpeedAndContinuousLabel = true;
        }

        public PrinterLanguageType? LanguageType { get; set; }
        public DpiScale Dpi { get; set; }
        public double? Speed { get; set; }
        public int? Contrast { get; set; }
        public int GapLength { get; set; }
        public bool IsBlackMark { get; set; }
        public System.Drawing.Size? SizeLabel { get; set; }
        public bool InvertLabel { get; set; }
        public int? Angle { get; set; }
        public int Count { get; set; }
        public bool IsContinuousLabel { get; set; }
        public int? LabelTop { get; set; }
        public int? LabelLeft { get; set; }
        public bool? PageAutoResize { get; set; }
        public bool IsHexBitmapPrint { get; set; }
        public bool ZipBitmap { get; set; }
        public bool UseTemplate { get; set; }
        public bool UseSpeedAndContinuousLabel { get; set; }
        public int? MaxWidthMM { get; set; }
        public bool IsColumnFormat { get; set; }

        /// <summary>
        /// Nullable values keep the job's own setting and take the printer's only when unset. The
        /// five boolean flags (IsHexBitmapPrint, ZipBitmap, UseTemplate,
        /// UseSpeedAndContinuousLabel, IsColumnFormat) are always copied from the printer,
        /// replacing the job's values.
        /// </summary>
        public void Check(PrinterSetting ps)
        {
            if (LanguageType == null)
            {
                LanguageType = ps.LanguageType;
            }
            if (Dpi == null)
            {
                Dpi = ps.Dpi;
            }
            IsHexBitmapPrint = ps.IsHexBitmapPrint;
            ZipBitmap = ps.ZipBitmap;
            UseTemplate = ps.UseTemplate;
            UseSpeedAndContinuousLabel = ps.UseSpeedAndContinuousLabel;
            if (Speed == null)
            {
                Speed = ps.Speed;
            }
            if (Contrast == null)
            {
                Contrast = ps.Contrast;
            }
            if (LabelTop == null)
            {
                LabelTop = ps.LabelTop;
            }
            if (LabelLeft == null)
            {
                LabelLeft = ps.LabelLeft;
            }
            // A printer MaxWidthMM replaces the job's value and narrows a wider SizeLabel, which
            // is compared in millimetres. For example, 120x80 with a cap of 104 becomes 104x80,
            // keeping the height.
            if (ps.MaxWidthMM != null)
            {
                MaxWidthMM = ps.MaxWidthMM;
                if(SizeLabel != null && SizeLabel.Value.Width > MaxWidthMM)
                    SizeLabel = new System.Drawing.Size((int)MaxWidthMM, SizeLabel.Value.Height);
            }
            IsColumnFormat = ps.IsColumnFormat;
        }

        /// <summary>
        /// Runs only when no SizeLabel was given. It derives the size from the design page's paper.
        /// </summary>
        public void Check(DesignPageInfo designPageInfo)
        {
            if (SizeLabel == null)
            {
                Reporting.PaperSizeInfo paperSizeInfo = designPageInfo.PrintingPageInfo.PaperSize;
                // Paper sizes are hundredths of an inch converted to millimetres and rounded up:
                // 400 gives 101.6, so 102. When set, MaxWidthMM replaces the paper width outright.
                int paperWidth = MaxWidthMM.HasValue
                    ? MaxWidthMM.Value
                    : (int)System.Math.Ceiling(paperSizeInfo.PaperWidth * 25.4F / 100F);
                SizeLabel = new System.Drawing.Size(
                    paperWidth,
                    (int)System.Math.Ceiling(paperSizeInfo.PaperHeight * 25.4F / 100F));
                // At 90 or 270 degrees width and height are swapped, so 102x152 becomes 152x102.
                // Other angles keep the paper orientation.
                int angle = Angle != null ? (int)Angle : 0;
                if (angle == 90 || angle == 270)
                    SizeLabel = new System.Drawing.Size(SizeLabel.Value.Height, SizeLabel.Value.Width);
            }
        }
    }
}
