/*
 * Carries failure counts that the model's remove operation fills in and the caller reads after it
 * returns.
 */
namespace Autodesk.AutoCAD.Underlay.PdfShxText
{
    public class FontDefinitionsRemoveResults
    {
        public uint TotalFailures
        {
            get;
            set;
        }

        public uint DrawingFailures
        {
            get;
            set;
        }
    }
}
