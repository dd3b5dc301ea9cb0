/*
 * Holds a news query and writes it to a MessageBuilder in a fixed order: a version byte, the
 * query, then a byte saying which dates follow. After that come the dates that are set, the start
 * symbol, the record count, the field ids, the flags, the permission level and the page size. A
 * reader uses the date byte to know whether each date is present.
 */
using System;
using System.Collections.Generic;
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.FieldTypes;
using BriroVio.Middleware.Service;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;

namespace BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters
{
    public class NewsRequestParameters : IRequestParameters
    {
        /// <summary>
        /// Bit values for Flags, combined with OR; for example, FlagSubscribe | FlagIncludeExpired
        /// = 0x03.
        /// </summary>
        public const int FlagNone = 0;
        public const int FlagSubscribe = 0x01;
        public const int FlagIncludeExpired = 0x02;

        private const byte DefaultMaxRecordsPerResponse = 64;
        /// <summary>
        /// Bits of the date-filter byte on the wire, kept apart from the public Flags.
        /// </summary>
        private const byte NewsRequestDateFlagStartDateInitialized = 0x01;
        private const byte NewsRequestDateFlagEndDateInitialized = 0x02;

        #region Variables
        public string Query;

        public Date StartDate;
        public Date EndDate;
        /// <summary>
        /// Defaults to empty. Query has no default and stays null unless it is set.
        /// </summary>
        public string StartSymbol = "";
        public int NumberOfRecords;
        public byte MaxRecordsPerResponse;

        private IList<int> fieldIdList;

        public byte Flags;
        public byte PermissionLevel; 
        #endregion

        public NewsRequestParameters()
        {
            NumberOfRecords = 1;
            MaxRecordsPerResponse = DefaultMaxRecordsPerResponse;
            Flags = FlagNone;
            // 255 is the largest byte value. RealtimeRequestParameters uses the same default.
            PermissionLevel = 255;
            StartDate = new Date();
            EndDate = new Date();
        }

        public IList<int> FieldIdList
        {
            get
            {
                // The list is created on first read, so Serialize always has a list to write,
                // which is empty if nothing was added.
                if (fieldIdList == null)
                {
                    fieldIdList = new List<int>();
                }

                return fieldIdList;
            }
        }

        #region ISerializable Members

        public void Serialize(MessageBuilder messageBuilder)
        {
            messageBuilder.AppendByte(SystemInfo.CurrentVersion1);

            // Example: only StartDate set gives 0x01, and both dates set give 0x03.
            byte filterFlags = 0;
            if (StartDate.Initialized)
            {
                filterFlags |= NewsRequestDateFlagStartDateInitialized;
            }
            if (EndDate.Initialized)
            {
                filterFlags |= NewsRequestDateFlagEndDateInitialized;
            }

            messageBuilder.AppendString(Query);
            messageBuilder.AppendByte(filterFlags);

            // Dates are written after the filter byte, start before end, each with its length, and
            // only those whose bit was set above.
            if (StartDate.Initialized)
            {
                StartDate.SerializeLengthAndBody(messageBuilder);
            }
            if (EndDate.Initialized)
            {
                EndDate.SerializeLengthAndBody(messageBuilder);
            }
            
            messageBuilder.AppendString(StartSymbol);
            // The cast keeps only the low 16 bits, so 70000 would be sent as 4464.
            messageBuilder.AppendUShort((ushort)NumberOfRecords);
            FieldIdListSerializer.Serialize(messageBuilder, FieldIdList);

            // Flags, permission level and page size come last, one byte each.
            messageBuilder.AppendByte(Flags);
            messageBuilder.AppendByte(PermissionLevel);
            messageBuilder.AppendByte(MaxRecordsPerResponse);
        }

        public void Deserialize(MessageValidator messageValidator)
        {
            throw new global::System.Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
