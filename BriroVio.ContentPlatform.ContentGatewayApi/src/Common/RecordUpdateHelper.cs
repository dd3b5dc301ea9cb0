using System.Text;
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.System;
using BriroVio.ContentPlatform.ContentGatewayApi.Consts;


namespace BriroVio.ContentPlatform.ContentGatewayApi.Common {
    /// <summary>
    /// Given an update result from the ContentWatch, the DeserializeXXX methods will deserialize them either into
    /// a ContentGatewayApi object or a RecordUpdate object. The Header version only does the bare minimum to get to the table and Symbol of the 
    /// incoming Update.
    /// </summary>
    public class RecordUpdateHelper {

        /// <summary>
        /// Reads only the flags byte and the symbol key, leaving the rest of the record unread, so
        /// a caller can pick a table and symbol before paying for a full decode.
        /// </summary>
        public static StatusCode DeserializeHeader(ContentGatewayClient client, HeapMessage update, RecordUpdate recordUpdate) {
            // A deserialize should only occur on the right type of messages
            if ( (int)CwMessageType.CwRecordUpdate != update.MessageType ) {
                // This return should never happened because we have already checked at this point
                // This is to prevent the callee from casting error, but however it should be 
                // used by the callee
                return StatusCode.ErrorMessageTypeNotSameAsSent;
            }

            // The decode is delegated to the client, which knows the negotiated protocol version.
            return client.DeserializeRecordUpdateHeader(update, recordUpdate);
        }

        /// <summary>
        /// Same as the header overload above, but the symbol text is written into the caller's
        /// StringBuilder and not into SymbolId.Symbol.
        /// </summary>
        public static StatusCode DeserializeHeader(ContentGatewayClient client, HeapMessage update, RecordUpdate recordUpdate, StringBuilder symbolStringBuilder) {
            // A deserialize should only occur on the right type of messages
            if ((int)CwMessageType.CwRecordUpdate != update.MessageType) {
                // This return should never happened because we have already checked at this point
                // This is to prevent the callee from casting error, but however it should be 
                // used by the callee
                return StatusCode.ErrorMessageTypeNotSameAsSent;
            }

            return client.DeserializeRecordUpdateHeader(update, recordUpdate, symbolStringBuilder);
        }

        /// <summary>
        /// Full decode of a record update through the client; any type other than a record update
        /// gives ErrorMessageTypeNotSameAsSent and leaves the record untouched.
        /// </summary>
        public static StatusCode Deserialize(ContentGatewayClient client, HeapMessage update, RecordUpdate recordUpdate) {
            // A deserialize should only occur on the right type of messages
            if ( (int)CwMessageType.CwRecordUpdate != update.MessageType ) {
                // This return should never happened because we have already checked at this point
                // This is to prevent the callee from casting error, but however it should be 
                // used by the callee
                return StatusCode.ErrorMessageTypeNotSameAsSent;
            }

            return client.DeserializeRecordUpdate(update, recordUpdate);
        }

        /// <summary>
        /// Full decode that writes the symbol text into the caller's StringBuilder.
        /// </summary>
        public static StatusCode Deserialize(ContentGatewayClient client, HeapMessage update, RecordUpdate recordUpdate, StringBuilder symbolStringBuilder) {
            // A deserialize should only occur on the right type of messages
            if ((int)CwMessageType.CwRecordUpdate != update.MessageType) {
                // This return should never happened because we have already checked at this point
                // This is to prevent the callee from casting error, but however it should be 
                // used by the callee
                return StatusCode.ErrorMessageTypeNotSameAsSent;
            }

            return client.DeserializeRecordUpdate(update, recordUpdate, symbolStringBuilder);
        }


        /// <summary>
        /// Static form for callers with no client, which must supply the protocol version and
        /// validator themselves.
        /// </summary>
        public static StatusCode Deserialize(int protocolVersion, MessageValidator messageValidator, HeapMessage update, RecordUpdate recordUpdate) {
            // A deserialize should only occur on the right type of messages
            if ( (int)CwMessageType.CwRecordUpdate != update.MessageType ) {
                // This return should never happened because we have already checked at this point
                // This is to prevent the callee from casting error, but however it should be 
                // used by the callee
                return StatusCode.ErrorMessageTypeNotSameAsSent;
            }

            return ContentGatewayClient.DeserializeRecordUpdate(protocolVersion, messageValidator, update, recordUpdate);
        }

        /// <summary>
        /// Static form with no client that writes the symbol text into the caller's StringBuilder.
        /// </summary>
        public static StatusCode Deserialize(int protocolVersion, MessageValidator messageValidator, HeapMessage update, RecordUpdate recordUpdate, StringBuilder symbolStringBuilder) {
            // A deserialize should only occur on the right type of messages
            if ((int)CwMessageType.CwRecordUpdate != update.MessageType) {
                // This return should never happened because we have already checked at this point
                // This is to prevent the callee from casting error, but however it should be 
                // used by the callee
                return StatusCode.ErrorMessageTypeNotSameAsSent;
            }

            return ContentGatewayClient.DeserializeRecordUpdate(protocolVersion, messageValidator, update, recordUpdate, symbolStringBuilder);
        }
    }
}
