/*
 * Reads a time series response in this order: a leading byte that is skipped, then the cookie,
 * then a 16-bit count followed by that many field sets. Each field set is produced by CreateType
 * and then filled from the message. Records are appended to FieldSetList, which this path never
 * clears, so calling Deserialize twice on one object accumulates both responses.
 */
using System.Collections.Generic;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.ContentPlatform.ContentGatewayApi.TimeSeries;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.Misc;

namespace BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters
{
    public class TimeSeriesResponseParameters<T> where T : FieldsSet
    {
        #region public properties

        public IList<T> FieldSetList
        {
            get
            {
               if (mFieldSetList == null)
               {
                   mFieldSetList = new List<T>();
               }
                return mFieldSetList;
            }
            
        }

        #endregion

        #region data members
        private IList<T> mFieldSetList;
        #endregion

        #region public methods

        /// <summary>
        /// Factory called once per record. The base returns default(T), so a non-null instance
        /// requires an override.
        /// </summary>
        protected virtual T CreateType()
        {
            return default(T);
        }

 
        public void Deserialize(MessageValidator messageValidator, TimeSeriesCookie cookie)
        {
            /* serialized symbol stream version */
            messageValidator.ValidateUnsignedBinaryIntegralByte(Endian.Default);
            // The cookie reads its own fields from the stream here, so it must come before the
            // record count.
            cookie.Deserialize(messageValidator);

            Deserialize(messageValidator, false);
        }

        private void Deserialize(MessageValidator messageValidator, bool shouldClearContainer)
        {
            // The count is validated to the range 0 to 65535, and a count of zero adds nothing.
            var fieldSetsCount = messageValidator.ValidateUnsignedBinaryIntegralShort(0, 0xFFFF, Endian.Default);

            if (shouldClearContainer)
            {
                FieldSetList.Clear();
            }

            for (var i = 0; i < fieldSetsCount; i++)
            {
                var fillSet = CreateType();
                fillSet.Deserialize(messageValidator);
                FieldSetList.Add(fillSet);
            }

        }

        #endregion
    }
}
