namespace TransducerLib.TeldeviaMessages
{
    /// <summary>
    /// Basic structure of a TELDEVIA command reply.
    /// </summary>
    public class CommandReplyBase
    {
        /// <summary>
        /// Gets or sets the command, e.g. "read".
        /// </summary>
        public string cmd { get; set; } = "";
        /// <summary>
        /// Gets or sets the device, e.g. "stmd". 
        /// </summary>
        public string dev { get; set; } = "";

        /// <summary>
        /// Gets or sets the status text.
        /// </summary>
        public string status { get; set; } = "";
        /// <summary>
        /// Gets or sets the reply type.
        /// </summary>
        public string type { get; set; } = "";

        /// <summary>
        /// Gets or sets the data part of the reply.
        /// </summary>
        public string data { get; set; } = "";

        /// <summary>
        /// Gets or sets the type of the item that was read, e.g. "float".
        /// </summary>
        public string itemType { get; set; } = "";

        /// <summary>
        /// Gets or sets the request id.
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandReplyBase"/> class.
        /// </summary>
        public CommandReplyBase()
        {
        }

    }
}
