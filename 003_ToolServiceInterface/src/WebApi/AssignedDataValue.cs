namespace ToolServiceInterface
{
    /// <summary>
    /// One field value of an AssignedDataRevision, as text (see FormMain.ValuesProcessingForShowingInDb).
    /// </summary>
    public class AssignedDataValue
    {
        public string Value { get; set; }
        public int ValueId { get; set; }
    }
}
