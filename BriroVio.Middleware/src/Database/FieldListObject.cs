/*
 * Owns one record buffer and pairs it with a table and a FieldList once Initialize is called. The
 * buffer starts as a 1024-byte array and is replaced by a larger one when a layout needs more.
 * Every field accessor throws NotInitialized before Initialize, then passes the buffer and field
 * id to the FieldList.
 */
using System;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Compressors;
using BriroVio.Middleware.FieldTypes;

namespace BriroVio.Middleware.Database
{
    public class FieldListObject
    {
        const int DefaultBufferSize = 1024;
        /// <summary>
        /// The initial data array; after a reallocation data no longer points to it.
        /// </summary>
        protected byte[] defaultBuffer = new byte[DefaultBufferSize];
        private int id;
        private bool isInitialized;
        protected ITable table;
        private FieldList fieldList;
        protected int bufferSize;
        protected byte[] data;
        public int Id
        {
            get { return id; }
            set { id = value; }
        }
        public bool IsInitialized
        {
            get { return isInitialized; }
        }
        public FieldList FieldList
        {
            get { return fieldList; }
        }
        public FieldListObject()
        {
            bufferSize = defaultBuffer.Length;
            data = this.defaultBuffer;
        }

        public void Initialize(ITable table, FieldList fieldList, int requiredBufferSize)
        {
            // The buffer only grows. A smaller requirement keeps the current one, while a larger
            // one, such as 4096, swaps in a new zeroed array without copying the old bytes.
            if (bufferSize < requiredBufferSize)
            {
                AllocateBuffer(requiredBufferSize);
            }
            isInitialized = true;
            this.table = table;
            this.fieldList = fieldList;
        }

        private void AllocateBuffer(int requiredBufferSize)
        {
            byte[] buffer = new byte[requiredBufferSize];
            this.data = buffer;
            this.bufferSize = requiredBufferSize;
        }

        /// <summary>
        /// Returns the live buffer, not a copy, so writes through it change this object's record.
        /// </summary>
        public byte[] Get()
        {
            return data;
        }

        public void SetField(int fieldId, string value)
        {
            if (!IsInitialized)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }
            FieldList.SetField(Get(), fieldId, value);
        }

        [CLSCompliant(false)]
        public ushort GetFieldUShort(int fieldId)
        {
            if (!IsInitialized)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }
            return FieldList.GetFieldUShort(Get(), fieldId);
        }

        public Blob GetFieldBlob(int fieldId)
        {
            if (!IsInitialized)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }
            return FieldList.GetFieldBlob(Get(), fieldId);
        }

        public string GetFieldString(int fieldId)
        {
            if (!IsInitialized)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }
            return FieldList.GetFieldString(Get(), fieldId);
        }

        public Date GetFieldDate(int fieldId)
        {
            if (!IsInitialized)
            {
                throw new MiddlewareException(StatusCode.StatusCodeNotInitialized);
            }
            return FieldList.GetFieldDate(Get(), fieldId);
        }

    }
}
