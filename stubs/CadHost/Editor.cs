// Stand-in for the CAD host's editor: prompts on the console, typed answers read line by line from Console.In.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Gi = Autodesk.AutoCAD.GraphicsInterface;

namespace Autodesk.AutoCAD.EditorInput
{
    /// <summary>
    /// Imitates the CAD host's editor on a text console. Each Get method builds a prompt from its
    /// options, reads typed lines, and turns them into a result holding a status and either a
    /// keyword or a value. Entities are named by handle or L instead of being picked. A jig gets
    /// one typed input instead of following the cursor.
    /// </summary>
    public enum PromptStatus { None = 5000, OK = 5100, Keyword = -5005, Cancel = -5002, Error = -5001 }
    public enum SamplerStatus { OK, NoChange, Cancel }
    public enum CursorType { RubberBand = 1 }

    [Flags]
    public enum UserInputControls
    {
        GovernedByOrthoMode = 1, NullResponseAccepted = 2, NoZeroResponseAccepted = 32,
        NoNegativeResponseAccepted = 64, Accept3dCoordinates = 128, AnyBlankTerminatesInput = 512
    }

    internal sealed class Keyword
    {
        internal Keyword(string globalName, string localName) { GlobalName = globalName; LocalName = localName; }
        internal string GlobalName { get; }
        internal string LocalName { get; }
    }

    public class KeywordCollection
    {
        private readonly List<Keyword> m_list = new List<Keyword>();
        private string m_default;

        internal int Count => m_list.Count;
        internal void Add(string globalName, string localName) => m_list.Add(new Keyword(globalName, localName));

        // The global name of the default keyword (set by global or local name).
        public string Default
        {
            get => m_default;
            set => m_default = value == null ? null : (Find(value, out bool _)?.GlobalName ?? value);
        }

        internal string Display => "[" + string.Join("/", m_list.Select(k => k.LocalName)) + "]";

