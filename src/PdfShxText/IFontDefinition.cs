/*
 * Describes one SHX font entry with its big font, cache drawing path and sort key, and can render
 * a preview bitmap of sample text. IsEnabled is settable, and change notification lets bound lists
 * follow it.
 */
using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace Autodesk.AutoCAD.Underlay.PdfShxText
{
    public interface IFontDefinition : INotifyPropertyChanged
    {
        String BigFontName { get; }
        String BigFontPath { get; }
        String CacheDwgPath { get; }
        Boolean IsEnabled { get; set; }
        String ShxFontName { get; }
        String ShxFontPath { get; }
        String SortKey { get; }

        BitmapSource FontPreview(String sampleText, Double width, Double height);
    }
}
