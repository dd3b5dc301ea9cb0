/*
 * Holds a binary value stored either raw or compressed, and converts it to and from a
 * length-prefixed binary wire form and a two-group hex text form. Set is where incoming bytes
 * enter the buffers: a decompressed length of zero marks the bytes as raw, and any other value
 * marks them as compressed data that expands to that length. Building from a byte array stores the
 * raw bytes, compresses them, and switches to the compressed copy only if it is shorter. The
 * fields data and size describe the representation that is serialized, compared and printed.
 * Decompress rebuilds the raw bytes on demand for Get and for text output.
 */
using BriroVio.Middleware.Misc;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Compressors;
using System;
using global::System.Text;
using Math = global::System.Math;

namespace BriroVio.Middleware.FieldTypes
{
	/// <summary>
	/// Binary large object.
	/// </summary>
 	public class Blob : BaseFieldType , IComparable<Blob> , IComparable , IEquatable<Blob>
	{
		#region Public methods
		public const FieldTypeEnum FieldType = FieldTypeEnum.FieldTypeBlob;

		/// <value> Returns the field type enum. </value>
		override public FieldTypeEnum Type
		{
			get
			{
				return FieldTypeEnum.FieldTypeBlob;
			}
		}

		public Blob()
		{
		}
		
		/// <summary>
		/// Copies another Blob's full state through Assign; any other runtime type makes Assign
		/// throw Mismatch.
		/// </summary>
		public Blob(IFieldType fieldType) : this()
		{
			Assign(fieldType);
		}

		/// <summary>
		/// Stores size bytes from the start of data as raw bytes, then compresses them. A size of
		/// zero makes Set throw InvalidParameter.
		/// </summary>
		public Blob(byte[] data, int size)
		{
			allocatedSizeCompressed = 0;
			allocatedSizeDecompressed = 0;
			Set(data, size);
		}

		/// <summary>
		/// Uses the stored byte count as the hash; every uninitialized blob hashes to 0.
		/// </summary>
		public override int GetHashCode()
		{
			if (Initialized)
			{
				return size;
			}
		   	return 0;
		}

		/// <summary>
		/// Requires exactly the same runtime type, so an instance of a derived type never equals a
		/// plain Blob; content equality comes from CompareTo.
		/// </summary>
		public override bool Equals(object o)
		{
			if (o == null)
			{
				return false;
			}
	        
			if (o.GetType() != GetType())
			{
				return false;
			}
	        
			return CompareTo((Blob)o) == 0;
		}

		public bool Equals(Blob other)
		{
			if (global::System.Object.ReferenceEquals(other, null))
			{
				return false;
			}

			return CompareTo(other) == 0;
		}

		/// <summary>
		/// Two null references are equal, and a null left side is unequal to any instance;
		/// otherwise Equals handles a null right side.
		/// </summary>
		public static bool operator ==(Blob lhs, Blob rhs)
		{
			if (global::System.Object.ReferenceEquals(lhs, null) && global::System.Object.ReferenceEquals(rhs, null))
			{
				return true;
			}

			if (global::System.Object.ReferenceEquals(lhs, null))
			{
				return false;
			}

			return lhs.Equals(rhs);
		}

		public static bool operator !=(Blob lhs, Blob rhs)
		{
			return !(lhs == rhs);
		}

		/// <summary>
		/// Uninitialized blobs sort before initialized ones and equal each other.
		/// </summary>
		public int CompareTo(Blob rhs)
		{
			if (!Initialized)
			{
				return rhs.Initialized ? -1 : 0;
			}

			if (!rhs.Initialized)
			{
				return 1;
			}
			
			// When exactly one side has a nonzero decompressed length, that compressed side sorts
			// higher, e.g. 1000 against 0 returns 1. Otherwise the stored bytes are compared, so
			// two compressed blobs are ordered by their compressed bytes, not by their original
			// content.
			if ((sizeWhenDecompressed == 0) != (rhs.sizeWhenDecompressed == 0))
			{
				return sizeWhenDecompressed > rhs.sizeWhenDecompressed ? 1 : -1;
			}
			
			return ByteUtils.Compare(data, size, rhs.data, rhs.size);
		}

