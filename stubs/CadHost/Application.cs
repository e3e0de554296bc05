// Stand-in for the CAD host's application services: one document over an in-memory drawing, system variables, dialogs.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public sealed class Document
    {
        internal Document(Database database)
        {
            Database = database;
            Editor = new Editor();
        }

        public Database Database { get; }
        public Editor Editor { get; }
        public DatabaseServices.TransactionManager TransactionManager => Database.TransactionManager;
    }

    public sealed class DocumentCollection
    {
        internal Document Current;

        // A drawing is opened on first use.
        public Document MdiActiveDocument
        {
            get
            {
                if (Current == null)
                    CadHost.Host.NewDrawing();
                return Current;
            }
        }

        /// <summary>
        /// Always false in this stub; AutoCAD gives true when code runs in the application context.
        /// </summary>
        public bool IsApplicationContext => false;
    }

    public interface IConfigurationSection : IDisposable
    {
        bool Contains(string name);
        object ReadProperty(string name, object defaultValue);
        void WriteProperty(string name, object value);
        void Close();
    }

    // Dialog settings kept in memory for the session, one section per dialog type.
    public sealed class UserConfigurationManager
    {
        private readonly Dictionary<string, Dictionary<string, object>> m_sections = new Dictionary<string, Dictionary<string, object>>();

        internal UserConfigurationManager() { }

        public IConfigurationSection OpenDialogSection(object dialog)
        {
            string key = dialog.GetType().FullName;
            if (!m_sections.TryGetValue(key, out Dictionary<string, object> values))
                m_sections[key] = values = new Dictionary<string, object>();
            return new Section(values);
        }

        private sealed class Section : IConfigurationSection
        {
            private readonly Dictionary<string, object> m_values;
            internal Section(Dictionary<string, object> values) { m_values = values; }
            public bool Contains(string name) => m_values.ContainsKey(name);
            public object ReadProperty(string name, object defaultValue) => m_values.TryGetValue(name, out object v) ? v : defaultValue;
            public void WriteProperty(string name, object value) => m_values[name] = value;
            public void Close() { }
            public void Dispose() => Close();
        }
    }

    public static class Application
    {
        /// <summary>
        /// Only these five names exist in this stub, so any other variable AutoCAD has, such as
        /// INSUNITS, throws on read or write.
        /// </summary>
        private static readonly Dictionary<string, object> s_variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "CPROFILE", "<<Unnamed Profile>>" },
            { "REFPATHTYPE", (short)1 },
            { "DWGTITLED", (short)0 },
            { "FILEDIA", (short)1 },
            { "MEASUREMENT", (short)0 },
        };

        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;

        // Integer variables are boxed as short.
        public static object GetSystemVariable(string name)
        {
            if (!s_variables.TryGetValue(name, out object value))
                throw new Runtime.Exception(ErrorStatus.InvalidInput);
            return value;
        }

        public static void SetSystemVariable(string name, object value)
        {
            if (!s_variables.ContainsKey(name))
                throw new Runtime.Exception(ErrorStatus.InvalidInput);
            s_variables[name] = value is string ? value : Convert.ToInt16(value);
        }

        internal static void SetTitled(bool titled) => s_variables["DWGTITLED"] = (short)(titled ? 1 : 0);

        public static DialogResult ShowModalDialog(Form formToShow) => formToShow.ShowDialog();
        public static DialogResult ShowModalDialog(IWin32Window owner, Form formToShow) => formToShow.ShowDialog(owner);
        /// <summary>
        /// Writes the topic to the command line instead of opening help as AutoCAD does.
        /// </summary>
        public static void InvokeHelp(string helpFile, string helpTopic) => Editor.Write("\nHelp: " + (helpTopic ?? helpFile) + "\n");
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        public static Windows.Window MainWindow { get; } = new Windows.Window();
        public static UserConfigurationManager UserConfigurationManager { get; } = new UserConfigurationManager();

        /// <summary>
        /// Writes to the command line, where AutoCAD shows a message box.
        /// </summary>
        public static void ShowAlertDialog(string message) => Editor.Write("\n" + message + "\n");

        // Nothing is drawn: the drawing is only in memory.
        public static void UpdateScreen() { }
    }
}
