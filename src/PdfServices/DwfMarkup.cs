namespace Autodesk.AutoCAD.Underlay.PdfServices
{
    // Holds the host's page-thumbnail service. The host sets it; while it is null the callers
    // start no thumbnail task.
    public static class DwfMarkup
    {
        public static IDwfMarkupHost Host { get; set; }
    }
}
