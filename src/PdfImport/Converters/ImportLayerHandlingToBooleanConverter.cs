/*
 * Closes the generic enum-to-boolean converter over ImportLayerHandling for XAML use.
 */
namespace Autodesk.AutoCAD.Underlay.PdfImport.Converters
{
    public class ImportLayerHandlingToBooleanConverter : EnumToBooleanConverter<ImportLayerHandling>
    { }
}
