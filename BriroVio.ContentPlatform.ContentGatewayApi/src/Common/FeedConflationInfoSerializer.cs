/*
 * Reads a feed conflation message into a FeedConflationInfo. A private MessageBase subclass
 * registers the four expected field descriptors in a shared id-keyed map once, in its static
 * constructor. Deserialize passes that map to a MessageStorage to parse the validator's stream,
 * then copies out each typed value by its descriptor.
 */
using System;
using System.Collections.Generic;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.GenericMessage;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    public class FeedConflationInfoSerializer
    {
        /// <summary>
        /// Holds the message schema: Deserialize passes the static descriptors to
        /// MessageStorage.Get, and fieldsMap lets the storage recognise their ids on the wire.
        /// </summary>
        private class FeedConflationInfoMessage : MessageBase
        {
            public static readonly IDictionary<byte, IGenericField> fieldsMap = new Dictionary<byte, IGenericField>();

            internal static readonly Field<byte> permissionLevel =
                new Field<byte>((byte) FeedConflationMessageFieldIds.PermissionLevel, 
                    FieldType.Byte, FieldTraits.None);

            internal static readonly Field<ushort> tableNumber =
                new Field<ushort>((byte) FeedConflationMessageFieldIds.TableId, 
                    FieldType.UnsignedShort, FieldTraits.None);

            internal static readonly Field<uint> previousConflationInterval =
                new Field<uint>((byte) FeedConflationMessageFieldIds.PreviousConflationInterval, 
                    FieldType.UnsignedInt, FieldTraits.None);

            internal static readonly Field<uint> conflationInterval =
                new Field<uint>((byte) FeedConflationMessageFieldIds.ConflationInterval, 
                    FieldType.UnsignedInt, FieldTraits.None);

            /// <summary>
            /// Runs before any static member is first used, so fieldsMap is filled by the time
            /// Deserialize reads it.
            /// </summary>
            static FeedConflationInfoMessage()
            {
                AddField(fieldsMap, permissionLevel);
                AddField(fieldsMap, tableNumber);
                AddField(fieldsMap, previousConflationInterval);
                AddField(fieldsMap, conflationInterval);
            }
        }

        public static void Deserialize(FeedConflationInfo feedConflationInfo,
            MessageValidator messageValidator)
        {
            MessageStorage message = new MessageStorage();
            message.Deserialize(messageValidator, FeedConflationInfoMessage.fieldsMap);

            feedConflationInfo.PermissionLevel = message.Get(FeedConflationInfoMessage.permissionLevel);
            feedConflationInfo.TableNumber = message.Get(FeedConflationInfoMessage.tableNumber);
            // The intervals arrive unsigned, and the cast to int keeps the low 32 bits, so in an
            // unchecked context 3000000000 becomes -1294967296.
            feedConflationInfo.PreviousConflationInterval = (int)message.Get(FeedConflationInfoMessage.previousConflationInterval);
            feedConflationInfo.ConflationInterval = (int)message.Get(FeedConflationInfoMessage.conflationInterval);
        }
    }
}
