/*
 * Turns outgoing HeapMessages into bytes and turns incoming bytes back into HeapMessages over
 * three layers: a link layer for heartbeat and Nagle control units, a message layer whose header
 * leaves out fields that match the previous message, and an optional compression layer that wraps
 * up to 4096 bytes of message-layer data per block. ConstructTxBuffers calls BuildStartAndHeader
 * and then either hands out header, subject and body as arrays or packs them into compression
 * blocks. OnRxBuffer feeds bytes to ProcessRxBuffers, which drives ProcessRxCompressedData and
 * ProcessRxData; these resumable state machines keep their position in fields, so a message split
 * across calls is finished later, and completed messages wait in storedMessages until
 * GetProcessedMessages collects them. Heartbeats carry each end's preferred incoming format, which
 * the other end adopts at its next message. Sender and receiver header caches must stay in step,
 * so messages must be decoded in the order they were encoded.
 */
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Compressors;
using BriroVio.Middleware.Communication;
using BriroVio.Middleware.FieldTypes;
using BriroVio.Middleware.Misc;
using BriroVio.Middleware.System;
using System;
using System.Collections.Generic;
using System.Text;

namespace BriroVio.Middleware.Protocols
{
    /// <summary>
    /// Holds the encoder and parser state for both directions of one byte stream, so one instance
    /// serves one connection; none of its methods take a lock.
    /// </summary>
    public class AMSProtocol : IEncodingProtocol
    {
        /// <summary>
        /// Upper bound on raw bytes packed into one compression block; the 12-bit BodyLength field
        /// stores length minus one, so 4096 is encoded as 4095.
        /// </summary>
        public static int MaxCompressedPayload = 4 * 1024;//4096
        /// <summary>
        /// Size of txHeaderBuffer, which receives the start byte and header on the uncompressed
        /// send path.
        /// </summary>
        public static int HeaderTxBufferSize = 512;
        /// <summary>
        /// The subject length travels as one header byte, so 255 is the largest length that fits.
        /// </summary>
        public static int MaxSubjectLength = 255;//255
        /// <summary>
        /// Top-two-bit start value of a link-layer unit, equal to LinkLayerStartBitmap.StartValue;
        /// compared with StartBitmap.Start of received start bytes and shifted to bit 6 by
        /// BuildRemoteNagleMessage.
        /// </summary>
        public static byte StartBitsLinkLayer = 1;//1

        /// <summary>
        /// The first two bytes hold the compression block header, written once the block is filled;
        /// the rest holds up to 4096 raw bytes.
        /// </summary>
        public static int TxBufferSize = 2 + MaxCompressedPayload;//2 + 4096
        /// <summary>
        /// Two header bytes plus the destination size the helper gives for a 4096-byte input, so
        /// the compressor has room even for data it cannot shrink.
        /// </summary>
        public static int CompressedTxBufferSize = 2 + CompressorHelper.MelvilixCompressGetDestinationBufferLength(MaxCompressedPayload);
        /// <summary>
        /// 255 - 1 = 254 bytes.
        /// </summary>
        public static int MaxBytesHeldInRxBuffer = MaxSubjectLength - 1;
        /// <summary>
        /// 254 + 4096 = 4350 bytes: room for a whole decompressed block on top of message bytes
        /// left over from earlier blocks.
        /// </summary>
        public static int RxBufferSize = MaxBytesHeldInRxBuffer + MaxCompressedPayload;//254 + 4096 
        public static int CompressedHeaderSize = 2;
        /// <summary>
        /// 2 + 4096 = 4098 bytes: one complete compression block including its header.
        /// </summary>
        public static int CompressedRxBufferSize = CompressedHeaderSize + MaxCompressedPayload;//2 + 4096
        public const string ProtocolName = "ams";
        /// <summary>
        /// Blocks shorter than this are sent raw with compression type Null, without calling the
        /// compressor.
        /// </summary>
        public static int MinBodyLengthToCompress = 20;
        /// <summary>
        /// Gate for SetNagle units from the peer; when false their body is not read and nothing
        /// changes.
        /// </summary>
        private bool canRemoteEndSetNagle;
        /// <summary>
        /// Set once the SetNagle unit has been placed ahead of an outgoing message, so it is sent
        /// at most once per instance.
        /// </summary>
        private bool hasPostedRemoteNagleMessage;
        /// <summary>
        /// Nagle value to request from the peer; a SetNagle unit is built only when Initialize
        /// managed to assign it.
        /// </summary>
        private UInt remoteNagleMode = new UInt();

        public EncodingProtocolType Type
        {
            get { return EncodingProtocolType.AMS; }
        }

        /// <summary>
        /// Creates rxMessage in ValidateHeader; the constructor installs a HeapMessageFactory and
        /// the property lets callers replace it.
        /// </summary>
        IHeapMessageFactory heapMessageFactory;

        public IHeapMessageFactory HeapMessageFactory
        {
            get { return heapMessageFactory; }
            set { heapMessageFactory = value; }
        }

        /// <summary>
        /// Step of the compressed send loop within the current message; ConstructTxBuffers returns
        /// it to GetStartHeaderAndSubject once a message's body is fully emitted.
        /// </summary>
        private TxCompressedState txCompressedState;
        /// <summary>
        /// txFormat is what is sent now and txIdealFormat what Initialize or the peer asked for;
        /// ConstructTxBuffers moves the first toward the second only at the start of a message.
        /// </summary>
        private Format txFormat;
        private Format txIdealFormat;
        /// <summary>
        /// Body bytes of txMessage not yet copied into txBuffer on the compressed path; counted
        /// down per chunk.
        /// </summary>
        private int txBodyLength;
        private CompressionType txCompressionType;
        private CompressionType txIdealCompressionType;
        /// <summary>
        /// Read position in txMessage.Message for the next body chunk.
        /// </summary>
        private int txReadHelperIdx;
        /// <summary>
        /// Set by BuildStartAndHeader from txMessage.Subject and read afterwards by
        /// ConstructTxBuffers to place the subject bytes after the header.
        /// </summary>
        private int txSubjectLength;
        private byte[] txHeaderBuffer = new byte[HeaderTxBufferSize];

        /// <summary>
        /// Format this end wants to receive; BuildHeartbeatMessage announces it, and
        /// FormatUnspecified leaves the peer's choice as it is.
        /// </summary>
        private Format rxIdealFormat;
        private int rxBodyLength;
        private CompressionType rxCompressionType;
        private CompressionType rxIdealCompressionType;
        /// <summary>
        /// rxMessage is created by ValidateHeader, filled by ValidateSubject and RxStateGetBody,
        /// and handed to storedMessages by ForwardMessage; txMessage is the message
        /// ConstructTxBuffers and BuildStartAndHeader are encoding.
        /// </summary>
        private HeapMessage rxMessage;
        private HeapMessage txMessage;
        /// <summary>
        /// Position in heartbeatText; each heartbeat sends one byte and advances it.
        /// </summary>
        private int heartbeatIndex;
        /// <summary>
        /// Bytes sent one per heartbeat as its last byte; ProcessLinkLevelMessage does not read
        /// them.
        /// </summary>
        private byte[] heartbeatText = Encoding.UTF8.GetBytes("(MelvilixMiddleware)");

        /// <summary>
        /// Message-layer parse step; kept across calls so a partly received header, subject or body
        /// resumes where it stopped.
        /// </summary>
        private RxState rxState;
        /// <summary>
        /// Set by ValidateStart or ValidateCompressedHeader when the next start byte belongs to the
        /// other format; ProcessRxBuffers then moves the unread bytes into the other buffer and
        /// flips rxFormat.
        /// </summary>
        private bool rxFormatSwitched;
        /// <summary>
        /// Body size of the current compression block or compressed-format link-layer unit, taken
        /// from its header.
        /// </summary>
        private int rxCompressedBodyLength;
        private CompressedState rxCompressedState;
        /// <summary>
        /// Count of unread bytes in rxBuffer starting at rxData; after a normal return of
        /// ProcessRxData those bytes sit at index 0, so OnRxBuffer appends new input at
        /// rxBuffer[rxLength].
        /// </summary>
        private int rxLength;
        /// <summary>
        /// Start byte of the message or link-layer unit being parsed; its top two bits select the
        /// layer.
        /// </summary>
        private byte rxStart;
        private int rxSubjectLength;
        /// <summary>
        /// Bytes after the start byte that belong to the unit: for a link-layer unit the type byte
        /// plus body, for a message with body-length code 0 the header plus inline body until
        /// ValidateHeader narrows it to the header alone.
        /// </summary>
        private int rxHeaderLength;
        /// <summary>
        /// Format of incoming data; starts as FormatNotCompressed, the enum's zero, and flips only
        /// when a start byte of the other layer arrives.
        /// </summary>
        private Format rxFormat;
        /// <summary>
        /// Unread bytes in rxCompressedBuffer starting at rxCompressedData; rxCompressedData is
        /// reset to 0 on each ProcessRxCompressedData call because leftovers are moved to the
        /// front.
        /// </summary>
        private int rxCompressedLength;
        private int rxCompressedData;
        /// <summary>
        /// Allocated by ProcessRxBuffers on the first switch to compressed input and null until
        /// then; OnRxBuffer reaches its compressed branch only after that switch.
        /// </summary>
        private byte[] rxCompressedBuffer;
        /// <summary>
        /// Read position in rxBuffer; reset to 0 at the start of each ProcessRxData call.
        /// </summary>
        private int rxData;

        /// <summary>
        /// Start byte of the current compressed-format unit and, for a link-layer unit, the type
        /// byte that follows it.
        /// </summary>
        private byte rxCompressedStart;
        private byte rxCompressedLinkLevelType;

        /// <summary>
        /// One compressor per CompressionType, created on first use and indexed by the enum's
        /// value; see GetCompressor.
        /// </summary>
        private ICompressor[] compressors = new ICompressor[(int)CompressionType.NumCompressionTypes];

        /// <summary>
        /// Last-seen header values, one cache per direction; the sender leaves out a field equal to
        /// its cached value and the receiver fills it from its own cache.
        /// </summary>
        private CachedHeaderFields rxHeaderFields = new CachedHeaderFields();
        private CachedHeaderFields txHeaderFields = new CachedHeaderFields();

        private IProtocolCallback protocolCallback;

