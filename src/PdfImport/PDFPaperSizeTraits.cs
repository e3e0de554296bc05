/*
 * Classifies a PDF page by its size in points (1/72 inch) against a table of ANSI, ARCH and ISO
 * sheets, giving a metric flag, a sheet name and a unit conversion factor. The lookup map is built
 * on the first call, with each sheet stored under both its portrait and landscape keys. A page
 * that matches no sheet gets empty size text and takes its metric flag from the MEASUREMENT system
 * variable. The factor always depends on the final metric flag.
 */
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Underlay.PdfImport {
    internal static class PDFPaperSizeTraits {
        //
        // Provide metric flag, unit size factor and paper size text for
        // various ANSI, ARCH and ISO paper sizes.
        public static void GetPaperSizeTraits(out bool isMetric, out double sizeFactor, out string sizeText,
               PdfPage page) {
            //
            if (s_psTraitsMap == null) {
                // Each entry goes in twice, so a landscape ANSI A page (792 high, 612 wide) finds
                // the same traits as a portrait one. The indexer overwrites rather than throws if
                // two entries share a size.
                s_psTraitsMap = new Dictionary<PaperSizeKey, PaperSizeTraits>();
                foreach (var item in s_psTraitsInit) {
                    s_psTraitsMap[new PaperSizeKey(item.PageHeight, item.PageWidth)] = item;
                    s_psTraitsMap[new PaperSizeKey(item.PageWidth, item.PageHeight)] = item;
                }
            }
            isMetric = false;
            sizeText = string.Empty;
            // Sizes are rounded to whole points, so ISO A4's 841.89 becomes 842, and the match below is
            // exact on these whole numbers.
            var height = (uint)System.Math.Round(page.PageHeight);
            var width = (uint)System.Math.Round(page.PageWidth);
            if (s_psTraitsMap.TryGetValue(new PaperSizeKey(height, width), out PaperSizeTraits traits)
                || s_psTraitsMap.TryGetValue(new PaperSizeKey(width, height), out traits)) {
                isMetric = traits.IsMetric;
                sizeText = traits.SizeText;
            } else {
                //
                // Unknown paper size: fall back on the MEASUREMENT system variable.
                var rawValue = Tools.GetSysVarSafely<short>("MEASUREMENT", 0);
                // Any nonzero MEASUREMENT value counts as metric.
                isMetric = (rawValue != 0);
            }
            // UnitSize is converted to inches, and then to millimetres for metric pages. Example:
            // UnitSize 1 gives 1/72 ≈ 0.01389 inch, or 0.01389 × 25.4 ≈ 0.3528 mm.
            sizeFactor = page.UnitSize * s_inchesPerUnit;
            if (isMetric) {
                sizeFactor *= s_mmPerInch;
            }
        }

        // Various paper traits built-in:

        private struct PaperSizeKey {

            /// <summary>
            /// Keys compare by value through default struct equality, so two keys with the same
            /// height and width find the same entry.
            /// </summary>
            public PaperSizeKey(uint height, uint width) {
                this.PageHeight = height;
                this.PageWidth = width;
            }

            public uint PageHeight;
            public uint PageWidth;
        }
        private struct PaperSizeTraits {
            public PaperSizeTraits(PaperSizeTraits rhs) {
                IsMetric = rhs.IsMetric;
                PageHeight = rhs.PageHeight;
                PageWidth = rhs.PageWidth;
                SizeText = rhs.SizeText;
            }

            public bool IsMetric { get; set; }
            public uint PageHeight { get; set; }
            public uint PageWidth { get; set; }
            public string SizeText { get; set; }
        }

        /// <summary>
        /// One unit is 1/72 inch.
        /// </summary>
        private static readonly double s_inchesPerUnit = 1 / 72.0;
        private static readonly double s_mmPerInch = 25.4;
        /// <summary>
        /// Sizes are in points, height first and then width. ANSI A is 612 by 792, which is 8.5 by
        /// 11 inches; ISO A4 is 595 by 842, about 210 by 297 mm.
        /// </summary>
        private static PaperSizeTraits[] s_psTraitsInit = new PaperSizeTraits[] {
            new PaperSizeTraits { IsMetric=false, PageHeight=612, PageWidth=792, SizeText="ANSI A" },
            new PaperSizeTraits { IsMetric=false, PageHeight=792, PageWidth=1224, SizeText="ANSI B" },
            new PaperSizeTraits { IsMetric=false, PageHeight=1224, PageWidth=1584, SizeText="ANSI C" },
            new PaperSizeTraits { IsMetric=false, PageHeight=1584, PageWidth=2448, SizeText="ANSI D" },
            new PaperSizeTraits { IsMetric=false, PageHeight=2448, PageWidth=3168, SizeText="ANSI E" },
            new PaperSizeTraits { IsMetric=false, PageHeight=1296, PageWidth=1728, SizeText="ARCH C" },
            new PaperSizeTraits { IsMetric=false, PageHeight=1728, PageWidth=2592, SizeText="ARCH D" },
            new PaperSizeTraits { IsMetric=false, PageHeight=2592, PageWidth=3456, SizeText="ARCH E" },
            new PaperSizeTraits { IsMetric=false, PageHeight=2160, PageWidth=3024, SizeText="ARCH E1" },

            new PaperSizeTraits { IsMetric=true, PageHeight=420, PageWidth=595, SizeText="ISO A5" },
            new PaperSizeTraits { IsMetric=true, PageHeight=595, PageWidth=842, SizeText="ISO A4" },
            new PaperSizeTraits { IsMetric=true, PageHeight=842, PageWidth=1191, SizeText="ISO A3" },
            new PaperSizeTraits { IsMetric=true, PageHeight=1191, PageWidth=1684, SizeText="ISO A2" },
            new PaperSizeTraits { IsMetric=true, PageHeight=1684, PageWidth=2384, SizeText="ISO A1" },
            new PaperSizeTraits { IsMetric=true, PageHeight=2384, PageWidth=3370, SizeText="ISO A0" },
            new PaperSizeTraits { IsMetric=true, PageHeight=4768, PageWidth=6741, SizeText="ISO 4A0" },
            new PaperSizeTraits { IsMetric=true, PageHeight=3370, PageWidth=4768, SizeText="ISO 2A0" },
            new PaperSizeTraits { IsMetric=true, PageHeight=499, PageWidth=709, SizeText="ISO B5" },
            new PaperSizeTraits { IsMetric=true, PageHeight=709, PageWidth=1001, SizeText="ISO B4" },
            new PaperSizeTraits { IsMetric=true, PageHeight=1001, PageWidth=1417, SizeText="ISO B3" },
            new PaperSizeTraits { IsMetric=true, PageHeight=1417, PageWidth=2004, SizeText="ISO B2" },
            new PaperSizeTraits { IsMetric=true, PageHeight=2004, PageWidth=2835, SizeText="ISO B1" },
            new PaperSizeTraits { IsMetric=true, PageHeight=2835, PageWidth=4008, SizeText="ISO B0" },
        };

        /// <summary>
        /// Stays null until the first GetPaperSizeTraits call fills it from s_psTraitsInit.
        /// </summary>
        private static Dictionary<PaperSizeKey, PaperSizeTraits> s_psTraitsMap;
    }
}
