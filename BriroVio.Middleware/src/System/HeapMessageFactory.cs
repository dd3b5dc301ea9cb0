namespace BriroVio.Middleware.System
{
	/// <summary>
	/// Default HeapMessage factory. Used to provide clients with an intercept on HeapMessage creation and disposal.
	/// Originally used to call pooled heap message in IIS customer.
	/// </summary>
	internal class HeapMessageFactory : IHeapMessageFactory
	{
		/// <summary>
		/// messageType is not used. Messages are created without a RequestId, so the caller must
		/// assign one.
		/// </summary>
		public HeapMessage CreateHeapMessage( int messageType, int length )
		{
			return new HeapMessage(length, false);
		}

		/// <summary>
		/// Nothing to release; the message is left to the GC.
		/// </summary>
		public void DisposeHeapMessage( HeapMessage heapMessage )
		{
		}		
	}
}
