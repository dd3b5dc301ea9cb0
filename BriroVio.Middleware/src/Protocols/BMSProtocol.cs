namespace BriroVio.Middleware.Protocols
{
    using global::System;
    using global::System.Collections.Generic;
    using BriroVio.Middleware.BrivaTec;
    using BriroVio.Middleware.Compressors;
    using BriroVio.Middleware.Communication;
    using BriroVio.Middleware.FieldTypes;
    using BriroVio.Middleware.Misc;
    using BriroVio.Middleware.System;

    /// <summary>
    /// The class which represents the script Protocol.
    /// 
    /// The script Protocol is used to connect EDM clients and servers
    /// through a stream-based connection (such as TCP/IP). The Protocol
    /// is also sometimes referred to as the <b>Binary Message Script
    /// (BMS) Protocol</b>.
    /// 
    /// The DotNet implementation of the script Protocol
    /// is <b>not</b> thread-safe, and it may only be used
    /// inside a single-threaded context. This has been done
    /// for performance reasons. A multi-threaded context
    /// for a Protocol instance can result in a corrupted
    /// data stream.
    /// </summary>
    public class BMSProtocol : IEncodingProtocol
    {
        public static readonly int MaxSerializedLinkLevelMessageSize = 17;

        /// <summary>
        /// Size of txHeaderBuffer, which holds the start byte and header of an uncompressed
        /// outgoing message until they are copied into the buffer list.
        /// </summary>
        public static readonly int HeaderTxBufferSize = 512;
        /// <summary>
        /// Largest payload of one compression-layer frame; the frame stores length minus one in a
        /// 12-bit field, so 4096 (field value 4095) is the most it can express.
        /// </summary>
        public static readonly int MaxCompressedPayload = 4096;
        /// <summary>
        /// Two header bytes plus one full payload, 4098 bytes; OnRxBuffer also uses it to cap each
        /// chunk appended to rxBuffer.
        /// </summary>
        public static readonly int CompressedRxBufferSize = 2 + MaxCompressedPayload;
        /// <summary>
        /// Outgoing compressed frames are built here: the 2-byte frame header slot plus the
        /// destination length the compressor helper asks for when compressing a 4096-byte input.
        /// </summary>
        public static readonly int CompressedTxBufferSize = 2 + CompressorHelper.MelvilixCompressGetDestinationBufferLength(MaxCompressedPayload);
        public static readonly int MaxHeaderSize = 31;
        public static readonly int MaxBytesHeldInRxBuffer = Math.Max(MaxHeaderSize, 48) - 1;
        /// <summary>
        /// 4143 bytes (47 + 4096): room for a partly parsed header or subject kept at the front
        /// plus one full 4096-byte payload decompressed after it by ProcessRxCompressedData.
        /// </summary>
        public static readonly int RxBufferSize = MaxBytesHeldInRxBuffer + MaxCompressedPayload;
        /// <summary>
        /// Staging buffer for one uncompressed compression-layer payload: bytes 0 and 1 are
        /// reserved for the 16-bit frame header and up to 4096 payload bytes follow.
        /// </summary>
        public static readonly int TxBufferSize = 2 + MaxCompressedPayload;
        /// <summary>
        /// Payloads shorter than this skip the compressor and are framed with compression type
        /// Null.
        /// </summary>
        public static readonly int MinBodyLengthToCompress = 20;

        /// <summary>
        /// Framing mode of one direction; the numeric values travel in heartbeat frames, so both
        /// ends must agree on them.
        /// </summary>
        private enum Format
        {
            FormatNotCompressed = 0,
            FormatCompressed = 1,
            FormatUnspecified = 2,
            NumFormats = 3
        }

        /// <summary>
        /// Compressed receive parser stage: waiting for a frame header, then for the whole frame
        /// body.
        /// </summary>
        private enum CompressedState
        {
            RxCompressedStateGetHeader = 0,
            RxCompressedStateGetBody = 1
        }

        /// <summary>
        /// Message parser stage in ProcessRxData; it returns to RxStateGetStart after each
        /// forwarded message or link-level frame.
        /// </summary>
        private enum RxState
        {
            RxStateGetStart = 0,
            RxStateGetHeader = 1,
            RxStateGetSubject = 2,
            RxStateGetBody = 3
        }

        /// <summary>
        /// Send-side stage; it stays at TxCompressedStateGetBody while one message body is spread
        /// over several compression frames.
        /// </summary>
        private enum TxCompressedState
        {
            TxCompressedStateGetStartHeaderAndSubject = 0,
            TxCompressedStateGetBody = 1
        }

        /// <summary>
        /// Type byte that follows a link-layer start byte; its values are written to and read from
        /// the wire.
        /// </summary>
        private enum LinkLayerType : byte
        {
            LinkLayerTypeHeartbeat = 0,
            LinkLayerTypeSetNagle = 1
        }

        private class StartBitmap
        {

            /// <summary>
            /// Bits 6-7 of a start byte give the frame kind: 1 link layer, 2 message layer, 3
            /// compression layer. The compression header is written big-endian, so its first byte
            /// carries the same bits in the same place.
            /// </summary>
            public static readonly BitField Start = new BitField(6, 2);
        }

        private class LinkLayerStartBitmap : StartBitmap
        {
            /// <summary>
            /// Low four bits: number of body bytes after the type byte, so a link frame body holds
            /// at most 15 bytes.
            /// </summary>
            public static readonly BitField BodyLength = new BitField(0, 4);
            /// <summary>
            /// Bits 4-5 must be zero; ValidateStart and ValidateCompressedHeader reject other
            /// values.
            /// </summary>
            public static readonly BitField Version = new BitField(BodyLength.Offset + BodyLength.Length, 2);

            public const byte StartValue = 1;
        }

        private class MessageLayerStartBitmap : StartBitmap
        {
            /// <summary>
            /// Low six bits count every byte after the start byte, at most 63. When header and body
            /// fit, this also implies the body length; otherwise it counts only the header and an
            /// explicit length field follows.
            /// </summary>
            public static readonly BitField Length = new BitField(0, 6);

            public const byte StartValue = 2;
        }

        private class CompressionLayerStartBitmap
        {
            /// <summary>
            /// The compression start is 16 bits: payload length minus one in bits 0-11, compression
            /// type in bits 12-13, start value 3 in bits 14-15.
            /// </summary>
            public static readonly BitField BodyLength = new BitField(0, 12);
            public static readonly BitField CompressionType = new BitField(BodyLength.OffsetPlusLength, 2);
            public static readonly BitField Start = new BitField(CompressionType.OffsetPlusLength, 2);

            public const byte StartValue = 3;
        }

        /// <summary>
        /// Layout of the byte after a message-layer start byte. Each present flag means its field
        /// follows, always in the order request id, message type, response context, subject length,
        /// status code, body length.
        /// </summary>
        private class HeaderBitmap
        {

            /// <summary>
            /// Codes for the BodyLength field: how many bytes hold an explicit body length; 0 means
            /// the length is implied by the start byte.
            /// </summary>
            public const byte BodyLength0Bytes = 0;
            public const byte BodyLength1Bytes = 1;
            public const byte BodyLength2Bytes = 2;
            public const byte BodyLength4Bytes = 3;

            public static readonly BitField BodyLength = new BitField(0, 2);
            public static readonly BitField StatusCodePresent = new BitField(BodyLength.OffsetPlusLength, 1);
            public static readonly BitField SubjectPresent = new BitField(StatusCodePresent.OffsetPlusLength, 1);
            public static readonly BitField UnusedBit4 = new BitField(SubjectPresent.OffsetPlusLength, 1);
            public static readonly BitField MessageTypePresent = new BitField(UnusedBit4.OffsetPlusLength, 1);
            public static readonly BitField RequestIdPresent = new BitField(MessageTypePresent.OffsetPlusLength, 1);
            /// <summary>
            /// Bit 7 must be zero, otherwise ValidateHeader fails.
            /// </summary>
            public static readonly BitField Version = new BitField(RequestIdPresent.OffsetPlusLength, 1);
        }

        private class RequestIdBitmap
        {

            /// <summary>
            /// Codes for ResponseContextLength: for 0, 1 and 3 the value plus one is the byte count
            /// (1, 2, 4); 2 means no bytes follow and the last response context is reused.
            /// </summary>
            public const byte ResponseContextLength1Byte = 0;
            public const byte ResponseContextLength2Byte = 0x01;
            public const byte ResponseContextLengthUseCachedValue = 0x02;
            public const byte ResponseContextLength4Bytes = 0x03;

            /// <summary>
            /// Layout of the byte that follows the header bitmap when a request id is present:
            /// attributes in bits 0-2, context-present flag in bit 3, length code in bits 4-5.
            /// </summary>
            public static readonly BitField Attributes = new BitField(0, 3);
            public static readonly BitField ResponseContextPresent = new BitField(Attributes.OffsetPlusLength, 1);
            public static readonly BitField ResponseContextLength = new BitField(ResponseContextPresent.OffsetPlusLength, 2);
        }

        /// <summary>
        /// Last message type and response context seen in one direction. A sender leaves out a
        /// field equal to its cache and the receiver falls back on its own cache, so both start at
        /// zero and must move in step message by message.
        /// </summary>
        private class CachedHeaderFields
        {
            internal ushort type;
            internal uint responseContext;

            internal CachedHeaderFields()
            {
                Clear();
            }

            private void Clear()
            {
                type = 0;
                responseContext = 0;
            }
        }

        public const string ProtocolName = "bms";
        /// <summary>
        /// Nagle mode to request from the peer; it is sent in a link-layer frame only if Initialize
        /// managed to assign it.
        /// </summary>
        private readonly UInt remoteNagleMode = new UInt();

        /// <summary>
        /// Whether a set-Nagle frame from the peer may change this side's NoDelay setting.
        /// </summary>
        private bool canRemoteEndSetNagle = false;

        /// <summary>
        /// Set once the set-Nagle frame is in an outgoing buffer list, so it is sent at most once
        /// per instance.
        /// </summary>
        private bool hasPostedRemoteNagleMessage = false;

        /// <summary>
        /// Compressors are created on first use and kept here, one slot per CompressionType value.
        /// </summary>
        private readonly ICompressor[] compressors = new ICompressor[(int) CompressionType.NumCompressionTypes];

        public EncodingProtocolType Type
        {
            get
            {
                return EncodingProtocolType.BMS;
            }
        }

        /// <summary>
        /// Format and compression type this end asks to receive; set by Initialize and advertised
        /// by BuildHeartbeatMessage, they do not change rxFormat, which follows the start bytes
        /// actually received.
        /// </summary>
        private CompressionType rxIdealCompressionType;
        private Format rxIdealFormat;

        /// <summary>
        /// Current receive framing; it starts as FormatNotCompressed and flips when a start byte of
        /// the other framing arrives.
        /// </summary>
        private Format rxFormat;

        /// <summary>
        /// Count of unparsed bytes in rxBuffer, starting at rxData while parsing and moved to index
        /// 0 when parsing stops inside a header or subject.
        /// </summary>
        private int rxLength;

        /// <summary>
        /// Count of unparsed bytes in rxCompressedBuffer.
        /// </summary>
        private int rxCompressedLength;
        /// <summary>
        /// Body length of the compressed-mode frame being received: payload bytes of a compression
        /// frame or body bytes of a link frame.
        /// </summary>
        private int rxCompressedBodyLength;

        /// <summary>
        /// Allocated by ProcessRxBuffers on the first switch to compressed receiving.
        /// </summary>
        private byte[] rxCompressedBuffer;

        /// <summary>
        /// Parse cursors into rxBuffer and rxCompressedBuffer; each parse pass resets its cursor to
        /// zero.
        /// </summary>
        private int rxData;
        private int rxCompressedData;
        private CompressedState rxCompressedState;

        private CompressionType rxCompressionType;
        private CompressionType txCompressionType;

        /// <summary>
        /// Start byte and link type of the compressed-mode frame whose body is awaited.
        /// </summary>
        private byte rxCompressedStart;
        private byte rxCompressedLinkLevelType;

        private RxState rxState;

        private int rxSubjectLength;
        private int rxBodyLength;
        /// <summary>
        /// Body bytes of txMessage not yet copied into compression frames.
        /// </summary>
        private int txBodyLength;

        /// <summary>
        /// After ValidateStart, the start byte's count of bytes following it; with an implied body
        /// length this includes the body, and ValidateHeader narrows it to the header bytes.
        /// </summary>
        private int rxHeaderLength;

        /// <summary>
        /// These arrays are reused by every call; AppendTxBuffer hands out copies of the tx
        /// buffers, not the arrays themselves.
        /// </summary>
        private readonly byte[] rxBuffer = new byte[RxBufferSize];
        private readonly byte[] txBuffer = new byte[TxBufferSize];
        private readonly byte[] txCompressedBuffer = new byte[CompressedTxBufferSize];
        private readonly byte[] txHeaderBuffer = new byte[HeaderTxBufferSize];

        /// <summary>
        /// Start byte of the message-layer or link-layer frame being parsed.
        /// </summary>
        private byte rxStart;

        /// <summary>
        /// Set by ValidateStart or ValidateCompressedHeader when a start byte belongs to the other
        /// framing; ProcessRxBuffers then moves the rest of the data, start byte included, to the
        /// other buffer.
        /// </summary>
        private bool rxFormatSwitched;
        private readonly CachedHeaderFields rxHeaderFields = new CachedHeaderFields();

        /// <summary>
        /// Message being filled; created in ValidateHeader and handed to storedMessages by
        /// ForwardMessage.
        /// </summary>
        private HeapMessage rxMessage;

        private HeapMessage txMessage;

        /// <summary>
        /// Subject byte count set by BuildStartAndHeader and used by ConstructTxBuffers to copy the
        /// subject after the header.
        /// </summary>
        private int txSubjectLength;

        /// <summary>
        /// Current send framing; it follows txIdealFormat only between messages, in
        /// ConstructTxBuffers.
        /// </summary>
        private Format txFormat;

        /// <summary>
        /// Framing the peer asked for in its last heartbeat, or the setting from Initialize before
        /// any heartbeat arrives.
        /// </summary>
        private Format txIdealFormat;
        private CompressionType txIdealCompressionType;
        private readonly CachedHeaderFields txHeaderFields = new CachedHeaderFields();

        private TxCompressedState txCompressedState;

        /// <summary>
        /// Read index into txMessage.Message for the next body slice.
        /// </summary>
        private int txReadHelperIdx;

        /// <summary>
        /// May be null; then set-Nagle frames from the peer are parsed but change nothing.
        /// </summary>
        private readonly IProtocolCallback protocolCallback;
        /// <summary>
        /// One array per total length under 100 bytes for uncompressed messages without a subject,
        /// allocated on first use; later messages of the same length get the same array added to
        /// their list.
        /// </summary>
        private readonly byte[][] txBuffersPool = new byte[100][];

        /// <summary>
        /// Reset and refilled by BuildRemoteNagleMessage on each attempt.
        /// </summary>
        private readonly MessageBuilder remoteNagleMessageBuilder = new MessageBuilder();

        /// <summary>
        /// Scratch id refilled for each received header; it is copied or replaced before being
        /// attached to a message.
        /// </summary>
        private readonly RequestId tempRequestId = new RequestId();
        /// <summary>
        /// Shared ids given to every received message with no id bytes and end-point address -1,
        /// one for attributes 0 and one for attributes 1.
        /// </summary>
        private readonly RequestId defaultUpdateRequestId = new RequestId();
        private readonly RequestId defaultUpdateRequestIdAttributeOn = new RequestId();
        /// <summary>
        /// Messages completed by ForwardMessage, held until GetProcessedMessages drains them.
        /// </summary>
        private IList<HeapMessage> storedMessages = new List<HeapMessage>();

        /// <summary>
        /// Creates each received HeapMessage from its type and body length; the property lets
        /// callers swap it.
        /// </summary>
        private IHeapMessageFactory heapMessageFactory;
        public IHeapMessageFactory HeapMessageFactory
        {
            get
            {
                return heapMessageFactory;
            }
            set
            {
                heapMessageFactory = value;
            }
        }


        /// <summary>
        /// Byte count written by the last Decompress call.
        /// </summary>
        private int decompressedLength;

        /// <summary>
        /// Without a callback, set-Nagle frames from the peer change nothing.
        /// </summary>
        public BMSProtocol()
            : this(null)
        {            
        }

        public BMSProtocol(IProtocolCallback protocolCallback)
        {
            this.protocolCallback = protocolCallback;
            heapMessageFactory = new HeapMessageFactory();
        }

        /// <summary>
        /// Maps "Rdc", "Null" and "Zlib" to compressed framing with that type; any other outgoing
        /// name gives uncompressed framing and leaves txCompressionType as it was. For incoming,
        /// "None" means uncompressed and any other unknown name means no preference. Receiving
        /// itself always starts uncompressed, since rxFormat is not set here.
        /// </summary>
        public void Initialize(ProtocolParams protocolParams)
        {
            if (protocolParams.OutgoingCompression == "Rdc")
            {
                txFormat = Format.FormatCompressed;
                txIdealFormat = Format.FormatCompressed;
                txCompressionType = CompressionType.CompressionTypeRdc;
                txIdealCompressionType = CompressionType.CompressionTypeRdc;
            }
            else if (protocolParams.OutgoingCompression == "Null")
            {
                // "Null" still wraps messages in compression frames, but ConstructTxBuffers never
                // calls the compressor for that type.
                txFormat = Format.FormatCompressed;
                txIdealFormat = Format.FormatCompressed;
                txCompressionType = CompressionType.CompressionTypeNull;
                txIdealCompressionType = CompressionType.CompressionTypeNull;
            }
            else if (protocolParams.OutgoingCompression == "Zlib")
            {
                txFormat = Format.FormatCompressed;
                txIdealFormat = Format.FormatCompressed;
                txCompressionType = CompressionType.CompressionTypeZlib;
                txIdealCompressionType = CompressionType.CompressionTypeZlib;
            }
            else
            {
                txFormat = Format.FormatNotCompressed;
                txIdealFormat = Format.FormatNotCompressed;
            }

            if (protocolParams.IncomingCompression == "Rdc")
            {
                rxIdealFormat = Format.FormatCompressed;
                rxIdealCompressionType = CompressionType.CompressionTypeRdc;
            }
            else if (protocolParams.IncomingCompression == "Null")
            {
                rxIdealFormat = Format.FormatCompressed;
                rxIdealCompressionType = CompressionType.CompressionTypeNull;
            }
            else if (protocolParams.IncomingCompression == "Zlib")
            {
                rxIdealFormat = Format.FormatCompressed;
                rxIdealCompressionType = CompressionType.CompressionTypeZlib;
            }
            else if (protocolParams.IncomingCompression == "None")
            {
                rxIdealFormat = Format.FormatNotCompressed;
            }
            else
            {
                // FormatUnspecified is advertised in heartbeats; the peer's
                // ProcessLinkLevelMessage then keeps its current send format.
                rxIdealFormat = Format.FormatUnspecified;
            }

            canRemoteEndSetNagle = protocolParams.CanRemoteEndSetNagle;

            // A MiddlewareException from Assign is swallowed; the set-Nagle frame is then sent
            // only if remoteNagleMode still reports Initialized.
            try
            {
                remoteNagleMode.Assign(protocolParams.RemoteNagleMode);
            }
            catch (MiddlewareException)
            {                
            }
        }

        /// <summary>
        /// Appends the wire bytes of one message to buffers as one or more arrays, to be written in
        /// list order. It settles the send format, may prepend the set-Nagle frame, then encodes
        /// the message plainly or as a series of compression frames. The send-side header caches
        /// change as a side effect, so messages must be passed in the order they are written.
        /// </summary>
        public void ConstructTxBuffers(HeapMessage message, IList<byte[]> buffers)
        {
            txMessage = message;

            // Format changes happen only here, between messages. Leaving compressed framing needs
            // the tx state machine to be at a message start; entering it resets that state and
            // adopts the requested compression type.
            if (txFormat != txIdealFormat)
            {
                if (Format.FormatCompressed == txFormat)
                {
                    if (TxCompressedState.TxCompressedStateGetStartHeaderAndSubject == txCompressedState)
                    {
                        txFormat = Format.FormatNotCompressed;
                    }
                }
                else
                {
                    txFormat = Format.FormatCompressed;
                    txCompressionType = txIdealCompressionType;

                    txCompressedState = TxCompressedState.TxCompressedStateGetStartHeaderAndSubject;
                }
            }
            else if (Format.FormatCompressed == txFormat)
            {
                txCompressionType = txIdealCompressionType;
            }

            // The set-Nagle frame is a link-layer frame and goes out raw even in compressed mode;
            // the receiver accepts link frames in both modes.
            if (!hasPostedRemoteNagleMessage && remoteNagleMode.Initialized)
            {
                if (BuildRemoteNagleMessage())
                {
                    AppendTxBuffer(buffers, remoteNagleMessageBuilder.Message, 0, remoteNagleMessageBuilder.Length);
                    hasPostedRemoteNagleMessage = true;
                }
            }

            switch (txFormat)
            {
                case Format.FormatNotCompressed:
                {
                    // The header is built in the shared txHeaderBuffer and copied out below, so
                    // the next call can reuse it.
                    byte[] headerBuffer = txHeaderBuffer;
                    int headerLength = BuildStartAndHeader(headerBuffer, 0);

                    // With a subject, header, subject and body are added as three copied arrays in
                    // that order.
                    if (txSubjectLength > 0)
                    {
                        AppendTxBuffer(buffers, headerBuffer, 0, headerLength);
                        AppendTxBuffer(buffers, txMessage.Subject.Bs, 0, txSubjectLength);
                        AppendTxBuffer(buffers, txMessage.Message, 0, txMessage.Length);
                    }
                    else
                    {
                        // Message has no subject, create entire buffer
                        byte[] buffer;
                        int totalLength = headerLength + txMessage.Length;

                        // Example: a 3-byte header and a 20-byte body give totalLength 23, so the
                        // array in slot 23 is used, and every such message gets that same array
                        // object.
                        if (totalLength < txBuffersPool.Length)
                        {
                            if (txBuffersPool[totalLength] == null)
                            {
                                txBuffersPool[totalLength] = new byte[totalLength];
                            }
                            buffer = txBuffersPool[totalLength];
                        }
                        else
                        {
                            buffer = new byte[totalLength];
                        }

                        Array.Copy(headerBuffer, 0, buffer, 0, headerLength);
                        
                        // A null Message array is skipped and only the header is copied.
                        if (txMessage.Message != null)
                        {
                            Array.Copy(txMessage.Message, 0, buffer, headerLength, txMessage.Length);    
                        }

                        buffers.Add(buffer);
                    }
                }
                    break;

                case Format.FormatCompressed:
                {
                    // Each pass fills txBuffer from offset 2 with up to 4096 payload bytes,
                    // compresses it when worthwhile and adds one frame; it repeats while body
                    // bytes remain. Example: a 5-byte header and a 10000-byte body give frames of
                    // 5+4091, 4096 and 1813 payload bytes.
                    do
                    {
                        int bufferLength = 0;
                        int bufferOffset = 2;
                        bool copyHeadersOrBodyDone = false;

                        while (!copyHeadersOrBodyDone)
                        {
                            switch (txCompressedState)
                            {
                                case TxCompressedState.TxCompressedStateGetStartHeaderAndSubject:
                                {
                                    // Start byte and header go into txBuffer after the two
                                    // reserved bytes and count as payload of the first frame.
                                    int headerLength = BuildStartAndHeader(txBuffer, bufferOffset);
                                    bufferOffset += headerLength;
                                    bufferLength += headerLength;

                                    if (txSubjectLength > 0)
                                    {
                                        Array.Copy(txMessage.Subject.Bs, 0, txBuffer, bufferOffset, txSubjectLength);

                                        bufferOffset += txSubjectLength;
                                        bufferLength += txSubjectLength;
                                    }

                                    // Body copying starts fresh for each message; an empty body
                                    // ends the frame right after header and subject.
                                    txBodyLength = txMessage.Length;
                                    txReadHelperIdx = 0;

                                    if (0 == txBodyLength)
                                    {
                                        txCompressedState = TxCompressedState.TxCompressedStateGetStartHeaderAndSubject;
                                        copyHeadersOrBodyDone = true;
                                    }
                                    else
                                    {
                                        txCompressedState = TxCompressedState.TxCompressedStateGetBody;
                                    }
                                }
                                    break;

                                case TxCompressedState.TxCompressedStateGetBody:
                                {
                                    // Buffer full: end this frame and leave the state at GetBody
                                    // so the outer loop starts a new frame for the rest of the
                                    // body.
                                    if ((TxBufferSize - 2) == bufferLength)
                                    {
                                        copyHeadersOrBodyDone = true;
                                        break;
                                    }

                                    // Copy as much of the remaining body as still fits in this
                                    // frame.
                                    int cnt = Math.Min((TxBufferSize - 2 - bufferLength), txBodyLength);

                                    Array.Copy(txMessage.Message, txReadHelperIdx, txBuffer, bufferOffset, cnt);

                                    txReadHelperIdx += cnt;
                                    bufferOffset += cnt;
                                    bufferLength += cnt;
                                    txBodyLength -= cnt;

                                    if (0 == txBodyLength)
                                    {
                                        txCompressedState = TxCompressedState.TxCompressedStateGetStartHeaderAndSubject;
                                        copyHeadersOrBodyDone = true;
                                    }
                                }
                                    break;
                            }
                        }

                        if (bufferLength > 0)
                        {
                            int compressedLength = 0;

                            CompressionType sealCompressionType = CompressionType.CompressionTypeNull;
                            bool sealCompressionTypeValid = false;

                            // Compression is tried only for a type other than Null and a payload
                            // of at least 20 bytes; the output goes after two reserved bytes of
                            // txCompressedBuffer.
                            if (CompressionType.CompressionTypeNull != txCompressionType &&
                                bufferLength >= MinBodyLengthToCompress)
                            {
                                StatusCode statusCode = GetCompressor(txCompressionType).Compress(txCompressedBuffer, 2, CompressedTxBufferSize - 2,
                                                                                              txBuffer, 2, bufferLength,
                                                                                              ref compressedLength);

                                if (StatusCode.StatusCodeSuccess == statusCode)
                                {
                                    // The compressed result is kept only if strictly shorter; this
                                    // also keeps it at or below 4096 bytes, so length minus one
                                    // fits the 12-bit field.
                                    if (compressedLength < bufferLength)
                                    {
                                        sealCompressionTypeValid = true;
                                        sealCompressionType = txCompressionType;
                                    }
                                    else
                                    {
                                        compressedLength = 0;
                                    }
                                }
                                else if (StatusCode.StatusCodeBufferOverflow == statusCode)
                                {
                                    // Output that does not fit the destination falls back to the
                                    // raw payload.
                                    compressedLength = 0;
                                }
                            }

                            // Zero means no usable compressed output, so the raw txBuffer payload
                            // is sent with compression type Null.
                            bool useNotCompressedBody = 0 == compressedLength;

                            if (useNotCompressedBody)
                            {
                                compressedLength = bufferLength;
                                sealCompressionType = CompressionType.CompressionTypeNull;
                            }

                            // Example: a 100-byte raw payload stores 99 in the length bits, and
                            // ValidateCompressedHeader on the peer adds one back to expect 100
                            // bytes.
                            ushort compressionHeaderVal = 0;

                            compressionHeaderVal =
                                CompressionLayerStartBitmap.Start.Set(
                                    compressionHeaderVal,
                                    CompressionLayerStartBitmap.StartValue);

                            compressionHeaderVal =
                                CompressionLayerStartBitmap.CompressionType.Set(
                                    compressionHeaderVal,
                                    (int)sealCompressionType);

                            compressionHeaderVal =
                                 CompressionLayerStartBitmap.BodyLength.Set(
                                    compressionHeaderVal,
                                    compressedLength - 1);

                            // The header goes into the first two bytes of whichever buffer is
                            // sent, big-endian, so its first byte shows start value 3 in its top
                            // two bits.
                            if (CompressionType.CompressionTypeNull == sealCompressionType)
                            {
                                MessageHandler.WriteNetworkOrderFromUShort(compressionHeaderVal, txBuffer, 0);
                            }
                            else
                            {
                                MessageHandler.WriteNetworkOrderFromUShort(compressionHeaderVal, txCompressedBuffer, 0);
                            }

                            // The frame is the 2-byte header plus payload, copied out of the
                            // reused buffer.
                            if (useNotCompressedBody)
                            {
                                AppendTxBuffer(buffers, txBuffer, 0, bufferLength + 2);
                            }
                            else if (sealCompressionTypeValid)
                            {
                                AppendTxBuffer(buffers, txCompressedBuffer, 0, compressedLength + 2);
                            }
                        }
                    } while (TxCompressedState.TxCompressedStateGetBody == txCompressedState && 0 != txBodyLength);
                }
                    break;
            }
        }

        /// <summary>
        /// Builds a 3-byte link-layer frame: start byte, set-Nagle type, mode byte. A placeholder
        /// start byte is appended first and patched at the end, once the body length is known. Any
        /// failed append returns false; hasPostedRemoteNagleMessage then stays false and
        /// ConstructTxBuffers tries again with the next message.
        /// </summary>
        private bool BuildRemoteNagleMessage()
        {
            remoteNagleMessageBuilder.Reset();

            int headerIdx = remoteNagleMessageBuilder.Length;

            byte headerByte = 0;

            try
            {
                remoteNagleMessageBuilder.AppendByte(headerByte, Endian.EndianLittle);                    
            }
            catch (MiddlewareException)
            {
                return false;
            }

            try
            {
                remoteNagleMessageBuilder.AppendByte((byte)LinkLayerType.LinkLayerTypeSetNagle, Endian.EndianLittle);
            }
            catch (MiddlewareException)
            {
                return false;
            }

            // The body length counts only bytes after the type byte, here 1, which matches how
            // both receive paths read link frames.
            int bodyIdx = remoteNagleMessageBuilder.Length;

            try
            {
                // The mode goes out as a single byte; the receiver treats any nonzero value as
                // Nagle on.
                remoteNagleMessageBuilder.AppendByte((byte)remoteNagleMode.Value, Endian.EndianLittle);
            }
            catch (MiddlewareException)
            {
                return false;
            }

            // Start value 1 in the top two bits and body length 1 in the low four bits.
            headerByte = StartBitmap.Start.Set(headerByte, LinkLayerStartBitmap.StartValue);

            int bodyLength = remoteNagleMessageBuilder.Length - bodyIdx;
            headerByte = LinkLayerStartBitmap.BodyLength.Set(headerByte, bodyLength);

            remoteNagleMessageBuilder.Message[headerIdx] = headerByte;

            return true;
        }

        /// <summary>
        /// Feeds size bytes from bs to the parser in chunks that fit the active receive buffer
        /// after its leftover bytes. The format is checked again for each chunk because
        /// ProcessRxBuffers may switch it. A parse failure throws MiddlewareException with the
        /// length counters as they were on entry and a dump of the input built by DebugUtils;
        /// parser state is not reset.
        /// </summary>
        public void OnRxBuffer(byte[] bs, int size)
        {
            int bufferIdx = 0;

            // Snapshots for the error text, since the live fields change while parsing.
            int rxCompressedLengthTemp = rxCompressedLength;
            int rxCompressedBodyLengthTemp = rxCompressedBodyLength;
            int rxLengthTemp = rxLength;
            int rxBodyLengthTemp = rxBodyLength;

            while (bufferIdx != size)
            {
                switch (rxFormat)
                {
                    case (Format.FormatNotCompressed):
                        {
                            // Leftover bytes sit at the front of rxBuffer, so the chunk is
                            // appended at rxLength; the 4098-byte cap stays within rxBuffer's 4143
                            // bytes.
                            int dataLength = CompressedRxBufferSize - rxLength;

                            if (bufferIdx + dataLength > size)
                            {
                                dataLength = size - bufferIdx;
                            }

                            Array.Copy(bs, bufferIdx, rxBuffer, rxLength, dataLength);

                            if (ProcessRxBuffers(dataLength) != 0)
                            {
                                throw new MiddlewareException(
                                    StatusCode.StatusCodeFailure,
                                    "rxLength: " + rxLengthTemp + ", rxBodyLength: " + 
                                    rxBodyLengthTemp + "\ndata:\n" + DebugUtils.BufferToHexDumpStringSimple(bs, size, 32));
                            }

                            bufferIdx += dataLength;
                        }
                        break;

                    case (Format.FormatCompressed):
                        {
                            int dataLength = CompressedRxBufferSize - rxCompressedLength;

                            if (bufferIdx + dataLength > size)
                            {
                                dataLength = size - bufferIdx;
                            }

                            // ProcessRxBuffers allocates rxCompressedBuffer before rxFormat first
                            // becomes FormatCompressed, so it exists on this path.
                            Array.Copy(bs, bufferIdx, rxCompressedBuffer, rxCompressedLength, dataLength);

                            if (ProcessRxBuffers(dataLength) != 0)
                            {
                                throw new MiddlewareException(
                                    StatusCode.StatusCodeFailure,
                                    "rxCompressedLength: " + rxCompressedLengthTemp + ", rxCompressedBodyLength: " + rxCompressedBodyLengthTemp + "\ndata:\n" + DebugUtils.BufferToHexDumpStringSimple(bs, size, 32));
                            }

                            bufferIdx += dataLength;
                        }
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Moves all queued messages into the caller's list in arrival order and empties the queue.
        /// </summary>
        public void GetProcessedMessages(List<HeapMessage> messages)
        {
            for (int i = 0; i < storedMessages.Count; i++)
            {
                messages.Add(storedMessages[i]);
            }

            storedMessages.Clear();
        }

        /// <summary>
        /// Writes a heartbeat link frame at offset and returns its length: start byte, type 0, this
        /// end's wanted receive format, and its compression type when that format is compressed, so
        /// the caller needs room for four bytes. Example: a compressed wish gives 4 bytes with body
        /// length 2; uncompressed or unspecified gives 3 bytes with body length 1.
        /// </summary>
        public int BuildHeartbeatMessage(byte[] buffer, int offset)
        {
            //
            // [0] BMS Header
            // [0x00] [<len>] <heartbeat-req-payload>
            //

            int idx = offset + 1;

            // heartbeat-payload
            buffer[idx++] = (byte) LinkLayerType.LinkLayerTypeHeartbeat;

            // id ideal format
            buffer[idx++] = (byte) rxIdealFormat;

            // id ideal compression-type
            if (Format.FormatCompressed == rxIdealFormat)
            {
                buffer[idx++] = (byte) rxIdealCompressionType;
            }

            // BMS header
            buffer[offset] = (byte) LinkLayerType.LinkLayerTypeHeartbeat;

            // The byte was just set to the heartbeat type value 0, so these two Set calls build
            // the start byte from zero.
            buffer[offset] = StartBitmap.Start.Set(buffer[offset], LinkLayerStartBitmap.StartValue);
            // Body length leaves out the start and type bytes, hence idx - offset - 2.
            buffer[offset] = LinkLayerStartBitmap.BodyLength.Set(buffer[offset], (idx - offset - 1 - 1));

            return idx - offset;
        }

        /// <summary>
        /// Adds a fresh copy of the given slice, so later reuse of the source array cannot change
        /// what was queued; a null source adds nothing.
        /// </summary>
        private void AppendTxBuffer(IList<byte[]> buffers, byte[] buffer, int offset, int length)
        {
            if (buffer == null)
            {
                return;
            }

            byte[] newBuffer = new byte[length];

            Array.Copy(buffer, offset, newBuffer, 0, length);
            buffers.Add(newBuffer);
        }

        /// <summary>
        /// Writes the message-layer start byte at offset and the header after it, returns the
        /// header length including the start byte and sets txSubjectLength. Fields follow the
        /// bitmap in the order ValidateHeader reads them: request-id bitmap, id length and bytes,
        /// message type, response context, subject length, status code, body length. Subject and
        /// body bytes are written elsewhere; the send caches are updated here.
        /// </summary>
        private int BuildStartAndHeader(byte[] buffer, int offset)
        {
            int idx = offset + 1;
            // possibleTxLength is an absolute write index into buffer, starting after the start
            // byte and the bitmap.
            int possibleTxLength = offset + 1 + 1;

            byte headerBitmap = 0;

            // The bitmap starts at zero and each present flag is set into it as its field is
            // written.
            buffer[idx] = headerBitmap;

            RequestId requestId = txMessage.RequestId;

            byte requestIdAttributes = requestId.Attributes;
            int requestIdLength = requestId.Length;

            // request-id field

            int headerDataSize = -1;

            // A request id is sent when attribute bit 0 is set or it has id bytes. Its bitmap slot
            // is reserved now and filled at the end, because the response-context length code is
            // only known later.
            if ((0 != (requestIdAttributes & 1)) || requestIdLength > 0)
            {
                BMSProtocol.HeaderBitmap.RequestIdPresent.Set(buffer, idx, 1);

                headerDataSize = possibleTxLength++;

                buffer[possibleTxLength++] = (byte) requestIdLength;

                if (requestIdLength > 0)
                {
                    Array.Copy(requestId.Id, 0, buffer, possibleTxLength, requestIdLength);
                    possibleTxLength += requestIdLength;
                }
            }

            // message-type field

            ushort messageType = (ushort) txMessage.MessageType;

            // The type is sent only when it differs from the last one sent; both caches start at
            // 0, so type 0 is left out until another type has been sent.
            if (messageType != txHeaderFields.type)
            {
                BMSProtocol.HeaderBitmap.MessageTypePresent.Set(buffer, idx, 1);
                MessageHandler.WriteLittleEndianFromUShort(messageType, buffer, possibleTxLength);

                txHeaderFields.type = messageType;

                possibleTxLength += 2;
            }

            // message header fields

            if (headerDataSize != -1)
            {
                // The response-context flag is always set when a request id is sent, so the
                // receiver always reads or reuses a context for it.
                byte requestIdBitmap = 0;

                // RequestIdBitmap.Attributes
                requestIdBitmap =
                    BMSProtocol.RequestIdBitmap.Attributes.Set(requestIdBitmap, requestIdAttributes);

                // RequestIdBitmap.ResponseContextPresent
                requestIdBitmap =
                    BMSProtocol.RequestIdBitmap.ResponseContextPresent
                                                     .Set(requestIdBitmap, 1);

                // EndPointAddress is sent unsigned; -1 becomes 0xFFFFFFFF, takes 4 bytes, and the
                // receiver casts it back to -1.
                uint responseContext = (uint) requestId.EndPointAddress;

                // Same context as the last one sent: length code 2 and no bytes.
                if (responseContext == txHeaderFields.responseContext)
                {
                    // RequestIdBitmap.ResponseContextLength
                    requestIdBitmap =
                        BMSProtocol.RequestIdBitmap.ResponseContextLength
                                                         .Set(requestIdBitmap, BMSProtocol.RequestIdBitmap.ResponseContextLengthUseCachedValue);
                }
                else
                {
                    // Smallest width that holds the value; the code stored is width minus one.
                    // Example: 300 takes 2 bytes, code 1; 70000 takes 4 bytes, code 3.
                    int responseContextLength;
                    if (responseContext <= 255)
                    {
                        responseContextLength = 1;

                        buffer[possibleTxLength] = (byte)responseContext;
                    }
                    else if (responseContext <= 65535)
                    {
                        responseContextLength = 2;

                        MessageHandler.WriteLittleEndianFromUShort(
                            (ushort)responseContext,
                            buffer,
                            possibleTxLength);
                    }
                    else
                    {
                        responseContextLength = 4;

                        MessageHandler.WriteLittleEndianFromUInt(
                            responseContext,
                            buffer,
                            possibleTxLength);
                    }

                    possibleTxLength += responseContextLength;

                    // RequestIdBitmap.ResponseContextLength
                    requestIdBitmap =
                        BMSProtocol.RequestIdBitmap.ResponseContextLength.Set(
                            requestIdBitmap,
                            responseContextLength - 1);

                    txHeaderFields.responseContext = responseContext;
                }

                // HeaderData.requestIdFieldLength
                buffer[headerDataSize] = requestIdBitmap;
            }

            // subject field

            txSubjectLength = txMessage.Subject.Length;

            // Only the subject length is written here, in one byte, so subjects must stay within
            // 255 bytes; ConstructTxBuffers adds the subject bytes after the header.
            if (txSubjectLength > 0)
            {
                BMSProtocol.HeaderBitmap.SubjectPresent.Set(buffer, idx, 1);
                buffer[possibleTxLength++] = (byte) txSubjectLength;
            }

            // status-code field

            StatusCode statusCode = txMessage.StatusCode;

            // Status code is one byte and sent only when it is not success; the receiver assumes
            // success when it is absent.
            if (StatusCode.StatusCodeSuccess != statusCode)
            {
                BMSProtocol.HeaderBitmap.StatusCodePresent.Set(buffer, idx, 1);
                buffer[possibleTxLength++] = (byte) statusCode;
            }

            // message length field

            int startLength;
            int txBodyLength = txMessage.Length;

            // If the six-bit start length can cover header and body, the body length is implied.
            // Example at offset 0: bitmap only and a 40-byte body leave possibleTxLength 2, and 1
            // + 40 = 41 <= 63, so the start byte stores 41 and no length field follows. The test
            // uses the absolute index, so at offset 2 it chooses an explicit length two bytes
            // sooner.
            if (possibleTxLength-1 + txBodyLength <= BMSProtocol.MessageLayerStartBitmap.Length.MaxValue)
            {
                BMSProtocol.HeaderBitmap.BodyLength.Set(buffer, idx, BMSProtocol.HeaderBitmap.BodyLength0Bytes);
                startLength = txBodyLength;
            }
            else
            {
                // Explicit length: the start byte then counts header bytes only, and the body
                // length takes 1, 2 or 4 bytes by size.
                startLength = 0;

                if (txBodyLength <= 255)
                {
                    BMSProtocol.HeaderBitmap.BodyLength.Set(buffer, idx, BMSProtocol.HeaderBitmap.BodyLength1Bytes);

                    buffer[possibleTxLength++] = (byte)txBodyLength;
                }
                else if (txBodyLength <= 65535)
                {
                    BMSProtocol.HeaderBitmap.BodyLength.Set(buffer, idx, BMSProtocol.HeaderBitmap.BodyLength2Bytes);

                    MessageHandler.WriteLittleEndianFromUShort((ushort)txBodyLength, buffer, possibleTxLength);
                    possibleTxLength += 2;
                }
                else
                {
                    BMSProtocol.HeaderBitmap.BodyLength.Set(buffer, idx, BMSProtocol.HeaderBitmap.BodyLength4Bytes);

                    MessageHandler.WriteLittleEndianFromUInt((uint)txBodyLength, buffer, possibleTxLength);
                    possibleTxLength += 4;
                }
            }

            // Set the length carried by the start byte
            startLength += possibleTxLength - offset;

            // BMS header

            buffer[offset] = 0;
            // The start byte stores startLength - 1, the count of every byte after the start byte:
            // header only, or header plus body.
            buffer[offset] = StartBitmap.Start.Set(buffer[offset], MessageLayerStartBitmap.StartValue);

            buffer[offset] = MessageLayerStartBitmap.Length.Set(buffer[offset], (byte)(startLength - 1));
            
            return possibleTxLength - offset;
        }

        /// <summary>
        /// Returns the cached compressor for a type, creating it through CreateCompressor on first
        /// use.
        /// </summary>
        private ICompressor GetCompressor(CompressionType compressionType)
        {
            ICompressor compressor = compressors[(int)compressionType];

            if (null != compressor)
            {
                return compressor;
            }

            return CreateCompressor(compressionType);
        }

        /// <summary>
        /// Runs the parser for the active format over the dataLength bytes just appended. When a
        /// parser meets a start byte of the other framing it stops there; the unparsed bytes from
        /// that point, start byte included, move to the front of the other buffer and parsing goes
        /// on in the new format, so one chunk may switch several times.
        /// </summary>
        private CompletionResult ProcessRxBuffers(int dataLength)
        {
            CompletionResult completionResult = CompletionResult.CompletionResultOk;
            bool done = false;
            int rxSize = dataLength;
            rxFormatSwitched = false;

            while (!done)
            {
                switch (rxFormat)
                {
                    case (Format.FormatNotCompressed):
                    {
                        rxLength += rxSize;
                        completionResult = ProcessRxData();

                        if (rxFormatSwitched)
                        {
                            // The compressed buffer is needed only after the first switch.
                            if (null == rxCompressedBuffer)
                            {
                                rxCompressedBuffer = new byte[CompressedRxBufferSize];
                            }

                            // rxLength still counts the bytes from rxData on, because
                            // ValidateStart does not consume a compression start byte.
                            Array.Copy(rxBuffer, rxData, rxCompressedBuffer, 0, rxLength);

                            rxSize = rxLength;
                            rxLength = 0;
                            rxFormatSwitched = false;
                            rxFormat = Format.FormatCompressed;
                        }
                        else
                        {
                            done = true;
                        }
                    }
                    break;

                    case Format.FormatCompressed:
                    {
                        rxCompressedLength += rxSize;
                        completionResult = ProcessRxCompressedData();

                        if (rxFormatSwitched)
                        {
                            // ValidateCompressedHeader leaves the message start byte unconsumed,
                            // so the copy starts with it.
                            Array.Copy(rxCompressedBuffer, rxCompressedData, rxBuffer, 0, rxCompressedLength);

                            rxSize = rxCompressedLength;
                            rxCompressedLength = 0;
                            rxFormatSwitched = false;
                            rxFormat = Format.FormatNotCompressed;
                        }
                        else
                        {
                            done = true;
                        }
                    }
                    break;

                    default:
                        completionResult = CompletionResult.CompletionResultCloseSocket;
                        break;
                }
            }

            return completionResult;
        }

        /// <summary>
        /// Parses compression and link frames from rxCompressedBuffer. Each compression payload is
        /// decompressed onto the end of rxBuffer and parsed at once by ProcessRxData; link frames
        /// are handled directly. Incomplete data is moved to the front and kept for the next call;
        /// a bad header, failed decompression or message parse error returns
        /// CompletionResultCloseSocket.
        /// </summary>
        private CompletionResult ProcessRxCompressedData()
        {
            bool done = false;
            rxCompressedData = 0;

            while (!done)
            {
                switch (rxCompressedState)
                {
                    case CompressedState.RxCompressedStateGetHeader:
                    {
                        // Two bytes cover a compression header or a link start and type, so two
                        // are awaited before any start byte is judged, even a one-byte message
                        // start.
                        if (rxCompressedLength < 2)
                        {
                            if (rxCompressedLength > 0 && rxCompressedData != 0)
                            {
                                Array.Copy(rxCompressedBuffer,
                                           rxCompressedData,
                                           rxCompressedBuffer,
                                           0,
                                           rxCompressedLength);
                            }

                            done = true;
                        }
                        else
                        {
                            if (StatusCode.StatusCodeSuccess != ValidateCompressedHeader())
                            {
                                return CompletionResult.CompletionResultCloseSocket;
                            }

                            if (rxFormatSwitched)
                            {
                                return CompletionResult.CompletionResultOk;
                            }

                            rxCompressedState = CompressedState.RxCompressedStateGetBody;
                        }
                    }
                    break;

                    case CompressedState.RxCompressedStateGetBody:
                    {
                        // The header bytes were already taken off rxCompressedLength, so only body
                        // bytes are compared.
                        if (rxCompressedLength < rxCompressedBodyLength)
                        {
                            if (rxCompressedLength > 0 && rxCompressedData != 0)
                            {
                                Array.Copy(rxCompressedBuffer,
                                           rxCompressedData,
                                           rxCompressedBuffer,
                                           0,
                                           rxCompressedLength);
                            }

                            done = true;
                        }
                        else
                        {
                            // rxCompressedStart holds the frame's first byte; its top bits tell a
                            // link frame from a compression frame.
                            if (StartBitmap.Start.GetShifted(rxCompressedStart) ==
                                LinkLayerStartBitmap.StartValue)
                            {
                                if (StatusCode.StatusCodeSuccess !=
                                    ProcessLinkLevelMessage(
                                        rxCompressedLinkLevelType,
                                        rxCompressedBuffer,
                                        rxCompressedData,
                                        rxCompressedBodyLength))
                                {
                                    return CompletionResult.CompletionResultCloseSocket;
                                }
                            }
                            else
                            {
                                ICompressor compressor = GetCompressor(rxCompressionType);

                                // Output lands after any bytes ProcessRxData kept from earlier
                                // payloads, so one message may span several compression frames.
                                if (StatusCode.StatusCodeSuccess !=
                                        compressor.Decompress(
                                            rxBuffer,
                                            rxLength,
                                            RxBufferSize - rxLength,
                                            rxCompressedBuffer,
                                            rxCompressedData,
                                            rxCompressedBodyLength,
                                            ref decompressedLength))
                                {
                                    return CompletionResult.CompletionResultCloseSocket;
                                }

                                rxLength += decompressedLength;

                                if (0 != ProcessRxData())
                                {
                                    return CompletionResult.CompletionResultCloseSocket;
                                }
                            }

                            // Advance past the frame body; any following bytes are parsed in the
                            // next pass of the loop.
                            rxCompressedData += rxCompressedBodyLength;
                            rxCompressedLength -= rxCompressedBodyLength;

                            rxCompressedState = CompressedState.RxCompressedStateGetHeader;
                        }
                    }
                    break;
                }
            }

            return CompletionResult.CompletionResultOk;
        }

        /// <summary>
        /// Parses message and link frames from the rxLength bytes of rxBuffer. Start, header and
        /// subject are each awaited whole, while a body is appended to rxMessage slice by slice, so
        /// a large body can span many calls. Completed messages go to ForwardMessage. A partial
        /// header or subject is moved to index 0; a compression start byte stops parsing with
        /// rxFormatSwitched set and the byte left in place.
        /// </summary>
        private CompletionResult ProcessRxData()
        {
            bool done = false;
            rxData = 0;
            
            while (!done)
            {
                switch (rxState)
                {
                    case RxState.RxStateGetStart:
                    {
                        // Only the start byte is needed here; ValidateStart sets rxHeaderLength
                        // from it.
                        if (rxLength < 1)
                        {
                            done = true;
                        }
                        else
                        {
                            if (StatusCode.StatusCodeSuccess != ValidateStart())
                            {
                                return CompletionResult.CompletionResultCloseSocket;
                            }

                            if (rxFormatSwitched)
                            {
                                return CompletionResult.CompletionResultOk;
                            }

                            rxState = RxState.RxStateGetHeader;
                        }
                    }
                    break;

                    case RxState.RxStateGetHeader:
                    {
                        // rxHeaderLength excludes the start byte, which ValidateStart already
                        // consumed; with an implied body length it includes the body, so small
                        // messages are parsed only once complete.
                        if (rxLength < rxHeaderLength)
                        {
                            if (rxLength > 0 && rxData != 0)
                            {
                                Array.Copy(rxBuffer, rxData, rxBuffer, 0, rxLength);
                            }

                            done = true;
                        }
                        else
                        {
                            // Link frame: the first byte is the type, the rest its body. Example:
                            // a heartbeat with body length 1 gives rxHeaderLength 2, the type at
                            // rxData and one format byte after it.
                            if (StartBitmap.Start.GetShifted(rxStart) == LinkLayerStartBitmap.StartValue)
                            {
                                if (StatusCode.StatusCodeSuccess !=
                                    ProcessLinkLevelMessage(rxBuffer[rxData], rxBuffer, rxData + 1,
                                                            rxHeaderLength - 1))
                                {
                                    return CompletionResult.CompletionResultCloseSocket;
                                }

                                rxData += rxHeaderLength;
                                rxLength -= rxHeaderLength;

                                rxState = RxState.RxStateGetStart;
                            }
                            else
                            {
                                // ValidateHeader consumes the header, creates rxMessage and sets
                                // rxSubjectLength and rxBodyLength.
                                if (StatusCode.StatusCodeSuccess != ValidateHeader())
                                {
                                    return CompletionResult.CompletionResultCloseSocket;
                                }

                                if (0 != rxSubjectLength)
                                {
                                    rxState = RxState.RxStateGetSubject;
                                }
                                else
                                {
                                    if (0 == rxBodyLength)
                                    {
                                        if (!ForwardMessage())
                                        {
                                            return CompletionResult.CompletionResultCloseSocket;

                                        }

                                        rxState = RxState.RxStateGetStart;
                                    }
                                    else
                                    {
                                        rxState = RxState.RxStateGetBody;
                                    }
                                }
                            }
                        }
                    }
                    break;

                    case RxState.RxStateGetBody:
                    {
                        if (rxLength == 0)
                        {
                            done = true;
                        }
                        else
                        {
                            // Take no more than the body still missing, so bytes of the next frame
                            // stay in rxBuffer; this relies on rxMessage.Length counting the body
                            // bytes appended so far.
                            int cnt = Math.Min(rxLength, rxBodyLength - rxMessage.Length);

                            rxMessage.Append(rxBuffer, rxData, cnt);

                            rxData += cnt;
                            rxLength -= cnt;

                            if (rxMessage.Length == rxBodyLength)
                            {
                                if (!ForwardMessage())
                                {
                                    return CompletionResult.CompletionResultCloseSocket;
                                }

                                rxState = RxState.RxStateGetStart;
                            }
                        }
                    }
                    break;

                    case RxState.RxStateGetSubject:
                    {
                        // The subject is taken only once all its bytes are present.
                        if (rxLength < rxSubjectLength)
                        {
                            if (rxLength > 0 && rxData != 0)
                            {
                                Array.Copy(rxBuffer, rxData, rxBuffer, 0, rxLength);
                            }

                            done = true;
                        }
                        else
                        {
                            if (StatusCode.StatusCodeSuccess != ValidateSubject())
                            {
                                return CompletionResult.CompletionResultCloseSocket;
                            }

                            if (0 == rxBodyLength)
                            {
                                if (!ForwardMessage())
                                {
                                    return CompletionResult.CompletionResultCloseSocket;
                                }

                                rxState = RxState.RxStateGetStart;
                            }
                            else
                            {
                                rxState = RxState.RxStateGetBody;
                            }
                        }
                    }
                    break;
                }
            }

            return CompletionResult.CompletionResultOk;
        }

        /// <summary>
        /// Reads the start byte at rxData and sets rxHeaderLength from it. Message and link start
        /// bytes are consumed; a compression start byte is left in place and flags a switch. Link
        /// and compression start bytes fail in compressed mode, where only message frames may
        /// appear inside a payload.
        /// </summary>
        private StatusCode ValidateStart()
        {
            rxStart = rxBuffer[rxData];

            switch (StartBitmap.Start.GetShifted(rxStart))
            {
                case (MessageLayerStartBitmap.StartValue):
                    // For a message frame the length counts every byte after the start byte,
                    // including an implied body.
                    rxHeaderLength = MessageLayerStartBitmap.Length.GetShifted(rxStart);

                    ++rxData;
                    --rxLength;
                    break;

                case LinkLayerStartBitmap.StartValue:
                    if (Format.FormatCompressed == rxFormat) return StatusCode.StatusCodeFailure;
                    if (0 != LinkLayerStartBitmap.Version.GetShifted(rxStart)) return StatusCode.StatusCodeFailure;

                    // Type byte plus body: the body length field plus one.
                    rxHeaderLength = LinkLayerStartBitmap.BodyLength.GetShifted(rxStart) + 1;

                    ++rxData;
                    --rxLength;
                    break;

                case (CompressionLayerStartBitmap.StartValue):
                    if (Format.FormatCompressed == rxFormat) return StatusCode.StatusCodeFailure;
                    rxFormatSwitched = true;

                    break;

                default:
                    return StatusCode.StatusCodeFailure;
            }

            return StatusCode.StatusCodeSuccess;
        }

        /// <summary>
        /// Parses the header after a message start byte, checking each field against the bytes left
        /// in rxHeaderLength. It updates the receive caches, creates rxMessage with type, status
        /// and request id, and sets rxSubjectLength and rxBodyLength. With an explicit body length
        /// the header must be used up exactly; with an implied one the rest becomes the body.
        /// Finally the header is taken off rxLength.
        /// </summary>
        private StatusCode ValidateHeader()
        {
            int startIdx = rxData;

            // headerRead counts bytes after the bitmap once the test below takes one off; a zero
            // start length leaves no room for the bitmap and fails.
            int headerRead = rxHeaderLength;

            // account for the start byte read previously
            if (0 == headerRead--)
            {
                return StatusCode.StatusCodeFailure;
            }

            byte headerBitmap = rxBuffer[rxData++];

            if (0 != HeaderBitmap.Version.GetShifted(headerBitmap))
                return StatusCode.StatusCodeFailure;

            byte requestIdHeader = 0;
            byte requestIdLength = 0;

            // Request-id bitmap, id length, then at most 16 id bytes, all inside the header.
            if (0 != HeaderBitmap.RequestIdPresent.GetUnshifted(headerBitmap))
            {
                if (headerRead < 2)
                    return StatusCode.StatusCodeFailure;

                headerRead -= 2;

                requestIdHeader = rxBuffer[rxData++];
                requestIdLength = rxBuffer[rxData++];

                if (requestIdLength > 16)
                    return StatusCode.StatusCodeFailure;

                if (headerRead < requestIdLength)
                    return StatusCode.StatusCodeFailure;

                headerRead -= requestIdLength;
                rxData += requestIdLength;
            }

            // An absent message type keeps the last received one in rxHeaderFields.
            if (0 != HeaderBitmap.MessageTypePresent.GetUnshifted(headerBitmap))
            {
                if (headerRead < 2)
                    return StatusCode.StatusCodeFailure;

                headerRead -= 2;

                rxHeaderFields.type = MessageHandler.ReadLittleEndianToUShort(rxBuffer, rxData);
                rxData += 2;
            }

            // The context flag lives in the request-id bitmap, which stays zero when no request id
            // was sent. Example: code 3 gives responseContextLength 4 and reads a 32-bit value;
            // code 2 reads nothing and keeps the cached value.
            if (0 != RequestIdBitmap.ResponseContextPresent.GetUnshifted(requestIdHeader))
            {
                int responseContextLength = RequestIdBitmap.ResponseContextLength.GetShifted(requestIdHeader);
                responseContextLength += 1;

                if (responseContextLength - 1 != BMSProtocol.RequestIdBitmap.ResponseContextLengthUseCachedValue &&
                    headerRead < responseContextLength)
                    return StatusCode.StatusCodeFailure;

                switch (responseContextLength - 1)
                {
                    case BMSProtocol.RequestIdBitmap.ResponseContextLength1Byte:
                        rxHeaderFields.responseContext = rxBuffer[rxData];
                        break;

                    case BMSProtocol.RequestIdBitmap.ResponseContextLength2Byte:
                        rxHeaderFields.responseContext =
                            MessageHandler.ReadLittleEndianToUShort(rxBuffer, rxData);
                        break;

                    case BMSProtocol.RequestIdBitmap.ResponseContextLengthUseCachedValue:
                        responseContextLength = 0;
                        break;

                    case BMSProtocol.RequestIdBitmap.ResponseContextLength4Bytes:
                        rxHeaderFields.responseContext =
                            MessageHandler.ReadLittleEndianToUInt(rxBuffer, rxData);
                        break;

                    default:
                        return StatusCode.StatusCodeFailure;
                }

                rxData += responseContextLength;
                headerRead -= responseContextLength;
            }

            // The subject length is one byte; the subject bytes follow the header and are read in
            // the subject state.
            if (0 != HeaderBitmap.SubjectPresent.GetUnshifted(headerBitmap))
            {
                if (headerRead-- == 0)
                    return StatusCode.StatusCodeFailure;

                rxSubjectLength = rxBuffer[rxData++];
            }
            else
            {
                rxSubjectLength = 0;
            }

            StatusCode statusCode = StatusCode.StatusCodeSuccess;

            // Without this field the status stays success.
            if (0 != HeaderBitmap.StatusCodePresent.GetUnshifted(headerBitmap))
            {
                if (headerRead-- == 0)
                    return StatusCode.StatusCodeFailure;

                statusCode = (StatusCode) rxBuffer[rxData++];
            }

            byte bodyLength = HeaderBitmap.BodyLength.GetShifted(headerBitmap);

            switch (bodyLength)
            {
                // Implied length: the header is what was read so far and all remaining counted
                // bytes are body. Example: start length 41 with only the bitmap leaves headerRead
                // 40, so rxBodyLength is 40 and rxHeaderLength becomes 1.
                case (HeaderBitmap.BodyLength0Bytes):
                    rxHeaderLength = rxData - startIdx;
                    rxBodyLength = headerRead;
                    headerRead = 0;
                    break;

                case (HeaderBitmap.BodyLength1Bytes):
                    if (headerRead-- == 0)
                        return StatusCode.StatusCodeFailure;

                    rxBodyLength = MessageHandler.ReadLittleEndianToUByte(rxBuffer, rxData);
                    ++rxData;
                    break;

                case (HeaderBitmap.BodyLength2Bytes):
                    if (headerRead < 2)
                        return StatusCode.StatusCodeFailure;

                    rxBodyLength = MessageHandler.ReadLittleEndianToUShort(rxBuffer, rxData);

                    rxData += 2;
                    headerRead -= 2;
                    break;

                case (HeaderBitmap.BodyLength4Bytes):
                    if (headerRead < 4)
                        return StatusCode.StatusCodeFailure;

                    uint bodyLength4Bytes = MessageHandler.ReadLittleEndianToUInt(rxBuffer, rxData);

                    // Values above int.MaxValue fail because rxBodyLength is an int.
                    if (bodyLength4Bytes > int.MaxValue)
                        return StatusCode.StatusCodeFailure;

                    rxBodyLength = (int) bodyLength4Bytes;

                    rxData += 4;
                    headerRead -= 4;
                    break;

                default:

                    return StatusCode.StatusCodeFailure;
            }

            // The factory gets type and body length; the request id is attached afterwards.
            rxMessage = heapMessageFactory.CreateHeapMessage(rxHeaderFields.type, rxBodyLength);

            rxMessage.MessageType = rxHeaderFields.type;
            rxMessage.StatusCode = statusCode;

            // tempRequestId is reset and refilled per header and is never stored in a message as
            // it is.
            tempRequestId.Initialize();
            RequestId requestId = tempRequestId;

            if (0 != HeaderBitmap.RequestIdPresent.GetUnshifted(headerBitmap))
            {
                if (0 != RequestIdBitmap.ResponseContextPresent.GetUnshifted(requestIdHeader))
                {
                    long responseContext = rxHeaderFields.responseContext;

                    // Id bytes start three bytes after startIdx: past the bitmap, the request-id
                    // bitmap and the id length byte.
                    requestId.SetRequestId(rxBuffer, startIdx + 1 + 1 + 1, requestIdLength);

                    requestId.EndPointAddress = (int)responseContext;
                }
                else
                {
                    requestId.SetRequestId(rxBuffer, startIdx + 1 + 1 + 1, requestIdLength);
                }

                requestId.Attributes = RequestIdBitmap.Attributes.GetShifted(requestIdHeader);
            }

            // Messages with no id bytes and end-point address -1 share one of two default ids for
            // attributes 0 and 1; every other message gets its own shallow copy of tempRequestId.
            if (requestId.Id.Length == 0 && requestId.EndPointAddress == -1)
            {
                switch (requestId.Attributes)
                {
                    case 0:
                        requestId = defaultUpdateRequestId;
                        break;

                    case 1:
                        requestId = defaultUpdateRequestIdAttributeOn;

                        defaultUpdateRequestIdAttributeOn.Attributes = 1;
                        break;

                    default:

                        RequestId defaultRequestId = new RequestId();

                        defaultRequestId.ShallowCopy(requestId);

                        requestId = defaultRequestId;
                        break;
                }
            }
            else
            {
                RequestId defaultRequestId = new RequestId();

                defaultRequestId.ShallowCopy(requestId);

                requestId = defaultRequestId;
            }

            rxMessage.RequestId = requestId;

            // With an explicit body length every header byte must be accounted for.
            if (headerRead > 0)
                return StatusCode.StatusCodeFailure;

            // rxData already moved past the header; this brings rxLength in line with it.
            rxLength -= rxHeaderLength;

            return StatusCode.StatusCodeSuccess;
        }

        /// <summary>
        /// Reads the frame start at rxCompressedData in compressed mode. A compression header sets
        /// the type and body length (field plus one) and consumes 2 bytes; a link frame consumes
        /// start and type and takes its body length from the start byte; a message start flags a
        /// switch back to uncompressed and stays in place. Unknown compression types and nonzero
        /// link versions fail.
        /// </summary>
        private StatusCode ValidateCompressedHeader()
        {
            rxCompressedStart = rxCompressedBuffer[rxCompressedData];

            byte startVal = StartBitmap.Start.GetShifted(rxCompressedStart);

            switch (startVal)
            {
                case CompressionLayerStartBitmap.StartValue:
                {
                    ushort header = MessageHandler.ReadNetworkToHostOrderUShort(rxCompressedBuffer, rxCompressedData);

                    rxCompressionType = (CompressionType) CompressionLayerStartBitmap.CompressionType.GetShifted(header);

                    if (rxCompressionType >= CompressionType.NumCompressionTypes)
                    {
                        return StatusCode.StatusCodeFailure;
                    }

                    rxCompressedBodyLength = CompressionLayerStartBitmap.BodyLength.GetShifted(header);
                    ++rxCompressedBodyLength;

                    rxCompressedData += 2;
                    rxCompressedLength -= 2;
                }
                break;

                case LinkLayerStartBitmap.StartValue:
                {
                    if (0 != LinkLayerStartBitmap.Version.GetShifted(rxCompressedStart))
                        return StatusCode.StatusCodeFailure;

                    ++rxCompressedData;

                    rxCompressedBodyLength = LinkLayerStartBitmap.BodyLength.GetShifted(rxCompressedStart);
                    rxCompressedLinkLevelType = rxCompressedBuffer[rxCompressedData++];

                    rxCompressedLength -= 2;
                }
                break;

                case MessageLayerStartBitmap.StartValue:

                    rxFormatSwitched = true;
                    break;

                default:
                    return StatusCode.StatusCodeFailure;
            }

            return StatusCode.StatusCodeSuccess;
        }

        /// <summary>
        /// Copies the subject into rxMessage and consumes it; ProcessRxData calls it only once
        /// rxSubjectLength bytes are present.
        /// </summary>
        private StatusCode ValidateSubject()
        {
            rxMessage.SetSubject(rxBuffer, rxData, rxSubjectLength);

            rxData += rxSubjectLength;
            rxLength -= rxSubjectLength;

            return StatusCode.StatusCodeSuccess;
        }

        /// <summary>
        /// Handles a link frame body. A heartbeat names the format the peer wants to receive, which
        /// becomes txIdealFormat for ConstructTxBuffers to apply before the next message; an
        /// unknown format or out-of-range compression type changes nothing. A set-Nagle frame acts
        /// only when the peer is allowed. Unknown types and surplus body bytes are ignored; an
        /// empty body where a byte is needed fails and closes the connection.
        /// </summary>
        private StatusCode ProcessLinkLevelMessage(
            byte type,
            byte[] body,
            int bodyOffset,
            int bodyLength)
        {
            if ((byte) LinkLayerType.LinkLayerTypeHeartbeat == type)
            {
                Format idealMessageFormat;
                CompressionType idealMessageCompressionType;

                if (bodyLength-- == 0)
                    return StatusCode.StatusCodeFailure;

                idealMessageFormat = (Format) body[bodyOffset++];

                switch (idealMessageFormat)
                {
                    case Format.FormatUnspecified:
                        break;

                    case Format.FormatNotCompressed:
                        txIdealFormat = idealMessageFormat;
                        break;

                    case Format.FormatCompressed:
                        if (bodyLength-- == 0)
                            return StatusCode.StatusCodeFailure;

                        idealMessageCompressionType = (CompressionType) body[bodyOffset++];

                        if (idealMessageCompressionType >= CompressionType.NumCompressionTypes)
                            break;

                        txIdealFormat = idealMessageFormat;
                        txIdealCompressionType = idealMessageCompressionType;
                        break;
                }
            }
            else if ((byte) LinkLayerType.LinkLayerTypeSetNagle == type)
            {
                if (canRemoteEndSetNagle == true)
                {
                    if (bodyLength-- == 0)
                        return StatusCode.StatusCodeInvalidLength;

                    // Any nonzero mode byte means Nagle on, giving NoDelay 0; zero gives NoDelay
                    // 1.
                    bool nagleOn = ((0 == body[bodyOffset++]) == false);

                    int noDelay = nagleOn ? 0 : 1;

                    if (protocolCallback != null)
                    {
                        protocolCallback.NoDelay = noDelay;
                    }
                }
            }

            return StatusCode.StatusCodeSuccess;
        }

        /// <summary>
        /// Creates a compressor through the shared factory and stores it for later GetCompressor
        /// calls.
        /// </summary>
        private ICompressor CreateCompressor(CompressionType compressionType)
        {
            compressors[(int)compressionType] = CompressorFactory.Instance.Create(compressionType);

            return compressors[(int)compressionType];
        }
        /// <summary>
        /// Queues the completed message and clears rxMessage so the next header starts a new one;
        /// it always reports success.
        /// </summary>
        private bool ForwardMessage()
        {
            storedMessages.Add(rxMessage);
            rxMessage = null;

            return true;
        }
    }
}
