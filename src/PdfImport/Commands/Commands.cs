/*
 * Supplies the routed-command handlers behind the dialog's accept, browse, cancel, help, options
 * and focus actions. Each class reports CanExecute as always true and does its work in
 * ExecuteHandler, mostly finding the hosting window from the sender through
 * Tools.GetAncestorWindow. Accept first lets a sender that implements IAcceptCommandHandler veto
 * the close, then sets DialogResult to true, which is the flag the dialog checks before saving its
 * settings. Browse reads and writes the file name through the window's DataContext and its
 * ImportModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.IO.Compression;

using aApp = Autodesk.AutoCAD.ApplicationServices.Application;
using aStatics = Autodesk.AutoCAD.Underlay.PdfImport.Statics;

namespace Autodesk.AutoCAD.Underlay.PdfImport.Commands {
    // The accept command handler.
    internal class AcceptCommand : RoutedUICommand, ICommandHandlers {

        public void CanExecuteHandler(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        /// <summary>
        /// The event is marked handled before any check, so the command stops routing even when the
        /// sender vetoes the accept or no window is found.
        /// </summary>
        public void ExecuteHandler(object sender, ExecutedRoutedEventArgs args) {
            args.Handled = true;
            bool goodToGo = true;

            // A sender without IAcceptCommandHandler is accepted without checks; one that has it,
            // such as PdfImportDialog, can return false to keep the window open.
            if (sender is IAcceptCommandHandler) {
                goodToGo = (sender as IAcceptCommandHandler).CanAcceptCommand(sender, args);
            }

            if (goodToGo) {
                var wnd = Tools.GetAncestorWindow(sender);
                if (Tools.Verify(() => wnd != null)) {
                    // DialogResult true marks the dialog as accepted; WindowUnloaded saves the
                    // configuration only in that case.
                    wnd.DialogResult = true;
                    wnd.Close();
                }
            }
        }
    }

    internal class BrowseFileCommand : RoutedUICommand, ICommandHandlers {

        public void CanExecuteHandler(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        public void ExecuteHandler(object sender, ExecutedRoutedEventArgs args) {
            var wnd = Tools.GetAncestorWindow(sender);
            if (wnd == null) {
                return;
            }
            var dCtx = wnd.DataContext as DataContext;
            if (dCtx == null) {
                return;
            }
            //
            var curFullName = dCtx.Filename;
            // With no current file the base directory stays empty; otherwise it is the folder of
            // the current name, e.g. C:\Plans\a.pdf gives C:\Plans.
            var curBaseDir = string.Empty;
            if (!string.IsNullOrEmpty(curFullName)) {
                curBaseDir = Path.GetDirectoryName(curFullName);
            }

            // The name is passed by ref and written back to the DataContext only when the file
            // dialog reports success, so cancelling it leaves the current file unchanged.
            if (dCtx.ImportModel.GetFileDialog(ref curFullName, curBaseDir)) {
                dCtx.Filename = curFullName;
            }
        }
    }

    internal class CancelCommand : RoutedUICommand, ICommandHandlers {

        public void CanExecuteHandler(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        public void ExecuteHandler(object sender, ExecutedRoutedEventArgs args) {
            var wnd = Tools.GetAncestorWindow(sender);
            if (wnd == null) {
                return;
            }
            // Closes without setting DialogResult, so the accepted-only configuration save in
            // WindowUnloaded is skipped.
            wnd.Close();
        }
    }

    internal class HelpCommand : RoutedUICommand, ICommandHandlers {

        public void CanExecuteHandler(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        public void ExecuteHandler(object sender, ExecutedRoutedEventArgs args) {
            // The command parameter must be a non-null string holding the help topic id; anything
            // else stops here after the Verify check.
            if (!Tools.Verify(() => args.Parameter != null)) {
                return;
            }
            if (!Tools.Verify(() => args.Parameter is string)) {
                return;
            }
            var topicId = args.Parameter as string;
            aApp.InvokeHelp(null, topicId);
        }
    }

    internal class OptionsCommand : RoutedUICommand, ICommandHandlers {

        public void CanExecuteHandler(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        public void ExecuteHandler(object sender, ExecutedRoutedEventArgs args) {
            Autodesk.AutoCAD.Internal.Utils.InvokeOptionsDialog(
                "0",
                false,
                7349,
                true);
        }
    }

    internal class SetFocusCommand : RoutedUICommand, ICommandHandlers {

        public void CanExecuteHandler(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        public void ExecuteHandler(object sender, ExecutedRoutedEventArgs args) {
            Window ancestorWindow = null;
            // A false result from GetAs means there is no window to search, so the command
            // returns.
            if (!Tools.GetAs<Window>(ref ancestorWindow, sender)) {
                return;
            }
            // The parameter is the x:Name of the element to focus; each check below returns
            // quietly, because Focus cannot succeed on a missing, unfocusable or disabled element.
            var targetName = args.Parameter as string;
            if (targetName == null) {
                return;
            }
            var childElement = Tools.FindChildByName(ancestorWindow, targetName);
            if (childElement == null) {
                return;
            }
            var ue = childElement as UIElement;
            if (ue == null) {
                return;
            }
            if (!ue.Focusable) {
                return;
            }
            if (!ue.IsEnabled) {
                return;
            }
            Tools.Verify(() => ue.Focus());
        }
    }
}
