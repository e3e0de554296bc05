/*
 * Implements the AutoCAD commands that attach, clip, adjust and show layers for DWF, DGN and PDF
 * underlays. It also implements the generic ATTACH, CLIP and ADJUST commands, which route raster
 * images, xrefs, point clouds, Navisworks files, block references and viewports to helpers in
 * AttachUtil. Attach commands run SelectAndDispatch: SelectFileDialog picks files and sets
 * CurrentCmdFileType, DispatchAttach chooses a handler by file type, and the underlay cases end in
 * AttachDialog, which commits its transaction only when the attach succeeds. Selection helpers
 * prompt the user, filter by DXF class name and return an array holding a single ObjectId.Null on
 * cancel. Static fields keep descriptors, per-type dialog settings and the last ADJUST answers for
 * the session, while dialog choices are stored in the registry under the current profile.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Linq;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Autodesk.Windows;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Windows.ToolPalette;

namespace Autodesk.AutoCAD.Underlay {
    using A = ApplicationServices.Application;
    using D = DatabaseServices;
    using G = Geometry;
    using R = Runtime;
    using W = Windows;

    public sealed partial class Commands
    {
        /// <summary>
        /// Every member in this part is static, and the private constructor stops other classes
        /// from creating instances.
        /// </summary>
        private Commands() {}

        /// <summary>
        /// Native entry point exported by AcXrefEsw.arx. DgnBind loads that module through the
        /// dynamic linker, if it is not loaded yet, before making this call.
        /// </summary>
        [DllImport("AcXrefEsw.arx", EntryPoint = "DgnBindOperator")]
        private static extern void DgnBindOperator();

        /// <summary>
        /// Error statuses handed to Interop.ThrowExceptionForErrorStatus or compared with a caught
        /// exception. AttachDwf, AttachDgn and AttachPdf throw ApplicationContextErrorStatus when
        /// called from application context. AttachDialog turns CircularReferenceErrorStatus into an
        /// Error result instead of rethrowing it.
        /// </summary>
        private const int ApplicationContextErrorStatus = 335;
        private const int CircularReferenceErrorStatus = 180;

        /// <summary>
        /// Registry value and subkey names used with GetDialogKey, SetDialogData and GetDialogData.
        /// Dialogs is the subkey under the profile, PDFAttachDialog is the dialog name used for the
        /// PDF attach options, and the other names are values stored beneath a dialog's key.
        /// </summary>
        internal class DialogKeys
		{
            public static String Dialogs = "Dialogs";
            public static String InitialFilterIndex = "InitialFilterIndex";
            public static String InitialDirectory = "InitialDirectory";

            public static String PDFAttachDialog = "PDFATTACH";
            public static String CheckBoxSpecifyScale = "CheckBoxSpecifyScale";
            public static String CheckBoxSpecifyInsertion = "CheckBoxSpecifyInsertion";
            public static String CheckBoxSpecifyRotation = "CheckBoxSpecifyRotation";
            public static String PathType = "PathType";
		}
        /// <summary>
        /// Session-wide default scale, 1 on every axis, paired with a default rotation of 0.
        /// </summary>
        private static G.Scale3d m_defaultScale = new G.Scale3d(1.0);
        private static double m_defaultRotation = 0.0;

        /// <summary>
        /// Answers remembered between ADJUST runs and offered as prompt defaults. defaultAdjust is
        /// the keyword last chosen. defaultFade and defaultContrast start at the UnderlayReference
        /// defaults and then hold the last applied value. defaultMonochrome holds the last "YES" or
        /// "NO".
        /// </summary>
        private static String defaultAdjust = "FADE";
        private static Int32 defaultFade = UnderlayReference.DefaultFade;
        private static Int32 defaultContrast = UnderlayReference.DefaultContrast;
        private static String defaultMonochrome = "NO";

        /// <summary>
        /// Each descriptor pairs a definition type with a reference type, a display name and a
        /// filter resource id. Code here compares ReferenceType with obj.GetType() by exact
        /// equality, so a subclass of one of these types does not match.
        /// </summary>
        private static UnderlayFileDescriptor m_DwfFileDesc = new UnderlayFileDescriptor(
                                                                    typeof(D.DwfDefinition),
                                                                    typeof(D.DwfReference),
                                                                    "DWF",
                                                                    "IDS_DWF_FILEOPEN_EXT_FLTR");
        private static UnderlayFileDescriptor m_DgnFileDesc = new UnderlayFileDescriptor(
                                                                    typeof(D.DgnDefinition),
                                                                    typeof(D.DgnReference),
                                                                    "DGN",
                                                                    "IDS_DGN_FILEOPEN_EXT_FLTR");
        private static UnderlayFileDescriptor m_PdfFileDesc = new UnderlayFileDescriptor(
                                                                    typeof(D.PdfDefinition),
                                                                    typeof(D.PdfReference),
                                                                    "PDF",
                                                                    "IDS_PDF_FILEOPEN_EXT_FLTR");
        /// <summary>
        /// Raster images use this descriptor with an empty display name and filter. It is used only
        /// for type tests in selection, CLIP and ADJUST.
        /// </summary>
        private static UnderlayFileDescriptor m_IsmFileDesc = new UnderlayFileDescriptor(typeof(D.RasterImageDef), typeof(D.RasterImage), "", "");

        /// <summary>
        /// Block references and viewports appear only so CLIP can recognise them. The viewport
        /// descriptor has no definition type.
        /// </summary>
        private static UnderlayFileDescriptor m_BlkFileDesc = new UnderlayFileDescriptor( typeof(D.BlockTableRecord), typeof(D.BlockReference), "", "");
        private static UnderlayFileDescriptor m_VportFileDesc = new UnderlayFileDescriptor( null, typeof(D.Viewport), "", "");
        /// <summary>
        /// Holds the filter string that SupportedFileFilters builds on first use; it stays null
        /// until then or after a failed build.
        /// </summary>
        private static string _supportedFileFilters = null;

        /// <summary>
        /// Per-type attach dialog state, passed by ref to AttachDialog and replaced by the dialog's
        /// Settings after a successful attach, so the next dialog of the same type opens with the
        /// last choices. The PDF settings are also overwritten from the registry in DispatchAttach
        /// before each PDF dialog.
        /// </summary>
        private static UnderlayAttachDlgSettings m_dwfAttachSettings = new UnderlayAttachDlgSettings(
                                                                    UnderlayAttachDlgSettings.AttachDlgStyle.ScaleAndInsertCheck,
                                                                    Convert.ToInt32(AttachUnderlayDialog.PathTypes.RelativePath));
        private static UnderlayAttachDlgSettings m_dgnAttachSettings = new UnderlayAttachDlgSettings(
                                                                    UnderlayAttachDlgSettings.AttachDlgStyle.ScaleAndInsertCheck,
                                                                    Convert.ToInt32(AttachUnderlayDialog.PathTypes.RelativePath));
        private static UnderlayAttachDlgSettings m_pdfAttachSettings = new UnderlayAttachDlgSettings(
                                                                    UnderlayAttachDlgSettings.AttachDlgStyle.ScaleAndInsertCheck,
                                                                    Convert.ToInt32(AttachUnderlayDialog.PathTypes.RelativePath));

        #region Dispatching methods

        /// <summary>
        /// Returns a one-element array holding either the picked entity or ObjectId.Null, because
        /// clipping always uses single selection. checkAll is true only for CLIP, which passes a
        /// null refType and accepts every clippable kind listed in CheckSelectedTypeIds.
        /// </summary>
        private static D.ObjectId[] GetClipSelection(Type refType, bool checkAll)
        {
            string prompt;
            if (checkAll)
            {
                prompt = LocalResources.GetString("IDS_CLIP_ALL_PROMPT");
            }
            else if (refType == m_DgnFileDesc.ReferenceType)
            {
                prompt = LocalResources.GetString("IDS_CLIP_DGN_PROMPT");
            }
            else if(refType == m_PdfFileDesc.ReferenceType)
            {
                prompt = LocalResources.GetString("IDS_CLIP_PDF_PROMPT");
            }
            else
            {
                prompt = LocalResources.GetString("IDS_CLIP_DWF_PROMPT");
            }

            return GetSelection(false, prompt, refType, checkAll);
        }

        /// <summary>
        /// Selection for the per-type adjust commands allows several objects at once. Any refType
        /// other than DGN or PDF gets the DWF prompt.
        /// </summary>
        private static D.ObjectId[] GetAdjustSelection(Type refType)
        {
            string prompt;
            if (refType == m_DgnFileDesc.ReferenceType)
            {
                prompt = LocalResources.GetString("IDS_SELECT_DGN_PROMPT");
            }
            else if (refType == m_PdfFileDesc.ReferenceType)
            {
                prompt = LocalResources.GetString("IDS_SELECT_PDF_PROMPT");
            }
            else
            {
                prompt = LocalResources.GetString("IDS_SELECT_DWF_PROMPT");
            }

            return GetSelection(true, prompt, refType, false);
        }

        /// <summary>
        /// Selection for ADJUST accepts DWF, DGN and PDF underlays, raster images and entities
        /// named GEOMAPIMAGE, in any mix the user picks. AttachUtil.LoadISM runs before
        /// RXObject.GetClass is asked for the raster image class.
        /// </summary>
        private static D.ObjectId[] GetAdjustAllSelection()
        {
            string prompt = LocalResources.GetString("IDS_SELECT_ADJUSTALL_PROMPT");
            AttachUtil.LoadISM();

            Editor ed = A.DocumentManager.MdiActiveDocument.Editor;
            PromptSelectionOptions pso = new PromptSelectionOptions();

            pso.MessageForAdding = "\n" + prompt;
            pso.SingleOnly = false;
            pso.RejectObjectsOnLockedLayers = true;

            // The "<or" and "or>" operator entries bracket the list, so an entity passes the
            // filter when its DXF name equals any one of the five names.
            SelectionFilter selFilter =
                new SelectionFilter(new TypedValue[] {
                                                       new TypedValue( (int)DxfCode.Operator, "<or"),
                                                       new TypedValue( (int)DxfCode.Start, R.RXObject.GetClass(m_DwfFileDesc.ReferenceType).DxfName),
                                                       new TypedValue( (int)DxfCode.Start, R.RXObject.GetClass(m_DgnFileDesc.ReferenceType).DxfName),
                                                       new TypedValue( (int)DxfCode.Start, R.RXObject.GetClass(m_PdfFileDesc.ReferenceType).DxfName),
                                                       new TypedValue( (int)DxfCode.Start, R.RXObject.GetClass(m_IsmFileDesc.ReferenceType).DxfName),
                                                       new TypedValue( (int)DxfCode.Start, "GEOMAPIMAGE"),
                                                       new TypedValue( (int)DxfCode.Operator, "or>")
                                                    });

            PromptSelectionResult psr = null;
            // Re-prompts until the user either cancels or gives an acceptable set. A non-OK status
            // returns a single ObjectId.Null. One object is returned as is. Several objects must
            // all share one runtime type: for example, a PDF plus a DWF underlay prints the
            // invalid-selection message and asks again.
            while (true)
            {
                psr = ed.GetSelection(pso, selFilter);
                if (psr.Status != PromptStatus.OK)
                {
                    return new D.ObjectId[] { ObjectId.Null };
                }
                else
                {
                    D.ObjectId[] ids = psr.Value.GetObjectIds();
                    if (ids.Length == 1)
                    {
                        return ids;
                    }
                    else
                    {
                        Boolean allTypesMatch = CheckForSameTypes(ids, true);
                        if (!allTypesMatch)
                        {
                            continue;
                        }
                        else
                        {
                            return ids;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Single-object selection for the layer commands. Only the DGN prompt gets a leading
        /// newline here; GetSingleSelection passes the prompt unchanged to PromptEntityOptions.
        /// </summary>
        private static D.ObjectId[] GetLayersSelection(Type refType)
        {
            string prompt;
            if (refType == m_DgnFileDesc.ReferenceType)
            {
                prompt = "\n" + LocalResources.GetString("IDS_SELECT_DGN_PROMPT");
            }
            else if (refType == m_PdfFileDesc.ReferenceType)
            {
                prompt = LocalResources.GetString("IDS_SELECT_PDF_PROMPT");
            }
            else
            {
                prompt = LocalResources.GetString("IDS_SELECT_DWF_PROMPT");
            }
            return GetSelection(false, prompt, refType, false);
        }

        /// <summary>
        /// With bAllowMultiple false, delegates to GetSingleSelection and wraps the result in a
        /// one-element array. Otherwise it runs a window-style selection filtered to refType,
        /// rejecting objects on locked layers. In both cases a cancelled selection comes back as a
        /// single ObjectId.Null.
        /// </summary>
        private static D.ObjectId[] GetSelection(bool bAllowMultiple, string prompt, Type refType, bool checkAll)
        {
            if (!bAllowMultiple)
            {
                D.ObjectId id = GetSingleSelection(prompt, refType, checkAll);
                return new D.ObjectId[] { id };
            }

            Editor ed = A.DocumentManager.MdiActiveDocument.Editor;
            PromptSelectionOptions pso = new PromptSelectionOptions();

            if (bAllowMultiple)
            {
                pso.MessageForAdding = "\n" + prompt;
            }
            pso.SingleOnly = false;
            pso.RejectObjectsOnLockedLayers = true;


            // DxfCode.Start matches entities whose DXF name equals that of refType's runtime
            // class. Only CLIP passes a null refType, and CLIP always takes the single-selection
            // branch above, so this line receives a real type from the callers shown.
            SelectionFilter selFilter =
                new SelectionFilter(new TypedValue[] {
                                                       new TypedValue( (int)DxfCode.Start, R.RXObject.GetClass(refType).DxfName)
                                                    });

            PromptSelectionResult psr = ed.GetSelection(pso, selFilter);

            if (psr.Status == PromptStatus.OK)
            {
                return psr.Value.GetObjectIds();
            }

            return new D.ObjectId[] { ObjectId.Null };
        }

        /// <summary>
        /// Looks only at the pickfirst set and never prompts. Returns ObjectId.Null unless exactly
        /// one object is preselected and passes the check. Because checkAll is true, the
        /// UnderlayReference argument is not compared; the accepted kinds are the ones
        /// CheckSelectedTypeIds lists, including raster images, block references and viewports.
        /// </summary>
        private static D.ObjectId GetSingleSelected()
        {
            PromptSelectionResult psr = A.DocumentManager.MdiActiveDocument.Editor.SelectImplied();
            if (psr.Status == PromptStatus.OK)
            {
                D.ObjectId[] ids = psr.Value.GetObjectIds();
                if (ids.Length == 1)
                {
                    Boolean goodType = CheckSelectedTypeIds(ids, typeof(D.UnderlayReference), false, true);
                    if (goodType)
                    {
                        return ids[0];
                    }
                }
            }
            return ObjectId.Null;
        }

        /// <summary>
        /// Tries the pickfirst set first. More than one preselected object prints the
        /// invalid-selection message and falls through to prompting. A single preselected object
        /// that passes the type check is returned without prompting.
        /// </summary>
        private static D.ObjectId GetSingleSelection(string prompt, Type type, bool checkAll)
        {
            Editor ed = A.DocumentManager.MdiActiveDocument.Editor;
            PromptSelectionResult psr = ed.SelectImplied();
            if (psr.Status == PromptStatus.OK)
            {
                D.ObjectId[] ids = psr.Value.GetObjectIds();
                if (ids.Length > 1)
                {
                    ed.WriteMessage(LocalResources.GetString("IDS_INVALIDSELECTION") + "\n");
                }
                else if (CheckSelectedTypeIds(ids, type, true, checkAll))
                {
                    return ids[0];
                }
            }

            // Prompts for one entity, rejecting objects on locked layers. A wrong type prints a
            // message from CheckSelectedTypeIds and asks again. Any non-OK status, such as cancel,
            // leaves the loop and returns ObjectId.Null.
            PromptEntityOptions peo = new PromptEntityOptions(prompt);
            peo.AllowObjectOnLockedLayer = false;

            while (true)
            {
                PromptEntityResult per = ed.GetEntity(peo);
                if (per.Status == PromptStatus.OK)
                {
                    if (!CheckSelectedTypeIds(new D.ObjectId[] { per.ObjectId }, type, true, checkAll))
                    {
                        continue;
                    }
                    return (per.ObjectId);
                }
                else
                {
                    break;
                }
            }

            return D.ObjectId.Null;
        }

        /// <summary>
        /// Opens every id for read inside a transaction that is never committed, so it only
        /// inspects objects. An empty array passes. With checkAll true, an object passes when its
        /// exact type is one of the six descriptor reference types. Otherwise, it passes when the
        /// LayoutManager reports it as the clip entity of a non-rectangular viewport whose owner is
        /// a Viewport.
        /// </summary>
        private static Boolean CheckSelectedTypeIds(D.ObjectId[] ids, Type type, Boolean displayErrorMessage, Boolean checkAll)
        {
            Editor ed = A.DocumentManager.MdiActiveDocument.Editor;
            using (D.Transaction tr = A.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
            {
                foreach (D.ObjectId id in ids)
                {
                    D.DBObject obj = tr.GetObject(id, OpenMode.ForRead);
                    if (checkAll)
                    {
                        Type driverType = obj.GetType();
                        if ((driverType == m_DwfFileDesc.ReferenceType) ||
                            (driverType == m_DgnFileDesc.ReferenceType) ||
                            (driverType == m_PdfFileDesc.ReferenceType) ||
                            (driverType == m_IsmFileDesc.ReferenceType) ||
                            (driverType == m_BlkFileDesc.ReferenceType) ||
                            (driverType == m_VportFileDesc.ReferenceType))
                        {
                            continue;
                        }
                        else
                        {
                            // This handles a clip boundary object being picked instead of the
                            // viewport itself. ObjectId.Null from the layout manager means the
                            // object is not such a boundary, and it is rejected.
                            D.ObjectId vpId = D.LayoutManager.Current.GetNonRectangularViewportIdFromClipId(id);
                            if (vpId != ObjectId.Null)
                            {
                                D.DBObject dbo = tr.GetObject(vpId, OpenMode.ForRead);
                                if (dbo.GetType() == m_VportFileDesc.ReferenceType)
                                {
                                    continue;
                                }
                            }
                            if (displayErrorMessage)
                            {
                                ed.WriteMessage(LocalResources.GetString("IDS_INVALIDSELECTION") + "\n");
                            }
                            return false;
                        }
                    }
                    else if (obj.GetType() != type)
                    {
                        if (displayErrorMessage)
                        {
                            string typeName;
                            if (type == m_DgnFileDesc.ReferenceType)
                            {
                                typeName = m_DgnFileDesc.DisplayName;
                            }
                            else if(type == m_DwfFileDesc.ReferenceType)
                            {
                                typeName = m_DwfFileDesc.DisplayName;
                            }
                            else
                            {
                                typeName = m_PdfFileDesc.DisplayName;
                            }
                            string message = String.Format(LocalResources.GetString("IDS_NOT_UNDERLAY"), typeName);
                            ed.WriteMessage("\n" + message + "\n");
                        }
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Uses the first object's runtime type as the reference and fails on the first object that
        /// differs, printing the ADJUST-specific message when asked to. Empty or single-element
        /// arrays return true.
        /// </summary>
        private static Boolean CheckForSameTypes(ObjectId[] ids, bool displayErrorMessage)
        {
            Editor ed = A.DocumentManager.MdiActiveDocument.Editor;
            using (Transaction trans = A.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
            {
                Type type = null;
                Boolean firstTime = true;

                foreach (ObjectId id in ids)
                {
                    DBObject obj = trans.GetObject(id, OpenMode.ForRead);

                    if (firstTime)
                    {
                        type = obj.GetType();
                        firstTime = false;
                    }
                    else if (obj.GetType() != type)
                    {
                        if (displayErrorMessage)
                        {
                            ed.WriteMessage(LocalResources.GetString("IDS_INVALIDADJUSTALLSELECTION") + "\n");
                        }
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Per-type adjust entry: selects references of refType, then runs the shared prompt
        /// sequence on them.
        /// </summary>
        private static void AdjustCmdLn( string fileType, Type refType )
        {
            D.ObjectId[] ids = GetAdjustSelection(refType);
            AdjustCmdLn(ids, fileType, refType);
        }

        /// <summary>
        /// Applies one of fade, contrast or monochrome to every id. An empty array, or the single
        /// ObjectId.Null a cancelled selection produces, ends the command quietly. The ids are cast
        /// straight to UnderlayReference; the callers pass either a selection filtered to one
        /// underlay type or, from ADJUST, a set already known to hold DWF, DGN or PDF references.
        /// </summary>
        private static void AdjustCmdLn(D.ObjectId[] ids, string fileType, Type refType)
        {
            if (ids.Length == 0)
            {
                return;
            }

            if (ids.Length == 1 && ids[0] == D.ObjectId.Null)
            {
                return;
            }

            Int32 fade = -1;
            Int32 contrast = -1;
            Boolean monochrome = false;

            Editor ed = A.DocumentManager.MdiActiveDocument.Editor;

            // The keyword prompt offers the last chosen option as its default, so pressing Enter
            // repeats the previous kind of adjustment.
            PromptKeywordOptions promptOptions = new PromptKeywordOptions("\n" +
                string.Format(LocalResources.GetString("IDS_DWFADJUSTCMDPROMPT"), fileType),
                "FADE " // fade
                + "CONTRAST " // contrast
                + "MONOCHROME"); // monochrome
            promptOptions.Keywords.Default = defaultAdjust;
            PromptResult adjust = ed.GetKeywords(promptOptions);

            if (adjust.Status == PromptStatus.OK)
            {
                switch (adjust.StringResult)
                {
                    case "FADE":

                        // fade starts at -1 and negatives are not allowed, so the first answer
                        // ends the loop. Only Cancel aborts, and it returns before defaultAdjust
                        // is updated. For any other status, Value is used, and with
                        // UseDefaultValue set Enter yields defaultFade. Example: entering 40 sets
                        // Fade to 40 on every selected reference, and the next run offers 40.
                        do
                        {
                            PromptIntegerOptions promptFade = new PromptIntegerOptions(
                                "\n" + String.Format(LocalResources.GetString("IDS_ATTENUATIONPROMPT"),
                                UnderlayReference.FadeLowerLimit, UnderlayReference.FadeUpperLimit));
                            promptFade.DefaultValue = defaultFade;
                            promptFade.AllowNegative = false;
                            promptFade.AllowZero = true;
                            promptFade.UseDefaultValue = true;
                            promptFade.LowerLimit = UnderlayReference.FadeLowerLimit;
                            promptFade.UpperLimit = UnderlayReference.FadeUpperLimit;
                            PromptIntegerResult fadeRes = ed.GetInteger(promptFade);

                            if (fadeRes.Status == PromptStatus.Cancel)
                            {
                                return;
                            }
                            fade = fadeRes.Value;
                        } while (fade == -1);

                        // All selected references are opened for write and changed in one
                        // transaction, so they are committed together. The new default is recorded
                        // only after the commit.
                        using (Transaction tr = A.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
                        {
                            foreach (ObjectId id in ids)
                            {
                                UnderlayReference uls = (UnderlayReference)tr.GetObject(id, OpenMode.ForWrite);
                                uls.Fade = fade;
                            }
                            tr.Commit();
                        }
                        defaultFade = fade;
                        break;

                    case "CONTRAST":

                        // Mirrors the fade prompt with the contrast limits and default. Example:
                        // entering 75 writes Contrast 75 to each reference, and defaultContrast
                        // becomes 75.
                        do
                        {
                            PromptIntegerOptions promptContrast = new PromptIntegerOptions(
                                "\n" + String.Format(LocalResources.GetString("IDS_CONTRASTPROMPT"),
                                UnderlayReference.ContrastLowerLimit, UnderlayReference.ContrastUpperLimit));
                            promptContrast.DefaultValue = defaultContrast;
                            promptContrast.AllowNegative = false;
                            promptContrast.UseDefaultValue = true;
                            promptContrast.AllowZero = true;
                            promptContrast.LowerLimit = UnderlayReference.ContrastLowerLimit;
                            promptContrast.UpperLimit = UnderlayReference.ContrastUpperLimit;
                            PromptIntegerResult contrastRes = ed.GetInteger(promptContrast);

                            if (contrastRes.Status == PromptStatus.Cancel)
                            {
                                return;
                            }
                            contrast = contrastRes.Value;
                        } while (contrast == -1);

                        using (Transaction tr = A.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
                        {
                            foreach (ObjectId id in ids)
                            {
                                UnderlayReference uls = (UnderlayReference)tr.GetObject(id, OpenMode.ForWrite);
                                uls.Contrast = contrast;
                            }
                            tr.Commit();
                        }
                        defaultContrast = contrast;
                        break;

                    // Any non-OK answer skips the write, but control still reaches the outer line
                    // that makes MONOCHROME the next default keyword. A keyword other than YES or
                    // NO returns at once, leaving every default untouched.
                    case "MONOCHROME":
                        PromptKeywordOptions monochromeOptions = new PromptKeywordOptions("\n" + 
                            LocalResources.GetString("IDS_MONOCHROMEPROMPT"),
                            "YES " // on
                            + "NO"); // off
                        monochromeOptions.Keywords.Default = defaultMonochrome;

                        PromptResult monochromeRes = ed.GetKeywords(monochromeOptions);

                        if (monochromeRes.Status != PromptStatus.OK)
                        {
                            break;
                        }

                        switch (monochromeRes.StringResult)
                        {
                            case "YES":
                                monochrome = true;
                                break;
                            case "NO":
                                monochrome = false;
                                break;
                            default:
                                return;
                        }

                        using (Transaction tr = A.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
                        {
                            foreach (ObjectId id in ids)
                            {
                                UnderlayReference uls = (UnderlayReference)tr.GetObject(id, OpenMode.ForWrite);
                                uls.Monochrome = monochrome;
                            }
                            tr.Commit();
                            defaultMonochrome = monochromeRes.StringResult;
                        }
                        break;

                    default:
                        break;
                }
                // Reached after each handled keyword that did not return early, so the next run
                // suggests the same option.
                defaultAdjust = adjust.StringResult;
            }
        }

        /// <summary>
        /// Builds the open-file filter for ATTACH once and caches it. The point cloud entry is
        /// included only if AttachUtil allows point cloud attach at the moment of the first build;
        /// later answers are not consulted. Any exception returns null without caching, so the next
        /// access tries again. pofo.FilterIndex indexes into these pairs, so their order decides
        /// which index means which file type.
        /// </summary>
        private static string SupportedFileFilters
        {
            get
            {
                try
                {
                    if (_supportedFileFilters == null)
                    {
                        if (AttachUtil.IsPCAttachAllowed())
                        {
                            _supportedFileFilters = ValidateFileType.GetImageFilterString() +
                                                    "|" + LocalResources.GetString("IDS_DWF_FILEOPEN_EXT_FLTR") +
                                                    "|" + LocalResources.GetString("IDS_DGN_FILEOPEN_EXT_FLTR") +
                                                    "|" + LocalResources.GetString("IDS_PDF_FILEOPEN_EXT_FLTR") +
                                                    "|" + LocalResources.GetString("IDS_POINTCLOUD_FILEOPEN_EXT_FLTR") +
                                                    "|" + LocalResources.GetString("IDS_NAVISWORKS_FILEOPEN_EXT_FLTR") + 
                                                    "|" + LocalResources.GetString("IDS_DWG_FILEOPEN_EXT_FLTR") +
                                                    "|" + LocalResources.GetString("IDS_ALL_FILEOPEN_EXT_FLTR");
                        }
                        else
                        {
                            _supportedFileFilters = ValidateFileType.GetImageFilterString() +
                                                    "|" + LocalResources.GetString("IDS_DWF_FILEOPEN_EXT_FLTR") +
                                                    "|" + LocalResources.GetString("IDS_DGN_FILEOPEN_EXT_FLTR") +
                                                    "|" + LocalResources.GetString("IDS_PDF_FILEOPEN_EXT_FLTR") +
                                                    "|" + LocalResources.GetString("IDS_NAVISWORKS_FILEOPEN_EXT_FLTR") + 
                                                    "|" + LocalResources.GetString("IDS_DWG_FILEOPEN_EXT_FLTR") +
                                                    "|" + LocalResources.GetString("IDS_ALL_FILEOPEN_EXT_FLTR");
                        }
                    }
                }
                catch
                {
                    return null;
                }

                return _supportedFileFilters;
            }
        }

        /// <summary>
        /// Builds the registry path for the active profile from the product root key and the
        /// CPROFILE system variable, giving root\Profiles\&lt;profile&gt;.
        /// </summary>
        internal static string GetProfileKey()
        {
            // Get the path to the current profile
            String profileKey = HostApplicationServices.Current.UserRegistryProductRootKey +
                "\\Profiles" + "\\";
            String profileName = (String)A.GetSystemVariable("CPROFILE");
            return profileKey + profileName;
        }

        // Gets the path to the dialog.
        internal static String GetDialogKey(String dlgName)
        {
            // Example: for PDFATTACH the path becomes root\Profiles\<profile>\Dialogs\PDFATTACH.
            return GetProfileKey() + "\\" + Commands.DialogKeys.Dialogs + "\\" + dlgName;
        }

        // Sets information about the dialog to registry.
        // Returns true if data is successfully set.
        internal static Boolean SetDialogData(String dlgName, String property, Object newValue)
        {
            // CreateSubKey creates any missing part of the path, so a first write succeeds without
            // prior setup. Any exception is turned into false, and callers in this part ignore the
            // result.
            try
            {
                String dlgKey = GetDialogKey(dlgName);
                if (String.IsNullOrEmpty(dlgKey))
                {
                    return false;
                }
                using (Autodesk.AutoCAD.Runtime.RegistryKey regKey = Autodesk.AutoCAD.Runtime.Registry.CurrentUser.CreateSubKey(dlgKey))
                {
                    if (regKey == null)
                    {
                        return false;
                    }
                    regKey.SetValue(property, newValue);
                    return true;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        // Reads information about the dialog.
        // Returns null if it failed.
        internal static Object GetDialogData(String dlgName, String property)
        {
            // OpenSubKey does not create anything, so a dialog that has never saved data gives
            // null. Every exception is turned into null as well, which callers treat as "no stored
            // value".
            try
            {
                String dlgKey = GetDialogKey(dlgName);
                if (String.IsNullOrEmpty(dlgKey))
                {
                    return null;
                }
                using (Autodesk.AutoCAD.Runtime.RegistryKey regKey = Autodesk.AutoCAD.Runtime.Registry.CurrentUser.OpenSubKey(dlgKey))
                {
                    if (regKey == null)
                    {
                        return null;
                    } 
                    return regKey.GetValue(property);
                }
            }
            catch (System.Exception) 
            {
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Starts as ekUnknow. SelectFileDialog and AttachDwf, AttachDgn and AttachPdf set it
        /// before AttachDialog runs. AttachDialog reads it to decide whether to save the PDF
        /// options, and ShowInvalidFileTaskDlg uses it for the error title.
        /// </summary>
        private static ValidateFileType.FileType _currentCmdFileType = ValidateFileType.FileType.ekUnknow;
        
        // for SelectFileDialog
        internal static ValidateFileType.FileType CurrentCmdFileType
        {
            get { return _currentCmdFileType; }
            set { _currentCmdFileType = value; }
        }

        #region SelectFileDialog Methods

        /// <summary>
        /// Directory used by the file dialog: loaded from the registry in single-type mode and set
        /// to the folder of the first chosen file after a successful pick.
        /// </summary>
        public static String m_BrowserInitDirectory = null;

        /// <summary>
        /// Show FileSelect dialog to select a file that matches the specific type.
        /// We can enumerate all single file dialogs (dwf, dgn, pdf)
        /// If we have support to browse all type, we don't need to enumerate all types.
        /// </summary>
        /// <param name="bSupportAllType">The bool value indicates if we need support all type.</param>
        /// <param name="initialFileType">One value that defined in enum FileType in Validatefiletype.cs.
        /// If bSupportAllType is true, this parameter will set the initial file filter that user will see.
        /// If bSupportAllType is false, only pass string filters of that type to the dialog.</param>
        /// <returns>The string array containing all the names of the files the user selected.
        /// If user hit cancel button in the dialog, the return value is null.</returns>
        public static String[] SelectFileDialog(bool bSupportAllType, ref ValidateFileType.FileType initialFileType)
        {
            // Any exception in the body is caught at the end and returns null, which callers treat
            // the same as a cancelled dialog.
            String[] files = null;
            String[] acceptedExtLst = null;
            try
            {
                // An unknown type has no prompt or filter, so there is nothing to show.
                if (initialFileType == ValidateFileType.FileType.ekUnknow)
                {
                    return null;
                }

                // For Dgn type, pass in ekAll, we can set filter index to 4/5 defined in ValidateFileType
                if (initialFileType == ValidateFileType.FileType.ekDgn)
                {
                    // For DGN, if the stored filter index of the DGN dialog equals the index of
                    // ekAllDgn, the dialog reopens in that mode. The stored value is cast straight
                    // to Int32; a value of another type throws and ends in the catch, returning
                    // null.
                    object idx = GetDialogData(ValidateFileType.GetDialogName(initialFileType), DialogKeys.InitialFilterIndex);
                    if (idx != null &&
                        ((Int32)idx) == ValidateFileType.FilterIndexOfType(ValidateFileType.FileType.ekAllDgn))
                    {
                        initialFileType = ValidateFileType.FileType.ekAllDgn;
                    }
                }

                string promptMessage = null;

                // Only ekAll keeps bSupportAllType. Every single type forces it false, so
                // single-type callers such as ImageAttach and XrefAttach always get a filter
                // limited to their own type.
                if (initialFileType == ValidateFileType.FileType.ekAll)
                {
                    promptMessage = LocalResources.GetString("IDS_GETATTACHALLFILECMDLINEPROMPT");
                }
                else
                {
                    promptMessage = String.Format(LocalResources.GetString("IDS_GETFILECMDLINEPROMPT"),
                                                                            ValidateFileType.GetDisplayNameFromType(initialFileType));
                    bSupportAllType = false; // multiple file dialog will never de called in this function
                }

                PromptOpenFileOptions pofo =
                    new PromptOpenFileOptions("\n" + promptMessage);

                pofo.DialogCaption = LocalResources.GetString("ID_SELECTFILESDIA_TITLE");

                // My Documents, with a trailing backslash added, serves as the starting folder and
                // as the fallback whenever no directory is stored.
                string myDocumentFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                if (!String.IsNullOrEmpty(myDocumentFolder))
                {
                    if (!myDocumentFolder.EndsWith("\\", StringComparison.Ordinal))
                    {
                        myDocumentFolder += "\\";
                    }
                    pofo.InitialDirectory = myDocumentFolder;
                }
            
                // If bSupportAllType is set true, the name of the dialog should be "SelectFile"
                // and the filter will not contains anything about "Dgn All"
                if (bSupportAllType)
                {
                    // All-types mode: the dialog name depends on the type, the filter is the
                    // cached combined list, and the starting filter is the one for
                    // initialFileType. "*.dwg" is passed to GetOpenFilesResult as its accepted
                    // extension list.
                    pofo.DialogName = ValidateFileType.GetDialogName(initialFileType);
                    pofo.Filter = SupportedFileFilters;
                    pofo.FilterIndex = ValidateFileType.FilterIndexOfType(initialFileType);
                    acceptedExtLst = new string[] { "*.dwg" };
                }
                else // filter only contains file types should be displayed
                {
                    // Single-type mode shares one dialog name for every type. ekAllDgn uses the
                    // plain DGN filter. DWG alone gets an extra all-files entry and the "*.dwg"
                    // accepted list. The stored directory, or My Documents when none is stored, is
                    // written back before the dialog opens.
                    pofo.DialogName = ValidateFileType.GetSingleFileDialogName();
                    pofo.Filter = ValidateFileType.GetFileExtFilterFromType(((initialFileType == ValidateFileType.FileType.ekAllDgn) ? ValidateFileType.FileType.ekDgn : initialFileType));
                    if (initialFileType == ValidateFileType.FileType.ekDwg)
                    {
                        pofo.Filter += "|";
                        pofo.Filter += LocalResources.GetString("IDS_ALL_FILEOPEN_EXT_FLTR");
                    }
                    pofo.FilterIndex = 0;
                    if (initialFileType == ValidateFileType.FileType.ekDwg)
                    {
                        acceptedExtLst = new string[] { "*.dwg" };
                    }

                    m_BrowserInitDirectory = (String)GetDialogData(pofo.DialogName, DialogKeys.InitialDirectory);

                    string initialFolder = !String.IsNullOrEmpty(m_BrowserInitDirectory) ? m_BrowserInitDirectory : myDocumentFolder;
                    if (!String.IsNullOrEmpty(initialFolder))
                    {
                        SetDialogData(pofo.DialogName, DialogKeys.InitialDirectory, initialFolder);
                    }
                }
                
                // This CurrentCmdFileType is used throughout this file to determine
                // which type of underlay file we're dealing with.  The FilterIndex can
                // change but this value will remain the same.
                CurrentCmdFileType = initialFileType;

                // save initial directory before/in case it changed by dialog box
                String initDir = GetDialogData(pofo.DialogName, DialogKeys.InitialDirectory) as String;
                // The directory stored before the dialog opens is kept, so it can be written back
                // for the original dialog name if the user switches file type. When nothing is
                // stored, My Documents is used.
                if (String.IsNullOrEmpty(initDir))
                {
                    initDir = myDocumentFolder;
                }

                // Start a do/while loop in case user makes mistake on file extension, then continue to
                // ask user for a correct one until they input one correctly, or they cancel -- which will 
                // make the above condition false.
                bool loopDialog = true;
                // loopDialog never changes, so the loop ends only when the user cancels or picks a
                // file whose extension fits. In all-types mode CurrentCmdFileType follows
                // whichever filter the user chose. Only the first file's extension is checked; a
                // mismatch shows the invalid-file dialog and reopens the picker.
                do
                {
                    files = AttachUtil.GetOpenFilesResult(pofo, acceptedExtLst);

                    if (bSupportAllType)
                    {
                        CurrentCmdFileType = ValidateFileType.TypeOfFilterIndex(pofo.FilterIndex);
                    }

                    // Click cancel or close button

                    if (files == null || files.Length == 0)
                    {
                        return null;
                    }

                    if (ValidateFileType.CheckFileExtType(files[0], CurrentCmdFileType))
                    {
                        break;
                    }
                    else
                    {
                        // If user made a mistake on file extension, show an error message, then
                        // go back to dialog and let user to make a correct selection or cancel
                        ShowInvalidFileTaskDlg(CurrentCmdFileType);
                    }
                } while (loopDialog);

                // On success, the chosen folder is remembered. If the user switched filters in
                // all-types mode and the two types map to different dialog names, the original
                // dialog gets back its filter index and starting directory, and the new dialog
                // gets the chosen folder.
                if (files != null && files.Length != 0 && !String.IsNullOrEmpty(files[0]))
                {
                    m_BrowserInitDirectory = Path.GetDirectoryName(files[0]);

                    if (bSupportAllType)
                    {
                        // Example: ATTACH starts with ekAll and the user switches to the PDF
                        // filter. CurrentCmdFileType becomes ekPdf. When the dialog names for
                        // ekAll and ekPdf differ, the ekAll entries are restored, the PDF dialog
                        // stores the chosen folder, and the caller receives ekPdf through the ref
                        // parameter.
                        Int32 initialFilterIndex = ValidateFileType.FilterIndexOfType(initialFileType);

                        // use filterIndex to determine attached file type
                        // so we can save the DirStrArray to registry proper key
                        if (initialFilterIndex != pofo.FilterIndex)
                        {
                            // suppose that/user has changed the file type;
                            // key should be the 4 type
                            ValidateFileType.FileType fileType = ValidateFileType.TypeOfFilterIndex(pofo.FilterIndex);

                            String oldDialogName = ValidateFileType.GetDialogName(initialFileType);
                            String newDialogName = ValidateFileType.GetDialogName(fileType);
                            if (String.Compare(oldDialogName, newDialogName, StringComparison.OrdinalIgnoreCase) != 0)
                            {
                                // restore initialFilterIndex for old dialog
                                SetDialogData(oldDialogName, DialogKeys.InitialFilterIndex, initialFilterIndex);
                                // restore initialDirectory for old dialog
                                SetDialogData(oldDialogName, DialogKeys.InitialDirectory, initDir);
                                // restore initialDirectory for new dialog
                                SetDialogData(newDialogName, DialogKeys.InitialDirectory, m_BrowserInitDirectory);
                            }
                        }
                    }
                    //updated the initialFileType
                    initialFileType = CurrentCmdFileType;

                    return files;
                }
                else // user hit cancel
                {
                    return null;
                }
            }
            catch (System.Exception)
            {
                // Every failure, including registry values of an unexpected type, ends here as
                // null, so SelectAndDispatch stops as if the user had cancelled.
                return null;
            }
        }

        /// <summary>
        /// Only a stored string exactly equal to "True" gives true. A missing value, a non-string
        /// value or any other text gives false.
        /// </summary>
        private static Boolean GetPdfAttachDialogBooleanDefault(String property)
        {
            String defaultValue = GetDialogData(DialogKeys.PDFAttachDialog, property) as String;
            return defaultValue != null && defaultValue == "True";
        }

        /// <summary>
        /// Any stored value that is not an Int32, or no value at all, gives path type index 0.
        /// </summary>
        private static Int32 GetPdfAttachDialogIntDefault(String property)
        {
            Object defaultValue = GetDialogData(DialogKeys.PDFAttachDialog, property);
            
            if (defaultValue == null || defaultValue.GetType() != typeof(Int32))
            {
                return 0;
            }

            return (Int32)defaultValue;
        }

        /// <summary>
        /// Returns false for no files or any empty name, and for an unhandled type, an attach error
        /// or an Error result from AttachDialog. Only the DWG case uses every file; every other
        /// type acts on the first file alone. ekAll is resolved from the first file name before the
        /// switch.
        /// </summary>
        public static Boolean DispatchAttach(string[] fileArray, ValidateFileType.FileType fileType)
        {
            if (fileArray == null || fileArray.Length == 0)
            {
                return false;
            }

            foreach (String eachFile in fileArray)
            {
                if (String.IsNullOrEmpty(eachFile))
                {
                    return false;
                }
            }

            PromptAttachResult proceed = null;
            string firstFile = fileArray[0];
            try
            {
                // ekAll means we will accept all file types
                // but when run command _attach, it will popup file dialog filtered file with extention name
                // accepted by AutoCAD, which does not contains .ico files.
                if (ValidateFileType.FileType.ekAll == fileType)
                {
                    fileType = ValidateFileType.GetFileTypeFromFileName(fileArray[0]);
                }

                switch (fileType)
                {
                    case ValidateFileType.FileType.ekImage:
                        {
                            // A failed image check is raised as a FileAccessErr runtime exception,
                            // so it reaches the catch below and shows the invalid-file dialog.
                            if (!AttachUtil.CheckImageFile(firstFile))
                            {
                                Interop.ThrowExceptionForErrorStatus((int)ErrorStatus.FileAccessErr);
                            }

                            AttachUtil.ImageAttach(firstFile);
                            break;
                        }
                    case ValidateFileType.FileType.ekDwf:
                        {
                            proceed = AttachDialog(firstFile, D.UnderlayHost.DwfHost, m_DwfFileDesc, ref m_dwfAttachSettings);
                        }
                        break;
                    case ValidateFileType.FileType.ekDgn:
                    case ValidateFileType.FileType.ekAllDgn:
                        {
                            proceed = AttachDialog(firstFile, D.UnderlayHost.DgnDocHost, m_DgnFileDesc, ref m_dgnAttachSettings);
                        }
                        break;
                    case ValidateFileType.FileType.ekPdf:
                        {
                            // PDF dialog options are loaded from the registry before each dialog,
                            // so the last saved checkboxes and path type apply even across
                            // sessions.
                            m_pdfAttachSettings.InsertionCheck = GetPdfAttachDialogBooleanDefault(DialogKeys.CheckBoxSpecifyInsertion);
                            m_pdfAttachSettings.ScaleCheck = GetPdfAttachDialogBooleanDefault(DialogKeys.CheckBoxSpecifyScale);
                            m_pdfAttachSettings.RotationCheck = GetPdfAttachDialogBooleanDefault(DialogKeys.CheckBoxSpecifyRotation);
                            m_pdfAttachSettings.PathTypeIndex = GetPdfAttachDialogIntDefault(DialogKeys.PathType);

                            proceed = AttachDialog(firstFile, D.UnderlayHost.PdfHost, m_PdfFileDesc, 
                                ref m_pdfAttachSettings);
                        }
                        break;
                    case ValidateFileType.FileType.ekAdPointCloud:
                        {
                            AttachUtil.PointCloudAttach(firstFile);
                            break;
                        }
                    case ValidateFileType.FileType.ekNavisworks:
                        {
                            AttachUtil.NavisworksAttach(firstFile);
                            break;
                        }
                    case ValidateFileType.FileType.ekDwg:
                        {
                            // Every DWG file must exist and pass CheckDwgFile before any of them
                            // is attached. firstFile follows the current index, so a
                            // file-not-found dialog names the file that failed rather than the
                            // first one.
                            for (int idx = 0; idx < fileArray.Length; idx++)
                            {
                                firstFile = fileArray[idx];
                                if (!File.Exists(fileArray[idx]))
                                {
                                    Interop.ThrowExceptionForErrorStatus((int)ErrorStatus.FileNotFound);
                                }
                                if (!AttachUtil.CheckDwgFile(fileArray[idx]))
                                {
                                    Interop.ThrowExceptionForErrorStatus((int)ErrorStatus.FileAccessErr);
                                }
                            }

                            AttachUtil.XAttach(fileArray);
                            break;
                        }
                    // An unresolved type falls back to the DGN attach dialog.
                    case ValidateFileType.FileType.ekUnknow:
                        {
                            proceed = AttachDialog(firstFile, D.UnderlayHost.DgnDocHost, m_DgnFileDesc, ref m_dgnAttachSettings);
                        }
                        break;
                    default:
                        {
                            return false;
                        }
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                if (ex.ErrorStatus == ErrorStatus.FileNotFound)
                {
                    ShowFileNotFoundTaskDlg(firstFile);
                }
                else
                {
                    ShowInvalidFileTaskDlg(CurrentCmdFileType);
                }
                return false;
            }

            // Only an Error status counts as failure, which makes SelectAndDispatch reopen the
            // file dialog. Other results, including the direct attaches that leave proceed null,
            // return true.
            if (proceed != null && proceed.Status == PromptStatus.Error)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A missing file gets the file-not-found dialog. An existing file gets the invalid-file
        /// dialog for the type mapped from indexFileType, treated as a filter index.
        /// </summary>
        public static void InvokeInvalidFileTaskDlg(int indexFileType, String fileName)
        {
            if (!File.Exists(fileName))
            {
                ShowFileNotFoundTaskDlg(fileName);
            }
            else
            {
                ShowInvalidFileTaskDlg(ValidateFileType.TypeOfFilterIndex(indexFileType));
            }
        }

        /// <summary>
        /// Fills the standard file-not-found task dialog with the attach dialog title and the bare
        /// file name without its folder. Any failure is swallowed, so reporting an error never
        /// throws on its own.
        /// </summary>
        public static void ShowFileNotFoundTaskDlg(String fileName)
        {
            try
            {
                Dictionary<string, string> substitutes = new Dictionary<string, string>();
                substitutes.Add("FeatureName", LocalResources.GetString("ID_SELECTFILESDIA_TITLE"));
                substitutes.Add("FileName", Path.GetFileName(fileName));
                Autodesk.Windows.TaskDialog taskDlg =
                        Autodesk.Windows.TaskDialog.CreateFromFile(AcadTaskDialogs.Source(),
                            AcadTaskDialogs.StandardFileNotFound, substitutes);
                taskDlg.Show(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// The title joins the command name for the type with the invalid-file text. Like the
        /// not-found dialog, failures are swallowed.
        /// </summary>
        public static void ShowInvalidFileTaskDlg(ValidateFileType.FileType cmdFileType)
        {
            try
            {
                Autodesk.Windows.TaskDialog taskDlg =
                        Autodesk.Windows.TaskDialog.CreateFromFile(AcadTaskDialogs.Source(),
                            AcadTaskDialogs.AcUnderlayInvalidFile, null);
                taskDlg.WindowTitle = ValidateFileType.GetCmdNameFromType(cmdFileType)
                                            + LocalResources.GetString("IDS_ERR_INVALIDFILE");
                taskDlg.Show(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Runs one attach dialog inside a transaction. An empty file name returns a default
        /// result, missing sheets return Error, cancel or a failed attach returns a default result,
        /// and success commits and returns OK. Every early return disposes the transaction
        /// uncommitted, which discards the work done in it.
        /// </summary>
        private static PromptAttachResult AttachDialog(String file, D.UnderlayHost host, UnderlayFileDescriptor desc, ref UnderlayAttachDlgSettings settings)
        {
            if (String.IsNullOrEmpty(file))
            {
                return new PromptAttachResult();
            }

            Type refType = desc.ReferenceType;
            Type defType = desc.DefinitionType;

            UnderlaySheets sheets = null;
            try
            {
                // Sheet data is read before the dialog opens. The finally block disposes it on
                // every path, including exceptions.
                sheets = AttachUnderlayDialog.GetSheets(file, host, desc, false, true);

                if (sheets == null)
                {
                    return new PromptAttachResult(PromptStatus.Error);
                }

                using (Transaction tr = A.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
                {
                    UnderlayAttachDlgSettings nonRefSettings;

                    using (AttachUnderlayDialog myDialog = new AttachUnderlayDialog(file, host, sheets, desc))
                    {
                        // A lambda cannot capture a ref parameter, so the settings are copied into
                        // a local that the Load handler applies once the form exists.
                        nonRefSettings = settings;

                        myDialog.Load += (sender, e) => myDialog.SetInitialState(nonRefSettings);

                        if (A.ShowModalDialog(myDialog) != System.Windows.Forms.DialogResult.OK)
                        {
                            return new PromptAttachResult();
                        }

                        try
                        {
                            UnderlayAttachDlgParameters[] result = myDialog.Result;
                            if (result != null)
                            {
                                // The worker performs the attach within the open transaction. If
                                // it reports failure, returning before Commit discards anything it
                                // added.
                                if (!UnderlayAttachWorker(result, refType, defType))
                                {
                                    return new PromptAttachResult();
                                }

                                // The dialog's final settings replace the caller's static through
                                // ref, so the next dialog of this type starts from them. Only PDF
                                // also writes the checkboxes and path type to the registry,
                                // because only DispatchAttach's PDF case reads them back.
                                settings = myDialog.Settings;

                                if (ValidateFileType.FileType.ekPdf == CurrentCmdFileType)
                                {
                                    SetDialogData(DialogKeys.PDFAttachDialog, DialogKeys.CheckBoxSpecifyInsertion, settings.InsertionCheck);
                                    SetDialogData(DialogKeys.PDFAttachDialog, DialogKeys.CheckBoxSpecifyScale, settings.ScaleCheck);
                                    SetDialogData(DialogKeys.PDFAttachDialog, DialogKeys.CheckBoxSpecifyRotation, settings.RotationCheck);
                                    SetDialogData(DialogKeys.PDFAttachDialog, DialogKeys.PathType, settings.PathTypeIndex);
                                }

                                tr.Commit();
                                return new PromptAttachResult(PromptStatus.OK);
                            }

                            return new PromptAttachResult(PromptStatus.Error);
                        }
                        catch (Autodesk.AutoCAD.Runtime.Exception myEx)
                        {
                            // A circular reference is reported as Error without committing. Every
                            // other AutoCAD error is rethrown to the caller.
                            if ((int)myEx.ErrorStatus != CircularReferenceErrorStatus)
                            {
                                throw;
                            }

                            // circular reference errors are handled internally
                            return new PromptAttachResult(PromptStatus.Error);
                        }
                    }
                }
            }
            catch
            {
                throw;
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
        /// This function just shows users a selection dialog, and filter all types user selected.
        /// When a file is selected, it will carry out next action according to its type.
        /// </summary>
        /// <param name="fileType">One value that defined in enum FileType in Validatefiletype.cs.
        /// It determines if need to support all type of pictures or support browse pc feature.</param>
        /// <returns>No return value.</returns>
        public static void SelectAndDispatch(ValidateFileType.FileType fileType)
        {
            // Alternates between the file dialog and DispatchAttach until the user cancels or a
            // dispatch succeeds. fileType is passed by ref, so each retry starts from the type
            // chosen last time. Every exception is swallowed, so the command ends quietly.
            try
            {
                string[] files = null;
                do
                {
                    files = Commands.SelectFileDialog(true, ref fileType);
                    // update initial file type from the return of function which
                    // retreives the setting from the dialog registry.
                } while (files != null && 
                        false == Commands.DispatchAttach(files, fileType));
            }
            catch (System.Exception)
            {
            }
        }

        #endregion

        #region Dwf Commands

        /// <summary>
        /// Public attach entry point for DWF, refused in application context. When no file is
        /// given, a DWF-only picker runs and the dialog's file controls stay enabled. A
        /// caller-supplied file keeps them disabled. CurrentCmdFileType is set before AttachDialog
        /// because AttachDialog reads it.
        /// </summary>
        public static PromptAttachResult AttachDwf(String file)
        {
            if (A.DocumentManager.IsApplicationContext)
            {
                Interop.ThrowExceptionForErrorStatus(ApplicationContextErrorStatus);
            }

            Boolean disableFileControls = true;
            if (String.IsNullOrEmpty(file))
            {
                ValidateFileType.FileType dwfType = ValidateFileType.FileType.ekDwf;
                String[] selectedFiles = SelectFileDialog(false, ref dwfType);
                if (selectedFiles != null)
                {
                    file = selectedFiles[0];
                }
                if (String.IsNullOrEmpty(file))
                {
                    return new PromptAttachResult();
                }
                disableFileControls = false;
            }
            m_dwfAttachSettings.DisableFileControls = disableFileControls;
            CurrentCmdFileType = ValidateFileType.FileType.ekDwf;
            return AttachDialog(file, D.UnderlayHost.DwfHost, m_DwfFileDesc, ref m_dwfAttachSettings);
        }

        /// <summary>
        /// Dialog version of DWF attach: file picker followed by the attach dialog, repeating while
        /// dispatch fails.
        /// </summary>
        [CommandMethod("AcUnderlayCommands", "DWFATTACH", "DWFATTACH",
            CommandFlags.Modal,
            "DWFATTACHCMDLINE")]
        public static void DwfAttach()
        {
            SelectAndDispatch(ValidateFileType.FileType.ekDwf);
        }

        /// <summary>
        /// Command-line DWF attach. AttachCmdLine works inside this transaction, which is committed
        /// only when AttachCmdLine returns true. The label passed for the top-level object is the
        /// localised word for sheet.
        /// </summary>
        [CommandMethod("AcUnderlayCommands", "-DWFATTACH", "-DWFATTACH",
            CommandFlags.Modal,
            "DWFATTACHCMDLINE")]
        public static void DwfAttachCmdLine()
        {
            String sheetDesiredDisplayNameOfTopLevelObject = LocalResources.GetString("IDS_SHEET");
            D.UnderlayHost host = D.UnderlayHost.DwfHost;
            using (Transaction tr = A.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
            {
                if (AttachCmdLine(host, sheetDesiredDisplayNameOfTopLevelObject, m_DwfFileDesc, false))
                {
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Clips one DWF underlay. ObjectId.Null from the selection means the user cancelled, and
        /// nothing runs.
        /// </summary>
        [CommandMethod("AcUnderlayCommands", "DWFCLIP", "DWFCLIP",
            CommandFlags.Modal | CommandFlags.UsePickSet,
            "DWFCLIP")]
        public static void DwfClip()
        {
            D.ObjectId id = GetClipSelection(m_DwfFileDesc.ReferenceType, false)[0];
            if (id != D.ObjectId.Null)
            {
                ClipCmd clipCmd = new ClipCmd();
                clipCmd.Execute(id, m_DwfFileDesc.DisplayName);
            }
        }

        /// <summary>
        /// The dialog and dash names both run the same command-line adjust sequence for DWF
        /// references.
        /// </summary>
        [CommandMethod("AcUnderlayCommands", "-DWFADJUST", "-DWFADJUST",
            CommandFlags.Modal | CommandFlags.UsePickSet,
            "DWFADJUSTCMDLINE")]
        [CommandMethod("AcUnderlayCommands", "DWFADJUST", "DWFADJUST",
            CommandFlags.Modal | CommandFlags.UsePickSet,
            "DWFADJUSTCMDLINE")]
        public static void DwfAdjustCmdLine()
        {
            AdjustCmdLn( m_DwfFileDesc.DisplayName, m_DwfFileDesc.ReferenceType );
        }

        /// <summary>
        /// Shows layers for one selected DWF underlay, doing nothing when the selection is
        /// cancelled.
        /// </summary>
        [CommandMethod("AcUnderlayCommands", "DWFLAYERS", "DWFLAYERS",
            CommandFlags.Modal | CommandFlags.UsePickSet,
            "DWFLAYERS")]
        public static void DwfLayers()
        {
            D.ObjectId id = GetLayersSelection(m_DwfFileDesc.ReferenceType)[0];
            if (id != D.ObjectId.Null)
            {
                LayersCmd layersCmd = new LayersCmd();
                layersCmd.Execute(id, ValidateFileType.FileType.ekDwf);
            }
        }

        #endregion

        #region Dgn Commands

        /// <summary>
        /// Same flow as AttachDwf, but uses the DGN picker, host, descriptor and settings.
        /// </summary>
        public static PromptAttachResult AttachDgn(String file)
        {
            if (A.DocumentManager.IsApplicationContext)
            {
                Interop.ThrowExceptionForErrorStatus(ApplicationContextErrorStatus);
            }

            Boolean disableFileControls = true;
            if (String.IsNullOrEmpty(file))
            {
                ValidateFileType.FileType dgnType = ValidateFileType.FileType.ekDgn;
                String[] selectedFiles = SelectFileDialog(false, ref dgnType);
                if (selectedFiles != null)
                {
                    file = selectedFiles[0];
                }
                if (String.IsNullOrEmpty(file))
                {
                    return new PromptAttachResult();
                }
                disableFileControls = false;
            }
            m_dgnAttachSettings.DisableFileControls = disableFileControls;
            CurrentCmdFileType = ValidateFileType.FileType.ekDgn;
            return AttachDialog(file, D.UnderlayHost.DgnDocHost, m_DgnFileDesc, ref m_dgnAttachSettings);
        }

        /// <summary>
        /// Dialog version of DGN attach through SelectAndDispatch. SelectFileDialog may upgrade the
        /// type to ekAllDgn based on the stored filter index.
        /// </summary>
        [CommandMethod("AcUnderlayCommands", "DGNATTACH", "DGNATTACH",
            CommandFlags.Modal,
            "DGNATTACHCMDLINE")]
        [FileExistsCondition("acdgnio.dbx")]
        public static void DgnAttach()
        {
            SelectAndDispatch(ValidateFileType.FileType.ekDgn);
        }

        /// <summary>
        /// Makes sure AcXrefEsw.arx is loaded through the dynamic linker, then calls its native
        /// bind operator.
        /// </summary>
        [CommandMethod("AcUnderlayCommands", "-DGNBIND", "-DGNBIND",
            CommandFlags.Modal, "DGNBINDCMDLINE")]
        [FileExistsCondition("acdgnio.dbx")]
        public static void DgnBind()
        {
            if (!Autodesk.AutoCAD.Runtime.SystemObjects.DynamicLinker.IsModuleLoaded("AcXrefEsw.arx"))
            {
                Autodesk.AutoCAD.Runtime.SystemObjects.DynamicLinker.LoadModule("AcXrefEsw.arx", false, true);
            }
            DgnBindOperator();
        }

        /// <summary>
        /// Command-line DGN attach. It labels the top-level object with the localised word for
        /// model and commits only when AttachCmdLine returns true.
        /// </summary>
        [CommandMethod("AcUnderlayCommands", "-DGNATTACH", "-DGNATTACH",
            CommandFlags.Modal,
            "DGNATTACHCMDLINE")]
        [FileExistsCondition("acdgnio.dbx")]
        public static void DgnAttachCmdLine()
        {
            String modelDesiredDisplayNameOfTopLevelObject = LocalResources.GetString("IDS_MODEL");
            D.UnderlayHost host = D.UnderlayHost.DgnDocHost;
            using (Transaction tr = A.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
            {
                if (AttachCmdLine(host, modelDesiredDisplayNameOfTopLevelObject, m_DgnFileDesc, false))
                {
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Clips one DGN underlay; a cancelled selection does nothing.
        /// </summary>
        [CommandMethod("AcUnderlayCommands", "DGNCLIP", "DGNCLIP",
            CommandFlags.Modal | CommandFlags.UsePickSet,
            "DGNCLIP")]
        public static void DgnClip()
        {
            D.ObjectId id = GetClipSelection(m_DgnFileDesc.ReferenceType, false)[0];
            if (id != D.ObjectId.Null)
            {
                ClipCmd clipCmd = new ClipCmd();
                clipCmd.Execute(id, m_DgnFileDesc.DisplayName);
            }
        }

        /// <summary>
        /// DGNADJUST and -DGNADJUST share the command-line adjust sequence for DGN references.
        /// </summary>
        [CommandMethod("AcUnderlayCommands", "DGNADJUST", "DGNADJUST",
            CommandFlags.Modal | CommandFlags.UsePickSet,
            "DGNADJUSTCMDLINE")]
        [CommandMethod("AcUnderlayCommands", "-DGNADJUST", "-DGNADJUST",
            CommandFlags.Modal | CommandFlags.UsePickSet,
            "DGNADJUSTCMDLINE" )]
        public static void DgnAdjustCmdLine()
        {
            AdjustCmdLn( m_DgnFileDesc.DisplayName, m_DgnFileDesc.ReferenceType );
        }

        /// <summary>
        /// Shows layers for one selected DGN underlay; a cancelled selection does nothing.
        /// </summary>
        [CommandMethod("AcUnderlayCommands", "DGNLAYERS", "DGNLAYERS",
            CommandFlags.Modal | CommandFlags.UsePickSet,
            "DGNLAYERS")]
        public static void DGNLayers()
        {
            D.ObjectId id = GetLayersSelection(m_DgnFileDesc.ReferenceType)[0];
            if (id != D.ObjectId.Null)
            {
                LayersCmd layersCmd = new LayersCmd();
                layersCmd.Execute(id, ValidateFileType.FileType.ekDgn);
            }
        }

        #endregion

        #region Image Commands

        /// <summary>
        /// No command is registered in this part for this method. It opens the single-type image
        /// picker, since SelectFileDialog keeps all-types mode only for ekAll.
        /// </summary>
        public static void ImageAttach()
        {
            SelectAndDispatch(ValidateFileType.FileType.ekImage);
        }

        #endregion

        #region Xref Commands

        /// <summary>
        /// Opens the DWG picker, which accepts "*.dwg" and adds an all-files filter. DispatchAttach
        /// checks every chosen drawing before attaching them together.
        /// </summary>
        public static void XrefAttach()
        {
            SelectAndDispatch(ValidateFileType.FileType.ekDwg);
        }

        #endregion

        #region Pdf Commands

        /// <summary>
        /// Unlike the DWF and DGN entry points, this one never opens a picker and leaves
        /// DisableFileControls unchanged. An empty file returns AttachDialog's default result. The
        /// registry checkbox defaults are not loaded on this path.
        /// </summary>
        public static PromptAttachResult AttachPdf(String file)
        {
            if (A.DocumentManager.IsApplicationContext)
            {
                Interop.ThrowExceptionForErrorStatus(ApplicationContextErrorStatus);
            }
            CurrentCmdFileType = ValidateFileType.FileType.ekPdf;
            return AttachDialog(file, D.UnderlayHost.PdfHost, m_PdfFileDesc, ref m_pdfAttachSettings);
        }

        /// <summary>
        /// Dialog version of PDF attach through SelectAndDispatch, which loads the saved PDF dialog
        /// options before each dialog.
        /// </summary>
        [CommandMethod("AcUnderlayCommands", "PDFATTACH", "PDFATTACH",
            CommandFlags.Modal,
            "PDFATTACHCMDLINE")]
        [FileExistsCondition("AcPDFInterop.dll")]
        public static void PdfAttach()
        {
            SelectAndDispatch(ValidateFileType.FileType.ekPdf);
        }

        /// <summary>
        /// Command-line PDF attach, labelled with the word for sheet, committed only when
        /// AttachCmdLine returns true.
        /// </summary>
        [CommandMethod("AcUnderlayCommands", "-PDFATTACH", "-PDFATTACH",
            CommandFlags.Modal,
            "PDFATTACHCMDLINE")]
        [FileExistsCondition("AcPDFInterop.dll")]
        public static void PdfAttachCmdLine()
        {
            String sheetDesiredDisplayNameOfTopLevelObject = LocalResources.GetString("IDS_SHEET");
            D.UnderlayHost host = D.UnderlayHost.PdfHost;
            using (Transaction tr = A.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
            {
                if (AttachCmdLine(host, sheetDesiredDisplayNameOfTopLevelObject, m_PdfFileDesc, false))
                {
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Generic attach: the combined filter lets the user choose any supported type, and the
        /// chosen filter decides which handler runs.
        /// </summary>
        [CommandMethod("AcUnderlayCommands", "ATTACH", "ATTACH",
             CommandFlags.Modal,
            "ATTACH")]
        public static void Attach()
        {
            SelectAndDispatch(ValidateFileType.FileType.ekAll);
        }

        /// <summary>
        /// Command-line generic attach. It passes no host, label or descriptor and sets the final
        /// flag to true; the transaction commits only on a true result.
        /// </summary>
        [CommandMethod("AcUnderlayCommands", "-ATTACH", "-ATTACH",
            CommandFlags.Modal,
            "ATTACHCMDLINE")]
        public static void AttachCmdLine()
        {
            using (Transaction tr = A.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
            {
                if (AttachCmdLine(null, null, null, true))
                {
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Clips one PDF underlay; a cancelled selection does nothing.
        /// </summary>
        [CommandMethod("AcUnderlayCommands", "PDFCLIP", "PDFCLIP",
            CommandFlags.Modal | CommandFlags.UsePickSet,
            "PDFCLIP")]
        [FileExistsCondition("AcPDFInterop.dll")]
        public static void PdfClip()
        {
            D.ObjectId id = GetClipSelection(m_PdfFileDesc.ReferenceType, false)[0];
            if (id != D.ObjectId.Null)
            {
                ClipCmd clipCmd = new ClipCmd();
                clipCmd.Execute(id, m_PdfFileDesc.DisplayName);
            }
        }

        /// <summary>
        /// Uses only the pickfirst set and never prompts. The id handed to LayersCmd may be
        /// ObjectId.Null when nothing suitable was preselected.
        /// </summary>
        [CommandMethod("AcUnderlayCommands", "ULAYERS", "ULAYERS",
            CommandFlags.Modal | CommandFlags.UsePickSet,
            "ULAYERS")]
        public static void ULayers()
        {
            D.ObjectId id = GetSingleSelected();
            LayersCmd layersCmd = new LayersCmd();
            layersCmd.Execute(id, ValidateFileType.FileType.ekAll);
        }

        /// <summary>
        /// Generic clip. It accepts one object of any type CheckSelectedTypeIds allows, reads its
        /// exact runtime type in a short transaction, then routes it. Underlays go to ClipCmd,
        /// raster images to ImageClip, block references to XClip, and viewports to VPClip. Block
        /// references and viewports are made the implied selection first, so those commands act on
        /// them.
        /// </summary>
        [CommandMethod("AcUnderlayCommands", "CLIP", "CLIP",
            CommandFlags.Modal | CommandFlags.UsePickSet,
            "CLIP")]
        public static void Clip()
        {
            D.ObjectId id = GetClipSelection(null, true)[0];
            if (id != D.ObjectId.Null)
            {
                Type refType = null;
                using (Transaction tr = A.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
                {
                    refType = tr.GetObject(id, OpenMode.ForRead).GetType();
                    tr.Commit();
                }

                if (refType == m_DwfFileDesc.ReferenceType)
                {
                    ClipCmd clipCmd = new ClipCmd();
                    clipCmd.Execute(id, m_DwfFileDesc.DisplayName);
                }
                else if (refType == m_DgnFileDesc.ReferenceType)
                {
                    ClipCmd clipCmd = new ClipCmd();
                    clipCmd.Execute(id, m_DgnFileDesc.DisplayName);
                }
                else if (refType == m_PdfFileDesc.ReferenceType)
                {
                    ClipCmd clipCmd = new ClipCmd();
                    clipCmd.Execute(id, m_PdfFileDesc.DisplayName);
                }
                else if (refType == m_IsmFileDesc.ReferenceType)
                {
                    AttachUtil.ImageClip(id);
                }
                else if (refType == m_BlkFileDesc.ReferenceType)
                {
                    Editor ed = A.DocumentManager.MdiActiveDocument.Editor;
                    ed.SetImpliedSelection(new ObjectId[] { id });
                    AttachUtil.XClip();
                }
                else if (refType == m_VportFileDesc.ReferenceType)
                {
                    Editor ed = A.DocumentManager.MdiActiveDocument.Editor;
                    ed.SetImpliedSelection(new ObjectId[] { id });
                    AttachUtil.VPClip();
                }
                else
                {
                    // Any other accepted object is a clip boundary of a non-rectangular viewport.
                    // The boundary itself is selected before VPClip runs. If the owner turns out
                    // not to be a Viewport, nothing happens.
                    ObjectId vpId = D.LayoutManager.Current.GetNonRectangularViewportIdFromClipId(id);
                    if (vpId != ObjectId.Null) 
                    {
                        Type driverType = null;
                        using (Transaction tr = A.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
                        {
                            driverType = tr.GetObject(vpId, OpenMode.ForRead).GetType();
                            tr.Commit();
                        }
                        if (driverType == m_VportFileDesc.ReferenceType)
                        {
                            Editor ed = A.DocumentManager.MdiActiveDocument.Editor;
                            ed.SetImpliedSelection(new ObjectId[] { id });
                            AttachUtil.VPClip();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// PDFADJUST and -PDFADJUST share the command-line adjust sequence for PDF references.
        /// </summary>
        [CommandMethod("AcUnderlayCommands", "-PDFADJUST", "-PDFADJUST",
            CommandFlags.Modal | CommandFlags.UsePickSet,
            "PDFADJUSTCMDLINE")]
        [CommandMethod("AcUnderlayCommands", "PDFADJUST", "PDFADJUST",
            CommandFlags.Modal | CommandFlags.UsePickSet,
            "PDFADJUSTCMDLINE")]
        [FileExistsCondition("AcPDFInterop.dll")]
        public static void PdfAdjustCmdLine()
        {
            AdjustCmdLn( m_PdfFileDesc.DisplayName, m_PdfFileDesc.ReferenceType );
        }

        /// <summary>
        /// Generic adjust. GetAdjustAllSelection guarantees that every picked object shares one
        /// runtime type, so the first object's type decides the route for all of them. DWF, DGN and
        /// PDF go to the shared adjust prompts, and raster images go to ImageAdjust. A type
        /// matching none of these branches leads to no action.
        /// </summary>
        [CommandMethod("AcUnderlayCommands", "ADJUST", "ADJUST",
            CommandFlags.Modal | CommandFlags.UsePickSet,
            "ADJUSTCMDLINE")]
        public static void AdjustCmdLine()
        {
            D.ObjectId[] ids = GetAdjustAllSelection();

            // An empty result, or the single ObjectId.Null from a cancelled selection, ends the
            // command.
            if (ids.Length == 0)
            {
                return;
            }

            if (ids.Length == 1 && ids[0] == D.ObjectId.Null)
            {
                return;
            }

            Type refType = null;
            using (Transaction tr = A.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
            {
                refType = tr.GetObject(ids[0], OpenMode.ForRead).GetType();
                tr.Commit();
            }

            if (refType == m_DwfFileDesc.ReferenceType)
            {
                AdjustCmdLn(ids, m_DwfFileDesc.DisplayName, m_DwfFileDesc.ReferenceType);
            }
            else if (refType == m_DgnFileDesc.ReferenceType)
            {
                AdjustCmdLn(ids, m_DgnFileDesc.DisplayName, m_DgnFileDesc.ReferenceType);
            }
            else if (refType == m_PdfFileDesc.ReferenceType)
            {
                AdjustCmdLn(ids, m_PdfFileDesc.DisplayName, m_PdfFileDesc.ReferenceType);
            }
            else if (refType == m_IsmFileDesc.ReferenceType)
            {
                AttachUtil.ImageAdjust(ids);
            }
        }

        /// <summary>
        /// Shows layers for one selected PDF underlay, doing nothing when the selection is
        /// cancelled.
        /// </summary>
        [CommandMethod("AcUnderlayCommands", "PDFLAYERS", "PDFLAYERS",
            CommandFlags.Modal | CommandFlags.UsePickSet,
            "PDFLAYERS")]
        [FileExistsCondition("AcPDFInterop.dll")]
        public static void PdfLayers()
        {
            D.ObjectId id = GetLayersSelection(m_PdfFileDesc.ReferenceType)[0];
            if (id != D.ObjectId.Null)
            {
                LayersCmd layersCmd = new LayersCmd();
                layersCmd.Execute(id, ValidateFileType.FileType.ekPdf);
            }
        }

        #endregion
    }
}
