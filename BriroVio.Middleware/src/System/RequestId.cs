/*
 * Represents a request identifier as a variable-length byte array, plus an attribute byte and a
 * reply end point address. Equality and hashing look only at the id bytes, so the attributes and
 * address do not affect matching. Serialize writes the attributes, two 0xFFFF shorts, a length
 * byte and then the id bytes.
 */
using System;
using System.Text;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.System
{
	public class RequestId : IEquatable<RequestId>
	{
		/// <summary>
		/// Shared empty id used by the default constructor, Initialize and zero-length
		/// SetRequestId, so an empty id allocates nothing.
		/// </summary>
		static readonly byte[] ZeroByteArray = new byte[0];

        public const byte AttributeNone = 0x00;
        /// <summary>
        /// ManagedEndPoint treats AttributeOn as marking a request or response, and checks
        /// AttributeResponse to choose OnResponse over OnRequest.
        /// </summary>
        public const byte AttributeOn = 0x01;
        public const byte AttributeResponse = 0x02;
        public const byte AttributeUseResponseAddress = 0x04;

		public const byte MaxLength = 16; 

		public RequestId() 
		{
			id = ZeroByteArray;
		}

		public RequestId( byte[] buffer )
		{
			// Keeps the caller's array without copying, so later changes to that array change this
			// id.
			id = buffer;			
		}

		public RequestId( long id )
		{
			// The cast keeps only the low 32 bits, and the id is always four bytes.
			this.id = new byte[4];
            MessageHandler.WriteLittleEndianFromUInt((uint)id, this.id, 0);
		}

		public static RequestId GenerateEmptyRequestId()
		{
			return new RequestId();
		}

		// equals and hash

		public override bool Equals( object o )
		{
			if (null == o)
			{
				return false;
			}			

			if (GetType() != o.GetType())
			{
				return false;
			}
			
			RequestId requestId = (RequestId)o;
			if (id.Length != requestId.id.Length)
			{
				return false;
			}

			for (int i = 0; i < requestId.Length; ++i)
			{
				if (id[i] != requestId.id[i])
				{
					return false;
				}
			}

			return true;
		}

		public bool Equals( RequestId requestId )
		{
			if (null == requestId)
			{
				return false;
			}

			if (id.Length != requestId.id.Length)
			{
				return false;
			}

			for (int i = 0; i < requestId.Length; ++i)
			{
				if (id[i] != requestId.id[i])
				{
					return false;
				}
			}

			return true;
		}

		public override int GetHashCode()
		{            
            unchecked
            {
                int ret = 1;
                for (int i = 0; i < id.Length; ++i)
                {
                    // For example, id {1, 2} gives 31*1+1 = 32, then 31*32+2 = 994. An empty id
                    // gives 1.
                    ret = 31 * ret + id[i];
                }
                return ret;
            }
		}

		// accessors

		public byte Attributes
		{
			get
			{
				return attributes;
			}
			set
			{
				attributes = value;
			}
		}

		public byte[] Id
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}

		public void SetRequestId( byte[] buffer, int offset, byte length )
		{
			// A zero length uses the shared empty array; otherwise exactly length bytes are copied
			// from offset.
			if (0 == length)
			{
				id = ZeroByteArray;
			}
			else
			{
				id = new byte[length];
				Array.Copy(buffer, offset, id, 0, length);
			}
		}

		public int Length
		{
			get
			{
				return id.Length;
			}
		}

		public int EndPointAddress
		{
			get
			{
				return endPointAddress;
			}
			set
			{
				endPointAddress = value;
			}
		}

		public int PortId
		{
			get
			{
				// Always returns 0, and assignments are discarded.
				return 0;
			}
			set
			{
				// ignore
			}
		}

		public override string ToString()
		{			
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < id.Length; ++i)
			{
				sb.Append(id[i].ToString("X2"));
				// Bytes are printed as hex separated by spaces, so {0x0A, 0xFF} gives "0A FF".
				if (i != id.Length - 1)
				{
					sb.Append(" ");
				}
			}
			return sb.ToString();
		}

		public void Serialize( MessageBuilder messageBuilder )
		{
			messageBuilder.AppendByte(attributes, Endian.EndianLittle);
			messageBuilder.AppendUShort(ushort.MaxValue, Endian.EndianLittle);
			messageBuilder.AppendUShort(ushort.MaxValue, Endian.EndianLittle);
			// The length is written as one byte, so an id must stay within 255 bytes to serialize
			// intact.
			messageBuilder.AppendByte((byte)this.Length, Endian.EndianLittle);
			messageBuilder.AppendBytes(Id, 0, Length);
		}

		public void ShallowCopy( RequestId requestId )
		{
			attributes = requestId.attributes;
			// The id array is shared with the source, not copied.
			id = requestId.id;
			endPointAddress = requestId.endPointAddress;
		}

		public void Initialize()
		{
			attributes = 0;
			id = ZeroByteArray;
			endPointAddress = -1;
		}

		// fields

        private byte attributes;

		private byte[] id;	// this can be a big string, so keep separate
		private int endPointAddress = -1; // -1 indicates use untethered address (or return address)
	}   
}
