// Stand-in for the CAD host's underlay file readers: PDF (through PdfPig), DWF (zip package) and DGN.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Exceptions;
using UglyToad.PdfPig.Tokens;

namespace Autodesk.AutoCAD.DatabaseServices
{
    static class FileReaders
    {
        /// <summary>
        /// One item per page, named by its number, its extents the page size in inches (points / 72);
        /// the layers are the names of the document's optional-content groups (/OCProperties /OCGs /Name).
        /// </summary>
        internal static List<UnderlayItem> ReadPdf(string path, string password)
        {
            try
            {
                using (PdfDocument doc = PdfDocument.Open(path, new ParsingOptions { Password = password ?? "" }))
                {
                    List<string> layers = PdfLayers(doc);
                    var items = new List<UnderlayItem>();
                    for (int i = 1; i <= doc.NumberOfPages; i++)
                    {
                        var page = doc.GetPage(i);
                        items.Add(new UnderlayItem(i.ToString(CultureInfo.InvariantCulture),
                            new Extents2d(0, 0, page.Width / 72.0, page.Height / 72.0), UnitsValue.Inches, UnitsValue.Inches, layers));
                    }
                    return items;
                }
            }
            catch (PdfDocumentEncryptedException e)
            {
                throw new Runtime.Exception(ErrorStatus.PasswordRequired, e.Message);
            }
        }

        static List<string> PdfLayers(PdfDocument doc)
        {
            var names = new List<string>();
            DictionaryToken props = Resolve(doc, Get(doc.Structure.Catalog.CatalogDictionary, "OCProperties")) as DictionaryToken;
            if (props != null && Resolve(doc, Get(props, "OCGs")) is ArrayToken ocgs)
                foreach (IToken ocg in ocgs.Data)
                    if (Resolve(doc, ocg) is DictionaryToken group)
                    {
                        IToken name = Resolve(doc, Get(group, "Name"));
                        if (name is StringToken s) names.Add(s.Data);
                        else if (name is HexToken h) names.Add(h.Data);
                        else if (name is NameToken n) names.Add(n.Data);
                    }
            return names;
        }

        static IToken Get(DictionaryToken dict, string key) => dict.TryGet(NameToken.Create(key), out IToken t) ? t : null;

        static IToken Resolve(PdfDocument doc, IToken token) =>
            token is IndirectReferenceToken r ? doc.Structure.GetObject(r.Data).Data : token;

        /// <summary>
        /// A DWF file is a zip package holding manifest.xml. Each element named Section (any XML namespace) in the
        /// manifest is one sheet, named by its title attribute (else its name attribute); optional width and height
        /// attributes give the sheet size in inches (default 11 x 8.5), and its child elements named Layer (name
        /// attribute) are the sheet's layers. Example:
        ///   &lt;manifest&gt;&lt;Section title="Plan" width="17" height="11"&gt;&lt;Layer name="Walls"/&gt;&lt;/Section&gt;&lt;/manifest&gt;
        /// </summary>
        internal static List<UnderlayItem> ReadDwf(string path, string password)
        {
            using (ZipArchive zip = new ZipArchive(File.OpenRead(path), ZipArchiveMode.Read))
            {
                ZipArchiveEntry entry = zip.Entries.FirstOrDefault(e => string.Equals(e.FullName, "manifest.xml", System.StringComparison.OrdinalIgnoreCase));
                if (entry == null)
                    throw new Runtime.Exception(ErrorStatus.InvalidInput, "No manifest.xml in " + path);
                XDocument manifest;
                using (Stream s = entry.Open()) manifest = XDocument.Load(s);
                var items = new List<UnderlayItem>();
                foreach (XElement section in manifest.Descendants().Where(e => e.Name.LocalName == "Section"))
                {
                    string name = (string)section.Attribute("title") ?? (string)section.Attribute("name");
                    if (string.IsNullOrEmpty(name)) continue;
                    List<string> layers = section.Elements().Where(e => e.Name.LocalName == "Layer")
                        .Select(e => (string)e.Attribute("name")).Where(n => !string.IsNullOrEmpty(n)).ToList();
                    items.Add(new UnderlayItem(name, new Extents2d(0, 0, Size(section, "width", 11), Size(section, "height", 8.5)), UnitsValue.Inches, UnitsValue.Inches, layers));
                }
                return items;
            }
        }

        static double Size(XElement e, string attribute, double fallback) =>
            double.TryParse((string)e.Attribute(attribute), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) && d > 0 ? d : fallback;

        /// <summary>
        /// Only a DGN design file is read: a V7 file begins with the header of its type-9 control element, 08 09 FE 02 (2D)
        /// or C8 09 FE 02 (3D); a V8 file is an OLE compound file, beginning D0 CF 11 E0 A1 B1 1A E1. It gives one model,
        /// "Default", 10 x 10 in master units meters (sub units millimeters), without layers.
        /// </summary>
        internal static List<UnderlayItem> ReadDgn(string path, string password)
        {
            byte[] head = new byte[8];
            int read;
            using (FileStream s = File.OpenRead(path)) read = s.Read(head, 0, head.Length);
            bool v7 = read >= 4 && (head[0] == 0x08 || head[0] == 0xC8) && head[1] == 0x09 && head[2] == 0xFE && head[3] == 0x02;
            bool v8 = read == head.Length && head.SequenceEqual(new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 });
            if (!v7 && !v8)
                throw new Runtime.Exception(ErrorStatus.InvalidInput, "Not a DGN design file: " + path);
            return new List<UnderlayItem> { new UnderlayItem("Default", new Extents2d(0, 0, 10, 10), UnitsValue.Meters, UnitsValue.Millimeters, null) };
        }
    }
}
