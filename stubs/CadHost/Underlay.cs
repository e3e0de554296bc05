// Stand-in for the CAD host's API: underlay files, definitions and references (PDF, DWF, DGN).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum UnderlayLayerState { Off = 0, On = 1 }

    public abstract class UnderlayHost
    {
        public static UnderlayHost PdfHost { get; } = new FileHost(FileReaders.ReadPdf);
        public static UnderlayHost DwfHost { get; } = new FileHost(FileReaders.ReadDwf);
        public static UnderlayHost DgnDocHost { get; } = new FileHost(FileReaders.ReadDgn);

        /// <summary>Reads the file's items: FileNotFound when it is missing, PasswordRequired when it is encrypted, InvalidInput when it can't be read.</summary>
        public abstract UnderlayFile GetFile(string fullPath, string password);

        sealed class FileHost : UnderlayHost
        {
            readonly Func<string, string, List<UnderlayItem>> read;
            public FileHost(Func<string, string, List<UnderlayItem>> read) { this.read = read; }

            public override UnderlayFile GetFile(string fullPath, string password)
            {
                if (string.IsNullOrEmpty(fullPath) || !File.Exists(fullPath))
                    throw new Runtime.Exception(ErrorStatus.FileNotFound, "File not found: " + fullPath);
                try
                {
                    return new UnderlayFile(read(fullPath, password));
                }
                catch (Runtime.Exception)
                {
                    throw;
                }
                catch (System.Exception e)
                {
                    throw new Runtime.Exception(ErrorStatus.InvalidInput, "Can't read " + fullPath + ": " + e.Message);
                }
            }
        }
    }

    public class UnderlayFile : IDisposable
    {
        internal UnderlayFile(List<UnderlayItem> items) { Items = new UnderlayItemCollection(items); }
        public UnderlayItemCollection Items { get; }
        /// <summary>
        /// Disposing does nothing in this stub, while the host's file object releases the opened
        /// underlay file when it is disposed.
        /// </summary>
        public void Dispose() { }
    }

    public class UnderlayItemCollection : IEnumerable
    {
        readonly List<UnderlayItem> items;
        internal UnderlayItemCollection(List<UnderlayItem> items) { this.items = items; }
        public int Count => items.Count;
        public UnderlayItem this[int index] => items[index];
        public void CopyTo(UnderlayItem[] array, int index) => items.CopyTo(array, index);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>One sheet, page or model of an underlay file.</summary>
    public class UnderlayItem : IDisposable
    {
        Bitmap thumbnail;

        readonly UnitsValue masterUnits, subUnits;

        internal UnderlayItem(string name, Extents2d extents, UnitsValue masterUnits, UnitsValue subUnits, IList<string> layers)
        {
            Name = name; Extents = extents; this.masterUnits = masterUnits; this.subUnits = subUnits; LayerNames = layers ?? new string[0];
        }

        public string Name { get; }
        public Extents2d Extents { get; }
        /// <summary>The item's drawing units: its master units, or its sub units (DGN).</summary>
        public UnitsValue Units => UseMasterUnits ? masterUnits : subUnits;
        public bool UseMasterUnits { get; set; } = true;
        public bool UsingPartialContent => false;
        internal IList<string> LayerNames { get; }

        /// <summary>A blank picture in the item's proportions (no renderer).</summary>
        public Bitmap Thumbnail
        {
            get
            {
                if (thumbnail == null)
                {
                    double w = Extents.MaxPoint.X - Extents.MinPoint.X, h = Extents.MaxPoint.Y - Extents.MinPoint.Y;
                    const int size = 170;
                    int bw = w >= h ? size : Math.Max(1, (int)(size * w / h));
                    int bh = h >= w ? size : Math.Max(1, (int)(size * h / w));
                    thumbnail = new Bitmap(bw, bh);
                    using (Graphics g = Graphics.FromImage(thumbnail)) g.Clear(Color.White);
                }
                return thumbnail;
            }
        }

        public void Dispose() { }
    }

    public abstract class UnderlayDefinition : DBObject
    {
        string sourceFileName, activeFileName, itemName;
        List<UnderlayItem> items;

        internal abstract UnderlayHost Host { get; }

        /// <summary>The key of the named-objects dictionary entry that holds the definitions of this type.</summary>
        public static string GetDictionaryKey(Type underlayDefinitionType) => underlayDefinitionType.Name.ToUpperInvariant() + "S";

        public string SourceFileName { get => sourceFileName; set { Modifying(); sourceFileName = value; } }
        public string ActiveFileName => activeFileName;
        public string ItemName => itemName;
        public bool Loaded => items != null;
        public UnderlayItem UnderlayItem => items?.Find(i => i.Name == itemName);

        /// <summary>Finds the file (as given, else beside the drawing) and reads its items; the first item unless one is named.</summary>
        public void Load(string password)
        {
            string path = sourceFileName ?? "";
            if (!File.Exists(path) && !string.IsNullOrEmpty(Database?.Filename))
            {
                string beside = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(Database.Filename)), path);
                if (File.Exists(beside)) path = beside;
            }
            List<UnderlayItem> read;
            using (UnderlayFile file = Host.GetFile(path, password))
                read = ToList(file.Items);
            Modifying();
            items = read;
            activeFileName = Path.GetFullPath(path);
            if (string.IsNullOrEmpty(itemName) && items.Count > 0) itemName = items[0].Name;
        }

        static List<UnderlayItem> ToList(UnderlayItemCollection c)
        {
            var l = new List<UnderlayItem>();
            foreach (UnderlayItem i in c) l.Add(i);
            return l;
        }

        /// <summary>Points the definition at a saved path, the file found for it, and one of its items.</summary>
        public void SetUnderlayItem(string sourceFileName, string activeFileName, UnderlayItem item)
        {
            Modifying();
            this.sourceFileName = sourceFileName;
            this.activeFileName = activeFileName;
            itemName = item.Name;
            if (items == null || !items.Contains(item)) items = new List<UnderlayItem>(items ?? new List<UnderlayItem>()) { item };
        }
    }

    public class PdfDefinition : UnderlayDefinition { internal override UnderlayHost Host => UnderlayHost.PdfHost; }
    public class DwfDefinition : UnderlayDefinition { internal override UnderlayHost Host => UnderlayHost.DwfHost; }
    public class DgnDefinition : UnderlayDefinition
    {
        bool useMasterUnits = true;
        internal override UnderlayHost Host => UnderlayHost.DgnDocHost;
        public bool UseMasterUnits { get => useMasterUnits; set { Modifying(); useMasterUnits = value; } }
    }

    public struct UnderlayLayer
    {
        internal UnderlayLayer(string name, UnderlayLayerState state) { Name = name; State = state; }
        public string Name { get; }
        public UnderlayLayerState State { get; set; }
        public static bool operator ==(UnderlayLayer a, UnderlayLayer b) => a.Name == b.Name && a.State == b.State;
        public static bool operator !=(UnderlayLayer a, UnderlayLayer b) => !(a == b);
        public override bool Equals(object obj) => obj is UnderlayLayer l && l == this;
        public override int GetHashCode() => (Name ?? "").GetHashCode();
    }

    /// <summary>The layers of one reference's item; setting a layer changes that reference's layer state.</summary>
    public class UnderlayLayerCollection : IEnumerable
    {
        readonly UnderlayReference owner;
        readonly IList<string> names;

        internal UnderlayLayerCollection(UnderlayReference owner, IList<string> names) { this.owner = owner; this.names = names; }

        public int Count => names.Count;

        public UnderlayLayer this[int index]
        {
            get => new UnderlayLayer(names[index], owner.GetLayerState(names[index]));
            set => owner.SetLayerState(names[index], value.State);
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < names.Count; i++) yield return this[i];
        }
    }

    public abstract class UnderlayReference : Entity
    {
        public const int FadeLowerLimit = 0;
        public const int FadeUpperLimit = 80;
        public const int DefaultFade = 25;
        public const int ContrastLowerLimit = 0;
        public const int ContrastUpperLimit = 100;
        public const int DefaultContrast = 50;

        ObjectId definitionId;
        Point3d position;
        Vector3d normal = Vector3d.ZAxis;
        double rotation;
        Scale3d scale = new Scale3d(1.0);
        int fade = DefaultFade, contrast = DefaultContrast;
        bool monochrome, clipped, clipInverted;
        Point2d[] clip = new Point2d[0];
        Dictionary<string, UnderlayLayerState> layerStates = new Dictionary<string, UnderlayLayerState>();

        public ObjectId DefinitionId { get => definitionId; set { Modifying(); definitionId = value; } }
        public Point3d Position { get => position; set { Modifying(); position = value; } }
        public Vector3d Normal { get => normal; set { Modifying(); normal = value; } }
        public double Rotation { get => rotation; set { Modifying(); rotation = value; } }
        public Scale3d ScaleFactors { get => scale; set { Modifying(); scale = value; } }
        public int Fade { get => fade; set { Modifying(); fade = Math.Max(FadeLowerLimit, Math.Min(FadeUpperLimit, value)); } }
        public int Contrast { get => contrast; set { Modifying(); contrast = Math.Max(ContrastLowerLimit, Math.Min(ContrastUpperLimit, value)); } }
        public bool Monochrome { get => monochrome; set { Modifying(); monochrome = value; } }
        public bool IsClipped { get => clipped; set { Modifying(); clipped = value; } }
        public bool IsClipInverted { get => clipInverted; set { Modifying(); clipInverted = value; } }

        UnderlayDefinition Definition => definitionId.Object as UnderlayDefinition;

        /// <summary>The definition's key in its dictionary.</summary>
        public string Name
        {
            get
            {
                UnderlayDefinition def = Definition;
                return def == null ? "" : (def.OwnerId.Object as DBDictionary)?.KeyOf(definitionId) ?? "";
            }
        }

        /// <summary>Underlay coordinates to world: scaled, rotated in the plane of the normal, moved to the position.</summary>
        public Matrix3d Transform
        {
            get
            {
                Matrix3d.PlaneAxes(normal, out Vector3d ax, out Vector3d ay);
                double c = Math.Cos(rotation), s = Math.Sin(rotation);
                Vector3d x = ax * c + ay * s, y = ax * -s + ay * c;
                return Matrix3d.FromAxes(x * scale.X, y * scale.Y, normal.GetNormal() * scale.Z, position);
            }
        }

        /// <summary>The clip boundary in underlay coordinates: two points are the corners of a rectangle; empty when there is none.</summary>
        public Point2d[] GetClipBoundary() => (Point2d[])clip.Clone();

        public void SetClipBoundary(Point2d[] boundary)
        {
            if (boundary != null && (boundary.Length < 2 || Area(boundary) < 1e-12))
                throw new Runtime.Exception(ErrorStatus.InvalidInput, "Invalid clip boundary");
            Modifying();
            clip = boundary == null ? new Point2d[0] : (Point2d[])boundary.Clone();
        }

        static double Area(Point2d[] p)
        {
            if (p.Length == 2) return Math.Abs((p[1].X - p[0].X) * (p[1].Y - p[0].Y));
            double a = 0;
            for (int i = 0; i < p.Length; i++)
            {
                Point2d q = p[(i + 1) % p.Length];
                a += p[i].X * q.Y - q.X * p[i].Y;
            }
            return Math.Abs(a / 2);
        }

        /// <summary>Clips by a polyline's vertices, projected into underlay coordinates; refuses a self-intersecting one.</summary>
        public void GenerateClipBoundaryFromPline(ObjectId polylineId)
        {
            var pline = polylineId.Object as Polyline;
            if (pline == null || pline.NumberOfVertices < 3)
                throw new Runtime.Exception(ErrorStatus.BadLayer, "Invalid clip boundary");
            Matrix3d toUnderlay = Transform.Inverse();
            var plane = new Plane(position, normal);
            var pts = new Point2d[pline.NumberOfVertices];
            for (int i = 0; i < pts.Length; i++)
            {
                Point3d p = pline.GetPoint3dAt(i).OrthoProject(plane).TransformBy(toUnderlay);
                pts[i] = new Point2d(p.X, p.Y);
            }
            if (SelfIntersecting(pts))
                throw new Runtime.Exception(ErrorStatus.SelfIntersecting, "Self-intersecting boundary");
            SetClipBoundary(pts);
            IsClipped = true;
        }

        static bool SelfIntersecting(Point2d[] p)
        {
            int n = p.Length;
            for (int i = 0; i < n; i++)
                for (int j = i + 2; j < n; j++)
                {
                    if (i == 0 && j == n - 1) continue; // neighbours through the closing segment
                    if (SegmentsCross(p[i], p[(i + 1) % n], p[j], p[(j + 1) % n])) return true;
                }
            return false;
        }

        static double Side(Point2d a, Point2d b, Point2d c) => (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);

        static bool SegmentsCross(Point2d a, Point2d b, Point2d c, Point2d d)
        {
            double d1 = Side(c, d, a), d2 = Side(c, d, b), d3 = Side(a, b, c), d4 = Side(a, b, d);
            return ((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0));
        }

        /// <summary>The layers of the definition's item with this reference's states (on unless turned off).</summary>
        public UnderlayLayerCollection UnderlayLayerCollection =>
            new UnderlayLayerCollection(this, Definition?.UnderlayItem?.LayerNames ?? new string[0]);

        internal UnderlayLayerState GetLayerState(string name) =>
            layerStates.TryGetValue(name, out UnderlayLayerState s) ? s : UnderlayLayerState.On;

        internal void SetLayerState(string name, UnderlayLayerState state)
        {
            Modifying();
            layerStates = new Dictionary<string, UnderlayLayerState>(layerStates) { [name] = state };
        }
    }

    public class PdfReference : UnderlayReference { }
    public class DwfReference : UnderlayReference { }
    public class DgnReference : UnderlayReference { }
}
