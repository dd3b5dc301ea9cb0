namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
	/// <summary>
	/// Helps serialize and deserialize universal to/from .NET messages.
	/// </summary>
	internal class UniversalFieldHelperMapSerializer
	{
		/// <summary>
		/// Deserializes a message with a universal field map.
		/// </summary>
		/// <param name="messageValidator">The inbound message.</param>
		/// <param name="map">The map of universal field helpers.</param>
		/// <param name="shouldClearContainer">Whether to clear the map before adding values.</param>
		internal static void Deserialize(BriroVio.Middleware.BrivaTec.MessageValidator messageValidator, global::System.Collections.Generic.IDictionary<int, UniversalFieldHelper> map, bool shouldClearContainer)
		{
			//	deserialize universal varray of varray...
			//	deserialize universal varray count	
			int numberOfElements = messageValidator.ValidateUnsignedBinaryIntegralShort(0, 0xffff, BriroVio.Middleware.BrivaTec.Endian.Default);

			// Clearing happens after the count has been read but before any element is read. When
			// clearing is not requested, the incoming entries are merged into the existing map,
			// and keys that are not in the message keep their old helpers.
			if (shouldClearContainer)
			{
				// Clearing is done on the caller's map itself, so any other holders of that map
				// see it emptied as well.
				map.Clear();
			}

			// A count of zero leaves the map empty if it was cleared, or unchanged if it was not.
			// The count comes from a 16-bit field, so there are at most 65535 entries.
			for (int i = 0; i < numberOfElements; i++)
			{
				//	deserialize enumerated type
				int enumeratedType = messageValidator.ValidateUnsignedBinaryIntegralShort(0, 0xffff, BriroVio.Middleware.BrivaTec.Endian.Default);

				// A fresh helper is created for each entry, so no two keys ever share one helper
				// instance.
				UniversalFieldHelper universalFieldHelper = new UniversalFieldHelper();

				//	deserialize universal field helper
				universalFieldHelper.Deserialize(messageValidator);

				//	insert universal field helper into container
				map[enumeratedType] = universalFieldHelper;
			}
		}
	}
}
namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
	/// <summary>
	///	Serializes an Melvilix Unsubscribe Cookie Symbol Id Request message.
	///	<para>Format is defined as below:</para>
	///
	///	Melvilix Unsubscribe Cookie Symbol List Request
	///		// unsubscribe from symbolId list for a given  
	///		// subscription cookie
	///		// Version 7+ (including latest version)
	///		// TimeToLiveCounterRequests added in version 7
	///		0x0020 Cookie `uint`
	///		0x000B SymbolIdList `SymbolIdUntaggedList[]`
	///
	///	Melvilix Unsubscribe Cookie Symbol List Request
	///		// unsubscribe from symbolId list for a given  
	///		// subscription cookie
	///		// Version 6 and below, deprecated
	///		// TimeToLiveCounterRequests added in version 7
	///		0x0020 Cookie `uint`
	///		0x000B SymbolIdList `SymbolIdTaggedList[]`
	/// </summary>
	public class UnsubscribeCookieSymbolIdListRequest
	{
	    public const int MessageType = Consts.MessageTypes.GatewayMessageUnsubscribeCookieSymbolList;
		/// <summary>
		///	Serializes the message. Will use untagged format (version 7) if the requested version is newer or not defined.
		/// </summary>
		/// <param name="messageBuilder">The message builder where the message will be appended</param>
		/// <param name="subscriptionCookie">The subscription cookie</param>
		/// <param name="symbolIdList">The list of symbols to unsubscribe</param>
		public static void Serialize(BriroVio.Middleware.BrivaTec.MessageBuilder messageBuilder, long subscriptionCookie, global::System.Collections.Generic.IList<SymbolId> symbolIdList)
		{
			// The cookie goes on the wire as 32 bits. The cast from long keeps only the low 32
			// bits, so a value above uint.MaxValue or a negative value is sent truncated, with no
			// error raised. The cookie must be written before the symbol list, because that is the
			// field order of the message.
			messageBuilder.AppendUInt((uint)subscriptionCookie, BriroVio.Middleware.BrivaTec.Endian.Default);
			// Versions 6 and below get the tagged symbol list, and any version above 6 gets the
			// untagged list. The receiver reads the list in the layout that matches this message's
			// version, so the two must agree. The builder is cast to MessageHandler to read
			// MessageVersion, which means the call throws if a builder is not also a handler.
			SymbolIdListSerializer.Serialize(messageBuilder, symbolIdList, messageBuilder.MessageVersion <= 6);
		}
	}
}
namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
	/// <summary>
	/// Serializes a message UpdateClientConflationParametersRequest.
	/// </summary>
	/// <remarks>
	///	Format is defined as below:
	///
	///Melvilix UpdateClient Conflation Parameters Request
	/// Update subscription cookie conflation parameters.  
	/// Message Version 8
	/// 0x0001 BandwidthThreshold `uint`
	/// </remarks>
	internal class UpdateClientConflationParametersRequest
	{
	    public const int MessageType = Consts.MessageTypes.GatewayRequestUpdateClientConflationParameters;
		/// <summary>
		///	Message structure for UpdateClientConflationParametersRequest.
		/// </summary>
		private class Message : BriroVio.Middleware.GenericMessage.MessageBase
		{
			/// <summary>
			/// This map is static and is filled once by the static constructor. Every Message
			/// shares it, so it must not be changed per instance.
			/// </summary>
			public static global::System.Collections.Generic.IDictionary<byte, BriroVio.Middleware.GenericMessage.IGenericField> fieldsMap =
				new global::System.Collections.Generic.Dictionary<byte, BriroVio.Middleware.GenericMessage.IGenericField>();

			/// <summary>
			/// The field must be created before the static constructor runs AddField. Static field
			/// initializers run before the static constructor body, which guarantees that order.
			/// Field id 1 matches the BandwidthThreshold tag 0x0001 in the format.
			/// </summary>
			internal static BriroVio.Middleware.GenericMessage.Field<uint> bandwidthThreshold =
				new BriroVio.Middleware.GenericMessage.Field<uint>(
					1,
					BriroVio.Middleware.GenericMessage.FieldType.UInt,
					BriroVio.Middleware.GenericMessage.FieldTraits.Mandatory);

			/// <summary>
			/// Registering the field here means the map is filled exactly once, before the first
			/// use of Message.
			/// </summary>
			static Message()
			{
				// The field is registered in fieldsMap under its id, 1.
				AddField<BriroVio.Middleware.GenericMessage.Field<uint>>(
					fieldsMap,
					bandwidthThreshold);
			}
		}

		/// <summary>
		/// Serializes the message.
		/// </summary>
		/// <param name="messageBuilder">The message builder where the message will be appended</param>
		/// <param name="clientConflationParameters">The client conflation parameters</param>
		internal static void Serialize(BriroVio.Middleware.BrivaTec.MessageBuilder messageBuilder, BriroVio.ContentPlatform.ContentGatewayApi.ClientConflationParameters clientConflationParameters)
		{
			// The cast to uint truncates a BandwidthThreshold that does not fit in 32 bits. The
			// field is mandatory, so it is always written.
			BriroVio.Middleware.GenericMessage.MessageReference.Serialize<uint>(
					messageBuilder, new BriroVio.Middleware.GenericMessage.Reference<uint>(Message.bandwidthThreshold, (uint)clientConflationParameters.BandwidthThreshold));
		}
	}
}
namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
	/// <summary>
	/// <para>Helps retrieve and create UpdateId objects. An UpdateId is a 32-bit
	/// number containing two components:</para>
	/// <para>A high-bit that may be set to indicate that any inter-record field
	/// caches must be reset prior to processing this message. Normally
	/// ContentPlatform clients do not need to process this bit, the
	/// ContentGatewayApi client will automatically clear inter-record caches when the bit is set.
	/// It is primarily useful for session recovery scenarios.</para>
	/// <para>A 15-bit update count. Update counts are always between zero and
	/// 32766 (0-7FFE hex), a count of zero indicates that an update is a new
	/// record creation, whereas 32767 (7FFF hex) indicates an unknown update
	/// count.</para>
	/// </summary>
	public class UpdateIdHelper
	{
		/// <summary>
		/// <para>The value of the update id bit reset value, where the high-bit is
		/// not set. See ContentPlatform documentation for more details.</para>
		/// </summary>
		public const int UpdateIdBitReset = 0x0000;

		/// <summary>
		/// <para>The value of the update id bit reset mask, where the high-bit is
		/// set and update count is zero. See ContentPlatform documentation
		/// for more details.</para>
		/// </summary>
		public const int UpdateIdBitmaskReset = 0x8000;

		/// <summary>
		/// <para>The value of the update id count when the count is unknown.</para>
		/// </summary>
		public const int UpdateIdCountUnknown = 0x7FFF;

		/// <summary>
		/// <para>The value of the update id count when a record is created.</para>
		/// </summary>
		public const int UpdateIdCountNewRecord = 0x0000;

		/// <summary>
		/// <para>The Bit Mask in the 32-bit number within which the Update Id count
		/// is stored.</para>
		/// </summary>
		public const int UpdateIdBitmaskCount = 0x00007FFF;

		/// <summary>
		/// <para>Returns the value of the unknown Update Id.</para>
		/// </summary>
		public static int GetUnknownUpdateId()
		{
			// The unknown id is returned without the reset bit set.
			return UpdateIdCountUnknown;
		}

		/// <summary>
		/// <para>Test for New Record Update Id.</para>
		/// </summary>
		/// <param name="updateId">UpdateId to be tested.</param>
		public static bool IsUpdateIdNewRecord(int updateId)
		{
			// The test uses the masked count, so both 0x0000 and 0x8000 return true.
			return (0 == GetUpdateIdCount(updateId));
		}

		/// <summary>
		/// <para>Gets the update count of an update id.</para>
		/// </summary>
		/// <param name="updateId">UpdateId to be tested.</param>
		private static int GetUpdateIdCount(int updateId)
		{
			// Only the low 15 bits are kept, which strips the reset high bit and any higher bits.
			// For example, 0x8005 gives 5 and 0x7FFF gives 32767. This is why a reset update with
			// count zero (0x8000) still counts as a new record.
			return (UpdateIdBitmaskCount & updateId);
		}

		/// <summary>
		/// <para>Returns the new record Update Id.</para>
		/// </summary>
		public static int GetNewRecordUpdateId()
		{
			// The new-record id is zero, which means count zero with the reset bit clear.
			return UpdateIdCountNewRecord;
		}
	}
}
namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
	/// <summary>
	///	Serializes an Melvilix Update Subscription Conflation Parameters Request message.
	///	<para>Format is defined as below:</para>
	///
	///	Melvilix Update Subscription Conflation Parameters
	///		// Update subscription cookie conflation parameters.
	///		// Version 7 and above
	///		0x0020 Cookie `uint`
	///		0x0011 ConflationParameters `ConflationParameters`
	/// </summary>
	internal class UpdateSubscriptionConflationParametersRequest
	{
	    public const int MessageType = Consts.MessageTypes.GatewayRequestUpdateSubscriptionConflationParameters;
		/// <summary>
		///	Serializes the message.
		/// </summary>
		/// <param name="messageBuilder">The message builder where the message will be appended</param>
		/// <param name="subscriptionCookie">The subscription cookie</param>
		/// <param name="conflationParameters">The conflation parameters</param>
		internal static void Serialize(BriroVio.Middleware.BrivaTec.MessageBuilder messageBuilder, long subscriptionCookie, ConflationParameters conflationParameters)
		{
			// The cookie is cast to uint and written first, ahead of the conflation parameters,
			// following the field order of the message. Values outside the uint range are
			// truncated without any error.
			messageBuilder.AppendUInt((uint)subscriptionCookie, BriroVio.Middleware.BrivaTec.Endian.Default);
			ConflationParametersSerializer.Serialize(messageBuilder, conflationParameters);
		}
	}
}
namespace BriroVio.ContentPlatform.ContentGatewayApi.Consts
{
	/// <summary>
	/// <para>This class contains constants used to represent Option Exercise Style of
	/// Market Data Values in the Fundamental Classification of data.</para>
	///
	/// <para>Each exchange or option market may trade options with its own unique details. In some cases,
	/// there may be more than one type of option per exchange or market; e.g. American, European or Bermuda style.
	/// This constant denotes the Option Exercise Style (American, European or Bermuda) allowed for the option.</para>
	/// </summary>
	public class ExerciseStyle
	{
		/// <summary>
		/// <para>The value of the option Exercise Style when it is an AMERICAN option type.</para>
		/// </summary>
		public const char ExerciseStyleAmerican = 'A';

