/*
 * Gathers clip-boundary points in the underlay's own 2D space while showing a rubber-band preview.
 * ClipCmd sets PromptState and calls Drag repeatedly. Sampler prompts according to the state,
 * switches the state on some keywords, and maps each cursor point onto the underlay plane, clamped
 * to the extents, storing it as LastPoint. The caller decides when LastPoint is committed through
 * AddPoint. WorldDraw transforms the committed points back to world space to draw the preview, and
 * Points hands the committed list back as an array.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;


using Autodesk.AutoCAD.GraphicsInterface;

namespace Autodesk.AutoCAD.Underlay
{

    class ClipJig : DrawJig
    {
        /// <summary>
        /// The current step, read and changed both by this jig's Sampler and by the calling
        /// command.
        /// </summary>
        ClipJigState        m_state;
        /// <summary>
        /// Committed vertices, stored as boxed Point2d values in underlay space.
        /// </summary>
        ArrayList           m_points = new ArrayList();
        /// <summary>
        /// The latest sampled cursor point, already clamped, not yet committed.
        /// </summary>
        Point2d             m_curPoint = Point2d.Origin;

        Plane               m_plane;
        /// <summary>
        /// The four corners of the underlay extents; LR and UL are derived in the constructor.
        /// </summary>
        Point2d             m_LL;
        Point2d             m_LR;
        Point2d             m_UR;
        Point2d             m_UL;
        /// <summary>
        /// Maps underlay space to world space; m_invXform maps world space back.
        /// </summary>
        Matrix3d            m_xform;
        Matrix3d            m_invXform;

        /// <summary>
        /// lowerLeftCorner is taken to have the smaller X and Y. For example, LL (0,0) and UR
        /// (10,5) give UL (0,5) and LR (10,0).
        /// </summary>
        public ClipJig(Plane plane, Matrix3d xform, Point2d lowerLeftCorner, Point2d upperRightCorner)
        {
            m_plane = plane;
            m_xform = xform;
            m_invXform = xform.Inverse();
            m_LL = lowerLeftCorner;
            m_UR = upperRightCorner;
            m_UL = new Point2d(m_LL.X, m_UR.Y);
            m_LR = new Point2d(m_UR.X, m_LL.Y);
        }

        private Point2d Get2dPoint(Point3d pt)
        {
            // The point is first projected perpendicularly onto the underlay plane, then taken
            // into underlay space, and its Z is dropped.
            pt = pt.OrthoProject(m_plane).TransformBy(m_invXform);

            return new Point2d(pt.X, pt.Y);
         }

        public void AddPoint(Point2d pt)
        {
            m_points.Add(pt);
        }


        public Point2d LastPoint
        {
            get { return m_curPoint; }
            set { m_curPoint = value; }   
        }
        
    	public ClipJigState PromptState 
        { 
            get
            {
                return m_state;
            }
            set
            {
                m_state = value;
            }
    
        }

        /// <summary>
        /// Each call copies into a new array, so callers cannot alter the jig's list. WorldDraw
        /// calls this several times per redraw.
        /// </summary>
        public Point2d[] Points
        {
            get
            {
                Point2d[] retPts = new Point2d[m_points.Count];
                m_points.CopyTo(retPts, 0);
                return retPts;
            }
        }

        /// <summary>
        /// Clamps to the extents. With LL (0,0) and UR (10,5): (4,2) is kept, (-3,8) snaps to the
        /// corner (0,5), and (12,3) snaps to the edge at (10,3). The corner tests come before the
        /// edge tests, so diagonal outside points land on a corner.
        /// </summary>
        Point2d GetPoint(Point3d Pt3d)
        {
            Point2d pt2d = Get2dPoint(Pt3d);

            if (pt2d.X >= m_LL.X && pt2d.X <= m_UR.X &&
                pt2d.Y >= m_LL.Y && pt2d.Y <= m_UR.Y)
                return pt2d;

            if (pt2d.Y >= m_UL.Y && pt2d.X <= m_UL.X)
                return m_UL;

            if (pt2d.Y >= m_UR.Y && pt2d.X >= m_UR.X)
                return m_UR;

            if (pt2d.Y <= m_LL.Y && pt2d.X <= m_LL.X)
                return m_LL;

            if (pt2d.Y <= m_LR.Y && pt2d.X >= m_LR.X)
                return m_LR;


            if (pt2d.X <= m_LL.X)
                return new Point2d(m_LL.X, pt2d.Y);

            if (pt2d.Y >= m_UR.Y)
                return new Point2d(pt2d.X, m_UR.Y);

            if (pt2d.X >= m_UR.X)
                return new Point2d(m_UR.X, pt2d.Y);

            if (pt2d.Y <= m_LL.Y)
                return new Point2d(pt2d.X, m_LL.Y);

            return Autodesk.AutoCAD.Geometry.Point2d.Origin;

        }


        /// <summary>
        /// In polygon mode the preview draws the committed points, then the cursor, and then closes
        /// back to the first point once there are two committed points. In the second rectangle
        /// step it draws four corners from the first corner and the cursor; first (0,0) and cursor
        /// (10,5) give (0,0), (10,0), (10,5), (0,5). Other states draw nothing.
        /// </summary>
        protected override bool WorldDraw(Autodesk.AutoCAD.GraphicsInterface.WorldDraw draw)
        {
            Point2d pt;
            switch (m_state)
            {
                case ClipJigState.Polygon:
                    if (Points.Length > 0)
                    {
                        Point3dCollection pts = new Point3dCollection();
                        foreach (Point2d curPt in this.Points)
                        {
                            // Underlay points get Z 0 and are taken to world space before drawing.
                            pts.Add(new Point3d(curPt.X, curPt.Y, 0.0).TransformBy(m_xform));
                        }
                        pts.Add(new Point3d(this.LastPoint.X, this.LastPoint.Y, 0.0).TransformBy(m_xform));
                        if (Points.Length >= 2)
                            pts.Add(new Point3d(Points[0].X, Points[0].Y, 0.0).TransformBy(m_xform));
                        draw.Geometry.Polyline(pts, m_plane.Normal, 0);
                    }
                    break;

                case ClipJigState.Rectangle2nd:
                    if (m_points.Count == 1)
                    {
                        Point3dCollection pts = new Point3dCollection();
                        pt = (Point2d)m_points[0];
                        Point2d curPt = this.LastPoint;
                        pts.Add(new Point3d(pt.X, pt.Y, 0.0).TransformBy(m_xform));
                        pts.Add(new Point3d(curPt.X, pt.Y, 0.0).TransformBy(m_xform));
                        pts.Add(new Point3d(curPt.X, curPt.Y, 0.0).TransformBy(m_xform));
                        pts.Add(new Point3d(pt.X, curPt.Y, 0.0).TransformBy(m_xform));
                        draw.Geometry.Polygon(pts);
                    }
                    break;
            }
            return (true);
        }


        /// <summary>
        /// Each state sets up its own prompt. Any OK point is clamped by GetPoint into LastPoint,
        /// whatever the state.
        /// </summary>
        protected override SamplerStatus Sampler(Autodesk.AutoCAD.EditorInput.JigPrompts prompts)
        {
            JigPromptPointOptions jigOpts = null;
            PromptPointResult ppr = null;

            SamplerStatus sampleStatus = SamplerStatus.NoChange;

            switch (m_state)
            {
                case ClipJigState.FirstPoint:
                    // A keyword or an empty response both go through the switch below. The state
                    // change is seen by ClipCmd once Drag returns, and it is also what makes
                    // WorldDraw start showing the preview.
                    jigOpts = new JigPromptPointOptions("\n" + LocalResources.GetString("IDS_CLIP_POLYGONORRECTANGLE"), "SELECTPLINE POLYGONAL RECTANGULAR INVERT");
                    jigOpts.Keywords.Default = "RECTANGULAR";
                    jigOpts.UserInputControls |= UserInputControls.NullResponseAccepted | UserInputControls.AnyBlankTerminatesInput;
                    ppr = prompts.AcquirePoint(jigOpts);
                    if (ppr.Status == PromptStatus.Keyword || ppr.Status == PromptStatus.None)
                    {
                        switch (ppr.StringResult)
                        {
                            case "POLYGONAL":
                                PromptState = ClipJigState.Polygon;
                                break;

                            case "SELECTPLINE":
                                PromptState = ClipJigState.Polyline;
                                break;
         
                            case "INVERT":
                                PromptState = ClipJigState.Invert;
                                break;

                            case "RECTANGULAR":
                                PromptState = ClipJigState.Rectangle;
                                break;
                        }
                    }
                    break;

                case ClipJigState.Polygon:
                    if (m_points.Count == 0)
                    {
                        jigOpts = new JigPromptPointOptions("\n" + LocalResources.GetString("IDS_CLIP_POLYGONFIRSTPROMPT"));
                        jigOpts.UserInputControls |= UserInputControls.NullResponseAccepted | UserInputControls.AnyBlankTerminatesInput;
                        ppr = prompts.AcquirePoint(jigOpts);
                        if (ppr.Status == PromptStatus.OK)
                        {
                            LastPoint = GetPoint(ppr.Value);
                        }
                    }
                    else if (m_points.Count < 3)
                    {
                        jigOpts = new JigPromptPointOptions("\n" + LocalResources.GetString("IDS_CLIP_POLYGONNEXTPROMPT"), "UNDO");
                        jigOpts.UserInputControls |= UserInputControls.NullResponseAccepted | UserInputControls.AnyBlankTerminatesInput | UserInputControls.GovernedByOrthoMode;
                        ppr = prompts.AcquirePoint(jigOpts);
                        if (ppr.Status == PromptStatus.Keyword)
                        {
                            if(ppr.StringResult == "UNDO")
                                m_points.RemoveAt(m_points.Count - 1);
                        }
                        else if(ppr.Status == PromptStatus.None)
                        {
                            Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n" + LocalResources.GetString("ERR_CLIP_NONE"));
                        }
                    }
                    else
                    {
                        // From three vertices on, CLOSE or Enter marks the jig Done, and the
                        // vertices already committed form the boundary.
                        jigOpts = new JigPromptPointOptions("\n" + LocalResources.GetString("IDS_CLIP_POLYGONLASTPROMPT"), "CLOSE UNDO");
                        jigOpts.UserInputControls |= UserInputControls.NullResponseAccepted | UserInputControls.AnyBlankTerminatesInput | UserInputControls.GovernedByOrthoMode;
                        ppr = prompts.AcquirePoint(jigOpts);
                        if (ppr.Status == PromptStatus.Keyword)
                        {
                            switch (ppr.StringResult)
                            {
                                case "UNDO":
                                    m_points.RemoveAt(m_points.Count - 1);
                                    break;

                                case "CLOSE":
                                    this.PromptState = ClipJigState.Done;
                                    break;
                            }
                        }
                        else if (ppr.Status == PromptStatus.None)
                        {
                            this.PromptState = ClipJigState.Done;
                        }
                    }
                    break;

                case ClipJigState.Rectangle:
                    // Only the first corner is asked for here; ClipCmd commits it and moves the
                    // jig to the second rectangle step.
                    if (m_points.Count == 0)
                    {
                        jigOpts = new JigPromptPointOptions("\n" + LocalResources.GetString("IDS_CLIP_RECTANGLEFIRSTPROMPT"));
                        jigOpts.UserInputControls |= UserInputControls.NullResponseAccepted | UserInputControls.AnyBlankTerminatesInput;
                        ppr = prompts.AcquirePoint(jigOpts);
                    }
                    break;

                case ClipJigState.Rectangle2nd:
                    if (m_points.Count == 1)
                    {
                        jigOpts = new JigPromptPointOptions("\n" + LocalResources.GetString("IDS_CLIP_RECTANGLE2NDPROMPT"));
                        jigOpts.UserInputControls |= UserInputControls.NullResponseAccepted | UserInputControls.AnyBlankTerminatesInput;
                        ppr = prompts.AcquirePoint(jigOpts);
                    }
                    break;

                case ClipJigState.Polyline:
                    // Just getting out of the UI loop here.
                    break;

                case ClipJigState.Invert:
                    // Just getting out of the UI loop here.
                    break;
            }

            if (ppr.Status == PromptStatus.OK)
            {
                //We will sample the input and return a sampler status of "NoChange"
                //if we do not get a new point from the user.
                Point2d curPt = GetPoint(ppr.Value);
                // The comparison uses the clamped point. Cursor moves that stay outside near one
                // corner therefore snap to the same point and cause no redraw.
                if (LastPoint != curPt)
                {
                    LastPoint = curPt;
                    sampleStatus = SamplerStatus.OK;
                }
                else
                    sampleStatus = SamplerStatus.NoChange;
            }
            //We will return the status of the sampler operation
            return sampleStatus;
        }
    }

}
