namespace Autodesk.AutoCAD.Underlay
{
    using System;
    using System.Resources;

    /// <summary>
    /// Local resources.
    /// </summary>
    class LocalResources
    {
        private static ResourceManager rm_;

        /// <summary>
        /// String lookup.
        /// </summary>
        /// <param name="name">Resource name string.</param>
        /// <returns>String found.</returns>
        public static string GetString(string name)
        {
            // Create the resource manager on demand.
            //
            if (rm_ == null)
            {
                rm_ = new ResourceManager(typeof(LocalResources));
            }

            return rm_.GetString(name);
        }
    }
}
