/*
 * Tests how printer settings are read from loose dictionaries, how a print job's settings are
 * reconciled with a printer or a design page, and what command streams the label page renderer
 * writes for each printer language. Render draws one black box on a small source page and renders
 * it, ReadImage parses the bitmap back out of the stream for the given language, and AssertImage
 * compares every dot with BoxDot. The rendering tests vary only the job settings passed to Render,
 * then check the command text, the decoded image, or both.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Alnotor.Printing.Labels;
using Xunit;

namespace Tests
{
    public class PrintingLabelsTests
    {
        /// <summary>
        /// Latin-1 maps each byte 0 to 255 to one char and back, so binary bitmap data can be
        /// searched and sliced as a string without loss, and string and byte positions stay equal.
        /// </summary>
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        [Fact]
        public void PrinterSettingFromDictionaryWithEachBthinfoForm()
        {
            // Builds one bthinfo entry; manufacturer is always 10, so the three entries differ
            // only in class, version and subversion.
            Func<string, string, string, Dictionary<string, object>> bth = (cls, ver, sub) => new Dictionary<string, object>
                { { "MajorClass", cls }, { "Version", ver }, { "SubVersion", sub }, { "manufacturer", "10" } };
            // Keys come in mixed case, and bthinfo comes under three spellings as a typed list, an
            // object list and a single dictionary; the checks below expect all three entries to be
            // kept.
            var ps = new PrinterSetting(new Dictionary<string, object>
            {
                { "Name", "P1" }, { "language", "tspl" }, { "hdpi", "203" }, { "VDPI", "300" }, { "speed", "2.5" }, { "contrast", "8" },
                { "labeltop", "2" }, { "labelleft", "3" }, { "usetemplate", "false" }, { "ishexbitmapprint", "true" }, { "zipbitmap", "true" },
                { "searchpattern", "Zebra* | TSC*" }, { "maxwidthmm", "58" }, { "iscolumnformat", "true" }, { "usespeedandcontinuouslabel", "false" },
                { "bthinfo", new List<Dictionary<string, object>> { bth("1536", "0", "1") } },
                { "BthInfo", new List<object> { bth("1664", "3", "2") } },
                { "BTHINFO", bth("1792", "0", "3") },
            });
            Assert.Equal(PrinterLanguageType.TSPL, ps.LanguageType);
            Assert.Equal(new[] { 203f, 300f }, new[] { ps.Dpi.DpiX, ps.Dpi.DpiY });
            Assert.Equal(2.5, ps.Speed);
            Assert.Equal(new int?[] { 8, 2, 3, 58 }, new[] { ps.Contrast, ps.LabelTop, ps.LabelLeft, ps.MaxWidthMM });
            Assert.Equal(new[] { false, true, true, true, false }, new[] { ps.UseTemplate, ps.IsHexBitmapPrint, ps.ZipBitmap, ps.IsColumnFormat, ps.UseSpeedAndContinuousLabel });
            Assert.Equal(new[] { "Zebra*", "TSC*" }, ps.SearchPatterns);
            // No directory key was given, so Directory takes the Name value.
            Assert.Equal("P1", ps.Directory);

            // Version 7 matches an entry with version 0 and 4 fails against version 3, so version
            // 0 in an entry accepts any version; manufacturer 11 fails against 10, and a setting
            // without bthinfo matches nothing.
            Assert.True(ps.CheckBthInfo(1536, 7, 1, 10));
            Assert.True(ps.CheckBthInfo(1664, 3, 2, 10));
            Assert.False(ps.CheckBthInfo(1664, 4, 2, 10));
            Assert.True(ps.CheckBthInfo(1792, 9, 3, 10));
            Assert.False(ps.CheckBthInfo(1792, 9, 3, 11));
            Assert.False(new PrinterSetting(PrinterLanguageType.ZPL, new DpiScale(203, 203)).CheckBthInfo(1536, 0, 1, 10));
        }

        [Fact]
        public void DictionaryRulesForPatternsDpiAndBadValues()
        {
            // 'Only*' has no '|' and yields null SearchPatterns, unlike the split list in the test
            // above; hdpi without VDPI yields no Dpi at all, and the unknown key is ignored.
            var ps = new PrinterSetting(new Dictionary<string, object> { { "searchpattern", "Only*" }, { "hdpi", "203" }, { "directory", "D" }, { "unknown", 5 } });
            Assert.Null(ps.SearchPatterns);
            Assert.Null(ps.Dpi);
            Assert.Equal("D", ps.Directory);
            Assert.True(ps.UseSpeedAndContinuousLabel);
            // Values are parsed, not skipped: a speed that is not a number and a language name the
            // enum does not know both throw.
            Assert.Throws<FormatException>(() => new PrinterSetting(new Dictionary<string, object> { { "speed", "fast" } }));
            Assert.Throws<ArgumentException>(() => new PrinterSetting(new Dictionary<string, object> { { "language", "PCL" } }));
        }

        [Fact]
        public void JobSettingsCheckedAgainstPrinter()
        {
            var ps = new PrinterSetting("P", 300, 300, PrinterLanguageType.ZPL, true, false, true) { Speed = 4, Contrast = 20, LabelTop = 1, LabelLeft = 2, MaxWidthMM = 60, IsColumnFormat = true };
            var job = new PrintLabelSettings { Speed = 2, SizeLabel = new Size(100, 40) };
            // Check fills what the job left unset from the printer (language, the same Dpi
            // instance, contrast, flags), keeps the job's own speed 2 over the printer's 4, and
            // clips the width to MaxWidthMM: 100 x 40 becomes 60 x 40.
            job.Check(ps);
            Assert.Equal(PrinterLanguageType.ZPL, job.LanguageType);
            Assert.Same(ps.Dpi, job.Dpi);
            Assert.Equal(2, job.Speed);
            Assert.Equal(20, job.Contrast);
            Assert.Equal(new Size(60, 40), job.SizeLabel);
            Assert.Equal(new[] { true, true, false, true }, new[] { job.IsHexBitmapPrint, job.ZipBitmap, job.UseTemplate, job.IsColumnFormat });

            // A job that already names its language and Dpi keeps both against a ZPL 300 dpi
            // printer, but takes UseSpeedAndContinuousLabel false from it.
            var job2 = new PrintLabelSettings { LanguageType = PrinterLanguageType.DPL, Dpi = new DpiScale(203, 203) };
            job2.Check(new PrinterSetting("P", 300, 300, PrinterLanguageType.ZPL, false));
            Assert.Equal(PrinterLanguageType.DPL, job2.LanguageType);
            Assert.Equal(203f, job2.Dpi.DpiX);
            Assert.False(job2.UseSpeedAndContinuousLabel);
        }

        /// <summary>
        /// Wraps a paper size in the nesting that Check reads; 400 x 200 read as hundredths of an
        /// inch is 101.6 x 50.8 mm, which matches the expected 102 x 51.
        /// </summary>
        private static DesignPageInfo Paper(int width, int height)
        {
            return new DesignPageInfo { PrintingPageInfo = new PrintingPageInfo { PaperSize = new Alnotor.Reporting.PaperSizeInfo { PaperWidth = width, PaperHeight = height } } };
        }

        [Fact]
        public void JobSizeFromDesignPage()
        {
            var job = new PrintLabelSettings();
            job.Check(Paper(400, 200));
            Assert.Equal(new Size(102, 51), job.SizeLabel);
            // Once SizeLabel is set, a later page with a smaller paper size no longer replaces it.
            job.Check(Paper(100, 100));
            Assert.Equal(new Size(102, 51), job.SizeLabel);
            // Angle 90 swaps width and height to 51 x 102; MaxWidthMM 58 cuts the width from 102
            // to 58.
            job = new PrintLabelSettings { Angle = 90 };
            job.Check(Paper(400, 200));
            Assert.Equal(new Size(51, 102), job.SizeLabel);
            job = new PrintLabelSettings { MaxWidthMM = 58 };
            job.Check(Paper(400, 200));
            Assert.Equal(new Size(58, 51), job.SizeLabel);
        }

        /// <summary>
        /// A 80x40 source page at 100 dpi printed at 200 dpi (160x80 dots) with a black box at
        /// dots 20..59 x 10..29.
        /// </summary>
        private static byte[] Render(PrinterLanguageType language, PrintLabelSettings job)
        {
            // Defaults only fill what the caller left null, so a test can still pass its own Dpi
            // or label size.
            job.Dpi = job.Dpi ?? new DpiScale(200, 200);
            job.SizeLabel = job.SizeLabel ?? new Size(20, 10);
            // Source at 100 dpi and printer at 200 dpi make each source point 2 x 2 dots, so 80 x
            // 40 points become 160 x 80 dots, 20 bytes a row.
            var page = ImgPrintingGraphicsCommon.FromSizeInSourcePoints(new Size(80, 40), job, new DpiScale(100, 100), language);
            page.BeginPage();
            // In source points x runs 10 to 29 and y 5 to 14; doubled, these are the dots 20 to 59
            // and 10 to 29 that BoxDot tests for.
            page.Graphics.FillRectangle(Brushes.Black, 10, 5, 20, 10);
            var output = new MemoryStream();
            page.FinishAndRenderPage(output);
            return output.ToArray();
        }

        private static bool BoxDot(int x, int y)
        {
            return x >= 20 && x < 60 && y >= 10 && y < 30;
        }

        /// <summary>
        /// Dots are packed eight to a byte, most significant bit first, with a set bit meaning
        /// print; dot x=20 of row 10 is byte 10 * 20 + 2 under mask 0x80 &gt;&gt; 4 = 0x08. The
        /// length is checked first so a wrongly sized buffer fails before any index runs out of
        /// range.
        /// </summary>
        private static void AssertImage(int widthBytes, int height, byte[] dots, Func<int, int, bool> expected)
        {
            Assert.Equal(widthBytes * height, dots.Length);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < widthBytes * 8; x++)
                    Assert.True(expected(x, y) == ((dots[y * widthBytes + x / 8] & (0x80 >> (x % 8))) != 0), "dot " + x + "," + y);
        }

        /// <summary>
        /// Parses count fields from start and ignores the rest; a trailing 'D' is trimmed because
        /// TPCL writes values such as 0000D.
        /// </summary>
        private static int[] Numbers(string text, int start, char separator, int count)
        {
            return text.Substring(start).Split(separator).Take(count).Select(s => int.Parse(s.TrimEnd('D'))).ToArray();
        }

        private static byte[] Bytes(string text, int start, int count)
        {
            return Latin1.GetBytes(text.Substring(start, count));
        }

        private static byte[] FromHex(string hex)
        {
            // Two hex digits per byte, so 'FF00' gives 0xFF, 0x00.
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }

        private static byte[] Inverted(byte[] data)
        {
            // TSPL bitmaps have the opposite polarity, a clear bit printing, so ReadImage flips
            // them into the form AssertImage expects.
            return data.Select(b => (byte)~b).ToArray();
        }

        /// <summary>
        /// Reads the page image back out of a command stream: bytes a row, rows, dots to print as set bits.
        /// </summary>
        private static Tuple<int, int, byte[]> ReadImage(PrinterLanguageType language, byte[] output)
        {
            string s = Latin1.GetString(output);
            int at, w, h;
            switch (language)
            {
                case PrinterLanguageType.ZPL:
                    // Fields are ^GF form,total bytes,total bytes,bytes a row,data:
                    // ^GFA,1600,1600,20 gives 20 bytes a row and 1600 / 20 = 80 rows; at + 2 skips
                    // the form letter and its comma.
                    at = s.IndexOf("^GF") + 3;
                    int[] gf = Numbers(s, at + 2, ',', 3);
                    at = IndexAfterCommas(s, at, 4);
                    byte[] data;
                    char form = s[s.IndexOf("^GF") + 3];
                    // Form B carries raw bytes; otherwise the data is either :Z64: compressed or
                    // plain hex, two chars per byte.
                    if (form == 'B')
                        data = Bytes(s, at, gf[0]);
                    else if (s.Substring(at).StartsWith(":Z64:"))
                    {
                        // The base64 runs to the next ':'; decoded, it is zlib data whose 2-byte
                        // header and 4-byte Adler-32 trailer DeflateStream cannot read, so both
                        // are cut off.
                        string b64 = s.Substring(at + 5, s.IndexOf(':', at + 5) - at - 5);
                        var zlib = Convert.FromBase64String(b64);
                        var inflated = new MemoryStream();
                        using (var deflate = new DeflateStream(new MemoryStream(zlib, 2, zlib.Length - 6), CompressionMode.Decompress))
                            deflate.CopyTo(inflated);
                        data = inflated.ToArray();
                    }
                    else
                        data = FromHex(s.Substring(at, gf[0] * 2));
                    return Tuple.Create(gf[2], gf[0] / gf[2], data);
                case PrinterLanguageType.CPCL:
                    // Only one of EG (hex) or CG (binary) is present; the other IndexOf gives -1,
                    // so Max picks the found one, and + 5 skips CR, LF and the three-char command.
                    // Width bytes, height, x and y follow before the data.
                    at = Math.Max(s.IndexOf("\r\nEG "), s.IndexOf("\r\nCG ")) + 5;
                    int[] g = Numbers(s, at, ' ', 2);
                    int dataAt = IndexAfter(s, at, ' ', 4);
                    return Tuple.Create(g[0], g[1], s[at - 3] == 'E' ? FromHex(s.Substring(dataAt, g[0] * g[1] * 2)) : Bytes(s, dataAt, g[0] * g[1]));
                case PrinterLanguageType.TSPL:
                    // BITMAP x,y,bytes a row,rows,mode,data: the data starts after the fifth
                    // comma.
                    at = s.IndexOf("BITMAP ") + 7;
                    int[] t = Numbers(s, at, ',', 4);
                    return Tuple.Create(t[2], t[3], Inverted(Bytes(s, IndexAfterCommas(s, at, 5), t[2] * t[3])));
                case PrinterLanguageType.EZPL:
                    // The Q line holds bytes a row third and rows fourth; parsing is limited to
                    // that line so the last number does not run into the raw data after its CRLF.
                    at = s.IndexOf("\r\nQ") + 3;
                    int lineEnd = s.IndexOf("\r\n", at);
                    int[] q = Numbers(s.Substring(0, lineEnd), at, ',', 4);
                    return Tuple.Create(q[2], q[3], Bytes(s, lineEnd + 2, q[2] * q[3]));
                case PrinterLanguageType.TPCL:
                    // SG;x,y,width,height,mode,data with width in dots, so 0160 gives 160 / 8 = 20
                    // bytes. Mode 1 is raw bytes; otherwise each byte is two chars, high nibble
                    // first, each stored as an offset from '0'.
                    at = s.IndexOf("SG;") + 3;
                    int[] sg = Numbers(s, at, ',', 5);
                    w = sg[2] / 8;
                    h = sg[3];
                    dataAt = IndexAfterCommas(s, at, 5);
                    if (sg[4] == 1)
                        return Tuple.Create(w, h, Bytes(s, dataAt, w * h));
                    return Tuple.Create(w, h, Enumerable.Range(0, w * h).Select(i => (byte)(((s[dataAt + 2 * i] - 0x30) << 4) | (s[dataAt + 2 * i + 1] - 0x30))).ToArray());
                case PrinterLanguageType.DPL:
                    // After the IDF header, each CR-terminated line is one row in hex, up to the
                    // FFFF end line.
                    var rows = s.Substring(s.IndexOf("\u0002IDF")).Split('\r').Skip(1).TakeWhile(r => r != "FFFF").ToList();
                    // Each row starts with 80 and its data length in two hex digits: a 44-char row
                    // holds 44 / 2 - 2 = 20 bytes, so it starts with 8014, and its data begins at
                    // char 4.
                    Assert.All(rows, r => Assert.StartsWith("80" + (r.Length / 2 - 2).ToString("X2"), r));
                    return Tuple.Create(rows[0].Length / 2 - 2, rows.Count, rows.SelectMany(r => FromHex(r.Substring(4))).ToArray());
                default:
                    // GS v 0 with mode 0, then bytes a row and rows as little-endian 16-bit
                    // values, then the raw rows; reading output directly works because Latin-1
                    // keeps byte and char positions equal.
                    at = s.IndexOf("\u001Dv0\0") + 4;
                    w = output[at] | output[at + 1] << 8;
                    h = output[at + 2] | output[at + 3] << 8;
                    return Tuple.Create(w, h, Bytes(s, at + 4, w * h));
            }
        }

        private static int IndexAfterCommas(string s, int start, int commas)
        {
            return IndexAfter(s, start, ',', commas);
        }

        /// <summary>
        /// Returns the index just past the count-th occurrence of c; in '^GFA,1,1,20,xx' from the
        /// 'A', four commas end at the first 'x'.
        /// </summary>
        private static int IndexAfter(string s, int start, char c, int count)
        {
            int at = start;
            for (int i = 0; i < count; i++)
                at = s.IndexOf(c, at) + 1;
            return at;
        }

        [Theory]
        [InlineData(PrinterLanguageType.ZPL)]
        [InlineData(PrinterLanguageType.CPCL)]
        [InlineData(PrinterLanguageType.TSPL)]
        [InlineData(PrinterLanguageType.EscPos)]
        [InlineData(PrinterLanguageType.EZPL)]
        [InlineData(PrinterLanguageType.TPCL)]
        [InlineData(PrinterLanguageType.DPL)]
        public void PageImageReadBackFromEachLanguage(PrinterLanguageType language)
        {
            // Every language must decode to the same 20-byte by 80-row image with only the box
            // set.
            var image = ReadImage(language, Render(language, new PrintLabelSettings()));
            Assert.Equal(20, image.Item1);
            Assert.Equal(80, image.Item2);
            AssertImage(20, 80, image.Item3, BoxDot);
        }

        [Fact]
        public void RotatedPageAndLeftOffset()
        {
            // LabelLeft 2 mm at 200 dpi is 15.75 dots, and the stream places the field at 16; the
            // turned image is 80 dots (10 bytes) wide and 160 rows tall.
            byte[] output = Render(PrinterLanguageType.ZPL, new PrintLabelSettings { Angle = 90, LabelLeft = 2 });
            var image = ReadImage(PrinterLanguageType.ZPL, output);
            Assert.Contains("^FO16,0^GF", Latin1.GetString(output));
            // A quarter turn clockwise: dot (x, y) of the page lands at (79 - y, x).
            AssertImage(10, 160, image.Item3, (x, y) => BoxDot(y, 79 - x));
            var same = new Bitmap(4, 4);
            // A 45-degree angle hands back the very same bitmap instance.
            Assert.Same(same, ImgPrintingGraphicsCommon.RotateBitmap(same, 45));
        }

        [Fact]
        public void WidthLimitRoundsToWholeBytes()
        {
            var job = new PrintLabelSettings { Dpi = new DpiScale(203, 203), MaxWidthMM = 10, SizeLabel = new Size(10, 10) };
            var page = ImgPrintingGraphicsCommon.FromSizeInSourcePoints(new Size(200, 100), job, new DpiScale(100, 100), PrinterLanguageType.TSPL);
            page.BeginPage();
            var output = new MemoryStream();
            page.FinishAndRenderPage(output);
            // 10 mm at 203 dpi is 80 dots, cut down to a multiple of 8.
            Assert.Equal(10, ReadImage(PrinterLanguageType.TSPL, output.ToArray()).Item1);
        }

        [Fact]
        public void CopiesInEachLanguage()
        {
            // Where each language writes the copy count 3; TPCL and DPL pad it to four digits.
            var expected = new Dictionary<PrinterLanguageType, string>
            {
                { PrinterLanguageType.ZPL, "^PQ3\r\n^XZ" }, { PrinterLanguageType.CPCL, "! 0 200 200 79 3\r\n" }, { PrinterLanguageType.TSPL, "PRINT 3\r\n" },
                { PrinterLanguageType.EZPL, "^P3\r\n^L\r\n" }, { PrinterLanguageType.TPCL, "XS;I,0003,0002C3000\n\0" }, { PrinterLanguageType.DPL, "Q0003\rE\r" },
            };
            foreach (var pair in expected)
                Assert.Contains(pair.Value, Latin1.GetString(Render(pair.Key, new PrintLabelSettings { Count = 3 })));
            // ESC/POS has no count field here: the image command repeats once per copy, so
            // splitting on GS v 0 gives 3 + 1 pieces.
            string escPos = Latin1.GetString(Render(PrinterLanguageType.EscPos, new PrintLabelSettings { Count = 3 }));
            Assert.Equal(3, escPos.Split(new[] { "\u001Dv0" }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void SpeedAndMediaOnlyWhileAllowed()
        {
            // Speed 4, contrast 9, gap 3, top 1 and inverted output stay fixed; only the
            // permission, continuous and black-mark flags vary.
            Func<PrinterLanguageType, bool, bool, bool, string> render = (language, allowed, continuous, mark) => Latin1.GetString(Render(language,
                new PrintLabelSettings { UseSpeedAndContinuousLabel = allowed, IsContinuousLabel = continuous, IsBlackMark = mark, Speed = 4, Contrast = 9, GapLength = 3, LabelTop = 1, InvertLabel = true }));
            // Allowed with gap media, ZPL gets ^MNY, speed ^PR4, darkness ~SD09 padded to two
            // digits, the 1 mm top as ^LT8, and ^POI.
            string zpl = render(PrinterLanguageType.ZPL, true, false, false);
            Assert.Contains("^MNY", zpl);
            Assert.Contains("^PR4", zpl);
            Assert.Contains("~SD09", zpl);
            Assert.Contains("^LT8", zpl);
            Assert.Contains("^POI", zpl);
            Assert.Contains("^MNN", render(PrinterLanguageType.ZPL, true, true, false));
            Assert.Contains("^MNM", render(PrinterLanguageType.ZPL, true, false, true));
            // With the permission off, the media and speed commands disappear but contrast is
            // still sent.
            zpl = render(PrinterLanguageType.ZPL, false, true, false);
            Assert.DoesNotContain("^MN", zpl);
            Assert.DoesNotContain("^PR", zpl);
            Assert.Contains("~SD09", zpl);

            Assert.Contains("GAP 3 mm,0 mm\r\nSPEED 4\r\nDENSITY 9\r\nDIRECTION 1\r\nSHIFT 8\r\n", render(PrinterLanguageType.TSPL, true, false, false));
            Assert.Contains("BLINE 3 mm,0 mm", render(PrinterLanguageType.TSPL, true, false, true));
            // TSPL marks continuous media with a zero gap and black-mark media with BLINE instead
            // of GAP.
            Assert.Contains("GAP 0,0", render(PrinterLanguageType.TSPL, true, true, false));
            Assert.DoesNotContain("SPEED", render(PrinterLanguageType.TSPL, false, false, false));
            // CPCL continuous media is JOURNAL with no FORM; black-mark media adds BAR-SENSE.
            Assert.Contains("CONTRAST 3\r\nSPEED 4\r\nJOURNAL\r\n", render(PrinterLanguageType.CPCL, true, true, false));
            Assert.DoesNotContain("FORM", render(PrinterLanguageType.CPCL, true, true, false));
            Assert.Contains("BAR-SENSE", render(PrinterLanguageType.CPCL, true, false, true));
            // ^Q carries the 10 mm label height and 3 mm gap, ^W the 20 mm width, both from
            // Render's default 20 x 10 label.
            Assert.Contains("^Q10,3,0+\r\n^W20\r\n^S4\r\n^H09", render(PrinterLanguageType.EZPL, true, false, true));
            Assert.DoesNotContain("^Q", render(PrinterLanguageType.EZPL, false, false, true));
            Assert.Contains("XS;I,0001,0001C4010", render(PrinterLanguageType.TPCL, true, false, true));
            Assert.Contains("AX;+010,+000,+00", render(PrinterLanguageType.TPCL, true, false, true));
            Assert.Contains("\u0002c0000\r\u0002r\r\u0002O0004\r", render(PrinterLanguageType.DPL, true, false, true));
            Assert.Contains("H09\rPG\r", render(PrinterLanguageType.DPL, true, false, true));
            Assert.DoesNotContain("\u0002c", render(PrinterLanguageType.DPL, false, false, true));
        }

        [Fact]
        public void HexBinaryAndCompressedImageForms()
        {
            Func<PrinterLanguageType, bool, bool, bool, byte[]> render = (language, hex, zip, column) =>
                Render(language, new PrintLabelSettings { IsHexBitmapPrint = hex, ZipBitmap = zip, IsColumnFormat = column });
            // ZPL, CPCL and TPCL each have a hex and a binary form, and both must decode to the
            // same box.
            foreach (var language in new[] { PrinterLanguageType.ZPL, PrinterLanguageType.CPCL, PrinterLanguageType.TPCL })
                foreach (bool hex in new[] { true, false })
                    AssertImage(20, 80, ReadImage(language, render(language, hex, false, false)).Item3, BoxDot);
            // Zip with hex off gives ^GFA with :Z64: data, and 1600 bytes is 20 bytes a row times
            // 80 rows.
            string zipped = Latin1.GetString(render(PrinterLanguageType.ZPL, false, true, false));
            Assert.Contains("^GFA,1600,1600,20,:Z64:", zipped);
            AssertImage(20, 80, ReadImage(PrinterLanguageType.ZPL, render(PrinterLanguageType.ZPL, false, true, false)).Item3, BoxDot);
            // Hex on selects EG in CPCL and, in TPCL, mode 0 with a width of 0160 dots.
            Assert.Contains("EG 20 80 0 0 ", Latin1.GetString(render(PrinterLanguageType.CPCL, true, false, false)));
            Assert.Contains("SG;0000D,0000D,0160,0080,0,", Latin1.GetString(render(PrinterLanguageType.TPCL, true, false, false)));

            // ESC/POS column form: ESC * 33 bands of 24 dots, each column three bytes from the top.
            byte[] columns = render(PrinterLanguageType.EscPos, false, false, true);
            string s = Latin1.GetString(columns);
            Assert.DoesNotContain("\u001Dv0", s);
            // Each band header is ESC * with mode 33 ('!') and the width 160 as two little-endian
            // bytes, A0 00; 80 rows in bands of 24 make 4 bands.
            var bands = s.Split(new[] { "\u001B*!\u00A0\0" }, StringSplitOptions.None).Skip(1).ToList();
            Assert.Equal(4, bands.Count);
            // Byte x * 3 + dy / 8 of a band holds column x, and its bit 0x80 >> (dy % 8) is the
            // dot at row band * 24 + dy; rows 80 to 95 of the last band must stay blank.
            for (int band = 0; band < 4; band++)
                for (int x = 0; x < 160; x++)
                    for (int dy = 0; dy < 24; dy++)
                        Assert.Equal(BoxDot(x, band * 24 + dy), (bands[band][x * 3 + dy / 8] & (0x80 >> (dy % 8))) != 0);
        }
    }
}
