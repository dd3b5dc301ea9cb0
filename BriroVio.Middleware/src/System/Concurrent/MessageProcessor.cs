namespace BriroVio.Middleware.System.Concurrent
{
	using global::System.Collections.Generic;
	using global::System.Threading;

	using BriroVio.Middleware.Misc;

	/// <summary>
	/// This is thread-safe MessageProcessor to be used between producer and consumer threads. All modification made 
	/// be performed through the exposed API.
	/// </summary>
	public class MessageProcessor<T>
	{
		public delegate void Process(T t);

		private List<T> queue = new List<T>();
		private volatile bool done = false;
		private volatile bool suspended = false;
		private volatile int tempQueueSize;

		private Process processor;
		
    /// <summary>
		/// The message processors constructor that creates the thread.
    /// </summary>
		/// <param name="processor">The pointer to the message processor</param>
		/// <param name="threadName">The name of the thread associated with the queue</param>		
	
		public MessageProcessor(Process processor, string threadName)
		{
			this.processor = processor;
			
			// The processing thread starts in the constructor and runs until Terminate.
			Thread thread = new Thread( this.Run);
			thread.Name = threadName;
			thread.Start();
		}
    
    /// <summary>
    /// Terminate the queue
    /// </summary>		
    
		public void Terminate()
		{
			lock (this)
			{
				done = true;
				suspended = false;
				Monitor.Pulse(this);
			}
		}
		
    /// <summary>
    /// Suspends the queue
    /// </summary>		
    
		public void Suspend()
		{
			lock (this)
			{
				suspended = true;
			}
		}
		
    /// <summary>
    ///  Resumes the queue
    /// </summary>		
    
		public void Resume()
		{
			lock (this)
			{
				suspended = false;
				Monitor.Pulse(this);
			}
		}
		
    /// <summary>
    /// Add a message entry to the queue.
    /// </summary>
    /// <param name="msg">A msg entry to add to the queue</param>		
    
		public void Add(T msg)
		{
			lock(this)
			{
				queue.Add(msg);
				// While suspended the consumer is not woken; Resume pulses it later.
				if (!suspended)
				{
						Monitor.Pulse(this);
				}
			}
		}

		/// <summary>
		/// Waits for messages and moves all message entries from the queue into the temporary queue.
		/// </summary>
		
		private void GetMessages(List<T> tempQueue)
		{			
			lock(this)
			{
				// Waits also while tempQueue is non-empty but suspended; leftover unprocessed
				// messages stop it from waiting once resumed.
				while (done == false && (suspended || queue.Count == 0 && tempQueue.Count == 0))
				{
					Monitor.Wait(this);					
				}
				
				for (int i = 0; i <  queue.Count; i++)
				{
					tempQueue.Add(queue[i]);
				}
				queue.Clear();
			}
		}
		
		private void Run()
		{
			List<T> tempQueue = new List<T>();

			while (!done)
			{
				ProcessMessages(tempQueue);
			}
			
			// One more pass after done so messages added before Terminate still get processed.
			ProcessMessages(tempQueue);
		}

		private void ProcessMessages(List<T> tempQueue)
		{
			GetMessages(tempQueue);
			// Counts messages moved out of the shared queue so QueueSize still includes them while
			// they are processed.
			tempQueueSize += tempQueue.Count;

			int processed = 0;
			for (int i = 0; i < tempQueue.Count; i++)
			{
				// On suspend the remaining messages stay in tempQueue and run first after Resume.
				if (suspended)
				{	
					break;
				}

				try
				{
					processor(tempQueue[i]);
					// Not decremented when the processor throws, so QueueSize stays larger after
					// each failure.
					tempQueueSize--;
				}
				catch (global::System.Exception e)
				{
					LoggerHelper.TraceError(e.ToString());
				}

				//This is placed here in case an exception occurs in the middle.  At which point we don't want to 
				//leave dangling messages.
				tempQueue[i] = default(T);
				processed = i + 1;
			}
							

			// Compacts the unprocessed (non-null) messages to the front, keeping their order; a
			// message that is null is dropped too.
			int newPosition = 0;
			for (int i = 0; i < tempQueue.Count; i++)
			{
				T message = tempQueue[i];
				if (i >= processed && message != null)
				{
					tempQueue[newPosition++] = message;
				}
			}

			if (newPosition == 0)
			{
				tempQueue.Clear();
			}
			else
			{
				int deleted = (tempQueue.Count - newPosition);
				if (deleted > 0)
				{
					tempQueue.RemoveRange(newPosition, deleted);
				}
			}
		}

		public int QueueSize
		{
			get
			{
				lock(this)
				{
					return queue.Count + tempQueueSize;
				}
			}
		}
	}
}
