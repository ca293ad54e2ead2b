namespace Tool.Parsers.JSON
{
    /// <summary>
    /// Represent qualified XML element name.
    /// </summary>
    internal class QualifiedName
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QualifiedName" /> class.
        /// </summary>
        /// <param name="prefix">The prefix.</param>
        /// <param name="namepsace">The namepsace.</param>
        public QualifiedName(string prefix, string namepsace)
        {
            // Neither value is checked; both may be null or empty and can be changed later through
            // the setters.
            Prefix = prefix;
            Namespace = namepsace;
        }

        /// <summary>
        /// Gets the prefix.
        /// </summary>
        /// <value>
        /// The prefix.
        /// </value>
        public string Prefix { get; set; }

        /// <summary>
        /// Gets the namespace.
        /// </summary>
        /// <value>
        /// The namespace.
        /// </value>
        public string Namespace { get; set; }
    }
}
