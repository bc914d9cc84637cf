/*
 * Checks that exporting a list item through a template fills "#=Name=#" tokens with the item's
 * values, applies "{...}" date formats, and fills the "@@ME@@" and "@@NOW{...}" built-ins in the
 * body, header and footer. It also checks that a caller's extractor factory replaces the default
 * value extraction. A third test checks that a URL field turns into a hyperlink with its own
 * relationship in each part. Each test builds a fresh activated web, an item of a list "Orders"
 * and a template for that list, then reads the result back as text.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.SharePoint;
using SP.Exporters;
using SP.Exporters.Extractors;
using SP.ListItem.WordExporter.Utils;
using Xunit;

namespace SP.Tests {
    public class ExportTests {
        [Fact]
        public void ExportFillsFieldDateAndBuiltInTokensInBodyHeaderAndFooter() {
            SPWeb web = Site.ActivatedWeb();
            SPContext.Current = new SPContext { Web = web };
            // The title holds '&' and '<', so the expected text shows that both come through the
            // export as plain characters.
            SPListItem item = Site.Item(web, "A & B < C", "Due", SPFieldType.DateTime, new DateTime(2026, 3, 4));
            Site.Upload(web, "Orders", Site.Docx("#=Title=#;#=Due{yyyy-MM-dd}=#;#=Absent=#;@@ME@@", "H #=Due{dd}=#",
                                                 "F #=Title=# @@NOW{yyyy}@@"));

            Stream docx = item.GenerateWordExportFile(web.GetWordExporterTemplateFile("Orders"));

            // The body tokens give the title, the date as 2026-03-04, nothing for the unknown
            // field "Absent", and the user name; the header's {dd} gives 04 and the footer's
            // {yyyy} gives the current year.
            Assert.Equal("A & B < C;2026-03-04;;" + Environment.UserName + "|H 04|F A & B < C " + DateTime.Now.Year,
                         Site.Text(docx));
        }

        [Fact]
        public void ExportUsesTheCallersExtractorFactory() {
            SPWeb web = Site.ActivatedWeb();
            SPListItem item = Site.Item(web, "a < b", "Due", SPFieldType.DateTime, DateTime.Now);
            Site.Upload(web, "Orders", Site.Docx("#=Title=#"));

            var exporter = new ListItemWordExporter(item, web.GetWordExporterTemplateFile("Orders"), new UpperCaseFactory());

            // The header and footer are empty, so only the upper-cased title appears.
            Assert.Equal("A < B||", Site.Text(exporter.Export()));
        }

        [Fact]
        public void UrlFieldBecomesAHyperlinkInTheTokensParagraphAndPart() {
            SPWeb web = Site.ActivatedWeb();
            SPListItem item = Site.Item(web, "", "Link", SPFieldType.URL, "http://example.org/a, Desc");
            Site.Upload(web, "Orders", Site.Docx("Link:#=Link=#there", "#=Link=#"));

            using (var doc = WordprocessingDocument.Open(item.GenerateWordExportFile(web.GetWordExporterTemplateFile("Orders")), false)) {
                MainDocumentPart main = doc.MainDocumentPart;
                Hyperlink link = main.Document.Body.Descendants<Hyperlink>().Single();
                // The hyperlink sits directly in the paragraph, and the text around the token
                // stays before and after it.
                Assert.IsType<Paragraph>(link.Parent);
                Assert.Equal("Link:Descthere", link.Parent.InnerText);
                Assert.Equal("Desc", link.InnerText);
                Assert.Equal(new Uri("http://example.org/a"), main.HyperlinkRelationships.Single(r => r.Id == link.Id).Uri);
                HeaderPart header = main.HeaderParts.Single();
                link = header.Header.Descendants<Hyperlink>().Single();
                // The header holds its own relationship to the same address.
                Assert.Equal(new Uri("http://example.org/a"), header.HyperlinkRelationships.Single(r => r.Id == link.Id).Uri);
            }
        }

        /// <summary>
        /// Serves as both factory and extractor: CreateReplacer ignores the format and returns a
        /// new instance bound to the field, which upper-cases that field's string value.
        /// </summary>
        class UpperCaseFactory : IFieldValueExtractorFactory, IFieldValueExtractor {
            public SPField Field { get; set; }

            public IFieldValueExtractor CreateReplacer(SPField field, string format) {
                return new UpperCaseFactory { Field = field };
            }

            public string GetFieldValue(SPListItem item) {
                return ((string) item[Field.Id]).ToUpperInvariant();
            }
        }
    }
}
