namespace BriroVio.Middleware.System.Concurrent
{
	using global::System.Collections.Generic;
	using global::System.Threading;

    /// <summary>
    /// This is synchronized ListBlockingQueue to be used between producer and consumer threads. All modification made 
    /// be performed through the exposed API.
    /// </summary>

	public class ListBlockingQueue<E>: IBlockingQueue<E>
	{
		private volatile bool done;
		private readonly List<E> queue = new List<E>();
		private readonly object lockObject = new object();
		
    /// <summary>
    /// The listblocking queue constructor
    /// </summary>		
		public ListBlockingQueue()
		{
		}

    /// <summary>
    /// The size of the queue
    /// </summary>		
		public int Size
		{
			get
			{
			  lock(lockObject)
				{
					return queue.Count;
				}
			}
		}

	    /// <summary>
	    ///  Waits until entries are available or the queue is terminated, then moves all entries into the list.
	    /// </summary>		
    
		public void TakeAll(ICollection<E> list)
		{
			lock(lockObject)
			{
				// Returns with nothing added once the queue is terminated and empty.
				while (queue.Count == 0 && !done)
				{
					Monitor.Wait(lockObject);
				}
				
				for (int i = 0; i < queue.Count; i++)
				{
					list.Add(queue[i]);
				}
				queue.Clear();
			}
		}
		
    /// <summary>
    /// Add an entry to the queue and signals that a msg is available.
    /// </summary>
    /// <param name="e">An entry to add to the queue</param>		
    
		public void Put(E e)
		{
			lock(lockObject)
			{
				queue.Add(e);
				// Pulse wakes only one waiter; with several consumers the others wait for further
				// puts.
				Monitor.Pulse(lockObject);
			}
		}
		
    /// <summary>
    /// Remove and return an entry from the queue
    /// </summary>
    /// <returns>The entry at the head of the queue, or the default value if none arrived in time</returns>		
		
		public E Poll(int timeoutPeriod)
		{
			lock(lockObject)
			{
				if (queue.Count == 0)
				{
					if (!done)
					{
						// The wait can end early on any pulse, so the count is checked again
						// below.
						Monitor.Wait(lockObject, timeoutPeriod);
					}
					if (queue.Count == 0)
					{
						return default(E);
					}
					
					E e = queue[0];
					queue.RemoveAt(0);
					return e;
				}
				else
				{
					E e = queue[0];
					queue.RemoveAt(0);
					return e;
				}
			}
		}

	    /// <summary>
	    /// Move all entries from the queue into the list
	    /// </summary>
    
		public void DrainTo(ICollection<E> list)
		{
			lock(lockObject)
			{
				for (int i = 0; i < queue.Count; i++)
				{
					list.Add(queue[i]);
				}
				queue.Clear();
			}
		}

		public void Clear()
		{ 
			//Clean out in place, don't allocate
			lock(lockObject)
			{
				queue.Clear();
			}
			// Written outside the lock, so it can race with a Terminate on another thread.
			done = false;
		}

	    /// <summary>
	    /// Terminate the queue
	    /// </summary>		
    
		public void Terminate()
		{
			lock(lockObject)
			{
				done = true;
				// All waiting threads are woken.
				Monitor.PulseAll(lockObject);
			}
		}
	}
}
