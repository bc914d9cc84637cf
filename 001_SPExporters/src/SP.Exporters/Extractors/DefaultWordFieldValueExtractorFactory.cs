/*
 * Chooses an extractor by the field's SharePoint type. DateTime fields receive the format text and
 * URL fields receive whatever MainDocumentPart holds at call time. All other fields get a plain
 * text extractor that ignores the format.
 */
using System;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.SharePoint;

namespace SP.Exporters.Extractors
{
    public class DefaultWordFieldValueExtractorFactory : IFieldValueExtractorFactory
    {
        public OpenXmlPart MainDocumentPart { get; set; }

        public IFieldValueExtractor CreateReplacer(SPField field, string format)
        {
            switch (field.Type)
            {
                case SPFieldType.DateTime:
                    return new FieldDateTimeExtractor(field, format);
                case SPFieldType.URL:
                    return new FieldUrlExtractor(field, MainDocumentPart);
                default:
                    return new FieldStandardExtractor(field);
            }
        }
    }
}
