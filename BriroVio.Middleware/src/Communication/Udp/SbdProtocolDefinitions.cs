/*
 * Holds the constants and helpers both ends use to build and read SBD datagram headers, with one
 * nested class per protocol version. Each version gives its header and padding lengths, sequence
 * number stepping, and gap counting with wraparound. Each also gives the bit layout of the header
 * start section as chained BitFields whose widths add up to 8 bits.
 */
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Misc;

namespace BriroVio.Middleware.Communication.Udp
{
    /// <summary>
    /// Defines the available SBD protocol versions.
    /// </summary>
    class SbdProtocolDefinitions
    {
        /// <summary>
        /// Max SBD datagram body size allowed to fit inside 1472 bytes which is the maximum payload possible
        /// without fragmentation over 1500MTU when etherenet version II is used.
        /// </summary>
        public const int SbdDefaultMaxPayload = 1472;

        /// <summary>
        /// The maximum supported SBD protocol version as defined by Melvilix.
        /// </summary>
        public const int SbdMaxProtocolVersion = 1;

        /// <summary>
        /// Definitions for SBD protocol version 0, as defined by Melvilix.
        /// </summary>
        public static class SbdV0
        {
            public const int HeaderLength = 3;
            public const int MpuPaddingLength = 5;

            public const int MaxBodySize = 0xffff;
            public const int MaxBodyLength = 2;
            public const int Version = 0;

            /// <summary>
            /// Version 0 sequence numbers run up to 0xffff and then wrap back to 1, so 0 is never
            /// produced after a wrap. MaxBodySize doubles as the wrap point.
            /// </summary>
            public static int GetNextSequenceNumber(int sequenceNumber)
            {
                if (sequenceNumber == SbdV0.MaxBodySize)
                {
                    return 1;
                }
                else
                {
                    return (sequenceNumber + 1);
                }
            }

            /// <summary>
            /// Counts how many GetNextSequenceNumber steps lead from expected to received. With
            /// expected 65534 and received 2, the wrap branch gives 65535 - 65534 + 2 = 3, matching
            /// the steps 65534, 65535, 1, 2.
            /// </summary>
            public static int GetSequenceNumberGap(int expectedSequenceNumber, int receivedSequenceNumber)
            {
                if (receivedSequenceNumber == expectedSequenceNumber)
                {
                    return 0;
                }
                else if (receivedSequenceNumber > expectedSequenceNumber)
                {
                    return (receivedSequenceNumber - expectedSequenceNumber);
                }
                else
                {
                    return (SbdV0.MaxBodySize - expectedSequenceNumber + receivedSequenceNumber);
                }
            }

            /// <summary>
            /// SBD datagram V0 protocol header start section bitfields.
            /// </summary>
            public static class Start
            {
                /// <summary>
                /// Widths 4, 1, 1, 1, 1 add up to 8 bits. Each field's offset is taken from the one
                /// before through OffsetPlusLength, so resizing one field moves every later one.
                /// </summary>
                public static readonly BitField sourceMachine = new BitField(0, 4);
                public static readonly BitField version = new BitField(sourceMachine.OffsetPlusLength, 1);
                public static readonly BitField unused = new BitField(version.OffsetPlusLength, 1);
                public static readonly BitField noCriticalData = new BitField(unused.OffsetPlusLength, 1);
                public static readonly BitField mpuPaddedFormat = new BitField(noCriticalData.OffsetPlusLength, 1);
            }
        }

        /// <summary>
        /// Definitions for SBD protocol version 1, as defined by Melvilix.
        /// </summary>
        public static class SbdV1
        {
            public const int MaxBodySize = 0xffff;
            public const int MaxBodyLength = 2;
            public const byte Version = 1;
            /// <summary>
            /// 24 matches the 0x00FFFFFF mask used by the sequence helpers below.
            /// </summary>
            public const byte SequenceNumberBits = 24;
            public const int HeaderLength = 4;
            public const int MpuPaddingLength = 4;


            /// <summary>
            /// Version 1 numbers are kept to 24 bits, so 0xFFFFFF steps to 0, unlike version 0,
            /// which skips 0.
            /// </summary>
            public static int GetNextSequenceNumber(int sequenceNumber)
            {
                return ((sequenceNumber + 1) & 0x00FFFFFF);
            }

            /// <summary>
            /// Adds a gap under the same 24-bit mask, so 0xFFFFFF plus 2 gives 1.
            /// </summary>
            public static int GetIncrementedSequenceNumber(int sequenceNumber, int gap)
            {
                return ((sequenceNumber + gap) & 0xFFFFFF);
            }

            /// <summary>
            /// Same count as in version 0 but over a range that includes 0. Expected 0xFFFFFE and
            /// received 1 give 0xFFFFFF - 0xFFFFFE + 1 + 1 = 3, the steps 0xFFFFFE, 0xFFFFFF, 0, 1.
            /// </summary>
            public static int GetSequenceNumberGap(int expectedSequenceNumber, int receivedSequenceNumber)
            {
                if (receivedSequenceNumber == expectedSequenceNumber)
                {
                    return 0;
                }
                else if (receivedSequenceNumber > expectedSequenceNumber)
                {
                    return (receivedSequenceNumber - expectedSequenceNumber);
                }
                else
                {
                    return (0x00FFFFFF - expectedSequenceNumber + receivedSequenceNumber + 1);
                }
            }

            /// <summary>
            /// SBD datagram V1 protocol header start bitfields.
            /// </summary>
            public static class Start
            {
                /// <summary>
                /// Widths 3, 1, 1, 1, 1, 1 also fill 8 bits. With the widths chained, the version
                /// bit follows 4 bits of earlier fields here, just as it does in version 0.
                /// </summary>
                public static readonly BitField sourceMachine = new BitField(0, 3);
                public static readonly BitField initialDatagram = new BitField(sourceMachine.OffsetPlusLength, 1);
                public static readonly BitField version = new BitField(initialDatagram.OffsetPlusLength, 1);
                public static readonly BitField retransmission = new BitField(version.OffsetPlusLength, 1);
                public static readonly BitField noCriticalData = new BitField(retransmission.OffsetPlusLength, 1);
                public static readonly BitField mpuPaddedFormat = new BitField(noCriticalData.OffsetPlusLength, 1);
            }
        }
    }
}
