// Stand-in for the CAD host's API: the in-memory drawing database, its objects and transactions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead = 0, ForWrite = 1 }

    /// <summary>
    /// Only some of AutoCAD's units are defined; AutoCAD's enum also has Microinches, Mils,
    /// Angstroms and others.
    /// </summary>
    public enum UnitsValue { Undefined = 0, Inches = 1, Feet = 2, Miles = 3, Millimeters = 4, Centimeters = 5, Meters = 6, Kilometers = 7, Yards = 10 }

    /// <summary>
    /// Only Decimal is defined in this stub, while AutoCAD also has Scientific, Engineering,
    /// Architectural and Fractional.
    /// </summary>
    public enum DistanceUnitFormat { Decimal = 2 }

    public enum DxfCode { Operator = -4, Start = 0 }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public short TypeCode { get; }
        public object Value { get; }
    }

    public static class UnitsConverter
    {
        static double Meters(UnitsValue u)
        {
            switch (u)
            {
                case UnitsValue.Inches: return 0.0254;
                case UnitsValue.Feet: return 0.3048;
                case UnitsValue.Yards: return 0.9144;
                case UnitsValue.Miles: return 1609.344;
                case UnitsValue.Millimeters: return 0.001;
                case UnitsValue.Centimeters: return 0.01;
                case UnitsValue.Meters: return 1.0;
                case UnitsValue.Kilometers: return 1000.0;
                default: return 1.0;
            }
        }

        /// <summary>Factor that turns a length in <paramref name="from"/> into <paramref name="to"/>.</summary>
        public static double GetConversionFactor(UnitsValue from, UnitsValue to) =>
            from == UnitsValue.Undefined || to == UnitsValue.Undefined ? 1.0 : Meters(from) / Meters(to);
    }

    public static class SymbolUtilityServices
    {
        /// <summary>Replaces the characters that a symbol name may not hold with underscores.</summary>
        public static string RepairSymbolName(string name, bool allowVerticalBar)
        {
            var chars = (name ?? "").Trim().ToCharArray();
            for (int i = 0; i < chars.Length; i++)
                if ("<>/\\\":;?*,=`".IndexOf(chars[i]) >= 0 || (chars[i] == '|' && !allowVerticalBar) || char.IsControl(chars[i]))
                    chars[i] = '_';
            return new string(chars);
        }
    }

    public class HostApplicationServices
    {
        public static HostApplicationServices Current { get; } = new HostApplicationServices();
        /// <summary>The drawing the host works on (the last document drawing made unless set).</summary>
        public static Database WorkingDatabase { get; set; }
        public string Product => "CadHost";
        public string UserRegistryProductRootKey => @"Software\CadHost";
    }

    public struct Handle
    {
        public Handle(long value) { Value = value; }
        public long Value { get; }
        public override string ToString() => Value.ToString("X", CultureInfo.InvariantCulture);
    }

    public struct ObjectId : IEquatable<ObjectId>
    {
        internal ObjectId(Database db, long handle) { Database = db; handleValue = handle; }
        readonly long handleValue;
        public static ObjectId Null => default(ObjectId);
        public Database Database { get; }
        public Handle Handle => new Handle(handleValue);
        public bool IsNull => Database == null;
        internal DBObject Object => Database?.Find(handleValue);
        public bool IsErased => !IsNull && Object == null;
        public RXClass ObjectClass => Object == null ? null : RXObject.GetClass(Object.GetType());
        public bool Equals(ObjectId o) => Database == o.Database && handleValue == o.handleValue;
        public override bool Equals(object obj) => obj is ObjectId o && Equals(o);
        public override int GetHashCode() => handleValue.GetHashCode();
        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
        public override string ToString() => IsNull ? "(0)" : "(" + Handle + ")";
    }

    public class Database : IDisposable
    {
        readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();
        long nextHandle = 1;

        /// <summary>
        /// buildDefaultDrawing is ignored, and the drawing holds only a named-objects dictionary
        /// and one block table record used as the current space. AutoCAD builds the default symbol
        /// tables when that argument is true.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager(this);
            NamedObjectsDictionaryId = Add(new DBDictionary(), ObjectId.Null);
            CurrentSpaceId = Add(new BlockTableRecord(), ObjectId.Null);
            if (!noDocument)
                HostApplicationServices.WorkingDatabase = this;
        }

        public TransactionManager TransactionManager { get; }
        public ObjectId NamedObjectsDictionaryId { get; }
        public ObjectId CurrentSpaceId { get; }
        public string Filename { get; internal set; }   // null while the drawing is untitled
        public UnitsValue Insunits { get; set; } = UnitsValue.Inches;
        public Vector3d Ucsxdir { get; } = Vector3d.XAxis;
        public Vector3d Ucsydir { get; } = Vector3d.YAxis;

        /// <summary>The object with this hexadecimal handle, or ObjectId.Null.</summary>
        public ObjectId GetObjectIdFromHandle(string hexHandle)
        {
            if (long.TryParse((hexHandle ?? "").Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long h) && objects.ContainsKey(h))
                return new ObjectId(this, h);
            return ObjectId.Null;
        }

        /// <summary>The last entity appended to the current space that still exists, or ObjectId.Null.</summary>
        public ObjectId LastEntityId
        {
            get
            {
                var ids = ((BlockTableRecord)Find(CurrentSpaceId.Handle.Value)).EntityIds;
                for (int i = ids.Count - 1; i >= 0; i--)
                    if (!ids[i].IsErased) return ids[i];
                return ObjectId.Null;
            }
        }

        internal DBObject Find(long handle) => objects.TryGetValue(handle, out DBObject o) ? o : null;

        internal ObjectId Add(DBObject obj, ObjectId ownerId)
        {
            if (obj.Database == null)
            {
                obj.Database = this;
                obj.HandleValue = nextHandle++;
                objects.Add(obj.HandleValue, obj);
                obj.IsWriteEnabled = true;   // a new object stays open for write until its transaction ends
                TransactionManager.TopTransaction?.RecordNew(obj);
            }
            if (!ownerId.IsNull) obj.OwnerId = ownerId;
            return obj.ObjectId;
        }

        internal void Remove(DBObject obj) => objects.Remove(obj.HandleValue);

        /// <summary>
        /// Does nothing in this stub; in AutoCAD disposing a Database frees its native drawing.
        /// </summary>
        public void Dispose() { }
    }

    public class TransactionManager
    {
        internal readonly List<Transaction> Stack = new List<Transaction>();
        internal TransactionManager(Database db) { Database = db; }
        internal Database Database { get; }
        public Transaction TopTransaction => Stack.Count == 0 ? null : Stack[Stack.Count - 1];

        public Transaction StartTransaction()
        {
            var tr = new Transaction(this);
            Stack.Add(tr);
            return tr;
        }
    }

    /// <summary>
    /// Commit keeps the changes (a nested one hands them to its parent); Dispose without Commit puts back
    /// every object changed in it as it was when first changed or opened for write, and removes the ones it added.
    /// </summary>
    public class Transaction : IDisposable
    {
        readonly TransactionManager manager;
        // object -> its state before this transaction changed it (null: the object is new here)
        readonly List<KeyValuePair<DBObject, DBObject>> records = new List<KeyValuePair<DBObject, DBObject>>();
        bool ended;

        internal Transaction(TransactionManager manager) { this.manager = manager; }

        bool Has(DBObject obj) => records.Exists(r => r.Key == obj);

        internal void RecordNew(DBObject obj) { if (!Has(obj)) records.Add(new KeyValuePair<DBObject, DBObject>(obj, null)); }

        internal void RecordChange(DBObject obj) { if (!Has(obj)) records.Add(new KeyValuePair<DBObject, DBObject>(obj, obj.Snapshot())); }

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            DBObject obj = id.Object;
            if (obj == null) throw new Runtime.Exception(ErrorStatus.InvalidInput, "No object " + id);
            if (mode == OpenMode.ForWrite)
            {
                RecordChange(obj);
                obj.IsWriteEnabled = true;
            }
            return obj;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (add && obj.Database == null) manager.Database.Add(obj, ObjectId.Null);
            if (add) RecordNew(obj);
        }

        public void Commit()
        {
            if (ended) return;
            End();
            Transaction parent = manager.TopTransaction;
            if (parent != null)
                foreach (var r in records)
                    if (!parent.Has(r.Key)) parent.records.Add(r);
        }

        void Abort()
        {
            if (ended) return;
            End();
            for (int i = records.Count - 1; i >= 0; i--)
            {
                DBObject obj = records[i].Key;
                if (records[i].Value == null)
                    obj.Database?.Remove(obj);
                else
                    obj.Restore(records[i].Value);
            }
        }

        void End()
        {
            ended = true;
            manager.Stack.Remove(this);
            if (manager.TopTransaction == null)   // the outermost one closes what it opened
                foreach (var r in records) r.Key.IsWriteEnabled = false;
        }

        public void Dispose() => Abort();
    }

    public abstract class DBObject : RXObject, IDisposable
    {
        internal long HandleValue;

        public Database Database { get; internal set; }
        public ObjectId ObjectId => Database == null ? ObjectId.Null : new ObjectId(Database, HandleValue);
        public ObjectId Id => ObjectId;
        public Handle Handle => new Handle(HandleValue);
        public ObjectId OwnerId { get; internal set; }
        public bool IsWriteEnabled { get; internal set; }

        /// <summary>Every change goes through here so that the active transaction can put it back; an object in a
        /// drawing must be open for write.</summary>
        protected internal void Modifying()
        {
            if (Database != null && !IsWriteEnabled) throw new Runtime.Exception(ErrorStatus.NotOpenForWrite);
            Database?.TransactionManager.TopTransaction?.RecordChange(this);
        }

        // Objects keep collections copy-on-write, so a member-wise copy is a full snapshot.
        internal DBObject Snapshot() => (DBObject)MemberwiseClone();

        internal void Restore(DBObject snapshot)
        {
            for (Type t = GetType(); t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(this, f.GetValue(snapshot));
        }

        public void UpgradeOpen() { Database?.TransactionManager.TopTransaction?.RecordChange(this); IsWriteEnabled = true; }
        public void DowngradeOpen() { IsWriteEnabled = false; }
        /// <summary>
        /// Does nothing in this stub; AutoCAD's Draw draws the object on screen.
        /// </summary>
        public void Draw() { }
        /// <summary>
        /// Does nothing in this stub, while AutoCAD's Dispose releases the native object.
        /// </summary>
        public void Dispose() { }
    }

    public abstract class Entity : DBObject
    {
        /// <summary>
        /// Highlight and Unhighlight do nothing in this stub; AutoCAD shows or clears the highlight
        /// on screen.
        /// </summary>
        public void Highlight() { }
        public void Unhighlight() { }
    }

    public struct DBDictionaryEntry
    {
        public DBDictionaryEntry(string key, ObjectId value) { Key = key; Value = value; }
        public string Key { get; }
        public ObjectId Value { get; }
        public static implicit operator DictionaryEntry(DBDictionaryEntry e) => new DictionaryEntry(e.Key, e.Value);
    }

    public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        SortedDictionary<string, ObjectId> entries = new SortedDictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);

        void Change(Action<SortedDictionary<string, ObjectId>> action)
        {
            Modifying();
            var copy = new SortedDictionary<string, ObjectId>(entries, StringComparer.OrdinalIgnoreCase);
            action(copy);
            entries = copy;
        }

        public bool Contains(string key) => entries.ContainsKey(key);

        public ObjectId GetAt(string key)
        {
            if (!entries.TryGetValue(key, out ObjectId id)) throw new Runtime.Exception(ErrorStatus.InvalidInput, "No entry " + key);
            return id;
        }

        public ObjectId SetAt(string key, DBObject obj)
        {
            ObjectId id = Database.Add(obj, ObjectId);
            Change(d => d[key] = id);
            return id;
        }

        public ObjectId Remove(string key)
        {
            ObjectId id = GetAt(key);
            Change(d => d.Remove(key));
            return id;
        }

        /// <summary>The key under which the object is stored, or null.</summary>
        internal string KeyOf(ObjectId id)
        {
            foreach (var e in entries) if (e.Value == id) return e.Key;
            return null;
        }

        public IEnumerator<DBDictionaryEntry> GetEnumerator()
        {
            foreach (var e in entries) yield return new DBDictionaryEntry(e.Key, e.Value);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BlockTableRecord : DBObject, IEnumerable<ObjectId>
    {
        List<ObjectId> ids = new List<ObjectId>();

        internal List<ObjectId> EntityIds => ids;

        public ObjectId AppendEntity(Entity entity)
        {
            Modifying();
            ObjectId id = Database.Add(entity, ObjectId);
            ids = new List<ObjectId>(ids) { id };
            return id;
        }

        /// <summary>The ids of the entities that exist, in the order they were appended.</summary>
        public IEnumerator<ObjectId> GetEnumerator() => ids.FindAll(id => !id.IsErased).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BlockReference : Entity
    {
        public BlockReference(Point3d position) { Position = position; }
        /// <summary>
        /// Fixed at construction in this stub; AutoCAD's BlockReference lets Position be set.
        /// </summary>
        public Point3d Position { get; }
    }

    public class RasterImageDef : DBObject
    {
        string source;
        public string SourceFileName { get => source; set { Modifying(); source = value; } }
    }

    public class RasterImage : Entity
    {
        ObjectId defId;
        public ObjectId ImageDefId { get => defId; set { Modifying(); defId = value; } }
    }

    public class Viewport : Entity
    {
        /// <summary>
        /// Has no setter and stays ObjectId.Null in this stub, while AutoCAD lets it be set to the
        /// clipping entity. So GetNonRectangularViewportIdFromClipId below only matches
        /// ObjectId.Null.
        /// </summary>
        public ObjectId NonRectClipEntityId { get; }
    }

    /// <summary>A lightweight polyline: 2D vertices in the XY plane at its elevation.</summary>
    public class Polyline : Entity
    {
        List<Point2d> vertices = new List<Point2d>();
        bool closed;
        double elevation;

        public int NumberOfVertices => vertices.Count;
        public bool Closed { get => closed; set { Modifying(); closed = value; } }
        public double Elevation { get => elevation; set { Modifying(); elevation = value; } }

        /// <summary>
        /// bulge, startWidth and endWidth are ignored and only the point is stored, while AutoCAD
        /// keeps all three for each vertex.
        /// </summary>
        public void AddVertexAt(int index, Point2d point, double bulge, double startWidth, double endWidth)
        {
            Modifying();
            var copy = new List<Point2d>(vertices);
            copy.Insert(index, point);
            vertices = copy;
        }

        public Point2d GetPoint2dAt(int index) => vertices[index];

        public Point3d GetPoint3dAt(int index) => new Point3d(vertices[index].X, vertices[index].Y, elevation);
    }

    /// <summary>
    /// Has no members in this stub, unlike AutoCAD's Polyline2d with its vertices and properties.
    /// </summary>
    public class Polyline2d : Entity { }

    public class LayoutManager
    {
        public static LayoutManager Current { get; } = new LayoutManager();

        /// <summary>The viewport that the entity clips, or ObjectId.Null.</summary>
        public ObjectId GetNonRectangularViewportIdFromClipId(ObjectId clipId)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            var space = db?.Find(db.CurrentSpaceId.Handle.Value) as BlockTableRecord;
            if (space != null)
                foreach (ObjectId id in space)
                    if (id.Object is Viewport vp && vp.NonRectClipEntityId == clipId) return id;
            return ObjectId.Null;
        }
    }
}

namespace Autodesk.AutoCAD.DatabaseServices.Filters
{
    /// <summary>Base of the host's entity filters (the attach dialog imports this namespace).</summary>
    public abstract class Filter : DBObject { }
}
