/*
 * Error thrown by the URL extractor; catching ExporterException also catches it.
 */
using System;

namespace SP.Exporters
{
    public class WordExporterException : ExporterException
    {
        public WordExporterException(string message) : base(message) { }

        public WordExporterException(string message, Exception inner) : base(message, inner) { }
    }

}
