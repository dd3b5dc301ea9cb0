/*
 * Keeps a byte payload with a 32-bit checksum, in up to two forms: raw and compressed. Four
 * fields, crc, data, size and sizeWhenDecompressed, describe whichever form is current, and that
 * form is what gets serialized. Data enters through the constructor, FromString or
 * deserialization, and each path ends in the private five-argument Set. Set copies the bytes into
 * a growable buffer and marks the other form stale. The other form is rebuilt only when needed, by
 * Compress or Decompress. On the wire the field is a little-endian 4-byte body length, a 4-byte
 * checksum, a 4-byte decompressed size (0 means the bytes are raw), then the bytes.
 */
using System;
using System.Text;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Compressors;

namespace BriroVio.Middleware.FieldTypes {
/// <summary>
/// Equality, ordering and hashing look only at the initialized state and the checksum of the
/// current form. The same content held raw in one instance and compressed in another therefore
/// compares unequal, because their crc values differ.
/// </summary>
public class CrcBlob : BaseFieldType, IComparable<CrcBlob>, IComparable, IEquatable<CrcBlob>
{
    public const FieldTypeEnum FieldType = FieldTypeEnum.FieldTypeCrcBlob;

    public override FieldTypeEnum Type {
        get {
            return FieldTypeEnum.FieldTypeCrcBlob;
        }
    }

    /// <summary>
    /// Each instance owns its own compressor. Assign does not copy this field, so a copy keeps its
    /// own compressor.
    /// </summary>
    private ICompressor compressor = new ZlibCompressor();

    public CrcBlob()
    {
    }

    /// <summary>
    /// Builds a deep copy of another CrcBlob through Assign. Assign throws a mismatch status if the
    /// argument is any other field type.
    /// </summary>
    public CrcBlob(IFieldType fieldType) : this()
    {
        Assign(fieldType);
    }

    /// <summary>
    /// Takes the first size bytes of data as raw content. Set checksums them and may then switch
    /// the current form to compressed. The allocation counters are zeroed so that the first Set
    /// allocates fresh buffers.
    /// </summary>
    public CrcBlob(byte[] data, int size)
    {
        allocatedSizeCompressed     = 0;
        allocatedSizeDecompressed   = 0;

        Set(data, size);
    }

    /// <summary>
    /// The checksum is at most 0xffffffff, so the cast can wrap to a negative int. Equal blobs
    /// still hash equally, because Equals also compares only crc.
    /// </summary>
    public override int GetHashCode()
    {
        return (int)crc;
    }

    public override bool Equals(object o)
    {
        if (o == null) return false;
        if (o.GetType() != GetType()) return false;

        // The exact-type check keeps a subclass instance from comparing equal to a base instance.
        return CompareTo((CrcBlob)o) == 0;
    }

    public bool Equals(CrcBlob other)
    {
        if (Object.ReferenceEquals(other, null)) return false;
        return CompareTo(other) == 0;
    }

    /// <summary>
    /// Two null references are equal, and a null left side against a non-null right side is
    /// unequal. A non-null left side with a null right side reaches Equals(CrcBlob), which returns
    /// false.
    /// </summary>
    public static bool operator == (CrcBlob lhs, CrcBlob rhs)
    {
        if (Object.ReferenceEquals(lhs, null) && Object.ReferenceEquals(rhs, null))     return true;
        if (Object.ReferenceEquals(lhs, null))                                          return false;

        return lhs.Equals(rhs);
    }

    public static bool operator != (CrcBlob lhs, CrcBlob rhs)
    {
        return !(lhs == rhs);
    }

    /// <summary>
    /// Returns 0 when both sides are uninitialized. When both are initialized it orders by
    /// checksum, so blobs with different bytes but the same checksum compare as 0.
    /// </summary>
    public int CompareTo(CrcBlob rhs)
    {
        // an uninitialized instance is less than any initialized instance
        if (!Initialized) {
            if (rhs.Initialized) {
                return -1;
            }
            return 0;
        } else {
            if (!rhs.Initialized) {
                return 1;
            }
        }

        if (crc != rhs.crc) {
            // Both values lie between 0 and 0xffffffff in a long, so this is an unsigned 32-bit
            // comparison. For example, 0x80000000 sorts after 0x7fffffff.
            return (crc <= rhs.crc) ? -1 : 1;
        } else {
            return 0;
        }
    }

    public int CompareTo(object obj)
    {
        return CompareTo((CrcBlob)obj);
    }
    
