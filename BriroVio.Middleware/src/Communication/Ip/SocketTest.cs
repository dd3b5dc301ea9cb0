/*
 * Console harness that connects a client to the host and port given as the first two arguments and
 * prints every received chunk as UTF-8 text. On connect it starts a writer thread that keeps
 * sending numbered lines until a disconnect is reported. The callback holds the client so the
 * writer can send through it. The static disconnected flag is the only state the writer and the
 * disconnect notification share.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Collections.Generic;

using BriroVio.Middleware.Communication;

namespace BriroVio.Middleware.Communication.Ip
{
	class SocketTest
	{
		private class CommunicationComponentCallback : ICommunicationComponentCallback
		{
			AsynchSocketClient asynchSocketClient;

			internal CommunicationComponentCallback(AsynchSocketClient asynchSocketClient)
			{
				this.asynchSocketClient = asynchSocketClient;
			}

			public void OnDataRead(Byte[] bs, int numRead)
			{
				string line = Encoding.UTF8.GetString(bs, 0, numRead);
				Console.Write(line);
			}

			public void OnDataRead(Byte[] bs, int numRead, IPEndPoint endPoint)
			{
				string line = Encoding.UTF8.GetString(bs, 0, numRead);
				Console.Write(line);
			}

            public void OnConnected()
			{
				Console.WriteLine("Nio client on connect");

				// Each OnConnected call starts its own writer thread, and all of them stop on the
				// same static flag.
				Thread writerThread = new Thread(new ThreadStart(Write));
				writerThread.Start();
			}

			public void Write()
			{
				int i = 0;
				while (!disconnected)
				{
					string line = GenerateLineToWrite(i++);
					byte[] buffer = Encoding.UTF8.GetBytes(line);
					this.asynchSocketClient.Send(buffer, 0, buffer.Length);
					// Added the below sleep to send byte by byte to test the buffered output stream code.
					Thread.Sleep(1);
				}
			}

			public void OnDisconnected() 
			{
				disconnected = true;
				Console.WriteLine("Nio client on disconnect");
			}

		}

		private static volatile bool disconnected = false;

		public static void Main(string[] args) 
		{
			try
			{
				AsynchSocketClient asynchSocketClient = new AsynchSocketClient();
                asynchSocketClient.InitiateConnection(args[0], int.Parse(args[1]), new CommunicationComponentCallback(asynchSocketClient), new Dictionary<string, string>(), 0);
				asynchSocketClient.Run();

				object theLock = new Object();
				// No other code can reach theLock to pulse it, so this wait does not end by itself
				// and keeps Main from returning.
				lock (theLock)
				{
					Monitor.Wait(theLock);
				}
			}
			catch (Exception e)
			{
				Console.Write(e.ToString());
			}
		}

		private static string GenerateLineToWrite(int i)
		{
			StringBuilder strBuffer = new StringBuilder();
			string n = i.ToString();
			// Repeats "test" plus the number until at least 512 characters are built. For i = 7
			// each piece is 5 characters, so 103 pieces give 515 characters, and the line is 516
			// with its newline.
			while (strBuffer.Length < 512)
			{
				strBuffer.Append("test");
				strBuffer.Append(n);
			}
			strBuffer.Append('\n');

			return strBuffer.ToString();
		}	
	}
}
