/*
 * Removes a set of font definitions passed as the command parameter. The command is enabled only
 * for a non-empty ICollection<object>. Execution finds the model through the window's DataContext,
 * turns the parameter into an IFontDefinition array, lets FontDefinitionsRemove delete the
 * definitions and count failures, and shows one alert when any removal failed.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Autodesk.AutoCAD.Underlay.PdfImport;

namespace Autodesk.AutoCAD.Underlay.PdfShxText.Commands
{
    class RemoveFontsCommand : System.Windows.Input.RoutedUICommand,
        ICommandHandlers
    {
        public void CanExecuteHandler(object sender,
            CanExecuteRoutedEventArgs e)
        {
            // A null parameter, or one that is not an ICollection<object>, disables the command
            // just as an empty collection does.
            var collection = e.Parameter as System.Collections.Generic.ICollection<object>;
            e.CanExecute = (collection != null && collection.Count > 0);
        }

        public void ExecuteHandler(object sender, ExecutedRoutedEventArgs args)
        {
            // Confirm the environment is as expected:
            //
            // get the main settings dialog
            Window window = null;
            if (!Tools.GetAs(ref window, sender))
            {
                return;
            }
            // get the model
            ISettingsModel settingsModel = null;
            if (!Tools.GetAs(ref settingsModel, window.DataContext))
            {
                return;
            }
            // get parameters
            IFontDefinition[] fds;
            if (!Tools.GetArrayFromObjCollection(out fds, args.Parameter))
            {
                // Returns before touching the model when the parameter cannot be turned into an
                // array.
                return;
            }

            // FontDefinitionsRemove handles errors on a per item
            // basis.
            FontDefinitionsRemoveResults results = new FontDefinitionsRemoveResults();
            settingsModel.FontDefinitionsRemove(results, fds);

            handleFailures(results);
        }

        /// <summary>
        /// Alerts only when TotalFailures is above zero, with a single line built from that count.
        /// </summary>
        private void handleFailures(FontDefinitionsRemoveResults results)
        {
            if (results.TotalFailures == 0)
            {
                return;
            }
            // There was one or more failures
            StringCollection errors = new StringCollection();
            errors.Add(string.Format(
                LocalResources.GetString("IDS_PDFSHXTEXT_REMOVEFONT_SUMMARY_FAILURES"),
                results.TotalFailures));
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