		/// <summary>
		/// An argument of another type makes the cast throw InvalidCastException.
		/// </summary>
		public int CompareTo(Object obj)
		{
			return CompareTo((Blob)obj);
		}

		/// <summary>
		/// Reads the 32-bit little-endian length with 5 and UInt32.MaxValue as the validator's
		/// bounds. It reports where the body starts and how long it is, then moves the validator
		/// past the body without decoding it. DeserializeBody later reads that body: 4 bytes of
		/// decompressed length followed by the payload.
		/// </summary>
		public static void ValidateSerializedLengthAndBody(MessageValidator messageValidator, 
														   ref Int32 serializedBodyOffset,
														   ref Int32 serializedBodyLength)
		{
			UInt32 serializedLength = messageValidator.ValidateUnsignedBinaryIntegralInt(5,
																					                         UInt32.MaxValue, 
																					                         Endian.EndianLittle);

			serializedBodyLength = (Int32)serializedLength;
			serializedBodyOffset = messageValidator.Offset;

			messageValidator.ValidateBytes((Int32)serializedLength);
		}

	    /// <summary>
	    /// Lowercase hex digits indexed by nibble value.
	    /// </summary>
	    private static char[] hexDigitList = { '0', '1', '2', '3', '4', '5', '6', '7', '8',
										    '9', 'a', 'b', 'c', 'd', 'e', 'f'};

		/// <summary>
		/// Prints the decompressed length as four bytes, least significant first, then the stored
		/// bytes unchanged. A raw blob {0xAB, 0x01} gives "0x00000000 0xab01"; a compressed blob
		/// with original length 0x1234 starts "0x34120000".
		/// </summary>
		public override string ToString()
		{
			if (!Initialized)
			{
				return "[NotInitialized]";
			}

			StringBuilder stringBuilder = new StringBuilder();

			stringBuilder.Append("0x");

            for (Int32 i = 0; i < 4; ++i)
            {
                // The high nibble comes before the low nibble within each byte, so each byte reads
                // in normal hex order while the bytes run from low to high.
                stringBuilder.Append(hexDigitList[(sizeWhenDecompressed >> (i * 8 + 4)) & 0x0f]);
                stringBuilder.Append(hexDigitList[(sizeWhenDecompressed >> (i * 8)) & 0x0f]);
            }

			stringBuilder.Append(" 0x");

            for (Int32 i = 0; i < size; ++i)
            {
                stringBuilder.Append(hexDigitList[(data[i] >> 4) & 0x0f]);
                stringBuilder.Append(hexDigitList[(data[i]) & 0x0f]);
            }

			return stringBuilder.ToString();
		}

		/// <summary>
		/// When isHexFormat is false, the raw form is produced if needed and its first
		/// sizeDecompressed bytes are decoded as UTF-8; the buffer can be longer than that because
		/// allocations are rounded up.
		/// </summary>
		public string ToString(Boolean isHexFormat)
		{
			if (!Initialized)
			{
				return "[NotInitialized]";
			}

			if (isHexFormat)
			{
				return ToString();
			}

			Decompress();

			return Encoding.UTF8.GetString(dataDecompressed, 0, sizeDecompressed);
		}