    /// <summary>
    /// Used only by the byte-array constructor. The data is stored raw with its computed checksum,
    /// then Compress(true, false) makes the compressed form current only if it is strictly smaller
    /// than the raw one.
    /// </summary>
    private StatusCode Set(byte[] data, int size)
    {
        Set(data, 0, CalculateCrc(data, size), size, 0);
        Compress(true, false);

        return StatusCode.StatusCodeSuccess;
    }

    /// <summary>
    /// Copies size bytes from message, starting at offset, into the raw buffer when
    /// sizeWhenDecompressed is 0, or into the compressed buffer otherwise. The copied bytes then
    /// become the current form. The crc is stored as given and is not recomputed here.
    /// </summary>
    void Set(byte[] message, int offset, long crc, int size, int sizeWhenDecompressed) {

        // A zero size would leave the blob initialized but unserializable, because Serialize
        // rejects size 0.
        if (size == 0) {
            throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
        }

        if (sizeWhenDecompressed < 0) {
            throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
        }

        // if sizeWhenDecompressed is zero then message does not contain a compression flag, so the crc corresponds
        // to this data itself
        if (sizeWhenDecompressed == 0) {
            // Growth keeps the buffer length a multiple of 4 and at least 1.5 times the old
            // allocation. Examples: from 0 with size 10, max(0,10)=10 rounds up to 12. From 12
            // with size 20, max(18,20)=20 stays 20. From 40 with size 41, max(60,41)=60.
            if (size > allocatedSizeDecompressed) {
                // there wasn't enough room to accommodate the data, so allocate 50% extra space 
                int allocatedSizeNew = ((Math.Max(allocatedSizeDecompressed + (allocatedSizeDecompressed / 2), size) - 1) / 4 + 1) * 4;
                byte[] dataNew = new byte[allocatedSizeNew];
                allocatedSizeDecompressed = allocatedSizeNew;
                dataDecompressed = dataNew;
            }
            // crcDecompressed caches the checksum of the raw bytes, so Compress(bool,bool) can
            // compare forms without recomputing it.
            crcDecompressed = crc;
            Array.Copy(message, offset, dataDecompressed, 0, size);
            sizeDecompressed = size;

            // there isn't a reasonable interface to dynamically reset the compressed buffer - yet actions that reset the compressed buffer
            // should be expected to occur frequently as the role of this cruft will remain relevant into the future
            sizeCompressed = 0;

            this.crc = crc;
            this.data = dataDecompressed;
            this.size = size;
            this.sizeWhenDecompressed = sizeWhenDecompressed;

            isInitialized = true;


        } else {
            // This branch holds the compressed form. The old contents are not kept, because
            // Array.Copy overwrites the start of the new buffer.
            if (size > allocatedSizeCompressed) {
                // there wasn't enough room to accommodate the data, so allocate 50% extra space 
                int allocatedSizeNew = ((Math.Max(allocatedSizeCompressed + (allocatedSizeCompressed / 2), size) - 1) / 4 + 1) * 4;
                byte[] dataNew = new byte[allocatedSizeNew];
                allocatedSizeCompressed = allocatedSizeNew;
                dataCompressed = dataNew;
            }
            crcCompressed = crc;
            Array.Copy(message, offset, dataCompressed, 0, size);
            sizeCompressed = size;

            // there isn't a reasonable interface to dynamically reset the uncompressed buffer - yet actions that reset the uncompressed buffer
            // should be expected to occur frequently as the role of this cruft will remain relevant into the future
            sizeDecompressed = 0;

            this.crc = crc;
            this.data = dataCompressed;
            this.size = size;
            this.sizeWhenDecompressed = sizeWhenDecompressed;
            
            isInitialized = true;
        }
        
    }
    
    /// <summary>
    /// Checks a serialized field without building an instance. It reads the length prefix, reports
    /// where the body starts and how long it is, and then steps over the body. The checksum and
    /// decompressed size inside the body are not parsed.
    /// </summary>
    public static void ValidateSerializedLengthAndBody(MessageValidator messageValidator,
        ref int    serializedBodyOffset,
        ref int    serializedBodyLength)
    {
        // a mask could be used instead of a fixed range, but right new it doesn't look like it's worth the trouble
        long serializedLength = messageValidator.ValidateUnsignedBinaryIntegralInt(5, 0xffffffff, Endian.EndianLittle);
        serializedBodyLength = (int)serializedLength;
        serializedBodyOffset = messageValidator.Offset;

        messageValidator.ValidateBytes((int)serializedLength);
    }


