/*
 * Shared single factory that turns a table-specification message into a RemoteTable.
 */
namespace BriroVio.Middleware.Database
{
	using global::System.IO;

   using BriroVio.Middleware.BrivaTec;

	public class RemoteTableFactory
	{
		// Private constructor
		//
		private RemoteTableFactory()
			: base()
		{
		}

		// Get factory instance.
		//
		public static RemoteTableFactory Instance
		{
			get
			{
				return instance;
			}
		}

		// Create remote table from input message
		//
		public ITable Create( MessageValidator messageValidator )
		{
			// The table is handed out only after its whole specification has been read; a failure
			// part way throws instead.
			RemoteTable remoteTable = new RemoteTable();
			remoteTable.Create( messageValidator );
			return remoteTable;
		}

		private static RemoteTableFactory instance = new RemoteTableFactory();
	}
}
