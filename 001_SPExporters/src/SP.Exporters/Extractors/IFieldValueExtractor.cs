/*
 * Turns one field of a list item into replacement text.
 */
using Microsoft.SharePoint;

namespace SP.Exporters.Extractors
{
    public interface IFieldValueExtractor
    {
        SPField Field { get; set; }
        string GetFieldValue(SPListItem item);
    }
}
