namespace ToolServiceInterface
{
    /// <summary>
    /// Data type of an API field definition. FormMain.GetDefinitions checks a value against this
    /// enum and casts it to TrdMemoryDataType, so names and numbers are those of TrdMemoryDataType.
    /// </summary>
    public enum DataFieldDefinitionDataType
    {
        String = 1,
        Int32 = 3,
        Float = 16,
        Int16 = 17,
        Int24 = 18,
        Raw = 19,
        UInt8 = 21,
        UInt16 = 22,
        UInt32 = 24,
        UnixDateTime = 27,
        UInt32LE = 28,
        UInt16LE = 29,
    }
}
