/*
 * Checks or unchecks the font definitions passed as the command parameter. Like the move and
 * remove commands it finds the model through the window's DataContext; all the definitions take
 * the opposite of the first one's state, and the dialog's check boxes are then resynchronized.
 */
using System.Windows;
using System.Windows.Input;
using Autodesk.AutoCAD.Underlay.PdfImport;

namespace Autodesk.AutoCAD.Underlay.PdfShxText.Commands
{
    class ToggleFontDefinitionCommand : System.Windows.Input.RoutedUICommand,
        ICommandHandlers
    {
        public void CanExecuteHandler(object sender,
            CanExecuteRoutedEventArgs e)
        {
            bool canExecute = false;
            Window window = null;
            if (Tools.GetAs(ref window, sender))
            {
                ISettingsModel settingsModel = null;
                if (Tools.GetAs(ref settingsModel, window.DataContext))
                {
                    IFontDefinition[] fds;
                    canExecute = Tools.GetArrayFromObjCollection(out fds, e.Parameter)
                        && fds.Length > 0;
                }
            }
            e.CanExecute = canExecute;
        }

        public void ExecuteHandler(object sender, ExecutedRoutedEventArgs args)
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
            IFontDefinition[] fds;
            if (!Tools.GetArrayFromObjCollection(out fds, args.Parameter))
            {
                return;
            }
            if (fds.Length == 0)
            {
                return;
            }
            bool isEnabled = !fds[0].IsEnabled;
            foreach (IFontDefinition fd in fds)
            {
                fd.IsEnabled = isEnabled;
            }

            // the check boxes don't always follow a change made in the model
            PdfShxTextSettingsDialog dlg = null;
            if (Tools.GetAs(ref dlg, sender))
            {
                dlg.ForceFontListViewCheckBoxesUpdateTarget();
            }
        }
    }
}