		/// <summary>
		/// Parses the ToString hex form when the text starts with 0x or 0X. Otherwise, or when two
		/// bytes cannot be read, the whole message is stored as raw bytes.
		/// </summary>
		public override void FromString(MessageValidator messageValidator)
		{
            String[] acceptableFormat = { "0x", "0X" };

			Boolean isAcceptableFormat = true;

			Byte[] beginningOfMessage = new byte[acceptableFormat[0].Length];

			// A message too short for the prefix makes the copy throw, which only selects the raw
			// fallback below.
			try
			{
				messageValidator.ValidateBytesCopy(acceptableFormat[0].Length, beginningOfMessage, 0);
			}
			catch (MiddlewareException)
			{
				// Not an Error. This is part of Algorithm.
				isAcceptableFormat = false;
			}

			String beginningOfMessageString = Encoding.UTF8.GetString(beginningOfMessage, 0, beginningOfMessage.Length);

			if (isAcceptableFormat)
			{
				if ((beginningOfMessageString.StartsWith(acceptableFormat[0])) || 
					(beginningOfMessageString.StartsWith(acceptableFormat[1])))
				{
					// The first hex group is passed to Set unchanged, so 00000000 marks a raw
					// payload and any other value marks a compressed one.
					Int64 sizeWhenDecompressed = (Int64)messageValidator.ValidateAsciiHexadecimalLong(Endian.EndianLittle);

					// Validate a space.
					messageValidator.ValidateBytes(1, 32, 32);

					messageValidator.ValidateBytesCopy(acceptableFormat[0].Length, beginningOfMessage, 0);

					beginningOfMessageString = Encoding.UTF8.GetString(beginningOfMessage, 0, beginningOfMessage.Length);

					// Validate 0x
					if ((!beginningOfMessageString.StartsWith(acceptableFormat[0])) && 
						(!beginningOfMessageString.StartsWith(acceptableFormat[1])))
					{
						throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
					}

					if (messageValidator.IsEndOfMessage())
					{
						throw new MiddlewareException(StatusCode.StatusCodeInvalidLength);
					}

					// Each payload byte takes two hex characters, so the buffer holds half the
					// remaining characters; 6 characters left give a 3-byte buffer filled by three
					// pair reads.
					Byte[] data = new byte[(messageValidator.Length - messageValidator.Offset) / 2];

					Int32 index = 0;
					while (!messageValidator.IsEndOfMessage())
					{
						UInt16 value = messageValidator.ValidateAsciiHexadecimalShort(Endian.EndianLittle);
						data[index++] = (byte)value;
					}

					// Stores the parsed bytes as given; no compression is attempted here, unlike
					// in the byte-array constructor.
					Set(data, 0, data.Length, (int)sizeWhenDecompressed);

					return;
				}
			}

			// This fallback takes the message from index 0 up to Length, however far the prefix
			// check advanced the validator.
			Set(messageValidator.Message, 0, messageValidator.Length, 0);
		}

		public override string GetFromStringFormat()
		{
			return "";
		}

		/// <summary>
		/// Reads the layout Serialize writes: a 32-bit length bounded by 5 and
		/// maxSerializedBodyLength, then the 32-bit decompressed length, then the length minus 4
		/// payload bytes. The local sizeWhenDecompressed holds the payload count and the local size
		/// holds the decoded decompressed length. Set receives them in its own order, so a length
		/// of 14 with a decompressed length of 0 stores 10 raw bytes.
		/// </summary>
		override public void DeserializeLengthAndBody(MessageValidator messageValidator,
											Int64 maxSerializedBodyLength)
		{
			UInt32 serializedLength = messageValidator.ValidateUnsignedBinaryIntegralInt(5,
				(UInt32)maxSerializedBodyLength, Endian.EndianLittle);

			Int64 sizeWhenDecompressed = serializedLength - 4;

			UInt32 size = messageValidator.ValidateUnsignedBinaryIntegralInt(Endian.EndianLittle);

			Int32 offset = messageValidator.ValidateBytes((Int32)sizeWhenDecompressed);
			
			Set(messageValidator.Message, offset, (Int32)sizeWhenDecompressed, (Int32)size);
		}

