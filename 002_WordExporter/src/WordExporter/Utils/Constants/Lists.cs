namespace SP.ListItem.WordExporter.Utils.Constants {
    /// <summary>
    /// Constants for Lists
    /// </summary>
    internal static class Lists {
        /// <summary>
        /// Title of the list were you keep all the models for export
        /// </summary>
        public const string Templates = "Word Exporter Templates Library";

        /// <summary>
        /// Description of the Templates list
        /// </summary>
        public const string TemplatesDescription = "";
    }
}
