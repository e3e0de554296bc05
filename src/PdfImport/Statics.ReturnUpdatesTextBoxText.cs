/*
 * Makes the Return key on a marked element run a private routed command that calls
 * Tools.UpdateSourceTextBox on that element. Setting the attached flag to true on a UIElement adds
 * a command binding and a Return key binding for one shared command instance. The key binding
 * raises the command on the element, and the element's own command binding handles it there.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Autodesk.AutoCAD.Underlay.PdfImport
{
    internal static partial class Statics
    {
        public static readonly DependencyProperty ReturnUpdatesTextBoxTextProperty =
            DependencyProperty.RegisterAttached(
                "ReturnUpdatesTextBoxText",
                typeof(bool),
                typeof(Statics),
                new PropertyMetadata(
                    false,
                    OnReturnUpdatesTextBoxTextChanged));

        /// <summary>
        /// A single object both is the routed command and supplies its execute and can-execute
        /// handlers, so it can be bound to itself.
        /// </summary>
        private class UpdateTextBoxTextCommand :
            RoutedUICommand,
            ICommandHandlers
        {
            public void CanExecuteHandler(object sender, CanExecuteRoutedEventArgs e)
            {
                // The command is always executable, so Return always runs the update on a bound
                // element.
                e.CanExecute = true;
            }

            public void ExecuteHandler(object sender, ExecutedRoutedEventArgs args)
            {
                // The sender is the element whose CommandBinding caught the command, which is the
                // element carrying the flag.
                DependencyObject ue = sender as DependencyObject;
                if (!Tools.Verify(() => ue != null))
                    return;

                Tools.UpdateSourceTextBox(ue);
            }

            public UpdateTextBoxTextCommand()
            {
            }
        }

        /// <summary>
        /// One instance is shared by every element that sets the flag.
        /// </summary>
        private static UpdateTextBoxTextCommand s_UpdateTextBoxTextCommand =
            new UpdateTextBoxTextCommand();

        public static bool GetReturnUpdatesTextBoxText(Control control)
            => (bool)control.GetValue(ReturnUpdatesTextBoxTextProperty);
        public static void SetReturnUpdatesTextBoxText(Control control, bool value)
            => control.SetValue(ReturnUpdatesTextBoxTextProperty, value);

        private static void OnReturnUpdatesTextBoxTextChanged(
            DependencyObject sender,
            DependencyPropertyChangedEventArgs args)
        {
            // Only a true value adds bindings.
            if (!(bool)args.NewValue)
                return;

            UIElement ue = sender as UIElement;
            if (Tools.Verify(() => ue != null))
            {
                ICommandHandlers handlers = s_UpdateTextBoxTextCommand;
                ICommand updater = s_UpdateTextBoxTextCommand;
                // Both bindings go on the same element, so the command raised by the key binding
                // is handled by that element's own command binding.
                ue.CommandBindings.Add(
                    new CommandBinding(
                        updater,
                        handlers.ExecuteHandler,
                        handlers.CanExecuteHandler));
                ue.InputBindings.Add(
                    new KeyBinding(updater, new KeyGesture(Key.Return)));
            }
        }
    }
}
