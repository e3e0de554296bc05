/*
 * Validates a bound value by running it back through a shared RadianToAngleConverter, with the
 * converted value and the verdict as the description.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Autodesk.AutoCAD.Underlay.PdfImport.Converters
{
    public class AngleToRadianRule : ValidationRule
    {
        public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
        {
            Boolean isValid = false;
            String description = null;
            try
            {
                Object rad = s_converter.ConvertBack(value, typeof(Double), null, cultureInfo);
                // Only a Binding.DoNothing result marks the input invalid; any other result
                // passes, null included.
                isValid = (rad != Binding.DoNothing);
                description = String.Format("RadianToAngleRule: Value={0} IsValid={1}", rad, isValid.ToString());
            }
            catch (Exception ex)
            {
                // A conversion exception leaves isValid false, and its message becomes the error
                // text.
                description = ex.Message;
            }

            return new ValidationResult(isValid, description);
        }
        private static RadianToAngleConverter s_converter = new RadianToAngleConverter();
    }
}
