/*
 * Adds an attached behavior for an enabled, focusable element, set by making the property true. It
 * finds the element's text box, which is the element itself or the first text box inside it, and
 * that box's Text binding. It then queues a call that focuses the box, reloads its text from the
 * binding source and selects all of it. The refocus runs later from the dispatcher queue at Input
 * priority, not inside the property change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Threading;
using System.Windows.Input;

namespace Autodesk.AutoCAD.Underlay.PdfImport
{
    internal static partial class Statics
    {
        /// <summary>
        /// The callback fires only on a change of value, so another refocus needs the value set
        /// back to false first.
        /// </summary>
        public static readonly DependencyProperty IsRefocusOnErrorProperty =
            DependencyProperty.RegisterAttached(
                "IsRefocusOnError",
                typeof(bool),
                typeof(Statics),
                new PropertyMetadata(
                    false,
                    OnIsRefocusOnErrorChanged));
        public static bool GetIsRefocusOnError(Control control)
            => (bool)control.GetValue(IsRefocusOnErrorProperty);
        public static void SetIsRefocusOnError(Control control, bool value)
            => control.SetValue(IsRefocusOnErrorProperty, value);

        private static void OnIsRefocusOnErrorChanged(
            DependencyObject sender,
            DependencyPropertyChangedEventArgs args)
        {
            if (!(bool)args.NewValue)
                return;

            FrameworkElement fe = sender as FrameworkElement;
            // An element that is not focusable or not enabled is skipped with a trace only, no
            // assert.
            if (Tools.Verify(() => fe != null) &&
                Tools.VerifyMessage(() => fe.Focusable) &&
                Tools.VerifyMessage(() => fe.IsEnabled))
            {
                IInputElement ie = sender as IInputElement;
                if (Tools.VerifyMessage(() => ie != null))
                {
                    BindingExpression be = null;
                    TextBox tb = null;

                    Tools.GetTextBindingExpression(
                        out be,
                        out tb,
                        sender);

                    if (Tools.Verify(() => be != null) &&
                        Tools.Verify(() => tb != null))
                    {
                        fe.Dispatcher.BeginInvoke(
                            System.Windows.Threading.DispatcherPriority.Input,
                            new ThreadStart(
                                () => {
                                    RefocusTextBox(ie, tb, be);
                                    return;
                                }));
                    }
                }
            }
        }

        private static void RefocusTextBox(
            IInputElement ie,
            TextBox tb,
            BindingExpression be)
        {
            bool isFocusSet = Tools.VerifyMessage(() => tb.Focus());
            IInputElement focused = System.Windows.Input.Keyboard.Focus(tb);
            bool isFocused = Tools.VerifyMessage(() => focused == tb);
            if (isFocusSet & isFocused)
            {
                // Runs only when both focus calls succeed. UpdateTarget replaces the box's text
                // with the source value: if the source holds 2.5 and the box shows abc, the box
                // shows 2.5 again, selected for overtyping.
                be.UpdateTarget();
                tb.SelectAll();
            }
        }
    }
}
