/*
 * A service that exposes its EndPoint and can be terminated.
 */
using BriroVio.Middleware.System;

namespace BriroVio.Middleware.Service
{
    public interface IService
    {
        void Terminate();
        EndPoint EndPoint { get; }
    }
}
