/*
 * Reads a table response in fixed order: header, then key, then record, both checked against the
 * given table.
 */
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.Database
{
	public class TableResponseMessage : TableMessage
	{
		public void Deserialize( MessageValidator messageValidator, ITable table,
			Key key, Record record )
		{
			base.Deserialize( messageValidator );
			key.Deserialize( table, messageValidator );
			record.Deserialize( table, messageValidator );
		}
	}
}
