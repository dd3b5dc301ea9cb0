/*
 * Queue of E with put, timed poll, bulk take or drain into a collection, clear, size and
 * terminate.
 */
using System.Collections.Generic;

namespace BriroVio.Middleware.System.Concurrent
{
    public interface IBlockingQueue<E>
    {
        int Size { get; }
        void TakeAll(ICollection<E> list);
        void Put(E e);
        E Poll(int timeoutPeriod);
        void DrainTo(ICollection<E> list);
        void Clear();
        void Terminate();
    }
}
