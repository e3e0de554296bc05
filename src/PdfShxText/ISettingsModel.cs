/*
 * Exposes the SHX font-matching settings as an observable model. It offers a live collection of
 * font definitions and add and remove calls that report through result objects. It also holds
 * scalar options such as sample text, a success threshold and a cap on the number of definitions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Autodesk.AutoCAD.Underlay.PdfShxText
{
    public interface ISettingsModel : INotifyPropertyChanged
    {
        ObservableCollection<IFontDefinition> FontDefinitions { get; }

        void FontDefinitionsAdd(FontDefinitionsAddResults results, StringCollection shxFontPaths, Int32 indexHint, Boolean isEnabled);
        void FontDefinitionsRemove(FontDefinitionsRemoveResults results, ICollection<IFontDefinition> items);
        String ProductFontsFolder();

        Boolean IsCreateTextOnCurrentLayer { get; set; }
        Boolean IsBestFontMatch { get; set; }
        UInt32 MaxFontDefinitions { get; }
        String SampleText { get; set; }
        UInt32 SuccessThreshold { get; set; }
    }
}
