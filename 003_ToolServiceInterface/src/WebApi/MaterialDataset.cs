namespace ToolServiceInterface
{
    /// <summary>
    /// A material of a group. The callers trim MatNo without a null check, so the API always sends
    /// it.
    /// </summary>
    public class MaterialDataset
    {
        public string MatNo { get; set; }
    }
}
