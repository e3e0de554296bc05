/*
 * Callback signatures for a page becoming ready and for completion.
 */
using Autodesk.AutoCAD.Underlay.PdfImport;

namespace Autodesk.AutoCAD.Underlay.PdfServices
{
    public delegate void FinishedHandler();

    public delegate void PageReadyHandler(PdfPage page);
}
