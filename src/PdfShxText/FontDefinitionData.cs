/*
 * A value-type font definition holding names and paths for an SHX font and its big font, a cached
 * drawing path, an enabled flag and a sort key, all as auto-properties. Because it is a struct,
 * each assignment or boxing makes a copy, so setting IsEnabled on one copy leaves the other copies
 * unchanged.
 */
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace Autodesk.AutoCAD.Underlay.PdfShxText
{
    public struct FontDefinitionData : IFontDefinition, INotifyPropertyChanged
    {
        public string BigFontName
        {
            get;
            set;
        }

        public string BigFontPath
        {
            get;
            set;
        }

        public string CacheDwgPath
        {
            get;
            set;
        }

        public bool IsEnabled
        {
            get;
            set;
        }

        public string ShxFontName
        {
            get;
            set;
        }

        public string ShxFontPath
        {
            get;
            set;
        }

        public string SortKey
        {
            get;
            set;
        }

        /// <summary>
        /// Returns null for any input, so FontDefinitionToBitmapSourceConverter leaves its target
        /// image unchanged.
        /// </summary>
        public BitmapSource FontPreview(string sampleText, double width, double height)
        {
            return null;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged()
        {
        }
    }
}
