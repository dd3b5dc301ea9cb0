/*
 * Wraps one UDP socket for multicast use. Connect binds and configures it and fixes the group
 * endpoint, JoinGroup subscribes to the group, and Run blocks receiving datagrams and passes each
 * one with its sender to the callback. Terminate closes the socket. Connect must come first, since
 * every other method uses the socket and endpoint it sets up.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

namespace BriroVio.Middleware.Communication.Udp
{
	public class UdpComponent : IUdpComponent
	{
		void IUdpComponent.Connect(string bindAddress, int port, int rxBufferSize, int txBufferSize, int ttl, string group, int groupPort, ICommunicationComponentCallback callback, IDictionary<string, string> parameterMap)
		{
			this.callback = callback;

			// create interface socket
			IPEndPoint interfaceEndPoint = new IPEndPoint(bindAddress == "" ? IPAddress.Any : IPAddress.Parse(bindAddress), port);
			this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

			// set the socket
			this.socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
			// ReuseAddress is set before Bind so other sockets can bind the same port. An empty
			// bindAddress means IPAddress.Any.
			this.socket.Bind(interfaceEndPoint);

			// configure socket
			if (txBufferSize != 0)
			{
				this.socket.SendBufferSize = txBufferSize;
			}
			if (rxBufferSize != 0)
			{
				this.socket.ReceiveBufferSize = rxBufferSize;
			}	
			// A ttl of -1 leaves the multicast TTL unchanged, and buffer sizes of zero keep the
			// socket's defaults.
			if (ttl != -1)
			{
				this.socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, ttl);
			}

			this.groupIPAddress = IPAddress.Parse(group);
			this.groupEndPoint = new IPEndPoint(groupIPAddress, groupPort);

			// Without an rxBufferSize, the receive buffer is 262144 bytes.
			this.readBuffer = new byte[(rxBufferSize != 0) ? rxBufferSize : 262144];
		}

		void IUdpComponent.SendUdp(byte[] data, int arrayOffset, int numWrite)
		{
			this.socket.SendTo(data, arrayOffset, numWrite, SocketFlags.None, this.groupEndPoint);
		}

		public void SendUdp(byte[] data, int arrayOffset, int numWrite, IPEndPoint endPoint)
		{
			this.socket.SendTo(data, arrayOffset, numWrite, SocketFlags.None, endPoint);
		}

		void IUdpComponent.JoinGroup()
		{
			this.socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(this.groupIPAddress));
			this.joinedGroup = true;
		}

		void IUdpComponent.Terminate()
		{
			// Set before closing, so the exception that Run gets from the closed socket is not
			// reported as a disconnect.
			terminateRequested = true;
			Socket s = this.socket;
			if (s != null)
			{
				if (joinedGroup)
				{
					try 
					{
						this.socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, new MulticastOption(this.groupIPAddress));
					} 
					catch (Exception)
					{
					}
				}
				s.Close();
				s = null;
			}
		} 

		void IUdpComponent.Run()
		{
			try
			{
				EndPoint endPoint = new IPEndPoint(IPAddress.Any, 0);
				while (true)
				{
					// endPoint is overwritten with each datagram's sender, and the same readBuffer
					// is reused for the next receive, so the callback must copy whatever it keeps.
					int numRead = socket.ReceiveFrom(this.readBuffer, ref endPoint);
					IPEndPoint endPointAsIpEndPoint = endPoint as IPEndPoint;
					callback.OnDataRead(this.readBuffer, numRead, endPointAsIpEndPoint);
				}
			}
			catch (Exception)
			{
				if (!terminateRequested)
				{
					callback.OnDisconnected();
				}
			}
		}

		private Socket socket = null;	
		private IPEndPoint groupEndPoint;
		private IPAddress groupIPAddress;
		private bool joinedGroup = false;
		private ICommunicationComponentCallback callback;
		private byte[] readBuffer = null;
		private bool terminateRequested = false;
	} // end: class UdpComponent
}
