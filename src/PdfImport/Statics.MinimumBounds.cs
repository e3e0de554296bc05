/*
 * Seeds a window's saved dialog size with its minimum size the first time it opens. Setting the
 * attached flag to true on a Window hooks SourceInitialized and Unloaded. On SourceInitialized,
 * the window's restore bounds are shrunk to MinWidth by MinHeight and written under "Bounds" in
 * the window's user configuration section. This happens only if no bounds were stored there
 * before. Unloaded removes both hooks.
 */
using System;

using Autodesk.AutoCAD.ApplicationServices;

using Core = Autodesk.AutoCAD.ApplicationServices.Core;

using System.Windows;
using System.Windows.Controls;

namespace Autodesk.AutoCAD.Underlay.PdfImport
{
    internal static partial class Statics
    {
        public static readonly DependencyProperty IsMinimumBoundsProperty =
            DependencyProperty.RegisterAttached(
                "IsMinimumBounds",
                typeof(bool),
                typeof(Statics),
                new PropertyMetadata(
                    false,
                    OnIsMinimumBoundsChanged));

        public static bool GetIsMinimumBounds(Control control)
            => (bool)control.GetValue(IsMinimumBoundsProperty);
        public static void SetIsMinimumBounds(Control control, bool value)
            => control.SetValue(IsMinimumBoundsProperty, value);

        private static void OnIsMinimumBoundsChanged(
            DependencyObject sender,
            DependencyPropertyChangedEventArgs args)
        {
            if (!(bool)args.NewValue)
                return;

            // Setting the flag on a control that is not a Window does nothing.
            Window wnd = sender as Window;
            if (wnd == null)
                return;

            wnd.SourceInitialized += OnIsMinimumBoundsSourceInitialized;
            wnd.Unloaded += OnIsMinimumBoundsUnloaded;
        }

        private static void OnIsMinimumBoundsSourceInitialized(
            object sender,
            EventArgs args)
        {
            Window wnd = sender as Window;
            if (wnd == null)
                return;

            // If either minimum is NaN, there is no size to write, so nothing is stored.
            double height = wnd.MinHeight;
            if (double.IsNaN(height))
                return;
            double width = wnd.MinWidth;
            if (double.IsNaN(width))
                return;

            Rect bounds = wnd.RestoreBounds;
            // Changing Width or Height on an empty Rect throws, and it has no position worth
            // keeping.
            if (bounds.IsEmpty)
                return;

            // Any failure while opening or writing the configuration section is swallowed, so the
            // window still opens, just without a seeded size.
            try
            {
                using (IConfigurationSection cs = Core.Application.UserConfigurationManager.OpenDialogSection(wnd))
                {
                    // Writing only when the key is missing keeps a size saved later from being
                    // replaced by this seed.
                    if (!cs.Contains("Bounds"))
                    {
                        // The position is kept and only the size changes. For example, restore
                        // bounds at (100,50) of 800×600 with MinWidth 400 and MinHeight 300 are
                        // stored as (100,50) 400×300.
                        bounds.Height = height;
                        bounds.Width = width;

                        cs.WriteProperty("Bounds", bounds);
                        cs.Close();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private static void OnIsMinimumBoundsUnloaded(
            object sender,
            EventArgs args)
        {
            Window wnd = sender as Window;
            if (wnd == null)
                return;

            // Both hooks are removed so the window is seeded at most once per load.
            wnd.Unloaded -= OnIsMinimumBoundsUnloaded;
            wnd.SourceInitialized -= OnIsMinimumBoundsSourceInitialized;
        }
    }
}
