namespace TransducerLib.Models
{
    /// <summary>
    /// Class to hold default values for DataFieldDefinitions
    /// </summary>
    public class DefaultDataValue
    {
        /// <summary>
        /// Refers to DataFieldDefinition.ValueID.
        /// </summary>
        public int ValueID { get; set; }
        public string DefaultValue { get; set; } = string.Empty;
    }
}
