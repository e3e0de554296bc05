/*
 * Describes one underlay file by its full path, a key and its file type, and opens it on demand to
 * list its sheets. The host for the file type comes from ValidateFileType.GetHost on first use and
 * is kept; GetUnderlayFile uses it to open the file, and Sheets builds an UnderlaySheets from the
 * file's items. For DWF and PDF the sheet set holds the open file and is cached until Dispose; for
 * other types the items are copied to an array, the file is closed, and a new uncached set is
 * returned on each read.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using System.IO;

namespace Autodesk.AutoCAD.Underlay
{
    class UnderlayFileInfo : IDisposable
    {
        public string IncomingPath { get; set; }
        public string FullPath { get; private set; }
        public string Key { get; private set; }
        public string NoPath { get { return Path.GetFileName(FullPath); } }

        /// <summary>
        /// Splits both paths on the directory separator and compares segments with case-sensitive
        /// equality. Returns an empty string when there is no host file name and null when the
        /// first segments (the drive) differ. Example: host C:\a\b\host.dwg and xref C:\a\c\x.pdf
        /// share C: and a, so one ..\ climbs out of b, then c\ and x.pdf give ..\c\x.pdf.
        /// </summary>
        internal static string constructXRefRelativePath(string xrefFullPath, string hostDbFileName)
          {
            string relativePath = "";

            if (hostDbFileName == null) { return relativePath; }

            string[] hostSegments = hostDbFileName.Split(Path.DirectorySeparatorChar);
            string[] xrefSegments = xrefFullPath.Split(Path.DirectorySeparatorChar);

            if (hostSegments[0] != xrefSegments[0])
            {
            // segments are in different paths or drives so we can't create a relative path and must use full path
               return null;
            }

          int i = 1; // we've already checked blank path and first segment so can start at 2nd one
          // These loops stop before the last segment so a file name is never treated as a shared
          // or climbed folder.
          while (i < hostSegments.Length - 1 && i < xrefSegments.Length - 1 && hostSegments[i] == xrefSegments[i])
             i++;

          // step up out of the host's remaining folders
          int j = i;
          while (j < hostSegments.Length - 1)
          {
            relativePath += ".." + Path.DirectorySeparatorChar;
            j++;
          }

          // When the xref sits in the host's folder or below it, no ..\ is added and the path
          // starts with .\, e.g. .\x.pdf.
          if (relativePath == "")
            relativePath += "." + Path.DirectorySeparatorChar;

          j = i;
          while (j < xrefSegments.Length - 1)
          {
            relativePath += xrefSegments[j] + Path.DirectorySeparatorChar;
            j++;
          }
          relativePath += xrefSegments[j]; // add the file name

          return relativePath;
          }


        /// <summary>
        /// Evaluated against whichever drawing is active when read, so the value changes with the
        /// active document.
        /// </summary>
        public string RelPath { get { 
                return constructXRefRelativePath(FullPath, Application.DocumentManager.MdiActiveDocument.Database.Filename); 
                } 
        }

        private UnderlayHost _underlayHost;
        private UnderlayHost UnderlayHost
        {
            get
            {
                if (_underlayHost == null)
                {
                    _underlayHost = ValidateFileType.GetHost(FileType);
                }
                return _underlayHost;
            }
        }

        private UnderlaySheets _sheets;

        public UnderlaySheets Sheets
        {
            get
            {
                try
                {
                    if (_sheets == null)
                    {
                        // DWF and PDF sheets stay backed by the item collection, so the open file
                        // is handed to the cached UnderlaySheets, which disposes it; a file with
                        // no sheets yields null.
                        if ((FileType == ValidateFileType.FileType.ekDwf) || (FileType == ValidateFileType.FileType.ekPdf))
                        {
                            UnderlayFile underlayFile = GetUnderlayFile();
                            if (null != underlayFile)
                            {
                                _sheets = new UnderlaySheets(underlayFile, underlayFile.Items);
                                if (_sheets.Count == 0)
                                {
                                    _sheets.Dispose();
                                    _sheets = null;
                                }
                            }

                        }
                        else
                        {
                            // Dispose file after we use the items from it.
                            using (UnderlayFile underlayFile = GetUnderlayFile())
                            {
                                if (null != underlayFile)
                                {
                                    UnderlayItem[] items = new UnderlayItem[underlayFile.Items.Count];
                                    underlayFile.Items.CopyTo(items, 0);

                                    // The throw is caught below and turned into null, so a file
                                    // with no items looks the same as one that cannot be opened.
                                    if (items.Length == 0)
                                    {
                                        throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.InvalidInput);
                                    }

                                    // Not stored in _sheets, so each read opens the file again and
                                    // Dispose never releases this set.
                                    return new UnderlaySheets(items);
                                }
                            }
                        }
                    }
                    return _sheets;
                }
                catch (Exception)
                {
                    _sheets = null;
                    return _sheets;
                }
            }
            // Used by the constructor that receives an already built sheet set, which this object
            // then disposes.
            private set
            {
                _sheets = value;
            }
        }
        public void Dispose()
        {
            if (_sheets != null)
                _sheets.Dispose();
        }

        public ValidateFileType.FileType FileType { get; private set; }
        public UnderlayFileInfo(string path, string key, ValidateFileType.FileType fileType)
        {
            FullPath = path;
            Key = key;
            FileType = fileType;
        }

        public UnderlayFileInfo(string path, string key, ValidateFileType.FileType fileType, UnderlaySheets sheets)
        {
            FullPath = path;
            Key = key;
            FileType = fileType;
            Sheets = sheets;

        }

        public UnderlayFile GetUnderlayFile()
        {
            try
            {
                UnderlayFile file = null;
                // With no host for FileType, or if opening throws, the result is null.
                if (UnderlayHost != null)
                {
                    file = UnderlayHost.GetFile(FullPath, null);
                }
                return file;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override string ToString()
        {
            return "(" + FullPath + ", " + Key + ")";
        }

        /// <summary>
        /// Two infos match when their keys agree up to the IDS_SHEETKEYSEPARATOR text, after
        /// trimming, while their full paths differ; the same key on the same path does not match.
        /// obj must be an UnderlayFileInfo.
        /// </summary>
        public override bool Equals(Object obj)
        {
            UnderlayFileInfo other = (UnderlayFileInfo)obj;

            int index = Key.IndexOf(LocalResources.GetString("IDS_SHEETKEYSEPARATOR"), StringComparison.Ordinal);
            string key = Key.Substring(0, index < 0 ? Key.Length : index).Trim();

            int otherIndex = other.Key.IndexOf(LocalResources.GetString("IDS_SHEETKEYSEPARATOR"), StringComparison.Ordinal);
            string otherKey = other.Key.Substring(0, otherIndex < 0 ? other.Key.Length : otherIndex).Trim();

            return (key == otherKey && other.FullPath != FullPath);

        }

        public  override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
