namespace TransducerLib.TeldeviaMessages
{
    /// <summary>
    /// Model for a read EEPROM request via trg eelib.
    /// </summary>
    /// <seealso cref="CommandRequestBase" />
    public class ReadEelibRequest : CommandRequestBase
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
        /// Initializes a new instance of the <see cref="ReadEelibRequest"/> class.
        /// </summary>
        /// <param name="device">The device that will work on the message.</param>
        /// <param name="id">The id of the message in this communication session.</param>
        /// <param name="chipName">The TELDEVIA chip name.</param>
        /// <param name="groupNumber">The group number.</param>
        /// <param name="itemNumber">The item number.</param>
        public ReadEelibRequest(string device, int id, string chipName,int groupNumber,int itemNumber)
            : base("read", device, id)
        {
            // EELIB reads always use access level 3; chip, group and item together address one
            // item.
            type = "eelib";
            chip = chipName;
            group = groupNumber;
            item = itemNumber;
            // Fixed access level, the same one used for the EELIB close.
            acl = 3;
        }
    }
}
