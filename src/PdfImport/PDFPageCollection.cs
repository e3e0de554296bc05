/*
 * Holds the pages of the model's current PDF as an observable list for binding, and fills in their
 * thumbnails as background tasks report them. Reload stops any running tasks, asks the import
 * model for the page list without thumbnails, puts loading placeholders on every page and indexes
 * the pages by number. It then starts one task for small thumbnails and one for large ones. Each
 * task raises PageReady with a page whose bitmap is copied onto the matching entry found through
 * the index map. Dispose only detaches and disposes the tasks; the pages stay, and Reload can be
 * called again.
 */
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Underlay.PdfImport {

    // A specialized collection of PdfPage objects.
    // State used to support asynchronously-updated thumbnails.
    public class PdfPageCollection : System.Collections.ObjectModel.ObservableCollection<PdfPage>,
        IDisposable {
        /// <summary>
        /// Selects which thumbnail height GetSettings requests; None asks for neither.
        /// </summary>
        private enum ThumbnailType {
            None, Large, Small
        };

        #region Constructor
        //
        public PdfPageCollection(IImportModel im, uint largeHeight, uint smallHeight) {
            m_importModel = im;
            m_numberToPageMap = new Dictionary<uint, PdfPage>();
            m_largeHeight = largeHeight;
            m_smallHeight = smallHeight;
        }
        #endregion
        //
        #region Public interface
        //
        public bool GetPageByIndex(ref PdfPage pageFound, uint pageNumber) {
            return m_numberToPageMap.TryGetValue(pageNumber, out pageFound);
        }

        public void Reload() {
            // Stopping the old tasks first keeps PageReady results from an earlier load from
            // writing into the new pages.
            Dispose();
            Clear();
            m_numberToPageMap.Clear();
            // Requests the page list with both thumbnail heights at zero. A zero result returns
            // with the collection and map empty and no tasks started.
            if (m_importModel.GetPages(this, GetSettings(ThumbnailType.None)) == 0) {
                return;
            }
            foreach (var page in this) {
                page.SmallThumbnail = PDFThumbnailLoadingImages.Small;
                page.LargeThumbnail = PDFThumbnailLoadingImages.Large;
                // Placeholders are shown at their own size; OnPageReady switches to Uniform when a
                // real bitmap arrives.
                page.SmallThumbnailStretch = System.Windows.Media.Stretch.None;
                page.LargeThumbnailStretch = System.Windows.Media.Stretch.None;
                // Add throws on a repeated page number, so the pages returned by GetPages need
                // unique numbers.
                m_numberToPageMap.Add(page.PageNumber, page);
            }
            m_getSmallThumbnailTask = GetThumbnailsAsync(ThumbnailType.Small);
            m_getLargeThumbnailTask = GetThumbnailsAsync(ThumbnailType.Large);
        }
        #endregion

        #region Service functions

        private ImportModelGetPagesSettings GetSettings(ThumbnailType type) {
            return new ImportModelGetPagesSettings {
                FirstIndex = 0,
                LastIndex = 0,
                LoadThreshold = 0,
                SmallThumbnailHeight = (type == ThumbnailType.Small) ? m_smallHeight : 0,
                LargeThumbnailHeight = (type == ThumbnailType.Large) ? m_largeHeight : 0
            };
        }

        private PdfServices.IGetPdfPagesTask GetThumbnailsAsync(ThumbnailType type) {
            // A zero height for the requested type means that size is not wanted, so no task
            // starts and its field stays null.
            if (!((type == ThumbnailType.Small && m_smallHeight > 0)
                || (type == ThumbnailType.Large && m_largeHeight > 0))) {
                return null;
            }
            //
            PdfServices.IGetPdfPagesTask result = PdfServices.DwfMarkup.Host?.GetPdfPagesAsync(
                    m_importModel.Filename,
                    GetSettings(type));
            //
            if (result == null) {
                return null;
            }
            // Dispose removes this handler before disposing the task, so a disposed task no longer
            // updates pages.
            result.PageReady += OnPageReady;
            return result;
        }

        /// <summary>
        /// Null pages and page numbers not in the map are ignored. Each bitmap is copied only when
        /// the result carries it, so small and large results for the same page can arrive
        /// separately. Example: a result for page 3 that holds only a small thumbnail sets only
        /// page 3's SmallThumbnail and its stretch.
        /// </summary>
        private void OnPageReady(PdfPage page) {
            if (page != null) {
                if (m_numberToPageMap.TryGetValue(page.PageNumber, out PdfPage dest)) {
                    if (page.SmallThumbnail != null) {
                        dest.SmallThumbnail = page.SmallThumbnail;
                        dest.SmallThumbnailStretch = System.Windows.Media.Stretch.Uniform;
                    }
                    if (page.LargeThumbnail != null) {
                        dest.LargeThumbnail = page.LargeThumbnail;
                        dest.LargeThumbnailStretch = System.Windows.Media.Stretch.Uniform;
                    }
                }
            }
        }
        #endregion

        #region IDisposable Members

        public void Dispose() {
            if (m_getSmallThumbnailTask != null) {
                m_getSmallThumbnailTask.PageReady -= OnPageReady;
                m_getSmallThumbnailTask.Dispose();
                m_getSmallThumbnailTask = null;
            }
            if (m_getLargeThumbnailTask != null) {
                m_getLargeThumbnailTask.PageReady -= OnPageReady;
                m_getLargeThumbnailTask.Dispose();
                m_getLargeThumbnailTask = null;
            }
        }
        #endregion

        #region Data
        //
        private Dictionary<uint, PdfPage> m_numberToPageMap;
        /// <summary>
        /// Thumbnail heights given at construction; a zero height turns that thumbnail size off.
        /// </summary>
        private uint m_largeHeight;
        private uint m_smallHeight;
        private IImportModel m_importModel;

        // Outstanding thumbnail tasks, if any
        private PdfServices.IGetPdfPagesTask m_getSmallThumbnailTask;
        private PdfServices.IGetPdfPagesTask m_getLargeThumbnailTask;
        #endregion
    }
}
