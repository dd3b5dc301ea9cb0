/*
 * Pairs an EndPoint with IComponent handlers and, optionally, a thread that keeps taking batches
 * from the end point's queue and dispatching each message. Dispatch first picks a handler by
 * destination port, falling back to the default component. It then uses the request attributes to
 * call OnResponse, OnRequest or OnMessage. Terminate stops the loop, terminates the queue and
 * unregisters from RalmeLio, after which WaitForThreadToExit joins the thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using BriroVio.Middleware.Misc;

namespace BriroVio.Middleware.System
{
	public class ManagedEndPoint
	{
		public ManagedEndPoint( bool startThread, int applicationId )
		{
			// The end point comes from RalmeLio with application id -1, and the default component
			// stays null until it is set.
			endPoint = RalmeLio.Instance.CreateEndPoint();
			component = null;
			this.applicationId = applicationId;
			if (startThread)
			{
				StartThread();
			}
		}

		public ManagedEndPoint( EndPoint endPoint, IComponent component, bool startThread, int applicationId )
		{
			this.endPoint = endPoint;
			this.component = component;
			this.applicationId = applicationId;
			if (startThread)
			{
				StartThread();
			}
		}

		public EndPoint EndPoint
		{
			get
			{
				return endPoint;
			}
		}

		public IComponent Component
		{
            get
            {
                return component;
            }
            set
            {
                component = value;
            }
		}

		public void SetComponent( IComponent component, int port )
		{
			if (0 == port)
			{
				// backward compatible
				this.component = component;
				return;
			}
			
			// Grows the table to exactly port + 1 slots and copies the existing entries. For
			// example, port 3 on an empty table gives four slots, with slots 0 to 2 null.
			if (portToComponent.Length < port + 1)
			{
				IComponent[] newPortToComponent = new IComponent[port + 1];
				Array.Copy(portToComponent, 0, newPortToComponent, 0, portToComponent.Length);
				portToComponent = newPortToComponent;				
			}
			portToComponent[port] = component;
		}

		public int ApplicationId
		{
			get
			{
				return applicationId;
			}
		}

		public void	StartThread()
		{
			// Only one thread may be started while t is set, and Run clears t when its loop ends.
			if (null != t)
			{
				throw new NotSupportedException();
			}

			t = new Thread(new ThreadStart(Run));
			t.Name = "Managed End Point thread " + endPoint.Id;
			t.Start();
		}

		public void Run()
		{
			IList<HeapMessage> tempList = new List<HeapMessage>();
	
			while (!done)
			{				
				ProcessMessages(tempList);
			}

			t = null;
		}

		private void ProcessMessages( IList<HeapMessage> tempList )
		{			
			endPoint.GetMessages(tempList);

			int tempListSize = tempList.Count;

			// tempQueueSize counts messages taken from the queue but not yet handled, so QueueSize
			// includes them.
			tempQueueSize += tempListSize;

			for (int i = 0; i < tempListSize; ++i)
			{
				try				
				{
					ProcessMessage(tempList[i]);

					// Clearing the slot drops the reference as soon as the message is handled. An
					// exception is logged and the loop moves on to the next message.
					tempList[i] = null;
					--tempQueueSize;
				}
				catch (Exception e)
				{
					LoggerHelper.TraceError(e.ToString());
				}
			}

			tempList.Clear();
		}

		private StatusCode ProcessMessage( HeapMessage message )
		{		
			StatusCode result;

			byte attributes = message.RequestId.Attributes;
			int destinationPortId = message.DestinationPortId;
			IComponent component = this.component;

			// Port 0 and ports beyond the table use the default component. A table slot that was
			// never set holds null.
			if (0 != destinationPortId && destinationPortId < portToComponent.Length)
			{
				component = portToComponent[destinationPortId];
			}

			// For example, attributes 0x03 go to OnResponse, 0x01 to OnRequest, and 0x02 to
			// OnMessage because the on bit is clear.
			if (0 != (attributes & RequestId.AttributeOn))
			{
                if (0 != (attributes & RequestId.AttributeResponse))
				{
					result = component.OnResponse(message);
				}				
				else
				{
					result = component.OnRequest(message);
				}
			}
			else
			{
				result = component.OnMessage(message);
			}

			return result;
		}

		public void Terminate()
		{
			done = true;
            endPoint.BlockingQueue.Terminate();
			RalmeLio.Instance.DisposeManagedEndPoint(this, ApplicationId);
		}

		public void WaitForThreadToExit()
		{
			if (null != t)
			{                
				t.Join();
			}
		}

		public int QueueSize
		{
			get
			{
				return endPoint.Size + tempQueueSize;
			}
		}

        // fields

        private volatile bool done;
		private EndPoint endPoint;
        private volatile IComponent component;
        private volatile Thread t;
		private IComponent[] portToComponent = new IComponent[0];
		private int applicationId;
        private volatile int tempQueueSize;
	}
}
