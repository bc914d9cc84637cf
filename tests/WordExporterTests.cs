using System;
using System.IO;
using Microsoft.SharePoint;
using SP.Exporters;
using SP.ListItem.WordExporter.Utils;
using Xunit;

namespace SP.Tests {
    public class WordExporterTests {
        [Fact]
        public void TemplateIsTheListsOneAndItsAbsenceIsSaid() {
            SPWeb web = new SPSite("http://test/" + Guid.NewGuid()).RootWeb;
            Assert.Contains("Templates Library was not found",
                            Assert.Throws<WordExporterException>(() => web.GetWordExporterTemplateFile("Orders")).Message);

            web = Site.ActivatedWeb();
            Site.Upload(web, "Other", Site.Docx("other"));
            Site.Upload(web, "Orders", Site.Docx("orders"));

            Assert.Equal("orders||", Site.Text(new MemoryStream(web.GetWordExporterTemplateFile("Orders").OpenBinary())));
            Assert.Contains("template was not found",
                            Assert.Throws<WordExporterException>(() => web.GetWordExporterTemplateFile("Absent")).Message);
        }
    }
}
