// Stand-in for the CAD host's utilities: attach helpers, wildcard matching, natural compare, host strings, module loading.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.Runtime
{
    public static class SystemObjects
    {
        public static DynamicLinker DynamicLinker { get; } = new DynamicLinker();
    }

    // The modules that the stand-in host provides; the DGN and PDF modules start loaded, the others load on request.
    public sealed class DynamicLinker
    {
        private static readonly string[] s_provided = { "acdgnio.dbx", "AcPDFInterop.dll", "AcXrefEsw.arx", "acismobj.dbx" };
        private readonly HashSet<string> m_loaded = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "acdgnio.dbx", "AcPDFInterop.dll" };

        internal DynamicLinker() { }

        internal static bool Provides(string fileName) => s_provided.Contains(Path.GetFileName(fileName), StringComparer.OrdinalIgnoreCase);

        public bool IsModuleLoaded(string moduleName) => m_loaded.Contains(Path.GetFileName(moduleName));

        public bool LoadModule(string fileName, bool printIt, bool asCmd)
        {
            if (!Provides(fileName))
                throw new Exception(ErrorStatus.FileNotFound, fileName);
            m_loaded.Add(Path.GetFileName(fileName));
            if (printIt)
                Editor.Write("\n" + fileName + " loaded.\n");
            return true;
        }
    }
}

namespace Autodesk.AutoCAD.Internal
{
    // Attaching what the plug-in hands back to the host: plain entities, and the host command that would run.
    public static class AttachUtil
    {
        private const string ImageExtensions = "bmp;dib;rle;gif;jfif;jpg;jpeg;pcx;png;tga;tif;tiff";

        // The file prompt reads a path from the command line (no filter is chosen, so FilterIndex stays as set).
        public static string[] GetOpenFilesResult(PromptOpenFileOptions options, string[] acceptedExtensions)
        {
            PromptResult r = Editor.AskString(options, true, null);
            if (r.Status != PromptStatus.OK || string.IsNullOrEmpty(r.StringResult))
                return null;
            return new[] { r.StringResult.Trim('"') };
        }

        public static string GetImageFileExtensions() => ImageExtensions;

        public static bool CheckImageFile(string fileName) =>
            File.Exists(fileName) && ImageExtensions.Split(';').Contains(Path.GetExtension(fileName).TrimStart('.'), StringComparer.OrdinalIgnoreCase);

        // A drawing file starts with its version text, AC10nn.
        public static bool CheckDwgFile(string fileName)
        {
            byte[] head = new byte[4];
            using (FileStream fs = File.OpenRead(fileName))
                return fs.Read(head, 0, head.Length) == head.Length && Encoding.ASCII.GetString(head) == "AC10";
        }

        public static void LoadISM() => SystemObjects.DynamicLinker.LoadModule("acismobj.dbx", false, false);
        public static bool IsPCAttachAllowed() => true;

