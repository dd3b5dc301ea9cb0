/*
 * Carries one message body as a byte buffer plus a used length, together with its request id,
 * message type, status code, and source and destination addresses. The buffer's capacity can
 * exceed Length. Constructors either reserve empty capacity, copy a given array, or share it when
 * shallowCopy is set, and Append grows the buffer as bytes are added. Reset only rewinds Length,
 * so the buffer is kept for reuse.
 */
using System;
using System.Text;

namespace BriroVio.Middleware.System
{
	public class HeapMessage
	{
		public HeapMessage() 
		{ 
			requestId = new RequestId();
		}

		public HeapMessage( int reservedLength )
		{ 
			requestId = new RequestId();
			message = new byte[reservedLength];
			length = 0;
		}

		public HeapMessage( int reservedLength, bool constructRequestId )
		{ 
			// Passing false leaves RequestId null until the RequestId setter is used.
			if (constructRequestId)
			{
				requestId = new RequestId();
			}
			message = new byte[reservedLength];
			length = 0;
		}

        public HeapMessage(byte[] message, int length)
		{
			requestId = new RequestId();
			// Only the first length bytes are copied, so the new buffer is exactly Length long.
			this.message = new byte[length];
			Array.Copy(message, 0, this.message, 0, length);
			this.length = length;
		}

        public HeapMessage(byte[] message, int length, RequestId requestId, int messageType, bool shallowCopy)
		{
			this.requestId = requestId;
			// A null array leaves the buffer null, while Length is still set to the given value.
			if (null != message)
			{
				if (shallowCopy)
				{
					this.message = message;
				}
				else
				{
					// The deep copy takes the whole source array, not just the first length bytes.
					this.message = new byte[message.Length];
					Array.Copy(message, 0, this.message, 0, message.Length);
				}
			}
			this.messageType = messageType;
			this.length = length;
		}

        public HeapMessage(byte[] message, int length, RequestId requestId, int messageType)
            : this(message, length, requestId, messageType, false)
		{ }

        public int MessageType
        {
            get
            {
                return messageType;
            }
            set
            {
                messageType = value;
            }
        }
  
        public StatusCode StatusCode
        {
            get
            {
                return statusCode;
            }
            set
            {
                statusCode = value;
            }
        }

		public byte[] Message
		{
			get
			{
				return message;
			}
		}
		
		public int Length
		{
			get
			{
				return length;
			}
			set
			{
				length = value;
			}
		}

		public RequestId RequestId
		{
			get
			{
				return requestId;
			}
			set
			{
				requestId = value;
			}
		}

		public void Append( byte[] buffer, int offset, int length )
		{
			// When the buffer is missing or too small, it grows to twice the needed size. For
			// example, with Length 10, capacity 12 and 5 bytes appended, a 30-byte buffer is
			// created and the first 10 bytes are copied into it.
			if (null == message || this.length + length > message.Length)
			{
				// double the size of the current data...
				byte[] newbuffer = new byte[(this.length + length) * 2];
				if (null != message)
				{
					Array.Copy(message, 0, newbuffer, 0, this.length);
				}
				message = newbuffer;
			}

			Array.Copy(buffer, offset, message, Length, length);
			this.length += length;		
		}

		public void SetSubject( byte[] rxBuffer, int rxData, int rxSubjectLength)
		{
		}

		public Subject Subject
		{
			get
			{
				return subject;
			}
		}

		public int SourceEndPointId
		{
			get
			{
				return sourceEndPointId;
			}
			set
			{
				sourceEndPointId = value;
			}
		}

		public int SourcePortId
		{
			get
			{
				return sourcePortId;
			}
			set
			{
				sourcePortId = value;
			}
		}

		public int DestinationEndPointId
		{
			get
			{
				return destinationEndPointId;
			}
			set
			{
				destinationEndPointId = value;
			}
		}

		public int DestinationPortId
		{
			get
			{
				return destinationPortId;
			}
			set
			{
				destinationPortId = value;
			}
		}

		public void	SetSourceAddress( int sourceEndPointId, int sourcePortId )
		{
			this.sourceEndPointId = sourceEndPointId;
			this.sourcePortId = sourcePortId;
		}

		public void	SetDestinationAddress( int destinationEndPointId, int destinationPortId )
		{
			this.destinationEndPointId = destinationEndPointId;
			this.destinationPortId = destinationPortId;
		}

		public void Reset()
		{
			// The buffer and all header fields are kept; only the used length goes back to zero.
			length = 0;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("HeapMessage: [");
            sb.Append("StatusCode: " + statusCode);
			sb.Append(", MessageType: " + messageType);
			if (null != message)
			{
				sb.Append(", Message: ");
				// Prints only the first Length bytes, as two-digit hex with no separators.
				for (int i = 0; i < length; ++i)
				{
					sb.Append(message[i].ToString("X2"));
				}
			}
			if (null != requestId)
			{
				sb.Append(", RequestId: " + requestId);
			}
			sb.Append("]");
			return sb.ToString();
		}

		// fields

		static private Subject subject = new Subject();

        private volatile RequestId requestId;
        private int messageType;
        private volatile StatusCode statusCode;
		private byte[] message;
		private int length;
		private int sourceEndPointId;
		private int sourcePortId;
		private int destinationEndPointId;
		private int destinationPortId;
	}    
}
