namespace TransducerLib.Models
{
    /// <summary>
    /// The memory content with meta data
    /// </summary>
    public class ToolMemoryField
    {
        /// <summary>
        /// Boxed value. Its runtime type depends on the field's data type.
        /// </summary>
        public object Value { get; set; }
        /// <summary>
        /// The name is the same one defined in the field definition and is used for display.
        /// </summary>
        public string ValueName { get; set; }

        /// <summary>
        /// Constructor with all params
        /// </summary>
        /// <param name="value">The value</param>
        /// <param name="valueName">Description of the value like as defined in transducer documentation.</param>
        public ToolMemoryField(object value, string valueName) { Value = value; ValueName = valueName; }
    }
}
