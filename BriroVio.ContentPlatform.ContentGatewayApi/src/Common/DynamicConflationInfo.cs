/*
 * Decodes a dynamic conflation info message: DynamicConflationInfoMessage registers ten numbered
 * fields in a static map, and DynamicConflationInfoSerializer passes that map to MessageStorage,
 * then copies each stored value onto a DynamicConflationInfo, casting intervals to int and byte
 * codes to enums.
 */
using System.Collections.Generic;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.FieldTypes;
using BriroVio.Middleware.GenericMessage;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
	/// <summary>
	/// Ids 3, 5, 6, 7 and 10 are optional; the other five fields carry no Optional trait.
	/// </summary>
	class DynamicConflationInfoMessage : MessageBase
	{
		public static IDictionary<byte, IGenericField> fieldsMap = new Dictionary<byte, IGenericField>();

		internal static Field<uint> subscriptionCookie = new Field<uint>(
				1,
				FieldType.UnsignedInteger4);
		internal static Field<uint> idealConflationInterval = new Field<uint>(
				2,
				FieldType.UnsignedInteger4);
		internal static Field<uint> previousConflationInterval = new Field<uint>(
				3,
				FieldType.UnsignedInteger4,
				FieldTraits.Optional);
		internal static Field<uint> conflationInterval = new Field<uint>(
				4,
				FieldType.UnsignedInteger4);
		internal static Field<uint> lastClientBandwidth = new Field<uint>(
				5,
				FieldType.UnsignedInteger4,
				FieldTraits.Optional);
		internal static Field<uint> clientBandwidthThreshold = new Field<uint>(
				6,
				FieldType.UnsignedInteger4,
				FieldTraits.Optional);
		internal static Field<byte> dynamicConflationTrigger =
			new Field<byte>(7, FieldType.UnsignedInteger1, FieldTraits.Optional);
		internal static Field<byte> idealConflationType = new Field<byte>(
				8,
				FieldType.UnsignedInteger1);
		internal static Field<byte> conflationType = new Field<byte>(
				9,
				FieldType.UnsignedInteger1);
		internal static Field<uint> lastClientHighTxQueueBytes = new Field<uint>(
				10,
				FieldType.UnsignedInteger4,
				FieldTraits.Optional);

		/// <summary>
		/// Registers all ten fields in fieldsMap, the map handed to MessageStorage.Deserialize; a
		/// field left out here is absent from that map.
		/// </summary>
		static DynamicConflationInfoMessage()
		{
			AddField(fieldsMap, subscriptionCookie);
			AddField(fieldsMap, idealConflationInterval);
			AddField(fieldsMap, previousConflationInterval);
			AddField(fieldsMap, conflationInterval);
			AddField(fieldsMap, lastClientBandwidth);
			AddField(fieldsMap, clientBandwidthThreshold);
			AddField(fieldsMap, dynamicConflationTrigger);
			AddField(fieldsMap, idealConflationType);
			AddField(fieldsMap, conflationType);
			AddField(fieldsMap, lastClientHighTxQueueBytes);
		}
	}

	public class DynamicConflationInfoSerializer
    {
        /// <summary>
        /// Reads the whole message into storage first and then fills the target by field lookup, so
        /// the assignments need not follow field id order.
        /// </summary>
        public static void Deserialize(DynamicConflationInfo dynamicConflationInfo, MessageValidator messageValidator)
        {
					MessageStorage messageStorage = new MessageStorage();
					messageStorage.Deserialize(messageValidator, DynamicConflationInfoMessage.fieldsMap);

					dynamicConflationInfo.SubscriptionCookie
							= messageStorage.Get(DynamicConflationInfoMessage.subscriptionCookie);

					// The uint-to-int cast wraps in an unchecked context, so an interval above
					// 2147483647 is stored as a negative number.
					dynamicConflationInfo.IdealConflationInterval
							= (int)messageStorage.Get(DynamicConflationInfoMessage.idealConflationInterval);

					dynamicConflationInfo.PreviousConflationInterval
							= (int)messageStorage.Get(DynamicConflationInfoMessage.previousConflationInterval);

					dynamicConflationInfo.ConflationInterval
							= (int)messageStorage.Get(DynamicConflationInfoMessage.conflationInterval);

					dynamicConflationInfo.LastClientBandwidth
							= messageStorage.Get(DynamicConflationInfoMessage.lastClientBandwidth);

					dynamicConflationInfo.ClientBandwidthThreshold
							= messageStorage.Get(DynamicConflationInfoMessage.clientBandwidthThreshold);

					// Casting a byte to an enum accepts any value, including ones with no named
					// DynamicConflationTrigger member.
					dynamicConflationInfo.DynamicConflationTrigger
							= ((DynamicConflationTrigger)messageStorage.Get(DynamicConflationInfoMessage.dynamicConflationTrigger));

					dynamicConflationInfo.LastClientHighTxQueueBytes
							= messageStorage.Get(DynamicConflationInfoMessage.lastClientHighTxQueueBytes);

					// ConflationType comes from id 9 and IdealConflationType from id 8; each enum
					// cast takes whatever byte its field holds.
					dynamicConflationInfo.ConflationType
							= ((ConflationType)messageStorage.Get(DynamicConflationInfoMessage.conflationType));

					dynamicConflationInfo.IdealConflationType
							= ((ConflationType)messageStorage.Get(DynamicConflationInfoMessage.idealConflationType));
        }
    }
}
