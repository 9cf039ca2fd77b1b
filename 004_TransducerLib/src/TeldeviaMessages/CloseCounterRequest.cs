namespace TransducerLib.TeldeviaMessages
{
    /// <summary>
    /// Model to close a counter with TELDEVIA protocol.
    /// </summary>
    /// <seealso cref="CommandRequestBase" />
    class CloseCounterRequest : CommandRequestBase
    {

        /// <summary>
        /// Gets or sets the number of the item.
        /// </summary>
        public int item { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="CloseCounterRequest"/> class.
        /// </summary>
        /// <param name="id">The id of the message in this communication session.</param>
        /// <param name="itemNumber">The item number.</param>
        public CloseCounterRequest(int id, int itemNumber) 
            : base("close", "counter", id)
        {
            // Counter item number; it must match the one used in the preceding write.
            item = itemNumber;
        }
    }
}
