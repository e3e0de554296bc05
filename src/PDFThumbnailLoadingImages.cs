/*
 * Holds three shared placeholder bitmaps that are drawn in place of sheet thumbnails that are not
 * yet available.
 */
using System.Drawing;

namespace Autodesk.AutoCAD.Underlay
{
    internal class PDFThumbnailLoadingImages
    {
        /// <summary>
        /// Runs once before the type is first used; each bitmap is cast from a resource object, and
        /// the setters can replace it later.
        /// </summary>
        static PDFThumbnailLoadingImages()
        {
            //since loading image would be used frequently, so load at first. 
            Tiny = (Bitmap)GlobalResources.GetObject("PDF_thumbnail_loading_16l");
            Small = (Bitmap)GlobalResources.GetObject("PDF_thumbnail_loading_24");
            Large = (Bitmap)GlobalResources.GetObject("PDF_thumbnail_loading_64");
        }
        public static Bitmap Tiny { get; set; }
        public static Bitmap Small { get; set; }
        public static Bitmap Large { get; set; }
    }
}
