/*
 * Maps an imperial architectural scale factor to its display text. For example, 48 gives 1/4" =
 * 1'-0", because a quarter inch on paper stands for 12 inches, and 12 / 0.25 = 48. Unlisted
 * factors return false with empty text.
 */
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Underlay.PdfImport {
    internal static class PDFPageScaleTraits {
        //
        // Provide stringified text for a limited set of imperial
        // architectural scales, keyed by scale factor.
        public static bool GetImperialPageScaleTraits(ref string scaleText, uint scaleValue) {
            // Keys must match exactly; a factor of 50 finds nothing and sets scaleText to empty
            // rather than leaving it unchanged.
            var result = s_scaleTraitsMap.TryGetValue(scaleValue, out string text);
            if (!result) {
                scaleText = string.Empty;
            } else {
                scaleText = text;
            }
            return result;
        }

        /// <summary>
        /// Each key is written as 1*n, where n is the number of real inches shown by one paper
        /// inch.
        /// </summary>
        private static Dictionary<uint, string> s_scaleTraitsMap = new Dictionary<uint, string> {
                    { 1*2, "6\" = 1'-0\"" },
                    { 1*4, "3\" = 1'-0\"" },
                    { 1*8, "1-1/2\" = 1'-0\"" },
                    { 1*12, "1\" = 1'-0\"" },
                    { 1*16, "3/4\" = 1'-0\"" },
                    { 1*24, "1/2\" = 1'-0\"" },
                    { 1*32, "3/8\" = 1'-0\"" },
                    { 1*48, "1/4\" = 1'-0\"" },
                    { 1*64, "3/16\" = 1'-0\"" },
                    { 1*96, "1/8\" = 1'-0\"" },
                    { 1*128, "3/32\" = 1'-0\"" },
                    { 1*192, "1/16\" = 1'-0\"" },
                    { 1*384, "1/32\" = 1'-0\"" },
                    { 1*768, "1/64\" = 1'-0\"" },
                    { 1*1536, "1/128\" = 1'-0\"" },
                };
    }
}
