namespace Draroro.XML
{
    /// <summary>
    /// Properties used to reconstruct the DocType XML node
    /// </summary>
    public class SerializationDocType
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string name { get; set; }

        /// <summary>
        /// Gets or sets the pubid.
        /// </summary>
        /// <value>
        /// The pubid.
        /// </value>
        public string pubid { get; set; }

        /// <summary>
        /// Gets or sets the sysid.
        /// </summary>
        /// <value>
        /// The sysid.
        /// </value>
        public string sysid { get; set; }

        /// <summary>
        /// Gets or sets the subset.
        /// </summary>
        /// <value>
        /// The subset.
        /// </value>
        public string subset { get; set; }
    }
}
