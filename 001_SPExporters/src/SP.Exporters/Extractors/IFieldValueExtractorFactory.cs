/*
 * Picks an extractor for a field, given format text that may be empty.
 */
using Microsoft.SharePoint;

namespace SP.Exporters.Extractors
{
    public interface IFieldValueExtractorFactory
    {
        IFieldValueExtractor CreateReplacer(SPField field, string format);
    }
}
