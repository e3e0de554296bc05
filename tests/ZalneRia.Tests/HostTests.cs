using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

namespace ZalneRia.Tests
{
    public class HostTests
    {
        [Fact]
        public void TypedPdfAttachIsListedAndUnknownCommandIsRefused()
        {
            string pdf = SampleFiles.Pdf("two-pages.pdf", 2);

            string output = Session.Run("-PDFATTACH", pdf, "2", "10,10", "2", "0", "LIST", "FOO");

            PdfReference pdfRef = Assert.Single(Session.Entities<PdfReference>());
            Assert.Equal(10, pdfRef.Position.X);
            Assert.Equal(2, pdfRef.ScaleFactors.X);
            Assert.Contains("two-pages.pdf", output);
            Assert.Contains("Unknown command \"FOO\"", output);
        }
    }
}
