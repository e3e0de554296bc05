// Stand-in for the CAD host's API: runtime attributes, errors, classes, registry and unit text conversion.
using System;
using System.Collections.Generic;
using System.Globalization;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Runtime
{
    [Flags]
    public enum CommandFlags { Modal = 0, UsePickSet = 2 }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        /// <summary>
        /// Only the global name is kept here; the group name, localized name id, flags and help
        /// topic are dropped, though the host's attribute exposes each of them as a property.
        /// </summary>
        public CommandMethodAttribute(string groupName, string globalName, string localizedNameId, CommandFlags flags, string helpTopic)
        {
            GlobalName = globalName;
        }
        public string GlobalName { get; }
    }

    /// <summary>The command exists only where the named host module is present.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class FileExistsConditionAttribute : Attribute
    {
        public FileExistsConditionAttribute(string fileName) { FileName = fileName; }
        public string FileName { get; }
    }

    public enum ErrorStatus
    {
        FileAccessErr = 3,
        FileNotFound = 4,
        InvalidInput = 5,
        InvalidDwgVersion = 6,
        BadLayer = 7,
        SelfIntersecting = 8,
        NotOpenForWrite = 9,
        PasswordRequired = 1203,   // the underlay file is protected and no valid password was given
    }

    public class Exception : System.Exception
    {
        public Exception(ErrorStatus errorStatus) : base(errorStatus.ToString()) { ErrorStatus = errorStatus; }
        public Exception(ErrorStatus errorStatus, string message) : base(message) { ErrorStatus = errorStatus; }
        public ErrorStatus ErrorStatus { get; }
    }

    public static class Interop
    {
        public static void ThrowExceptionForErrorStatus(int errorStatus) => throw new Exception((ErrorStatus)errorStatus);
    }

    public sealed class RXClass
    {
        internal RXClass(string dxfName) { DxfName = dxfName; }
        public string DxfName { get; }
    }

    public abstract class RXObject
    {
        static readonly Dictionary<Type, RXClass> classes = new Dictionary<Type, RXClass>();
        static readonly Dictionary<Type, string> dxfNames = new Dictionary<Type, string>
        {
            { typeof(PdfReference), "PDFUNDERLAY" }, { typeof(DwfReference), "DWFUNDERLAY" }, { typeof(DgnReference), "DGNUNDERLAY" },
            { typeof(PdfDefinition), "PDFDEFINITION" }, { typeof(DwfDefinition), "DWFDEFINITION" }, { typeof(DgnDefinition), "DGNDEFINITION" },
            { typeof(RasterImage), "IMAGE" }, { typeof(RasterImageDef), "IMAGEDEF" }, { typeof(BlockReference), "INSERT" },
            { typeof(Viewport), "VIEWPORT" }, { typeof(Polyline), "LWPOLYLINE" }, { typeof(Polyline2d), "POLYLINE" },
            { typeof(DBDictionary), "DICTIONARY" }, { typeof(BlockTableRecord), "BLOCK_RECORD" },
        };

        /// <summary>One class object per type; types without a known DXF name use their upper-cased type name.</summary>
        public static RXClass GetClass(Type type)
        {
            lock (classes)
            {
                if (!classes.TryGetValue(type, out RXClass c))
                {
                    if (!dxfNames.TryGetValue(type, out string dxf))
                        dxf = type.Name.ToUpperInvariant();
                    classes[type] = c = new RXClass(dxf);
                }
                return c;
            }
        }
    }

    public static class Registry
    {
        public static RegistryKey CurrentUser => new RegistryKey(Microsoft.Win32.Registry.CurrentUser);
    }

    public sealed class RegistryKey : IDisposable
    {
        readonly Microsoft.Win32.RegistryKey key;
        internal RegistryKey(Microsoft.Win32.RegistryKey key) { this.key = key; }
        static RegistryKey Wrap(Microsoft.Win32.RegistryKey k) => k == null ? null : new RegistryKey(k);
        public RegistryKey CreateSubKey(string name) => Wrap(key.CreateSubKey(name));
        public RegistryKey OpenSubKey(string name) => Wrap(key.OpenSubKey(name, true));
        public object GetValue(string name) => key.GetValue(name);
        public void SetValue(string name, object value) => key.SetValue(name, value);
        public void Dispose() => key.Dispose();
    }

    /// <summary>Distances as decimal numbers, angles as degrees (radians inside); text that is no number is refused.</summary>
    public static class Converter
    {
        static double Parse(string text)
        {
            if (!double.TryParse(text?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) || double.IsNaN(d) || double.IsInfinity(d))
                throw new Exception(ErrorStatus.InvalidInput);
            return d;
        }

        static string Format(double d, int precision) =>
            Math.Round(d, precision < 0 ? 4 : precision).ToString(precision < 0 ? "0.####" : "F" + precision, CultureInfo.InvariantCulture);

        public static double StringToDistance(string text) => Parse(text);
        /// <summary>
        /// Rounds to at most four decimals and drops trailing zeros (2.50000 gives 2.5), where the
        /// host formats by the drawing's current unit settings.
        /// </summary>
        public static string DistanceToString(double value) => Format(value, -1);
        /// <summary>
        /// The unit format is ignored here, so the result is always a plain decimal, whereas the
        /// host writes it in the given format, for example architectural feet and inches.
        /// </summary>
        public static string DistanceToString(double value, DistanceUnitFormat format, int precision) => Format(value, precision);
        public static double StringToAngle(string text) => Parse(text) * Math.PI / 180.0;
        public static string AngleToString(double value) => Format(value * 180.0 / Math.PI, -1);
    }
}
