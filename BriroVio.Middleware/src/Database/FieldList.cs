/*
 * Base for a record layout that holds fields in position order and maps numeric field ids to those
 * positions. Each typed getter turns the id into a position. It throws NotFound for an unknown id
 * and UndefinedField when the subclass reports the field unset in the data, then lets the Field
 * read the bytes. Subclasses decide how defined fields are flagged, reset and deserialized.
 * SetField writes the value and then calls DefineField.
 */
using System;
using System.Collections.Generic;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.FieldTypes;

namespace BriroVio.Middleware.Database
{
    public abstract class FieldList
    {
       

        /// <summary>
        /// Sentinel stored in fieldNoList for ids with no field, and returned by GetFieldNumber for
        /// unknown ids.
        /// </summary>
        const int UndefinedFieldNumber = 65535;
        protected int nFields = 0;
        private int dataLength = 0;

        public int DataLength
        {
            get { return dataLength; }
            set { dataLength = value; }
        }

        /// <summary>
        /// Indexed by position. These positions must line up with the order of the specification
        /// list given to the lookup builders.
        /// </summary>
        protected IList<Field> fieldList = new List<Field>();
        protected IList<int> fieldNoList = new List<int>();
        protected IDictionary<int,int> fieldIdMap= new Dictionary<int,int>();

        public abstract void ResetData(byte[] targetData);

        public abstract void Deserialize(MessageValidator messageValidator, byte[] targetData);

        public abstract bool IsFieldDefined(int fieldNo, byte[] sourceData);

        public abstract void DefineField(int fieldNo, byte[] targetData);

        /// <summary>
        /// Builds a dense id-to-position list and pads gaps with the sentinel. Ids 0 and 5 give six
        /// entries, with 1 to 4 undefined. A repeated id keeps the later position.
        /// </summary>
        protected void CreateFieldIdLookupList(IList<FieldSpecification> fieldSpecificationList)
        {
            for (int fieldNumber = 0; fieldNumber < fieldSpecificationList.Count; fieldNumber++)
            {
                while (fieldSpecificationList[fieldNumber].id >= fieldNoList.Count)
                {
                    fieldNoList.Add(UndefinedFieldNumber);
			    }
                fieldNoList[fieldSpecificationList[fieldNumber].id] = fieldNumber;
            }
        }

        /// <summary>
        /// Keeps the same mapping in a dictionary, so sparse ids need no padding, and a repeated id
        /// keeps the later position. GetFieldNumber reads fieldNoList, not this map.
        /// </summary>
        protected void CreateFieldIdMap(IList<FieldSpecification> fieldSpecificationList)
        {
            for (int fieldNumber = 0; fieldNumber < fieldSpecificationList.Count;fieldNumber++)
                {
                    fieldIdMap[fieldSpecificationList[fieldNumber].id] = fieldNumber;
                }
        }

        [CLSCompliant(false)]
        public ushort GetFieldUShort(byte[] sourceData, int fieldId)
        {
            int fieldNumber = GetFieldNumber(fieldId);
            if (fieldNumber == UndefinedFieldNumber)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotFound);
            }

            // IsFieldDefined takes the position, not the id.
            if (!IsFieldDefined(fieldNumber, sourceData))
            {
                throw new MiddlewareException(StatusCode.StatusCodeUndefinedField);
            }
            return fieldList[fieldNumber].GetFieldUShort(sourceData);
        }

        public Blob GetFieldBlob(byte[] sourceData, int fieldId)
        {
            int fieldNumber = GetFieldNumber(fieldId);
            if (fieldNumber == UndefinedFieldNumber)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotFound);
            }

            if (!IsFieldDefined(fieldNumber, sourceData))
            {
                throw new MiddlewareException(StatusCode.StatusCodeUndefinedField);
            }
            return fieldList[fieldNumber].GetFieldBlob(sourceData);
        }

        public string GetFieldString(byte[] sourceData, int fieldId)
        {
            int fieldNumber = GetFieldNumber(fieldId);
            if (fieldNumber == UndefinedFieldNumber)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotFound);
            }

            if (!IsFieldDefined(fieldNumber, sourceData))
            {
                throw new MiddlewareException(StatusCode.StatusCodeUndefinedField);
            }
            return fieldList[fieldNumber].GetFieldString(sourceData);
        }

        public Date GetFieldDate(byte[] sourceData, int fieldId)
        {
            int fieldNumber = GetFieldNumber(fieldId);
            if (fieldNumber == UndefinedFieldNumber)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotFound);
            }

            if (!IsFieldDefined(fieldNumber, sourceData))
            {
                throw new MiddlewareException(StatusCode.StatusCodeUndefinedField);
            }
            return fieldList[fieldNumber].GetFieldDate(sourceData);
        }


        public int GetFieldNumber(int fieldId)
        {
            // Ids past the end of the list count as unknown instead of causing an index error.
            if (fieldId >= fieldNoList.Count || UndefinedFieldNumber == fieldNoList[fieldId])
            {
                return UndefinedFieldNumber;
            }
            return fieldNoList[fieldId];
        }

        public FieldSpecification GetFieldSpecification(int fieldId)
        {
            int fieldNumber = GetFieldNumber(fieldId);
            if (fieldNumber != UndefinedFieldNumber)
            {
                return fieldList[fieldNumber].Specification;
            }
            throw new MiddlewareException(StatusCode.StatusCodeNotFound);
        }

        public void SetField(byte[] targetData, int fieldId, string value)
        {
            int fieldNumber = GetFieldNumber(fieldId);
            if (fieldNumber == UndefinedFieldNumber)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotFound);
            }
            // DefineField runs only after the write succeeds, so a rejected length leaves the
            // field's defined state unchanged.
            fieldList[fieldNumber].SetField(targetData, value);
            DefineField(fieldNumber, targetData);
        }


    }
}
