/*
 * Tests for the clip commands on PDF, DWF and DGN underlays and for handing other clip targets to
 * the host. Each test attaches an underlay with typed answers, then runs a clip command with a
 * selection (often L) and an option, and reads back the stored boundary. The boundary is checked
 * in the underlay's own coordinates, not the drawing's.
 */
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace ZalneRia.Tests
{
    public class ClipTests
    {
        // A letter page (8.5 x 11 inches) attached at 10,10 with scale 2.
        static string[] AttachPdf(string at = "10,10", string scale = "2") =>
            new[] { "-PDFATTACH", SampleFiles.Pdf("clip.pdf", 1), "1", at, scale, "0" };

        /// <summary>
        /// Single throws unless exactly one PDF reference exists.
        /// </summary>
        static PdfReference Pdf => Session.Entities<PdfReference>().Single();

        static void AssertBoundary(UnderlayReference uref, params double[] xy)
        {
            // The count is checked before the points, so a rectangle is expected as its two
            // corners.
            Point2d[] b = uref.GetClipBoundary();
            Assert.Equal(xy.Length / 2, b.Length);
            for (int i = 0; i < b.Length; i++)
                Assert.Equal(new Point2d(xy[2 * i], xy[2 * i + 1]), b[i]);
        }

        [Fact]
        public void PdfClipNewRectangleKeepsTheBoundaryInTheUnderlaysOwnCoordinates()
        {
            // The world corners 12,12 and 20,20, less the insertion point 10,10 and divided by
            // scale 2, give 1,1 and 5,5.
            Session.Run(AttachPdf().Concat(new[] { "PDFCLIP", "L", "NEW", "12,12", "20,20" }).ToArray());

            AssertBoundary(Pdf, 1, 1, 5, 5);
            Assert.True(Pdf.IsClipped);
        }

        [Fact]
        public void PdfClipOffAndOnToggleTheBoundaryAndDeleteRemovesIt()
        {
            // An empty answer at the option prompt leads straight to the corners, as NEW does. OFF
            // then clears the flag but keeps the points.
            Session.Run(AttachPdf().Concat(new[] { "PDFCLIP", "L", "", "12,12", "20,20", "PDFCLIP", "L", "OFF" }).ToArray());
            Assert.False(Pdf.IsClipped);
            AssertBoundary(Pdf, 1, 1, 5, 5);

            Session.Continue("PDFCLIP", "L", "ON");
            Assert.True(Pdf.IsClipped);

            // DELETE clears both the flag and the points.
            Session.Continue("PDFCLIP", "L", "DELETE");
            Assert.False(Pdf.IsClipped);
            Assert.Empty(Pdf.GetClipBoundary());
        }

        [Fact]
        public void DwfClipClampsACornerBeyondTheSheetToItsExtents()
        {
            string dwf = SampleFiles.Dwf("clip.dwf", "<manifest><Section title=\"Plan\" width=\"17\" height=\"11\"/></manifest>");

            // A 17 by 11 sheet at scale 1 from 0,0: the corner 30,-5 is clamped to 17,0, while
            // 1,1, which lies inside, stays as it is.
            Session.Run("-DWFATTACH", dwf, "0,0", "1", "0", "DWFCLIP", "L", "NEW", "RECTANGULAR", "1,1", "30,-5");

            AssertBoundary(Session.Entities<DwfReference>().Single(), 1, 1, 17, 0);
        }

        [Fact]
        public void ClipPolygonalTakesItsPointsWithUndoAndClose()
        {
            // After 1,1 and 3,1, UNDO drops 3,1 and 4,1 is added. The empty answer with only two
            // points gives the three-point message, and 4,4 then CLOSE finish the triangle 1,1,
            // 4,1, 4,4.
            string output = Session.Run(AttachPdf("0,0", "1").Concat(new[]
                { "CLIP", "L", "NEW", "POLYGONAL", "1,1", "3,1", "UNDO", "4,1", "", "4,4", "CLOSE" }).ToArray());

            Assert.Contains("A polygonal boundary needs at least three points.", output);
            AssertBoundary(Pdf, 1, 1, 4, 1, 4, 4);
            Assert.True(Pdf.IsClipped);
        }

        [Fact]
        public void DgnClipSelectPlineRefusesWhatIsNoPolylineAndASelfIntersectingOne()
        {
            // The first polyline, 1,1 3,3 3,1 1,3, crosses itself; the second is the square from
            // 1,1 to 3,3.
            Session.Run("-DGNATTACH", SampleFiles.Dgn("clip.dgn"), "0,0", "1", "0",
                        "PLINE", "1,1", "3,3", "3,1", "1,3", "", "PLINE", "1,1", "3,1", "3,3", "1,3", "");
            DgnReference dgn = Session.Entities<DgnReference>().Single();
            string[] plines = Session.Entities<Polyline>().Select(p => p.Handle.ToString()).ToArray();

            // The DGN itself is offered first and refused as no polyline, then the crossing
            // polyline is refused, then the square is taken.
            string output = Session.Continue("DGNCLIP", dgn.Handle.ToString(), "NEW", "SELECTPLINE",
                                             dgn.Handle.ToString(), plines[0], plines[1]);

            Assert.Contains("The object selected is not a polyline.", output);
            Assert.Contains("The clipping boundary must not intersect itself.", output);
            // The reference is read again after the command, and its boundary is taken back to
            // world coordinates through Transform and rounded to 9 decimals to compare with the
            // square.
            dgn = Session.Entities<DgnReference>().Single();
            Assert.True(dgn.IsClipped);
            Point3d[] world = dgn.GetClipBoundary().Select(p => new Point3d(p.X, p.Y, 0).TransformBy(dgn.Transform)).ToArray();
            Assert.Equal(new[] { new Point3d(1, 1, 0), new Point3d(3, 1, 0), new Point3d(3, 3, 0), new Point3d(1, 3, 0) },
                         world.Select(p => new Point3d(System.Math.Round(p.X, 9), System.Math.Round(p.Y, 9), 0)));
        }

        [Fact]
        public void NewAsksWhetherToDeleteTheOldBoundaryAndInvertSwitchesTheMode()
        {
            // The second NEW answers NO to deleting the old boundary, which leaves 1,1 to 2,2 in
            // place.
            Session.Run(AttachPdf("0,0", "1").Concat(new[] { "PDFCLIP", "L", "NEW", "1,1", "2,2", "PDFCLIP", "L", "NEW", "NO", "3,3", "4,4" }).ToArray());
            AssertBoundary(Pdf, 1, 1, 2, 2);

            // YES replaces the boundary, and INVERT given before the corners switches to the
            // inverted mode.
            Session.Continue("PDFCLIP", "L", "NEW", "YES", "INVERT", "3,3", "4,4");
            AssertBoundary(Pdf, 3, 3, 4, 4);
            Assert.True(Pdf.IsClipInverted);
        }

        [Fact]
        public void EscapeDuringNewPutsBackTheClipState()
        {
            Session.Run(AttachPdf("0,0", "1").Concat(new[] { "PDFCLIP", "L", "NEW", "1,1", "2,2" }).ToArray());

            // Escape after the first corner of an inverted replacement must bring back the old
            // boundary, the clip flag and the non-inverted mode.
            Session.Continue("PDFCLIP", "L", "NEW", "YES", "INVERT", "3,3", "*Cancel*");

            Assert.True(Pdf.IsClipped);
            Assert.False(Pdf.IsClipInverted);
            AssertBoundary(Pdf, 1, 1, 2, 2);
        }

        [Fact]
        public void ClipOnAnImageAnXrefOrAViewportHandsOverToTheHost()
        {
            Session.Run("-ATTACH", SampleFiles.Write("clip.png", new byte[] { 1 }),
                        "-ATTACH", SampleFiles.Write("clip.dwg", System.Text.Encoding.ASCII.GetBytes("AC1032")));
            Database db = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // The viewport is added to the current space last, so L selects it.
                var viewport = new Viewport();
                ((BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite)).AppendEntity(viewport);
                tr.AddNewlyCreatedDBObject(viewport, true);
                tr.Commit();
            }
            string image = Session.Entities<RasterImage>().Single().Handle.ToString();
            string xref = Session.Entities<BlockReference>().Single().Handle.ToString();

            // Only the hand-over messages with each handle are checked.
            string output = Session.Continue("CLIP", image, "CLIP", xref, "CLIP", "L");

            Assert.Contains("IMAGECLIP command would run on " + image, output);
            Assert.Contains("XCLIP command would run on " + xref, output);
            Assert.Contains("VPCLIP command would run on " + Session.Entities<Viewport>().Single().Handle, output);
        }
    }
}
