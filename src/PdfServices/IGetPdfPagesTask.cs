/*
 * A disposable page-reading job that exposes IsFinished and raises PageReady and Finished events.
 */
using System;

namespace Autodesk.AutoCAD.Underlay.PdfServices
{
    public interface IGetPdfPagesTask : IDisposable
    {
        Boolean IsFinished { get; }

        event PageReadyHandler PageReady;
        event FinishedHandler Finished;
    }
}