		/// <summary>
		/// Returns the internal buffer itself, not a copy, producing the raw form first if only the
		/// compressed form exists. dataLength receives the valid byte count, which can be smaller
		/// than the array. It throws NotInitialized before any Set.
		/// </summary>
		public byte[] Get(ref Int32 dataLength)
		{
			Decompress();

			dataLength = sizeDecompressed;

			return dataDecompressed;
		}
		#endregion

		#region ProtectedAndPrivateMethods
		/// <summary>
		/// Does work only when sizeDecompressed is 0, which Set leaves after receiving compressed
		/// data; a blob set from raw bytes already has its raw form.
		/// </summary>
		private void Decompress()
		{
			if (!Initialized)
			{
				throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
			}

			if (sizeDecompressed == 0)
			{
				if (sizeWhenDecompressed > allocatedSizeDecompressed)
				{
					// Slightly grow buffer for 4 byte alignment (for strings).
					Int32 newAllocatedSize = 4 * ((Math.Max(allocatedSizeDecompressed + allocatedSizeDecompressed / 2, sizeWhenDecompressed) - 1) / 4 + 1);

					byte[] newBuffer = null;

					if (allocatedSizeDecompressed != 0)
					{
						newBuffer = new byte[newAllocatedSize];
						if (dataDecompressed != null)
						{
							Array.Copy(dataDecompressed, 0, newBuffer, 0, dataDecompressed.Length);
						}
					}
					else
					{
						newBuffer = new byte[newAllocatedSize];
					}

					allocatedSizeDecompressed = newAllocatedSize;
					dataDecompressed = newBuffer;
				}

				// The whole allocation is offered as capacity, and the compressor writes the
				// produced byte count into sizeDecompressed.
				Decompress(dataCompressed,
					sizeCompressed,
					dataDecompressed,
					allocatedSizeDecompressed,
					ref sizeDecompressed);
			}
		}

		/// <summary>
		/// Any status other than success becomes a MiddlewareException carrying that status.
		/// </summary>
		private void Decompress(Byte[] source,
								Int32 sourceLength,
								Byte[] target,
								Int32 targetSize,
								ref Int32 targetLength)
		{
			StatusCode result = compressor.Decompress(target,
													  0,
													  targetSize,
													  source,
													  0,
													  sourceLength,
													  ref targetLength);

			if (result != StatusCode.StatusCodeSuccess)
			{
				throw new MiddlewareException(result);
			}
		}

		/// <summary>
		/// Copies size bytes from message at offset into the buffer chosen by sizeWhenDecompressed.
		/// A value of 0 fills dataDecompressed and clears sizeCompressed so the next Compress
		/// recomputes; a nonzero value fills dataCompressed and clears sizeDecompressed so the next
		/// Decompress recomputes. A size of zero throws before anything changes.
		/// </summary>
		void Set(Byte[] message, Int32 offset, Int32 size, Int32 sizeWhenDecompressed)
		{
			if (size == 0)
			{
				throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
			}

			// No compression.
			if (sizeWhenDecompressed == 0)
			{
				// Slightly grow buffer for 4 byte alignment (for strings).
				if (size > allocatedSizeDecompressed)
				{
					// No old contents are carried over because the copy below overwrites the
					// buffer.
					Int32 newAllocatedSize = 4 * ((Math.Max(allocatedSizeDecompressed + allocatedSizeDecompressed / 2, size) - 1) / 4 + 1);

					byte[] newBuffer = new byte[newAllocatedSize];

					allocatedSizeDecompressed = newAllocatedSize;
					dataDecompressed = newBuffer;
				}

				Array.Copy(message, offset, dataDecompressed, 0, size);

				sizeDecompressed = size;
				sizeCompressed = 0;

				// data refers to the same buffer instead of a copy of it.
				data = dataDecompressed;
				this.size	  = size;
				this.sizeWhenDecompressed = sizeWhenDecompressed;

				isInitialized = true;

				return;
			}


			// Slightly grow buffer for 4 byte alignment (for strings).
			if (size > allocatedSizeCompressed)
			{
				Int32 newAllocatedSize = 4 * ((Math.Max(allocatedSizeCompressed + allocatedSizeCompressed / 2, size) - 1) / 4 + 1);

				byte[] newBuffer = new byte[newAllocatedSize];

				allocatedSizeCompressed = newAllocatedSize;
				dataCompressed = newBuffer;
			}

			Array.Copy(message, offset, dataCompressed, 0, size);

			sizeCompressed = size;
			sizeDecompressed = 0;

			data = dataCompressed;
			this.size = size;
			this.sizeWhenDecompressed = sizeWhenDecompressed;

			isInitialized = true;
		}

