/*
 * Defines the retransmit request sent on the SBD back channel: a ushort message type, then a
 * count, then a list of sequence number ranges, each made of two little-endian uints.
 * SbdRetransmitRequest writes and checks the type through its base class. It hands the range list
 * to SequenceNumberRangeListSerializer, which both directions share.
 */
using System;
using System.Collections.Generic;

using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.Communication.Udp
{
	class SbdRetransmitRequest : SbdBackChannelMessage
	{
		public class SequenceNumberRange
		{
			public SequenceNumberRange()
			{}

			/// <summary>
			/// Copies both bounds so the new range does not depend on the source object.
			/// </summary>
			public SequenceNumberRange(SequenceNumberRange sequenceNumberRange)
			{
				this.first = sequenceNumberRange.first;
				this.second = sequenceNumberRange.second;
			}

			public void Serialize(MessageBuilder messageBuilder)
			{
				messageBuilder.AppendUInt(this.first, Endian.EndianLittle);
				messageBuilder.AppendUInt(this.second, Endian.EndianLittle);
			}

			public void Deserialize(MessageValidator messageValidator)
			{
				this.first = messageValidator.ValidateUnsignedBinaryIntegralInt(Endian.EndianLittle);
				this.second = messageValidator.ValidateUnsignedBinaryIntegralInt(Endian.EndianLittle);
			}

			public override string ToString()
			{
				return first + ", " + second;
			}

			public uint first;
			public uint second;
		}

		public IList<SequenceNumberRange> sequenceNumberRangeList = new List<SequenceNumberRange>();

		public static void Serialize(MessageBuilder messageBuilder, IList<SequenceNumberRange> sequenceNumberRangeList)
		{
			// The layout is 2 bytes of type, 2 of count, then 8 per range, so three ranges make 2
			// + 2 + 24 = 28 bytes.
			SbdBackChannelMessage.Serialize(messageBuilder, (ushort) SbdBackChannelMessageType.SbdMessageRetransmitRequest);
			SequenceNumberRangeListSerializer.Serialize(messageBuilder, sequenceNumberRangeList);
		}

		public override void Deserialize(MessageValidator messageValidator)
		{
			base.Deserialize(messageValidator);

			// overspecified - we validate message type in the component, in any case
			// allow "hopping"
			if ((ushort) SbdBackChannelMessageType.SbdMessageRetransmitRequest != this.messageType)
			{
				// Any other type stops decoding here, before the range list is read.
				throw new MiddlewareException(StatusCode.StatusCodeUnrecognized);
			}

			SequenceNumberRangeListSerializer.Deserialize(messageValidator, this.sequenceNumberRangeList, true);
		}
	}

	class SequenceNumberRangeListSerializer
	{
		public static void Serialize(MessageBuilder messageBuilder, IList<SbdRetransmitRequest.SequenceNumberRange> sequenceNumberRangeList)
		{
			messageBuilder.AppendUShort((ushort) sequenceNumberRangeList.Count, Endian.EndianLittle);
			for (int i = 0; i < sequenceNumberRangeList.Count; i++)
			{
				sequenceNumberRangeList[i].Serialize(messageBuilder);
			}
		}

		public static void Deserialize(MessageValidator messageValidator, IList<SbdRetransmitRequest.SequenceNumberRange> list, bool shouldClearContainer)
		{
			// The count is validated against the range 0 to SbdV1.MaxBodySize before any range is
			// read.
			ushort sequenceNumberRangeListLength = messageValidator.ValidateUnsignedBinaryIntegralShort(0, SbdProtocolDefinitions.SbdV1.MaxBodySize, Endian.EndianLittle);
			// Passing true replaces ranges left from an earlier decode, while false appends to
			// them.
			if (shouldClearContainer)
			{
				list.Clear();
			}
			for (int i = 0; i < sequenceNumberRangeListLength; i++)
			{
				SbdRetransmitRequest.SequenceNumberRange sequenceNumberRange = new SbdRetransmitRequest.SequenceNumberRange();
				sequenceNumberRange.Deserialize(messageValidator);
				list.Add(sequenceNumberRange);
			}
		}
	}
}
