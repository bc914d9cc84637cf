namespace SP.ListItem.WordExporter.Utils.Constants {
    /// <summary>
    /// Constants for Fields
    /// </summary>
    internal static class Fields {
        /// <summary>
        /// From where the Word Template file is exported.
        /// </summary>
        public const string TemplatesListTitle = "WordExporterTemplatesListTitle";
    }
}
