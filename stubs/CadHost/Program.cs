// Stand-in for the CAD host program: loads the plug-in and runs its commands on an in-memory drawing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Core = Autodesk.AutoCAD.ApplicationServices.Core;

namespace CadHost
{
    public static class Host
    {
        private static readonly HashSet<string> s_pluginDirs = new HashSet<string>();
        private static readonly Dictionary<string, MethodInfo> s_commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Action> s_builtIn = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase)
        {
            { "LIST", List },
            { "PLINE", Pline },
        };

        // `mono CadHost.exe <plug-in dll> [drawing path]`
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: mono CadHost.exe <plug-in dll> [drawing path]");
                return 2;
            }
            LoadPlugin(Assembly.LoadFrom(args[0]));
            NewDrawing(args.Length > 1 ? args[1] : null);
            RunCommandLoop();
            return 0;
        }

        // Every [CommandMethod] name of the plug-in's Commands classes, unless a FileExistsCondition names a module the host lacks.
        public static void LoadPlugin(Assembly plugin)
        {
            // The plug-in names its images by pack URIs, a scheme that only WPF registers otherwise.
            if (!UriParser.IsKnownScheme("pack"))
                UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
            // Its dependencies (any version asked) are found beside it.
            if (s_pluginDirs.Count == 0)
                AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
                    s_pluginDirs.Select(d => Path.Combine(d, new AssemblyName(e.Name).Name + ".dll")).Where(File.Exists).Select(Assembly.LoadFrom).FirstOrDefault();
            s_pluginDirs.Add(Path.GetDirectoryName(plugin.Location));
            Type[] types;
            try { types = plugin.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            // Only public or non-public static methods of classes named Commands are registered.
            // AutoCAD searches every type of the assembly, or only the types its CommandClass
            // attributes name, and it also runs instance command methods on an instance of the
            // class.
            foreach (Type type in types.Where(t => t.Name == "Commands"))
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly))
                {
                    if (method.GetCustomAttributes<FileExistsConditionAttribute>().Any(f => !DynamicLinker.Provides(f.FileName)))
                        continue;
                    foreach (CommandMethodAttribute command in method.GetCustomAttributes<CommandMethodAttribute>())
                        s_commands[command.GlobalName] = method;
                }
        }

        public static void NewDrawing(string drawingPath = null)
        {
            Database db = new Database(true, false);
            if (drawingPath != null)
                db.Filename = Path.GetFullPath(drawingPath);
            Application.SetTitled(drawingPath != null);
            Core.Application.DocumentManager.Current = new Document(db);
        }

        // Runs a plug-in or built-in command by name; the pick-first selection is cleared after it.
        public static bool RunCommand(string name)
        {
            name = (name ?? "").Trim().TrimStart('_', '.');
            bool builtIn = s_builtIn.TryGetValue(name, out Action action);
            if (!builtIn && !s_commands.ContainsKey(name))
            {
                Editor.Write("\nUnknown command \"" + name.ToUpperInvariant() + "\".  Press F1 for help.\n");
                return false;
            }
            Document doc = Application.DocumentManager.MdiActiveDocument;
            try
            {
                if (builtIn)
                    action();
                else
                    s_commands[name].Invoke(null, null);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            finally
            {
                doc.Editor.SetImpliedSelection(new ObjectId[0]);
            }
            return true;
        }

        // "Command: " prompts until the input ends; an exception is printed and the loop goes on.
        public static void RunCommandLoop()
        {
            string line;
            while ((line = Editor.ReadRaw("\nCommand: ")) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.Equals("*Cancel*", StringComparison.OrdinalIgnoreCase))
                    continue;
                try
                {
                    RunCommand(line);
                }
                catch (System.Exception e)
                {
                    Editor.Write("\n" + e.GetType().FullName + ": " + e.Message + "\n");
                }
            }
            Editor.Write("\n");
        }

        private static string Format(double v) => Math.Round(v, 6).ToString("0.######", CultureInfo.InvariantCulture);
        private static string Format(Point3d p) => "(" + Format(p.X) + "," + Format(p.Y) + "," + Format(p.Z) + ")";
        private static string Format(Point2d p) => "(" + Format(p.X) + "," + Format(p.Y) + ")";
        private static string YesNo(bool b) => b ? "Yes" : "No";

        // Each entity of the current space, then the underlay definitions kept in the named-objects dictionary.
        private static void List()
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead);
                // Every entity of the current space is listed without a selection prompt, while
                // AutoCAD's LIST asks the user to select objects and lists only those.
                foreach (ObjectId id in space)
                {
                    DBObject obj = tr.GetObject(id, OpenMode.ForRead);
                    Editor.Write("\n" + RXObject.GetClass(obj.GetType()).DxfName + "  Handle = " + obj.Handle + "\n");
                    ListEntity(tr, obj);
                }
                Editor.Write("Underlay definitions:\n");
                DBDictionary named = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                foreach (DBDictionaryEntry dict in named)
                {
                    if (!(tr.GetObject(dict.Value, OpenMode.ForRead) is DBDictionary entries))
                        continue;
                    foreach (DBDictionaryEntry e in entries)
                        if (tr.GetObject(e.Value, OpenMode.ForRead) is UnderlayDefinition def)
                            Editor.Write("  " + dict.Key + " \"" + e.Key + "\"  Handle = " + def.Handle + "  File: " + def.SourceFileName
                                         + "  " + ItemLabel(def) + ": " + def.ItemName + "  Loaded: " + YesNo(def.Loaded) + "\n");
                }
                tr.Commit();
            }
        }

        private static string ItemLabel(DBObject def) => def is PdfDefinition ? "Page" : def is DgnDefinition ? "Model" : "Sheet";

        private static void ListEntity(Transaction tr, DBObject obj)
        {
            switch (obj)
            {
                case UnderlayReference r:
                    UnderlayDefinition def = r.DefinitionId.IsNull ? null : tr.GetObject(r.DefinitionId, OpenMode.ForRead) as UnderlayDefinition;
                    Editor.Write("  Definition: \"" + r.Name + "\"  Handle = " + (def == null ? "none" : def.Handle.ToString()) + "\n");
                    if (def != null)
                        Editor.Write("  File: " + def.SourceFileName + "\n  " + ItemLabel(def) + ": " + def.ItemName + "\n");
                    Editor.Write("  Position: " + Format(r.Position) + "\n  Scale: (" + Format(r.ScaleFactors.X) + "," + Format(r.ScaleFactors.Y) + "," + Format(r.ScaleFactors.Z) + ")\n");
                    Editor.Write("  Rotation: " + Format(r.Rotation * 180.0 / Math.PI) + "\n");
                    Editor.Write("  Fade: " + r.Fade + "  Contrast: " + r.Contrast + "  Monochrome: " + YesNo(r.Monochrome) + "\n");
                    Point2d[] clip = r.GetClipBoundary();
                    Editor.Write("  Clip boundary: " + (clip.Length == 0 ? "none" : string.Join(" ", clip.Select(Format)))
                                 + "  Clipped: " + YesNo(r.IsClipped) + "  Inverted: " + YesNo(r.IsClipInverted) + "\n");
                    UnderlayLayerCollection layers = r.UnderlayLayerCollection;
                    if (layers.Count > 0)
                        Editor.Write("  Layers: " + string.Join("  ", layers.Cast<UnderlayLayer>().Select(l => l.Name + "=" + l.State)) + "\n");
                    break;
                case BlockReference b:
                    Editor.Write("  Position: " + Format(b.Position) + "\n");
                    break;
                case RasterImage image:
                    Editor.Write("  File: " + (image.ImageDefId.IsNull ? "" : ((RasterImageDef)tr.GetObject(image.ImageDefId, OpenMode.ForRead)).SourceFileName) + "\n");
                    break;
                case Polyline p:
                    Editor.Write("  Vertices: " + string.Join(" ", Enumerable.Range(0, p.NumberOfVertices).Select(i => Format(p.GetPoint2dAt(i)))) + "  Closed: " + YesNo(p.Closed) + "\n");
                    break;
                case PointCloudEx pc:
                    Editor.Write("  File: " + pc.FileName + "\n");
                    break;
                case NavisworksModel nw:
                    Editor.Write("  File: " + nw.FileName + "\n");
                    break;
            }
        }

        // A polyline from typed points until Enter; C closes it, U takes back the last point.
        private static void Pline()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            List<Point3d> points = new List<Point3d>();
            bool closed = false;
            while (true)
            {
                // Only Close and Undo are offered, and every vertex is added straight with zero
                // width, while AutoCAD's PLINE also offers Arc, Halfwidth, Length and Width.
                PromptPointOptions opts = points.Count == 0 ? new PromptPointOptions("\nSpecify start point: ")
                    : new PromptPointOptions("\nSpecify next point or [" + (points.Count > 2 ? "Close/" : "") + "Undo]: ", points.Count > 2 ? "Close Undo" : "Undo");
                opts.AllowNone = points.Count > 0;
                PromptPointResult r = doc.Editor.GetPoint(opts);
                if (r.Status == PromptStatus.Cancel)
                    return;
                if (r.Status == PromptStatus.None)
                    break;
                if (r.Status == PromptStatus.Keyword && r.StringResult == "Undo")
                    points.RemoveAt(points.Count - 1);
                else if (r.Status == PromptStatus.Keyword)
                {
                    closed = true;
                    break;
                }
                else
                    points.Add(r.Value);
            }
            if (points.Count < 2)
                return;
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                Polyline pline = new Polyline { Closed = closed, Elevation = points[0].Z };
                for (int i = 0; i < points.Count; i++)
                    pline.AddVertexAt(i, new Point2d(points[i].X, points[i].Y), 0, 0, 0);
                BlockTableRecord space = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                space.AppendEntity(pline);
                tr.AddNewlyCreatedDBObject(pline, true);
                tr.Commit();
                Editor.Write("\nPolyline " + pline.Handle + " with " + points.Count + " vertices" + (closed ? ", closed" : "") + ".\n");
            }
        }
    }
}
