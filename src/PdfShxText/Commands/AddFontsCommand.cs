/*
 * Adds SHX font files to the model's ordered list at a given index. The handlers take the window
 * from the sender and the ISettingsModel from its DataContext. Execution shows a multi-select
 * open-file dialog rooted at the product fonts folder, checks the integer index parameter, orders
 * the chosen paths by file name and hands them to FontDefinitionsAdd. Afterwards it keeps one list
 * item selected, resynchronizes the dialog's check boxes and shows one alert summarizing any
 * failures.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using Autodesk.AutoCAD.Underlay.PdfImport;

namespace Autodesk.AutoCAD.Underlay.PdfShxText.Commands
{
    class AddFontsCommand : System.Windows.Input.RoutedUICommand,
        ICommandHandlers
    {
        /// <summary>
        /// Enabled only while the list is below the model's limit. The int count and the uint limit
        /// are compared as long, so a count of 10 with a limit of 10 disables the command.
        /// </summary>
        public void CanExecuteHandler(object sender,
            CanExecuteRoutedEventArgs e)
        {
            bool canExecute = false;
            Window w = null;
            if (Tools.GetAs(ref w, sender))
            {
                ISettingsModel model = null;
                if (Tools.GetAs(ref model, w.DataContext))
                {
                    int count = model.FontDefinitions.Count;
                    uint maxCount = model.MaxFontDefinitions;
                    canExecute = count < maxCount;
                }
            }
            e.CanExecute = canExecute;
        }

        public void ExecuteHandler(object sender,
            ExecutedRoutedEventArgs args)
        {
            Window window = null;
            if (!Tools.GetAs(ref window, sender))
            {
                return;
            }
            ISettingsModel settingsModel = null;
            if (!Tools.GetAs(ref settingsModel, window.DataContext))
            {
                return;
            }
            Autodesk.AutoCAD.Windows.OpenFileDialog dlg = createOpenFileDialog(
                sender,
                settingsModel);
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            string[] pathnames = dlg.GetFilenames();

            // Since the command parameter corresponds to an integer index,
            // it's an error if it is something other than an integer.
            if (!Tools.Verify(() => args.Parameter is int))
            {
                return;
            }
            int defsCount = settingsModel.FontDefinitions.Count;
            int insertIndex = (int)args.Parameter;
            // With an empty list any integer index passes. Otherwise the index must be below
            // defsCount, so with three definitions indexes 0 to 2 pass and 3 returns without
            // adding anything.
            if (defsCount > 0 && !Tools.Verify(() => insertIndex < defsCount))
            {
                return;
            }

            StringCollection sortedPathnames = new StringCollection();
            // The paths are sorted and deduplicated by file name before the model sees them, so
            // the order in which files were picked in the dialog does not affect the insertion
            // order.
            buildSortedFilenames(sortedPathnames, pathnames);

            // FontDefinitionsAdd handles errors and peforms a logical
            // insert at the specified position.  For each input that fails
            // to produce a valid font definition, FontDefinitionsAdd
            // increments the expected failure, if it fails due to an
            // unsupported font type, it increments the unsupported type count.
            // 
            // The front end uses the failures information to inform the user
            // about encountered problems with some of the files that were
            // added.
            FontDefinitionsAddResults results = new FontDefinitionsAddResults();
            settingsModel.FontDefinitionsAdd(results, sortedPathnames, insertIndex, true);

            // logically inserted -- MUST make sure that the view reflects
            // the model changes!
            PdfShxTextSettingsDialog settingsDialog = window as PdfShxTextSettingsDialog;
            // The selection and check-box steps below need the concrete dialog; any other window
            // stops here, after the model has already been changed.
            if (!Tools.Verify(() => settingsDialog != null))
            {
                return;
            }

            // make sure that there's always a selected item -- 
            // assuming there are items to select
            var lv = settingsDialog.FontListView;
            if (settingsModel.FontDefinitions.Count > 0
                && lv.SelectedItems.Count == 0)
            {
                // Adding to SelectedItems raises FontDefinitionsSelectionChanged, which returns at
                // once because the selection is now non-empty.
                lv.SelectedItems.Add(lv.Items[0]);
            }

            // We may have changed the check status back in the model.
            // However, the UI doesn't always manifest those changes.  For that
            // reason, we call our special workaround to force the view update.
            settingsDialog.ForceFontListViewCheckBoxesUpdateTarget();

            // Runs last, so the alert appears after the list already shows the added definitions.
            handleFailures(results);
        }

        /// <summary>
        /// Maps each file name without its extension to the full path, so a later path with the
        /// same name replaces an earlier one: fonts\romans.shx followed by extra\romans.shx keeps
        /// only extra\romans.shx. The dictionary compares keys case-sensitively, so Romans and
        /// romans are both kept, and Array.Sort then orders the keys with the default
        /// culture-sensitive string comparison. A pathname that makes GetFileNameWithoutExtension
        /// throw ArgumentException is skipped.
        /// </summary>
        private void buildSortedFilenames(StringCollection result, string[] pathnames)
        {
            uint badPathnames = 0;
            var filenameMap = new Dictionary<string, string>();
            foreach (string pathname in pathnames)
            {
                try
                {
                    string filename = Path.GetFileNameWithoutExtension(pathname);
                    filenameMap[filename] = pathname;
                }
                catch (System.ArgumentException)
                {
                    // path characters is invalid
                    badPathnames += 1;
                    continue;
                }
            }

            var keys = new string[filenameMap.Keys.Count];
            filenameMap.Keys.CopyTo(keys, 0);
            Array.Sort(keys);
            foreach (string key in keys)
            {
                result.Add(filenameMap[key]);
            }
        }

        /// <summary>
        /// Looks up the title as a resource under the key AddFontsOpenFileDialogTitle. A missing
        /// key, a non-string resource or a sender that is not a FrameworkElement all leave the key
        /// text itself as the title.
        /// </summary>
        private Autodesk.AutoCAD.Windows.OpenFileDialog createOpenFileDialog(
            object sender, ISettingsModel settingsModel)
        {
            string titleResourceKey = "AddFontsOpenFileDialogTitle";
            string title = titleResourceKey;
            FrameworkElement el = null;
            if (Tools.GetAs(ref el, sender))
            {
                try
                {
                    title = el.FindResource(title) as string;
                }
                catch (ResourceReferenceKeyNotFoundException)
                {
                    title = null;
                }
                if (title == null)
                {
                    title = titleResourceKey;
                }
            }
            string defaultPathname = settingsModel.ProductFontsFolder();
            // AllowMultiple is what lets GetFilenames return several paths from one pick.
            return new Autodesk.AutoCAD.Windows.OpenFileDialog(
                title,
                defaultPathname,
                "shx",
                "PdfShxText.AddFontsCommand.OpenFileDialog",
                Autodesk.AutoCAD.Windows.OpenFileDialog.OpenFileDialogFlags.AllowMultiple
                | Autodesk.AutoCAD.Windows.OpenFileDialog.OpenFileDialogFlags.DefaultIsFolder);
        }

        /// <summary>
        /// Builds one alert: a total line always, plus an unsupported line when that count is above
        /// zero. For example, TotalFailures 4 with UnsupportedFailures 1 gives two lines.
        /// </summary>
        private void handleFailures(FontDefinitionsAddResults results)
        {
            if (results.TotalFailures == 0)
            {
                return;
            }

            // There was one or more failures
            StringCollection errors = new StringCollection();
            errors.Add(string.Format(
                LocalResources.GetString("IDS_PDFSHXTEXT_ADDFONT_SUMMARY_FAILURES"),
                results.TotalFailures));
            if (results.UnsupportedFailures > 0)
            {
                errors.Add(string.Format(
                    LocalResources.GetString("IDS_PDFSHXTEXT_ADDFONT_SUMMARY_UNSUPPORTED"),
                    results.UnsupportedFailures));
            }
            StringBuilder msg = new StringBuilder();
            foreach (string error in errors)
            {
                msg.AppendLine(error);
            }
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog(
                msg.ToString());
        }
    }
}
