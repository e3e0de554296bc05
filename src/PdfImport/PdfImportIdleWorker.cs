/*
 * Walks the data context's PDF pages one index per dispatcher idle tick and asks the collection to
 * reload any page that has neither thumbnail. The cursor m_pageToReload is shared: PagesReloaded
 * restarts it, IdleHandler advances it, and FlushIdleHandler pushes it past the end to stop the
 * pass. Pages are fetched fresh from the data context each time, and nothing happens while they
 * are null. Dispose unhooks both handlers.
 */
namespace Autodesk.AutoCAD.Underlay.PdfImport
{
    using System;
    using System.Windows.Interop;

    /// <summary>Worker that reloads pdf pages in undetermined idle time</summary>
    class PdfImportIdleWorker : IDisposable
    {
        DataContext m_dataContext;
        /// <summary>
        /// Index of the next page the idle handler checks. Any value above the page count means the
        /// pass is finished.
        /// </summary>
        uint m_pageToReload;

        /// <summary>Create new worker</summary>
        public PdfImportIdleWorker(DataContext dc)
        {
            m_dataContext = dc;
            m_pageToReload = 0;

            PdfPageCollection pages = null;
            // When Pages is null here, the worker never hears of reloads. The idle handler still
            // runs and rechecks Pages on every tick.
            if (GetPages(ref pages))
            {
                pages.PagesReloaded += PagesReloaded;
            }

            ComponentDispatcher.ThreadIdle += IdleHandler;
        }

        /// <summary>Stop worker</summary>
        public void Dispose()
        {
            PdfPageCollection pages = null;
            if (GetPages(ref pages))
            {
                pages.PagesReloaded -= PagesReloaded;
            }

            ComponentDispatcher.ThreadIdle -= IdleHandler;
        }

        /// <summary>Cancel pending page reloads and return true if any were pending</summary>
        public bool FlushIdleHandler()
        {
            bool isLoadPending = false;
            PdfPageCollection pages = null;

            if (GetPages(ref pages))
            {
                if (!IsReloadPageDone(pages, m_pageToReload))
                {
                    // Moving the cursor past the end, for example to 6 for five pages, makes
                    // IsReloadPageDone true, so later idle ticks do nothing until the next
                    // PagesReloaded.
                    m_pageToReload = (uint)pages.Count + 1;
                    isLoadPending = true;
                }
            }

            return isLoadPending;
        }

        /// <summary>Get pages</summary>
        bool GetPages(ref PdfPageCollection pages)
        {
            pages = m_dataContext.Pages;
            return null != pages;
        }

        /// <summary>Try to reload a page at application idle time</summary>
        void IdleHandler(object sender, EventArgs args)
        {
            PdfPageCollection pages = null;
            if (GetPages(ref pages))
            {
                ReloadPage(pages, ref m_pageToReload);
            }
        }

        /// <summary>Return true if all pages were reloaded</summary>
        static bool IsReloadPageDone(PdfPageCollection pages, uint pageToReload)
        {
            uint pageCount = (uint)pages.Count;
            if (0 == pageCount)
            {
                return true;
            }
            // With 3 pages, cursor 4 is done, while cursor 3 still needs checking.
            if (pageToReload > pageCount)
            {
                return true;
            }
            return false;
        }

        /// <summary>Start reloading pages with thumbnails till the pdf is displayed again</summary>
        void PagesReloaded(object sender, PdfPageCollection.PagesReloadedEventArgs args)
        {
            PdfPageCollection pages = null;
            if (!GetPages(ref pages))
            {
                return;
            }

            if (pages.Count > 0)
            {
                // Starting at 1 begins a fresh pass after the collection reloads. With no pages, 0
                // is also treated as done because the count is zero.
                m_pageToReload = 1;
            }
            else
            {
                m_pageToReload = 0;
            }
        }

        /// <summary>Reload a page if it has no thumbnail</summary>
        static void ReloadPage(PdfPageCollection pages, ref uint pageToReload)
        {
            if (IsReloadPageDone(pages, pageToReload))
            {
                // Nothing more to do
                return;
            }

            PdfPage page = null;
            if (pages.GetPageByIndex(ref page, pageToReload))
            {
                // Only pages lacking both thumbnails are reloaded. A page with either thumbnail is
                // skipped.
                if ((null == page.LargeThumbnail)
                    && (null == page.SmallThumbnail))
                {
                    pages.ReloadPage(pageToReload);
                }
            }
            // The cursor advances even when the lookup fails or nothing is reloaded, so each idle
            // tick handles exactly one index and a pass over n pages takes n ticks.
            ++pageToReload;
        }
    }
}
