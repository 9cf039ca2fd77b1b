namespace TransducerLib.Models
{
    /// <summary>
    /// Class to hold transducer memory field definition data
    /// </summary>
    public class DataFieldDefinition
    {
        /// <summary>
        /// Used as the key for value dictionaries and for DefaultDataValue.
        /// </summary>
        public int ValueID { get; set; }
        public string Chip { get; set; }
        public int? GroupNr { get; set; }
        public int? ItemNr { get; set; }
        public TrdMemoryDataType DataType { get; set; }
        /// <summary>
        /// Null means the length comes from the data type.
        /// </summary>
        public int? DataLength { get; set; }
        public int MemoryAddress { get; set; }
        public string ValueName { get; set; } = string.Empty;
        public int? UserLevel { get; set; }    // max. level at which this field is visible in memory editor
        public bool? CopyToNew { get; set; }
        public bool? KeepInRepairMode { get; set; }

        /// <summary>
        /// Empty means no pattern is applied.
        /// </summary>
        public string ValidationRegEx { get; set; } = string.Empty;
    }
}
