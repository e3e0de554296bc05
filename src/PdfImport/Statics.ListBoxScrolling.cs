/*
 * Adds two attached behaviors for list boxes. IsScrolledToSelection, once set true, scrolls each
 * newly selected item into view. Its hooks come off when the list box unloads and go back on at
 * its next Loaded. SyncScrollToIndex names a scroll bar in the list box's ScrollViewer template.
 * After load, each ScrollChanged of that viewer selects the item whose index equals the bar's
 * value. The handlers keep no fields: each call finds the list box, viewer and bar again from the
 * sender.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Autodesk.AutoCAD.Underlay.PdfImport
{
    internal static partial class Statics
    {
        public static readonly DependencyProperty IsScrolledToSelectionProperty =
            DependencyProperty.RegisterAttached(
                "IsScrolledToSelection",
                typeof(bool),
                typeof(Statics),
                new PropertyMetadata(
                    false,
                    OnIsScrolledToSelectionChanged));
        public static bool GetIsScrolledToSelection(Control control)
            => (bool)control.GetValue(IsScrolledToSelectionProperty);
        public static void SetIsScrolledToSelection(Control control, bool value)
            => control.SetValue(IsScrolledToSelectionProperty, value);

        private static void OnIsScrolledToSelectionChanged(
            DependencyObject sender,
            DependencyPropertyChangedEventArgs args)
        {
            if (!(bool)args.NewValue)
                return;

            ListBox lb = sender as ListBox;
            if (!Tools.Verify(() => lb != null))
                return;

            // Hooked at once, not on Loaded, so it also works on a list box that is already
            // loaded.
            lb.SelectionChanged += OnIsScrolledToSelectionSelectionChanged;
            lb.Unloaded += OnIsScrolledToSelectionUnloaded;
        }

        /// <summary>
        /// With several items selected at once, only AddedItems[0] is scrolled to. A change that
        /// only deselects leaves AddedItems empty and does nothing.
        /// </summary>
        private static void OnIsScrolledToSelectionSelectionChanged(
            object sender, SelectionChangedEventArgs args)
        {
            ListBox lb = sender as ListBox;
            if (!Tools.Verify(() => lb != null))
                return;

            if (args.AddedItems == null)
                return;
            if (args.AddedItems.Count == 0)
                return;

            lb.ScrollIntoView(args.AddedItems[0]);
        }

        /// <summary>
        /// Trades both hooks for one Loaded hook, so an unloaded list box gets no events and a
        /// reload puts back exactly one copy of each; the cycle can repeat any number of times.
        /// </summary>
        private static void OnIsScrolledToSelectionUnloaded(
            object sender, RoutedEventArgs args)
        {
            ListBox lb = sender as ListBox;
            if (!Tools.Verify(() => lb != null))
                return;

            lb.Unloaded -= OnIsScrolledToSelectionUnloaded;
            lb.SelectionChanged -= OnIsScrolledToSelectionSelectionChanged;
            lb.Loaded += OnIsScrolledToSelectionLoaded;
        }

        private static void OnIsScrolledToSelectionLoaded(
            object sender, RoutedEventArgs args)
        {
            ListBox lb = sender as ListBox;
            if (!Tools.Verify(() => lb != null))
                return;

            // Removes itself first, so only the next Unloaded re-arms it and repeated loads do not
            // stack handlers.
            lb.Loaded -= OnIsScrolledToSelectionLoaded;
            lb.SelectionChanged += OnIsScrolledToSelectionSelectionChanged;
            lb.Unloaded += OnIsScrolledToSelectionUnloaded;
        }

        /// <summary>
        /// Holds a part name from the ScrollViewer's template, not the list box's, and an empty
        /// name fails the Verify in GetScrollParts. Any change of value arms the Loaded hook, not
        /// just a change to some particular value.
        /// </summary>
        public static readonly DependencyProperty SyncScrollToIndexProperty =
            DependencyProperty.RegisterAttached(
                "SyncScrollToIndex",
                typeof(string),
                typeof(Statics),
                new PropertyMetadata(
                    string.Empty,
                    OnSyncScrollToIndexChanged));
        public static string GetSyncScrollToIndex(Control control)
            => (string)control.GetValue(SyncScrollToIndexProperty);
        public static void SetSyncScrollToIndex(Control control, string value)
            => control.SetValue(SyncScrollToIndexProperty, value);

        /// <summary>
        /// Succeeds only when the list box, its first ScrollViewer and a ScrollBar under the stored
        /// name are all found; otherwise it returns false with all three outs null.
        /// </summary>
        private static bool GetScrollParts(
            out ListBox lbFound,
            out ScrollViewer svFound,
            out ScrollBar sbFound,
            DependencyObject root)
        {
            bool found = false;

            lbFound = null;
            sbFound = null;
            svFound = null;

            // root is the list box itself when called from Loaded, and the ScrollViewer inside it
            // when called from the viewer's events, hence the walk up.
            ListBox lb = root as ListBox;
            if (lb == null)
            {
                lb = Tools.FindVisualAncestor<ListBox>(root);
                if (lb == null)
                    return found;
            }

            string partName = GetSyncScrollToIndex(lb);
            if (Tools.Verify(() => !string.IsNullOrEmpty(partName)))
            {
                ScrollViewer sv =
                    Tools.FindVisualChild<ScrollViewer>(lb);
                if (sv != null)
                {
                    // Passing sv as the templated parent searches the ScrollViewer's own template,
                    // so the name must be declared there. A match that is not a ScrollBar counts
                    // as not found.
                    object o =
                    sv.Template.FindName(partName, sv);
                    if (o != null)
                    {
                        ScrollBar sb = o as ScrollBar;
                        if (sb != null)
                        {
                            lbFound = lb;
                            sbFound = sb;
                            svFound = sv;
                            found = true;
                        }
                    }
                }
            }

            return found;
        }

        private static void OnSyncScrollToIndexChanged(
            DependencyObject sender,
            DependencyPropertyChangedEventArgs args)
        {
            ListBox lb = sender as ListBox;
            if (!Tools.Verify(() => lb != null))
                return;

            // Waits for Loaded, since GetScrollParts searches the visual tree that the template
            // builds.
            lb.Loaded += OnSyncScrollToIndexListBoxLoaded;
        }

        private static void OnSyncScrollToIndexListBoxLoaded(
            object sender,
            RoutedEventArgs args)
        {
            ListBox lb = sender as ListBox;
            if (!Tools.Verify(() => lb != null))
                return;

            lb.Loaded -= OnSyncScrollToIndexListBoxLoaded;

            ScrollBar sb = null;
            ScrollViewer sv = null;
            if (!Tools.Verify(() => GetScrollParts(out lb, out sv, out sb, sender as DependencyObject)))
                return;

            sv.ScrollChanged += OnSyncScrollToIndexScrollChanged;
            sv.Unloaded += OnSyncScrollToIndexUnloaded;
        }

        private static void OnSyncScrollToIndexScrollChanged(
            object sender,
            ScrollChangedEventArgs args)
        {
            ListBox lb = null;
            ScrollBar sb = null;
            ScrollViewer sv = null;
            if (!Tools.Verify(() => GetScrollParts(out lb, out sv, out sb, sender as DependencyObject)))
                return;

            double max = sb.Maximum;
            double min = sb.Minimum;
            // Syncs only when the bar has one step per item. With 20 items and Minimum 0, Maximum
            // must be 19, since 19 - 0 + 1 = 20. A bar ranging 0 to 450 fails this test and the
            // selection stays.
            if (max - min + 1 != lb.Items.Count)
                return;

            if (!lb.IsVisible)
                return;

            // The cast truncates, so a Value of 7.6 selects index 7. Assigning only on a
            // difference avoids a SelectionChanged for the same index.
            int index = (int)sb.Value;
            if (lb.SelectedIndex != index)
                lb.SelectedIndex = index;
        }

        private static void OnSyncScrollToIndexUnloaded(object sender, RoutedEventArgs args)
        {
            ListBox lb = null;
            ScrollBar sb = null;
            ScrollViewer sv = null;
            // Here a failed lookup returns without a Verify. The Loaded hook makes the next load
            // look the parts up again.
            if (!GetScrollParts(out lb, out sv, out sb, sender as DependencyObject))
                return;

            sv.Unloaded -= OnSyncScrollToIndexUnloaded;
            sv.ScrollChanged -= OnSyncScrollToIndexScrollChanged;
            lb.Loaded += OnSyncScrollToIndexListBoxLoaded;
        }
    }
}
