/*
 * Hosts the SHX font settings in a WPF window whose DataContext is the ISettingsModel. The XAML
 * list binds to the model's FontDefinitions, and the command handlers reach the model through the
 * window they receive as sender. Loading binds the PdfImport and PdfShxText command maps into the
 * window's CommandBindings, and unloading removes them in the same order. CanAcceptCommand refuses
 * acceptance until at least one definition is enabled, the selection handler keeps one list item
 * selected, and ForceFontListViewCheckBoxesUpdateTarget resynchronizes the check boxes after a
 * command changes the model.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Autodesk.AutoCAD.Underlay.PdfImport;
using Autodesk.AutoCAD.Underlay.PdfImport.Commands;

namespace Autodesk.AutoCAD.Underlay.PdfShxText
{
    public partial class PdfShxTextSettingsDialog : System.Windows.Window,
        IAcceptCommandHandler
    {
        /// <summary>
        /// Same object as DataContext; the methods below read the model back from DataContext
        /// rather than from this field.
        /// </summary>
        private ISettingsModel m_model = null;

        public PdfShxTextSettingsDialog(ISettingsModel model)
        {
            m_model = model;
            // Set before InitializeComponent so the FontDefinitions binding in the XAML resolves
            // against the model as soon as the list view is created.
            this.DataContext = m_model;
            this.InitializeComponent();
        }

        /// <summary>
        /// Collects the messages, shows them together in one alert and returns false if there are
        /// any. For example, three definitions that are all unchecked give defsCount 3 and
        /// checkedDefsCount 0, so acceptance is refused. When the DataContext check does not pass,
        /// nothing is collected and the result is true.
        /// </summary>
        public bool CanAcceptCommand(object sender,
            System.Windows.Input.ExecutedRoutedEventArgs args)
        {
            StringCollection errors = new StringCollection();

            ISettingsModel settingsModel = null;
            if (Tools.Verify(() => Tools.GetAs(ref settingsModel, this.DataContext)))
            {
                int defsCount = settingsModel.FontDefinitions.Count;
                int checkedDefsCount = settingsModel.FontDefinitions
                    .Where((fd) => fd.IsEnabled).Count();
                if (defsCount < 1 || checkedDefsCount < 1)
                {
                    errors.Add(LocalResources.GetString(
                        "ERR_PDFSHXTEXT_SETTINGS_AT_LEAST_ONE_CHECKED_MESSAGE"));
                }
            }

            bool result = (errors.Count == 0);
            if (result == false)
            {
                StringBuilder msg = new StringBuilder();
                foreach (string error in errors)
                {
                    msg.AppendLine(error);
                }
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog(
                    msg.ToString());
            }
            return result;
        }

        /// <summary>
        /// Restores the last removed item when a change would leave nothing selected. For example,
        /// Ctrl-clicking the only selected row puts that row in RemovedItems, and it is selected
        /// again. The re-add raises this event again, which then returns early because
        /// SelectedItems is no longer empty.
        /// </summary>
        private void FontDefinitionsSelectionChanged(object sender,
            System.Windows.Controls.SelectionChangedEventArgs args)
        {
            // always keep the collection of selected items from being empty
            ListView lv = null;
            if (!Tools.GetAs<ListView>(ref lv, args.Source))
            {
                return;
            }
            // if the selected items are not empty, we're done
            if (lv.SelectedItems.Count > 0)
            {
                return;
            }
            // if the collection of removed items is empty, we cannot do anything
            int removedItemsCount = args.RemovedItems.Count;
            if (removedItemsCount < 1)
            {
                return;
            }
            lv.SelectedItems.Add(
                args.RemovedItems[removedItemsCount - 1]);
        }

        /// <summary>
        /// AddFontsCommand calls this after FontDefinitionsAdd; it visits every CheckBox in
        /// FontListView's visual tree.
        /// </summary>
        internal void ForceFontListViewCheckBoxesUpdateTarget()
        {
            // The list view is designed so that each item has a check box
            // that the user may toggle.  When we refresh the list view
            // due to back-end changes in the font definitions, check-marks
            // in the check box does not always adhere to the back-end
            // discipline -- the check box does not always have a check-mark
            // that reflects whether the item is also checked in the back-end.
            //
            // Therefore, the purpose of the following code is to visit the
            // check boxes in the list view's visual tree and to check whether
            // the binding expression is up to date.  This force-update is
            // necessary because the "normal" update-behavior of a check box
            // is that its binding is changed when the user clicks it,
            // and the UI framework does not distinguish between 
            // programmatic changes to a binding expression's target and
            // the user clicking the checkbox.  To force the checkbox to be
            // updated to reflect the actual boolean value, we need to call
            // UpdateTarget.
            Func<CheckBox, bool> updateCheckBox = (cb) =>
            {
                BindingExpression be = cb.GetBindingExpression(
                    CheckBox.IsCheckedProperty);
                if (be == null)
                {
                    return true;
                }
                IFontDefinition fd = be.DataItem as IFontDefinition;
                if (fd == null)
                {
                    return true;
                }
                bool? checkBoxIsChecked = cb.IsChecked;
                bool fdIsEnabled = fd.IsEnabled;
                // An indeterminate (null) IsChecked never counts as a match, so such a box is
                // always refreshed. A box shown unchecked for a definition whose IsEnabled is true
                // is refreshed too, and UpdateTarget then copies true from the source into
                // IsChecked.
                if (checkBoxIsChecked.HasValue && checkBoxIsChecked == fdIsEnabled)
                {
                    return true;
                }
                be.UpdateTarget();
                return true;
            };
            Tools.VisitVisualChildren<CheckBox>(
                this.FontListView, updateCheckBox);
        }

        /// <summary>
        /// The commands in both maps become executable in this window only between Loaded and
        /// Unloaded, because their bindings are added here and removed in WindowUnloaded.
        /// </summary>
        private void WindowLoaded(object sender, EventArgs args)
        {
            Window wnd = sender as Window;
            CommandTools.BindCommands(wnd.CommandBindings,
                PdfImport.Statics.CommandMap);
            CommandTools.BindCommands(wnd.CommandBindings,
                PdfShxText.Statics.CommandMap);
            InternalUseOnlyUtil.HideMinimizeAndMaximizeButtons(this);
        }

        private void WindowUnloaded(object sender, EventArgs args)
        {
            Window wnd = sender as Window;
            CommandTools.UnbindCommands(wnd.CommandBindings,
                PdfImport.Statics.CommandMap);
            CommandTools.UnbindCommands(wnd.CommandBindings,
                PdfShxText.Statics.CommandMap);
        }
    }
}
