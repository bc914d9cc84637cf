// The start: does SharePoint's part for the Word Exporter on the stand-in. It provisions and activates the feature,
// fills a list, and requests /_layouts/WordExporter.aspx as the list item's menu links it, under System.Web's host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Xml.Linq;
using Microsoft.SharePoint;

namespace SP.ListItem.WordExporter.Example {
    public static class Program {
        /// <summary>
        /// mono Example.exe TEMPLATE.docx "LIST TITLE" ITEM_ID OUT_DIR Name[:Type]=Value ... [-- Name[:Type]=Value ...]
        /// </summary>
        public static int Main(string[] args) {
            // The template, list title, item id and output folder are required; field settings may
            // be absent, which leaves the item without values.
            if (args.Length < 4) {
                Console.Error.WriteLine("usage: mono Example.exe TEMPLATE.docx \"LIST TITLE\" ITEM_ID OUT_DIR Name[:Type]=Value ... [-- Name[:Type]=Value ...]");
                return 2;
            }
            // The assembly sits in the application's bin folder, so two GetDirectoryName steps
            // give the application root: example/web/bin/Example.exe gives example/web.
            string webApplication = Path.GetDirectoryName(Path.GetDirectoryName(typeof(Program).Assembly.Location));
            // Creates an application domain rooted there and returns a proxy; because Host derives
            // from MarshalByRefObject, Run executes inside that domain, where HttpRuntime works.
            var host = (Host) ApplicationHost.CreateApplicationHost(typeof(Host), "/", webApplication);
            return host.Run(args);
        }
    }

    /// <summary>
    /// Runs in the web application's domain, as SharePoint does
    /// </summary>
    public class Host : MarshalByRefObject {
        static readonly XNamespace Sp = "http://schemas.microsoft.com/sharepoint/";

        /// <summary>
        /// Activates the feature, fills the list, requests the page and saves its download, else prints the page
        /// </summary>
        public int Run(string[] args) {
            var site = new SPSite("http://localhost");
            SPWeb web = site.RootWeb;

            string featureFolder = Path.Combine(HttpRuntime.AppDomainAppPath, "FEATURES", "SPListItemWordExporterFeature");
            XElement feature = XElement.Load(Path.Combine(featureFolder, "Feature.xml"));
            // Feature.xml must name exactly one ElementManifest, else Single throws; its Location
            // is relative to the feature folder.
            XElement elements = XElement.Load(Path.Combine(featureFolder, (string) feature.Descendants(Sp + "ElementManifest").Single().Attribute("Location")));
            // Site columns go in before the receiver runs, the same order that the tests'
            // ActivatedWeb keeps.
            foreach (XElement field in elements.Elements(Sp + "Field")) {
                web.Fields.AddFieldAsXml(field.ToString());
            }
            // Passing true makes a wrong receiver class or assembly name throw here instead of
            // giving null.
            Type receiverType = Type.GetType(feature.Attribute("ReceiverClass").Value + ", " + feature.Attribute("ReceiverAssembly").Value, true);
            ((SPFeatureReceiver) Activator.CreateInstance(receiverType)).FeatureActivated(
                new SPFeatureReceiverProperties { Feature = new SPFeature { Parent = web } });

            // TryGetList gives null if the receiver made no such library, and the next line would
            // then throw.
            SPList library = web.Lists.TryGetList("Word Exporter Templates Library");
            SPListItem template = library.RootFolder.Files.Add(Path.GetFileName(args[0]), File.ReadAllBytes(args[0])).Item;
            template["WordExporterTemplatesListTitle"] = args[1];
            template.Update();

            SPList list = web.Lists[web.Lists.Add(args[1], "", SPListTemplateType.GenericList)];
            SPListItem item = list.AddItem();
            // Arguments after the first four set fields; each "--" saves the current item and
            // starts another, so "Title=A -- Title=B" makes items 1 and 2.
            foreach (string arg in args.Skip(4)) {
                if (arg == "--") {
                    item.Update();
                    item = list.AddItem();
                    continue;
                }
                // Splits on the first '=' only, so values may contain '=';
                // "Due:DateTime=2026-05-01" gives name "Due", type DateTime and value
                // "2026-05-01".
                string[] nameValue = arg.Split(new[] { '=' }, 2);
                string[] nameType = nameValue[0].Split(':');
                SPFieldType type = nameType.Length > 1 ? (SPFieldType) Enum.Parse(typeof(SPFieldType), nameType[1]) : SPFieldType.Text;
                // The first setting of a name creates the field, so its type is the column's type
                // for later items too.
                if (!list.Fields.ContainsField(nameType[0])) {
                    list.Fields.Add(nameType[0], type, false);
                }
                // Dates are parsed with the invariant culture; every other value is stored as the
                // raw string.
                item[nameType[0]] = type == SPFieldType.DateTime ? (object) DateTime.Parse(nameValue[1], CultureInfo.InvariantCulture) : nameValue[1];
            }
            // Saves the last item, which gets an ID even if a trailing "--" left it empty.
            item.Update();

            // Set before the request so that the page finds the site and web through
            // SPContext.Current.
            SPContext.Current = new SPContext { Site = site, Web = web };
            // Builds the item menu's link: "~site/" is dropped, the list id goes in braces form
            // ("B"), and the item id comes from args[2]; the result is split at '?' into page and
            // query.
            string[] url = elements.Descendants(Sp + "UrlAction").Single().Attribute("Url").Value.Replace("~site/", "")
                .Replace("{ListId}", list.ID.ToString("B")).Replace("{ItemId}", args[2]).Split('?');
            var request = new Request(url[0], url[1]);
            HttpRuntime.ProcessRequest(request);
            // ProcessRequest can return before the response ends, so this waits for EndOfRequest
            // to set Done.
            request.Done.WaitOne();

            string disposition;
            // Without a download header the response is taken as the page's error output, which is
            // printed with exit code 1.
            if (!request.Headers.TryGetValue("Content-Disposition", out disposition)) {
                Console.WriteLine(Encoding.UTF8.GetString(request.Body.ToArray()));
                return 1;
            }
            // The file name is the URL-decoded text after "filename=", whose 9 characters are
            // skipped; "filename=A%20B.docx" gives "A B.docx".
            string path = Path.Combine(args[3], HttpUtility.UrlDecode(disposition.Substring(disposition.IndexOf("filename=", StringComparison.Ordinal) + 9)));
            File.WriteAllBytes(path, request.Body.ToArray());
            Console.WriteLine(path);
            return 0;
        }
    }

    /// <summary>
    /// A request that keeps the response's bytes and headers
    /// </summary>
    class Request : SimpleWorkerRequest {
        public readonly MemoryStream Body = new MemoryStream();
        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>();
        public readonly ManualResetEvent Done = new ManualResetEvent(false);

        public Request(string page, string query) : base(page, query, TextWriter.Null) { }

        // Mono's SimpleWorkerRequest takes what follows the page's first '/' for path info
        public override string GetFilePath() {
            return GetUriPath();
        }

        /// <summary>
        /// With no path info, the whole path names the page itself.
        /// </summary>
        public override string GetPathInfo() {
            return "";
        }

        public override void SendResponseFromMemory(byte[] data, int length) {
            Body.Write(data, 0, length);
        }

        /// <summary>
        /// Content-Disposition is not among HttpWorkerRequest's known headers, so it arrives here;
        /// known headers are not kept. A repeated name keeps its last value.
        /// </summary>
        public override void SendUnknownResponseHeader(string name, string value) {
            Headers[name] = value;
        }

        public override void EndOfRequest() {
            Done.Set();
        }
    }
}
