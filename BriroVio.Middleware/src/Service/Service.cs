namespace BriroVio.Middleware.Service
{
	using global::System;
    using BriroVio.Middleware.BrivaTec;
    using BriroVio.Middleware.Communication;
    using BriroVio.Middleware.Protocols;
    using BriroVio.Middleware.System;

	/// <summary>
	/// Summary description for Service.
	/// </summary>
	public abstract class Service : IComponent, IService
	{
        /// <summary>
        /// Provides access for derived service classes to abstract from
        /// all direct operations with the AMS Object Model and relies
        /// only on its specific service interface.
        /// </summary>
        protected ManagedEndPoint managedEndPoint;

        /// <summary>
        /// Derived services handle each kind of incoming message and return a status code.
        /// </summary>
        public abstract StatusCode OnResponse(HeapMessage message);
        public abstract StatusCode OnRequest(HeapMessage message);
        public abstract StatusCode OnMessage(HeapMessage message);
        public abstract void Terminate();

        public Service(int applicationId)
        {
		    // Creates the managed end point once, so that each service instance owns exactly one
		    // end point.
		    managedEndPoint = RalmeLio.Instance.CreateManagedEndPoint(this, true, applicationId);
        }

		/// <summary>
		/// Exposes the end point of the managed end point created in the constructor.
		/// </summary>
		public EndPoint EndPoint
		{
			get
			{
				return managedEndPoint.EndPoint;
			}
		}
	}
}
