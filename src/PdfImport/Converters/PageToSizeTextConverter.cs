/*
 * Builds a page-size label from a multi-binding of the page plus an imperial and a metric format
 * string, and the page's paper traits decide which format is used. Fewer than three values, or a
 * value of the wrong type, yields DependencyProperty.UnsetValue, and converting back throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Autodesk.AutoCAD.Underlay.PdfImport.Converters
{
    public class PageToSizeTextConverter : IMultiValueConverter
    {
        public Object Convert(Object[] values, Type targetType, Object parameter, CultureInfo culture)
        {
            Object result = DependencyProperty.UnsetValue;
            if (values.Length >= 3)
            {
                PdfPage page = values[0] as PdfPage;
                if (page != null)
                {
                    String imperialFormat = values[1] as String;
                    if (imperialFormat != null)
                    {
                        String metricFormat = values[2] as String;
                        if (metricFormat != null)
                        {
                            Double scale = 1.0;
                            String paperSize = String.Empty;
                            Boolean isMetric = false;
                            PDFPaperSizeTraits.GetPaperSizeTraits(out isMetric, out scale, out paperSize, page);
                            // Both sides are scaled by the paper-trait factor: width 100, height
                            // 200 and scale 0.5 give 50 and 100.
                            Double yLength = page.PageHeight * scale;
                            Double xLength = page.PageWidth * scale;
                            // The chosen format gets the width as {0} and the height as {1}.
                            String sizeText = String.Format(isMetric ? metricFormat : imperialFormat, xLength, yLength);
                            // A named paper size P wraps the text as "P (text)", and an empty name
                            // leaves the bare size text.
                            result = string.IsNullOrEmpty(paperSize)
                                ? sizeText
                                : string.Format("{0} ({1})", paperSize, sizeText);
                        }
                    }
                }    
            }
            return result;
        }

        public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