        private byte[] txBuffer = new byte[TxBufferSize];
        private byte[] txCompressedBuffer = new byte[CompressedTxBufferSize];
        private byte[] rxBuffer = new byte[RxBufferSize];
        private CompressedNibbleBufferValidator compressedNibbleBufferValidator = new CompressedNibbleBufferValidator();
        private CompressedNibbleBufferBuilder compressedNibbleBufferBuilder = new CompressedNibbleBufferBuilder();
        /// <summary>
        /// Reused arrays for combined header-and-body buffers shorter than 100 bytes, indexed by
        /// exact length.
        /// </summary>
        private byte[][] txBuffersPool = new byte[100][];
        /// <summary>
        /// Holds the single SetNagle unit; reset on each build attempt.
        /// </summary>
        private MessageBuilder remoteNagleMessageBuilder = new MessageBuilder();
        /// <summary>
        /// Scratch RequestId filled for each received message; ValidateHeader gives the message a
        /// copy or a shared default rather than this object.
        /// </summary>
        private RequestId tempRequestId = new RequestId();
        /// <summary>
        /// Shared RequestId objects given to every received message that has no id, no return
        /// address and attributes 0 or 1 respectively.
        /// </summary>
        private readonly RequestId defaultUpdateRequestId = new RequestId();
        private readonly RequestId defaultUpdateRequestIdAttributeOn = new RequestId();
        /// <summary>
        /// Completed received messages in arrival order, drained by GetProcessedMessages.
        /// </summary>
        private IList<HeapMessage> storedMessages = new List<HeapMessage>();

        /// <summary>
        /// These values travel as one byte in heartbeats, so their numbers are part of the wire
        /// format; NumFormats is a count, not a format.
        /// </summary>
        enum Format
        {
            FormatNotCompressed = 0,
            FormatCompressed = 1,
            FormatUnspecified = 2,
            NumFormats = 3
        };

        /// <summary>
        /// Tells the compressed send loop whether its next step writes the start byte, header and
        /// subject, or another body chunk.
        /// </summary>
        enum TxCompressedState
        {
            TxCompressedStateGetStartHeaderAndSubject = 0,
            TxCompressedStateGetBody = 1
        }

        /// <summary>
        /// Message-layer parse steps in wire order: start byte, header, optional subject, optional
        /// body.
        /// </summary>
        enum RxState
        {
            RxStateGetStart = 0,
            RxStateGetHeader = 1,
            RxStateGetSubject = 2,
            RxStateGetBody = 3
        }

        /// <summary>
        /// Compressed-format parse steps: two-byte block header (or link-layer start and type),
        /// then the body.
        /// </summary>
        enum CompressedState
        {
            RxCompressedStateGetHeader = 0,
            RxCompressedStateGetBody = 1
        }

        public AMSProtocol()
            : this(null)
        {
        }

        /// <summary>
        /// protocolCallback may be null, in which case a SetNagle unit from the peer changes
        /// nothing; the parameterless constructor passes null.
        /// </summary>
        public AMSProtocol(IProtocolCallback protocolCallback)
        {
            this.protocolCallback = protocolCallback;
            heapMessageFactory = new HeapMessageFactory();
        }

        /// <summary>
        /// Maps string settings: "Rdc", "Null" and "Zlib" pick compressed format with that type for
        /// each direction; any other outgoing value sends uncompressed, incoming "None" asks for
        /// uncompressed, and any other incoming value asks the peer to keep its own choice.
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
                // Only the formats change here; txCompressionType keeps its earlier value, and
                // ConstructTxBuffers copies txIdealCompressionType into it before any compressed
                // send.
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
                // Announced as FormatUnspecified in heartbeats, which the peer's
                // ProcessLinkLevelMessage ignores.
                rxIdealFormat = Format.FormatUnspecified;
            }

