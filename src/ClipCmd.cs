/*
 * Runs an interactive clip edit on one underlay reference. Execute opens the reference for write
 * inside a transaction, highlights it, and asks for ON, OFF, DELETE or NEW. ON, OFF and DELETE
 * only change the clip flag or the boundary. NEW drives a ClipJig through repeated Drag calls
 * until a rectangle, a polygon or a picked polyline gives the boundary. Every helper works on the
 * reference kept in a field, so they may only run while Execute's transaction is open. If a new
 * boundary is abandoned, the clip and invert flags the reference had before are put back.
 */
using System;
using System.Text;
using System.Globalization;

using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Underlay
{
    class ClipCmd
    {
        UnderlayReference m_Ref;
        /// <summary>
        /// The editor is captured when the object is built, so it belongs to whichever document was
        /// active at construction, not necessarily at Execute.
        /// </summary>
        Editor m_ed = Application.DocumentManager.MdiActiveDocument.Editor;
        string m_underlayTypeName;

        public ClipCmd()
        {
        }

        /// <summary>
        /// underlayTypeName is only used to fill the placeholder in the main prompt. Only AutoCAD
        /// runtime exceptions are caught here; other exception types pass to the caller.
        /// </summary>
        public void Execute(ObjectId id, String underlayTypeName)
        {
            m_underlayTypeName = underlayTypeName;

            using (Transaction trans = Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
            {
                try
                {
                   m_Ref = (UnderlayReference)trans.GetObject(id, OpenMode.ForWrite);
                    if (m_Ref != null)
                    {
                        // The highlight lasts for the whole prompt session, and the finally block
                        // removes it even when a prompt or edit throws.
                        m_Ref.Highlight();
                        try
                        {
                            ShowMainPrompt();
                        }
                        finally
                        {
                            m_Ref.Unhighlight();
                        }
                    }
                    // This is also reached when the user cancels the main prompt, in which case an
                    // unchanged object is committed.
                    trans.Commit();
                }
                catch (Autodesk.AutoCAD.Runtime.Exception e)
                {
                    // nothing is committed: the underlay stays as it was
                    m_ed.WriteMessage("\n" + e.Message + "\n");
                }
            }
        }

        void ShowMainPrompt()
        {
            // The keyword list must match the case labels below. NEW is the default, so pressing
            // Enter starts drawing a new boundary.
            PromptKeywordOptions pkOpts = new PromptKeywordOptions("\n" + string.Format(CultureInfo.CurrentCulture, LocalResources.GetString("IDS_CLIP_MAINPROMPT"), m_underlayTypeName), "ON OFF DELETE NEW");
            pkOpts.Keywords.Default = "NEW";
            PromptResult pr = m_ed.GetKeywords(pkOpts);
            // A cancel or any other non-OK status leaves the reference as it is.
            if (pr.Status == PromptStatus.OK)
            {
                switch (pr.StringResult)
                {
                    case "ON":
                        SetClipBoundary(true);
                        break;
                    case "OFF":
                        SetClipBoundary(false);
                        break;
                    case "DELETE":
                        DeleteBoundary();
                        break;
                    case "NEW":
                        CreateNewBoundary();
                        break;
                }
            }
        }

        void DeleteBoundary()
        {
            // The boundary is cleared first and clipping is then switched off, so the full
            // underlay shows afterwards.
            m_Ref.SetClipBoundary(null);
            m_Ref.IsClipped = false;
        }

        /// <summary>
        /// Only the flag changes; any stored boundary is kept as it was.
        /// </summary>
        void SetClipBoundary(bool bBoundaryOn)
        {
            // Now toggle the clipping boundary
            m_Ref.IsClipped = bBoundaryOn;
        }

        /// <summary>
        /// Returns true only for YES, which is also the Enter default. NO, cancel or any other
        /// status returns false, and CreateNewBoundary then leaves without changes.
        /// </summary>
        bool QueryDeleteOldBoundary()
        {
            PromptKeywordOptions pkOpts = new PromptKeywordOptions("\n" + LocalResources.GetString("IDS_CLIP_DELETEOLDBOUNDARY"), "YES NO");
            pkOpts.Keywords.Default = "YES";
            PromptResult pr = m_ed.GetKeywords(pkOpts);
            if (pr.Status == PromptStatus.OK)
            {
                switch (pr.StringResult)
                {
                    case "YES":
                        return true;
                    case "NO":
                        return false;
                }
            }
            return false;
        }

        void CreateNewBoundary()
        {
            // An existing boundary is replaced only after the user agrees.
            if (m_Ref.GetClipBoundary().Length != 0)
            {
                if (!QueryDeleteOldBoundary())
                    return;
            }

            // Kept so that every abandoned exit below can restore the reference's earlier look.
            bool bStartedClip = m_Ref.IsClipped;
            bool bStartedInverted = m_Ref.IsClipInverted;

            // Clipping and inversion are switched off so the whole underlay is shown while points
            // are picked. The reference is downgraded to read for Draw and upgraded again so that
            // the later edits remain possible.
            m_Ref.IsClipped = false;
            m_Ref.IsClipInverted = false;

            m_Ref.DowngradeOpen();
            m_Ref.Draw();
            m_Ref.UpgradeOpen();

            // The definition is read through the top transaction, which is the one opened in
            // Execute.
            UnderlayDefinition def = (UnderlayDefinition)m_Ref.Database.TransactionManager.TopTransaction.GetObject(m_Ref.DefinitionId, OpenMode.ForRead);

            // Without a loaded definition there are no extents to bound the jig, so the flags are
            // restored and nothing else changes.
            if (def == null || !def.Loaded)
            {
                m_Ref.IsClipped = bStartedClip;
                m_Ref.IsClipInverted = bStartedInverted;
                return;
            }


            // The definition's extents bound the area where the jig lets points fall, in the
            // reference's own 2D space.
            Extents2d ext = def.UnderlayItem.Extents;

            ClipJig jig = new ClipJig(
                new Plane(m_Ref.Position, m_Ref.Normal),
                m_Ref.Transform,
                ext.MinPoint,
                ext.MaxPoint
                );

            jig.PromptState = ClipJigState.FirstPoint;
            DispModeMessage();


            PromptResult pr = null;
            // Each Drag runs the jig's Sampler, which may change PromptState itself on a keyword.
            // The branches below react to the state left behind. A cancel or error leaves the loop
            // with the state not Done.
            do
            {
                pr = m_ed.Drag(jig);
                if (pr.Status == PromptStatus.Cancel || pr.Status == PromptStatus.Error)
                {
                    break;
                }

                // A point picked at the first prompt uses the default rectangle mode: it becomes
                // the first corner, and the next Drag asks for the opposite one.
                if (jig.PromptState == ClipJigState.FirstPoint)
                {
                    jig.PromptState = ClipJigState.Rectangle2nd;
                    jig.AddPoint(jig.LastPoint);
                }

                else if (jig.PromptState == ClipJigState.Rectangle2nd)
                {
                    // Two opposite corners, for example (0,0) and (10,5), form the rectangular
                    // boundary, and the loop ends.
                    jig.AddPoint(jig.LastPoint);
                    jig.PromptState = ClipJigState.Done;
                }

                else if (jig.PromptState == ClipJigState.Polyline)
                {
                    // The user is asked again until a picked polyline produces a boundary or no
                    // polyline is picked. Here the boundary is written to the reference by
                    // GenerateClipBoundaryFromPline instead of being gathered in the jig.
                    ObjectId id = SelectPolyline();
                    while(id != ObjectId.Null)
                    {
                        try
                        {
                            m_Ref.GenerateClipBoundaryFromPline(id);
                        }
                        catch (Autodesk.AutoCAD.Runtime.Exception er)
                        {
                            // SelfIntersecting and BadLayer each print their own message. Any
                            // other error status prints nothing. In every case the user is asked
                            // for another polyline.
                            switch(er.ErrorStatus)
                            {
                                case ErrorStatus.SelfIntersecting:
                                    m_ed.WriteMessage("\n" + LocalResources.GetString("ERR_SELFINTERSECTING") + "\n");
                                    break;

                                case ErrorStatus.BadLayer:
                                    m_ed.WriteMessage("\n" + LocalResources.GetString("ERR_INVALIDCLIPBOUNDARY") + "\n");

                                    break;
                            }
                            id = SelectPolyline();
                            continue;
                        }
                        break;
                    }
                    if (id == ObjectId.Null)
                        break;      // no polyline picked
                    jig.PromptState = ClipJigState.Done;
                }

                else if (jig.PromptState == ClipJigState.Invert)
                {
                    // The invert flag toggles at once, and the user returns to the first prompt
                    // with the new mode shown.
                    m_Ref.IsClipInverted = !m_Ref.IsClipInverted;
                    jig.PromptState = ClipJigState.FirstPoint;
                    DispModeMessage();
                }

                else if (pr.Status != PromptStatus.Keyword && pr.Status != PromptStatus.None && jig.PromptState != ClipJigState.Done)
                {
                    jig.AddPoint(jig.LastPoint);

                    if (jig.PromptState == ClipJigState.Rectangle)
                        jig.PromptState = ClipJigState.Rectangle2nd;
                }
            }
            while (jig.PromptState != ClipJigState.Done);


            // left before the boundary was done: cancel, error or no polyline picked
            if (jig.PromptState != ClipJigState.Done)
            {
                // The flags saved at the start are restored, so an abandoned boundary leaves the
                // display as it was before.
                m_Ref.IsClipped = bStartedClip;
                m_Ref.IsClipInverted = bStartedInverted;
            }
            else
            {
                // The points gathered by the jig are applied, and clipping switched on, only while
                // the clip flag is still off at this point. If the points are rejected, a message
                // is shown and clipping stays off.
                if (!m_Ref.IsClipped)
                {
                    try
                    {
                        m_Ref.SetClipBoundary(jig.Points);
                        m_Ref.IsClipped = true;
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception e)
                    {
                        m_ed.WriteMessage("\n" + LocalResources.GetString("ERR_INVALIDCLIPBOUNDARY"));
                    }
                }
            }
        }


        void DispModeMessage()
        {
            // The current mode is printed from the invert flag, followed by the list of boundary
            // options.
            if (m_Ref.IsClipInverted)
                m_ed.WriteMessage(LocalResources.GetString("IDS_CLIP_INSIDEMODE") + "\n");
            else
                m_ed.WriteMessage(LocalResources.GetString("IDS_CLIP_OUTSIDEMODE") + "\n");
            m_ed.WriteMessage(LocalResources.GetString("IDS_CLIP_BOUNDARYOPTIONS") + "\n");
        }


        /// <summary>
        /// The user is asked again for as long as the picked entity's class is neither Polyline nor
        /// Polyline2d. Because classes are compared exactly, any other class is refused. A cancel
        /// or any other non-OK status returns ObjectId.Null.
        /// </summary>
        ObjectId SelectPolyline()
        {
            PromptEntityOptions peo = new PromptEntityOptions(LocalResources.GetString("IDS_CLIP_SELECTPOLY"));

            PromptEntityResult peRes = null;

            while ((peRes = m_ed.GetEntity(peo)).Status == PromptStatus.OK &&
                ((peRes.ObjectId.ObjectClass != RXObject.GetClass(typeof(Polyline))) &&
                 (peRes.ObjectId.ObjectClass != RXObject.GetClass(typeof(Polyline2d)))))
            {
                m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_CLIP_NOT_POLYLINE") + "\n");
            }

            if (peRes.Status == PromptStatus.OK)
                return (peRes.ObjectId);

            return ObjectId.Null;
        }

    } // class

} // namespace
