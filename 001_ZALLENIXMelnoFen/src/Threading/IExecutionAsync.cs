/*
 * Declares members to start, cancel, close and wait, with a timeout, on an execution.
 */
namespace ZALLENIX.MelnoFen.Threading
{
    public interface IExecutionAsync
    {
        void Start();
        void WaitFinishing(int timeout);
        void Close();
        void CancelAsync();
        bool CanExecute { get; }
    }
}
