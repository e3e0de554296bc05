/*
 * Small helpers shared by the PDF import and SHX text windows: checks that report a failed
 * condition, typed casts, searches of the logical and visual trees, pushing a text box's text to its
 * binding source, and a system-variable read that falls back to a default.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

using aApp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Autodesk.AutoCAD.Underlay.PdfImport {

    internal static class Tools {

        /// <summary>
        /// Evaluates a condition that should hold; a false result is asserted in debug builds.
        /// </summary>
        public static bool Verify(Func<bool> condition) {
            bool result = condition();
            Debug.Assert(result, "Tools.Verify failed");
            return result;
        }

        /// <summary>
        /// Evaluates a condition that may fail in normal use; a false result is only traced.
        /// </summary>
        public static bool VerifyMessage(Func<bool> condition) {
            bool result = condition();
            if (!result) {
                Debug.WriteLine("Tools.VerifyMessage: condition not met");
            }
            return result;
        }

        public static bool GetAs<T>(ref T result, object obj) where T : class {
            result = obj as T;
            return result != null;
        }

        /// <summary>
        /// The window itself when the sender is one, otherwise the window that hosts it.
        /// </summary>
        public static Window GetAncestorWindow(object sender) {
            var d = sender as DependencyObject;
            if (d == null) {
                return null;
            }
            return (d as Window) ?? Window.GetWindow(d);
        }

        public static T FindVisualAncestor<T>(DependencyObject d) where T : DependencyObject {
            for (var parent = VisualTreeHelper.GetParent(d); parent != null;
                parent = VisualTreeHelper.GetParent(parent)) {
                if (parent is T) {
                    return (T)parent;
                }
            }
            return null;
        }

        /// <summary>
        /// Calls the visitor on each descendant of type T, depth first; the visitor returns false
        /// to stop. Returns false when the visit was stopped.
        /// </summary>
        public static bool VisitVisualChildren<T>(DependencyObject root, Func<T, bool> visitor)
            where T : DependencyObject {
            int count = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < count; ++i) {
                var child = VisualTreeHelper.GetChild(root, i);
                if (child is T && !visitor((T)child)) {
                    return false;
                }
                if (!VisitVisualChildren(child, visitor)) {
                    return false;
                }
            }
            return true;
        }

        public static T FindVisualChild<T>(DependencyObject root) where T : DependencyObject {
            T found = null;
            VisitVisualChildren<T>(root, (child) => {
                found = child;
                return false;
            });
            return found;
        }

        /// <summary>
        /// Looks up the named element in the logical tree first, then in the visual tree, which
        /// also holds the elements that templates create.
        /// </summary>
        public static DependencyObject FindChildByName(DependencyObject root, string name) {
            DependencyObject found = LogicalTreeHelper.FindLogicalNode(root, name);
            if (found == null) {
                VisitVisualChildren<FrameworkElement>(root, (fe) => {
                    if (fe.Name != name) {
                        return true;
                    }
                    found = fe;
                    return false;
                });
            }
            return found;
        }

        /// <summary>
        /// The text box is the element itself or the first one inside it; the expression is that
        /// text box's Text binding, null when it has none.
        /// </summary>
        public static void GetTextBindingExpression(out BindingExpression be, out TextBox tb,
            object element) {
            be = null;
            tb = element as TextBox;
            if (tb == null && element is DependencyObject) {
                tb = FindVisualChild<TextBox>(element as DependencyObject);
            }
            if (tb != null) {
                be = tb.GetBindingExpression(TextBox.TextProperty);
            }
        }

        /// <summary>
        /// Pushes the text box's text to its binding source; false when there is no text box or
        /// the new value fails validation.
        /// </summary>
        public static bool UpdateSourceTextBox(DependencyObject d) {
            GetTextBindingExpression(out BindingExpression be, out TextBox tb, d);
            if (!Verify(() => tb != null)) {
                return false;
            }
            if (be == null) {
                return true;
            }
            be.UpdateSource();
            return !be.HasError;
        }

        public static bool UpdateSourceTextBoxByName(Window wnd, string name) {
            var child = FindChildByName(wnd, name);
            if (!Verify(() => child != null)) {
                return false;
            }
            return UpdateSourceTextBox(child);
        }

        /// <summary>
        /// False when the object is no collection or holds an item that is not a T.
        /// </summary>
        public static bool GetArrayFromObjCollection<T>(out T[] result, object obj) where T : class {
            result = null;
            var items = obj as IEnumerable;
            if (items == null) {
                return false;
            }
            var list = new List<T>();
            foreach (var item in items) {
                var typed = item as T;
                if (typed == null) {
                    return false;
                }
                list.Add(typed);
            }
            result = list.ToArray();
            return true;
        }

        /// <summary>
        /// The host's system variable as T, or the default when it is unknown or of another type.
        /// </summary>
        public static T GetSysVarSafely<T>(string name, T defaultValue) {
            try {
                return (T)aApp.GetSystemVariable(name);
            } catch (System.Exception) {
                return defaultValue;
            }
        }
    }
}
