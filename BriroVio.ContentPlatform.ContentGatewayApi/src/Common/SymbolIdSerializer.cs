/*
 * Reads and writes a symbol id as a 16-bit table number, an optional four-byte context and the
 * symbol string. The useContext flag must match on both ends; callers pass true for message
 * versions 6 and below.
 */
using BriroVio.Middleware.BrivaTec;
using System.Text;
using BriroVio.ContentPlatform.ContentGatewayApi.Consts;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common {
    // shared states or values for the symbol id used by the server and the client
    //
    internal class SymbolIdSerializer {
        internal static void Deserialize(MessageValidator messageValidator, SymbolId symbolId, bool useContext) {
			symbolId.TableNumber = messageValidator.ValidateUnsignedBinaryIntegralShort( Endian.Big );
			if (useContext) {
				// The four context bytes are skipped, not stored, so the string read starts at the
				// right place.
				messageValidator.ValidateBytes( 4 );  // no longer used.
			}
			symbolId.Symbol = messageValidator.ValidateString();
        }

        /// <summary>
        /// The symbol text goes into symbolStringBuilder; symbolId.Symbol is not assigned and keeps
        /// its earlier value.
        /// </summary>
        internal static void Deserialize(MessageValidator messageValidator, SymbolId symbolId, StringBuilder symbolStringBuilder, bool useContext) {
            symbolId.TableNumber = messageValidator.ValidateUnsignedBinaryIntegralShort( Endian.Big );
			if (useContext) {
				messageValidator.ValidateBytes( 4 );  // no longer used.
			}
            messageValidator.ValidateString(symbolStringBuilder);
        }

        internal static void Serialize(MessageBuilder messageBuilder, SymbolId symbolId, bool useContext) {
            // The table number is cast to ushort, so only its low 16 bits are written.
            messageBuilder.AppendUShort( (ushort)symbolId.TableNumber, Endian.Big );
			if (useContext) {
				// A fixed wildcard context fills the four bytes that readers of old versions
				// expect to skip.
				messageBuilder.AppendUInt( CwMessageConstants.WildSymbolContext, Endian.Big ); // no longer used.
			}
            messageBuilder.AppendString( symbolId.Symbol );
        }
    }
}
