/*
 * Resolves an upper-cased built-in token name and its format to text.
 */
using Microsoft.SharePoint;

namespace SP.Exporters.Extractors
{
    public interface IStandardTokenValueExtractor
    {
        string GetFieldValue(string standardTokenField, string format);
    }
}