		/// <summary>
		/// Stores the bytes raw, then compresses them. If 1000 raw bytes compress to 200, the blob
		/// ends with size 200 and sizeWhenDecompressed 1000, while dataDecompressed keeps the
		/// original so Decompress does nothing.
		/// </summary>
		void Set(Byte[] data, Int32 size)
		{
			Set(data, 0, size, 0);

			Compress(true, false);
		}

		/// <summary>
		/// Makes sure a compressed copy exists. If the blob is currently raw, it switches to that
		/// copy when shouldSerializeCompressed is set and the copy is strictly shorter, or whenever
		/// shouldForceSerializeCompressed is set.
		/// </summary>
		void Compress(Boolean shouldSerializeCompressed,
                      Boolean shouldForceSerializeCompressed)
		{
			Compress();

			// No compression.
			if (sizeWhenDecompressed == 0)
			{
				if ((shouldSerializeCompressed && (sizeCompressed < sizeDecompressed)) ||  
					shouldForceSerializeCompressed)
				{
					data = dataCompressed;
					this.size = sizeCompressed;
					this.sizeWhenDecompressed = sizeDecompressed;
				}
			}
		}

		/// <summary>
		/// Runs only when sizeCompressed is 0. It sizes the buffer from the helper's destination
		/// length for sizeDecompressed bytes and reads from dataDecompressed.
		/// </summary>
		void Compress()
		{
			if (!Initialized)
			{
				throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
			}

			if (sizeCompressed == 0)
			{
				Int32 bufferLength = CompressorHelper.MelvilixCompressGetDestinationBufferLength(sizeDecompressed);

				if (bufferLength > allocatedSizeCompressed)
				{
					// Slightly grow buffer for 4 byte alignment (for strings).
					Int32 newAllocatedSize = 4 * ((Math.Max(allocatedSizeCompressed + allocatedSizeCompressed / 2, bufferLength) - 1) / 4 + 1);

					byte[] newBuffer = null;

					if (allocatedSizeCompressed != 0)
					{
						newBuffer = new byte[newAllocatedSize];
						Array.Copy(dataCompressed, 0, newBuffer, 0, dataCompressed.Length);
					}
					else
					{
						newBuffer = new byte[newAllocatedSize];
					}

					allocatedSizeCompressed = newAllocatedSize;
					dataCompressed = newBuffer;
				}

				Compress(dataDecompressed,
					sizeDecompressed,
					dataCompressed,
					allocatedSizeCompressed,
					ref sizeCompressed);
			}
		}

		StatusCode Compress(Byte[] source,
							Int32 sourceLength,
							Byte[] target,
							Int32 targetSize,
							ref Int32 targetLength)
		{
			return compressor.Compress(target,
				0,
				targetSize,
				source,
				0,
				sourceLength,
				ref targetLength);
		}

		/// <summary>
		/// Uses MaxSerializedBodyLengthUndefined as the bound.
		/// </summary>
		override public void DeserializeLengthAndBody(MessageValidator messageValidator)
		{
			DeserializeLengthAndBody(messageValidator, MaxSerializedBodyLengthUndefined);
		}

