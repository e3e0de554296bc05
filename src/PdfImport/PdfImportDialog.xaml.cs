/*
 * Creates the DataContext around the import model, binds the shared command map once the window is
 * loaded, and acts as the accept handler that validates input before the window closes. On load it
 * reads the IsSpecifyInsertionPoint setting from the user's dialog configuration section. On
 * unload it disposes the DataContext's page collection and writes the setting back only if the
 * dialog was accepted. Configuration errors are swallowed, so a missing or unreadable section
 * leaves the setting at false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using aApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.AutoCAD.Underlay.PdfImport {
    /// <summary>
    /// Interaction logic for PdfImportDialog.xaml
    /// </summary>
    public partial class PdfImportDialog : Window, Commands.IAcceptCommandHandler {
        #region Constructor
        //
        public PdfImportDialog(IImportModel im) {
            InitializeComponent();
            // The same instance is kept in m_dc, so the handlers below can reach it without
            // casting the DataContext property.
            DataContext = m_dc = new DataContext(this, im);
        }

        #endregion

        #region Event/command logic

        /// <summary>
        /// AcceptCommand calls this before it closes the window; returning false keeps the dialog
        /// open.
        /// </summary>
        public bool CanAcceptCommand(object sender, ExecutedRoutedEventArgs args) {
            var wnd = Tools.GetAncestorWindow(sender);
            if (!Tools.Verify(() => wnd != null)) {
                return false;
            }
            //
            // Parameter is a comma- or semicolon-separated list of text box
            // names whose bindings are pushed to their sources first.
            //
            bool canAccept = true;
            var textBoxNames = args.Parameter as string;
            if (!string.IsNullOrEmpty(textBoxNames)) {
                // Example: "A; B" splits into "A" and " B", which are trimmed to A and B. Empty
                // pieces from doubled separators are skipped, and the first name whose binding
                // update fails stops the loop and rejects the accept.
                foreach (var rawNameItem in textBoxNames.Split(new char[] { ',', ';' })) {
                    var nameItem = rawNameItem.Trim();
                    if (nameItem.Length > 0) {
                        if (!Tools.UpdateSourceTextBoxByName(wnd, nameItem)) {
                            canAccept = false;
                            break;
                        }
                    }
                }
                if (!canAccept) {
                    return false;
                }
            }
            //
            // need to update model from UI, return false if update fails:
            //
            string msg;
            // ToModel runs after the loop so that the text-box values are already in their
            // sources; a failure with an empty message rejects the accept without an alert.
            canAccept = m_dc.ToModel(out msg);
            if (!canAccept && msg.Length > 0) {
                aApp.ShowAlertDialog(msg);
            }
            return canAccept;
        }

        // Load config values from section.
        private void LoadConfiguration(DataContext dc) {
            try {
                using (var dialogSection = aApp.UserConfigurationManager.OpenDialogSection(this)) {
                    // The default false is used when the property was never written; the cast
                    // expects the stored value to be a bool.
                    object value = dialogSection.ReadProperty("IsSpecifyInsertionPoint", false);
                    dc.IsSpecifyInsertionPoint = (bool)value;


                    dialogSection.Close();
                }
            } catch (System.Exception) { }
        }

        // Save config values to section.
        private void SaveConfiguration(DataContext dc) {
            try {
                using(var dialogSection = aApp.UserConfigurationManager.OpenDialogSection(this)) {
                    dialogSection.WriteProperty("IsSpecifyInsertionPoint", dc.IsSpecifyInsertionPoint);

                    dialogSection.Close();
                }
            } catch (System.Exception) { }
        }

        private void WindowContentRendered(object sender, EventArgs args) {
            try {
                // Runs once the window content has first rendered; any exception is swallowed so
                // that it does not leave the event.
                m_dc.FromPages();
            } catch (System.Exception) { }
        }

        private void WindowLoaded(object sender, EventArgs args) {
            // The commands are bound before the configuration is read, both on the window that
            // raised Loaded.
            CommandTools.BindCommands(
                (sender as Window).CommandBindings,
                Statics.CommandMap);
            LoadConfiguration(m_dc);
        }

        // Save configuration settings on unload
        private void WindowUnloaded(object sender, EventArgs args) {
            // The page collection may be null. It is disposed whether the dialog was accepted or
            // cancelled.
            m_dc.Pages?.Dispose();
            // DialogResult is null when the window closed without AcceptCommand, for example
            // through CancelCommand, so only an accepted dialog saves.
            if (DialogResult != null && DialogResult.Value) {
                SaveConfiguration(m_dc);
            }
        }

        #endregion        

        #region Data

        DataContext m_dc;
        #endregion
    }
}
