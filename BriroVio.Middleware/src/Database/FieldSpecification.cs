/*
 * Describes one record field: its id, name, type, maximum length, offset and property bits. A
 * specification can be copied, printed as a fixed-width table row under a matching header, and
 * read from a validated little-endian message.
 */
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Misc;

namespace BriroVio.Middleware.Database
{
    public class FieldSpecification
    {
        public int id = 0;
        public string name = null;
        public DatabaseFieldType type;
        public long maxLength = 0;
        public long offset = 0;
        public long properties = 0;
        public FieldSpecification()
        {
            // deliberately empty
        }
        /// <summary>
        /// Copies all six members one by one.
        /// </summary>
        public FieldSpecification(FieldSpecification fieldSpecification)
        {
            this.id = fieldSpecification.id;
            this.name = fieldSpecification.name;
            this.type = fieldSpecification.type;
            this.maxLength = fieldSpecification.maxLength;
            this.offset = fieldSpecification.offset;
            this.properties = fieldSpecification.properties;
        }
        /// <summary>
        /// Offset and properties stay 0 here.
        /// </summary>
        public FieldSpecification(int id, string name, DatabaseFieldType type, int maxLength)
        {
            this.id = id;
            this.name = name;
            this.type = type;
            this.maxLength = maxLength;
        }

        public static string ToFormattedHeaderString()
        {
            // Column widths match ToFormattedString, so the header and rows line up.
            return string.Format("{0,-6} {1,-35} {2,-12} {3,9} {4,9} {5,9}\n", "Id", "Name", "Type", "MaxLength", "Offset", "Property");
        }

        public string ToFormattedString()
        {
            return string.Format("{0,-6} {1,-35} {2,-12} {3,9} {4,9} {5,9}\n", id, name, EnumDescription.GetDescription(type), maxLength, offset, properties);
        }

        public void Deserialize(MessageValidator messageValidator)
        {
            // Fields are read in wire order: id, name, type, maxLength, offset, properties. The id
            // is cut to 16 bits, so 70000 becomes 4464.
            id = (ushort)(messageValidator.ValidateUnsignedBinaryIntegralInt(Endian.EndianLittle));
            name = messageValidator.ValidateString();
            type = (DatabaseFieldType)(int)(messageValidator.ValidateUnsignedBinaryIntegralInt(Endian.EndianLittle));
            maxLength = messageValidator.ValidateUnsignedBinaryIntegralInt(Endian.EndianLittle);
            offset = messageValidator.ValidateUnsignedBinaryIntegralInt(Endian.EndianLittle);
            properties = messageValidator.ValidateUnsignedBinaryIntegralInt(Endian.EndianLittle);
        }
    }
}