		/// <summary>
		/// <para>The value of the option Exercise Style when it is an EUROPEAN option type.</para>
		/// </summary>
		public const char ExerciseStyleEuropean = 'E';
	}
}
namespace BriroVio.ContentPlatform.ContentGatewayApi.Consts
{
	/// <summary>
	/// <para>This class contains constants used to represent Option Type of
	/// Market Data Values in the Fundamental Classification of data.</para>
	///
	/// <para>Each exchange or option market may trade options with its own unique details. In some cases,
	/// there may be more than one type of option per exchange or market; e.g. Call or Put options. This constant denotes
	/// the Option Type (Call or Put) allowed for the option.</para>
	/// </summary>
	public class OptionType
	{
		/// <summary>
		/// <para>The value of the option type when it is an CALL option type.</para>
		/// </summary>
		public const char OptionTypeCall = 'C';

		/// <summary>
		/// <para>The value of the option type when it is an PUT option type.</para>
		/// </summary>
		public const char OptionTypePut = 'P';
	}
}
namespace BriroVio.ContentPlatform.ContentGatewayApi.Consts
{
	/// <summary>
	/// <para>This class contains constants used to represent Option Settlement Type of
	/// Market Data Values in the Fundamental Classification of data.</para>
	///
	/// <para>Each exchange or option market may trade options with its specific details. In some cases,
	/// there may be more than one type of option settlement method (AM, PM or Noon) per exchange or market.
	/// This constant denotes the Option Settlement Type (AM, PM or Noon) allowed for the option.</para>
	///
	/// <para>For more information about the SettlementType please see:
	/// http://www.theocc.com/about-the-occ/publications/chicagoqr0603.jsp</para>
	/// </summary>
	public class SettlementType
	{
		/// <summary>
		/// <para>The value of the settlement type when it is an AM settlement type.</para>
		/// </summary>
		public const char SettlementTypeAM = 'A';

		/// <summary>
		/// <para>The value of the settlement type when it is an PM settlement type.</para>
		/// </summary>
		public const char SettlementTypePM = 'P';

		/// <summary>
		/// <para>The value of the settlement type when it is an NOON settlement type.</para>
		/// </summary>
		public const char SETTLEMENT_TYPE_NOON = 'N';
	}
}
