/*
 * Contract with one callback, ReadFinished, which takes no arguments and returns nothing.
 */
namespace ZALLENIX.MelnoFen.Db
{
    public interface IDataItem
    {
        void ReadFinished();
    }
}
