/*
 * Carries failure counts out of one add call; unsupported-type failures are also counted in the
 * total.
 */
namespace Autodesk.AutoCAD.Underlay.PdfShxText
{
    public class FontDefinitionsAddResults
    {
        public uint TotalFailures
        {
            get;
            set;
        }

        public uint UnsupportedFailures
        {
            get;
            set;
        }
    }
}
