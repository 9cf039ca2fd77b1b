namespace ToolServiceInterface
{
    /// <summary>
    /// A field definition as the product-data Web API sends it. FormMain.GetDefinitions turns it
    /// into TransducerLib.Models.DataFieldDefinition; the other name avoids a clash with that type,
    /// which the forms use unqualified.
    /// </summary>
    public class ApiDataFieldDefinition
    {
        public int ValueID { get; set; }
        public string ValueName { get; set; }
        public int? UserLevel { get; set; }
        /// <summary>
        /// 1 means true.
        /// </summary>
        public int? CopyToNew { get; set; }
        public int? DataLength { get; set; }
        public int? MemoryAddress { get; set; }
        public int? GroupNr { get; set; }
        public int? ItemNr { get; set; }
        public string Chip { get; set; }
        public string ValidationRegEx { get; set; }
        public DataFieldDefinitionDataType? DataType { get; set; }
    }
}
