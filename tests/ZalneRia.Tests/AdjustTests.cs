/*
 * Tests for the underlay adjust commands. Most tests drive a scripted command session, attaching
 * their own underlays and typing their handles at selection prompts, then check the underlays'
 * properties or the printed output. The last test starts the host as a separate process and feeds
 * it a command on standard input instead.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

namespace ZalneRia.Tests
{
    public class AdjustTests
    {
        /// <summary>
        /// A DWF with a single sheet; the first test attaches this same file twice.
        /// </summary>
        static string Dwf => SampleFiles.Dwf("adjust.dwf", "<manifest><Section title=\"Plan\"/></manifest>");

        /// <summary>
        /// Handles as text, in the order Entities returns them, so they can be typed as answers at
        /// selection prompts.
        /// </summary>
        static string[] Handles<T>() where T : Entity => Session.Entities<T>().Select(e => e.Handle.ToString()).ToArray();

        [Fact]
        public void DwfAdjustSetsContrastAndMonochromeOnSeveralUnderlaysAndTheLastChoiceIsTheNextDefault()
        {
            // Two attachments of the same file, at 0,0 and at 5,5, each with scale 1 and rotation
            // 0.
            Session.Run("-DWFATTACH", Dwf, "0,0", "1", "0", "-DWFATTACH", Dwf, "5,5", "1", "0");
            string both = string.Join(" ", Handles<DwfReference>());

            // The second, typed run answers the option prompt with an empty string and still sets
            // contrast to 30, so the default option is the one chosen last. Each empty answer
            // after the handles ends the selection.
            Session.Continue("DWFADJUST", both, "", "CONTRAST", "70", "-DWFADJUST", both, "", "", "30",
                             "DWFADJUST", both, "", "MONOCHROME", "YES");

            Assert.All(Session.Entities<DwfReference>(), r =>
            {
                Assert.Equal(30, r.Contrast);
                // Fade is never set, so it must stay at its default while contrast and monochrome
                // change.
                Assert.Equal(UnderlayReference.DefaultFade, r.Fade);
                Assert.True(r.Monochrome);
            });
        }

        [Fact]
        public void PdfAdjustRefusesAFadeOutOfRangeAndAsksAgain()
        {
            // 150 lies above the 0 to 80 range, so the prompt repeats and takes the next answer,
            // 60.
            string output = Session.Run("-PDFATTACH", SampleFiles.Pdf("adjust.pdf", 1), "1", "0,0", "1", "0",
                                        "PDFADJUST", "L", "", "FADE", "150", "60");

            Assert.Contains("Value must be between 0 and 80.", output);
            Assert.Equal(60, Session.Entities<PdfReference>().Single().Fade);
        }

        [Fact]
        public void AdjustRefusesAMixedSelectionAsksAgainAndSendsImagesToTheHost()
        {
            Session.Run("-PDFATTACH", SampleFiles.Pdf("adjust.pdf", 1), "1", "0,0", "1", "0", "-DWFATTACH", Dwf, "0,0", "1", "0",
                        "-ATTACH", SampleFiles.Write("adjust.png", new byte[] { 1 }));
            string pdf = Handles<PdfReference>()[0], dwf = Handles<DwfReference>()[0], image = Handles<RasterImage>()[0];

            // The PDF and DWF picked together are refused and the selection is asked again; the
            // image is then picked, ending with another empty answer.
            string output = Session.Continue("ADJUST", pdf + " " + dwf, "", image, "");

            Assert.Contains("The objects selected are of different kinds", output);
            Assert.Contains("IMAGEADJUST command would run on " + image, output);
        }

        // The bind operator is native code writing to the process's own standard output: run the host as a child.
        [Fact]
        public void DgnBindCallsTheHostsBindOperator()
        {
            string bin = System.AppDomain.CurrentDomain.BaseDirectory; // not the shadow copies, which lack the native library
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "CadHost.exe") + "\" \"" + Path.Combine(bin, "ZalneRia.dll") + "\"")
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            using (Process host = Process.Start(start))
            {
                // Closing input after the one command lets ReadToEnd return once the host has
                // finished.
                host.StandardInput.WriteLine("-DGNBIND");
                host.StandardInput.Close();
                string output = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
                Assert.Contains("DGN bind operator (stand-in) ran.", output);
            }
        }
    }
}
