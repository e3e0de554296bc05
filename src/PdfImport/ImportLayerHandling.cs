/*
 * Layer choices for PDF import, where kInit is an alias of kUseCurrentLayer.
 */
namespace Autodesk.AutoCAD.Underlay.PdfImport
{
    public enum ImportLayerHandling
    {
        kCreateObjectLayers,
        kUseCurrentLayer,
        kUsePdfLayers,
        kInit = kUseCurrentLayer
    }
}
