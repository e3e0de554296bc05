/*
 * Supplies Visible, then Collapsed, to the count-to-boolean converter base as visibility results.
 */
using System.Windows;

namespace Autodesk.AutoCAD.Underlay.PdfImport.Converters
{
    public sealed class NonEmptyToVisibilityConverter : CountToBooleanConverter<Visibility>
    {
        public NonEmptyToVisibilityConverter() : base(Visibility.Visible, Visibility.Collapsed) { }
    }
}