        public static void ImageAttach(string fileName)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBDictionary named = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);
                if (!named.Contains("IMAGE_DEFINITIONS"))
                    named.SetAt("IMAGE_DEFINITIONS", new DBDictionary());
                DBDictionary images = (DBDictionary)tr.GetObject(named.GetAt("IMAGE_DEFINITIONS"), OpenMode.ForWrite);
                RasterImageDef def = new RasterImageDef { SourceFileName = fileName };
                string key = Path.GetFileNameWithoutExtension(fileName);
                for (int n = 1; images.Contains(key); n++)
                    key = Path.GetFileNameWithoutExtension(fileName) + "_" + n;
                images.SetAt(key, def);
                Append(tr, db, new RasterImage { ImageDefId = def.ObjectId }, "Image", fileName);
                tr.Commit();
            }
        }

        public static void XAttach(string[] fileNames)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (string fileName in fileNames)
                    Append(tr, db, new BlockReference(Point3d.Origin), "External reference", fileName);
                tr.Commit();
            }
        }

        public static void PointCloudAttach(string fileName) => AppendFile(new CadHost.PointCloudEx { FileName = fileName }, "Point cloud", fileName);
        public static void NavisworksAttach(string fileName) => AppendFile(new CadHost.NavisworksModel { FileName = fileName }, "Navisworks model", fileName);

        private static void AppendFile(Entity entity, string kind, string fileName)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                Append(tr, db, entity, kind, fileName);
                tr.Commit();
            }
        }

        private static void Append(Transaction tr, Database db, Entity entity, string kind, string fileName)
        {
            BlockTableRecord space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
            space.AppendEntity(entity);
            tr.AddNewlyCreatedDBObject(entity, true);
            Editor.Write("\n" + kind + " " + fileName + " attached as " + entity.GetType().Name + " " + entity.Handle + ".\n");
        }

        public static void ImageClip(ObjectId id) => HandOver("IMAGECLIP", new[] { id });
        public static void ImageAdjust(ObjectId[] ids) => HandOver("IMAGEADJUST", ids);
        public static void XClip() => HandOver("XCLIP", ImpliedSelectionIds());
        public static void VPClip() => HandOver("VPCLIP", ImpliedSelectionIds());

        private static ObjectId[] ImpliedSelectionIds()
        {
            PromptSelectionResult r = Application.DocumentManager.MdiActiveDocument.Editor.SelectImplied();
            return r.Status == PromptStatus.OK ? r.Value.GetObjectIds() : new ObjectId[0];
        }

        /// <summary>
        /// Only a line naming the command and the handles is written. No command runs and no entity
        /// is changed, while the host starts that command on them.
        /// </summary>
        private static void HandOver(string command, ObjectId[] ids) =>
            Editor.Write("\nThe host's " + command + " command would run on " + string.Join(", ", ids.Select(i => i.Handle.ToString())) + ".\n");
    }

    public static class Utils
    {
        // Wildcards * and ?, several patterns separated by commas.
        public static bool WcMatchEx(string text, string pattern, bool ignoreCase)
        {
            RegexOptions options = ignoreCase ? RegexOptions.IgnoreCase | RegexOptions.CultureInvariant : RegexOptions.CultureInvariant;
            // Only * and ? act as wildcards here. The characters #, @, ., [...], ~ and the
            // backquote are escaped, so each matches only itself, while AutoCAD's wildcard
            // matching treats them as pattern characters.
            return (pattern ?? "").Split(',').Any(p =>
                Regex.IsMatch(text ?? "", "^" + Regex.Escape(p).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", options | RegexOptions.Singleline));
        }

        /// <summary>
        /// tabName only shapes the message. modal, helpId and showAll are ignored and no dialog
        /// opens, while AutoCAD shows its Options dialog.
        /// </summary>
        public static void InvokeOptionsDialog(string tabName, bool modal, int helpId, bool showAll) =>
            Editor.Write("\nThe host's OPTIONS dialog would open" + (string.IsNullOrEmpty(tabName) ? "" : " on tab " + tabName) + ".\n");
    }

    public static class CoreLayerUtilities
    {
        // Case-insensitive, with runs of digits compared by their value: "Layer2" < "Layer10".
        public static int LayerNameCompareNatural(string name1, string name2)
        {
            string a = name1 ?? "", b = name2 ?? "";
            int i = 0, j = 0;
            while (i < a.Length && j < b.Length)
            {
                if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
                {
                    int startA = i, startB = j;
                    while (i < a.Length && char.IsDigit(a[i])) i++;
                    while (j < b.Length && char.IsDigit(b[j])) j++;
                    string digitsA = a.Substring(startA, i - startA).TrimStart('0'), digitsB = b.Substring(startB, j - startB).TrimStart('0');
                    int c = digitsA.Length != digitsB.Length ? digitsA.Length.CompareTo(digitsB.Length) : string.CompareOrdinal(digitsA, digitsB);
                    if (c != 0)
                        return c;
                }
                else
                {
                    int c = char.ToUpperInvariant(a[i]).CompareTo(char.ToUpperInvariant(b[j]));
                    if (c != 0)
                        return c;
                    i++;
                    j++;
                }
            }
            int rest = (a.Length - i).CompareTo(b.Length - j);
            return rest != 0 ? rest : string.CompareOrdinal(a, b);
        }
    }

    // The host's own strings, in English.
    public static class UnmanagedResource
    {
        private static readonly Dictionary<int, string> s_strings = new Dictionary<int, string>
        {
            { 25726, "The file is protected by a password. Attach it with its password." },
            { 25728, "Password Protected File" },
        };

        public static IntPtr AcadResourceHandle => new IntPtr(1);

        /// <summary>
        /// The module argument is ignored, and only the two ids in the table are known; any other
        /// id gives an empty string. The host instead reads the string from that module's
        /// resources.
        /// </summary>
        public static string LoadString(IntPtr module, int id) => s_strings.TryGetValue(id, out string s) ? s : string.Empty;
    }
}

namespace CadHost
{
    // Plain entities for what only the host itself attaches.
    internal sealed class PointCloudEx : Entity
    {
        internal string FileName;
    }

    internal sealed class NavisworksModel : Entity
    {
        internal string FileName;
    }
}
