/*
 * Builds minimal sample files for the tests in one shared temporary folder and returns each file's
 * path. The PDF is written as text, with its cross-reference table computed from the objects'
 * offsets. The DWF is a zip holding one manifest entry, and the DGN is a fixed four-byte header.
 * Every builder hands its bytes to Write, which overwrites any earlier file of the same name.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace ZalneRia.Tests
{
    // Writes small sample files for the tests into a temporary folder.
    internal static class SampleFiles
    {
        /// <summary>
        /// Created once, when the class is first used; CreateDirectory succeeds if the folder
        /// already exists.
        /// </summary>
        public static readonly string Folder = Directory.CreateDirectory(
            Path.Combine(Path.GetTempPath(), "zalneria-tests")).FullName;

        // A PDF of letter-sized pages whose optional-content groups are the given layers.
        public static string Pdf(string name, int pages, params string[] layers)
        {
            // Object numbers: 1 is the catalog, 2 the page tree, 3 to 2+pages the pages, then the
            // groups; with 2 pages and layers A and B the groups are 5 and 6.
            int firstOcg = 3 + pages;
            string ocgs = string.Join(" ", layers.Select((l, i) => (firstOcg + i) + " 0 R"));
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R" +
                    (layers.Length > 0 ? " /OCProperties << /OCGs [" + ocgs + "] /D << /ON [" + ocgs + "] >> >>" : "") + " >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", Enumerable.Range(3, pages).Select(i => i + " 0 R")) +
                    "] /Count " + pages + " >>"
            };
            // Pages must be added before the groups so their positions match the numbers computed
            // above.
            for (int i = 0; i < pages; i++)
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] >>");
            objects.AddRange(layers.Select(l => "<< /Type /OCG /Name (" + l + ") >>"));

            var pdf = new StringBuilder("%PDF-1.5\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                // Taken before the object is appended, so it is the object's start; chars equal
                // bytes because the text is encoded as ASCII.
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            // Entry 0 is the required free entry, so the table holds one more entry than there are
            // objects.
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n")
               .Append(xref).Append("\n%%EOF\n");
            return Write(name, Encoding.ASCII.GetBytes(pdf.ToString()));
        }

        // A DWF package: a zip holding the given manifest.xml.
        public static string Dwf(string name, string manifest)
        {
            var package = new MemoryStream();
            // The archive must be disposed before ToArray so its central directory is written into
            // the stream.
            using (var zip = new ZipArchive(package, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("manifest.xml").Open()))
                writer.Write(manifest);
            return Write(name, package.ToArray());
        }

        // A DGN design file: the header of a V7 2D file's type-9 control element.
        public static string Dgn(string name) => Write(name, new byte[] { 0x08, 0x09, 0xFE, 0x02 });

        public static string Write(string name, byte[] content)
        {
            string path = Path.Combine(Folder, name);
            File.WriteAllBytes(path, content);
            return path;
        }
    }
}
