/*
 * Reads ContentWatch record update messages from a MessageValidator into a reusable RecordUpdate
 * object. The full Deserialize methods clear the record and then take each field in wire order.
 * The message version decides whether the symbol ids carry four extra context bytes and whether a
 * permission id is present. Two header flags decide whether a request key and a relationship id
 * follow. The DeserializeHeader methods stop after the flags and symbol id, so a caller can learn
 * the table and symbol without parsing the field data.
 */
using BriroVio.Middleware.BrivaTec;
using BriroVio.ContentPlatform.ContentGatewayApi.Consts;


namespace BriroVio.ContentPlatform.ContentGatewayApi.Common {
    public class RecordUpdateSerializer {

        /// <summary>
        /// Reset runs first because the flag-gated fields below are only written when their flag is
        /// set; without it, a RequestKey or RelationshipId from an earlier message reused in this
        /// object would survive.
        /// </summary>
        public static void Deserialize(MessageValidator messageValidator, RecordUpdate recordUpdate) {
            recordUpdate.Reset();
            recordUpdate.Flags = messageValidator.ValidateUnsignedBinaryIntegralByte( Endian.Big );
            // Versions 6 and below put four unused context bytes after the table number, so
            // passing true makes the symbol id reader skip them; from version 7 on nothing is
            // skipped.
            SymbolIdSerializer.Deserialize(messageValidator, recordUpdate.SymbolId, (messageValidator.MessageVersion <= 6));
            recordUpdate.UpdateId = messageValidator.ValidateUnsignedBinaryIntegralShort( Endian.Big );
            recordUpdate.EventType = (EventTypeEnum) messageValidator.ValidateUnsignedBinaryIntegralByte( Endian.Big );
			recordUpdate.PermissionLevel = PermissionLevelData.DeserializePermissionLevel(messageValidator, recordUpdate.PermissionLevelData);
            // Messages below version 4 carry no permission id, so PermissionIdNone is filled in
            // and the validator's position stays in step with the older layout.
            if (messageValidator.MessageVersion >= 4) {
                recordUpdate.PermissionId = messageValidator.ValidateUnsignedBinaryIntegralShort(Endian.Big);
            } else {
                recordUpdate.PermissionId = Consts.PermissionIds.PermissionIdNone;
            }

            // The request key and relationship id are present only when their bits are set in the
            // flags byte read above, and must be consumed in this order before the field data.
            if ((recordUpdate.Flags & RecordUpdate.FlagRequestKey) != 0) {
                SymbolIdSerializer.Deserialize( messageValidator, recordUpdate.RequestKey, (messageValidator.MessageVersion <= 6) );
            }
            if ((recordUpdate.Flags & RecordUpdate.FlagRelationshipId) != 0) {
                recordUpdate.RelationshipId = messageValidator.ValidateUnsignedBinaryIntegralShort( Endian.Big );
            }
            FieldDataSerializer.Deserialize(messageValidator, recordUpdate.FieldData);
        }

        /// <summary>
        /// Same sequence as the overload above, except the main symbol's text goes into
        /// symbolStringBuilder; the request key is still read into RecordUpdate.RequestKey.
        /// </summary>
        public static void Deserialize(MessageValidator messageValidator, RecordUpdate recordUpdate, global::System.Text.StringBuilder symbolStringBuilder) {
            recordUpdate.Reset();
            recordUpdate.Flags = messageValidator.ValidateUnsignedBinaryIntegralByte( Endian.Big );
            SymbolIdSerializer.Deserialize(messageValidator, recordUpdate.SymbolId, symbolStringBuilder, (messageValidator.MessageVersion <= 6));
            recordUpdate.UpdateId = messageValidator.ValidateUnsignedBinaryIntegralShort( Endian.Big );
            recordUpdate.EventType = (EventTypeEnum) messageValidator.ValidateUnsignedBinaryIntegralByte( Endian.Big );
			recordUpdate.PermissionLevel = PermissionLevelData.DeserializePermissionLevel(messageValidator, recordUpdate.PermissionLevelData);
            if (messageValidator.MessageVersion >= 4) {
                recordUpdate.PermissionId = messageValidator.ValidateUnsignedBinaryIntegralShort(Endian.Big);
            } else {
                recordUpdate.PermissionId = Consts.PermissionIds.PermissionIdNone;
            }

            if ((recordUpdate.Flags & RecordUpdate.FlagRequestKey) != 0) {
                SymbolIdSerializer.Deserialize( messageValidator, recordUpdate.RequestKey, (messageValidator.MessageVersion <= 6) );
            }
            if ((recordUpdate.Flags & RecordUpdate.FlagRelationshipId) != 0) {
                recordUpdate.RelationshipId = messageValidator.ValidateUnsignedBinaryIntegralShort( Endian.Big );
            }
            FieldDataSerializer.Deserialize(messageValidator, recordUpdate.FieldData);
        }

        /// <summary>
        /// Only the flags and the symbol id are cleared and reread; every other member of
        /// recordUpdate keeps whatever value it already held.
        /// </summary>
        public static void DeserializeHeader(MessageValidator messageValidator, RecordUpdate recordUpdate) {
            recordUpdate.Flags = 0;
            recordUpdate.SymbolId.Reset();

            recordUpdate.Flags = messageValidator.ValidateUnsignedBinaryIntegralByte( Endian.Big );
            SymbolIdSerializer.Deserialize(messageValidator, recordUpdate.SymbolId, (messageValidator.MessageVersion <= 6));
        }

        /// <summary>
        /// As above, but the symbol text is written to symbolStringBuilder by the builder overload
        /// of SymbolIdSerializer.Deserialize.
        /// </summary>
        public static void DeserializeHeader(MessageValidator messageValidator, RecordUpdate recordUpdate, global::System.Text.StringBuilder symbolStringBuilder) {
            recordUpdate.Flags = 0;
            recordUpdate.SymbolId.Reset();

            recordUpdate.Flags = messageValidator.ValidateUnsignedBinaryIntegralByte( Endian.Big );
            SymbolIdSerializer.Deserialize(messageValidator, recordUpdate.SymbolId, symbolStringBuilder, (messageValidator.MessageVersion <= 6));
        }

    }
}
