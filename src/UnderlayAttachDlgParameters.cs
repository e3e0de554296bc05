/*
 * Carries the page number, key, units and extents of one sheet, fixed at construction, beside
 * static dialog settings shared by every instance. SetDlgSetting replaces all eight settings
 * together; before its first call they hold their type defaults.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;


namespace Autodesk.AutoCAD.Underlay
{
    internal class UnderlayAttachDlgParameters
    {
        // Group all properties into a simple data structure.
        public UnderlayAttachDlgParameters(int pageNumber, string key,
            UnitsValue sheetUnits, Extents2d extents)
        {
            PageNumber = pageNumber;
            Key = key;
            SheetUnits = sheetUnits;
            SheetExtents = extents;
        }


        /// <summary>
        /// Each call overwrites all eight settings at once; none can be changed alone.
        /// </summary>
        public static void SetDlgSetting(bool promptInsertion, bool promptScale, bool promptRotation, 
                                        Point3d insertionPt, Scale3d scaleFactor, double rotationFactor, 
                                        bool masterUnits, string savedPath)
        {
            PromptInsertion = promptInsertion;
            PromptScale = promptScale;
            PromptRotation = promptRotation;
            MasterUnits = masterUnits;
            InsertionPoint = insertionPt;
            ScaleFactor = scaleFactor;
            RotationFactor = rotationFactor;
            SavedPath = savedPath;
        }

        /// <summary>
        /// Static, so one value for the whole application domain rather than per sheet.
        /// </summary>
        public  static bool PromptInsertion { get; private set; }

        public  static bool PromptScale { get; private set; }

        public  static bool PromptRotation { get; private set; }

        public  static bool MasterUnits { get; private set; }

        public  static Point3d InsertionPoint { get; private set; }

        public  static Scale3d ScaleFactor { get; private set; }

        public  static double RotationFactor { get; private set; }

        public  static string SavedPath { get; private set; }

        /// <summary>
        /// Instance values are only set by the constructor.
        /// </summary>
        public int PageNumber { get; private set; }

        public string Key { get; private set; }

        public Extents2d SheetExtents { get; private set; }

        public UnitsValue SheetUnits { get; private set; }
    }
}
