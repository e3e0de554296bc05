/*
 * Tests for the underlay layers dialog opened by ULAYERS and by the PDF, DWF and DGN layer
 * commands. Drive registers a handler that runs a test's steps on the dialog's layer list and
 * underlay combo box, then clicks OK or Cancel. The command runs afterwards through
 * Session.Continue, and layer states are read back from each reference's UnderlayLayerCollection.
 * The PDF's three layers and the DWF sheet's two have different names, so each list shows which
 * underlay it belongs to.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

namespace ZalneRia.Tests
{
    public class LayersTests
    {
        static string Pdf => SampleFiles.Pdf("layers.pdf", 1, "Walls", "Windows", "Doors");
        static string Dwf => SampleFiles.Dwf("layers.dwf",
            "<manifest><Section title=\"Plan\"><Layer name=\"Grid\"/><Layer name=\"Roof\"/></Section></manifest>");

        /// <summary>
        /// Typed answers: file, page 1, point 0,0, scale 1, rotation 0; the DWF form has no page
        /// answer.
        /// </summary>
        static readonly string[] AttachPdf = { "-PDFATTACH", Pdf, "1", "0,0", "1", "0" };
        static readonly string[] AttachDwf = { "-DWFATTACH", Dwf, "0,0", "1", "0" };

        /// <summary>
        /// Picks by position in the list Entities returns.
        /// </summary>
        static string Handle<T>(int index) where T : Entity => Session.Entities<T>()[index].Handle.ToString();

        /// <summary>
        /// Gives, for example, Walls=Off Windows=On Doors=On, in the collection's order.
        /// </summary>
        static string States(UnderlayReference r) =>
            string.Join(" ", r.UnderlayLayerCollection.Cast<UnderlayLayer>().Select(l => l.Name + "=" + l.State));

        /// <summary>
        /// Sorted by name so the result doesn't depend on the list's order; items hidden by the
        /// filter are absent.
        /// </summary>
        static string[] Shown(ListView list) => list.Items.Cast<ListViewItem>().Select(i => i.Name).OrderBy(n => n).ToArray();

        // Runs the steps on the layers dialog when it shows, then closes it with OK or Cancel even when a step fails.
        static void Drive(bool ok, Action<Form, ListView, ComboBox> steps)
        {
            Session.OnDialog("UnderlayLayersDialog", form =>
            {
                // The click in finally closes the dialog even when a step throws.
                try
                {
                    steps(form, Session.Find<ListView>(form, "layerListView"), Session.Find<ComboBox>(form, "comboBoxUnderlay"));
                }
                finally
                {
                    Session.Find<Button>(form, ok ? "buttonOK" : "buttonCancel").PerformClick();
                }
            });
        }

        [Fact]
        public void ULayersOpensOnThePickFirstUnderlayOrElseOnTheFirstListed()
        {
            // PDF first, DWF second; with nothing preselected, the list shows Grid and Roof, the
            // DWF's layers.
            Session.Run(AttachPdf.Concat(AttachDwf).ToArray());
            string[] first = null, picked = null;
            string[] underlays = null;

            Drive(false, (form, list, combo) =>
            {
                first = Shown(list);
                underlays = combo.Items.Cast<object>().Select(i => i.ToString()).ToArray();
            });
            Session.Continue("ULAYERS");
            // The first PDF becomes the pickfirst set before the second ULAYERS.
            Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor
                .SetImpliedSelection(new[] { Session.Entities<PdfReference>()[0].ObjectId });
            Drive(false, (form, list, combo) => picked = Shown(list));
            Session.Continue("ULAYERS");

            Assert.Equal(2, underlays.Length);
            Assert.Equal(new[] { "Grid", "Roof" }, first);
            Assert.Equal(new[] { "Doors", "Walls", "Windows" }, picked);
        }

        [Fact]
        public void PdfLayersUncheckedLayerIsOffOnThatReferenceOnly()
        {
            Session.Run(AttachPdf.Concat(AttachPdf).ToArray());
            string firstRef = Handle<PdfReference>(0);

            // Walls is unchecked on the first of two references to the same PDF; the second
            // reference must keep all its layers on.
            Drive(true, (form, list, combo) => list.Items["Walls"].Checked = false);
            Session.Continue("PDFLAYERS", firstRef);

            PdfReference[] refs = Session.Entities<PdfReference>();
            Assert.Equal("Walls=Off Windows=On Doors=On", States(refs[0]));
            Assert.Equal("Walls=On Windows=On Doors=On", States(refs[1]));
        }

        [Fact]
        public void DwfLayersRefusesAPdfAndCancelPutsBackTheLayersChangedOnEveryUnderlay()
        {
            Session.Run(AttachPdf.Concat(AttachDwf).ToArray());
            bool? roofCheckedBeforeCancel = null;

            Drive(false, (form, list, combo) =>
            {
                list.Items["Roof"].Checked = false;
                // The combo switches to the PDF, Doors is unchecked, then it switches back. Roof
                // still reads unchecked, so each underlay keeps its own changes until Cancel puts
                // back both.
                combo.DroppedDown = true;
                combo.SelectedIndex = 1;
                list.Items["Doors"].Checked = false;
                combo.SelectedIndex = 0;
                roofCheckedBeforeCancel = list.Items["Roof"].Checked;
            });
            // The PDF handle is refused with a message, and then the DWF handle is taken.
            string output = Session.Continue("DWFLAYERS", Handle<PdfReference>(0), Handle<DwfReference>(0));

            Assert.Contains("The object selected is not a DWF underlay.", output);
            Assert.False(roofCheckedBeforeCancel);
            Assert.Equal("Grid=On Roof=On", States(Session.Entities<DwfReference>()[0]));
            Assert.Equal("Walls=On Windows=On Doors=On", States(Session.Entities<PdfReference>()[0]));
        }

        [Fact]
        public void DgnLayersShowsThatTheUnderlayHasNoLayers()
        {
            Session.Run("-DGNATTACH", SampleFiles.Dgn("layers.dgn"), "0,0", "1", "0");
            bool noLayersShown = false;
            int items = -1;

            Drive(true, (form, list, combo) =>
            {
                // labelNoLayers is shown in place of any list items.
                noLayersShown = Session.Find<Label>(form, "labelNoLayers").Visible;
                items = list.Items.Count;
            });
            Session.Continue("DGNLAYERS", "L");

            Assert.True(noLayersShown);
            Assert.Equal(0, items);
        }

        [Fact]
        public void UnderlayDropDownOpensWithNoItems()
        {
            // Only checks that opening and closing the drop-down with no items doesn't throw.
            using (var form = new Form())
            using (var combo = new Autodesk.AutoCAD.Underlay.ToolTipComboBox())
            {
                form.Controls.Add(combo);
                form.Show();
                combo.DroppedDown = true;
                combo.DroppedDown = false;
            }
        }

        [Fact]
        public void FilterBoxShowsOnlyTheLayersItsPatternMatches()
        {
            Session.Run(AttachPdf);
            string[] matched = null, cleared = null;

            Drive(true, (form, list, combo) =>
            {
                TextBox filter = Session.Find<TextBox>(form, "layerSearchBox");
                // w* keeps Walls and Windows and hides Doors; an empty pattern shows all three
                // again.
                filter.Text = "w*";
                matched = Shown(list);
                filter.Text = "";
                cleared = Shown(list);
            });
            Session.Continue("PDFLAYERS", "L");

            Assert.Equal(new[] { "Walls", "Windows" }, matched);
            Assert.Equal(new[] { "Doors", "Walls", "Windows" }, cleared);
        }
    }
}
