using System.Windows.Controls;

namespace Autodesk.AutoCAD.Underlay.PdfImport
{
    // The slider that the SHX text settings window places by this name; it adds nothing to Slider
    // that the window uses.
    public class FormattedSlider : Slider
    {
    }
}