    /// <summary>
    /// Returns the internal raw buffer itself, after decompressing it if needed. The array may be
    /// longer than the payload, so only the first dataLength bytes are meaningful. Writes to the
    /// array change this blob's content without updating its checksum.
    /// </summary>
    public byte[] Get(ref int dataLength)
    {
        Decompress();

        dataLength = sizeDecompressed;
        return dataDecompressed;
    }

    /// <summary>
    /// Always builds the compressed form first. It then swaps it in as the current form only when
    /// the current form is raw and the caller allows compression. If the current form is already
    /// compressed, the flags have no effect.
    /// </summary>
    private void Compress(bool shouldSerializeCompressed, bool shouldForceSerializeCompressed)
    {
        Compress();

        // if uncompressedSize is defined then serialized message is compressed - this behavior may change
        if (sizeWhenDecompressed == 0) {

            // if the compressed message was smaller it should be reserialized compressed
            if ((shouldSerializeCompressed && (sizeCompressed < sizeDecompressed)) || shouldForceSerializeCompressed) {
                // Example: 100 raw bytes that compress to 40 make the current form 40 bytes with
                // sizeWhenDecompressed 100, so later serialization writes the compressed bytes.
                crc                     = crcCompressed;
                data                    = dataCompressed;
                size                    = sizeCompressed;
                sizeWhenDecompressed    = sizeDecompressed;
            } 
        } 
    }

    /// <summary>
    /// Builds the compressed form from the raw buffer, unless one is already cached (sizeCompressed
    /// nonzero). Set clears sizeCompressed whenever new raw data arrives, so a stale compressed
    /// form is never reused.
    /// </summary>
    private void Compress() 
    {
        if (!Initialized) {
            throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
        }

        if (sizeCompressed == 0) {
            // The buffer is sized from the raw length by this helper rather than from the raw
            // length itself, which leaves room for output larger than the input.
            int requiredCompressedBufferSize = CompressorHelper.MelvilixCompressGetDestinationBufferLength(sizeDecompressed);
            if (requiredCompressedBufferSize > allocatedSizeCompressed) {
                int allocatedSizeNew = ((Math.Max(allocatedSizeCompressed + (allocatedSizeCompressed / 2), requiredCompressedBufferSize) - 1) / 4 + 1) * 4;

                // there wasn't enough room to accommodate the data, so allocate 50% extra space 
                byte[] dataCompressedNew = null;
                // When a buffer already exists, its old contents are copied into the larger array
                // before compression overwrites them.
                if (allocatedSizeCompressed != 0) {
                    dataCompressedNew = new byte[allocatedSizeNew];
                    Array.Copy(dataCompressed, 0, dataCompressedNew, 0, dataCompressed.Length);
                } else {
                    dataCompressedNew = new byte[allocatedSizeNew];
                }
                allocatedSizeCompressed = allocatedSizeNew;
                dataCompressed = dataCompressedNew;
            }
            
            // The compressor writes at most allocatedSizeCompressed bytes and reports the produced
            // length through sizeCompressed.
            Compress(dataDecompressed, sizeDecompressed, dataCompressed, allocatedSizeCompressed, ref sizeCompressed);

            crcCompressed = CalculateCrc(dataCompressed, sizeCompressed);
        }
    }

    private StatusCode Compress(byte[] source, int sourceLength, byte[] target, int targetSize, ref int targetLength)
    {
        StatusCode statusCode = compressor.Compress(target, 0, targetSize, source, 0, sourceLength, ref targetLength);

        return statusCode;
    }

    /// <summary>
    /// Rebuilds the raw form from the compressed bytes when no raw form is cached (sizeDecompressed
    /// is 0). The expected length comes from sizeWhenDecompressed. A failed decompression throws a
    /// MiddlewareException carrying the compressor's status.
    /// </summary>
    private void Decompress() 
    {
        if (!Initialized) {
            throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
        }

        // Deserialization and FromString set sizeDecompressed to 0 whenever they store compressed
        // data, so the first Get or text conversion decompresses it here.
        if (sizeDecompressed == 0) {
            if (sizeWhenDecompressed > allocatedSizeDecompressed) {
                int allocatedSizeNew = ((Math.Max(allocatedSizeDecompressed + (allocatedSizeDecompressed / 2), sizeWhenDecompressed) - 1) / 4 + 1) * 4;

                // there wasn't enough room to accommodate the data, so allocate 50% extra space 
                byte[] dataDecompressedNew = null;
                if (allocatedSizeDecompressed != 0) {
                    dataDecompressedNew = new byte[allocatedSizeNew];
                    if (dataDecompressed != null) {
                        Array.Copy(dataDecompressed, 0, dataDecompressedNew, 0, dataDecompressed.Length);
                    }
                } else {
                    dataDecompressedNew = new byte[allocatedSizeNew];
                }
                allocatedSizeDecompressed = allocatedSizeNew;
                dataDecompressed = dataDecompressedNew;
            }

            // sizeDecompressed receives the length actually produced. That value, not
            // sizeWhenDecompressed, is what Get reports afterward.
            Decompress(dataCompressed, sizeCompressed, dataDecompressed, allocatedSizeDecompressed, ref sizeDecompressed);
            crcDecompressed = CalculateCrc(dataDecompressed, sizeDecompressed);
        }
    }

