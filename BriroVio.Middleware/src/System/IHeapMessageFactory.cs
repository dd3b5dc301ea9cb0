/*
 * Creates heap messages by type and length, and takes them back for disposal.
 */
namespace BriroVio.Middleware.System
{
    public interface IHeapMessageFactory
    {
        HeapMessage CreateHeapMessage(int messageType, int length);
        void DisposeHeapMessage(HeapMessage heapMessage);
    }
}
