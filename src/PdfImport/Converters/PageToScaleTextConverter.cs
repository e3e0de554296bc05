/*
 * Turns a PdfPage into a scale label such as "1:36" for display, and the conversion runs one way
 * only. Anything that is not a PdfPage yields DependencyProperty.UnsetValue, so the binding falls
 * back to its default.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Autodesk.AutoCAD.Underlay.PdfImport.Converters
{
    public class PageToScaleTextConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            Object result = DependencyProperty.UnsetValue;
            PdfPage page = value as PdfPage;
            if (page != null)
            {
                Boolean isMetric = false;
                Double scale = 1.0;
                String paperSize = String.Empty;
                // Only isMetric is used here, and it picks the metric or the imperial factor
                // below.
                PDFPaperSizeTraits.GetPaperSizeTraits(out isMetric, out scale, out paperSize, page);
                UInt32 ratio = 0;
                String scaleText = String.Empty;
                Double exactRatio = 0;
                if (isMetric) // mm
                {
                    exactRatio = page.Scale * s_metricScaleFactor;
                    ratio = (UInt32)(Math.Round(exactRatio));
                }
                else // inches
                {
                    exactRatio = page.Scale * s_imperialScaleFactor;
                    ratio = (UInt32)(Math.Round(exactRatio));

                    // Only the imperial branch asks for a named scale text, so metric pages always
                    // fall through to a computed ratio.
                    PDFPageScaleTraits.GetImperialPageScaleTraits(ref scaleText, ratio);
                }
                
                if (String.IsNullOrEmpty(scaleText))
                {
                    // Ratios that round to zero are shown inverted: an exactRatio of 0.004 prints
                    // "250:1", while 36.2 rounds to 36 and prints "1:36".
                    if (ratio == 0 && exactRatio != 0.0)
                        scaleText = string.Format("{0:0.#}:1", 1.0 / exactRatio);
                    else
                        scaleText = String.Format("1:{0}", ratio);
                }
                result = scaleText;
            }
            return result;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
        private static readonly Double s_imperialScaleFactor = 72.0;
        private static readonly Double s_metricScaleFactor = 2.834645669291339;
    }
}
