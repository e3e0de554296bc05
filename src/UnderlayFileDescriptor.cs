using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Underlay
{
    /// <summary>
    /// Internal class describing the underlay attachment classes to use
    /// and how to prompt user to pick the files
    /// </summary>
    class UnderlayFileDescriptor
    {
        /// <summary>
        /// Underlay definition type for this file type
        /// </summary>
        public System.Type DefinitionType { get { return m_definitionType; } }

        /// <summary>
        /// Underlay reference type for this file type
        /// </summary>
        public System.Type ReferenceType { get { return m_referenceType; } }

        /// <summary>
        /// File filter to use when displaying the SelectFileDialog()
        /// </summary>
        public string FileFilter { get { return m_fileFilter; } }

        /// <summary>
        /// Name to display in the SelectFileDialog() when prompting to pick a file
        /// </summary>
        public string DisplayName { get { return m_displayName; } }

        /// <summary>
        /// Constructor for file types with known extensions
        /// </summary>
        public UnderlayFileDescriptor(System.Type definitionType, System.Type referenceType,
                                      string displayName, string[] supportedExtensions)
        {
            m_definitionType = definitionType;
            m_referenceType = referenceType;
            m_displayName = displayName;

            string extFilterString = "";
            foreach (string ext in supportedExtensions)
                extFilterString += "|." + ext;

            extFilterString += "||*.*";
            m_fileFilter = extFilterString;
        }

        /// <summary>
        /// Constructor for file types where the extensions are defined elsewhere
        /// </summary>
        public UnderlayFileDescriptor(System.Type definitionType, System.Type referenceType,
                                      string displayName, string filterStringId)
        {
            m_definitionType = definitionType;
            m_referenceType = referenceType;
            m_displayName = displayName;

            m_fileFilter = LocalResources.GetString(filterStringId);
        }

        //**********************************************************
        // Member variables
        //**********************************************************

        private System.Type m_definitionType; // underlay definition type for this file type
        private System.Type m_referenceType;  // underlay reference type for this file type
        private string m_fileFilter;          // filter string for this file type
        private string m_displayName;         // name to display in SelectFileDialog()
    }
}
