/*
 * Holds the options for importing a PDF page, plus calls that choose the file and read its pages.
 * The options cover the file, page number, scale, rotation and layer handling, and which kinds of
 * content to bring in.
 */
using System;

namespace Autodesk.AutoCAD.Underlay.PdfImport
{
    public interface IImportModel
    {
        String Filename { get; set; }
        Double ImportRotation { get; set; }
        Double ImportScale { get; set; }
        Boolean IsApplyLineWeights { get; set; }
        Boolean IsInferLinetypes { get; set; }
        Boolean IsConvertSolidFills { get; set; }
        Boolean IsImportAsBlock { get; set; }
        Boolean IsImportImages { get; set; }
        Boolean IsImportSolidHatches { get; set; }
        Boolean IsImportText { get; set; }
        Boolean IsImportVectorGeometry { get; set; }
        Boolean IsJoinLineArcSegments { get; set; }
        Boolean IsSpecifyInsertionPoint { get; set; }
        ImportLayerHandling LayerHandling { get; set; }
        UInt32 PageNumber { get; set; }

        /// <summary>
        /// filename is passed by ref so an implementation can hand back the chosen path, while
        /// folder is passed in only.
        /// </summary>
        Boolean GetFileDialog(ref String filename, String folder);
        Boolean GetOnePage(PdfPage page, ImportModelGetPagesSettings settings);
        UInt32 GetPages(PdfPageCollection pages, ImportModelGetPagesSettings settings);
    }
}