            canRemoteEndSetNagle = protocolParams.CanRemoteEndSetNagle;
            // A failed assignment is swallowed so setup continues; whether a SetNagle unit is sent
            // later depends only on remoteNagleMode.Initialized.
            try
            {
                remoteNagleMode.Assign(protocolParams.RemoteNagleMode);
            }
            catch (MiddlewareException)
            {
                // not much we can do
            }
        }

        /// <summary>
        /// Writes one link-layer heartbeat unit at buffer[offset] and returns its length: 6 bytes
        /// when rxIdealFormat is not compressed, 8 when it is; the caller must leave at least 8
        /// bytes from offset.
        /// </summary>
        public int BuildHeartbeatMessage(byte[] buffer, int offset)
        {
            // The start byte at offset is written last, once the body size is known, so writing
            // begins one byte later.
            var bodyOffset = offset + 1; // body start

            // Type byte; the start byte's BodyLength does not count it.
            buffer[bodyOffset++] = (byte)LinkLayerType.LinkLayerTypeHeartbeat;

            // format
            buffer[bodyOffset++] = (byte)rxIdealFormat; 
            // The peer's ProcessLinkLevelMessage reads this format byte and, for FormatCompressed
            // only, the compression type byte; the bytes after those are not read there.
            if (Format.FormatCompressed == rxIdealFormat)
            {
                // compression type
                buffer[bodyOffset++] = (byte)rxIdealCompressionType;         
                // body length	
                buffer[bodyOffset++] = 8;
            }

            // body length
            buffer[bodyOffset++] = 8;

            // rx cookie
            buffer[bodyOffset++] = 8;

            // tx cookie
            buffer[bodyOffset++] = heartbeatText[heartbeatIndex];

            // heartbeatText holds 20 bytes, so the sequence of last bytes repeats every 20
            // heartbeats.
            if (++heartbeatIndex >= heartbeatText.Length)
                heartbeatIndex = 0;

            // header
            buffer[offset] = 0;
            // Start bits 1 mark a link-layer unit; Version bits stay 0, which ValidateStart and
            // ValidateCompressedHeader require.
            buffer[offset] = StartBitmap.Start.Set(buffer[offset], StartBitsLinkLayer);
            // BodyLength counts the bytes after the type byte. Example: uncompressed gives
            // bodyOffset = offset + 6, so BodyLength = 6 - 1 - 1 = 4, and the receiver's
            // ValidateStart sets rxHeaderLength = 4 + 1 = 5 covering type and body.
            buffer[offset] = LinkLayerStartBitmap.BodyLength.Set(buffer[offset], bodyOffset - offset - 1 - 1);

            // Total bytes written, start byte included.
            return bodyOffset - offset;
        }

        /// <summary>
        /// Appends the encoded form of message to buffers, preceded once by the SetNagle unit when
        /// one is configured; a body larger than one block yields several compression blocks in
        /// this one call. Calls must follow send order, because header fields left out rely on
        /// txHeaderFields as the previous call left it.
        /// </summary>
        public void ConstructTxBuffers(HeapMessage message, IList<byte[]> buffers)
        {
            this.txMessage = message;

            // Format changes happen only here, before a message is encoded, so a message is never
            // split across two formats.
            if (txFormat != txIdealFormat)
            {
                if (Format.FormatCompressed == txFormat)
                {
                    // The compressed loop below returns to this state once a message is fully
                    // emitted, so the switch normally happens on the next call.
                    if (TxCompressedState.TxCompressedStateGetStartHeaderAndSubject == txCompressedState)
                    {
                        // need to switch the outgoing format. this can only be done when the compressed state is GetStartHeaderAndSubject
                        txFormat = Format.FormatNotCompressed;
                    }
                }
                else
                {
                    // Switching to compressed restarts the block state, so the first block begins
                    // with a start byte and header.
                    txFormat = Format.FormatCompressed;
                    txCompressionType = txIdealCompressionType;

                    txCompressedState = TxCompressedState.TxCompressedStateGetStartHeaderAndSubject;
                }
            }
            else
            {
                // With the format unchanged, a compression type newly requested by a heartbeat
                // takes effect from this message on.
                if (Format.FormatCompressed == txFormat)
                    txCompressionType = txIdealCompressionType;
            }

            // The SetNagle unit goes out ahead of the first message after a mode was assigned; if
            // building it fails, the next call tries again.
            if (!hasPostedRemoteNagleMessage)
            {
                if (remoteNagleMode.Initialized)
                {
                    if (BuildRemoteNagleMessage())
                    {
                        // Sent as a bare link-layer unit in either format: ValidateStart accepts
                        // it in uncompressed input and ValidateCompressedHeader in compressed
                        // input.
                        AppendTxBuffer(buffers, remoteNagleMessageBuilder.Message, 0, remoteNagleMessageBuilder.Length);
                        hasPostedRemoteNagleMessage = true;
                    }
                }
            }

            switch (txFormat)
            {
                case Format.FormatNotCompressed:
                    {
                        // The header goes into the shared txHeaderBuffer, so its bytes are copied
                        // out below before any later call overwrites them.
                        byte[] data = txHeaderBuffer;
                        int offsetIntoData = BuildStartAndHeader(data, 0);

                        //append data buffers ...
                        if (txSubjectLength > 0)
                        {
                            // With a subject, the wire order is header, subject, body, so three
                            // separate copies are appended in that order.
                            AppendTxBuffer(buffers, data, 0, offsetIntoData);
                            AppendTxBuffer(buffers, txMessage.Subject.Bs, 0, txSubjectLength);
                            AppendTxBuffer(buffers, txMessage.Message, 0, txMessage.Length);
                        }
                        else //in this case we allocate array as composition of header and body
                        {
                            // Without a subject, header and body are merged into a single array.
                            byte[] bufferCopy;
                            int lengthOfCopiedBuffer;
                            //calculate the length of the length of the copied buffer
                            lengthOfCopiedBuffer = offsetIntoData + txMessage.Length;
                            //check if lengthOfCopiedBuffer is longer then the length of the txBufferPool ...if so then do not use the Pool at all, because the 
                            //copied buffer is not in pool as well
                            if (lengthOfCopiedBuffer < txBuffersPool.Length) // in this case save the memory on the pool of buffers
                            {
                                // Lengths below 100 reuse one array per exact length, so a later
                                // call of the same length overwrites an array handed out before;
                                // longer messages get a fresh array.
                                if (txBuffersPool[lengthOfCopiedBuffer] == null)
                                    txBuffersPool[lengthOfCopiedBuffer] = new byte[lengthOfCopiedBuffer];
                                bufferCopy = txBuffersPool[lengthOfCopiedBuffer];
                                                                        
                            }
                            else  //in this case we have to alocate new buffer 
                                bufferCopy = new byte[lengthOfCopiedBuffer];


                            Array.Copy(data, 0, bufferCopy, 0, offsetIntoData);
                            if (txMessage.Message != null)
                                Array.Copy(txMessage.Message, 0, bufferCopy, offsetIntoData, txMessage.Length);

                            // Added directly rather than through AppendTxBuffer, so no second copy
                            // is made.
                            buffers.Add(bufferCopy);
                        }

                        break;
                    }
                case Format.FormatCompressed:
                    {
                        // Each pass fills txBuffer with one block of at most 4096 bytes and
                        // appends it; passes repeat while body bytes remain. Example: an 8-byte
                        // header and 5000-byte body give a first block of 8 + 4088 = 4096 bytes
                        // and a second block of the remaining 912.
                        do
                        {
                            int bytesInCompressedBuffer;
                            int offsetIntoCompressedBuffer;

                            bytesInCompressedBuffer = 0;
                            // Data starts at index 2 because indices 0 and 1 are kept for the
                            // block header, which needs the final length.
                            offsetIntoCompressedBuffer = 2;

                            bool possiblyBrokenOutOfWhile = false;
                            while (!possiblyBrokenOutOfWhile) //breaks when the buffer space is swept
                            {
                                switch (txCompressedState)
                                {
                                    case TxCompressedState.TxCompressedStateGetStartHeaderAndSubject:
                                        // BuildStartAndHeader returns the byte count from the
                                        // start byte on, which advances both the write position
                                        // and the block's data count.
                                        int bytesWritten = BuildStartAndHeader(txBuffer, offsetIntoCompressedBuffer);

                                        offsetIntoCompressedBuffer += bytesWritten;
                                        bytesInCompressedBuffer += bytesWritten;
                                        if (txSubjectLength > 0)
                                        {
                                            Array.Copy(txMessage.Subject.Bs, 0, txBuffer, offsetIntoCompressedBuffer, txSubjectLength);
                                            offsetIntoCompressedBuffer += txSubjectLength;
                                            bytesInCompressedBuffer += txSubjectLength;
                                        }

                                        // Body length is taken once per message and counted down
                                        // as chunks are copied.
                                        txBodyLength = txMessage.Length;
                                        if (0 == txBodyLength)
                                        {
                                            // A message without body fits in this block, so the
                                            // inner loop ends and the do-while sees a non-body
                                            // state.
                                            txCompressedState = TxCompressedState.TxCompressedStateGetStartHeaderAndSubject;
                                            possiblyBrokenOutOfWhile = true;
                                        }
                                        else
                                        {
                                            // Body copying starts at the first body byte.
                                            txReadHelperIdx = 0;
                                            txCompressedState = TxCompressedState.TxCompressedStateGetBody;
                                        }
                                        break;
                                    case TxCompressedState.TxCompressedStateGetBody:
                                        // 4096 data bytes are already in the block: stop and emit
                                        // it; the do-while starts a new block that continues in
                                        // this state.
                                        if ((TxBufferSize - 2) == bytesInCompressedBuffer) // no room in the buffer, send it
                                        {
                                            possiblyBrokenOutOfWhile = true;
                                        }
                                        else
                                        {
                                            // Copies as much body as fits. Example: 4088 bytes
                                            // used and 5000 body bytes left give min(4096 - 4088,
                                            // 5000) = 8.
                                            int bytesToCopy = Math.Min(TxBufferSize - 2 - bytesInCompressedBuffer, txBodyLength);

                                            Array.Copy(txMessage.Message, txReadHelperIdx, txBuffer, offsetIntoCompressedBuffer, bytesToCopy);
                                            txReadHelperIdx += bytesToCopy;
                                            offsetIntoCompressedBuffer += bytesToCopy;
                                            bytesInCompressedBuffer += bytesToCopy;
                                            txBodyLength -= bytesToCopy;

                                            if (0 == txBodyLength) // out of data to send, the message is done, go back to GetStartHeaderAndSubject state (the while will break at the top)
                                            {
                                                txCompressedState = TxCompressedState.TxCompressedStateGetStartHeaderAndSubject;
                                                possiblyBrokenOutOfWhile = true;
                                            }
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }

                            // A block with data is emitted; a zero count means the loop added
                            // nothing.
                            if (bytesInCompressedBuffer > 0)
                            {
                                int compressedDataLength;
                                CompressionType compressionType;
                                bool useCompression;

                                compressedDataLength = 0;
                                compressionType = CompressionType.CompressionTypeNull;
                                useCompression = false;
                                // Type Null never compresses, so its blocks go out raw with type
                                // Null in the header.
                                if (CompressionType.CompressionTypeNull != txCompressionType)
                                {
                                    // Short blocks skip the compressor and go out raw.
                                    if (bytesInCompressedBuffer >= MinBodyLengthToCompress)
                                    {
                                        // Compresses txBuffer from index 2 into txCompressedBuffer
                                        // from index 2, keeping both buffers' first two bytes for
                                        // the block header.
                                        StatusCode compressStatus = GetCompressor(txCompressionType).Compress(
                                            txCompressedBuffer, 2, CompressedTxBufferSize - 2,
                                            txBuffer, 2, bytesInCompressedBuffer,
                                            ref compressedDataLength);
                                        if (StatusCode.StatusCodeSuccess == compressStatus)
                                        {
                                            // The compressed form is used only when strictly
                                            // shorter; otherwise the length is zeroed so the raw
                                            // data is sent.
                                            if (compressedDataLength < bytesInCompressedBuffer)
                                            {
                                                useCompression = true;
                                                compressionType = txCompressionType;
                                            }
                                            else
                                                compressedDataLength = 0; // the comperssor failed
                                        }
                                        else if (StatusCode.StatusCodeBufferOverflow == compressStatus) // the compressor failed
                                            compressedDataLength = 0;
                                    }
                                }

                                // A zero length here means compression was skipped or did not pay
                                // off, so the raw block is sent with type Null; the receiver still
                                // passes it through the Null compressor's Decompress.
                                bool useData = (0 == compressedDataLength);
                                if (useData)
                                {
                                    compressedDataLength = bytesInCompressedBuffer;
                                    compressionType = CompressionType.CompressionTypeNull;
                                }

                                // Builds the two-byte block header: start value 3 in the top 2
                                // bits, compression type in the next 2, length minus one in the
                                // low 12. Example: 100 raw bytes give 0xC000, plus the type's
                                // value shifted left by 12, plus 99 in the low bits.
                                ushort startHeader = 0;
                                startHeader = CompressionLayerStartBitmap.Start.Set(startHeader, CompressionLayerStartBitmap.StartValue);
                                startHeader = CompressionLayerStartBitmap.CompressionType.Set(startHeader, (int)compressionType);
                                startHeader = CompressionLayerStartBitmap.BodyLength.Set(startHeader, compressedDataLength - 1);
                                // write the compression stuff
                                if (compressionType == CompressionType.CompressionTypeNull)
                                {
                                    // Written big-endian into whichever buffer is sent, so the
                                    // receiver finds the start bits in the top two bits of the
                                    // first byte.
                                    MessageHandler.WriteNetworkOrderFromUShort(startHeader, txBuffer, 0);
                                }
                                else
                                {
                                    MessageHandler.WriteNetworkOrderFromUShort(startHeader, txCompressedBuffer, 0);
                                }

                                // copy to the user list
                                if (useData)
                                    AppendTxBuffer(buffers, txBuffer, 0, bytesInCompressedBuffer + 2);
                                else if (useCompression)
                                    AppendTxBuffer(buffers, txCompressedBuffer, 0, compressedDataLength + 2);
                            }
                        } while (txCompressedState == TxCompressedState.TxCompressedStateGetBody && 0 != txBodyLength);

                        break;
                    }
                case Format.FormatUnspecified:
                    break;
            }
        }

        /// <summary>
        /// Builds three bytes into remoteNagleMessageBuilder: a link-layer start byte, the SetNagle
        /// type and the mode byte. Returns false, leaving the unit unsent, when any append throws.
        /// </summary>
        private bool BuildRemoteNagleMessage()
        {
            remoteNagleMessageBuilder.Reset();
            // Remembers where the start byte sits so it can be overwritten once the body size is
            // known.
            int lengthStartIndex = remoteNagleMessageBuilder.Length;

            // write message length and header
            byte header = 0;

            try
            {
                // Placeholder for the start byte.
                remoteNagleMessageBuilder.AppendByte(header, Endian.EndianLittle);
            }
            catch (MiddlewareException)
            {
                return false;
            }

            // link layer type
            header = (byte)LinkLayerType.LinkLayerTypeSetNagle;
            try
            {
                remoteNagleMessageBuilder.AppendByte(header, Endian.EndianLittle);
            }
            catch (MiddlewareException)
            {
                return false;
            }

            // Body bytes are counted from here, after the type byte, matching the receiver's
            // BodyLength, which excludes the type.
            int valueStartIndex = remoteNagleMessageBuilder.Length;
            // write the nagle mode
            try
            {
                remoteNagleMessageBuilder.AppendByte((byte)remoteNagleMode.Value, Endian.EndianLittle);
            }
            catch (MiddlewareException)
            {
                return false;
            }

            // One mode byte, so remoteByteCount is 1 and the start byte becomes 0x40 | 1 = 0x41.
            int remoteByteCount = remoteNagleMessageBuilder.Length - valueStartIndex;
            // Only the low byte of the mode is sent; the receiver treats any nonzero byte as Nagle
            // on.
            header = (byte)((StartBitsLinkLayer << 6) | (remoteByteCount & 0xFF));
            remoteNagleMessageBuilder.Message[lengthStartIndex] = header;

            return true;
        }

        /// <summary>
        /// Writes the message-layer start byte and header for txMessage at buffer[offset] and
        /// returns their length; subject and body bytes are not written. Optional parts are flagged
        /// in the header bitmap, and fields equal to txHeaderFields are left out while the cache is
        /// updated, so the output depends on every earlier call. Also sets txSubjectLength for the
        /// caller.
        /// </summary>
        private int BuildStartAndHeader(byte[] buffer, int offset)
        {
            int offsetIntoBuffer;
            int offsetIntoHeader;

            offsetIntoBuffer = offset;
            offsetIntoBuffer++; // note that the length is in the message layer start bitmap, but we fill it in later
            offsetIntoHeader = offsetIntoBuffer;
            offsetIntoBuffer++; // point past the header bitmap, which is filled in as we go

            // header bitmap
            buffer[offsetIntoHeader] = 0;

            // request id + attributes
            RequestId requestId;
            byte messagingAttributes;
            int requestIdLength;
            bool includeReqIpBlock;
            byte shortRequestPortSize;



            // The request id block is included when attribute bit 0 is set or an id exists; its
            // attributes byte is reserved now and written at the end because response address bits
            // may still be ORed into it.
            requestId = txMessage.RequestId;
            messagingAttributes = requestId.Attributes;
            requestIdLength = requestId.Length;

            includeReqIpBlock = false;
            shortRequestPortSize = 0;
            if ((0x01 & messagingAttributes) != 0 || requestIdLength > 0)
            {
                includeReqIpBlock = true;
                HeaderBitmap.RequestIdPresent.Set(buffer, offsetIntoHeader, 1);
                //add Request Id optional binary field
                shortRequestPortSize = (byte)offsetIntoBuffer;
                //reserve one byte for the Request length
                offsetIntoBuffer++;
                // Length byte; the receiver rejects values above 16.
                buffer[offsetIntoBuffer] = (byte)requestIdLength;
                offsetIntoBuffer++;
                //reserve general length of Request Id + 1 byte for its length
                if (requestIdLength > 0)
                {
                    Array.Copy(requestId.Id, 0, buffer, offsetIntoBuffer, requestIdLength);
                    offsetIntoBuffer += requestIdLength;
                }

            }
            else
            {
                HeaderBitmap.RequestIdPresent.Set(buffer, offsetIntoHeader, 0);
                //ignore Request Id optional binary field
            }
            // It is amazing what we can do to save a byte or two! What makes AMS so efficient is the ability to cut redundant data from the messages....
            // message type
            ushort messageType;
            // The type is sent only when it differs from the last one sent; both caches start at
            // 0, so a first message of type 0 leaves it out.
            messageType = (ushort)txMessage.MessageType;
            if (messageType != txHeaderFields.type)
            {
                HeaderBitmap.MessageTypePresent.Set(buffer, offsetIntoHeader, 1);
                MessageHandler.WriteLittleEndianFromUShort(messageType, buffer, offsetIntoBuffer);
                txHeaderFields.type = messageType;
                offsetIntoBuffer += 2;
            }

            //the compressed integral block follows, in one of three layouts:
            //1. "2 1" "RequestId len" "....RequestId...."  { M1(ST/EP) M2(PP) M3(ET/EA) M4(PA) } {M5(ER/EA) M6(RP)}
            //2."2 0" {M1(ST/EP) M2(PP) M3(ET/EA) M4(PA) } {M5(ER/EA) M6(RP)}
            //3."0 0" { M1(ST/EP) M2(PP) M3(ET/EA) M4(PA) }
            compressedNibbleBufferBuilder.Initialize(buffer, offsetIntoBuffer + 1);
            // The builder was started one byte past the current position, keeping that byte free
            // for the address bitmap written once all four fields are decided.
            byte compressedNibbleByte;
            compressedNibbleByte = 0;

            // note that we know that the end point and port ids are valid. it was enforced by security
            ushort endPointId;
            ushort portId;

            /************************************middle part {M1(ST/EP) M2(PP) M3(ET/EA) M4(PA)}********************/
            // source ip block
            endPointId = (ushort)txMessage.SourceEndPointId;
            portId = (ushort)txMessage.SourcePortId;

            // calculate the MIDDLE parts
            if (endPointId == txHeaderFields.sourceEndPointId)
            {//M1(ST/EP) (source tag) (source endpoint identifier )
                compressedNibbleByte = 2;
            }
            else
            {
                // Each address field gets a 2-bit code: 2 means same as cached and nothing is
                // appended, otherwise the byte count the builder reports minus one; the receiver
                // adds one, skips on 3, and reads that many bytes.
                compressedNibbleByte = (byte)(compressedNibbleBufferBuilder.AppendUnsignedShort(endPointId) - 1);
                txHeaderFields.sourceEndPointId = endPointId;
            }
            // Shifting places the fields at bits 7-6, 5-4, 3-2 and 1-0 in the order source
            // endpoint, source port, destination endpoint, destination port.
            compressedNibbleByte <<= 2;

            if (portId == txHeaderFields.sourcePortId)
            {//M2(PP) (source port identifier)
                compressedNibbleByte |= 2;
            }
            else
            {
                compressedNibbleByte |= (byte)(compressedNibbleBufferBuilder.AppendUnsignedShort(portId) - 1);
                txHeaderFields.sourcePortId = portId;
            }

            // destination ip block
            endPointId = (ushort)txMessage.DestinationEndPointId;
            portId = (ushort)txMessage.DestinationPortId;

            compressedNibbleByte <<= 2;
            if (endPointId == txHeaderFields.destinationEndPointId)
            {//M3(ET/EA) (target tag) (target endpoint identifier)
                compressedNibbleByte |= 2;
            }
            else
            {
                compressedNibbleByte |= (byte)(compressedNibbleBufferBuilder.AppendUnsignedShort(endPointId) - 1);
                txHeaderFields.destinationEndPointId = endPointId;
            }
            compressedNibbleByte <<= 2;
            if (portId == txHeaderFields.destinationPortId)
            {//M4(PA) (target port identifier)
                compressedNibbleByte |= 2;
            }
            else
            {
                compressedNibbleByte |= (byte)(compressedNibbleBufferBuilder.AppendUnsignedShort(portId) - 1);
                txHeaderFields.destinationPortId = portId;
            }
            /*******************************end of middle part {M1(ST/EP) M2(PP) M3(ET/EA) M4(PA)}********************/

            if (0xAA != compressedNibbleByte)
            {
                // 0xAA is binary 10101010, all four fields unchanged; in that case the bitmap byte
                // is left out, its flag stays clear and the builder holds no bytes.
                HeaderBitmap.SourceDestinationBitmapPresent.Set(buffer, offsetIntoHeader, 1);
                buffer[offsetIntoBuffer] = compressedNibbleByte;
                offsetIntoBuffer++;
            }

            // The response address goes into the same builder after the address values, with its
            // two 2-bit codes in the top of the attributes byte.
            if (includeReqIpBlock)
            {
                // An invalid response address is left out; bit 0x08 then stays clear and the
                // receiver reads no response values.
                endPointId = (ushort)requestId.EndPointAddress;
                portId = (ushort)requestId.PortId;

                //include Response Source IP header only if requestId supports it
                if (Address.IsValid(endPointId, portId))
                {
                    /*******************this part is lasting {M5(ER/EA) M6(RP)}***************/
                    if (0xAA == compressedNibbleByte) // we didnt write anything in the bytes as yet so we have to do it now
                    {
                        // With no bitmap byte written, the builder restarts at the current
                        // position so no gap byte is left; bit 0x08 below tells the receiver that
                        // response values follow.
                        compressedNibbleBufferBuilder.Initialize(buffer, offsetIntoBuffer);
                    }
                    // response ip block
                    messagingAttributes |= 0x08;
                    //EP tag

                    if (endPointId == txHeaderFields.responseEndPointId)
                    {
                        // Code 2 in bits 7-6 (0x80) marks the response endpoint as unchanged, as
                        // in the address bitmap; 0x20 does the same for the port in bits 5-4.
                        messagingAttributes |= 0x80;
                    }
                    else
                    {
                        // Otherwise bits 7-6 hold the byte count minus one, read back the same way
                        // by ValidateHeader.
                        messagingAttributes |= (byte)((compressedNibbleBufferBuilder.AppendUnsignedShort(endPointId) - 1) << 6);
                        txHeaderFields.responseEndPointId = endPointId;
                    }
                    //PA tag
                    if (portId == txHeaderFields.responsePortId)
                    {
                        messagingAttributes |= 0x20;
                    }
                    else
                    {
                        messagingAttributes |= (byte)((compressedNibbleBufferBuilder.AppendUnsignedShort(portId) - 1) << 4);
                        txHeaderFields.responsePortId = portId;
                    }
                }

                // write the req/res options
                buffer[shortRequestPortSize] = messagingAttributes;
            }
            // Adds the address and response value bytes; the bitmap byte itself was already
            // counted when written.
            offsetIntoBuffer += compressedNibbleBufferBuilder.LengthInBytes;



            // subject name
            txSubjectLength = txMessage.Subject.Length;
            // Only the subject's length goes in the header; ConstructTxBuffers places the subject
            // bytes right after it.
            if (txSubjectLength > 0)
            {
                HeaderBitmap.SubjectPresent.Set(buffer, offsetIntoHeader, 1);
                buffer[offsetIntoBuffer] = (byte)txSubjectLength;
                offsetIntoBuffer++;
            }

            // status codes
            StatusCode statusCode;
            // A status byte is added only for non-success codes; the receiver assumes success when
            // the flag is clear.
            statusCode = txMessage.StatusCode;
            if (StatusCode.StatusCodeSuccess != statusCode)
            {
                HeaderBitmap.StatusCodePresent.Set(buffer, offsetIntoHeader, 1);
                buffer[offsetIntoBuffer] = (byte)statusCode;
                offsetIntoBuffer++;
            }

            // the length of the body itself, while adding this header length. 
            // If necessary we write //the length after the header (but because we're little endian it doesn't matter where in the header it actually is). 

            int headerLength;
            int bodyLength;
            headerLength = 0;
            bodyLength = txMessage.Length;
            // Code 0 leaves the body length implicit: the start byte's 6-bit field counts header
            // plus body, so the body follows inline. Example: offset 0, five bytes up to here and
            // a 10-byte body give 15 <= 64, headerLength 15 and a length field of 14; the receiver
            // subtracts the four header bytes and takes the remaining 10 as body.
            if (offsetIntoBuffer + bodyLength <= 64) // 6 bits for body length
            {
                HeaderBitmap.BodyLength.Set(buffer, offsetIntoHeader, 0);//BODY_LENGTH
                headerLength = bodyLength;
            }
            else if (bodyLength <= 255) // 1 byte
            {
                HeaderBitmap.BodyLength.Set(buffer, offsetIntoHeader, 1);
                // Otherwise the length is written explicitly in 1, 2 or 4 little-endian bytes and
                // headerLength counts header bytes only.
                buffer[offsetIntoBuffer] = (byte)bodyLength;
                offsetIntoBuffer++;
                headerLength = 0;
            }
            else if (bodyLength <= 65535) // 2 bytes
            {
                HeaderBitmap.BodyLength.Set(buffer, offsetIntoHeader, 2);
                MessageHandler.WriteLittleEndianFromUShort((ushort)bodyLength, buffer, offsetIntoBuffer);
                offsetIntoBuffer += 2;
                headerLength = 0;
            }
            else // 4 bytes
            {
                HeaderBitmap.BodyLength.Set(buffer, offsetIntoHeader, 3);
                MessageHandler.WriteLittleEndianFromUInt((uint)bodyLength, buffer, offsetIntoBuffer);
                offsetIntoBuffer += 4;
                headerLength = 0;
            }

            // Adds the bytes written from the start byte on; for code 0 this joins the body length
            // set above.
            headerLength += (offsetIntoBuffer - offset);

            // message layer start bitmap
            buffer[offset] = 0;
            buffer[offset] = StartBitmap.Start.Set(buffer[offset], MessageLayerStartBitmap.StartValue);
            // The field holds headerLength - 1, the bytes after the start byte, which
            // ValidateStart reads into rxHeaderLength.
            buffer[offset] = MessageLayerStartBitmap.Length.Set(buffer[offset], (byte)(headerLength - 1));

            // The return leaves out any inline body; the caller appends the body bytes itself.
            return (offsetIntoBuffer - offset);
        }

        /// <summary>
        /// Feeds size bytes of bs through the parsers, in several passes when they exceed the
        /// active buffer's free space. Throws MiddlewareException with the lengths seen on entry
        /// and a hex dump of the input when parsing asks to close the connection.
        /// </summary>
        public void OnRxBuffer(byte[] bs, int size) // may throw
        {
            int offset;
            int compressedLength, compressedBodyLength;
            int dataLength, bodyLength;

            offset = 0;

            // Captured only for the exception text, so it shows the state before this input
            // arrived.
            compressedLength = rxCompressedLength;
            compressedBodyLength = rxCompressedBodyLength;

            dataLength = rxLength;
            bodyLength = rxBodyLength;

            // Repeats until every input byte has been copied into a buffer and parsed.
            while (offset != size)
            {
                int amountToCopy = 0; // compiler needs warning 'might be used before it is assigned'

                switch (rxFormat)
                {
                    case Format.FormatNotCompressed:
                        // Copies into the space after the unread bytes, at most
                        // CompressedRxBufferSize - rxLength, cut down to the input that remains.
                        amountToCopy = (CompressedRxBufferSize - rxLength);
                        if ((offset + amountToCopy) > size)
                        {
                            amountToCopy = (size - offset);
                        }

                        Array.Copy(bs, offset, rxBuffer, rxLength, amountToCopy);

                        // ProcessRxBuffers adds amountToCopy to rxLength itself, so the count is
                        // not updated here.
                        if (CompletionResult.CompletionResultOk != ProcessRxBuffers(amountToCopy))
                        {
                            throw new MiddlewareException(StatusCode.StatusCodeFailure, "rxLength: " + dataLength + ", rxBodyLength: " + bodyLength + "\ndata:\n" + DebugUtils.BufferToHexDumpStringSimple(bs, size, 32));
                        }

                        offset += amountToCopy;
                        break;
                    case Format.FormatCompressed:
                        // Same as the uncompressed case, with rxCompressedLength as the fill
                        // level.
                        amountToCopy = (CompressedRxBufferSize - rxCompressedLength);
                        if ((offset + amountToCopy) > size)
                        {
                            amountToCopy = (size - offset);
                        }

                        Array.Copy(bs, offset, rxCompressedBuffer, rxCompressedLength, amountToCopy);

                        if (CompletionResult.CompletionResultOk != ProcessRxBuffers(amountToCopy))
                        {
                            throw new MiddlewareException(StatusCode.StatusCodeFailure, "rxCompressedLength: " + compressedLength + ", rxCompressedBodyLength: " + compressedBodyLength + "\ndata:\n" + DebugUtils.BufferToHexDumpStringSimple(bs, size, 32));
                        }

                        offset += amountToCopy;
                        break;
                    default:
// ReSharper disable HeuristicUnreachableCode usefull if enum values are added
                        global::System.Diagnostics.Debug.Assert(false);
                        break;
// ReSharper restore HeuristicUnreachableCode
                }
            }
        }

        /// <summary>
        /// Adds dataLength newly copied bytes to the active buffer's count and parses. When a
        /// parser flags a switch, the unread bytes from the switch point are copied to the start of
        /// the other buffer and parsing repeats there, so one call can cross formats several times.
        /// </summary>
        private CompletionResult ProcessRxBuffers(int dataLength)
        {
            CompletionResult result;
            bool done;
            int idontcare;
            result = CompletionResult.CompletionResultOk;

            done = false;

            // Bytes to add to the active buffer's count on the next pass: first the new input,
            // then the bytes moved by a switch.
            idontcare = dataLength;

            // Cleared so only a switch found during this call is acted on.
            rxFormatSwitched = false;
            while (!done)
            {
                switch (rxFormat)
                {
                    case Format.FormatNotCompressed:
                        // OnRxBuffer already copied the new bytes to rxBuffer[rxLength]; adding
                        // them here makes them visible to ProcessRxData.
                        rxLength += idontcare;

                        result = ProcessRxData();
                        if (rxFormatSwitched)
                        {
                            // copy data, switch formats, adjust variables and start again
                            if (rxCompressedBuffer == null)
                            {
                                // Allocated on first need; later switches reuse it.
                                rxCompressedBuffer = new byte[CompressedRxBufferSize];
                            }
                            // The unread bytes begin with the compression start byte that
                            // ValidateStart left unconsumed, so the compressed parser sees it
                            // first.
                            Array.Copy(rxBuffer, rxData, rxCompressedBuffer, 0, rxLength);

                            // These bytes become the compressed buffer's content; rxLength is
                            // zeroed because no uncompressed bytes remain to parse.
                            idontcare = rxLength;

                            rxLength = 0;
                            rxFormatSwitched = false;
                            rxFormat = Format.FormatCompressed;
                        }
                        else
                        {
                            done = true;
                        }

                        break;
                    case Format.FormatCompressed:
                        // OnRxBuffer or the switch above placed the bytes at rxCompressedLength,
                        // so adding them makes them visible to ProcessRxCompressedData.
                        rxCompressedLength += idontcare;

                        result = ProcessRxCompressedData();
                        if (rxFormatSwitched)
                        {
                            // copy data and switch formats ...
                            Array.Copy(rxCompressedBuffer, rxCompressedData, rxBuffer, 0, rxCompressedLength);

                            // The moved bytes begin with the message-layer start byte that
                            // ValidateCompressedHeader did not consume.
                            idontcare = rxCompressedLength;

                            rxCompressedLength = 0;
                            rxFormatSwitched = false;
                            rxFormat = Format.FormatNotCompressed;
                        }
                        else
                        {
                            done = true;
                        }

                        break;
                    default:
                        result = CompletionResult.CompletionResultCloseSocket;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Parses compression blocks and compressed-format link-layer units from
        /// rxCompressedBuffer. Block bodies are decompressed onto the end of rxBuffer and parsed by
        /// ProcessRxData; a partial header or body is moved to the buffer front to wait for the
        /// next call. Returns CompletionResultCloseSocket on a bad header, a failing link-layer
        /// unit, a decompression failure or a message-layer error.
        /// </summary>
        private CompletionResult ProcessRxCompressedData()
        {
            bool done;

            done = false;
            // Unread bytes start at index 0 on entry because leftovers were moved to the front.
            rxCompressedData = 0;
            while (!done)
            {
                switch (rxCompressedState)
                {
                    case CompressedState.RxCompressedStateGetHeader:
                        // The block header is a ushort, and a link-layer unit needs its start and
                        // type byte, so two bytes must be present.
                        if (rxCompressedLength < CompressedHeaderSize)
                        {
                            // not the full start bytes available, need more data
                            if (rxCompressedLength > 0)
                            {
                                // Moves the partial header to the front so new input appended at
                                // rxCompressedLength lands right after it.
                                if (0 != rxCompressedData)
                                    Array.Copy(rxCompressedBuffer, rxCompressedData, rxCompressedBuffer, 0, rxCompressedLength);
                            }

                            done = true;
                        }
                        else
                        {
                            if (0 != ValidateCompressedHeader())
                            {
                                return CompletionResult.CompletionResultCloseSocket;
                            }

                            // A message-layer start byte here means the peer is sending
                            // uncompressed again; it was not consumed and ProcessRxBuffers moves
                            // it to rxBuffer.
                            if (rxFormatSwitched)
                            {
                                // must exit the process rx buffer call so it can switch to uncompressed mode
                                return CompletionResult.CompletionResultOk;
                            }

                            // With the header parsed, fall straight through to see whether the
                            // body is already here.
                            rxCompressedState = CompressedState.RxCompressedStateGetBody;
                            goto case CompressedState.RxCompressedStateGetBody;
                        }
                        break;

                    case CompressedState.RxCompressedStateGetBody:
                        // Waits until the whole body is buffered; a body holds at most 4096 bytes,
                        // so it fits in the 4098-byte buffer.
                        if (rxCompressedLength < rxCompressedBodyLength) // not the full message available, need more data
                        {
                            if (rxCompressedLength > 0)
                            {
                                if (0 != rxCompressedData)
                                    Array.Copy(rxCompressedBuffer, rxCompressedData, rxCompressedBuffer, 0, rxCompressedLength);
                            }

                            done = true;
                        }
                        else
                        {
                            // rxCompressedStart is the unit's first byte; link-layer units are
                            // handled directly and never decompressed.
                            if (StartBitsLinkLayer == StartBitmap.Start.GetShifted(rxCompressedStart))
                            {
                                // link layer message
                                if (0 != ProcessLinkLevelMessage(rxCompressedLinkLevelType, rxCompressedBuffer, rxCompressedData, rxCompressedBodyLength))
                                {
                                    return CompletionResult.CompletionResultCloseSocket;
                                }
                            }
                            else
                            {
                                // decompress the message
                                int outDataLength = 0;
                                // Output goes after the rxLength unread message bytes already in
                                // rxBuffer, limited to the space left; RxBufferSize keeps 254
                                // bytes beyond a full 4096-byte block for such leftovers.
                                if (StatusCode.StatusCodeSuccess != GetCompressor(rxCompressionType).Decompress(
                                    rxBuffer, rxLength,
                                    RxBufferSize - rxLength,
                                    rxCompressedBuffer, rxCompressedData,
                                    rxCompressedBodyLength, ref outDataLength))
                                {
                                    return CompletionResult.CompletionResultCloseSocket;
                                }

                                rxLength += outDataLength;

                                // Parses every message the new bytes complete; an unfinished
                                // message stays in rxBuffer and continues with the next block.
                                if (0 != ProcessRxData())
                                {
                                    return CompletionResult.CompletionResultCloseSocket;
                                }
                            }

                            // Advances past the body; the loop then reads the next header from
                            // rxCompressedData.
                            rxCompressedData += rxCompressedBodyLength;
                            rxCompressedLength -= rxCompressedBodyLength;

                            rxCompressedState = CompressedState.RxCompressedStateGetHeader;
                        }
                        break;
                }
            }

            return CompletionResult.CompletionResultOk;
        }

        /// <summary>
        /// Parses message-layer units and uncompressed link-layer units from rxBuffer from index 0,
        /// advancing rxData and reducing rxLength as bytes are used. Complete messages go to
        /// storedMessages through ForwardMessage; an unfinished part is moved to the buffer front
        /// and rxState is kept for the next call.
        /// </summary>
        private CompletionResult ProcessRxData()
        {
            bool done;

            done = false;
            rxData = 0;
            while (!done)
            {
                switch (rxState)
                {
                    case RxState.RxStateGetStart:
                        // Nothing unread, so no bytes need moving.
                        if (rxLength < 1) // no start byte available, more data is needed
                        {
                            done = true;
                        }
                        else
                        {
                            // ValidateStart consumes the start byte and sets rxHeaderLength,
                            // except for a compression start byte, which it leaves in place for
                            // the switch.
                            if (0 != ValidateStart())
                            {
                                // supposedly can't happen from a server. client can break because it can try to communicate with a service that doesn't support compression
                                return CompletionResult.CompletionResultCloseSocket;
                            }

                            if (rxFormatSwitched)
                            {
                                // must exit the process rx buffer call so it can switch to compressed mode
                                return CompletionResult.CompletionResultOk;
                            }

                            rxState = RxState.RxStateGetHeader;
                            goto case RxState.RxStateGetHeader;
                        }
                        break;
                    case RxState.RxStateGetHeader:
                        // For body-length code 0 rxHeaderLength includes the inline body, so such
                        // a message is parsed only once its body is buffered too.
                        if (rxLength < rxHeaderLength) // not the full header available, need more data
                        {
                            if (rxLength > 0)
                            {
                                // Moves the partial header to the front so new input lands right
                                // after it.
                                if (0 != rxData)
                                    Array.Copy(rxBuffer, rxData, rxBuffer, 0, rxLength);
                            }

                            done = true;
                        }
                        else
                        {
                            // Link-layer unit: the first byte after the start byte is its type and
                            // the next rxHeaderLength - 1 bytes its body.
                            if (StartBitsLinkLayer == StartBitmap.Start.GetShifted(rxStart))
                            {
                                // link layer message
                                if (0 != ProcessLinkLevelMessage(rxBuffer[rxData], rxBuffer, rxData + 1, rxHeaderLength - 1))
                                {
                                    return CompletionResult.CompletionResultCloseSocket;
                                }

                                // Consumes type and body together, then looks for the next start
                                // byte.
                                rxData += rxHeaderLength;
                                rxLength -= rxHeaderLength;

                                rxState = RxState.RxStateGetStart;
                            }
                            else
                            {
                                // full message layer message 
                                if (0 != ValidateHeader()) // may update the buffer pointer
                                {
                                    // ValidateHeader creates rxMessage and sets rxSubjectLength
                                    // and rxBodyLength, leaving rxData just past the header.
                                    return CompletionResult.CompletionResultCloseSocket;
                                }

                                if (0 != rxSubjectLength) // subject header
                                {
                                    // need to get the subject
                                    rxState = RxState.RxStateGetSubject;
                                    goto case RxState.RxStateGetSubject;
                                }
                                else // no subject name
                                {
                                    // A message with neither subject nor body is complete once its
                                    // header is parsed.
                                    if (0 == rxBodyLength) // maybe no body
                                    {
                                        if (!ForwardMessage())
                                        {
                                            return CompletionResult.CompletionResultCloseSocket;
                                        }

                                        rxState = RxState.RxStateGetStart;
                                    }
                                    else // there is a body, process it
                                    {
                                        rxState = RxState.RxStateGetBody;
                                        goto case RxState.RxStateGetBody;
                                    }
                                }
                            }
                        }
                        break;
                    case RxState.RxStateGetBody:
                        // Waits for more bytes while body bytes are still due; a zero rxBodyLength
                        // falls through and completes the message with an empty append.
                        if (rxLength == 0 && rxBodyLength != 0) // no data in the buffer
                        {
                            done = true;
                        }
                        else // there is data in the buffer, copy it in
                        {
                            // Takes what is buffered, up to the bytes the message still lacks; a
                            // body can arrive over many calls because rxMessage keeps what was
                            // appended.
                            int amountToCopy = Math.Min(rxLength, (rxBodyLength - rxMessage.Length));

                            rxMessage.Append(rxBuffer, rxData, amountToCopy);
                            rxData += amountToCopy;
                            rxLength -= amountToCopy;

                            // rxMessage.Length counts the body bytes appended so far; equality
                            // with rxBodyLength means the message is complete.
                            if (rxMessage.Length == rxBodyLength) // done, send the message up
                            {
                                if (!ForwardMessage())
                                {
                                    return CompletionResult.CompletionResultCloseSocket;
                                }

                                rxState = RxState.RxStateGetStart;
                            }
                        }
                        break;
                    case RxState.RxStateGetSubject:
                        // The subject is taken in one piece, so all of its up to 255 bytes must be
                        // buffered first.
                        if (rxLength < rxSubjectLength) // not the full subject available, need more data
                        {
                            if (rxLength > 0)
                            {
                                if (0 != rxData)
                                    Array.Copy(rxBuffer, rxData, rxBuffer, 0, rxLength);
                            }

                            done = true;
                        }
                        else
                        {
                            if (0 != ValidateSubject())
                            {
                                return CompletionResult.CompletionResultCloseSocket;
                            }

                            // When a body is expected, the loop moves on to RxStateGetBody on its
                            // next pass.
                            if (0 == rxBodyLength) // no body, done
                            {
                                if (!ForwardMessage())
                                {
                                    return CompletionResult.CompletionResultCloseSocket;
                                }

                                rxState = RxState.RxStateGetStart;
                            }
                            else // need the body
                            {
                                rxState = RxState.RxStateGetBody;
                            }
                        }
                        break;
                    default:
// ReSharper disable HeuristicUnreachableCode    usefull if new rxStates are added
                        global::System.Diagnostics.Debug.Assert(false);
                        break;
// ReSharper restore HeuristicUnreachableCode
                }
            }

            return CompletionResult.CompletionResultOk;
        }

        /// <summary>
        /// Handles a link-layer unit body: a heartbeat updates the format and compression type this
        /// end sends, and a SetNagle unit sets NoDelay on the callback when allowed. Unknown types
        /// succeed without effect, and body bytes beyond those read are ignored.
        /// </summary>
        private StatusCode ProcessLinkLevelMessage(byte type, byte[] body, int bodyOffset, int bodyLength)
        {
            switch ((LinkLayerType)type)
            {
                case LinkLayerType.LinkLayerTypeHeartbeat:
                    {
                        // A heartbeat must carry at least its format byte.
                        if (bodyLength-- == 0)
                            return StatusCode.StatusCodeFailure;

                        // The peer's preferred incoming format, which becomes this end's preferred
                        // outgoing format; ConstructTxBuffers acts on it at the next message.
                        Format idealFormat = (Format)body[bodyOffset++];
                        switch (idealFormat)
                        {
                            // Unspecified means the peer has no preference, so the current choice
                            // stays; other unknown values also change nothing.
                            case Format.FormatUnspecified:
                                break;
                            case Format.FormatNotCompressed:
                                txIdealFormat = idealFormat;
                                break;
                            case Format.FormatCompressed:
                                {
                                    // A compressed preference must also name its compression type.
                                    if ((bodyLength--) == 0)
                                        return StatusCode.StatusCodeFailure;
                                    CompressionType ict = (CompressionType)body[bodyOffset++];
                                    // Out-of-range types leave both ideal values as they were, so
                                    // only valid types reach txIdealCompressionType.
                                    if ((int)ict >= (int)CompressionType.NumCompressionTypes)
                                        break;
                                    txIdealFormat = idealFormat;
                                    txIdealCompressionType = ict;
                                }
                                break;
                        }

                        break;
                    }
                case LinkLayerType.LinkLayerTypeSetNagle:
                    {
                        // Without permission the body is not read at all.
                        if (canRemoteEndSetNagle)
                        {
                            if ((bodyLength--) == 0)
                                return StatusCode.StatusCodeInvalidLength;

                            // Nonzero means Nagle on, which maps to NoDelay 0; zero maps to
                            // NoDelay 1.
                            bool newNagleOn = !(0 == body[bodyOffset++]);
                            int newNoDelay = (newNagleOn ? 0 : 1);
                            if (protocolCallback != null)
                                protocolCallback.NoDelay = newNoDelay;
                        }
                        break;
                    }
            }
            return StatusCode.StatusCodeSuccess;
        }

        /// <summary>
        /// Reads the start of a compressed-format unit at rxCompressedData. A compression block
        /// consumes its 2-byte header and sets type and body length; a link-layer unit consumes
        /// start and type bytes; a message-layer start consumes nothing and flags a switch; any
        /// other start value fails.
        /// </summary>
        private StatusCode ValidateCompressedHeader()
        {
            rxCompressedStart = rxCompressedBuffer[rxCompressedData];

            switch (StartBitmap.Start.GetShifted(rxCompressedStart))
            {
                case CompressionLayerStartBitmap.StartValue:
                    {
                        //read out the Network byte order header from the input buffer
                        ushort header = MessageHandler.ReadNetworkToHostOrderUShort(rxCompressedBuffer, rxCompressedData);

                        // Type comes from bits 12-13 of the big-endian header; values from
                        // NumCompressionTypes up are rejected, keeping GetCompressor's index
                        // within its array.
                        rxCompressionType = (CompressionType)CompressionLayerStartBitmap.CompressionType.GetShifted(header);
                        if ((int)rxCompressionType >= (int)CompressionType.NumCompressionTypes)
                        {
                            return StatusCode.StatusCodeFailure;
                        }

                        // The 12-bit field stores length minus one, giving 1 to 4096. Example: a
                        // low field of 99 means a 100-byte body.
                        rxCompressedBodyLength = CompressionLayerStartBitmap.BodyLength.GetShifted(header) + 1;

                        rxCompressedData += 2;
                        rxCompressedLength -= 2;

                        break;
                    }
                case LinkLayerStartBitmap.StartValue:
                    {
                        // Only link-layer version 0 is accepted.
                        if (0 != LinkLayerStartBitmap.Version.GetShifted(rxCompressedStart))
                        {
                            return StatusCode.StatusCodeFailure;
                        }

                        rxCompressedData += 1;
                        // Unlike ValidateStart there is no +1: the type byte is consumed
                        // separately, so the body length is the field itself, matching the
                        // sender's count.
                        rxCompressedBodyLength = LinkLayerStartBitmap.BodyLength.GetShifted(rxCompressedStart);
                        rxCompressedLinkLevelType = rxCompressedBuffer[rxCompressedData++];
                        // Two bytes consumed, start and type; ProcessRxCompressedData checked that
                        // at least two are buffered.
                        rxCompressedLength -= 2;

                        break;
                    }
                // Start value 2 marks a message-layer unit, meaning the peer sends uncompressed
                // again.
                case MessageLayerStartBitmap.StartValue:
                    {
                        // the user is trying to switch protocols. we need to switch to uncompressed mode ...
                        rxFormatSwitched = true;
                        break;
                    }
                default:
                    return StatusCode.StatusCodeFailure;
            }

            return StatusCode.StatusCodeSuccess;
        }

        /// <summary>
        /// Reads the start byte at rxData. Message-layer and link-layer starts are consumed and set
        /// rxHeaderLength; a compression start is left unconsumed and flags a switch. Inside
        /// decompressed data, where rxFormat is compressed, link-layer and compression starts are
        /// rejected.
        /// </summary>
        private StatusCode ValidateStart()
        {
            rxStart = rxBuffer[rxData];

            switch (StartBitmap.Start.GetShifted(rxStart))
            {
                case MessageLayerStartBitmap.StartValue:
                    {
                        // The 6-bit field counts the bytes after the start byte, as set by
                        // BuildStartAndHeader.
                        rxHeaderLength = MessageLayerStartBitmap.Length.GetShifted(rxStart);
                        rxData += 1;
                        rxLength -= 1;

                        break;
                    }
                case LinkLayerStartBitmap.StartValue:
                    {
                        if (Format.FormatCompressed == rxFormat)
                        {
                            // we're only allowed to receive non compressed link headers in the connection startup
                            return StatusCode.StatusCodeFailure;
                        }

                        if (0 != LinkLayerStartBitmap.Version.GetShifted(rxStart))
                        {
                            return StatusCode.StatusCodeFailure;
                        }

                        // Plus one for the type byte, which the field leaves out. Example: start
                        // byte 0x44 has start bits 1, version 0 and BodyLength 4, giving 4 + 1 = 5
                        // bytes.
                        rxHeaderLength = LinkLayerStartBitmap.BodyLength.GetShifted(rxStart) + 1;
                        rxData += 1;
                        rxLength -= 1;

                        break;
                    }
                case CompressionLayerStartBitmap.StartValue:
                    {
                        if (Format.FormatCompressed == rxFormat)
                        {
                            return StatusCode.StatusCodeFailure;
                        }

                        // The start byte stays unread, so ProcessRxBuffers moves it with the rest
                        // into rxCompressedBuffer.
                        rxFormatSwitched = true;
                        break;
                    }
                default:
                    return StatusCode.StatusCodeFailure;
            }

            return StatusCode.StatusCodeSuccess;
        }

        /// <summary>
        /// Hands the subject bytes to rxMessage.SetSubject and consumes them; ProcessRxData already
        /// checked that all rxSubjectLength bytes are buffered.
        /// </summary>
        private StatusCode ValidateSubject()
        {
            rxMessage.SetSubject(rxBuffer, rxData, rxSubjectLength);
            rxData += rxSubjectLength;
            rxLength -= rxSubjectLength;
            return StatusCode.StatusCodeSuccess;
        }

        /// <summary>
        /// Moves stored messages into messages in arrival order and empties the store, so each
        /// message is returned once.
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
        /// Parses a message-layer header starting at the header bitmap, using rxHeaderLength as the
        /// byte budget and failing when a part would overrun it or bytes are left over. Fields the
        /// sender left out come from rxHeaderFields and fields present update it. Creates
        /// rxMessage, sets rxSubjectLength and rxBodyLength, and for body-length code 0 narrows
        /// rxHeaderLength to the header bytes actually read.
        /// </summary>
        private StatusCode ValidateHeader()
        {
            int headerLength;
            int savedRxData;
            byte headerBitmap;

            // savedRxData marks the header bitmap, the fixed point for finding the request id
            // later and for measuring the header under code 0.
            savedRxData = rxData;
            headerLength = rxHeaderLength;

            // headerLength is the budget, reduced as each part is read.
            if (headerLength-- == 0) // first is always the header bitmap
            {
                // must at least have the header bitmap
                return StatusCode.StatusCodeFailure;
            }

            headerBitmap = rxBuffer[rxData++];
            // Only header bitmap version 0 is accepted.
            if (0 != HeaderBitmap.Version.GetShifted(headerBitmap))
            {
                return StatusCode.StatusCodeFailure;
            }

            byte requestIdLength;
            byte messagingAttributes;

            requestIdLength = 0;
            messagingAttributes = 0;
            // Request id block: attributes byte, length byte, then the id; the id bytes are
            // skipped now and read after the message is created.
            if (0 != HeaderBitmap.RequestIdPresent.GetUnshifted(headerBitmap))
            {
                if (headerLength < 2) // request id bitmap follows
                {
                    return StatusCode.StatusCodeFailure;
                }

                headerLength -= 2;
                messagingAttributes = rxBuffer[rxData++];

                requestIdLength = rxBuffer[rxData++];
                // Ids longer than 16 bytes are rejected.
                if (requestIdLength > 16)
                {
                    return StatusCode.StatusCodeFailure;
                }

                if (headerLength < requestIdLength)
                {
                    return StatusCode.StatusCodeFailure;
                }
                headerLength -= requestIdLength;

                rxData += requestIdLength;
            }

            if (0 != HeaderBitmap.MessageTypePresent.GetUnshifted(headerBitmap))
            {
                if (headerLength < 2) // message type
                {
                    return StatusCode.StatusCodeFailure;
                }

                headerLength -= 2;

                // A present type replaces the cached one; an absent type reuses the last one
                // received.
                rxHeaderFields.type = MessageHandler.ReadLittleEndianToUShort(rxBuffer, rxData);
                rxData += 2;
            }

            if (0 != (headerBitmap & 0x10 /*address compression present*/))
            {// we have all four fields present /* M1(ST/EP) (source tag) (source endpoint identifier ) M2(PP)
                //(source port identifier) M3(ET/EA) (target tag) (target endpoint identifier) M4(PA) (target port identifier)

                if (headerLength-- == 0)
                {
                    return StatusCode.StatusCodeInvalidLength;
                }

                // Address bitmap: four 2-bit codes, source endpoint in the top bits down to
                // destination port in the lowest.
                byte compressedAddress = rxBuffer[rxData++];
                int value;

                // The validator reads the variable-size values after the bitmap within the
                // remaining budget; a failing read throws MiddlewareException, whose status is
                // returned.
                compressedNibbleBufferValidator.Initialize(rxBuffer, rxData, headerLength);

                // Code plus one: 1 or 2 is a byte count to read, 3 means unchanged and keeps the
                // cached value. Example: bitmap 0x9A is 10 01 10 10, keeping the source endpoint,
                // reading a 2-byte source port and keeping both destination fields.
                value = ((compressedAddress >> 6) & 0x03) + 1;
                if (value != 3)
                {
                    try
                    {
                        rxHeaderFields.sourceEndPointId = compressedNibbleBufferValidator.ValidateUnsignedBinaryIntegralShort(value);
                    }
                    catch (MiddlewareException e)
                    {
                        return e.StatusCode;
                    }
                }

                value = ((compressedAddress >> 4) & 0x03) + 1;
                if (value != 3)
                {
                    try
                    {
                        rxHeaderFields.sourcePortId = compressedNibbleBufferValidator.ValidateUnsignedBinaryIntegralShort(value);
                    }
                    catch (MiddlewareException e)
                    {
                        return e.StatusCode;
                    }
                }

                value = ((compressedAddress >> 2) & 0x03) + 1;
                if (value != 3)
                {
                    try
                    {
                        rxHeaderFields.destinationEndPointId = compressedNibbleBufferValidator.ValidateUnsignedBinaryIntegralShort(value);
                    }
                    catch (MiddlewareException e)
                    {
                        return e.StatusCode;
                    }
                }

                value = (compressedAddress & 0x03) + 1;
                if (value != 3)
                {
                    try
                    {
                        rxHeaderFields.destinationPortId = compressedNibbleBufferValidator.ValidateUnsignedBinaryIntegralShort(value);
                    }
                    catch (MiddlewareException e)
                    {
                        return e.StatusCode;
                    }
                }

                // Response values follow the address values in the same stream, only when a
                // request id block exists and attribute bit 0x08 is set; their codes sit in
                // attribute bits 7-6 and 5-4.
                if ((headerBitmap & 0x40) != 0 &&
                    (messagingAttributes & 0x08) != 0)
                {
                    // large response

                    value = ((messagingAttributes >> 6) & 0x03) + 1;
                    if (value != 3)
                    {
                        try
                        {
                            rxHeaderFields.responseEndPointId = compressedNibbleBufferValidator.ValidateUnsignedBinaryIntegralShort(value);
                        }
                        catch (MiddlewareException e)
                        {
                            return e.StatusCode;
                        }
                    }

                    value = ((messagingAttributes >> 4) & 0x03) + 1;
                    if (value != 3)
                    {
                        try
                        {
                            rxHeaderFields.responsePortId = compressedNibbleBufferValidator.ValidateUnsignedBinaryIntegralShort(value);
                        }
                        catch (MiddlewareException e)
                        {
                            return e.StatusCode;
                        }
                    }
                }
                // Consumes all value bytes the validator read, in one step.
                rxData += compressedNibbleBufferValidator.OffsetInBytes;
                headerLength -= compressedNibbleBufferValidator.OffsetInBytes;
            }
            else
            {
                // no address compression

                if ((headerBitmap & 0x40) != 0 &&
                    (messagingAttributes & 0x08) != 0)
                {
                    // large response

                    compressedNibbleBufferValidator.Initialize(rxBuffer, rxData, headerLength);

                    int value;

                    // Without an address bitmap the response values start right after the
                    // preceding fields; their codes are read as in the other branch.
                    value = ((messagingAttributes >> 6) & 0x03) + 1;
                    if (value != 3)
                    {
                        try
                        {
                            rxHeaderFields.responseEndPointId = compressedNibbleBufferValidator.ValidateUnsignedBinaryIntegralShort(value);
                        }
                        catch (MiddlewareException e)
                        {
                            return e.StatusCode;
                        }
                    }

                    value = ((messagingAttributes >> 4) & 0x03) + 1;
                    if (value != 3)
                    {
                        try
                        {
                            rxHeaderFields.responsePortId = compressedNibbleBufferValidator.ValidateUnsignedBinaryIntegralShort(value);
                        }
                        catch (MiddlewareException e)
                        {
                            return e.StatusCode;
                        }
                    }

                    rxData += compressedNibbleBufferValidator.OffsetInBytes;
                    headerLength -= compressedNibbleBufferValidator.OffsetInBytes;
                }
            }

            // Only the subject's length is here; its bytes follow the header and are read in
            // RxStateGetSubject.
            if (0 != HeaderBitmap.SubjectPresent.GetUnshifted(headerBitmap))
            {
                if (headerLength-- == 0)
                {
                    return StatusCode.StatusCodeFailure;
                }

                rxSubjectLength = rxBuffer[rxData++];
            }
            else
            {
                // Reset so the previous message's subject length does not carry over.
                rxSubjectLength = 0;
            }

            StatusCode statusCode;

            statusCode = StatusCode.StatusCodeSuccess;
            // An absent status byte means success.
            if (0 != HeaderBitmap.StatusCodePresent.GetUnshifted(headerBitmap))
            {
                if (headerLength-- == 0)
                {
                    return StatusCode.StatusCodeFailure;
                }

                statusCode = (StatusCode)rxBuffer[rxData++];
            }

            byte bodyLengthBitmap;
            bodyLengthBitmap = HeaderBitmap.BodyLength.GetShifted(headerBitmap);
            switch (bodyLengthBitmap)
            {
                case HeaderBitmap.BodyLength0Bytes:
                    {
                        // Code 0: the rest of the budget is the inline body, and rxHeaderLength
                        // shrinks to the header bytes actually read so the later subtraction
                        // leaves the body unread.
                        rxHeaderLength = (rxData - savedRxData);
                        rxBodyLength = headerLength;
                        headerLength = 0;
                        break;
                    }
                case HeaderBitmap.BodyLength1Bytes:
                    {
                        if (headerLength-- == 0)
                        {
                            return StatusCode.StatusCodeFailure;
                        }

                        // Codes 1 to 3 read an explicit little-endian length; the header must then
                        // use up the whole budget.
                        rxBodyLength = MessageHandler.ReadLittleEndianToUByte(rxBuffer, rxData);
                        rxData += 1;
                        break;
                    }
                case HeaderBitmap.BodyLength2Bytes:
                    {
                        if (headerLength < 2)
                        {
                            return StatusCode.StatusCodeFailure;
                        }

                        rxBodyLength = MessageHandler.ReadLittleEndianToUShort(rxBuffer, rxData);
                        rxData += 2;
                        headerLength -= 2;
                        break;
                    }
                // BodyLength4Bytes is 3, which the mask leaves unchanged.
                case (HeaderBitmap.BodyLength4Bytes & 0x03):
                    {
                        if (headerLength < 4)
                        {
                            return StatusCode.StatusCodeFailure;
                        }

                        rxBodyLength = (int)MessageHandler.ReadLittleEndianToUInt(rxBuffer, rxData);
                        // A value above int.MaxValue turns negative after the cast and is
                        // rejected.
                        if (rxBodyLength < 0)
                        {
                            return StatusCode.StatusCodeInvalidLength;
                        }
                        rxData += 4;
                        headerLength -= 4;
                        break;
                    }
                default:
                    return StatusCode.StatusCodeFailure;
            }

            // construct message
            rxMessage = heapMessageFactory.CreateHeapMessage(rxHeaderFields.type, rxBodyLength);
            // The factory gets type and body length; the cached type and addresses fill the
            // message, including those the sender left out.
            rxMessage.MessageType = rxHeaderFields.type;
            rxMessage.SetSourceAddress(rxHeaderFields.sourceEndPointId, rxHeaderFields.sourcePortId);
            rxMessage.SetDestinationAddress(rxHeaderFields.destinationEndPointId, rxHeaderFields.destinationPortId);
            rxMessage.StatusCode = statusCode;

            // setup requestid
            tempRequestId.Initialize();
            // tempRequestId is reset and reused for every message, so the message itself receives
            // a copy or a shared instance below.
            RequestId requestId = tempRequestId;

            if (0 != HeaderBitmap.RequestIdPresent.GetUnshifted(headerBitmap))
            {
                // has request id + attributes
                if (0 != (messagingAttributes & 0x08))
                {
                    // has return address
                    requestId.SetRequestId(rxBuffer, savedRxData + 1 + 1 + 1, requestIdLength);
                    // The id starts at savedRxData + 3, after bitmap, attributes and length bytes;
                    // the return address comes from the cache, just updated when its values were
                    // present.
                    requestId.EndPointAddress = rxHeaderFields.responseEndPointId;
                    requestId.PortId = rxHeaderFields.responsePortId;
                }
                else
                {
                    // doesn't have return address
                    requestId.SetRequestId(rxBuffer, savedRxData + 1 + 1 + 1, requestIdLength);
                             
                }
                // Only the low three bits are attributes; bits 3 to 7 carry the return-address
                // flag and its codes.
                requestId.Attributes = (byte)(messagingAttributes & 0x07);
            }

            // Without id or return address, attributes 0 and 1 share one RequestId object among
            // all such messages, so changing it through one message changes it for all.
            if (requestId.Id.Length == 0 && requestId.EndPointAddress == -1)
            {
                if (requestId.Attributes == 0)
                {
                    requestId = defaultUpdateRequestId;
                }
                else
                    if (requestId.Attributes == 1)
                {
                    requestId = defaultUpdateRequestIdAttributeOn;
                    // Attributes is set back to 1 each time, in case it was changed through an
                    // earlier message.
                    defaultUpdateRequestIdAttributeOn.Attributes = 1;
                }
                else
                {
                    // Other attributes get their own shallow copy of the scratch id.
                    RequestId parsedRequestId = new RequestId();
                    parsedRequestId.ShallowCopy(requestId);
                    requestId = parsedRequestId;
                }

            }
            else
            {
                // Messages with an id or return address get their own shallow copy, so they do not
                // hold the reused tempRequestId itself.
                RequestId parsedRequestId = new RequestId();
                parsedRequestId.ShallowCopy(requestId);
                requestId = parsedRequestId;
            }

            rxMessage.RequestId = requestId;

            // check for invalid lengths
            if (headerLength > 0)
            {
                // A leftover budget means the start byte's length disagrees with the flags, and
                // the header is rejected.
                return StatusCode.StatusCodeFailure;
            }

            // rxLength drops by the header bytes consumed while rxData advanced; under code 0 this
            // excludes the inline body, which RxStateGetBody reads next.
            rxLength -= rxHeaderLength;

            return StatusCode.StatusCodeSuccess;

        }

        /// <summary>
        /// Adds a new array holding length bytes of buffer from offset, so later changes to the
        /// source do not reach the caller; a null source adds nothing.
        /// </summary>
        private void AppendTxBuffer(IList<byte[]> buffers, byte[] buffer, int offset, int length)
        {
            if (null == buffer)
            {
                return;
            }

            byte[] appendedBuffer = new byte[length];
            Array.Copy(buffer, offset, appendedBuffer, 0, length);
            buffers.Add(appendedBuffer);
        }

        /// <summary>
        /// Creates the compressor for a type on first use and reuses it afterwards; callers pass
        /// types already checked against NumCompressionTypes.
        /// </summary>
        private ICompressor GetCompressor(CompressionType compressionType)
        {
            ICompressor compressor = compressors[(int)compressionType];
            if (null != compressor)
            {
                return compressor;
            }
            else
            {
                return CreateCompressor(compressionType);
            }
        }

        private ICompressor CreateCompressor(CompressionType compressionType)
        {
            compressors[(int)compressionType] = CompressorFactory.Instance.Create(compressionType);
            return compressors[(int)compressionType];
        }

        /// <summary>
        /// Callers close the connection on false, which this never returns.
        /// </summary>
        private bool ForwardMessage()
        {
            storedMessages.Add(rxMessage);
            rxMessage = null;
            return true;
        }

        /// <summary>
        /// Two-byte compression block header sent big-endian, so its top two bits land at bits 6-7
        /// of the first byte, where StartBitmap.Start reads them.
        /// </summary>
        private class CompressionLayerStartBitmap // uint16
        {
            public const byte StartValue = 3;

            // bits from least sig to most sig
            public static readonly BitField BodyLength = new BitField(0, 12);          // least sig 12
            /// <summary>
            /// Bits 12-13, room for four type values.
            /// </summary>
            public static readonly BitField CompressionType = new BitField(BodyLength.OffsetPlusLength, 2);  // next 2
            public static readonly BitField Start = new BitField(CompressionType.OffsetPlusLength, 2);  // last 2
        }

        private class StartBitmap
        {
            /// <summary>
            /// Shared by all three layers: the first byte's top two bits give 1 for link layer, 2
            /// for message layer and 3 for compression block; ValidateStart and
            /// ValidateCompressedHeader reject 0.
            /// </summary>
            public static readonly BitField Start = new BitField(6, 2);       // most sig 2 bits
        }

        private class LinkLayerStartBitmap : StartBitmap
        {
            public const byte StartValue = 1;

            // bits from least sig to most sig
            public static readonly BitField BodyLength = new BitField(0, 4);  // least sig
            /// <summary>
            /// Bits 4-5; both validators accept only 0.
            /// </summary>
            public static readonly BitField Version = new BitField(BodyLength.Offset + BodyLength.Length, 2);  // next 2
        }

        private class MessageLayerStartBitmap : StartBitmap
        {
            public const byte StartValue = 2;

            /// <summary>
            /// Bits 0-5: the bytes after the start byte, at most 63.
            /// </summary>
            public static readonly BitField Length = new BitField(0, 6);         // least sig 6 bits
        }

        /// <summary>
        /// Header bitmap bits from low: body-length code in 0-1, status in 2, subject in 3, address
        /// bitmap in 4 (0x10), message type in 5, request id in 6 (0x40), version in 7.
        /// </summary>
        private class HeaderBitmap
        {
            public const byte BodyLength0Bytes = 0;
            public const byte BodyLength1Bytes = 1;
            public const byte BodyLength2Bytes = 2;
            public const byte BodyLength4Bytes = 3;

            // bits from least sig to most sig			   
            public static readonly BitField BodyLength = new BitField(0, 2);  // least sig
            public static readonly BitField StatusCodePresent = new BitField(BodyLength.OffsetPlusLength, 1); // M5 prtcl ver
            public static readonly BitField SubjectPresent = new BitField(StatusCodePresent.OffsetPlusLength, 1); // M6 prtcl ver
            public static readonly BitField SourceDestinationBitmapPresent = new BitField(SubjectPresent.OffsetPlusLength, 1);
            // M3 protocol version
            public static readonly BitField MessageTypePresent = new BitField(SourceDestinationBitmapPresent.OffsetPlusLength, 1); //M2 protocol version
            public static readonly BitField RequestIdPresent = new BitField(MessageTypePresent.OffsetPlusLength, 1); // M2 protocol version
            public static readonly BitField Version = new BitField(RequestIdPresent.OffsetPlusLength, 1);  // last bit
        }

        /// <summary>
        /// Type byte that follows a link-layer start byte.
        /// </summary>
        private enum LinkLayerType : byte
        {
            LinkLayerTypeHeartbeat = 0x00,
            LinkLayerTypeSetNagle = 0x01
        }

        /// <summary>
        /// Address fields start at 0xFFFF, so the first message carries them unless an id equals
        /// 0xFFFF; the type starts at 0 on both ends.
        /// </summary>
        private class CachedHeaderFields
        {
            internal ushort type;
            internal ushort responseEndPointId = 0xFFFF;
            internal ushort responsePortId = 0xFFFF;
            internal ushort sourceEndPointId = 0xFFFF;
            internal ushort sourcePortId = 0xFFFF;
            internal ushort destinationEndPointId = 0xFFFF;
            internal ushort destinationPortId = 0xFFFF;

            internal CachedHeaderFields()
            {
                Clear();
            }

            /// <summary>
            /// Resets only the type; the address fields keep their values.
            /// </summary>
            void Clear()
            {
                type = 0;
            }
        }
    }
}
