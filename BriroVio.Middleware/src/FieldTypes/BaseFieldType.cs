/*
 * Defines the common contract for message field types. Each subclass parses itself from text or
 * from a MessageValidator, writes itself to a MessageBuilder, copies from another field of its own
 * type and reports its serialized length. The only state shared here is the isInitialized flag.
 * Subclasses raise it when a value is stored, and Reset and Clear lower it again. The static
 * ValidateSerializedLengthAndBody checks a serialized field of a given type without building an
 * object, by dispatching on the type tag to that type's own static validator.
 */
using System;
using System.Text;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.Middleware.FieldTypes
{
    /// <summary>
    /// Abstract. A subclass supplies the storage for the value and must set isInitialized once a
    /// value is stored, because Initialized reports only that flag.
    /// </summary>
    public abstract class BaseFieldType : IFieldType
    {
        #region Public Interfaces

        /// <summary>
        /// The FieldTypeEnum of this Field
        /// </summary>
        public abstract FieldTypeEnum Type { get; }

        /// <summary>
        /// Initializes the FieldType from a string representation
        /// </summary>
        public abstract void FromString(MessageValidator messageValidator);

        /// <summary>
        /// This is needed to facilitate moving an ascii representation of the field through the middleware 
        /// such as creating an aggregator container.  
        /// </summary>
        /// <returns>The ustring format required to use FromString().</returns>
        public abstract string GetFromStringFormat();

        /// <summary>
        /// The LengthAndBody readers expect a length prefix ahead of the body. In BinaryArray, a
        /// maxSerializedBodyLength of zero is rejected, and any value other than
        /// MaxSerializedBodyLengthUndefined must equal the decoded length exactly.
        /// </summary>
        public abstract void DeserializeLengthAndBody(MessageValidator messageValidator,
            long maxSerializedBodyLength);
        /// <summary>
        /// Same read with no expected length; BinaryArray forwards MaxSerializedBodyLengthUndefined
        /// to the overload above.
        /// </summary>
        public abstract void DeserializeLengthAndBody(MessageValidator messageValidator);

        /// <summary>
        /// Reads the body alone, with no prefix, so the caller must supply its length; BinaryArray
        /// uses maxSerializedBodyLength as that exact byte count.
        /// </summary>
        public abstract void Deserialize(MessageValidator messageValidator,
            long maxSerializedBodyLength);

        /// <summary>
        /// Writers mirror the readers: SerializeLengthAndBody emits the length prefix and then the
        /// body, while Serialize emits only the body. BinaryArray's versions throw NotInitialized
        /// when no value is stored.
        /// </summary>
        public abstract void SerializeLengthAndBody(MessageBuilder messageBuilder);
        public abstract void Serialize(MessageBuilder messageBuilder,
            long maxSerializedBodyLength);

        /// <summary>
        /// Assign to this field from another field
        /// </summary>
        public abstract void Assign(IFieldType fieldType);

        /// <summary>
        /// The size of this field
        /// </summary>
        public abstract long GetSerializedLength();

        #endregion


        #region IFieldEdit Implementation

        /// <summary>
        /// Whether a value has been assigned
        /// </summary>
        public bool Initialized
        {
            get
            {
                // Reflects only the flag, so a subclass that stores bytes without setting
                // isInitialized still reads as uninitialized.
                return (isInitialized);
            }
        }

        /// <summary>
        /// Set the value to Uninitialized
        /// </summary>
        public void Reset()
        {
            // Only the flag is lowered. In BinaryArray the stored bytes and buffer stay in place
            // until the next Set overwrites them.
            isInitialized = false;
        }

        /// <summary>
        /// Set the value to Uninitialized
        /// </summary>
        public void Clear()
        {
            // Behaves exactly like Reset.
            isInitialized = false;
        }

        #endregion

        /*** Convenience routines ***/
        public void FromString(string s)
        {
            // The text is encoded as UTF-8 and the validator spans the whole array, so the
            // subclass parser sees every byte; for example "0x1f" arrives as four bytes.
            byte[] message = Encoding.UTF8.GetBytes(s);
            MessageValidator messageValidator = new MessageValidator(message, message.Length);
            FromString(messageValidator);
        }

        /*** Validate serialization ***/

        /* validates length and body */
        public static void ValidateSerializedLengthAndBody(FieldTypeEnum fieldType,
                                                           MessageValidator messageValidator,
                                                           out int serializedBodyOffset,
                                                           out int serializedBodyLength)
        {
            // Both outputs start at zero because most validators below take them by ref, which
            // needs assigned values. BinaryString and BinaryArray take them as out and assign both
            // themselves.
            serializedBodyOffset = 0;
            serializedBodyLength = 0;
            // The type tag alone picks the validator. BinaryArray's validator, for example,
            // advances messageValidator past the prefix and body and reports where the body starts
            // and how long it is.
            switch (fieldType)
            {
                case FieldTypeEnum.FieldTypeDate:
                    Date.ValidateSerializedLengthAndBody(messageValidator,
                        ref serializedBodyOffset, ref serializedBodyLength);
                    break;

                case FieldTypeEnum.FieldTypeTime:
                    Time.ValidateSerializedLengthAndBody(messageValidator,
                        ref serializedBodyOffset, ref serializedBodyLength);
                    break;

                case FieldTypeEnum.FieldTypeDateTime:
                    DateTime.ValidateSerializedLengthAndBody(messageValidator,
                        ref serializedBodyOffset, ref serializedBodyLength);
                    break;

                case FieldTypeEnum.FieldTypeSInt:
                    SInt.ValidateSerializedLengthAndBody(messageValidator,
                        ref serializedBodyOffset, ref serializedBodyLength);
                    break;

                case FieldTypeEnum.FieldTypeUInt:
                    UInt.ValidateSerializedLengthAndBody(messageValidator,
                        ref serializedBodyOffset, ref serializedBodyLength);
                    break;

                case FieldTypeEnum.FieldTypeRational:
                    Rational.ValidateSerializedLengthAndBody(messageValidator,
                        ref serializedBodyOffset, ref serializedBodyLength);
                    break;

                case FieldTypeEnum.FieldTypeTRational:
                    TRational.ValidateSerializedLengthAndBody(messageValidator,
                        ref serializedBodyOffset, ref serializedBodyLength);
                    break;

                case FieldTypeEnum.FieldTypeTextString:
                    TextString.ValidateSerializedLengthAndBody(messageValidator,
                        ref serializedBodyOffset, ref serializedBodyLength);
                    break;

                case FieldTypeEnum.FieldTypeTextArray:
                    TextArray.ValidateSerializedLengthAndBody(messageValidator,
                        ref serializedBodyOffset, ref serializedBodyLength);
                    break;

                case FieldTypeEnum.FieldTypeBinaryString:
                    BinaryString.ValidateSerializedLengthAndBody(messageValidator,
                        out serializedBodyOffset, out serializedBodyLength);
                    break;

                case FieldTypeEnum.FieldTypeBinaryArray:
                    BinaryArray.ValidateSerializedLengthAndBody(messageValidator,
                        out serializedBodyOffset, out serializedBodyLength);
                    break;

                case FieldTypeEnum.FieldTypeBlob:
                    Blob.ValidateSerializedLengthAndBody(messageValidator,
                        ref serializedBodyOffset, ref serializedBodyLength);
                    break;

                case FieldTypeEnum.FieldTypeCrcBlob:
                    CrcBlob.ValidateSerializedLengthAndBody(messageValidator,
                        ref serializedBodyOffset, ref serializedBodyLength);
                    break;

                // Any tag not listed here is rejected as an invalid parameter before anything is
                // read from the message.
                default:
                    /* Found an unknown type flag... */
                    throw (new MiddlewareException(StatusCode.StatusCodeInvalidParameter));

            } /* end switch (fieldType) */
        }

        /*** Constructors ***/
        protected BaseFieldType()
        {
        }

        /* maximum serialized body length is not defined */
        protected const long MaxSerializedBodyLengthUndefined = 0xffffffff;

        /*** String buffer ***/
        protected StringBuilder sbHelper;

        /*** Field state ***/
        protected bool isInitialized;
    }
}
