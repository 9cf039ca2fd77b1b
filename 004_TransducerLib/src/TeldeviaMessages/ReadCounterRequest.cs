namespace TransducerLib.TeldeviaMessages
{
    /// <summary>
    /// Model to read a counter from device over TELDEVIA protocol.
    /// </summary>
    /// <seealso cref="CommandRequestBase" />
    class ReadCounterRequest : CommandRequestBase
    {

        /// <summary>
        /// Gets or sets the number of the item.
        /// </summary>
        public int item { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="ReadCounterRequest"/> class.
        /// </summary>
        /// <param name="id">The id of the message in this communication session.</param>
        /// <param name="itemNumber">The item number.</param>
        public ReadCounterRequest(int id, int itemNumber) 
            : base("read", "counter", id)
        {
            // Counter number sent as item; the device is always "counter".
            item = itemNumber;
        }
    }
}
