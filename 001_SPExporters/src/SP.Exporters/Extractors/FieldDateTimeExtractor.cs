/*
 * Renders a DateTime field of a list item, applying the token's format when one is given.
 */
using Microsoft.SharePoint;
using System;
using System.Globalization;

namespace SP.Exporters.Extractors
{
    public class FieldDateTimeExtractor : IFieldValueExtractor
    {
        public SPField Field { get; set; }
        public string Format { get; set; }

        public FieldDateTimeExtractor(SPField field, string format)
        {
            Field = field;
            Format = format;
        }

        public string GetFieldValue(SPListItem item)
        {
            var dateTimeField = Field as SPFieldDateTime;
            if (dateTimeField == null)
            {
                // A field that is not an SPFieldDateTime cannot be rendered here and aborts the
                // export.
                throw new ExporterException(
                    "This is not a DateTime Field. ----- Field name: " + Field.Title);
            }
            var val = item[Field.Id] as DateTime?;
            // A stored date with a non-empty format such as yyyy-MM-dd is formatted in the current
            // UI culture. An empty cell or a missing format falls back to SharePoint's own text.
            return val != null && !string.IsNullOrEmpty(Format) ? val.Value.ToString(Format, CultureInfo.CurrentUICulture) : dateTimeField.GetFieldValueAsText(item[Field.Id]);
        }
    }
}
