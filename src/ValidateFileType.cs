using System;
using System.IO;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.Underlay
{
    /// <summary>
    /// Provide file type related common information
    /// </summary>
    public class ValidateFileType
    {
        /// <summary> enum value indicates file type </summary>
        public enum FileType
        {
            ekUnknow = -1,          // for file type is not supported
            ekImage,                // image file type
            ekDwf,                  // DWF file type
            ekDgn,                  // DGN file type
            ekAllDgn,               // DGN file type with DGN filter as ALL
            ekPdf,                  // PDF file type
            ekAdPointCloud,         // Pointcloud file type
            ekNavisworks,           // Navisworks file type
            ekDwg,                  // DWG file type
            ekAll,                  // all type
        };

        #region static member static methods
        /// <summary>
        /// Return the file type based on the file extension passed in
        /// </summary> 
        /// <param name="fileExt">file extension</param>
        /// <returns>FileType</returns>
        public static FileType GetFileTypeFromExt(string fileExt)
        {
            if (string.IsNullOrEmpty(fileExt))
                return FileType.ekUnknow;

            if (m_DwfExt == null)
                m_DwfExt = GetExtensionList(FileType.ekDwf);
            if (ContainExt(fileExt, m_DwfExt))
                return FileType.ekDwf;

            if (m_DwgExt == null)
                m_DwgExt = GetExtensionList(FileType.ekDwg);
            if (ContainExt(fileExt, m_DwgExt))
                return FileType.ekDwg;

            if (m_PdfExt == null)
                m_PdfExt = GetExtensionList(FileType.ekPdf);
            if (ContainExt(fileExt, m_PdfExt))
                return FileType.ekPdf;

            if (m_AdPointCloudExt == null)
                m_AdPointCloudExt = GetExtensionList(FileType.ekAdPointCloud);
            if (ContainExt(fileExt, m_AdPointCloudExt))
                return FileType.ekAdPointCloud;

            if (m_NavisworksExt == null)
                m_NavisworksExt = GetExtensionList(FileType.ekNavisworks);
            if (ContainExt(fileExt, m_NavisworksExt))
                return FileType.ekNavisworks;

            if (m_ImageExt == null)
                m_ImageExt = GetExtensionList(FileType.ekImage);
            if (ContainExt(fileExt, m_ImageExt))
                return FileType.ekImage;

            if (m_DgnExt == null)
                m_DgnExt = GetExtensionList(FileType.ekDgn);
            if (ContainExt(fileExt, m_DgnExt))
                return FileType.ekDgn;

            return FileType.ekUnknow;
        }

        /// <summary>
        /// Check the type of the file based on the file extension
        /// </summary>
        /// <param name="filePath">file path</param>
        /// <param name="fileType">file type</param>
        /// <returns>indicates whether the file is right</returns>
        public static bool CheckFileExtType(string filePath, FileType fileType)
        {
            string fileExt = Path.GetExtension(filePath);
            if (string.IsNullOrEmpty(fileExt) || fileExt.Length < 2)
                return false;

            fileExt = fileExt.Substring(1);
            switch (fileType)
            {
                case FileType.ekDwf:
                    if (m_DwfExt == null)
                        m_DwfExt = GetExtensionList(FileType.ekDwf);
                    if (ContainExt(fileExt, m_DwfExt))
                        return true;
                    break;
                case FileType.ekDwg:
                    if (m_DwgExt == null)
                        m_DwgExt = GetExtensionList(FileType.ekDwg);
                    if (ContainExt(fileExt, m_DwgExt))
                        return true;
                    break;
                case FileType.ekPdf:
                    if (m_PdfExt == null)
                        m_PdfExt = GetExtensionList(FileType.ekPdf);
                    if (ContainExt(fileExt, m_PdfExt))
                        return true;
                    break;
                case FileType.ekImage:
                    return true;
                case FileType.ekDgn:
                    if (m_DgnExt == null)
                        m_DgnExt = GetExtensionList(FileType.ekDgn);
                    if (ContainExt(fileExt, m_DgnExt))
                        return true;
                    break;
                case FileType.ekAllDgn:
                    return true;
                case FileType.ekAll:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Judge whether extList include fileExt
        /// </summary>
        /// <param name="fileExt">judged string</param>
        /// <param name="extList">the string array</param>
        /// <returns>indicates whether the string array include fileExt</returns>
        public static bool ContainExt(string fileExt, string[] extList)
        {
            if (string.IsNullOrEmpty(fileExt))
                return false;

            foreach (string ext in extList)
            {
                if (string.Compare(fileExt, ext, StringComparison.OrdinalIgnoreCase) == 0)
                    return true;
                // Navisworks and DGN files has universal extension
                if (string.Compare(ext, "*.*", StringComparison.OrdinalIgnoreCase) == 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Return the file type of the file name
        /// </summary>
        /// <param name="fileName">file name</param>
        /// <returns>FileType</returns>
        public static FileType GetFileTypeFromFileName(string fileName)
        {
            string fileExt = Path.GetExtension(fileName);
            if (string.IsNullOrEmpty(fileExt) || fileExt.Length < 2)
                return FileType.ekUnknow;

            fileExt = fileExt.Substring(1);
            FileType fileType = GetFileTypeFromExt(fileExt);
            if (FileType.ekUnknow == fileType && AttachUtil.CheckImageFile(fileName))
                fileType = FileType.ekImage;

            return fileType;
        }

        /// <summary>
        /// Return a part of resource string mapped in IDS_XXX_FILEOPEN_EXT_FLTR
        /// </summary>
        /// <param name="fileType">file type</param>
        /// <returns>indicates resource string</returns>
        public static string GetFileExtFilterFromType(FileType fileType)
        {
            try
            {
                string typeName = null;

                switch (fileType)
                {
                    case FileType.ekImage:
                        return GetImageFilterString();

                    case FileType.ekDwf:
                    case FileType.ekDgn:
                    case FileType.ekPdf:
                    case FileType.ekAdPointCloud:
                    case FileType.ekNavisworks:
                    case FileType.ekDwg:
                    case FileType.ekAll:
                        typeName = GetDisplayNameFromType(fileType);
                        break;

                    case FileType.ekAllDgn:
                        typeName = "ALLDGN";
                        break;

                    default:
                        return null;
                }
                return LocalResources.GetString(String.Format("IDS_{0}_FILEOPEN_EXT_FLTR", typeName));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Return the image file extensions supported by AutoCAD.
        /// This method is provided because the image file exts are
        /// no longer returned by GetFileExtFilterFromType() but are 
        /// instead retrieved from the core AutoCAD image code. 
        /// </summary>
        /// <returns>Get all the image file extensions the AutoCAD supports as 
        /// a semicolon separated list of extensions (for example, 
        /// "jpg;bmp;tga;etc..."</returns>
        ///
        public static string GetImageFileExtensions()
        {
            try
            {
                if (_imageExtensions == null)
                {
                    string filters = AttachUtil.GetImageFileExtensions();
                    if (!string.IsNullOrEmpty(filters))
                    {
                        char[] trimList = { ';', '*', '.' };
                        _imageExtensions = filters.Trim(trimList);
                    }
                }
                if (string.IsNullOrEmpty(_imageExtensions))
                {
                    //use the resource to work-around any extent issues
                    throw new Runtime.Exception(ErrorStatus.InvalidInput);
                }
                return _imageExtensions;
            }
            catch (System.Exception)
            {
                _imageExtensions = LocalResources.GetString("IDS_IMAGE_EXTENSIONS");
                return _imageExtensions;
            }
        }

        /// <summary>
        /// Return the image file extensions supported by AutoCAD.
        /// This method is provided because the image file exts are
        /// no longer returned by GetFileExtFilterFromType() but are 
        /// instead retrieved from the core AutoCAD image code. 
        /// </summary>
        /// <returns>Get all the image file extensions the AutoCAD supports as 
        /// an array of extensions (for example, 
        /// "jpg", "bmp", "tga", etc...)</returns>
        ///
        public static string[] GetImageFileExtList()
        {
            if (_imageExtList == null)
            {
                //split the string on semi-colon.
                string rawExtensions = GetImageFileExtensions();
                if (string.IsNullOrEmpty(rawExtensions))
                {
                    return null;
                }
                char[] splitList = { ';' };
                _imageExtList = rawExtensions.Split(splitList, StringSplitOptions.RemoveEmptyEntries);
            }
            return _imageExtList;
        }

        /// <summary>
        /// Return the image file name filter string supported by AutoCAD.
        /// This method is provided because the file name filter is
        /// no longer returned by GetFileExtFilterFromType() but are 
        /// instead retrieved from the core AutoCAD image code. 
        /// </summary>
        /// <returns>Get a file name filter string covering all the image file 
        /// extensions the AutoCAD supports</returns>
        ///
        public static string GetImageFilterString()
        {
            if (_imageFilterString == null)
            {
                string rawExtensions = GetImageFileExtensions();
                if (string.IsNullOrEmpty(rawExtensions))
                {
                    return null;
                }
                rawExtensions = rawExtensions.Replace(";", ";*.");
                _imageFilterString = LocalResources.GetString("IDS_ALLIMAGES") +
                                        "|*." + rawExtensions;
            }
            return _imageFilterString;
        }

        /// <summary> Return a part of resource string mapped in IDS_XXX_TITLE_FILEOPEN,
        /// IDS_XXX_ATTACH etc. </summary>
        /// <param name="fileType">file type</param>
        /// <returns>indicates resource string</returns>
        public static string GetDisplayNameFromType(FileType fileType)
        {
            switch (fileType)
            {
                case FileType.ekImage:
                    return "IMAGE";
                case FileType.ekDwf:
                    return "DWF";
                case FileType.ekDgn:
                case FileType.ekAllDgn:
                    return "DGN";
                case FileType.ekPdf:
                    return "PDF";
                case FileType.ekAdPointCloud:
                    return "POINTCLOUD";
                case FileType.ekNavisworks:
                    return "NAVISWORKS";
                case FileType.ekDwg:
                    return "DWG";
                case FileType.ekAll:
                    return "ALL";
            }
            return null;
        }

        /// <summary>
        /// Return the command name related to the specified file type
        /// </summary>
        /// <param name="fileType">indicates file type</param>
        /// <returns>command name</returns>
        public static string GetCmdNameFromType(FileType fileType)
        {
            switch (fileType)
            {
                case FileType.ekImage:
                case FileType.ekDwf:
                case FileType.ekPdf:
                    return GetDisplayNameFromType(fileType) + "ATTACH";
                case FileType.ekDgn:
                case FileType.ekAllDgn:
                    return GetDisplayNameFromType(FileType.ekDgn) + "ATTACH";
                case FileType.ekDwg:
                    return "XATTACH";
                case FileType.ekUnknow:
                case FileType.ekAll:
                    return "ATTACH";
            }
            return null;
        }

        /// <summary>
        /// Return the name of the dialog used to select files of the specified type
        /// </summary>
        /// <param name="fileType">indicates the file type</param>
        /// <returns>dialog name</returns>
        public static string GetDialogName(FileType fileType)
        {
            return GetDisplayNameFromType(fileType) + "openDialog";
        }

        /// <summary>
        /// Return the name of the dialog used to select a single file of any type
        /// </summary>
        /// <returns>dialog name</returns>
        public static string GetSingleFileDialogName()
        {
            return "BrowseropenDialog";
        }

        /// <summary>
        /// Returns the underlay host for a given file type
        /// </summary>
        public static UnderlayHost GetHost(FileType fileType)
        {
            switch (fileType)
            {
                case FileType.ekDwf:
                    return UnderlayHost.DwfHost;
                case FileType.ekPdf:
                    return UnderlayHost.PdfHost;
                case FileType.ekDgn:
                    return UnderlayHost.DgnDocHost;
            }
            return null;
        }

        /// <summary> Get extension list by file type </summary>
        /// <param name="fileType">file type</param>
        /// <returns>extension list</returns>
        private static string[] GetExtensionList(FileType fileType)
        {
            if (FileType.ekImage == fileType)
                return GetImageFileExtList();

            string filter = GetFileExtFilterFromType(fileType);
            if (string.IsNullOrEmpty(filter))
                return null;

            string remain = filter;
            List<string> extList = new List<string>();
            while (!string.IsNullOrEmpty(remain))
            {
                int pos = remain.IndexOf(")|", StringComparison.Ordinal) + 2;
                remain = remain.Substring(pos);

                pos = remain.IndexOf('|');
                string current = remain;
                if (pos > 0)
                {
                    current = remain.Remove(pos);
                    remain = remain.Substring(pos + 1);
                }
                else
                {
                    remain = string.Empty;
                }

                // DGN has the universal extension
                current = current.Replace("*.", ";");
                char[] splitList = { ';' };
                string[] exts = current.Split(splitList
                                    , StringSplitOptions.RemoveEmptyEntries);
                foreach (string ext in exts)
                    extList.Add((ext == "*")?"*.*":ext);
            }

            return extList.ToArray();
        }

        /// <summary>
        /// Get the filter index of the specified type.
        /// </summary>
        public static int FilterIndexOfType(FileType fileType)
        {
            if (fileType > FileType.ekUnknow && fileType <= FileType.ekAll)
            {
                return Convert.ToInt32(fileType);
            }
            else
                return Convert.ToInt32(FileType.ekAll);
        }

        /// <summary>
        /// Get the file type of the specified filter index.
        /// </summary>
        public static FileType TypeOfFilterIndex(int index)
        {
            if (index > -1 && index <= FilterIndexOfType(FileType.ekAll))
                return (FileType)(((int)FileType.ekImage) + index);
            else
                return FileType.ekUnknow;
        }

        #endregion

        #region static member variables
        // the list variables of all file type
        private static string _imageExtensions = null;
        private static string[] _imageExtList = null;
        private static string _imageFilterString = null;
        private static string[] m_ImageExt = null;
        private static string[] m_DwfExt = null;
        private static string[] m_DgnExt = null;
        private static string[] m_PdfExt = null;
        private static string[] m_AdPointCloudExt = null;
        private static string[] m_NavisworksExt = null;
        private static string[] m_DwgExt = null;
        #endregion
    }
}
