/*
 * Tracks the router circuits carried over one connection and tears them down. Circuits are kept in
 * a dictionary keyed by address and guarded by locking on that dictionary. firstCircuit and
 * circuitsNum are cached beside it so GetCircuit can skip the lock and the lookup when only one
 * circuit exists. AddCircuit, ClearCircuit and Clear keep the dictionary and both caches in step.
 * Terminate shuts down the whole connection, while TerminateConnection removes one client's
 * circuit or falls back to Terminate when no other client remains.
 */
namespace BriroVio.Middleware.Service
{
    using global::System;
    using global::System.Collections;
    using Common = global::System.Collections.Generic;
    using BriroVio.Middleware.System;
    using BriroVio.Middleware.BrivaTec;
    using BriroVio.Middleware.Communication;
    using BriroVio.Middleware.Protocols;

    using global::System.Threading;

    using global::System.IO;
    using global::System.Text;
    using global::System.Security.Cryptography.X509Certificates;
    using Address = BriroVio.Middleware.System.Address;

    internal class RouterServerConnection
    {
        internal Common.List<HeapMessage> processedMessages = new Common.List<HeapMessage>();
        /// <summary>
        /// write buffers: size == CurrentBufferListSize
        /// Used to write a block of messages in one go
        /// </summary>
        internal Common.IList<byte[]> constructedWriteBuffers = new Common.List<byte[]>();

        // incoming connection part
        internal volatile ICommunicationComponent communicationComponent = null;
        internal volatile Thread communicationComponentThread = null;

        // for circuits update on login
        internal volatile bool isAMSProtocol = false;

        internal volatile IEncodingProtocol protocol = null;

        // native client connection list
        // list is needed here to avoid hash lookup on every message
        internal RouterCircuit firstCircuit = null;
        /// <summary>
        /// Byte copy of circuits.Count, written only inside the circuits lock; GetCircuit reads it
        /// without locking.
        /// </summary>
        internal volatile byte circuitsNum = 0;

        // address -> RC circuit lookup
        internal Common.Dictionary<Address, RouterCircuit> circuits = new Common.Dictionary<Address, RouterCircuit>();

        // true - if connection is set up, false - error or terminated
        internal bool connected = false;

        /// <summary>
        /// With exactly one circuit, the cached firstCircuit is returned for any address. Otherwise
        /// the address is looked up under the lock, and an unknown address falls back to
        /// firstCircuit: adding circuits A then B gives A for an unknown address, but the result is
        /// null once ClearCircuit has left two or more circuits, or when none exist.
        /// </summary>
        internal RouterCircuit GetCircuit(int circuitEndPointId, int circuitPortId)
        {
            if (circuitsNum == 1)
            {
                return firstCircuit;
            }
            else
            {
                RouterCircuit circuit;
                // lock circuits to provide thread safe access
                lock (circuits)
                {
                    circuits.TryGetValue(new Address(circuitEndPointId, circuitPortId), out circuit);
                    return circuit == null ? firstCircuit : circuit;
                }
            }
        }
        /// <summary>
        /// Copies the values under the lock so callers can iterate the snapshot while circuits are
        /// added or removed.
        /// </summary>
        internal Common.IList<RouterCircuit> GetAllCircuits()
        {
            Common.IList<RouterCircuit> response = null;
            lock(circuits)
            {
                response= new Common.List<RouterCircuit>(circuits.Values);
            }
            return response;
        }

        // adds circuit
        internal void AddCircuit(RouterCircuit routerCircuit)
        {
            lock (circuits)
            {
                // Only the first circuit added becomes firstCircuit. Later additions at other
                // addresses do not replace it.
                if (circuits.Count == 0 || (firstCircuit != null && firstCircuit.circuitAddress.Equals(routerCircuit.circuitAddress)))
                {
                    firstCircuit = routerCircuit;
                }
                // Adding at an existing address replaces that entry, so the count and circuitsNum
                // stay the same.
                circuits[routerCircuit.circuitAddress] = routerCircuit;
                circuitsNum = (byte)circuits.Count;
            }
        }

        private void Clear()
        {
            lock (circuits)
            {
                circuits.Clear();
                firstCircuit = null;
                circuitsNum = 0; 
            }
        }
        /// <summary>
        /// Removing an absent address leaves the dictionary unchanged. firstCircuit becomes the
        /// single remaining circuit only when exactly one is left; with none, or with two or more,
        /// it is null.
        /// </summary>
        private void ClearCircuit(RouterCircuit circuitToTerminate)
        {
            lock (circuits)
            {
                circuits.Remove(circuitToTerminate.circuitAddress);
                circuitsNum = (byte)circuits.Count;
                if (circuitsNum == 1)
                {
                    Common.IList<RouterCircuit> list = new Common.List<RouterCircuit>(circuits.Values);
                    firstCircuit = list[0];
                }
                else
                {
                    firstCircuit = null;
                }
            }
        }
        
        //Terminates RC <-> RC connection
        //  close all channels
        internal void Terminate()
        {
            // The communication component is stopped first. Then each circuit in a snapshot loses
            // its heartbeat timer and peer addresses, the table is emptied and connected is
            // cleared.
            if (communicationComponent != null)
            {
                communicationComponent.Terminate();
                communicationComponent = null;
            }

            communicationComponentThread = null;

            protocol = null;

            foreach (RouterCircuit circuit in GetAllCircuits())
            {
                if (circuit.heartbeatTimer != null)
                {
                    circuit.heartbeatTimer.Dispose();
                    circuit.heartbeatTimer = null;
                }

                circuit.remoteCircuitAddress = null;
                circuit.destinationAddress = null;
            }

            Clear();

            connected = false;
        }

        // remote client discconnection handling
        // critical: should be properly charged with untrusted comm clients
        public void TerminateConnection(Address clientAddress)
        {
            // Set when, on a live connection, any circuit belongs to a different client; it
            // decides between removing one circuit and terminating the whole connection.
            bool clearCircuit = false;

            RouterCircuit circuitToTerminate=null;
            foreach(RouterCircuit circuit in GetAllCircuits())
            {
                if (connected)
                {
                    // When several circuits match, each one is stopped, but only the last is kept
                    // for removal from the table.
                    if (circuit.clientAddress.Equals(clientAddress))
                    {
                        circuitToTerminate = circuit;

                        if (circuit.heartbeatTimer != null)
                        {
                            circuit.heartbeatTimer.Dispose();
                            circuit.heartbeatTimer = null;
                        }

                        circuit.remoteCircuitAddress = null;
                        circuit.destinationAddress = null;
                    }
                    else
                    {
                        clearCircuit = true;
                    }
                }
            }

            // For example, with circuits for clients X and Y, closing X removes only X's circuit.
            // With only X's circuits, with no circuits, or when not connected, the whole
            // connection is terminated.
            if (clearCircuit)
            {
                if (circuitToTerminate != null)
                {
                    ClearCircuit(circuitToTerminate);
                }
            }
            else
            {
                Terminate();
            }
        }

    }
}
