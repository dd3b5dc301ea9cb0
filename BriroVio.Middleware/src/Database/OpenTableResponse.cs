using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Service;

namespace BriroVio.Middleware.Database
{
	public class OpenTableResponse : OpenServiceResponse
	{
		// deserialize the open table response
		//
		public override void Deserialize( MessageValidator messageValidator )
		{
			// deserialize service identifier
			base.Deserialize( messageValidator );

			// deserialize remote table
			Table = RemoteTableFactory.Instance.Create( messageValidator );
		}

		public ITable Table;
	}
}
