/*
 * Provides binding converters that map a bool, a collection's item count or an enum member to
 * display values such as brushes, numbers, text, styles and visibility. The generic bases hold a
 * TrueValue and FalseValue pair. The sealed subclasses only fix the value type and the starting
 * pair, and the null starting values stay null unless the settable properties are assigned.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;


namespace Autodesk.AutoCAD.Underlay.PdfImport.Converters {
    public abstract class BooleanConverter<T_TYPE> : IValueConverter {

        protected BooleanConverter(T_TYPE trueValue, T_TYPE falseValue) {
            TrueValue = trueValue;
            FalseValue = falseValue;
        }

        #region IValueConverter Members

        /// <summary>
        /// Only a boxed true selects TrueValue; false, null and non-bool values all give
        /// FalseValue. Example: BooleanToVisibilityConverter turns true into Visible and null into
        /// Collapsed.
        /// </summary>
        public object Convert(
            object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture) {

            return object.Equals(value, true)   // NOT value == true, since value is an object!!!
                ? this.TrueValue
                : this.FalseValue;
        }

        public object ConvertBack(
            object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture) {

            // Gives true only when the target value equals TrueValue, so with the visibility
            // converter Hidden converts back to false, as Collapsed does. When both values are
            // null, as in the brush, string and style converters by default, a null target
            // converts back to true.
            return object.Equals(value, this.TrueValue);
        }

        #endregion

        public T_TYPE FalseValue { get; set; }

        public T_TYPE TrueValue { get; set; }
    }

    public sealed class BooleanToBrushConverter : BooleanConverter<System.Windows.Media.Brush> {
        public BooleanToBrushConverter() : base(null, null) { }
    }

    public sealed class BooleanToDoubleConverter : BooleanConverter<double> {
        /// <summary>
        /// True gives 1.0; false and anything else give 0.0.
        /// </summary>
        public BooleanToDoubleConverter() : base(1.0, 0.0) { }
    }

    public sealed class BooleanToStringConverter : BooleanConverter<string> {
        public BooleanToStringConverter() : base(null, null) { }
    }

    public sealed class BooleanToStyleConverter : BooleanConverter<Style> {
        public BooleanToStyleConverter() : base(null, null) { }
    }

    public sealed class BooleanToVisibilityConverter : BooleanConverter<Visibility> {
        public BooleanToVisibilityConverter() : base(Visibility.Visible, Visibility.Collapsed) { }
    }

    public abstract class CountToBooleanConverter<T_TYPE> : IValueConverter {

        protected CountToBooleanConverter(T_TYPE trueValue, T_TYPE falseValue) {
            ThresholdValue = 0;
            TrueValue = trueValue;
            FalseValue = falseValue;
        }

        /// <summary>
        /// Reads a public Count property by reflection, so any collection type works. Null gives
        /// FalseValue, and a value with no Count property gives TrueValue. Otherwise Count must
        /// exceed ThresholdValue: with the default threshold 0, an empty list gives FalseValue and
        /// a list of 3 gives TrueValue.
        /// </summary>
        public object Convert(
            object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture) {

            if (value == null) {
                return FalseValue;
            }
            var paramPropInfo = value.GetType().GetProperty("Count");
            if (paramPropInfo != null) {
                return (int)paramPropInfo.GetValue(value, null) > ThresholdValue
                    ? TrueValue
                    : FalseValue;
            }
            return TrueValue;
        }

        public object ConvertBack(
            object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture) {
            // One-way only: a two-way binding through this converter throws here.
            throw new NotImplementedException();
        }

        public T_TYPE FalseValue { get; set; }
        public int ThresholdValue { get; set; }
        public T_TYPE TrueValue { get; set; }
    }

    /// <summary>
    /// Tests an enum property against the single member named by the converter parameter, so
    /// several bindings to one property can each test a different member.
    /// </summary>
    public class EnumToBooleanConverter<T_ENUM> : IValueConverter where T_ENUM : struct {

        public object Convert(
            object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture) {

            object result = GetConverted(parameter);
            return object.Equals(value, result);
        }

        public object ConvertBack(
            object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture) {

            // Only true writes back the parameter's enum member. False returns
            // DependencyProperty.UnsetValue, which makes the binding leave the source untouched.
            if (object.Equals(value, true)) {
                return GetConverted(parameter);
            }
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// A string parameter is parsed case-insensitively into T_ENUM, so large and Large both
        /// match a member named Large. A non-string or unparseable parameter is returned unchanged
        /// and compared as it is.
        /// </summary>
        private object GetConverted(object obj) {
            T_ENUM enumValue;
            if (obj is string && Enum.TryParse<T_ENUM>(obj as string, true, out enumValue)) {
                return enumValue;
            }
            return obj;
        }
    }

}
