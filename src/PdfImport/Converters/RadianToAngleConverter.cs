using System;
using System.Globalization;
using System.Windows.Data;

using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.Underlay.PdfImport.Converters
{
    // Shows an angle in radians as the host's angle text and reads such text back as radians.
    public class RadianToAngleConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (!(value is Double))
                return Binding.DoNothing;
            return Converter.AngleToString((Double)value);
        }

        // Text that is no angle gives Binding.DoNothing, which AngleToRadianRule reports as invalid.
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            String text = value as String;
            if (text == null)
                return Binding.DoNothing;
            try
            {
                return Converter.StringToAngle(text);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
                return Binding.DoNothing;
            }
        }
    }
}
