/*
 * Turns a font definition, a sample string and an Image element from a multi-binding into a
 * preview bitmap sized by that image, by calling FontPreview on the definition.
 */
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System;
using System.Windows;

namespace Autodesk.AutoCAD.Underlay.PdfShxText.Converters
{
    public class FontDefinitionToBitmapSourceConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // DoNothing leaves the binding target at its current value, so too few inputs,
            // non-string text or a null preview keep the last image shown.
            object result = System.Windows.Data.Binding.DoNothing;
            if (values.Length < 3)
            {
                return result;
            }

            IFontDefinition fd = values[0] as IFontDefinition;
            if (fd == null)
            {
                // Unlike DoNothing, UnsetValue lets the binding fall back to its FallbackValue or
                // the property default when no font definition is bound.
                return DependencyProperty.UnsetValue;
            }
            string sampleText = values[1] as string;
            if (sampleText == null)
            {
                return result;
            }
            double height = 0.0, width = 0.0;
            System.Windows.Controls.Image image =
                values[2] as System.Windows.Controls.Image;
            if (image != null)
            {
                // An Image without an explicit Height or Width reports NaN, which is passed to
                // FontPreview unchanged; when values[2] is not an Image, both sizes stay 0.0.
                height = image.Height;
                width = image.Width;
            }
            BitmapSource bmpSource = fd.FontPreview(sampleText, width, height);
            if (bmpSource != null)
            {
                result = bmpSource;
            }
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
