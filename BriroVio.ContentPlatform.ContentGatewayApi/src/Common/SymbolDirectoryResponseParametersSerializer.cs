using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;
using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;


namespace BriroVio.ContentPlatform.ContentGatewayApi.Common {
	/// <summary>
    /// Handles serializing and deseriazlizing messages that interact with server. This is for 
    /// responses from symbol directory calls.
	/// </summary>
    public class SymbolDirectoryResponseParametersSerializer {

        /// <summary>
        /// The response starts with its own version byte, which is set on the validator before the
        /// body is read, since the body layout depends on it.
        /// </summary>
        public static void Deserialize(MessageValidator messageValidator, SymbolDirectoryResponseParameters responseParameters, bool clearResponseBlockList) {
            
			// Get the version of the message sent back from the server. Pass this to get the message seriazlied 
			// the appropriate way.
			short version = messageValidator.ValidateUnsignedBinaryIntegralByte(Endian.Big);
			messageValidator.SetMessageVersion( version );
			SymbolDirectoryResponseParameters.Deserialize(messageValidator, responseParameters, clearResponseBlockList); 
        }
    }
}
