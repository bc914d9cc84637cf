/*
 * Tests feature activation, template lookup by list title and the whole page round trip. The
 * round-trip test runs the example program under mono as a child process and reads what it prints.
 * Activation runs twice to check that the templates library is made only once.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.SharePoint;
using SP.Exporters;
using SP.ListItem.WordExporter.Utils;
using Xunit;

namespace SP.Tests {
    public class WordExporterTests {
        [Fact]
        public void ActivationMakesTheLibraryOnceWithTheFieldInItsDefaultView() {
            SPWeb web = Site.ActivatedWeb();
            Site.Activate(web);

            SPList library = web.Lists.TryGetList("Word Exporter Templates Library");
            Assert.Equal(1, web.Lists.Count);
            Assert.Equal(2, library.Fields.Count); // Title and the site column
            Assert.True(library.Fields.ContainsField("WordExporterTemplatesListTitle"));
            Assert.True(library.DefaultView.ViewFields.Exists("WordExporterTemplatesListTitle"));
        }

        [Fact]
        public void PageSendsTheItemAsDocxOrShowsTheError() {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            // The body uses a field and a year-formatted date, and the header holds the current
            // user; the footer stays empty.
            File.WriteAllBytes(Path.Combine(folder, "Orders.docx"), Site.Docx("#=Title=# #=Due{yyyy}=#", "@@ME@@"));

            // On success the program prints the saved file's path, and Trim drops the line end;
            // Due 2026-05-01 gives 2026.
            Assert.Equal("First 2026|" + Environment.UserName + "|", Site.Text(File.OpenRead(Example(folder, "1").Trim())));
            // Item 2 does not exist, so the page's error text is printed instead of a path.
            Assert.Contains("No item with id 2 was found", Example(folder, "2"));
        }

        static string Example(string folder, string itemId) {
            var start = new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\" Orders {2} \"{3}\" Title=First Due:DateTime=2026-05-01",
                                                                   Path.Combine(Site.Root, "example/web/bin/Example.exe"),
                                                                   Path.Combine(folder, "Orders.docx"), itemId, folder)) {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process example = Process.Start(start)) {
                // Reads all output before waiting, so that a full pipe cannot block the child.
                string output = example.StandardOutput.ReadToEnd();
                example.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void TemplateIsTheListsOneAndItsAbsenceIsSaid() {
            // A web without activation has no templates library.
            SPWeb web = new SPSite("http://test/" + Guid.NewGuid()).RootWeb;
            Assert.Contains("Templates Library was not found",
                            Assert.Throws<WordExporterException>(() => web.GetWordExporterTemplateFile("Orders")).Message);

            web = Site.ActivatedWeb();
            // With two templates in the library, the lookup must pick by list title, including a
            // title that contains '&'.
            Site.Upload(web, "R&D", Site.Docx("other"));
            Site.Upload(web, "Orders", Site.Docx("orders"));

            Assert.Equal("orders||", Site.Text(new MemoryStream(web.GetWordExporterTemplateFile("Orders").OpenBinary())));
            Assert.Equal("other||", Site.Text(new MemoryStream(web.GetWordExporterTemplateFile("R&D").OpenBinary())));
            Assert.Contains("template was not found",
                            Assert.Throws<WordExporterException>(() => web.GetWordExporterTemplateFile("Absent")).Message);
        }
    }
}
