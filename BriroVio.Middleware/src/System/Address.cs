/*
 * Holds an end point id and port id pair, with both ids set to 65535 (the invalid value) by
 * default. It reads and writes the pair as two little-endian unsigned shorts through
 * MessageValidator and MessageBuilder. Equality compares both ids, and the hash uses only the end
 * point id, which keeps it consistent with that equality.
 */
using System;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.System
{
	public class Address : IEquatable<Address>
	{
        public const int InvalidEndpointId = 65535;
        public const int InvalidPortId = 65535;

		public Address()
		{
			endPointId = InvalidEndpointId;
			portId = InvalidPortId;
		}
		
		public Address( int endPointId, int portId )
		{
			this.endPointId = endPointId;
			this.portId = portId;
		}

        public static bool IsValid( int endPointId, int portId )
		{
			// Either id equal to 65535 makes the pair invalid, so (3, 65535) returns false.
			return (InvalidEndpointId != endPointId) && (InvalidPortId != portId);
		}

		public int EndPointId
		{
			get
			{
				return endPointId;
			}
			set
			{
				endPointId = value;
			}
		}
		
		public int PortId
		{
			get
			{
				return portId;
			}
			set
			{
				portId = value;
			}
		}

		public void Deserialize( MessageValidator messageValidator )
		{
			// Reads the end point id first and the port id second, the same order Serialize writes
			// them.
			endPointId = messageValidator.ValidateUnsignedBinaryIntegralShort(Endian.EndianLittle);
			portId = messageValidator.ValidateUnsignedBinaryIntegralShort(Endian.EndianLittle);		
		}

		public override string ToString()
		{
			return "{" + endPointId + ", " + portId + "}";
		}

		#region IEquatable<Address> Members

        public override bool Equals(object o)
        {
            if (Object.ReferenceEquals(o, null))
            {
                return false;
            }

            // The runtime types must match exactly, so a derived instance never equals a plain
            // Address.
            if (o.GetType() != GetType())
            {
                return false;
            }

            Address that = (Address)o;
            return endPointId == that.endPointId && portId == that.portId;
        }

        public override int GetHashCode()
        {
            return EndPointId;
        }

        public bool Equals(Address o)
		{
			if (Object.ReferenceEquals(o, null))
			{
				return false;
			}

			Address that = o;
			return endPointId == that.endPointId && portId == that.portId;
		}

		#endregion

		public int SerializedLength
		{
			get
			{
				// Two bytes each for the end point id and the port id, matching Serialize.
				return 2 + 2;
			}
		}

		public void Serialize( MessageBuilder messageBuilder )
		{
			// The casts keep only the low 16 bits, so values above 65535 do not round-trip.
			messageBuilder.AppendUShort((ushort)endPointId, Endian.EndianLittle);
			messageBuilder.AppendUShort((ushort)portId, Endian.EndianLittle);
		}

		// fields

		private int endPointId;

		private int portId;					
	}
}
