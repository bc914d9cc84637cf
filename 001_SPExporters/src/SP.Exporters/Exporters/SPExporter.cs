/*
 * Base for exporters that turn a SharePoint object into a stream by filling a template file.
 * ExporterException is the error type the exporters and extractors throw.
 */
using System.IO;
using Microsoft.SharePoint;

namespace SP.Exporters
{
    public class ExporterException : System.Exception
    {
        public ExporterException(string message) : base(message) { }

        public ExporterException(string message, System.Exception inner) : base(message, inner) { }
    }

    public abstract class SPExporter
    {
        public SPSecurableObject SPEntity { get; set; }
        public SPFile TemplateFile { get; set; }

        protected SPExporter(SPSecurableObject spEntity, SPFile templateFile)
        {
            SPEntity = spEntity;
            TemplateFile = templateFile;
        }

        /// <summary>
        /// Subclasses decide how the template and the entity are combined.
        /// </summary>
        public abstract Stream Export();
    }
}
