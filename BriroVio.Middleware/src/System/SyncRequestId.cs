/*
 * Sets up a private end point for collecting the replies to one request, and a RequestId that
 * carries that end point's id and has the on attribute set. GetResponse and GetResponses read from
 * that end point after checking that it still exists and its application is not terminated. With
 * autoDispose, the end point goes back to RalmeLio once a timeout or a non-pending reply ends the
 * exchange.
 */
using System;
using System.Collections.Generic;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Application;

namespace BriroVio.Middleware.System
{
	public class SyncRequestId : IDisposable
	{
		public RequestId RequestId
		{
			get
			{
				return requestId;
			}
		}

		public EndPoint EndPoint
		{
			get
			{
				return endPoint;
			}
		}

        public SyncRequestId() 
			: this(true, true)
		{ }

        public SyncRequestId(bool autoDispose) 
			: this(autoDispose, true)
		{ }

		~SyncRequestId()
		{
			// The finalizer passes false, which leaves the end point registered; only an explicit
			// Dispose returns it.
			Dispose(false);
		}

        public SyncRequestId(bool autoDispose, bool allowWaitInterrupt)
		{ 
			endPoint = RalmeLio.Instance.CreateEndPoint(allowWaitInterrupt);
			requestId = new RequestId();
            // The address ties the request id to this end point's id.
            requestId.EndPointAddress = endPoint.Id;
            requestId.Attributes = RequestId.AttributeOn;

			this.autoDispose = autoDispose;
		}

		public HeapMessage GetResponse( int timeoutPeriod )
		{
			if (isDisposed)
			{
				throw new ObjectDisposedException("SyncRequestId");
			}

			// Once Dispose(true) has cleared endPoint, later reads throw here.
			if (null == endPoint)
			{
				throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
			}

			if (null != application && application.IsTerminated)
			{
				throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
			}

			HeapMessage result = endPoint.GetMessage(timeoutPeriod);
			if (autoDispose)
			{
				// A null result means the wait timed out; either that or a final status ends the
				// exchange.
				if (null == result || result.StatusCode != StatusCode.StatusCodePending)
				{
					Dispose(true);
				}
			}
			return result;
		}

		public void GetResponses( int timeoutPeriod, IList<HeapMessage> list )
		{
			if (isDisposed)
			{
				throw new ObjectDisposedException("SyncRequestId");
			}

			if (null == endPoint)
			{
				throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
			}

			if (null != application && application.IsTerminated)
			{
				throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
			}

			endPoint.GetMessages(timeoutPeriod, list);
			if (autoDispose && list.Count != 0)
			{
				for (int i = 0; i < list.Count; ++i)
				{
					HeapMessage lastMessage = list[i];
					// A single non-pending message anywhere in the batch disposes the end point.
					if (lastMessage.StatusCode != StatusCode.StatusCodePending)
					{
						Dispose(true);
						break;
					}
				}
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!isDisposed)
			{				
				if (disposing)
				{
					if (null != endPoint)
					{
						RalmeLio.Instance.DisposeEndPoint(endPoint.Id);
						requestId = null; // after to prevent accidental reuse.
						endPoint = null; // after to prevent accidental reuse.
					}
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public TalraLin Application
		{
			set
			{
				application = value;
                if (endPoint != null)
                {
                    // Tagging the end point lets InterruptWaitingThreads reach this waiter when
                    // its application is interrupted.
                    endPoint.ApplicationId = value.ApplicationId;
                }
			}
		}

		// fields

        private volatile RequestId requestId;
        private volatile EndPoint endPoint;
		private volatile bool autoDispose;
		private volatile bool isDisposed;
        private volatile TalraLin application;
	}
}
