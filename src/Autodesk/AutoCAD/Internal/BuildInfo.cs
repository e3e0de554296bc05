namespace Autodesk.AutoCAD.Internal
{
    static class BuildInfo
    {
        /// <summary>
        /// Gets the Acdb dll name.
        /// </summary>
        /// <value>The dll name.</value>
        public const string DllName_AcDb = "acdb26.dll";
    }
}
