namespace TransducerLib.TeldeviaMessages
{
    /// <summary>
    /// Basic structure of a TELDEVIA command request.
    /// </summary>
    public class CommandRequestBase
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
        /// Initializes a new instance of the <see cref="CommandRequestBase"/> class.
        /// </summary>
        public CommandRequestBase() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandRequestBase"/> class.
        /// </summary>
        /// <param name="command">The command to execute.</param>
        /// <param name="device">The device.</param>
        /// <param name="messageId">Id of the request.</param>
        public CommandRequestBase(string command, string device, int messageId)
        {
            cmd = command;
            dev = device;
            // Serialized along with context, so each message carries the session id; the default
            // constructor leaves id 0.
            id = messageId;
        }

        /// <summary>
        /// Gets or sets the request id.
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// Gets or sets the context using the authentication key.
        /// </summary>
        public string context { get; set; }
    }
}
