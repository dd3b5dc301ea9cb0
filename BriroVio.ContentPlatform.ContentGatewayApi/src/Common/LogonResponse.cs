/*
 * Reads the router's reply to the logon: after the base open-service fields come the protocol and
 * time-series versions, and from protocol 7 onwards a symbol-directory version byte.
 */
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Service;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    public class LogonResponse : OpenServiceResponse
    {
        // The open-service reply of the router service.
        public const int MessageType = BriroVio.Middleware.BrivaTec.MiddlewareMessageTypes.RouterRequestInternalSyn;
        public byte TimeSeriesProtocolVersion;
        public byte ProtocolVersion;
        public byte SymbolDirectoryProtocolVersion = 0;

        public override void Deserialize(MessageValidator messageValidator)
        {
            base.Deserialize(messageValidator);
            ProtocolVersion = messageValidator.ValidateUnsignedBinaryIntegralByte();
            TimeSeriesProtocolVersion = messageValidator.ValidateUnsignedBinaryIntegralByte();
            // Older protocols carry no symbol-directory byte, so 1 is assumed; e.g. protocol 6
            // reads two bytes and sets 1, while protocol 7 reads a third byte.
            if (ProtocolVersion >= 7)
            {
                SymbolDirectoryProtocolVersion = messageValidator.ValidateUnsignedBinaryIntegralByte();
            }
            else
            {
                SymbolDirectoryProtocolVersion = 1;
            }
        }
    }
}
