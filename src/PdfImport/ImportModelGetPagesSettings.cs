/*
 * Options for one page-loading request; PdfPageCollection sets only the wanted thumbnail height
 * and zeroes the other.
 */
namespace Autodesk.AutoCAD.Underlay.PdfImport {

    public struct ImportModelGetPagesSettings {
        public uint FirstIndex { get; set; }
        public uint LargeThumbnailHeight { get; set; }
        public uint LastIndex { get; set; }
        public uint LoadThreshold { get; set; }
        public uint SmallThumbnailHeight { get; set; }
    }
}