        // Exact name first (local or global, any case), then a unique prefix.
        internal Keyword Find(string text, out bool ambiguous)
        {
            ambiguous = false;
            Keyword exact = m_list.FirstOrDefault(k => string.Equals(k.LocalName, text, StringComparison.OrdinalIgnoreCase)
                                                     || string.Equals(k.GlobalName, text, StringComparison.OrdinalIgnoreCase));
            if (exact != null || text.Length == 0)
                return exact;
            List<Keyword> hits = m_list.Where(k => k.LocalName.StartsWith(text, StringComparison.OrdinalIgnoreCase)
                                                || k.GlobalName.StartsWith(text, StringComparison.OrdinalIgnoreCase)).ToList();
            ambiguous = hits.Count > 1;
            return hits.Count == 1 ? hits[0] : null;
        }
    }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message) { Message = message; }
        protected PromptOptions(string messageAndKeywords, string globalKeywords) : this(messageAndKeywords) { SetKeywords(globalKeywords); }

        internal string Message { get; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();

        // The message may show the keywords as [Local1/Local2]; they pair in order with the global names.
        private void SetKeywords(string globalKeywords)
        {
            string[] globals = (globalKeywords ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string[] locals = new string[0];
            int open = Message.IndexOf('['), close = Message.IndexOf(']');
            if (open >= 0 && close > open)
                locals = Message.Substring(open + 1, close - open - 1).Split('/').Select(s => s.Trim()).ToArray();
            for (int i = 0; i < globals.Length; i++)
                Keywords.Add(globals[i], i < locals.Length && locals[i].Length > 0 ? locals[i] : globals[i]);
        }

        internal virtual string DefaultText => null;
        internal virtual bool NoneAccepted => false;

        internal string PromptText
        {
            get
            {
                string text = Message ?? "";
                if (Keywords.Count > 0 && !text.Contains("["))
                    text = text.TrimEnd(' ', ':') + " " + Keywords.Display;
                string dflt = Keywords.Default != null ? Keywords.Find(Keywords.Default, out bool _)?.LocalName ?? Keywords.Default : DefaultText;
                if (dflt != null && !text.Contains("<"))
                    text = text.TrimEnd(' ', ':') + " <" + dflt + ">";
                return text.TrimEnd(' ').EndsWith(":", StringComparison.Ordinal) ? text.TrimEnd(' ') + " " : text.TrimEnd(' ') + ": ";
            }
        }
    }

    public class PromptStringOptions : PromptOptions
    {
        public PromptStringOptions(string message) : base(message) { }
        public bool AllowSpaces { get; set; }
        public string DefaultValue { get; set; }
        public bool UseDefaultValue { get; set; }
        internal override string DefaultText => UseDefaultValue ? DefaultValue : null;
    }

    public class PromptKeywordOptions : PromptOptions
    {
        public PromptKeywordOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords, globalKeywords) { }
    }

    public class PromptIntegerOptions : PromptOptions
    {
        public PromptIntegerOptions(string message) : base(message) { }
        public bool AllowZero { get; set; } = true;
        public bool AllowNegative { get; set; } = true;
        public bool UseDefaultValue { get; set; }
        public int DefaultValue { get; set; }
        public int LowerLimit { get; set; } = int.MinValue;
        public int UpperLimit { get; set; } = int.MaxValue;
        internal override string DefaultText => UseDefaultValue ? DefaultValue.ToString(CultureInfo.InvariantCulture) : null;
    }

    public class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message) { }
        public PromptPointOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords, globalKeywords) { }
        public bool AllowNone { get; set; }
        internal override bool NoneAccepted => AllowNone;
    }

    public class PromptEntityOptions : PromptOptions
    {
        public PromptEntityOptions(string message) : base(message) { }
        public bool AllowObjectOnLockedLayer { get; set; }
    }

    public class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; }
        public bool SingleOnly { get; set; }
        public bool RejectObjectsOnLockedLayers { get; set; }
    }

    public class PromptOpenFileOptions : PromptOptions
    {
        public PromptOpenFileOptions(string message) : base(message) { }
        public string DialogCaption { get; set; }
        public string DialogName { get; set; }
        public string Filter { get; set; }
        public int FilterIndex { get; set; }
        public string InitialDirectory { get; set; }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult) { Status = status; StringResult = stringResult; }
        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public sealed class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, string stringResult, Point3d value) : base(status, stringResult) { Value = value; }
        public Point3d Value { get; }
    }

    public sealed class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus status, string stringResult, double value) : base(status, stringResult) { Value = value; }
        public double Value { get; }
    }

    public sealed class PromptIntegerResult : PromptResult
    {
        internal PromptIntegerResult(PromptStatus status, string stringResult, int value) : base(status, stringResult) { Value = value; }
        public int Value { get; }
    }

    public sealed class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, string stringResult, ObjectId id) : base(status, stringResult) { ObjectId = id; }
        public ObjectId ObjectId { get; }
    }

    public sealed class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) { Status = status; Value = value; }
        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public sealed class SelectionSet
    {
        private readonly ObjectId[] m_ids;
        internal SelectionSet(IEnumerable<ObjectId> ids) { m_ids = ids.ToArray(); }
        public ObjectId[] GetObjectIds() => (ObjectId[])m_ids.Clone();
    }

    // Keeps what the filter allows: DxfCode.Start names (wildcards, comma lists), all of them or any within <or ... or>.
    public sealed class SelectionFilter
    {
        private readonly TypedValue[] m_values;
        public SelectionFilter(TypedValue[] value) { m_values = value ?? new TypedValue[0]; }

        internal bool Allows(string dxfName)
        {
            int i = 0;
            return Group(dxfName, ref i, "and", null);
        }

        private bool Group(string dxfName, ref int i, string op, string end)
        {
            List<bool> results = new List<bool>();
            for (; i < m_values.Length; i++)
            {
                TypedValue tv = m_values[i];
                string text = Convert.ToString(tv.Value, CultureInfo.InvariantCulture) ?? "";
                // Only DxfCode.Start entries and operator brackets are read here. Every other
                // group code, such as layer or color, is skipped. Any bracket other than <or,
                // including <not and <xor, is combined as an and. AutoCAD, by contrast, filters on
                // those other codes and applies not and xor as named.
                if (tv.TypeCode == (int)DxfCode.Operator)
                {
                    if (text.StartsWith("<", StringComparison.Ordinal))
                    {
                        string name = text.Substring(1).ToLowerInvariant();
                        i++;
                        results.Add(Group(dxfName, ref i, name, name + ">"));
                    }
                    else if (end != null && text.Equals(end, StringComparison.OrdinalIgnoreCase))
                        break;
                }
                else if (tv.TypeCode == (int)DxfCode.Start)
                    results.Add(Internal.Utils.WcMatchEx(dxfName, text, true));
            }
            return op == "or" ? results.Any(r => r) : results.All(r => r);
        }
    }

    public abstract class JigPromptOptions : PromptOptions
    {
        protected JigPromptOptions(string message) : base(message) { }
        protected JigPromptOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords, globalKeywords) { }
        public UserInputControls UserInputControls { get; set; }
        public CursorType Cursor { get; set; }
        /// <summary>
        /// Only NullResponseAccepted is checked when Enter is typed. AcquireDistance also reads the
        /// zero and negative flags. The other flags, such as GovernedByOrthoMode, have no effect in
        /// this stub, while AutoCAD applies them.
        /// </summary>
        internal override bool NoneAccepted => (UserInputControls & UserInputControls.NullResponseAccepted) != 0;
    }

    public abstract class JigPromptGeometryOptions : JigPromptOptions
    {
        protected JigPromptGeometryOptions(string message) : base(message) { }
        protected JigPromptGeometryOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords, globalKeywords) { }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }

    public class JigPromptPointOptions : JigPromptGeometryOptions
    {
        public JigPromptPointOptions(string message) : base(message) { }
        public JigPromptPointOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords, globalKeywords) { }
    }

    public class JigPromptDistanceOptions : JigPromptGeometryOptions
    {
        public JigPromptDistanceOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords, globalKeywords) { }
        public double DefaultValue { get; set; }
    }

    public class JigPromptAngleOptions : JigPromptGeometryOptions
    {
        public JigPromptAngleOptions(string message) : base(message) { }
        public double DefaultValue { get; set; }
    }

    // The jig's acquisitions read typed input; Editor.Drag reports the last one.
    public sealed class JigPrompts
    {
        internal PromptResult Last;
        internal JigPrompts() { }

        public PromptPointResult AcquirePoint(JigPromptPointOptions options)
        {
            PromptPointResult r = Editor.AskPoint(options);
            Last = r;
            return r;
        }

        public PromptDoubleResult AcquireDistance(JigPromptDistanceOptions options)
        {
            PromptDoubleResult r = Editor.AskDouble(options, false, (options.UserInputControls & UserInputControls.NoZeroResponseAccepted) == 0,
                                                    (options.UserInputControls & UserInputControls.NoNegativeResponseAccepted) == 0);
            Last = r;
            return r;
        }

        public PromptDoubleResult AcquireAngle(JigPromptAngleOptions options)
        {
            PromptDoubleResult r = Editor.AskDouble(options, true, true, true);
            Last = r;
            return r;
        }
    }

    public abstract class Jig
    {
        protected internal abstract SamplerStatus Sampler(JigPrompts prompts);
        internal abstract void Apply();
    }

    public abstract class EntityJig : Jig
    {
        protected EntityJig(Entity entity) { Entity = entity; }
        protected Entity Entity { get; }
        protected internal abstract bool Update();
        internal override void Apply() => Update();
    }

    public abstract class DrawJig : Jig
    {
        protected internal abstract bool WorldDraw(Gi.WorldDraw draw);
        internal override void Apply() => WorldDraw(new Gi.WorldDraw());
    }

    public sealed class Editor
    {
        private static bool s_atLineStart = true;
        private ObjectId[] m_implied = new ObjectId[0];

        internal Editor() { }

        // Writes to the command line; a leading "\n" only starts a new line when the current one has text.
        internal static void Write(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;
            if (s_atLineStart && text[0] == '\n')
                text = text.Substring(1);
            Console.Out.Write(text);
            Console.Out.Flush();
            if (text.Length > 0)
                s_atLineStart = text[text.Length - 1] == '\n';
        }

        // One typed line, echoed when input is redirected; null at the end of input.
        internal static string ReadRaw(string prompt)
        {
            Write(prompt);
            string line = Console.In.ReadLine();
            if (line != null && Console.IsInputRedirected)
                Write(line + "\n");
            else
                s_atLineStart = true;
            return line;
        }

        // The trimmed line; null when the input ended or *Cancel* was typed.
        internal static string ReadLine(string prompt)
        {
            string line = ReadRaw(prompt);
            // A line reading *Cancel* cancels the prompt in this stub. In AutoCAD the user cancels
            // by pressing Escape.
            if (line == null || line.Trim().Equals("*Cancel*", StringComparison.OrdinalIgnoreCase))
            {
                if (line == null)
                    Write("*Cancel*\n");
                return null;
            }
            return line.Trim();
        }

        public void WriteMessage(string message) => Write(message);

        // The common loop: a keyword, Enter (default keyword, 'parse' of "", or None) or a value that 'parse' accepts (null error).
        private static PromptStatus Ask(PromptOptions options, Func<string, string> parse, out string keyword)
        {
            keyword = null;
            while (true)
            {
                string line = ReadLine(options.PromptText);
                if (line == null)
                    return PromptStatus.Cancel;
                if (line.Length == 0)
                {
                    if (options.Keywords.Default != null)
                    {
                        keyword = options.Keywords.Default;
                        return PromptStatus.Keyword;
                    }
                    if (parse("") == null)
                        return PromptStatus.OK;
                    if (options.NoneAccepted)
                        return PromptStatus.None;
                    continue;
                }
                Keyword kw = options.Keywords.Find(line, out bool ambiguous);
                if (kw != null)
                {
                    keyword = kw.GlobalName;
                    return PromptStatus.Keyword;
                }
                if (ambiguous)
                {
                    Write("Ambiguous response, please clarify...\n");
                    continue;
                }
                string error = parse(line);
                if (error == null)
                    return PromptStatus.OK;
                if (error.Length > 0)
                    Write(error + "\n");
            }
        }

        internal static bool TryNumber(string text, out double value) =>
            double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        /// <summary>
        /// Only absolute x,y or x,y,z text is accepted. AutoCAD's relative @ form and its polar
        /// distance&lt;angle form fail here, so the prompt is asked again.
        /// </summary>
        internal static bool TryPoint(string text, out Point3d point)
        {
            point = Point3d.Origin;
            string[] parts = text.Split(',');
            double[] v = new double[3];
            if (parts.Length < 2 || parts.Length > 3)
                return false;
            for (int i = 0; i < parts.Length; i++)
                if (!TryNumber(parts[i].Trim(), out v[i]))
                    return false;
            point = new Point3d(v[0], v[1], v[2]);
            return true;
        }

        internal static PromptPointResult AskPoint(PromptOptions options)
        {
            Point3d pt = Point3d.Origin;
            PromptStatus st = Ask(options, s =>
            {
                if (s.Length == 0)
                    return "";
                if (!TryPoint(s, out pt))
                    return "Point or option keyword required.";
                return null;
            }, out string kw);
            return new PromptPointResult(st, kw, pt);
        }

        internal static PromptDoubleResult AskDouble(PromptOptions options, bool angle, bool allowZero, bool allowNegative)
        {
            double value = 0;
            PromptStatus st = Ask(options, s =>
            {
                if (s.Length == 0)
                    return "";
                if (!TryNumber(s, out value))
                    return angle ? "Requires a numeric angle." : "Requires a numeric distance.";
                if (!allowZero && value == 0)
                    return "Value must be nonzero.";
                if (!allowNegative && value < 0)
                    return "Value must be positive.";
                if (angle)
                    value = value * Math.PI / 180.0;
                return null;
            }, out string kw);
            return new PromptDoubleResult(st, kw, value);
        }

        internal static PromptResult AskString(PromptOptions options, bool allowSpaces, string dflt)
        {
            string line = ReadLine(options.PromptText);
            if (line == null)
                return new PromptResult(PromptStatus.Cancel, null);
            if (line.Length == 0 && dflt != null)
                line = dflt;
            else if (!allowSpaces && line.Contains(" "))
                line = line.Substring(0, line.IndexOf(' '));
            return new PromptResult(PromptStatus.OK, line);
        }

        public PromptResult GetString(PromptStringOptions options) =>
            AskString(options, options.AllowSpaces, options.UseDefaultValue ? options.DefaultValue : null);

        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            PromptStatus st = Ask(options, s => s.Length == 0 ? "" : "Invalid option keyword.", out string kw);
            return new PromptResult(st == PromptStatus.Keyword ? PromptStatus.OK : st, kw ?? "");
        }

        public PromptIntegerResult GetInteger(PromptIntegerOptions options)
        {
            int value = 0;
            PromptStatus st = Ask(options, s =>
            {
                if (s.Length == 0)
                {
                    if (!options.UseDefaultValue)
                        return "";
                    value = options.DefaultValue;
                    return null;
                }
                if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                    return "Requires an integer value.";
                if (!options.AllowZero && value == 0)
                    return "Value must be nonzero.";
                if (!options.AllowNegative && value < 0)
                    return "Value must be positive.";
                if (value < options.LowerLimit || value > options.UpperLimit)
                    return string.Format(CultureInfo.InvariantCulture, "Value must be between {0} and {1}.", options.LowerLimit, options.UpperLimit);
                return null;
            }, out string kw);
            return new PromptIntegerResult(st, kw, value);
        }

        public PromptPointResult GetPoint(PromptPointOptions options) => AskPoint(options);

        // An entity typed by its handle (hex) or L for the last one; Enter gives Error.
        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            ObjectId id = ObjectId.Null;
            bool empty = false;
            PromptStatus st = Ask(options, s =>
            {
                empty = s.Length == 0;
                if (empty)
                    return null;
                id = FindEntity(s);
                return id.IsNull ? "*Invalid selection*\nExpects a handle or Last." : null;
            }, out string kw);
            if (st == PromptStatus.OK && empty)
                st = PromptStatus.Error;
            return new PromptEntityResult(st, kw, st == PromptStatus.OK ? id : ObjectId.Null);
        }

        // Handles (or L) separated by spaces or commas, over lines until an empty one.
        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            List<ObjectId> ids = new List<ObjectId>();
            string prompt = string.IsNullOrEmpty(options.MessageForAdding) ? "\nSelect objects: " : options.MessageForAdding.TrimEnd() + " ";
            while (true)
            {
                string line = ReadLine(prompt);
                if (line == null)
                    return new PromptSelectionResult(PromptStatus.Cancel, null);
                if (line.Length == 0)
                    break;
                int found = 0, filtered = 0;
                foreach (string token in line.Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    ObjectId id = FindEntity(token);
                    if (id.IsNull)
                    {
                        Write("*Invalid selection*: " + token + "\n");
                        continue;
                    }
                    found++;
                    if (filter != null && !filter.Allows(id.ObjectClass.DxfName))
                        filtered++;
                    else if (!ids.Contains(id))
                        ids.Add(id);
                }
                Write(string.Format(CultureInfo.InvariantCulture, "{0} found, {1} total\n", found, ids.Count));
                if (filtered > 0)
                    Write(string.Format(CultureInfo.InvariantCulture, "{0} {1} filtered out.\n", filtered, filtered == 1 ? "was" : "were"));
                if (options.SingleOnly && ids.Count > 0)
                    break;
            }
            return ids.Count == 0 ? new PromptSelectionResult(PromptStatus.Error, null)
                                  : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids));
        }

        public PromptSelectionResult SelectImplied() =>
            m_implied.Length == 0 ? new PromptSelectionResult(PromptStatus.Error, null)
                                  : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(m_implied));

        public void SetImpliedSelection(ObjectId[] selectedObjects) => m_implied = (ObjectId[])(selectedObjects ?? new ObjectId[0]).Clone();

        // Sampler acquires one typed input, then Update (EntityJig) or WorldDraw (DrawJig); returns that input's status.
        public PromptResult Drag(Jig jig)
        {
            JigPrompts prompts = new JigPrompts();
            // Sampler runs only once here, so Update or WorldDraw also runs at most once.
            // AutoCAD's Drag calls Sampler and Update again and again as the cursor moves, until
            // the user accepts or cancels.
            SamplerStatus ss = jig.Sampler(prompts);
            PromptResult r = prompts.Last ?? new PromptResult(ss == SamplerStatus.Cancel ? PromptStatus.Cancel : PromptStatus.OK, null);
            if (ss != SamplerStatus.Cancel && r.Status != PromptStatus.Cancel)
                jig.Apply();
            return new PromptResult(r.Status, r.StringResult);
        }

        // "L" is the last entity appended; otherwise the hexadecimal handle of an entity in the drawing.
        internal static ObjectId FindEntity(string token)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            ObjectId id = token.Equals("L", StringComparison.OrdinalIgnoreCase) || token.Equals("LAST", StringComparison.OrdinalIgnoreCase)
                ? db.LastEntityId : db.GetObjectIdFromHandle(token);
            return id.Object is Entity ? id : ObjectId.Null;
        }
    }
}
