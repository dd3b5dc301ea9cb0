/*
 * Fills a ContentGatewayInfo from a message, reading values in wire order and gating later values
 * on the message version. From MessageVersion9 on, system info is read in generic form and a
 * tagged conflation block follows, decoded through MessageStorage with the nested
 * ConflationInfoMessage field map; the To* helpers turn its unsigned, possibly null collections
 * into non-null signed ones.
 */
using System;
using System.Collections.Generic;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.GenericMessage;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
	/// <summary>
	/// Reads the update information of the ContentGateway.
	/// </summary>
	public class ContentGatewayInfoMessageSerializer
	{
		/// <summary>
		/// Each Validate* call consumes the next value, so reordering these reads shifts every
		/// later field; the conflation block is read last.
		/// </summary>
		public static void Deserialize(MessageValidator messageValidator, ContentGatewayInfo contentGatewayInfo)
		{
			// ContentGatewayInfo     ContentGateway info 
			// SystemInfo SystemInfo  System info 
			if (messageValidator.MessageVersion >= MelvilixProtocol.MessageVersion9)
				contentGatewayInfo.SystemInfo.DeserializeGeneric(messageValidator);
			else
				contentGatewayInfo.SystemInfo.Deserialize(messageValidator);

			// byte           IsHistoryServiceAvailable {0|1} True if history service available 
			contentGatewayInfo.IsHistoryServiceAvailable = messageValidator.ValidateBoolean();
			// byte           IsSymbolDirectoryServiceAvailable {0|1} True if symbol directory service available 
			contentGatewayInfo.IsSymbolDirectoryServiceAvailable = messageValidator.ValidateBoolean();
			// byte           IsNewsServerServiceAvailable {0|1} True if news service available 
			contentGatewayInfo.IsNewsServerServiceAvailable = messageValidator.ValidateBoolean();
			// PermissionLevelList PermissionLevelList   List of permission levels supported 
			PermissionLevelListSerializer.Deserialize(messageValidator,
					contentGatewayInfo.PermissionLevelList, true);
			// Messages older than MessageVersion5 carry no flags byte, so nothing is consumed and
			// Flags is zeroed.
			if (messageValidator.MessageVersion >= MelvilixProtocol.MessageVersion5)
			{
				// byte           Flags CgFlags Various boolean flags 
				contentGatewayInfo.Flags = messageValidator.ValidateUnsignedBinaryIntegralByte(Endian.Big);
			} 
			else
			{
				contentGatewayInfo.Flags = 0;
			}
			if (messageValidator.MessageVersion >= MelvilixProtocol.MessageVersion6)
			{
				// string         Version CG Version string 
				contentGatewayInfo.Version = messageValidator.ValidateString();
			}
			else
			{
				// Before MessageVersion6 there is no version string, so "unknown" fills the field
				// instead.
				contentGatewayInfo.Version = "unknown";
			}
			if (messageValidator.MessageVersion >= MelvilixProtocol.MessageVersion9)
			{
				// A MiddlewareException anywhere in this block keeps whatever fields were already
				// assigned and applies the fallback below.
				try
				{
					MessageStorage messageStorage = new MessageStorage();
					messageStorage.Deserialize(messageValidator, ConflationInfoMessage.fieldsMap);

					contentGatewayInfo.ConflationInfo.ConflationTypeList
						= ToConflationTypeList(messageStorage.Get(ConflationInfoMessage.conflationTypeList));
					bool isDynamicConflationAvailable
						= messageStorage.Get(ConflationInfoMessage.dynamicConflationAvailable);
					contentGatewayInfo.ConflationInfo.IsDynamicConflationAvailable
						= isDynamicConflationAvailable;
					contentGatewayInfo.ConflationInfo.ConflationIntervalList
						= ToConflationIntervalList(messageStorage.Get(ConflationInfoMessage.conflationIntervalList));
					IDictionary<byte, IDictionary<ushort, uint> > feedConflationIntervalMap
						= messageStorage.Get(ConflationInfoMessage.feedConflationIntervalMap);
					contentGatewayInfo.ConflationInfo.FeedConflationIntervalMap
						= ToFeedConflationIntervalMap(feedConflationIntervalMap);
				}
				catch (MiddlewareException)
				{
					// Tolarate some forms of packet truncation
					contentGatewayInfo.ConflationInfo.IsDynamicConflationAvailable = false;
					// Tick is appended to the list held at this moment: the one assigned above if
					// that step completed, otherwise the list the object already had, so Tick can
					// appear twice.
					contentGatewayInfo.ConflationInfo.ConflationTypeList.Add(ConflationType.Tick);
				}
			}
		}

		/// <summary>
		/// Rebuilds the two-level map with int keys and values; a null input yields an empty map,
		/// never null.
		/// </summary>
		private static IDictionary<byte, IDictionary<int, int> > ToFeedConflationIntervalMap(
		    IDictionary<byte, IDictionary<ushort, uint> > map)
		{
			IDictionary<byte, IDictionary<int, int> > result
					= new Dictionary<byte, IDictionary<int, int> >();
			if (map != null)
			{
				IDictionary<int, int> newSubMap;
				foreach (byte conflationType in map.Keys)
				{
					newSubMap = new Dictionary<int, int>();
					foreach (ushort fieldId in map[conflationType].Keys)
					{
						// The ushort key widens losslessly, but the uint value is cast to int; in
						// an unchecked context 4294967295 becomes -1 and anything above 2147483647
						// turns negative.
						newSubMap[fieldId] = (int)map[conflationType][fieldId];
					}
					result[conflationType] = newSubMap;
				}
			}
			return result;
		}

		/// <summary>
		/// Null input gives an empty list; otherwise each uint is cast to int in order, wrapping
		/// the same way as the map conversion.
		/// </summary>
		private static IList<int> ToConflationIntervalList(IList<uint> list)
		{
			IList<int> result = new List<int>();
			if (list != null)
			{
				foreach (uint i in list)
				{
					result.Add((int)i);
				}
			}
			return result;
		}

		/// <summary>
		/// Casts each byte to ConflationType without checking it names a defined member; null input
		/// gives an empty list.
		/// </summary>
		private static IList<ConflationType> ToConflationTypeList(IList<byte> list)
		{
			IList<ConflationType> result = new List<ConflationType>();
			if (list != null)
			{
				foreach (byte b in list)
				{
					result.Add((ConflationType)b);
				}
			}
			return result;
		}

		/// <summary>
		/// Describes the conflation block by field id: 1 type list, 2 dynamic flag, 3 interval
		/// list, 4 nested interval map, all optional.
		/// </summary>
		private class ConflationInfoMessage : MessageBase
		{
			/// <summary>
			/// Filled by the static constructor; static field initializers run before it, so each
			/// Field already exists when AddField registers it.
			/// </summary>
			public static IDictionary<byte, IGenericField> fieldsMap =
				new Dictionary<byte, IGenericField>();

			internal static Field<IList <byte> > conflationTypeList = new Field<IList <byte> >(
					1,
					new SequenceContentTypeHelper<byte>(FieldType.UnsignedInteger1),
					FieldTraits.Optional);
			internal static Field<bool> dynamicConflationAvailable = new Field<bool>(
					2,
					FieldType.Boolean,
					FieldTraits.Optional);
			internal static Field<IList <uint> > conflationIntervalList = new Field<IList <uint> >(
					3,
					new SequenceContentTypeHelper<uint>(FieldType.UnsignedInteger4),
					FieldTraits.Optional);
			/// <summary>
			/// A byte-keyed sequence whose values are ushort-keyed sequences of uint; the inner
			/// Field with id 0 only supplies the uint content helper.
			/// </summary>
			internal static Field<IDictionary<byte, IDictionary<ushort, uint>>> feedConflationIntervalMap =
				new Field<IDictionary<byte, IDictionary<ushort, uint>>>(
					4,
					new AssociatedSequenceContentTypeHelper<byte, IDictionary<ushort, uint>>(
						FieldType.UnsignedInteger1,
						new AssociatedSequenceContentTypeHelper<ushort, uint>(
							FieldType.UnsignedInteger2,
							new Field<uint>(0, FieldType.UnsignedInteger4).ContentTypeHelper)),
					FieldTraits.Optional);

			static ConflationInfoMessage()
			{
				AddField(fieldsMap, conflationTypeList);
				AddField(fieldsMap, dynamicConflationAvailable);
				AddField(fieldsMap, conflationIntervalList);
				AddField(fieldsMap, feedConflationIntervalMap);
			}
		}
	}
}
