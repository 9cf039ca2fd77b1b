/*
 * Lists the memory field encodings a DataFieldDefinition declares through its DataType property.
 */
namespace TransducerLib.Models
{
    /// <summary>
    /// Supported DataFieldDefinition memory data types
    /// </summary>
    public enum TrdMemoryDataType
    {
        /// <summary>
        /// The codes are explicit and not sequential, so renumbering them changes how stored
        /// DataType values map back to members.
        /// </summary>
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
