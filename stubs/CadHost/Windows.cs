// Stand-in for the CAD host's window helpers: task dialogs on the command line, WinForms controls, scaling, images.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Internal.Windows;
using Autodesk.AutoCAD.Windows.ToolPalette;
using Autodesk.Windows;
using Autodesk.Windows.Forms;

namespace Autodesk.Windows
{
    // Prints its title and texts on the command line instead of opening a window.
    public class TaskDialog
    {
        private string m_instruction, m_content;

        public string WindowTitle { get; set; }

        // The source names a definitions set; the id one dialog of it; %Name% in its texts is substituted.
        public static TaskDialog CreateFromFile(string source, string id, Dictionary<string, string> substitutes)
        {
            if (!AcadTaskDialogs.Definitions.TryGetValue(id, out string[] texts) || source != AcadTaskDialogs.Source())
                throw new ArgumentException("No task dialog " + id + " in " + source);
            Func<string, string> sub = t => substitutes == null ? t : substitutes.Aggregate(t, (s, kv) => s.Replace("%" + kv.Key + "%", kv.Value));
            return new TaskDialog { WindowTitle = sub(texts[0]), m_instruction = sub(texts[1]), m_content = sub(texts[2]) };
        }

        public void Show(IntPtr hwndOwner)
        {
            Editor.Write("\n" + WindowTitle + ": " + m_instruction + "\n" + m_content + "\n");
        }
    }

    // One axis of a scale factor: integers scaled by it stay integers.
    public struct ScaleFactor1D : IEquatable<ScaleFactor1D>
    {
        internal ScaleFactor1D(double value) { Value = value; }
        internal double Value { get; }
        internal int Scale(int value) => (int)Math.Round(value * Value, MidpointRounding.AwayFromZero);
        public int Scale(int value, ScaleFactorAction action, ScaleFactorRounding rounding) => Scale(value);
        public static int operator *(int value, ScaleFactor1D factor) => factor.Scale(value);
        public bool Equals(ScaleFactor1D other) => Value == other.Value;
        public override bool Equals(object obj) => obj is ScaleFactor1D f && Equals(f);
        public override int GetHashCode() => Value.GetHashCode();
    }

    public struct ScaleFactor2D : IEquatable<ScaleFactor2D>
    {
        public static readonly ScaleFactor2D One = new ScaleFactor2D(1.0, 1.0);
        internal ScaleFactor2D(double x, double y) { X = new ScaleFactor1D(x); Y = new ScaleFactor1D(y); }
        public ScaleFactor1D X { get; }
        public ScaleFactor1D Y { get; }
        public Size Scale(Size size) => new Size(X.Scale(size.Width), Y.Scale(size.Height));
        public bool Equals(ScaleFactor2D other) => X.Equals(other.X) && Y.Equals(other.Y);
        public override bool Equals(object obj) => obj is ScaleFactor2D f && Equals(f);
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode();
        public static bool operator ==(ScaleFactor2D a, ScaleFactor2D b) => a.Equals(b);
        public static bool operator !=(ScaleFactor2D a, ScaleFactor2D b) => !a.Equals(b);
    }

    public static class ScaleExtensions
    {
        public static ScaleFactor2D ToScaleFactor2D(this SizeF factor) => new ScaleFactor2D(factor.Width, factor.Height);
        public static int MakeSafe(this int value, int min, int max) => Math.Max(min, Math.Min(max, value));
    }

    // Reads an image embedded as a WPF resource of the assembly that a pack URI names.
    public static class AdaptiveImage
    {
        public static Bitmap Bitmap(Uri uri)
        {
            string path = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/');
            int sep = path.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            string assemblyName = path.Substring(0, sep);
            string key = path.Substring(sep + ";component/".Length).ToLowerInvariant();
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName)
                                ?? Assembly.Load(assemblyName);
            using (Stream res = assembly.GetManifestResourceStream(assemblyName + ".g.resources"))
            using (ResourceReader reader = new ResourceReader(res))
            {
                foreach (DictionaryEntry entry in reader)
                {
                    if ((string)entry.Key != key)
                        continue;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        ((Stream)entry.Value).CopyTo(ms);
                        ms.Position = 0;
                        using (Bitmap loaded = new Bitmap(ms))
                            return new Bitmap(loaded);
                    }
                }
            }
            throw new FileNotFoundException("No resource " + key + " in " + assemblyName);
        }
    }
}

namespace Autodesk.Windows.Forms
{
    public static class FormExtensions
    {
        public static void EnableDefaultAutoScale(this Form form, AutoScaleMode mode = AutoScaleMode.Dpi, bool scaleFont = true)
        {
            form.AutoScaleMode = mode;
        }
    }

    // Keeps the scale factor that a control has been scaled by.
    public static class ContainerExtensions
    {
        private static readonly ConditionalWeakTable<Control, StrongBox<ScaleFactor2D>> s_scales = new ConditionalWeakTable<Control, StrongBox<ScaleFactor2D>>();

        public static void OnScaleControl(this Control control, SizeF factor)
        {
            StrongBox<ScaleFactor2D> box = s_scales.GetValue(control, c => new StrongBox<ScaleFactor2D>(ScaleFactor2D.One));
            box.Value = new ScaleFactor2D(box.Value.X.Value * factor.Width, box.Value.Y.Value * factor.Height);
        }

        public static ScaleFactor2D GetAbsoluteScaleFactor(this Control control) =>
            s_scales.TryGetValue(control, out StrongBox<ScaleFactor2D> box) ? box.Value : ScaleFactor2D.One;
    }
}

