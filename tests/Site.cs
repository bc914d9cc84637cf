using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.SharePoint;
using SP.ListItem.WordExporter.Features;

namespace SP.Tests {
    /// <summary>
    /// Stand-in webs, lists and .docx templates as the tests need them
    /// </summary>
    static class Site {
        /// <summary>
        /// Four folders up from the test binaries gives the repository root, where the feature and
        /// example paths start.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));

        /// <summary>
        /// A new web with the feature activated as SharePoint does it: the site column from Elements.xml, then the receiver
        /// </summary>
        public static SPWeb ActivatedWeb() {
            // A new GUID in the URL gives each call its own site, because the same URL returns the
            // same site with its lists.
            SPWeb web = new SPSite("http://test/" + Guid.NewGuid()).RootWeb;
            XElement elements = XElement.Load(Path.Combine(Root, "002_WordExporter/src/WordExporter/Features/SPListItemWordExporterFeature/Elements.xml"));
            // Field elements are looked up in the manifest's own namespace.
            foreach (XElement field in elements.Elements(elements.Name.Namespace + "Field")) {
                web.Fields.AddFieldAsXml(field.ToString());
            }
            Activate(web);
            return web;
        }

        /// <summary>
        /// Kept separate so a test can activate twice and check that nothing is duplicated.
        /// </summary>
        public static void Activate(SPWeb web) {
            new SPListItemWordExporterFeatureEventReceiver().FeatureActivated(
                new SPFeatureReceiverProperties { Feature = new SPFeature { Parent = web } });
        }

        /// <summary>
        /// Puts a template for the list into the web's templates library
        /// </summary>
        public static void Upload(SPWeb web, string listTitle, byte[] docx) {
            SPList library = web.Lists.TryGetList("Word Exporter Templates Library");
            // The file is named listTitle.docx, but the column set below is what ties it to the
            // list.
            SPListItem item = library.RootFolder.Files.Add(listTitle + ".docx", docx).Item;
            item["WordExporterTemplatesListTitle"] = listTitle;
            item.Update();
        }

        /// <summary>
        /// An item of a new list "Orders" with its Title and one more field of the given type
        /// </summary>
        public static SPListItem Item(SPWeb web, string title, string field, SPFieldType type, object value) {
            // Every call adds another list titled "Orders" to the web, so each test should build a
            // single item.
            SPList list = web.Lists[web.Lists.Add("Orders", "", SPListTemplateType.GenericList)];
            list.Fields.Add(field, type, false);
            SPListItem item = list.AddItem();
            // "Title" exists because every list starts with that field. The extra field is added
            // just above.
            item["Title"] = title;
            item[field] = value;
            item.Update();
            return item;
        }

        /// <summary>
        /// A .docx whose body, header and footer hold one line of text each
        /// </summary>
        public static byte[] Docx(string body, string header = "", string footer = "") {
            var stream = new MemoryStream();
            // The document is disposed before ToArray, so the package is fully written into the
            // stream.
            using (var doc = WordprocessingDocument.Create(stream, DocumentFormat.OpenXml.WordprocessingDocumentType.Document)) {
                MainDocumentPart main = doc.AddMainDocumentPart();
                main.Document = new Document(new Body(Line(body)));
                main.AddNewPart<HeaderPart>().Header = new Header(Line(header));
                main.AddNewPart<FooterPart>().Footer = new Footer(Line(footer));
            }
            return stream.ToArray();
        }

        static Paragraph Line(string text) {
            // Preserve keeps spaces at the start and end of the text, which Word would otherwise
            // drop.
            return new Paragraph(new Run(new Text(text) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve }));
        }

        /// <summary>
        /// The text of a .docx as "body|header|footer"
        /// </summary>
        public static string Text(Stream docx) {
            // Single requires exactly one header part and one footer part.
            using (var doc = WordprocessingDocument.Open(docx, false)) {
                MainDocumentPart main = doc.MainDocumentPart;
                return main.Document.Body.InnerText + "|" + main.HeaderParts.Single().Header.InnerText + "|" +
                       main.FooterParts.Single().Footer.InnerText;
            }
        }
    }
}