		/// <summary>
		/// Reads the same layout as DeserializeLengthAndBody, under the given bound.
		/// </summary>
		override public void Deserialize(MessageValidator messageValidator, Int64 maxSerializedBodyLength)
		{
			UInt32 serializedLength = messageValidator.ValidateUnsignedBinaryIntegralInt(5,
				(UInt32)maxSerializedBodyLength, Endian.EndianLittle);

			Int64 sizeWhenDecompressed = serializedLength - 4;

			UInt32 size = messageValidator.ValidateUnsignedBinaryIntegralInt(Endian.EndianLittle);

			Int32 offset = messageValidator.ValidateBytes((Int32)sizeWhenDecompressed);
			
			Set(messageValidator.Message, offset, (Int32)sizeWhenDecompressed, (Int32)size);
		}

		/// <summary>
		/// Takes a body located by ValidateSerializedLengthAndBody, reads its leading 32-bit
		/// decompressed length and stores the rest. A 14-byte body at offset 100 gives 10 payload
		/// bytes starting at 104.
		/// </summary>
		public void DeserializeBody(byte[] serializedBody,
									 Int32 serializedBodyOffset,
									 Int32 serializedBodyLength)
		{
			Int32 size = 0;
			Int32 sizeWhenDecompressed = 0;
			Int32 offset = 0;

			DeserializeBody(serializedBody, serializedBodyOffset, serializedBodyLength, ref offset, ref size, ref sizeWhenDecompressed);

			Set(serializedBody, offset + serializedBodyOffset, size, sizeWhenDecompressed);
		}

		private void DeserializeBody(byte[] serializedBody,
									Int32 serializedBodyOffset,
									Int32 serializedBodyLength,
									ref Int32 offset,
									ref Int32 size,
									ref Int32 sizeWhenDecompressed)
		{
			// A body of 4 bytes or less has no payload after the decompressed-length field.
			if (serializedBodyLength <= 4)
			{
				throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
			}

			size = serializedBodyLength - 4;

			sizeWhenDecompressed = (Int32)MessageHandler.ReadLittleEndianToUInt(serializedBody, serializedBodyOffset);

			// The offset is relative to serializedBodyOffset; the caller adds the two.
			offset = 4;
		}
		
		override public void SerializeLengthAndBody(MessageBuilder messageBuilder)
		{
			SerializeLengthAndBody(messageBuilder, MaxSerializedBodyLengthUndefined);
		}

		/// <summary>
		/// Throws NotInitialized before any Set, then writes the same layout as Serialize.
		/// </summary>
		public void SerializeLengthAndBody(MessageBuilder messageBuilder, Int64 maxSerializedBodyLength)
		{
			if (!Initialized)
			{
				throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
			}

			SerializeLengthAndBody(messageBuilder, maxSerializedBodyLength, data, size, sizeWhenDecompressed);
		}

		private void SerializeLengthAndBody(MessageBuilder messageBuilder,
											Int64 maxSerializedBodyLength,
											byte[] data,
											Int32 size,
											Int32 sizeWhenDecompressed)
		{
			Serialize(messageBuilder, maxSerializedBodyLength, data, size, sizeWhenDecompressed);
		}

		override public void Serialize(MessageBuilder messageBuilder, Int64 maxSerializedBodyLength)
		{
			if (!Initialized)
			{
				throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
			}

			Serialize(messageBuilder, maxSerializedBodyLength, data, size, sizeWhenDecompressed);
		}

		/// <summary>
		/// Writes a 32-bit little-endian body length of 4 plus size, then the 32-bit decompressed
		/// length, then the stored bytes. For 10 stored bytes that is 14, the length field, and the
		/// 10 bytes: 18 bytes in all. A zero size or a body longer than maxSerializedBodyLength
		/// throws InvalidParameter before anything is appended.
		/// </summary>
		private void Serialize(MessageBuilder messageBuilder,
							   Int64 maxSerializedBodyLength,
							   byte[] data,
							   Int32 size,
							   Int32 sizeWhenDecompressed)
		{
			Int64 serializedLength = GetMaxSerializedBodyLength(size);

			if ((size == 0) || (serializedLength > maxSerializedBodyLength))
			{
				throw new MiddlewareException(StatusCode.StatusCodeInvalidParameter);
			}
			
			messageBuilder.AppendUInt((UInt32)serializedLength, Endian.EndianLittle);
			messageBuilder.AppendUInt((UInt32)sizeWhenDecompressed, Endian.EndianLittle);
			messageBuilder.AppendBytes(data, 0, size);
		}