namespace Autodesk.Internal.Windows
{
    // A tooltip shown at the mouse pointer, over the control it was set for.
    public class ControlToolTip
    {
        private readonly ToolTip m_tip = new ToolTip();
        private Control m_owner;

        public object Content { get; set; }
        public bool IsOpen { get; private set; }

        public void SetToolTipForChildItems(Control control) => m_owner = control;

        public void Show()
        {
            if (m_owner != null && m_owner.IsHandleCreated)
                m_tip.Show(Convert.ToString(Content), m_owner, m_owner.PointToClient(Cursor.Position + new Size(12, 16)));
            IsOpen = true;
        }

        public void Close(bool immediately)
        {
            if (m_owner != null && m_owner.IsHandleCreated)
                m_tip.Hide(m_owner);
            IsOpen = false;
        }
    }
}

namespace Autodesk.AutoCAD.Internal.Windows
{
    public enum ScaleFactorAction { Auto }
    public enum ScaleFactorRounding { Nearest }
}

namespace Autodesk.AutoCAD.Internal.Forms
{
    // Help topics by control; InvokeHelp opens the focused control's topic (with the prefix), else the dialog's.
    public class HelpProvider
    {
        public const string HIDOK = "HIDOK";
        public const string HIDCANCEL = "HIDCANCEL";
        public const string HIDHELP = "HIDHELP";

        private readonly Dictionary<Component, string> m_topics = new Dictionary<Component, string>();

        public string HelpTopic { get; set; }
        public string HelpPrefix { get; set; }
        public Autodesk.Internal.Windows.ControlToolTip ToolTip { get; } = new Autodesk.Internal.Windows.ControlToolTip();

        public void Add(Component component, string topic) => m_topics[component] = topic;

        public void InvokeHelp()
        {
            Control focused = m_topics.Keys.OfType<Control>().FirstOrDefault(c => c.Focused);
            string topic = focused != null && !m_topics[focused].StartsWith("HID", StringComparison.Ordinal) ? HelpPrefix + m_topics[focused] : HelpTopic;
            ApplicationServices.Application.InvokeHelp(null, topic);
        }
    }

    public class ExColumnHeader : ColumnHeader
    {
        public bool AllowCellEdit { get; set; } = true;
    }

    public class ExListView : ListView
    {
        public bool DoubleClickActivation { get; set; }
        public ContextMenuStrip HeaderContextMenu { get; set; }
        public int LastRightClickedColumn { get; set; } = -1;
        public int SortColumn { get; set; } = -1;
        public bool SortOnColumnClick { get; set; }

        // Column widths follow the form's scaling once it is loaded.
        public void EnableAutoScaleColumnHeader(Form form)
        {
            form.Load += (s, e) =>
            {
                ScaleFactor2D f = form.GetAbsoluteScaleFactor();
                if (f != ScaleFactor2D.One)
                    foreach (ColumnHeader c in Columns)
                        c.Width = f.X.Scale(c.Width);
            };
        }

        public bool GetColumnHeaderRect(int index, ref Rectangle rect)
        {
            if (View != View.Details || HeaderStyle == ColumnHeaderStyle.None || index < 0 || index >= Columns.Count)
                return false;
            int x = 0;
            for (int i = 0; i < index; i++)
                x += Columns[i].Width;
            rect = new Rectangle(x, 0, Columns[index].Width, Font.Height + 8);
            return true;
        }
    }
}

namespace Autodesk.AutoCAD.Internal
{
    // A text box for filter text; empty means no filter.
    public class SearchBox : TextBox
    {
        public string Notification { get; set; }
        public string DefaultText { get; set; }
        public bool IsEditEmpty => Text.Length == 0;
        public void ClearEditor() => Text = string.Empty;
    }
}

namespace Autodesk.AutoCAD.Windows
{
    public class Window
    {
        /// <summary>
        /// This stub always gives a zero handle, where the host's window returns its native window
        /// handle.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;
    }

    public class OpenFileDialog
    {
        [Flags]
        public enum OpenFileDialogFlags { AllowMultiple = 4, DefaultIsFolder = 8 }

        private readonly System.Windows.Forms.OpenFileDialog m_dialog = new System.Windows.Forms.OpenFileDialog();

        public OpenFileDialog(string title, string defaultName, string extension, string dialogName, OpenFileDialogFlags flags)
        {
            m_dialog.Title = title;
            m_dialog.Multiselect = (flags & OpenFileDialogFlags.AllowMultiple) != 0;
            if ((flags & OpenFileDialogFlags.DefaultIsFolder) != 0)
                m_dialog.InitialDirectory = defaultName;
            else
                m_dialog.FileName = defaultName;
            m_dialog.Filter = string.Join("|", extension.Split(';').Select(e => "*." + e + "|*." + e));
        }

        public DialogResult ShowDialog() => m_dialog.ShowDialog();
        public string[] GetFilenames() => m_dialog.FileNames;
    }
}

namespace Autodesk.AutoCAD.Windows.ToolPalette
{
    // The task-dialog definitions that the host keeps in its resource file.
    public static class AcadTaskDialogs
    {
        public const string StandardFileNotFound = "StandardFileNotFound";
        public const string AcUnderlayInvalidFile = "AcUnderlayInvalidFile";
        public static string Source() => "taskdialogs";

        // Title, main instruction and content of each dialog.
        internal static readonly Dictionary<string, string[]> Definitions = new Dictionary<string, string[]>
        {
            { StandardFileNotFound, new[] { "%FeatureName% - File Not Found", "The file %FileName% cannot be found.", "Check the file name and its folder, then try again." } },
            { AcUnderlayInvalidFile, new[] { "Invalid File", "The selected file is not valid.", "Select a file of the type that the command attaches." } },
        };
    }
}
