/*
 * Holds the current symbol directory message version, 2.
 */
using BriroVio.Middleware.BrivaTec;
using BriroVio.ContentPlatform.ContentGatewayApi.Consts;
using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common {
	public class SymbolDirectoryMessage {
		public const byte CurrentVersion = 2;
	}
}
