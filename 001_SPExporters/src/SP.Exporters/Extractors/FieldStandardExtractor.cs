/*
 * Renders any field as SharePoint's display text for the item's value, read by field id.
 */
using Microsoft.SharePoint;

namespace SP.Exporters.Extractors
{
    public class FieldStandardExtractor : IFieldValueExtractor
    {
        public SPField Field { get; set; }

        public FieldStandardExtractor(SPField field)
        {
            Field = field;
        }

        public string GetFieldValue(SPListItem item)
        {
            return Field.GetFieldValueAsText(item[Field.Id]);
        }
    }
}
