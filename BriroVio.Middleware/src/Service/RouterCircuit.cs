namespace BriroVio.Middleware.Service
{
	using global::System.Collections;
    using Common = global::System.Collections.Generic;
	using BriroVio.Middleware.System;
	using BriroVio.Middleware.BrivaTec;
	using BriroVio.Middleware.Communication;
	using BriroVio.Middleware.Protocols;
	using global::System.Threading;
    using Address = BriroVio.Middleware.System.Address;

	/// <summary>
	/// RouterCircuit is a router client connection, it could be idependent router client, system session client, etc
	/// </summary>
    internal class RouterCircuit
    {
        // periodically send serviceInfo
        internal Timer heartbeatTimer;

        // serviceInfo block sending
        internal OpenServiceRequest openServiceRequest;
        internal OpenServiceResponse openServiceResponse;

        // serviceInfo block receiving
        internal Url url;

        // client end point id
        internal volatile bool isLoginReceived;
        /// <summary>
        /// Readonly because the circuit belongs to one server connection for its whole lifetime.
        /// </summary>
        internal readonly RouterServerConnection serverConnection;
        internal EndPoint clientEndPoint;

        // circuit address
        // source address in client communication
        // should be a unique id of client connection
        internal Address clientAddress;
        /// <summary>
        /// Null after the owning connection terminates this circuit.
        /// </summary>
        internal Address remoteCircuitAddress;
        internal Address destinationAddress;
        internal Address circuitAddress;

        // RouterServerConnection property
        internal RouterServerConnection ServerConnection { get { return serverConnection; } }
        // remote client address. When another side of circuit responds, 
        // RC should know where it should forward the response
        public Address RemoteCircuitAddress { get { return remoteCircuitAddress; } set { remoteCircuitAddress = value; } }
        // destination address
        // needed in wszServiceInfo forwarding
        public Address DestinationAddress { get { return destinationAddress; } set { destinationAddress = value; } }

        // circuit endpoint id
        // equal to number of RC
        internal int CircuitEndPointId
        {
            // Equal to the router service end point id that was passed to the constructor.
            get { return circuitAddress.EndPointId; }
        }

        // из адреса цепи
        // port in circuit address
        internal int CircuitPort
        {
            // A port freshly generated for this circuit, so it keeps circuit addresses distinct
            // within one end point.
            get { return circuitAddress.PortId; }
        }

        // circuit address
        // this is this client connection based address
        private Address CircuitAddress
        {
            get { return circuitAddress; }
        }

        // protocol params for BMS
        internal ProtocolParams protocolParams = new ProtocolParams();

        // preinitialized heartbeat buffer
        internal byte[] txSerializedHeartbeatBuffer = new byte[BMSProtocol.MaxSerializedLinkLevelMessageSize];

        // RouterCircuit constructor
        internal RouterCircuit(RouterServerConnection serverConnection, int routerServiceEndPointId, OpenServiceRequest openServiceRequest, OpenServiceResponse openServiceResponse,
            Address clientAddress)
        {
            // save server connection reference
            this.serverConnection = serverConnection;

            // create circuit
            circuitAddress = new Address(routerServiceEndPointId, PortGenerator.GenerateNewPort(routerServiceEndPointId));

            // save parameters
            this.openServiceRequest = openServiceRequest;
            // The request and response are kept so the service info block can be sent again on
            // each heartbeat.
            this.openServiceResponse = openServiceResponse;

            // lookup client end point
            // used to fast access EP object in the heap
            clientEndPoint = RalmeLio.Instance.GetEndPoint(clientAddress.EndPointId);
            // The end point is looked up once here, so that per-message code does not have to
            // resolve it again.
            this.clientAddress = clientAddress;
        }

        // property LoginRecived 
        public bool LoginReceived
        {
            // Backed by a volatile field, so a value set on one thread becomes visible to the
            // others without a lock.
            get { return isLoginReceived; }
            set { isLoginReceived = value; }
        }
    }
}
