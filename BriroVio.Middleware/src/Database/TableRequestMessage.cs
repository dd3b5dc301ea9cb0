/*
 * A table request is the three-byte header followed by the serialized key.
 */
using System;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.Database
{
	[CLSCompliant(false)]
	public class TableRequestMessage : TableMessage
	{
		public TableRequestMessage( int splitIndex, ushort type )
			: base()
		{
		}

		public void Serialize( MessageBuilder messageBuilder, Key key )
		{
			base.Serialize( messageBuilder );
			key.Serialize( messageBuilder );
		}
	}
}
