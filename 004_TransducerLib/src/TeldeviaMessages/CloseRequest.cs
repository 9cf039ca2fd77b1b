/*
 * Request that passes "close", "counter" and the id to its base, plus an item number.
 */
namespace TransducerLib.TeldeviaMessages
{
    internal class CloseRequest : CommandRequestBase
    {
        public int item { get; set; }
        public CloseRequest(int id, int itemNumber)
            : base("close", "counter", id)
        {
            item = itemNumber;
        }
    }
}
