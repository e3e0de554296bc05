/*
 * Accepts a bound value only when it converts to a strictly positive double, with the parsed scale
 * or the exception message as the description.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace Autodesk.AutoCAD.Underlay.PdfImport.Converters
{
    public class ImportScaleRule : ValidationRule
    {
        public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
        {
            Boolean isValid = false;
            String description = null;
            try
            {
                Double scale = Convert.ToDouble(value);
                // Zero is rejected along with negatives: "0" fails and "0.25" passes.
                isValid = scale > 0.0;
                description = String.Format("ImportScaleRule: Value={0} IsValid={1}", scale, isValid.ToString());
            }
            catch (Exception ex)
            {
                description = ex.Message;
            }

            return new ValidationResult(isValid, description);
        }
        private static RadianToAngleConverter s_converter = new RadianToAngleConverter();
    }
}
