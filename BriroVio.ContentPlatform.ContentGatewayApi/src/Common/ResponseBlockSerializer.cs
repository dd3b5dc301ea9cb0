/*
 * Reads one response block, handling the layout changes between message versions. Before version 8
 * the resolved and response keys come right after the status; from version 8 they come after the
 * flags, and flag bits 0x40 and 0x80 say whether the requested and response keys are sent or
 * copied from the resolved key. Before version 6 no flags byte exists and the old stale status is
 * mapped onto FlagStale. Permission level and field data follow only for a successful status.
 */
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.System;


namespace BriroVio.ContentPlatform.ContentGatewayApi.Common {
    internal class ResponseBlockSerializer {
        /// <summary>
        /// The status value older messages used for stale data, before the stale bit moved into the
        /// flags byte.
        /// </summary>
        public const byte OldStatusStale = 1;

        public const byte FlagRequestedEqualsResolved = 0x40;
        public const byte FlagResponseEqualsResolved = 0x80;

        /// <summary>
        /// After the key bits are used, flags are masked to the low four bits, so 0x40 and 0x80
        /// never reach ResponseBlock users.
        /// </summary>
        public const byte UserVisibleMask = 0x0F;

        internal static void Deserialize(MessageValidator messageValidator, ResponseBlock responseBlock) {
            responseBlock.Status = (ResponseBlock.StatusEnum)messageValidator.ValidateUnsignedBinaryIntegralByte( Endian.Big );

            // currently you only get keys in the response block pre-version 8
            //
            if (messageValidator.MessageVersion < 8)
            {
                // Old layouts carry no requested key, so it is cleared to stop a value left from
                // earlier use of the block from showing through.
                responseBlock.RequestedKey.Reset();
                SymbolIdSerializer.Deserialize( messageValidator, responseBlock.ResolvedKey, (messageValidator.MessageVersion <= 6) );
                SymbolIdSerializer.Deserialize( messageValidator, responseBlock.ResponseKey, (messageValidator.MessageVersion <= 6) );
            }

            responseBlock.RelationshipId = messageValidator.ValidateUnsignedBinaryIntegralShort( Endian.Big );
            if (messageValidator.MessageVersion >= 4) {
                responseBlock.PermissionId = messageValidator.ValidateUnsignedBinaryIntegralShort(Endian.Big);
            } else {
                responseBlock.PermissionId = Consts.PermissionIds.PermissionIdNone;
            }
            if (messageValidator.MessageVersion >= 6) {
                responseBlock.Flags = messageValidator.ValidateUnsignedBinaryIntegralByte( Endian.Big );
            } else {
                //patch old stale flag into new location.
                responseBlock.Flags = 0;
                // Example: a version 5 block with status byte 1 ends up with Status StatusSuccess
                // and Flags 0x1, so IsValidResponse is true and the field data below gets read.
                if ((ResponseBlock.StatusEnum)OldStatusStale == responseBlock.Status) {
                    responseBlock.Status = ResponseBlock.StatusEnum.StatusSuccess;
                    responseBlock.Flags |= ResponseBlock.FlagStale;

                }
            }

            // parse new-style keys.
            //
            if (messageValidator.MessageVersion >= 8)
            {
                // From version 8 on the context bytes are never present, so false is passed for
                // every key.
                SymbolIdSerializer.Deserialize( messageValidator, responseBlock.ResolvedKey, false );

                // When the sender sets this bit it leaves out the requested key, so it is copied
                // from the resolved key instead of read; reading here anyway would consume the
                // next field's bytes.
                if ((responseBlock.Flags & ResponseBlockSerializer.FlagRequestedEqualsResolved) != 0)
                {
                    responseBlock.RequestedKey.Copy( responseBlock.ResolvedKey );
                }
                else
                {
                    SymbolIdSerializer.Deserialize( messageValidator, responseBlock.RequestedKey, false );
                }

                if ((responseBlock.Flags & ResponseBlockSerializer.FlagResponseEqualsResolved) != 0)
                {
                    responseBlock.ResponseKey.Copy( responseBlock.ResolvedKey );
                }
                else
                {
                    SymbolIdSerializer.Deserialize( messageValidator, responseBlock.ResponseKey, false );
                }

                // Example: wire flags 0xC1 copy both keys from the resolved key, then the mask
                // leaves Flags as 0x01, which is stale.
                responseBlock.Flags &= ResponseBlockSerializer.UserVisibleMask;
            }

            // Non-success blocks end here; the sender includes permission level and field data
            // only for a successful status.
            if (responseBlock.IsValidResponse()) {
                responseBlock.permissionLevel = PermissionLevelData.DeserializePermissionLevel(messageValidator, responseBlock.PermissionLevelData);
                FieldDataSerializer.Deserialize( messageValidator, responseBlock.FieldData );
            }
        }
    }
}