    /// <summary>
    /// Table-driven checksum over the first size bytes. It starts from all ones, processes each
    /// byte through the table with right shifts, and inverts the result at the end. Empty input
    /// gives (~0xffffffff) &amp; 0xffffffff = 0.
    /// </summary>
    private long CalculateCrc(byte[] data, int size) {
        long crc = 0xffffffff;

        for (int i = 0; i < size; i++) {
            // The table index is the low byte of the running value XOR the next data byte. The
            // mask after the shift keeps the long within 32 bits.
            crc = ((crc >> 8) & 0x00FFFFFF) ^ crcTable[(int)((crc ^ data[i]) & 0xFF)];
        }
        // Inverting a long sets the upper 32 bits, and the mask clears them again, so the result
        // stays between 0 and 0xffffffff.
        return (~crc) & 0xffffffff;
    }

    private void Decompress(byte[] source, int sourceLength, byte[] target, int targetSize, ref int targetLength)
    {
        StatusCode statusCode = compressor.Decompress(target, 0, targetSize, source, 0, sourceLength, ref targetLength);
        if (statusCode != StatusCode.StatusCodeSuccess) {
            throw new MiddlewareException(statusCode);
        }
    }

    /// <summary>
    /// Produces "0x" and eight hex digits of sizeWhenDecompressed, then " 0x" and the current bytes
    /// in hex. An uninitialized blob yields a fixed marker instead.
    /// </summary>
    public override string ToString()
    {
        if (!Initialized) {
            return "[NotInitialized]";
        }

        StringBuilder stringBuilder = new StringBuilder();

        stringBuilder.Append("0x");
        for (int i = 0; i < 4; i++) {
            // Each loop pass prints one byte, lowest byte first, high nibble before low nibble.
            // For example, sizeWhenDecompressed 0x1234 prints as 0x34120000, the little-endian
            // order FromString reads back.
            stringBuilder.Append(hexDigitList[(sizeWhenDecompressed >> ((i << 3) + 4)) & 0x0f]);
            stringBuilder.Append(hexDigitList[(sizeWhenDecompressed >> (i << 3)) & 0x0f]);
        }

        stringBuilder.Append(" 0x");
        // Prints the current form, so compressed bytes appear compressed. Use ToString(false) to
        // get the decoded content.
        for (int i = 0; i < size; i++) {
            stringBuilder.Append(hexDigitList[(data[i] >> 4) & 0x0f]);
            stringBuilder.Append(hexDigitList[(data[i]) & 0x0f]);
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// With false, the raw form is rebuilt if needed and decoded as UTF-8 text. Invalid UTF-8
    /// sequences come out as replacement characters rather than raising an error.
    /// </summary>
    public string ToString(bool isHexFormat)
    {
        if (!Initialized) {
            return "[NotInitialized]";
        }

        if (isHexFormat) {
            return ToString();
        } else {
            Decompress();
            return Encoding.UTF8.GetString(dataDecompressed, 0, sizeDecompressed);
        }
    }

    /// <summary>
    /// Accepts either the hex text that ToString produces or arbitrary raw bytes. If the message
    /// does not start with "0x" or "0X", the whole message is taken as raw content.
    /// </summary>
    public override void FromString(MessageValidator messageValidator)
    {
        string[]    hexFormatStringList = {"0x", "0X"};

        bool validatedHexFormatString = true;
        byte[] hexFormatStringBytes = new byte[hexFormatStringList[0].Length];
        try {
            messageValidator.ValidateBytesCopy(hexFormatStringList[0].Length, hexFormatStringBytes, 0);
        } catch (MiddlewareException) {
            // A message shorter than the prefix lands here and falls through to the raw branch,
            // which uses the whole message from offset 0.
            validatedHexFormatString = false;
        }
        string hexFormatString = Encoding.UTF8.GetString(hexFormatStringBytes, 0, hexFormatStringBytes.Length);

        if (validatedHexFormatString && (hexFormatString.StartsWith(hexFormatStringList[0]) || hexFormatString.StartsWith(hexFormatStringList[1]))) {

            // Reads the decompressed size in little-endian byte order, matching ToString. Values
            // above int.MaxValue are rejected because the size is stored as an int.
            ulong sizeWhenDecompressed = messageValidator.ValidateAsciiHexadecimalLong(Endian.EndianLittle);
            if (sizeWhenDecompressed > int.MaxValue) {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }
            // Requires exactly one byte with value 32, the ASCII space that ToString places
            // between the two hex groups.
            messageValidator.ValidateBytes(1, 32, 32);

            messageValidator.ValidateBytesCopy(hexFormatStringList[0].Length, hexFormatStringBytes, 0);
            hexFormatString = Encoding.UTF8.GetString(hexFormatStringBytes, 0, hexFormatStringBytes.Length);
            if (!(hexFormatString.StartsWith(hexFormatStringList[0]) || hexFormatString.StartsWith(hexFormatStringList[1]))) {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
            }

            if (messageValidator.IsEndOfMessage()) {
                throw new MiddlewareException(StatusCode.StatusCodeInvalidLength);
            }

            // Each remaining pair of hex characters becomes one byte, so the buffer holds half the
            // remaining length. For example, 10 characters left give 5 bytes.
            byte[] decompressedData = new byte[(messageValidator.Length - messageValidator.Offset) / 2];
            
            int offsetIndex = 0;
            // The checksum is computed over the parsed bytes. A nonzero size read above marks them
            // as compressed, and 0 marks them as raw.
            while (!messageValidator.IsEndOfMessage()) {
                ushort character = messageValidator.ValidateAsciiHexadecimalShort(Endian.EndianLittle);
                decompressedData[offsetIndex++] = (byte)character;
            }

            Set(decompressedData, 0, CalculateCrc(decompressedData, decompressedData.Length), decompressedData.Length, (int)sizeWhenDecompressed);



        } else {
           // The raw branch starts at offset 0 and covers messageValidator.Length bytes, ignoring
           // any bytes read by the failed prefix check.
           Set(messageValidator.Message, 0, CalculateCrc(messageValidator.Message, messageValidator.Length), messageValidator.Length, 0);

        }
    }

    public override string GetFromStringFormat()
    {
        return "";
    }

    /// <summary>
    /// Reads a body laid out by Serialize: the length prefix, checked against
    /// maxSerializedBodyLength, then the checksum, the decompressed size and the payload. The
    /// checksum is stored as read.
    /// </summary>
    public override void DeserializeLengthAndBody(MessageValidator messageValidator, long maxSerializedBodyLength)
    {
        long serializedBodyLength               = messageValidator.ValidateUnsignedBinaryIntegralInt(5, (uint)maxSerializedBodyLength, Endian.EndianLittle);
        // The checksum and decompressed size take 4 bytes each, so the payload is the body length
        // minus 8. For example, a body of 18 gives 10 payload bytes.
        long uncompressedLength                 = serializedBodyLength - 8;

        long crc                                = messageValidator.ValidateUnsignedBinaryIntegralInt(Endian.EndianLittle);
        long sizeWhenDecompressed               = messageValidator.ValidateUnsignedBinaryIntegralInt(Endian.EndianLittle);
        // ValidateBytes advances past the payload and returns where it starts. Set copies from
        // that position, so the instance keeps no reference to the message buffer.
        int offset                              = messageValidator.ValidateBytes((int)uncompressedLength);

        Set(messageValidator.Message, offset, crc, (int)uncompressedLength, (int)sizeWhenDecompressed);
    }

    public override void DeserializeLengthAndBody(MessageValidator messageValidator)
    {
        DeserializeLengthAndBody(messageValidator, MaxSerializedBodyLengthUndefined);
    }
    
    /// <summary>
    /// Reads the same layout as DeserializeLengthAndBody, with identical steps.
    /// </summary>
    public override void Deserialize(MessageValidator messageValidator, long maxSerializedBodyLength)
    {
        long   serializedBodyLength       = messageValidator.ValidateUnsignedBinaryIntegralInt(5, (uint)maxSerializedBodyLength, Endian.EndianLittle);
        long   uncompressedLength         = serializedBodyLength - 8;

        long crc                          = messageValidator.ValidateUnsignedBinaryIntegralInt(Endian.EndianLittle);
        long sizeWhenDecompressed         = messageValidator.ValidateUnsignedBinaryIntegralInt(Endian.EndianLittle);
        int offset                        = messageValidator.ValidateBytes((int)uncompressedLength);

        Set(messageValidator.Message, offset, crc, (int)uncompressedLength, (int)sizeWhenDecompressed);
    }

    public override void SerializeLengthAndBody(MessageBuilder messageBuilder)
    {
        SerializeLengthAndBody(messageBuilder, MaxSerializedBodyLengthUndefined);
    }

    /// <summary>
    /// Hides the base overload so that the one-argument override can pass the undefined maximum
    /// into this class's path.
    /// </summary>
    new public void SerializeLengthAndBody(MessageBuilder messageBuilder, long maxSerializedBodyLength)
    {
        if (!Initialized) {
            throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
        }

        SerializeLengthAndBody(messageBuilder, maxSerializedBodyLength, crc, data, size, sizeWhenDecompressed);
    }

    private void SerializeLengthAndBody(MessageBuilder messageBuilder, long maxSerializedBodyLength, long crc, byte[] data, int size, int sizeWhenDecompressed)
    {
        Serialize(messageBuilder, maxSerializedBodyLength, crc, data, size, sizeWhenDecompressed);
    }

    public override void Serialize(MessageBuilder messageBuilder, long maxSerializedBodyLength)
    {
        if (!Initialized) {
            throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
        }

        Serialize(messageBuilder, maxSerializedBodyLength, crc, data, size, sizeWhenDecompressed);
    }
    
    /// <summary>
    /// Writes the current form with its checksum and decompressed size, so a reader recovers
    /// exactly what was held here, whether raw or compressed.
    /// </summary>
    private void Serialize(MessageBuilder messageBuilder, long maxSerializedBodyLength, long crc, byte[] data, int size, int sizeWhenDecompressed)
    {
        long serializedLength = GetMaxSerializedBodyLength(size);

        // Rejects a payload whose body, 8 plus size, would exceed maxSerializedBodyLength. For
        // example, 10 bytes need a body of 18.
        if ((size == 0) || (serializedLength > maxSerializedBodyLength)) {
            throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
        }
        messageBuilder.AppendUInt((uint)serializedLength, Endian.EndianLittle);
        messageBuilder.AppendUInt((uint)crc, Endian.EndianLittle);
        messageBuilder.AppendUInt((uint)sizeWhenDecompressed, Endian.EndianLittle);
        messageBuilder.AppendBytes(data, 0, size);
    }
    
    /// <summary>
    /// Copies every state field from another CrcBlob and clones its buffers, so later writes to
    /// either instance do not affect the other.
    /// </summary>
    public override void Assign(IFieldType fieldType)
    {
        // Returning early on self-assignment matters because the copy below replaces this
        // instance's own arrays.
        if (Object.ReferenceEquals(fieldType, this)) {
            return;
        }

        if (GetType() != fieldType.GetType()) {
            throw new MiddlewareException(StatusCode.StatusCodeMismatch);
        }

        CrcBlob crcBlob = (CrcBlob)fieldType;

        isInitialized                   = crcBlob.isInitialized;
        crc                             = crcBlob.crc;
        crcDecompressed                 = crcBlob.crcDecompressed;
        crcCompressed                   = crcBlob.crcCompressed;
        size                            = crcBlob.size;
        sizeCompressed                  = crcBlob.sizeCompressed;
        sizeWhenDecompressed            = crcBlob.sizeWhenDecompressed;
        allocatedSizeCompressed         = crcBlob.allocatedSizeCompressed;
        allocatedSizeDecompressed       = crcBlob.allocatedSizeDecompressed;
        sizeDecompressed                = crcBlob.sizeDecompressed;
        
        // A null source buffer leaves this instance's buffer unchanged. The copied size and
        // allocation counters still describe the source.
        if (crcBlob.data != null) {
            data                            = new byte[crcBlob.data.Length];
            Array.Copy(crcBlob.data, 0, data, 0, crcBlob.data.Length);
        }
        if (crcBlob.dataDecompressed != null) {
            dataDecompressed                = new byte[crcBlob.dataDecompressed.Length];
            Array.Copy(crcBlob.dataDecompressed, 0, dataDecompressed, 0, crcBlob.dataDecompressed.Length);
        }
        if (crcBlob.dataCompressed != null) {
            dataCompressed                  = new byte[crcBlob.dataCompressed.Length];
            Array.Copy(crcBlob.dataCompressed, 0, dataCompressed, 0, crcBlob.dataCompressed.Length);
        }
    }

    /// <summary>
    /// Total length including the 4-byte length prefix. For example, a 10-byte payload gives 4 + 8
    /// + 10 = 22. An uninitialized blob reports 0.
    /// </summary>
    public override long GetSerializedLength()
    {
        if (!Initialized) {
            return 0;
        }
        return GetMaxSerializedLength(size);
    }

    public long GetMaxSerializedLength(long size)
    {
        return 4 + GetMaxSerializedBodyLength(size);
    }

    /// <summary>
    /// The body is the 4-byte checksum plus the 4-byte decompressed size plus the payload.
    /// </summary>
    public long GetMaxSerializedBodyLength(long size)
    {
        return 8 + size; // sizeof(CRC) + sizeof(size)
    }
    
    /// <summary>
    /// Lookup table with one 32-bit entry for each byte value, indexed in CalculateCrc.
    /// </summary>
    private static long[] crcTable = {        0x00000000L, 0x77073096L, 0xee0e612cL, 0x990951baL, 0x076dc419L, 0x706af48fL, 0xe963a535L, 0x9e6495a3L,
        0x0edb8832L, 0x79dcb8a4L, 0xe0d5e91eL, 0x97d2d988L, 0x09b64c2bL, 0x7eb17cbdL, 0xe7b82d07L, 0x90bf1d91L,
        0x1db71064L, 0x6ab020f2L, 0xf3b97148L, 0x84be41deL, 0x1adad47dL, 0x6ddde4ebL, 0xf4d4b551L, 0x83d385c7L,
        0x136c9856L, 0x646ba8c0L, 0xfd62f97aL, 0x8a65c9ecL, 0x14015c4fL, 0x63066cd9L, 0xfa0f3d63L, 0x8d080df5L,
        0x3b6e20c8L, 0x4c69105eL, 0xd56041e4L, 0xa2677172L, 0x3c03e4d1L, 0x4b04d447L, 0xd20d85fdL, 0xa50ab56bL,
        0x35b5a8faL, 0x42b2986cL, 0xdbbbc9d6L, 0xacbcf940L, 0x32d86ce3L, 0x45df5c75L, 0xdcd60dcfL, 0xabd13d59L,
        0x26d930acL, 0x51de003aL, 0xc8d75180L, 0xbfd06116L, 0x21b4f4b5L, 0x56b3c423L, 0xcfba9599L, 0xb8bda50fL,
        0x2802b89eL, 0x5f058808L, 0xc60cd9b2L, 0xb10be924L, 0x2f6f7c87L, 0x58684c11L, 0xc1611dabL, 0xb6662d3dL,
        0x76dc4190L, 0x01db7106L, 0x98d220bcL, 0xefd5102aL, 0x71b18589L, 0x06b6b51fL, 0x9fbfe4a5L, 0xe8b8d433L,
        0x7807c9a2L, 0x0f00f934L, 0x9609a88eL, 0xe10e9818L, 0x7f6a0dbbL, 0x086d3d2dL, 0x91646c97L, 0xe6635c01L,
        0x6b6b51f4L, 0x1c6c6162L, 0x856530d8L, 0xf262004eL, 0x6c0695edL, 0x1b01a57bL, 0x8208f4c1L, 0xf50fc457L,
        0x65b0d9c6L, 0x12b7e950L, 0x8bbeb8eaL, 0xfcb9887cL, 0x62dd1ddfL, 0x15da2d49L, 0x8cd37cf3L, 0xfbd44c65L,
        0x4db26158L, 0x3ab551ceL, 0xa3bc0074L, 0xd4bb30e2L, 0x4adfa541L, 0x3dd895d7L, 0xa4d1c46dL, 0xd3d6f4fbL,
        0x4369e96aL, 0x346ed9fcL, 0xad678846L, 0xda60b8d0L, 0x44042d73L, 0x33031de5L, 0xaa0a4c5fL, 0xdd0d7cc9L,
        0x5005713cL, 0x270241aaL, 0xbe0b1010L, 0xc90c2086L, 0x5768b525L, 0x206f85b3L, 0xb966d409L, 0xce61e49fL,
        0x5edef90eL, 0x29d9c998L, 0xb0d09822L, 0xc7d7a8b4L, 0x59b33d17L, 0x2eb40d81L, 0xb7bd5c3bL, 0xc0ba6cadL,
        0xedb88320L, 0x9abfb3b6L, 0x03b6e20cL, 0x74b1d29aL, 0xead54739L, 0x9dd277afL, 0x04db2615L, 0x73dc1683L,
        0xe3630b12L, 0x94643b84L, 0x0d6d6a3eL, 0x7a6a5aa8L, 0xe40ecf0bL, 0x9309ff9dL, 0x0a00ae27L, 0x7d079eb1L,
        0xf00f9344L, 0x8708a3d2L, 0x1e01f268L, 0x6906c2feL, 0xf762575dL, 0x806567cbL, 0x196c3671L, 0x6e6b06e7L,
        0xfed41b76L, 0x89d32be0L, 0x10da7a5aL, 0x67dd4accL, 0xf9b9df6fL, 0x8ebeeff9L, 0x17b7be43L, 0x60b08ed5L,
        0xd6d6a3e8L, 0xa1d1937eL, 0x38d8c2c4L, 0x4fdff252L, 0xd1bb67f1L, 0xa6bc5767L, 0x3fb506ddL, 0x48b2364bL,
        0xd80d2bdaL, 0xaf0a1b4cL, 0x36034af6L, 0x41047a60L, 0xdf60efc3L, 0xa867df55L, 0x316e8eefL, 0x4669be79L,
        0xcb61b38cL, 0xbc66831aL, 0x256fd2a0L, 0x5268e236L, 0xcc0c7795L, 0xbb0b4703L, 0x220216b9L, 0x5505262fL,
        0xc5ba3bbeL, 0xb2bd0b28L, 0x2bb45a92L, 0x5cb36a04L, 0xc2d7ffa7L, 0xb5d0cf31L, 0x2cd99e8bL, 0x5bdeae1dL,
        0x9b64c2b0L, 0xec63f226L, 0x756aa39cL, 0x026d930aL, 0x9c0906a9L, 0xeb0e363fL, 0x72076785L, 0x05005713L,
        0x95bf4a82L, 0xe2b87a14L, 0x7bb12baeL, 0x0cb61b38L, 0x92d28e9bL, 0xe5d5be0dL, 0x7cdcefb7L, 0x0bdbdf21L,
        0x86d3d2d4L, 0xf1d4e242L, 0x68ddb3f8L, 0x1fda836eL, 0x81be16cdL, 0xf6b9265bL, 0x6fb077e1L, 0x18b74777L,
        0x88085ae6L, 0xff0f6a70L, 0x66063bcaL, 0x11010b5cL, 0x8f659effL, 0xf862ae69L, 0x616bffd3L, 0x166ccf45L,
        0xa00ae278L, 0xd70dd2eeL, 0x4e048354L, 0x3903b3c2L, 0xa7672661L, 0xd06016f7L, 0x4969474dL, 0x3e6e77dbL,
        0xaed16a4aL, 0xd9d65adcL, 0x40df0b66L, 0x37d83bf0L, 0xa9bcae53L, 0xdebb9ec5L, 0x47b2cf7fL, 0x30b5ffe9L,
        0xbdbdf21cL, 0xcabac28aL, 0x53b39330L, 0x24b4a3a6L, 0xbad03605L, 0xcdd70693L, 0x54de5729L, 0x23d967bfL,
        0xb3667a2eL, 0xc4614ab8L, 0x5d681b02L, 0x2a6f2b94L, 0xb40bbe37L, 0xc30c8ea1L, 0x5a05df1bL, 0x2d02ef8dL};

    private static readonly char[] hexDigitList = {'0', '1', '2', '3', '4', '5', '6', '7',
                                                   '8', '9', 'a', 'b', 'c', 'd', 'e', 'f'};

    /// <summary>
    /// crc, size, data and sizeWhenDecompressed describe the current serialized form, and data
    /// points at either dataDecompressed or dataCompressed. The Compressed and Decompressed fields
    /// cache each form with its own checksum and length. A length of 0 marks that form as not yet
    /// built.
    /// </summary>
    private long        crc;
    private long        crcDecompressed;
    private long        crcCompressed;
    private int         size;
    private int         sizeCompressed;
    private int         sizeWhenDecompressed;
    private int         allocatedSizeCompressed;
    private int         allocatedSizeDecompressed;
    private int         sizeDecompressed;
    /// <summary>
    /// The allocatedSize fields track each buffer's length so that Set, Compress and Decompress can
    /// decide when to grow it.
    /// </summary>
    private byte[]      data;
    private byte[]      dataDecompressed;
    private byte[]      dataCompressed;
};}
