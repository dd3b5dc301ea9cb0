/*
 * Holds the metadata for one field (id, name, code identifier, description, type code and maximum
 * length), which is set either through the constructor or by reading it from a message, and
 * exposes it through read-only properties. A static helper indexes the entries of
 * g_universalFieldHelperList by code identifier.
 */
using System;
using System.Collections.Generic;
using BriroVio.Middleware.BrivaTec;
namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    public partial class UniversalFieldHelper
    {
        private int fieldId;
        private string name;
        private string description;
        private string codeIdentifier;
        private short type;
        private int maxLength;

        public UniversalFieldHelper()
        {
        }

        /// <summary>
        /// The parameters come in the same order that Deserialize reads them from the wire: id,
        /// name, code identifier, description, type, length.
        /// </summary>
        public UniversalFieldHelper(int fieldId, string name, string codeIdentifier, string description, short type, int maxLength)
        {
            this.fieldId = fieldId;
            this.name = name;
            this.codeIdentifier = codeIdentifier;
            this.description = description;
            this.type = type;
            this.maxLength = maxLength;
        }

        public int FieldId
        {
            get
            {
                return fieldId;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
        }

        public string CodeIdentifier
        {
            get
            {
                return codeIdentifier;
            }
        }

        public short Type
        {
            get
            {
                return type;
            }
        }

        public int MaxLength
        {
            get
            {
                return maxLength;
            }
        }

        /// <summary>
        /// Builds a new dictionary on every call. Dictionary.Add throws if two entries share a code
        /// identifier or one is null, so identifiers must be unique and non-null.
        /// </summary>
        private static IDictionary<string, UniversalFieldHelper> CreateCodeIdToUniversalFieldHelperMap()
        {
            IDictionary<string, UniversalFieldHelper> codeIdToUniversalFieldHelperMap = new Dictionary<string, UniversalFieldHelper>();
            foreach(UniversalFieldHelper universalFieldHelper in g_universalFieldHelperList)
            {
                codeIdToUniversalFieldHelperMap.Add(universalFieldHelper.codeIdentifier, universalFieldHelper);
            }
            return codeIdToUniversalFieldHelperMap;
        }

        /// <summary>
        /// Overwrites every field. The reads must stay in this order, because each one takes the
        /// next value from the message.
        /// </summary>
        public void Deserialize(MessageValidator messageValidator)
        {
            // Read as an unsigned big-endian short and widened to int.
            fieldId = messageValidator.ValidateUnsignedBinaryIntegralShort(Endian.Big);
            name = messageValidator.ValidateString(); // name
            codeIdentifier = messageValidator.ValidateString(); // codeIdentifier
            description = messageValidator.ValidateString(); // description
            // The type code is a single unsigned byte stored in a short.
            type = messageValidator.ValidateUnsignedBinaryIntegralByte(Endian.Big);
            // Read as an unsigned big-endian integer and cast to int.
            maxLength = (int)messageValidator.ValidateUnsignedBinaryIntegralInt(Endian.Big);
        }
    }
}