		/// <summary>
		/// Copying onto itself returns at once, and a different runtime type throws Mismatch.
		/// Counters are copied and each non-null buffer is cloned, so data becomes its own array
		/// rather than referring to either buffer; the compressor is not copied.
		/// </summary>
		override public void Assign(IFieldType fieldType)
		{
			if (Object.ReferenceEquals(fieldType, this))
			{
				return;
			}

			if (GetType() != fieldType.GetType())
			{
				throw new MiddlewareException(StatusCode.StatusCodeMismatch);
			}

			Blob source = (Blob)fieldType;

			isInitialized = source.isInitialized;
			size = source.size;
			sizeCompressed = source.sizeCompressed;
			sizeWhenDecompressed = source.sizeWhenDecompressed;
			allocatedSizeCompressed = source.allocatedSizeCompressed;
			allocatedSizeDecompressed = source.allocatedSizeDecompressed;
			sizeDecompressed = source.sizeDecompressed;
			
			if (source.data != null)
			{
				data = new byte[source.data.Length];
				Array.Copy(source.data, 0, data, 0, source.data.Length);
			}

			if (source.dataDecompressed != null)
			{
				dataDecompressed = new byte[source.dataDecompressed.Length];
				Array.Copy(source.dataDecompressed, 0, dataDecompressed, 0, source.dataDecompressed.Length);
			}

			if (source.dataCompressed != null)
			{
				dataCompressed = new byte[source.dataCompressed.Length];
				Array.Copy(source.dataCompressed, 0, dataCompressed, 0, source.dataCompressed.Length);
			}
		}

		/// <summary>
		/// Gives the full wire size, 8 header bytes plus the stored bytes, or 0 when uninitialized.
		/// </summary>
		override public Int64 GetSerializedLength()
		{
			if (!Initialized)
			{
				return 0;
			}
			return GetMaxSerializedLength(size);
		}

		public Int64 GetMaxSerializedLength(Int64 size)
		{
			return 4 + // length
				GetMaxSerializedBodyLength(size);
		}
		
		public Int64 GetMaxSerializedBodyLength(Int64 size)
		{
			return 4 + // length when decompressed
				size;
		}
		#endregion

		/// <summary>
		/// Byte count of data, the form that is serialized, compared and printed.
		/// </summary>
		private Int32 size;
		/// <summary>
		/// Valid bytes in dataCompressed; 0 means no compressed copy yet.
		/// </summary>
		private Int32 sizeCompressed;
		/// <summary>
		/// 0 means data holds raw bytes; otherwise it is the length the compressed data expands to.
		/// </summary>
		private Int32 sizeWhenDecompressed;

		/// <summary>
		/// Lengths the buffers were allocated with, multiples of 4 once grown.
		/// </summary>
		private	Int32 allocatedSizeCompressed;
		private	Int32 allocatedSizeDecompressed;
		/// <summary>
		/// Valid bytes in dataDecompressed; 0 means Decompress still has to produce them.
		/// </summary>
		private Int32 sizeDecompressed;

		/// <summary>
		/// Refers to dataCompressed or dataDecompressed after Set or Compress.
		/// </summary>
		private	byte[] data;
		private	byte[] dataDecompressed;
		private	byte[] dataCompressed;

		/// <summary>
		/// Each Blob creates its own compressor.
		/// </summary>
		private ICompressor compressor = new ZlibCompressor();
	}
}
