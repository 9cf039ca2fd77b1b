namespace TransducerLib.TeldeviaMessages
{
    /// <summary>
    /// Model to close a device with TELDEVIA protocol, e.g. the examplary 'tim'.
    /// It's mainly used to close the eelib.
    /// </summary>
    /// <seealso cref="CommandRequestBase" />
    class CloseDeviceRequest : CommandRequestBase
    {
        /// <summary>
        /// Gets or sets the type the message is addressed to.
        /// </summary>
        public string type { get; set; }

        /// <summary>
        /// Gets or sets the chip name, e.g. 'fxtr4460r7'.
        /// </summary>
        public string chip { get; set; }

        /// <summary>
        /// Gets or sets the group number.
        /// </summary>
        public int group { get; set; }

        /// <summary>
        /// Gets or sets the number of the item.
        /// </summary>
        public int item { get; set; }

        /// <summary>
        /// Gets or sets the access level to use.
        /// </summary>
        public int acl { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CloseDeviceRequest"/> class.
        /// </summary>
        /// <param name="device">The device that will work on the message.</param>
        /// <param name="id">The id of the message in this communication session.</param>
        /// <param name="chipName">The TELDEVIA chip name.</param>
        /// <param name="groupNumber">The group number.</param>
        /// <param name="itemNumber">The item number.</param>
        public CloseDeviceRequest(string device, int id, string chipName, int groupNumber, int itemNumber)
            : base("close", device, id)
        {
            // Closes the EELIB access on the device with the same fixed access level 3 used when
            // reading.
            type = "eelib";
            chip = chipName;
            group = groupNumber;
            item = itemNumber;
            // Access level 3 matches the one ReadEelibRequest uses.
            acl = 3;
        }
    }
}
