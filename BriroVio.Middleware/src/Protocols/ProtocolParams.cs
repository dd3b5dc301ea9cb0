namespace BriroVio.Middleware.Protocols
{
	using global::System.Runtime.InteropServices;
	using BriroVio.Middleware.Communication;
	using BriroVio.Middleware.FieldTypes;
	using BriroVio.Middleware.BrivaTec;
	using BriroVio.Middleware.Service;
	using global::System.Globalization;
	/// <summary>
	/// class of protocol parameters
	/// </summary>
	public class ProtocolParams
	{
		/// <summary>
		/// compression mode for incoming data into node
		/// </summary>
		public string IncomingCompression;
		/// <summary>
		///compression mode for outgoing data
		/// </summary>
		public string OutgoingCompression;
		/// <summary>
		/// is Remote End can change the nagle?
		/// </summary>
		public bool CanRemoteEndSetNagle = true;
		/// <summary>
		/// the remote nagle mode
		/// </summary>
		public UInt RemoteNagleMode = new UInt();
	}
}
