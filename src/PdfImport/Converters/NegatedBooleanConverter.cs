/*
 * Supplies false, then true, to the generic boolean converter base.
 */
namespace Autodesk.AutoCAD.Underlay.PdfImport.Converters
{
    public sealed class NegatedBooleanConverter : BooleanConverter<bool>
    {
        public NegatedBooleanConverter() : base(false, true) { }
    }
}
