/*
 * A waiting queue of operations; a consumer dequeues each one and calls Execute on it.
 */
namespace VelteTix.Utils
{
    public class OperationQueue : WaitingQueue<QueueOperation>
    {
    }

    public interface QueueOperation
    {
        void Execute();
    }
}
