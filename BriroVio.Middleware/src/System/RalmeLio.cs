/*
 * Acts as the process-wide registry of end points and managed end points, reached through the
 * static Instance. It issues end point ids and keeps id-to-end-point and id-to-managed-end-point
 * maps, each guarded by a lock on the map itself. It recycles up to 20 disposed EndPoint objects
 * in a stack-like cache. For an application, it can terminate all managed end points, join their
 * threads later, and wake waiting end points by posting an error-status message.
 */
using System;
using System.Collections.Generic;
using BriroVio.Middleware.Misc;
using BriroVio.Middleware.System.Concurrent;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.System
{
    public class RalmeLio
    {
        // Cache a few EndPointIds / EndPoints to reduce GC.
        private const int MaxCachedEndPoints = 20;
        private const int MaxUnsignedShortMinus2 = 65533;

        /// <summary>
        /// Number of filled slots at the front of cachedEndPoints, guarded by the lock on that
        /// array.
        /// </summary>
        private int cachedEndPointsCount = 0;
        private int generatedId;
        private EndPoint[] cachedEndPoints = new EndPoint[MaxCachedEndPoints];

        /// <summary>
        /// EndPoint id -> ManagedEndPoint
        /// </summary>
        private IDictionary<int, ManagedEndPoint> managedEndPointMap = new Dictionary<int, ManagedEndPoint>();

        /// <summary>
        /// End points that PostDiesToThreads terminated, kept until WaitForThreadsToExit joins them
        /// </summary>
        private List<ManagedEndPoint> terminatedEndPoints = new List<ManagedEndPoint>();

        /// <summary>
        ///  EndpointId -> EndPoint
        /// </summary>
        private IDictionary<int, EndPoint> endPointMap = new Dictionary<int, EndPoint>();

        private object generatedIdLock = new object();

        private RalmeLio()
        { }

        public static RalmeLio Instance
        {
            get
            {
                return instance;
            }
        }

	    private int GenerateId()
        {
            lock (generatedIdLock)
            {
                // Ids count up from 1 to 65534. The call after 65534 resets the counter to 100 and
                // returns 101, so ids below 101 are issued only on the first pass.
                if (generatedId > MaxUnsignedShortMinus2)     // (max substitute id is FFFD)
                {
                    generatedId = 100;
                }

                ++generatedId;
                return generatedId;
            }
        }

        /// <summary>
        /// For support of 'XXXSync' methods. Unit test helper function only.
        /// </summary>
	    public EndPoint GetEndPoint(int id)
        {
            EndPoint endPoint;

            lock (endPointMap)
            {
                // Returns null when no end point with that id is registered.
                endPointMap.TryGetValue(id, out endPoint);
                return endPoint;
            }
        }

        /// <summary>
        /// Creates a private end point.
        /// This sets the appplication id to -1 - which means it's not managed by a specific application.
        /// </summary>
        public EndPoint CreateEndPoint()
        {
            return CreateEndPoint(false);
        }

        public EndPoint CreateEndPoint(bool allowWaitInterrupt)
        {
            int id = GenerateId();
            lock (endPointMap)
            {
                // Skips ids still held by live end points, which matters once the id counter has
                // wrapped.
                while (endPointMap.ContainsKey(id))
                {
                    id = GenerateId();
                }
            }
            // A cached end point is reset to the new id with its queue emptied. Otherwise a new
            // one is built, which reads configuration and may use reflection.
            EndPoint endPoint = GetCachedEndPoint(id);
            if (endPoint == null)
            {
                endPoint = new EndPoint(id);
            }
            endPoint.WaitInterruptable = allowWaitInterrupt;
            // Even a recycled end point goes back to -1, so it is not tied to its previous
            // application.
            endPoint.ApplicationId = -1;
            lock (endPointMap)
            {
                endPointMap.Add(endPoint.Id, endPoint);                
            }

            return endPoint;
        }

        public void DisposeEndPoint(int id)
        {
            EndPoint endPoint;
            lock (endPointMap)
            {
                endPointMap.TryGetValue(id, out endPoint);
                if (endPoint != null)
                {
                    endPointMap.Remove(id);
                }
            }
            if (endPoint != null)
            {
                // The object goes into the cache only when fewer than 20 are held; otherwise it is
                // dropped.
                PutCachedEndPoint(endPoint);
            }
        }

        private void PutCachedEndPoint(EndPoint endPoint)
        {
            lock (cachedEndPoints)
            {
                if (cachedEndPointsCount < MaxCachedEndPoints)
                {
                    cachedEndPoints[cachedEndPointsCount++] = endPoint;
                }
            }
        }

        private EndPoint GetCachedEndPoint(int id)
        {
            lock (cachedEndPoints)
            {
                if (cachedEndPointsCount > 0)
                {
                    // Takes the most recently cached end point first.
                    --cachedEndPointsCount;
                    EndPoint ret = cachedEndPoints[cachedEndPointsCount];
                    cachedEndPoints[cachedEndPointsCount] = null;
                    ret.Reset(id);
                    return ret;
                }
                else
                {
                    return null;
                }
            }
        }

        // managed end point interface

        public ManagedEndPoint CreateManagedEndPoint(IComponent component, bool startThread, int applicationId)
        {
            EndPoint endPoint = CreateEndPoint();
            endPoint.ApplicationId = applicationId;
            ManagedEndPoint managedEndPoint = new ManagedEndPoint(endPoint, component, startThread, applicationId);
            lock (managedEndPointMap)
            {
                managedEndPointMap.Add(endPoint.Id, managedEndPoint);
            }
            return managedEndPoint;
        }

        public void DisposeManagedEndPoint(ManagedEndPoint managedEndPoint, int applicationId)
        {
            lock (managedEndPointMap)
            {
                managedEndPointMap.Remove(managedEndPoint.EndPoint.Id);
            }
        }

        public void PostDiesToThreads(int applicationId)
        {
            IList<ManagedEndPoint> alive;
            lock (managedEndPointMap)
            {
                // Works on a snapshot because Terminate calls DisposeManagedEndPoint, which
                // removes the entry from managedEndPointMap, and changing a Dictionary while
                // enumerating it throws.
                alive = new List<ManagedEndPoint>(managedEndPointMap.Values);
            }
            foreach (ManagedEndPoint managedEndPoint in alive)
            {
                if (managedEndPoint.ApplicationId == applicationId)
                {
                    lock (managedEndPointMap)
                    {
                        // Recorded before Terminate removes it from the map, so
                        // WaitForThreadsToExit can still find and join it.
                        terminatedEndPoints.Add(managedEndPoint);
                    }
                    managedEndPoint.Terminate();
                }
            }
        }

        public void WaitForThreadsToExit(int applicationId)
        {
            List<ManagedEndPoint> alive;
            lock (managedEndPointMap)
            {
                alive = new List<ManagedEndPoint>(managedEndPointMap.Values);
                // Joins both live and terminated end points of the application, and forgets the
                // terminated ones so a later call does not join them again.
                alive.AddRange(terminatedEndPoints);
                terminatedEndPoints.RemoveAll(managedEndPoint => managedEndPoint.ApplicationId == applicationId);
            }
            foreach (ManagedEndPoint managedEndPoint in alive)
            {
                if (managedEndPoint.ApplicationId == applicationId)
                { 
                    // Joining happens outside the lock, so other registry calls are not blocked
                    // while threads finish.
                    managedEndPoint.WaitForThreadToExit();
                }
            }
        }

        public void InterruptWaitingThreads(StatusCode errorStatusCode, int applicationId)
        {
            // A single message instance carrying the error status is posted to every matching end
            // point. A SyncRequestId waiting in GetResponse receives it and, when that status is
            // not pending, disposes itself if autoDispose is on.
            HeapMessage hm = new HeapMessage();
            hm.StatusCode = errorStatusCode;
            lock(endPointMap)
            {
                foreach (EndPoint endPoint in endPointMap.Values)
                {
                    // Only end points created with allowWaitInterrupt and tagged with this
                    // application id are woken.
                    if (endPoint.WaitInterruptable && applicationId == endPoint.ApplicationId)
                    {
                        endPoint.PostMessage(hm);
                    }
                }
            }
        }

        // static fields

		// singleton instance of RalmeLio
        static private RalmeLio instance = new RalmeLio();

    }    
}
