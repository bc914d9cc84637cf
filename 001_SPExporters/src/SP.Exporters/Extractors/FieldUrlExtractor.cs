/*
 * Turns a URL field into either plain text or Word hyperlink markup. With no part set, it returns
 * the bare URL. With a part set, it finds or adds an external hyperlink relationship for the URL
 * in that part, and returns raw XML for a Hyperlink element that shows the link's description. The
 * relationship id only resolves inside that part, so the part must be the one whose XML receives
 * the string.
 */
using System;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.SharePoint;

namespace SP.Exporters.Extractors
{
    public class FieldUrlExtractor : IFieldValueExtractor
    {
        public FieldUrlExtractor(SPField field, OpenXmlPart mainDocumentPart)
        {
            Field = field;
            MainDocumentPart = mainDocumentPart;
        }

        public OpenXmlPart MainDocumentPart { get; set; }
        public SPField Field { get; set; }

        public string GetFieldValue(SPListItem item)
        {
            var siteLink = item[Field.Id] as string;
            // An empty cell yields empty text, with no relationship added.
            if (string.IsNullOrEmpty(siteLink))
            {
                return string.Empty;
            }

            var link = new SPFieldUrlValue(siteLink);
            if (link == null)
            {
                throw new WordExporterException("This is not a URL Field. Field  ----   " + Field.InternalName);
            }
            if (MainDocumentPart == null)
            {
                return link.Url;
            }           

            var uri = new Uri(link.Url);
            // Reusing a matching relationship keeps repeated tokens for the same URL from adding
            // duplicate entries to the part.
            var rel = MainDocumentPart.HyperlinkRelationships.FirstOrDefault(r => r.Uri == uri);
            if (rel == null)
            {
                // The true argument marks the target as external to the package.
                rel = MainDocumentPart.AddHyperlinkRelationship(uri, true);
            }
            var linkRelationId = rel.Id;
            // Only p.FirstChild, the Hyperlink, is serialized; the Paragraph just parents it while
            // it is built.
            var p = new Paragraph
                (
                    new Hyperlink
                        (
                            new ProofError { Type = ProofingErrorValues.SpellStart },
                            new Run
                                (
                                    new RunProperties
                                        (
                                           new RunStyle { Val = "Hyperlink" }

                                        ),                                         
                                    new Text(link.Description)
                                )
                        ) { History = true, Id = linkRelationId }


                );

            // the hyperlink closes the token's run and stands in its paragraph
            return "</w:t></w:r>" + p.FirstChild.OuterXml + "<w:r><w:t>";
        }
    }
}
