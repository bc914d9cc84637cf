using System;
using System.Globalization;
using System.IO;
using System.Security;
using Microsoft.SharePoint;
using SP.Exporters;
using SP.ListItem.WordExporter.Utils.Constants;

namespace SP.ListItem.WordExporter.Utils {
    /// <summary>
    /// Utilities for working with SharePoint
    /// </summary>
    public static class SPExtensions {
        /// <summary>
        /// Gets or creates a list with the specified title and template
        /// </summary>
        /// <param name="web">
        /// Parent web
        /// </param>
        /// <param name="listTitle">
        /// The list title
        /// </param>
        /// <param name="description">
        /// The list description
        /// </param>
        /// <param name="template">
        /// The list template
        /// </param>
        /// <returns>
        /// The list
        /// </returns>
        public static SPList EnsureList(this SPWeb web, string listTitle, string description,
                                        SPListTemplateType template) {
            // TryGetList matches by title and returns null when there is none. An existing list
            // with this title is returned whatever its template type.
            SPList list = web.Lists.TryGetList(listTitle);
            if (list == null) {
                Guid listId = web.Lists.Add(listTitle, description, template);
                list = web.Lists[listId];
            }
            return list;
        }

        /// <summary>
        /// Gets or creates a field in the list
        /// </summary>
        /// <param name="list">
        /// The list
        /// </param>
        /// <param name="fieldInternalName">
        /// The field internal name
        /// </param>
        /// <returns>
        /// The field
        /// </returns>
        public static SPField EnsureField(this SPList list, string fieldInternalName) {
            // The field is copied from the parent web's available columns, so it must already
            // exist there under this internal name.
            if (!list.Fields.ContainsField(fieldInternalName)) {
                SPField templateField = list.ParentWeb.AvailableFields.GetFieldByInternalName(fieldInternalName);
                list.Fields.Add(templateField);

                list.Update();
            }
            // The field is read again from list.Fields so that the caller gets the list's copy,
            // not the web's column.
            return list.Fields.GetFieldByInternalName(fieldInternalName);
        }

        /// <summary>
        /// Obtains the correct word template to export the list
        /// </summary>
        /// <param name="web">
        /// the SPWeb object, usually context.Web
        /// </param>
        /// <param name="sourceListTitle">
        /// the source list that will be exported
        /// </param>
        /// <returns>
        /// An SPFile with the template
        /// </returns>
        public static SPFile GetWordExporterTemplateFile(this SPWeb web, string sourceListTitle) {
            // Throwing WordExporterException here is what makes the export page fall back to the
            // root web.
            SPList templateList = web.Lists.TryGetList(Lists.Templates);
            if (templateList == null) {
                throw new WordExporterException(string.Format(CultureInfo.InvariantCulture,
                                                              "Word Exporter Templates Library was not found in site {0}",
                                                              web.Url));
            }

            // Templates match when the field's text equals the list title exactly. Escape makes
            // the title safe inside the CAML XML, for example "R&D" becomes "R&amp;D". Ordering by
            // Created, ascending by default, means the oldest matching template wins.
            var query =
                new SPQuery {
                                Query =
                                    string.Format(CultureInfo.InvariantCulture,
                                                  "<Where><Eq><FieldRef Name='{0}' /><Value Type='Text'>{1}</Value></Eq></Where><OrderBy><FieldRef Name='Created'></FieldRef></OrderBy>",
                                                  Fields.TemplatesListTitle, SecurityElement.Escape(sourceListTitle))
                            };
            SPListItemCollection templateLibItems = templateList.GetItems(query);
            if (templateLibItems.Count == 0) {
                throw new WordExporterException(string.Format(CultureInfo.InvariantCulture,
                                                              "No Word Exporter template was not found in site {0} for list {1}",
                                                              web.Url, sourceListTitle));
            }

            // File is null when the matching item has no document behind it.
            SPFile templateFile = templateLibItems[0].File;
            if (templateFile == null) {
                throw new WordExporterException(
                    string.Format(CultureInfo.InvariantCulture,
                                  "The associated template for this list is corrupt in site {0}. Please contact your administrator",
                                  web.Url));
            }
            return templateFile;
        }

        /// <summary>
        /// Generates a stream with the export Item
        /// </summary>
        /// <param name="item">
        /// The item to export
        /// </param>
        /// <param name="templateFile">
        /// The template file
        /// </param>
        /// <returns>
        /// The resulting stream
        /// </returns>
        public static Stream GenerateWordExportFile(this SPListItem item, SPFile templateFile) {
            // The exporter fills the template from the item, and the caller becomes the owner of
            // the returned stream.
            var exporter = new ListItemWordExporter(item, templateFile);
            return exporter.Export();
        }
    }
}
