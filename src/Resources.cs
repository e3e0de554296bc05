namespace Autodesk.AutoCAD.Underlay
{
    using System;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Global resources.
    /// </summary>
    class GlobalResources
    {
        private static ResourceManager rm_;

        /// <summary>
        /// Object lookup.
        /// </summary>
        /// <param name="name">Resource name string.</param>
        /// <returns>Object found.</returns>
        public static object GetObject(string name)
        {
            // Create the resource manager on demand.
            //
            if (rm_ == null)
            {
                rm_ = new ResourceManager(typeof(GlobalResources));
            }

            // Lookup in this resource manager first.
            //
            object o = rm_.GetObject(name, CultureInfo.InvariantCulture);
            if (o == null)
            {
                // If not found, try lookup in the base resource manager.
                //
                o = GlobalResources2.GetObject(name);
            }

            return o;
        }
    }

    /// <summary>
    /// Global resources 2nd.
    /// </summary>
    class GlobalResources2
    {
        private static ResourceManager rm_;

        /// <summary>
        /// Object lookup.
        /// </summary>
        /// <param name="name">Resource name string.</param>
        /// <returns>Object found.</returns>
        public static object GetObject(string name)
        {
            // Create the resource manager on demand.
            //
            if (rm_ == null)
            {
                rm_ = new ResourceManager(typeof(GlobalResources2));
            }

            return rm_.GetObject(name, CultureInfo.InvariantCulture);
        }
    }
}
