/*
 * Starts reading a PDF's pages and returns a task whose events report them.
 */
using System;
using Autodesk.AutoCAD.Underlay.PdfImport;

namespace Autodesk.AutoCAD.Underlay.PdfServices
{
    public interface IDwfMarkupHost
    {
        IGetPdfPagesTask GetPdfPagesAsync(String pdf, ImportModelGetPagesSettings settings);
    }
}
