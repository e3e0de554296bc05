/*
 * Tests for the attach commands in their dialog, typed and host-called forms, and for the rules on
 * cancelling, clashing names and refused files. Dialog tests register a handler with
 * OnAttachDialog before running the command, so the handler fills in the form when it shows; typed
 * tests pass every prompt answer in order. Results are read back from the drawing: references
 * through Session.Entities, and underlay definitions by scanning the named objects dictionary's
 * nested dictionaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Underlay;
using Xunit;

namespace ZalneRia.Tests
{
    public class AttachTests
    {
        /// <summary>
        /// Two sheets, only the first with a size; their order sets the order of the dialog's
        /// thumbnail list and of the typed ? listing.
        /// </summary>
        static readonly string TwoSheets = "<manifest><Section title=\"Plan\" width=\"17\" height=\"11\"/><Section title=\"Elevation\"/></manifest>";

        /// <summary>
        /// A small file with a .png name, used where the image path should go to the host.
        /// </summary>
        static string Png => SampleFiles.Write("pic.png", new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' });

        // Drives the attach dialog once it shows: nothing on-screen unless insertion, then set, then OK or Cancel.
        static void OnAttachDialog(Action<Form> set = null, bool insertion = false, bool ok = true)
        {
            Session.OnDialog("AttachUnderlayDialog", f =>
            {
                // With insertion left off, the position comes from the form's text boxes, as in
                // the tests that set textBoxXpos; with it on, the command prompts for a point for
                // each page.
                Session.Find<CheckBox>(f, "checkBoxSpecifyInsertionPt").Checked = insertion;
                Session.Find<CheckBox>(f, "checkBoxSpecifyScale").Checked = false;
                Session.Find<CheckBox>(f, "checkBoxSpecifyRotation").Checked = false;
                set?.Invoke(f);
                // Clicking the button closes the dialog, so set has to run before it.
                Session.Find<Button>(f, ok ? "btn_ok" : "btn_cancel").PerformClick();
            });
        }

        // The marks of the sheets in the dialog's thumbnail list.
        static bool[] Marks(Form f)
        {
            ListBox list = Session.Find<ListBox>(f, "sheetListBox");
            // SheetsSelectionStates is read by reflection; the tests write their marks into the
            // array it returns.
            return (bool[])list.GetType().GetProperty("SheetsSelectionStates").GetValue(list);
        }

        // The underlay definitions of the drawing, by key.
        static Dictionary<string, UnderlayDefinition> Definitions()
        {
            Database db = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var named = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                // Each entry of the named objects dictionary that is itself a dictionary is
                // opened, and only those of its entries whose object is an UnderlayDefinition are
                // kept. ToDictionary throws if two sub-dictionaries share a key.
                return named.Cast<DBDictionaryEntry>().Select(d => tr.GetObject(d.Value, OpenMode.ForRead)).OfType<DBDictionary>()
                    .SelectMany(d => d.Cast<DBDictionaryEntry>())
                    .Select(e => new { e.Key, Def = tr.GetObject(e.Value, OpenMode.ForRead) as UnderlayDefinition })
                    .Where(e => e.Def != null).ToDictionary(e => e.Key, e => e.Def);
            }
        }

        /// <summary>
        /// Single throws unless exactly one definition has the reference's DefinitionId.
        /// </summary>
        static UnderlayDefinition Def(UnderlayReference r) => Definitions().Values.Single(d => d.ObjectId == r.DefinitionId);

        // ---- the attach dialog's commands

        [Fact]
        public void AttachGivesAPngToTheHostAndAPdfToTheAttachDialog()
        {
            OnAttachDialog(f => Session.Find<TextBox>(f, "textBoxXpos").Text = "3");

            // Both attaches run in one session, but only the PDF goes through the dialog, where X
            // is set to 3.
            Session.Run("ATTACH", Png, "ATTACH", SampleFiles.Pdf("attach.pdf", 1));

            Assert.Single(Session.Entities<RasterImage>());
            Assert.Equal(3, Session.Entities<PdfReference>().Single().Position.X);
        }

        [Fact]
        public void PdfAttachPutsBothMarkedPagesWhereTheTypedPointsSay()
        {
            // Both pages of the two-page PDF are marked and insertion is asked for on the command
            // line, so one point is typed for each page, in page order.
            OnAttachDialog(f => Marks(f)[1] = Marks(f)[0] = true, insertion: true);

            Session.Run("PDFATTACH", SampleFiles.Pdf("two.pdf", 2), "10,10", "20,20");

            PdfReference[] refs = Session.Entities<PdfReference>();
            Assert.Equal(new[] { new Point3d(10, 10, 0), new Point3d(20, 20, 0) }, refs.Select(r => r.Position));
            // The item name of a PDF page is its number as text.
            Assert.Equal(new[] { "1", "2" }, refs.Select(r => Def(r).ItemName));
        }

        [Fact]
        public void DwfAttachAttachesTheSheetMarkedInTheDialogAtItsPoint()
        {
            OnAttachDialog(f =>
            {
                // The first sheet is unmarked and the second is marked, so only Elevation is
                // attached.
                Marks(f)[0] = false;
                Marks(f)[1] = true;
                Session.Find<TextBox>(f, "textBoxXpos").Text = "5";
            });

            Session.Run("DWFATTACH", SampleFiles.Dwf("two.dwf", TwoSheets));

            DwfReference dwf = Session.Entities<DwfReference>().Single();
            Assert.Equal("Elevation", Def(dwf).ItemName);
            Assert.Equal(5, dwf.Position.X);
        }

        [Fact]
        public void DgnAttachScaleFollowsTheMasterOrSubUnitsChosen()
        {
            // the stand-in's model is in meters (sub units millimeters); the drawing is in inches
            string masterScale = null, subScale = null;
            // The scale box is read before and after switching to sub units, which shows that the
            // dialog recomputes it from the unit chosen.
            OnAttachDialog(f =>
            {
                masterScale = Session.Find<TextBox>(f, "textBoxScale").Text;
                Session.Find<RadioButton>(f, "SubUnitsBtn").Checked = true;
                subScale = Session.Find<TextBox>(f, "textBoxScale").Text;
            });

            Session.Run("DGNATTACH", SampleFiles.Dgn("site.dgn"));

            DgnReference dgn = Session.Entities<DgnReference>().Single();
            // Meters to inches gives 1000 / 25.4, about 39.370; millimeters to inches gives 1 /
            // 25.4, about 0.0394. Each is checked to three decimals.
            Assert.Equal(1000 / 25.4, double.Parse(masterScale), 3);
            Assert.Equal(1 / 25.4, double.Parse(subScale), 3);
            Assert.Equal(1 / 25.4, dgn.ScaleFactors.X, 3);
            // The definition records that sub units were chosen.
            Assert.False(((DgnDefinition)Def(dgn)).UseMasterUnits);
        }

        // ---- the typed commands

        [Fact]
        public void TypedAttachAttachesAnUnderlayItselfAndHandsAPngToTheHost()
        {
            string dwf = SampleFiles.Dwf("one.dwf", "<manifest><Section title=\"Plan\"/></manifest>");

            // Typed -ATTACH answers are the path, point 4,2, scale 3 and rotation 0; the PNG takes
            // no further answers here.
            Session.Run("-ATTACH", dwf, "4,2", "3", "0", "-ATTACH", Png);

            DwfReference r = Session.Entities<DwfReference>().Single();
            Assert.Equal(new Point3d(4, 2, 0), r.Position);
            Assert.Equal(3, r.ScaleFactors.X);
            Assert.Single(Session.Entities<RasterImage>());
        }

        [Fact]
        public void TypedDwfAttachListsTheSheetsAndAsksAgainForAnUnknownName()
        {
            // Nope is refused, ? lists the sheet titles one per line in manifest order, and then
            // Elevation is taken. The rotation of 90 is stored in radians as pi / 2.
            string output = Session.Run("-DWFATTACH", SampleFiles.Dwf("two.dwf", TwoSheets), "Nope", "?", "Elevation", "5,5", "2", "90");

            Assert.Contains("No sheet named \"Nope\" was found.", output);
            Assert.Contains("\nPlan\nElevation\n", output);
            DwfReference dwf = Session.Entities<DwfReference>().Single();
            Assert.Equal("Elevation", Def(dwf).ItemName);
            Assert.Equal(new Point3d(5, 5, 0), dwf.Position);
            Assert.Equal(2, dwf.ScaleFactors.X);
            Assert.Equal(Math.PI / 2, dwf.Rotation, 6);
        }

        [Fact]
        public void TypedDgnAttachConvertsTheTypedScaleByTheModelsUnits()
        {
            // The typed scale of 1 is multiplied by the meters-to-inches factor, giving about
            // 39.370, and 45 degrees becomes pi / 4.
            Session.Run("-DGNATTACH", SampleFiles.Dgn("site.dgn"), "1,1", "1", "45");

            DgnReference dgn = Session.Entities<DgnReference>().Single();
            Assert.Equal(new Point3d(1, 1, 0), dgn.Position);
            Assert.Equal(1000 / 25.4, dgn.ScaleFactors.X, 3);
            Assert.Equal(Math.PI / 4, dgn.Rotation, 6);
        }

        // ---- the calls that the host makes

        [Theory]
        [InlineData("dwf")]
        [InlineData("dgn")]
        public void HostAttachCallDisablesTheFileControlsOnlyForAGivenFile(string type)
        {
            // The method group is cast so that the conditional expression has a delegate type.
            Func<string, PromptAttachResult> attach = type == "dwf" ? (Func<string, PromptAttachResult>)Commands.AttachDwf : Commands.AttachDgn;
            Func<string, string> sample = name => type == "dwf" ? SampleFiles.Dwf(name + ".dwf", "<manifest><Section title=\"Plan\"/></manifest>")
                                                  : SampleFiles.Dgn(name + ".dgn");
            var browse = new List<bool>();
            Session.Run();

            OnAttachDialog(f => browse.Add(Session.Find<Button>(f, "buttonBrowse").Enabled));
            // Given a path, the dialog opens with browse disabled. Given null, the command prompts
            // for the path, which the second argument to Call answers, and browse stays enabled.
            Session.Call(() => attach(sample("given")));
            OnAttachDialog(f => browse.Add(Session.Find<Button>(f, "buttonBrowse").Enabled));
            string output = Session.Call(() => attach(null), sample("asked"));

            Assert.Equal(new[] { false, true }, browse);
            Assert.Contains("Enter path of " + type.ToUpperInvariant() + " file to attach", output);
            // Each definition is keyed by its file name without the extension; the keys are sorted
            // so their order in the dictionary doesn't matter.
            Assert.Equal(new[] { "asked", "given" }, Definitions().Keys.OrderBy(k => k));
        }

        [Fact]
        public void HostImageAndXrefAttachHandTheFileToTheHost()
        {
            string dwg = SampleFiles.Write("xref.dwg", Encoding.ASCII.GetBytes("AC1032"));
            Session.Run();

            // Each call takes the path as its input and leaves the drawing with one raster image
            // or one block reference.
            Session.Call(Commands.ImageAttach, Png);
            Session.Call(Commands.XrefAttach, dwg);

            Assert.Single(Session.Entities<RasterImage>());
            Assert.Single(Session.Entities<BlockReference>());
        }

        // ---- the rules

        [Fact]
        public void CancelledAttachDialogKeepsNoDefinition()
        {
            // Cancel is clicked, so no definition may be left behind.
            OnAttachDialog(ok: false);

            Session.Run("PDFATTACH", SampleFiles.Pdf("two.pdf", 2));

            Assert.Empty(Definitions());
        }

        [Fact]
        public void CancelledJigKeepsNeitherPageNorDefinition()
        {
            OnAttachDialog(f => Marks(f)[1] = Marks(f)[0] = true, insertion: true);

            // The first page is placed at 10,10 and the second point is cancelled, yet neither the
            // placed page nor the definition may remain.
            Session.Run("PDFATTACH", SampleFiles.Pdf("two.pdf", 2), "10,10", "*Cancel*");

            Assert.Empty(Session.Entities<PdfReference>());
            Assert.Empty(Definitions());
        }

        [Fact]
        public void NameInUseOpensTheNewKeyDialog()
        {
            string pdf = SampleFiles.Pdf("two.pdf", 1);
            // A second file with the same name in a subfolder, so its default key clashes with the
            // first file's.
            string other = Path.Combine(Directory.CreateDirectory(Path.Combine(SampleFiles.Folder, "sub")).FullName, "two.pdf");
            File.Copy(pdf, other, true);
            OnAttachDialog();
            Session.Run("PDFATTACH", pdf);

            string suggested = null;
            // The handler is registered before the second attach; it reads the suggested key and
            // accepts it with OK.
            Session.OnDialog("AttachNewKeyDialog", f =>
            {
                suggested = Session.Find<TextBox>(f, "textBoxNewName").Text;
                Session.Find<Button>(f, "btn_OK").PerformClick();
            });
            OnAttachDialog();
            Session.Continue("PDFATTACH", other);

            // The clash on two yields two_1, and that definition points at the copy in sub.
            Assert.Equal("two_1", suggested);
            Assert.Equal(new[] { "two", "two_1" }, Definitions().Keys);
            Assert.Equal(other, Definitions()["two_1"].ActiveFileName);
            Assert.Equal(2, Session.Entities<PdfReference>().Length);
        }

        [Fact]
        public void TypedDgnAttachRefusesAFileThatIsNoDgn()
        {
            // The content can't be opened, and no definition is kept.
            string output = Session.Run("-DGNATTACH", SampleFiles.Write("text.dgn", Encoding.ASCII.GetBytes("just text")), "0,0");

            Assert.Contains("The file can't be opened as an underlay.", output);
            Assert.Empty(Definitions());
        }

        [Fact]
        public void PdfAttachRefusesAFileOfAnotherTypeAndAsksAgain()
        {
            OnAttachDialog();
            // refused for its type alone: what it holds is a PDF
            string text = SampleFiles.Pdf("page.txt", 1);

            // The .txt path is refused for its type and the command asks again, then takes the
            // second path.
            string output = Session.Run("PDFATTACH", text, SampleFiles.Pdf("two.pdf", 1));

            Assert.Contains("PDFATTACH - Invalid File", output);
            Assert.Equal("two.pdf", Path.GetFileName(Def(Session.Entities<PdfReference>().Single()).ActiveFileName));
        }
    }
}
