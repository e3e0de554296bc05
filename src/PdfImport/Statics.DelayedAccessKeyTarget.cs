/*
 * Lets an element hand its access key on to another element named by a string. When a non-empty
 * name is set on a FrameworkElement, an access-key handler and an Unloaded hook are attached to
 * it. On each key press the name is looked up in the element's window, and the key is redirected
 * there if the match is a focusable, enabled UIElement. On unload both hooks are removed again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Autodesk.AutoCAD.Underlay.PdfImport
{
    internal static partial class Statics
    {
        /// <summary>
        /// The default is null. Each change runs OnDelayedAccessKeyTargetChanged, which attaches
        /// handlers only for a non-empty name.
        /// </summary>
        public static readonly DependencyProperty DelayedAccessKeyTargetProperty =
            DependencyProperty.RegisterAttached(
                "DelayedAccessKeyTarget",
                typeof(string),
                typeof(Statics),
                new PropertyMetadata(
                    null,
                    OnDelayedAccessKeyTargetChanged));
        public static string GetDelayedAccessKeyTarget(Control control)
            => control.GetValue(DelayedAccessKeyTargetProperty) as string;
        public static void SetDelayedAccessKeyTarget(Control control, string value)
            => control.SetValue(DelayedAccessKeyTargetProperty, value);

        private static void OnDelayedAccessKeyTargetChanged(
            DependencyObject sender,
            DependencyPropertyChangedEventArgs args)
        {
            // A null or empty name adds no handlers.
            if (string.IsNullOrEmpty(args.NewValue as string))
                return;

            FrameworkElement fe = sender as FrameworkElement;
            if (!Tools.Verify(() => fe != null))
                return;

            // This handler and the Unloaded hook are removed together in
            // OnDelayedAccessKeyTargetUnloaded.
            AccessKeyManager.AddAccessKeyPressedHandler(sender, OnDelayedAccessKeyTargetAccessKeyPressed);
            fe.Unloaded += OnDelayedAccessKeyTargetUnloaded;
        }

        private static void OnDelayedAccessKeyTargetAccessKeyPressed(
            object sender, AccessKeyPressedEventArgs args)
        {
            // The name is read again on every press and resolved against the window that holds the
            // sender at that moment. The target therefore does not need to exist when the property
            // is set.
            string targetName =
                GetDelayedAccessKeyTarget(
                    sender as Control);
            Window wnd = Tools.GetAncestorWindow(sender);
            if (Tools.Verify(() => wnd != null))
            {
                DependencyObject target =
                    Tools.FindChildByName(
                        wnd,
                        targetName);
                if (Tools.Verify(() => target != null))
                {
                    UIElement ue = target as UIElement;
                    if (Tools.Verify(() => ue != null) &&
                        Tools.VerifyMessage(() => ue.Focusable) &&
                        Tools.VerifyMessage(() => ue.IsEnabled))
                    {
                        // Setting Target sends the access key to the named element instead of the
                        // sender. If any check above fails, the default target stays.
                        args.Target = ue;
                    }
                }
            }
        }

        /// <summary>
        /// Detaches both handlers when the element unloads, so the static handlers no longer
        /// reference it.
        /// </summary>
        private static void OnDelayedAccessKeyTargetUnloaded(
            object sender, RoutedEventArgs args)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (!Tools.Verify(() => fe != null))
                return;

            fe.Unloaded -= OnDelayedAccessKeyTargetUnloaded;
            AccessKeyManager.RemoveAccessKeyPressedHandler(sender as DependencyObject, OnDelayedAccessKeyTargetAccessKeyPressed);
        }
    }
}
