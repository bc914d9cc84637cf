using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using SP.Exporters;
using SP.ListItem.WordExporter.Utils;

namespace SP.ListItem.WordExporter.Layouts {
    public class WordExporter : LayoutsPageBase {

        protected Label ErrorLbl;

        /// <summary>
        /// Gets the list id from the query string
        /// </summary>
        public Guid ListId {
            // Any missing or malformed ListId is rethrown as ExporterException, so Page_Load can
            // show the message in ErrorLbl instead of an error page.
            get {
                string queryListIdString = Request.QueryString["ListId"];
                string decodedListId = SPHttpUtility.UrlKeyValueDecode(queryListIdString);
                try {
                    return new Guid(decodedListId);
                } catch {
                    throw new ExporterException("ListId parameter is not in the correct format.");
                }
            }
        }

        /// <summary>
        /// Gets the list item id from the query string
        /// </summary>
        public int ListItemId {
            // TryParse sets itemId to 0 when ItemId is missing or not numeric, so 0 reaches the
            // item lookup rather than an exception here.
            get {
                string queryItemString = Request.QueryString["ItemId"];
                int itemId;
                Int32.TryParse(queryItemString, out itemId);
                return itemId;
            }
        }

        /// <summary>
        /// Initializes the page and generates the Word file
        /// </summary>
        protected void Page_Load(object sender, EventArgs e) {
            // Only ExporterException is caught and shown in ErrorLbl; any other exception leaves
            // this method.
            try {
                string fileName;
                Stream exportStream = GenerateExportStream(out fileName);
                WriteFileToResponse(exportStream, fileName);

            } catch (ExporterException ex) {
                ErrorLbl.Text = ex.Message;

            }
        }

        /// <summary>
        /// Generates the export stream
        /// </summary>
        /// <param name="exportFileName">
        /// out parameter for the filename of the download
        /// </param>
        /// <returns>
        /// a stream with the Word file
        /// </returns>
        protected Stream GenerateExportStream(out string exportFileName) {
            Stream exportStream;
            // New SPSite and SPWeb objects are opened from the context IDs and disposed by the
            // using blocks; the SPContext objects themselves are never disposed here.
            using (var site = new SPSite(SPContext.Current.Site.ID)) {
                using (SPWeb web = site.OpenWeb(SPContext.Current.Web.ID)) {
                   
                    //The 'RootWeb' is the Top site of the collection
                    //But for explicitly declare that we say 'the Top site of the collection we are in'
                    using (SPWeb topWeb = site.OpenWeb(site.RootWeb.ID)) {
                        SPList list;
                        try {
                            list = web.Lists[ListId];
                        } catch (ArgumentException ex) {
                            throw new WordExporterException("Source list was not found", ex);
                        }

                        SPFile templateFile;
                        //Try to get the word template in the current web (It might not be the top level)
                        try {
                            // Any WordExporterException from the current web triggers the fallback
                            // to the root web. That includes a missing library, no matching
                            // template, or a template item without a file.
                            templateFile = web.GetWordExporterTemplateFile(list.Title);
                        }
                            //if not there, get it in the top level site of the collection
                        catch (WordExporterException) {
                            templateFile = topWeb.GetWordExporterTemplateFile(list.Title);
                        }

                        SPListItem itemToExport;
                        try {
                            itemToExport = list.GetItemByIdAllFields(ListItemId);
                        } catch (ArgumentException ex) {
                            throw new WordExporterException(
                                string.Format(CultureInfo.InvariantCulture,
                                              "No item with id {0} was found in site {1} for list {2}",
                                              ListItemId, web.Url, list.Title), ex);
                        }

                        exportStream = itemToExport.GenerateWordExportFile(templateFile);

                        // Every character outside ASCII letters and digits becomes "_", so the
                        // title "Q3 Report" gives "Q3_Report". hh is the 12-hour clock, so 14:05
                        // is written as 02_05.
                        var rgx = new Regex("[^a-zA-Z0-9]");
                        exportFileName = string.Format(CultureInfo.InvariantCulture, "WordExport_{0}_{1:dd_MM_yyyy_hh_mm}",
                                                       rgx.Replace(itemToExport.Title ?? string.Empty, "_"), DateTime.Now);
                    }
                }
            }
            return exportStream;
        }
 
        /// <summary>
        /// Writes the stream to the HTTPResponse
        /// </summary>
        /// <param name="stream">
        /// The Word stream
        /// </param>
        /// <param name="fileName">
        /// The sugested filename
        /// </param>
        protected void WriteFileToResponse(Stream stream, string fileName) {
            HttpResponse response = Page.Response;
            response.Clear();

            var reader = new BinaryReader(stream);

            try {
                response.ClearHeaders();
                response.ClearContent();
                response.AddHeader("Accept-Ranges", "bytes");
                response.Buffer = false;

                // ReadBytes below casts this length to int, so the whole file is sent in one write
                // and must fit in an int.
                long fileSize = stream.Length;
                response.AddHeader("Content-Length", fileSize.ToString(CultureInfo.InvariantCulture));
                response.AddHeader("Content-Range", string.Format(" bytes {0}-{1}/{2}", 0, fileSize - 1, fileSize));
                response.AddHeader("Connection", "Keep-Alive");
                response.ContentType = "application/ms-word";

                // The .docx extension is added here, not in GenerateExportStream, and the name is
                // URL-encoded as UTF-8 for the header.
                response.AddHeader("Content-Disposition",
                                   "attachment;filename=" + HttpUtility.UrlEncode(fileName + ".docx", Encoding.UTF8));

                //Send the file to the output stream
                reader.BaseStream.Seek(0, SeekOrigin.Begin);

                // If the client has disconnected, nothing is written, but the reader is still
                // closed in finally.
                if (response.IsClientConnected) {
                    response.BinaryWrite(reader.ReadBytes((int) fileSize));
                }
            } finally {
                // Closing the reader also closes the stream returned by the exporter.
                reader.Close();
            }

            //Stop the execution of this page
            response.End();
        }

  
    }
}
