/*
 * Wraps a blocking queue of HeapMessage that acts as one end point's inbox: producers call
 * PostMessage, and consumers poll with a timeout or take batches. An application setting can
 * choose the queue class, which is created by reflection, with ListBlockingQueue as the fallback.
 * Reset gives the end point a new id and empties the queue, which lets RalmeLio reuse cached
 * instances.
 */
using System;
using System.Collections.Generic;
using BriroVio.Middleware.System.Concurrent;
using System.Configuration;
using BriroVio.Middleware.Misc;

namespace BriroVio.Middleware.System
{
	public class EndPoint
	{
		public EndPoint( int id )
		{
			string blockingQueueClassName = ConfigurationManager.AppSettings["DralaBexSystemEndPointBlockingQueueClass"];
			// When the setting is absent the default queue is used. If loading, casting or
			// constructing the named type throws, the error is logged and the default queue is
			// used instead.
			if (null == blockingQueueClassName)
			{
				blockingQueue = new ListBlockingQueue<HeapMessage>();
			}
			else
			{
				try
				{
					Type blockingQueueClass = global::System.Type.GetType(blockingQueueClassName, true);
					blockingQueue = (IBlockingQueue<HeapMessage>)Activator.CreateInstance(blockingQueueClass);
				}
				catch (Exception e)
				{
					LoggerHelper.TraceError(e.ToString());
					blockingQueue = new ListBlockingQueue<HeapMessage>();
				}
			}
			this.id = id;
			// The value -1 leaves the end point outside any application until ApplicationId is
			// assigned.
			applicationId = -1;
		}

		internal IBlockingQueue<HeapMessage> BlockingQueue
		{ 
			get
			{
				return blockingQueue;
			}
		}

		public void Reset( int id )
		{
			this.id = id;
			Clear();
		}

		public void	PostMessage( HeapMessage msg )
		{
			blockingQueue.Put(msg);
		}

        public HeapMessage GetMessage(int timeoutPeriod)
		{
			return blockingQueue.Poll(timeoutPeriod);
		}

		internal void GetMessages( IList<HeapMessage> list )
		{
			blockingQueue.TakeAll(list);
		}

		public void GetMessages( int timeoutPeriod, IList<HeapMessage> list )
		{
			list.Clear();

			// Waits up to timeoutPeriod only for the first message, then drains whatever else is
			// queued without waiting. On timeout the list stays empty.
			HeapMessage result = blockingQueue.Poll(timeoutPeriod);
			if (null != result)
			{
				list.Add(result);
				if (0 == blockingQueue.Size)
				{
					return;
				}
            
				blockingQueue.DrainTo(list);
			}
		}

		public void Clear()
		{
			blockingQueue.Clear();
		}

		public int Size
		{
			get
			{
				return blockingQueue.Size;
			}
		}

		public void GetStats( EndPointStats stats )
		{
			// Raises both high-water marks as needed. For example, counts of 5 then 3 give
			// LastHigh 5 and High 5. After EndPointStats.Reset, a count of 2 gives LastHigh 2
			// while High stays 5.
			stats.MessageCount = Size;
            if (stats.MessageCount > stats.MessageCountLastHigh)
                stats.MessageCountLastHigh = stats.MessageCount;
            if (stats.MessageCountLastHigh > stats.MessageCountHigh)
                stats.MessageCountHigh = stats.MessageCountLastHigh;
		}

		public int Id
		{
			get
			{
				return id;
			}
		}
		public bool WaitInterruptable
		{
			get
			{
				return waitInterruptable;
			}
			set
			{
				waitInterruptable = value;
			}
		}
		public int ApplicationId
		{
			get
			{
				return applicationId;
			}
			set
			{
				applicationId = value;
			}
		}
		

		// fields

		private IBlockingQueue<HeapMessage> blockingQueue;
		private int id;
		private bool waitInterruptable;
        private int applicationId;
	}	
}
