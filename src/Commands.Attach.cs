/*
 * Turns either the attach dialog's results or typed prompts into underlay definitions and
 * references in the active drawing. The definitions go into a per-type dictionary under the named
 * objects dictionary, and the references are appended to the current space. The dialog path enters
 * at UnderlayAttachWorker and the command-line path at AttachCmdLine. Both reach
 * GetUnderlayDefDict, SetSheetDefinition and AddUnderlayReference, and all of them work inside the
 * active document's top transaction, which the caller must already have started.
 * AddUnderlayReference drags UnderlayAttachJig once for each value still to be given, and it keeps
 * the last scale and rotation entered in m_defaultScale and m_defaultRotation for the next attach.
 */
using System;
using System.IO;

using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Underlay {
    using A = ApplicationServices.Application;
    using D = DatabaseServices;
    using G = Geometry;

    public sealed partial class Commands
    {
        #region Attach worker

        /// <summary>
        /// Adds a definition and a reference for each sheet chosen in the attach dialog,
        /// asking on the command line for what the dialog left to be specified on-screen.
        /// Returns false when the user cancels.
        /// </summary>
        private static Boolean UnderlayAttachWorker(UnderlayAttachDlgParameters[] result, Type refType, Type defType)
        {
            // This is the caller's transaction, and nothing here commits or aborts it. A false
            // return therefore leaves any definitions and references already added for the caller
            // to keep or discard.
            Transaction tr = A.DocumentManager.MdiActiveDocument.TransactionManager.TopTransaction;
            D.DBDictionary underlayDefDict = GetUnderlayDefDict(tr, defType);

            // the file as the dialog found it, from the definition that the dialog created for it
            String activeFileName = null;
            // GetUniqueSheetKey makes the keys of later sheets so that they are in no dictionary
            // yet. The first key found is therefore the one the dialog created a definition for,
            // and its ActiveFileName is the file as the dialog resolved it.
            foreach (UnderlayAttachDlgParameters param in result)
            {
                if (underlayDefDict.Contains(param.Key))
                {
                    activeFileName = ((D.UnderlayDefinition)tr.GetObject(underlayDefDict.GetAt(param.Key), OpenMode.ForRead)).ActiveFileName;
                    break;
                }
            }
            // If none of the keys is in the dictionary, there is no file to open, and the attach
            // ends the same way as a cancel.
            if (String.IsNullOrEmpty(activeFileName))
            {
                return false;
            }

            // One file handle serves every sheet. The using block disposes it whether the loop
            // finishes or returns early on a cancel.
            using (D.UnderlayFile underlayFile = GetUnderlayHost(defType).GetFile(activeFileName, null))
            {
                foreach (UnderlayAttachDlgParameters param in result)
                {
                    // PageNumber is one-based, because the dialog passes i + 1, so page 1 reads
                    // Items[0].
                    D.UnderlayItem item = underlayFile.Items[param.PageNumber - 1];
                    // SavedPath and MasterUnits are dialog-wide statics that the dialog's Result
                    // getter sets. Every sheet's definition therefore gets the same source path
                    // and the same units choice.
                    D.UnderlayDefinition def = SetSheetDefinition(tr, underlayDefDict, defType, param.Key, UnderlayAttachDlgParameters.SavedPath,
                                                                  activeFileName, item, UnderlayAttachDlgParameters.MasterUnits);

                    // The jig shows page numbers only when more than one sheet is attached. Each
                    // sheet is placed with its own prompts, and a cancel on any sheet stops the
                    // remaining ones while keeping those already added.
                    if (!AddUnderlayReference(tr, refType, def.ObjectId, param.SheetUnits, param.PageNumber, result.Length > 1,
                                              UnderlayAttachDlgParameters.InsertionPoint,
                                              UnderlayAttachDlgParameters.ScaleFactor,
                                              UnderlayAttachDlgParameters.RotationFactor,
                                              UnderlayAttachDlgParameters.PromptInsertion,
                                              UnderlayAttachDlgParameters.PromptScale,
                                              UnderlayAttachDlgParameters.PromptRotation))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        #endregion

        #region Command line attach

        /// <summary>
        /// Attaches a file by typed prompts: its path, its sheet when it has several,
        /// then insertion point, scale and rotation. Returns true when there is something to commit.
        /// </summary>
        private static Boolean AttachCmdLine(D.UnderlayHost host, String topLevelName, UnderlayFileDescriptor desc, bool attachAll)
        {
            Editor ed = A.DocumentManager.MdiActiveDocument.Editor;

            // With attachAll the type stays open as ekAll until a file is picked. Otherwise the
            // extension in the descriptor's display name fixes the type to offer.
            ValidateFileType.FileType fileType = attachAll ? ValidateFileType.FileType.ekAll :
                                                             ValidateFileType.GetFileTypeFromExt(desc.DisplayName);
            String[] files = null;
            // FILEDIA is held at 0 only while the file is selected. The finally restores the old
            // value even if selection throws, so the user's setting is never left changed.
            short oldFileDia = (short)A.GetSystemVariable("FILEDIA");
            try
            {
                A.SetSystemVariable("FILEDIA", (short)0);
                files = SelectFileDialog(attachAll, ref fileType);
            }
            finally
            {
                A.SetSystemVariable("FILEDIA", oldFileDia);
            }
            // Only the first selected file is attached; any further ones are ignored.
            if (files == null || files.Length == 0 || String.IsNullOrEmpty(files[0]))
            {
                return false;
            }
            String file = files[0];

            if (attachAll)
            {
                // ekAll still being set after selection means the picker did not narrow the type,
                // so the type is taken from the picked file's name.
                if (ValidateFileType.FileType.ekAll == fileType)
                {
                    fileType = ValidateFileType.GetFileTypeFromFileName(file);
                }

                // Replacing host, descriptor and wording here makes the rest of the method treat
                // the file as the chosen kind. DGN, all-DGN and unknown types all go to the DGN
                // host with model wording.
                switch (fileType)
                {
                    case ValidateFileType.FileType.ekDwf:
                        host = D.UnderlayHost.DwfHost;
                        desc = m_DwfFileDesc;
                        topLevelName = LocalResources.GetString("IDS_SHEET");
                        break;
                    case ValidateFileType.FileType.ekPdf:
                        host = D.UnderlayHost.PdfHost;
                        desc = m_PdfFileDesc;
                        topLevelName = LocalResources.GetString("IDS_SHEET");
                        break;
                    case ValidateFileType.FileType.ekDgn:
                    case ValidateFileType.FileType.ekAllDgn:
                    case ValidateFileType.FileType.ekUnknow:
                        host = D.UnderlayHost.DgnDocHost;
                        desc = m_DgnFileDesc;
                        topLevelName = LocalResources.GetString("IDS_MODEL");
                        break;
                    default:
                        // images, drawings, point clouds and Navisworks files are attached by the host
                        return DispatchAttach(new String[] { file }, fileType);
                }
            }

            UnderlaySheets sheets = null;
            try
            {
                // The finally disposes the sheets on every return below, including the early ones.
                sheets = AttachUnderlayDialog.GetSheets(file, host, desc, false, false);
                if (sheets == null)
                {
                    return false;
                }

                // A file with a single sheet uses it without asking.
                int sheetIndex = 0;
                if (sheets.Count > 1)
                {
                    sheetIndex = GetSheetIndexCmdLine(ed, sheets, topLevelName);
                    if (sheetIndex < 0)
                    {
                        return false;
                    }
                }

                Transaction tr = A.DocumentManager.MdiActiveDocument.TransactionManager.TopTransaction;
                D.DBDictionary underlayDefDict = GetUnderlayDefDict(tr, desc.DefinitionType);
                D.UnderlayItem item = sheets[sheetIndex];

                // The separator text is removed from the file name so that in keys built by
                // GetUniqueSheetKey it can only stand between the file key and the sheet name. The
                // result is then repaired into a valid symbol name.
                String fileKey = Path.GetFileNameWithoutExtension(file).Replace(LocalResources.GetString("IDS_SHEETKEYSEPARATOR"), "");
                fileKey = D.SymbolUtilityServices.RepairSymbolName(fileKey, false);
                // The sheet name becomes part of the key only when the file has several sheets,
                // and uniqueness is checked against this dictionary alone.
                String key = GetUniqueSheetKey(fileKey, (sheets.Count > 1) ? item.Name : null, underlayDefDict.Contains);

                // The picked path serves as both the saved and the active path, and master units
                // are always used on this path.
                D.UnderlayDefinition def = SetSheetDefinition(tr, underlayDefDict, desc.DefinitionType, key, file, file, item, true);

                // Insertion, scale and rotation are all prompted, starting from the origin and
                // from the last scale and rotation entered. The page number is not shown.
                return AddUnderlayReference(tr, desc.ReferenceType, def.ObjectId, item.Units, sheetIndex + 1, false,
                                            G.Point3d.Origin, m_defaultScale, m_defaultRotation, true, true, true);
            }
            finally
            {
                if (sheets != null)
                {
                    sheets.Dispose();
                }
            }
        }

        /// <summary>
        /// Asks for a sheet by name; ? lists them. Returns -1 when the user cancels.
        /// </summary>
        private static int GetSheetIndexCmdLine(Editor ed, UnderlaySheets sheets, String topLevelName)
        {
            // The first sheet's name is the default, and because UseDefaultValue is set, pressing
            // Enter returns it.
            PromptStringOptions pso = new PromptStringOptions("\n" +
                String.Format(LocalResources.GetString("IDS_SHEETNAMEPROMPT"), topLevelName, sheets[0].Name));
            pso.AllowSpaces = true;
            pso.DefaultValue = sheets[0].Name;
            pso.UseDefaultValue = true;

            while (true)
            {
                PromptResult pr = ed.GetString(pso);
                if (pr.Status != PromptStatus.OK)
                {
                    return -1;
                }

                String name = pr.StringResult.Trim();
                // A typed ? lists every sheet name and asks again without returning.
                if (name == "?")
                {
                    for (int i = 0; i < sheets.Count; i++)
                    {
                        ed.WriteMessage("\n" + sheets[i].Name);
                    }
                    ed.WriteMessage("\n");
                    continue;
                }

                for (int i = 0; i < sheets.Count; i++)
                {
                    // Matching ignores case, so of two sheets whose names differ only by case, the
                    // first in list order is chosen.
                    if (String.Compare(sheets[i].Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return i;
                    }
                }
                // An unknown name is reported and the prompt repeats; only a non-OK prompt status
                // leaves the loop, with -1.
                ed.WriteMessage("\n" + String.Format(LocalResources.GetString("IDS_SHEETNOTFOUND"), topLevelName, name) + "\n");
            }
        }

        #endregion

        #region Attach helpers

        /// <summary>
        /// Returns the key of a file's sheet (the file's key alone when sheetName is null),
        /// with a number added until no key in use matches it.
        /// </summary>
        internal static String GetUniqueSheetKey(String fileKey, String sheetName, Predicate<String> keyInUse)
        {
            String key = fileKey;
            if (sheetName != null)
            {
                // The sheet name is repaired into a symbol name before it is joined, so the key
                // stays usable as a dictionary key.
                key += LocalResources.GetString("IDS_SHEETKEYSEPARATOR") + D.SymbolUtilityServices.RepairSymbolName(sheetName, true);
            }

            String uniqueKey = key;
            // The suffix always goes onto the base key rather than onto the last try. For example,
            // key Plan with Plan and Plan_1 in use gives Plan_2.
            for (int count = 1; keyInUse(uniqueKey); ++count)
            {
                uniqueKey = key + "_" + count.ToString();
            }
            return uniqueKey;
        }

        private static D.UnderlayHost GetUnderlayHost(Type defType)
        {
            // Any definition type other than the DWF and PDF ones, DGN included, maps to the DGN
            // host.
            if (defType == m_DwfFileDesc.DefinitionType)
            {
                return D.UnderlayHost.DwfHost;
            }
            else if (defType == m_PdfFileDesc.DefinitionType)
            {
                return D.UnderlayHost.PdfHost;
            }
            return D.UnderlayHost.DgnDocHost;
        }

        // Gets the dictionary of the definitions of defType, creating it when it does not exist.
        private static D.DBDictionary GetUnderlayDefDict(Transaction tr, Type defType)
        {
            D.Database db = A.DocumentManager.MdiActiveDocument.Database;
            // The named objects dictionary is opened for write even when the dictionary exists,
            // because the SetAt below may need it.
            D.DBDictionary namedObjs = (D.DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite);

            String dictName = D.UnderlayDefinition.GetDictionaryKey(defType);
            if (!namedObjs.Contains(dictName))
            {
                D.DBDictionary newDefDict = new D.DBDictionary();
                namedObjs.SetAt(dictName, newDefDict);
                tr.AddNewlyCreatedDBObject(newDefDict, true);
            }
            // The dictionary is returned open for write so that SetSheetDefinition can add
            // definitions to it.
            return (D.DBDictionary)tr.GetObject(namedObjs.GetAt(dictName), OpenMode.ForWrite);
        }

        /// <summary>
        /// Sets the definition under key in underlayDefDict (a new one of defType when there is none) to a sheet of a file.
        /// </summary>
        private static D.UnderlayDefinition SetSheetDefinition(Transaction tr, D.DBDictionary underlayDefDict, Type defType, String key,
                                                               String savedPath, String activeFileName, D.UnderlayItem item, bool masterUnits)
        {
            D.UnderlayDefinition def;
            // An existing definition under the key is reused and only its item is replaced.
            // SourceFileName is assigned only when a new definition is made.
            if (underlayDefDict.Contains(key))
            {
                def = (D.UnderlayDefinition)tr.GetObject(underlayDefDict.GetAt(key), OpenMode.ForWrite);
            }
            else
            {
                // defType must be an UnderlayDefinition type with a public parameterless
                // constructor; otherwise CreateInstance or the cast throws.
                def = (D.UnderlayDefinition)Activator.CreateInstance(defType);
                def.SourceFileName = savedPath;
                underlayDefDict.SetAt(key, def);
                tr.AddNewlyCreatedDBObject(def, true);
            }

            // Only DGN definitions carry a units choice. Both the definition and the item get it
            // before SetUnderlayItem, in the same order the dialog's SetUnitsInCurrentDefAndItem
            // uses.
            D.DgnDefinition dgnDef = def as D.DgnDefinition;
            if (dgnDef != null)
            {
                dgnDef.UseMasterUnits = masterUnits;
                item.UseMasterUnits = masterUnits;
            }
            def.SetUnderlayItem(savedPath, activeFileName, item);
            return def;
        }

        /// <summary>
        /// Adds a reference of refType to the current space; each of insertion point, scale and rotation
        /// that is to be prompted is asked through UnderlayAttachJig. The scale is converted from the
        /// sheet's units to the drawing's. Returns false when the user cancels.
        /// </summary>
        private static Boolean AddUnderlayReference(Transaction tr, Type refType, D.ObjectId defId, UnitsValue sheetUnits,
                                                    int pageNumber, bool showPageNumber, G.Point3d insertionPoint, G.Scale3d scale, double rotation,
                                                    bool promptInsertion, bool promptScale, bool promptRotation)
        {
            D.Database db = A.DocumentManager.MdiActiveDocument.Database;

            D.UnderlayReference underlayRef = (D.UnderlayReference)Activator.CreateInstance(refType);
            underlayRef.DefinitionId = defId;
            underlayRef.Position = insertionPoint;
            // Only scale.X is used, so the result is uniform. For example, scale 2 with a sheet in
            // inches and a drawing in millimetres gives 2 × 25.4 = 50.8.
            underlayRef.ScaleFactors = new G.Scale3d(scale.X * GetUnitsConversionFactor(sheetUnits));
            underlayRef.Rotation = rotation;

            if (promptInsertion || promptScale || promptRotation)
            {
                // The jig starts from the reference's values, which already include the units
                // conversion.
                UnderlayAttachJig jig = new UnderlayAttachJig(underlayRef, m_defaultScale, m_defaultRotation, pageNumber);
                jig.PageNumberEnable = showPageNumber;
                jig.InsertionPoint = underlayRef.Position;
                jig.ScaleFactor = underlayRef.ScaleFactors;
                jig.RotationFactor = underlayRef.Rotation;

                // Every prompt runs only when asked for. A cancel at any step returns before the
                // reference is appended, so it never reaches the database.
                if (promptInsertion && !DragUnderlay(jig, PromptTypeOptions.InsertionPoint))
                {
                    return false;
                }

                if (promptScale)
                {
                    if (!DragUnderlay(jig, PromptTypeOptions.ScaleFactor))
                    {
                        return false;
                    }
                    // The remembered default is the jig's scale before the conversion below is
                    // applied, so the next attach starts from the number the user entered.
                    m_defaultScale = jig.ScaleFactor;

                    // the units may have been changed at the prompt
                    jig.UnitsConversionFactor = GetUnitsConversionFactor(sheetUnits);
                    // The conversion is applied once more to the scale just entered, with the
                    // factor read again after the prompt.
                    jig.ScaleFactor = new G.Scale3d(jig.ScaleFactor.X * jig.UnitsConversionFactor);
                }

                if (promptRotation)
                {
                    if (!DragUnderlay(jig, PromptTypeOptions.RotationFactor))
                    {
                        return false;
                    }
                    m_defaultRotation = jig.RotationFactor;
                }

                // All three jig values are copied back whether or not they were prompted. Those
                // not prompted still hold the values the jig was given before the first prompt.
                underlayRef.Position = jig.InsertionPoint;
                underlayRef.ScaleFactors = jig.ScaleFactor;
                underlayRef.Rotation = jig.RotationFactor;
            }

            // The reference goes into whichever space is current, and only after every prompt has
            // succeeded.
            D.BlockTableRecord space = (D.BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
            space.AppendEntity(underlayRef);
            tr.AddNewlyCreatedDBObject(underlayRef, true);
            return true;
        }

        private static Boolean DragUnderlay(UnderlayAttachJig jig, PromptTypeOptions promptType)
        {
            Editor ed = A.DocumentManager.MdiActiveDocument.Editor;
            jig.PromptType = promptType;

            PromptResult pr;
            // A keyword result repeats the same drag, so choosing an option returns to the prompt.
            // OK and None count as accepted, and any other status counts as a cancel.
            do
            {
                pr = ed.Drag(jig);
            } while (pr.Status == PromptStatus.Keyword);

            return (pr.Status == PromptStatus.OK || pr.Status == PromptStatus.None);
        }

        private static double GetUnitsConversionFactor(UnitsValue sheetUnits)
        {
            UnitsValue docUnits = A.DocumentManager.MdiActiveDocument.Database.Insunits;
            // If either the sheet's or the drawing's units are undefined, no conversion is made
            // and the factor is 1.
            if (sheetUnits == UnitsValue.Undefined || docUnits == UnitsValue.Undefined)
            {
                return 1.0;
            }
            return UnitsConverter.GetConversionFactor(sheetUnits, docUnits);
        }

        #endregion
    }
}
