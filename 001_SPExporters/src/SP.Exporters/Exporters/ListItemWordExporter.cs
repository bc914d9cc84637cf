/*
 * Fills a Word template stored in SharePoint with values from one list item. Export copies the
 * template bytes into a MemoryStream, opens it as an editable package, and rewrites the raw XML of
 * the body, then each header, then each footer. The changes land in the stream when the package is
 * disposed, and the caller owns the returned stream. Before each part is rewritten,
 * ConfigExtractorFactory points the factory at that part, because hyperlinks for URL fields must
 * be registered in the part that will hold them.
 */
using System;
using System.IO;
using System.Security;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.SharePoint;
using SP.Exporters.Extractors;

namespace SP.Exporters
{
    public class ListItemWordExporter : SPExporter
    {
        /// <summary>
        /// Checks SPEntity on every read and throws ExporterException when it is not an SPListItem,
        /// which can happen because SPEntity has a public setter.
        /// </summary>
        public SPListItem ListItem
        {
            get
            {
                var item = SPEntity as SPListItem;
                if (item == null) throw new ExporterException("ListItemWordExporter can only export list items");

                return item;
            }
        }

        public IFieldValueExtractorFactory ExtractorFactory { get; set; }
        public IStandardTokenValueExtractor StandardTokenValueExtractor { get; set; }

        public ListItemWordExporter(SPListItem item, SPFile templateFile)
            : base(item, templateFile)
        {
            ExtractorFactory = new DefaultWordFieldValueExtractorFactory();
            StandardTokenValueExtractor = new StandardTokenValueExtractor();
        }

        public ListItemWordExporter(SPListItem item, SPFile templateFile, IFieldValueExtractorFactory factory)
            : base(item, templateFile)
        {
            ExtractorFactory = factory;
            StandardTokenValueExtractor = new StandardTokenValueExtractor();
        }

        public override Stream Export()
        {
            var byteArray = TemplateFile.OpenBinary();
            var stream = new MemoryStream();
            stream.Write(byteArray, 0, byteArray.Length);
            // When Open rejects the bytes as a package, the FileFormatException is swallowed and
            // the stream is returned holding the untouched template.
            try
            {
                using (var wordDoc = WordprocessingDocument.Open(stream, true))
                {
                    ConfigExtractorFactory(wordDoc);

                    wordDoc.MainDocumentPart.Document.InnerXml = UpdateXml(wordDoc.MainDocumentPart.Document.InnerXml);

                    foreach (var headerPart in wordDoc.MainDocumentPart.HeaderParts)
                    {
                        ConfigExtractorFactory(headerPart);
                        headerPart.Header.InnerXml = UpdateXml(headerPart.Header.InnerXml);
                    }
                    foreach (var footerPart in wordDoc.MainDocumentPart.FooterParts)
                    {
                        ConfigExtractorFactory(footerPart);
                        footerPart.Footer.InnerXml = UpdateXml(footerPart.Footer.InnerXml);
                    }
                }
            }
            catch (FileFormatException)
            {

            }
            return stream;
        }

        protected virtual string UpdateXml(string documentXml)
        {
            // Field tokens are replaced before built-in ones. Neither token kind may contain < or
            // >, so a token matches only while it lies inside one text node; a token that Word
            // split across runs is left as it is.
            var fieldValueTokenRegex = new Regex("#=[^=^#^<^>]*=#");
            var result = fieldValueTokenRegex.Replace(documentXml, FieldValueTokenMatch);
            var builtInTokenRegex = new Regex("@@[^@^<^>]*@@");
            result = builtInTokenRegex.Replace(result, BuiltInTokenMatch);
            return result;
        }

        protected virtual string FieldValueTokenMatch(Match match)
        {
            var matchAsString = match.ToString();

            var formatRegex = new Regex("{([^}]+)}");
            var formatMatch = formatRegex.Match(matchAsString);
            // Example: #=Due{dd.MM.yyyy}=# gives the format dd.MM.yyyy with its braces stripped.
            // Removing that braced part and the #= and =# markers then leaves the field name Due.
            // Without braces the format is empty.
            var format = formatMatch.Success ? formatMatch.ToString().Substring(1, formatMatch.ToString().Length - 2) : string.Empty;


            var fieldName = formatMatch.Success ? matchAsString.Replace(formatMatch.ToString(), string.Empty).Replace("#=", string.Empty).Replace("=#", string.Empty) : matchAsString.Replace("#=", string.Empty).Replace("=#", string.Empty);
            SPField field;
            try
            {
               // An unknown field name makes GetField throw ArgumentException, and the token is
               // replaced with nothing.
               field = ListItem.ParentList.Fields.GetField(fieldName);
            }
            catch (ArgumentException)
            {
                return string.Empty;
            }

            var replacer = ExtractorFactory.CreateReplacer(field, format);
            var value = replacer.GetFieldValue(ListItem);
            var urlExtractor = replacer as FieldUrlExtractor;
            // Hyperlink markup from a URL extractor bound to a part is raw XML and goes in
            // unescaped. Every other value is escaped so that characters such as & or < cannot
            // break the part XML.
            if (urlExtractor != null && urlExtractor.MainDocumentPart != null)
            {
                return value;
            }
            return SecurityElement.Escape(value);   

        }

        protected virtual string BuiltInTokenMatch(Match match)
        {
            var matchAsString = match.ToString();

            var formatRegex = new Regex("{([^}]+)}");
            var formatMatch = formatRegex.Match(matchAsString);
            var format = formatMatch.Success ? formatMatch.ToString().Substring(1, formatMatch.ToString().Length - 2) : string.Empty;

            // Example: @@now{HH:mm}@@ yields the format HH:mm and the token name NOW. The name is
            // upper-cased so it matches the extractor's names whatever case the template uses.
            var tokenName = formatMatch.Success ? matchAsString.Replace(formatMatch.ToString(), string.Empty).Replace("@@", string.Empty) : matchAsString.Replace("@@", string.Empty);
            tokenName = tokenName.ToUpper();
            return SecurityElement.Escape(StandardTokenValueExtractor.GetFieldValue(tokenName, format));
        }

        protected virtual void ConfigExtractorFactory(object configObject)
        {
            // Accepts the whole document, which stands for its main part, or a single header or
            // footer part. Any other object, or a factory of another type, leaves the factory
            // unchanged.
            var wordDoc = configObject as WordprocessingDocument;
            var part = wordDoc != null ? wordDoc.MainDocumentPart : configObject as OpenXmlPart;
            if (part != null)
            {
                var currentFactory = ExtractorFactory as DefaultWordFieldValueExtractorFactory;
                if (currentFactory != null)
                {
                    currentFactory.MainDocumentPart = part;
                }
            }
           
        }

    }
}
