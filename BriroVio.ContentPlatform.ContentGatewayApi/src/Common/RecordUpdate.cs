/*
 * Represents one record update: flags, symbol and request-key ids, relationship and update ids,
 * event type, permission id and level, level data and field data. The nested objects are created
 * on first access, and Reset clears every field and nested object so an instance can be reused
 * between updates. A static counter tallies constructions across threads.
 */
using System.Text;
using System.Threading;
using BriroVio.ContentPlatform.ContentGatewayApi.Consts;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    public class RecordUpdate
    {
        public const int MessageType = Consts.MessageTypes.GatewayMessageRecordUpdate;
        public const byte FlagNone = 0x00;
        public const byte FlagDelete = 0x01;
        public const byte FlagStale = 0x02;
        public const byte FlagRefresh = 0x04;
        public const byte FlagRequestKey = 0x08;
        /// <summary>
        /// Flags are separate bits and can be combined; e.g. 0x05 means delete and refresh.
        /// </summary>
        public const byte FlagRelationshipId = 0x10;

        /// <summary>
        /// Shared by all instances and incremented with Interlocked so constructions on different
        /// threads are not lost.
        /// </summary>
        private static int constructorCounter = 0;

        public byte Flags;
        SymbolId symbolId = null;
        SymbolId requestKey = null;
        public int RelationshipId;
        public int UpdateId;
        public EventTypeEnum EventType;
        public int PermissionId;
        public byte PermissionLevel;
        PermissionLevelData permissionLevelData = null;
        FieldData fieldData = null;

        public RecordUpdate()
        {
            Interlocked.Increment(ref constructorCounter);
        }

        /// <summary>
        /// Whether this is a new record is decided by UpdateIdHelper from the update id alone, not
        /// from the flags.
        /// </summary>
        public bool IsNewRecord()
        {
            return UpdateIdHelper.IsUpdateIdNewRecord(UpdateId);
        }

        public bool IsDelete()
        {
            return ((Flags & FlagDelete) != 0);
        }

        public SymbolId SymbolId
        {
            get
            {
                if (symbolId == null)
                {
                    symbolId = new SymbolId();
                }
                return symbolId;
            }
        }

        public SymbolId RequestKey
        {
            get
            {
                if (requestKey == null)
                {
                    requestKey = new SymbolId();
                }
                return requestKey;
            }
        }

        public PermissionLevelData PermissionLevelData
        {
            get
            {
                if (permissionLevelData == null)
                {
                    permissionLevelData = new PermissionLevelData();
                }
                return permissionLevelData;
            }
        }

        public FieldData FieldData
        {
            get
            {
                if (fieldData == null)
                {
                    fieldData = new FieldData();
                }
                return fieldData;
            }
        }

        /// <summary>
        /// Names delete, stale and refresh in that order, comma-separated; e.g. 0x07 gives
        /// "delete,stale,refresh" and 0x06 gives "stale,refresh". Zero gives "none", and the
        /// request-key and relationship-id bits have no name here, so 0x08 yields an empty string.
        /// </summary>
        public static string FlagsToString(byte flags)
        {
            StringBuilder flagsString = new StringBuilder();
            if (flags == FlagNone)
            {
                return "none";
            }
            if ((flags & FlagDelete) != 0)
            {
                if (flagsString.Length != 0)
                {
                    flagsString.Append(",");
                }
                flagsString.Append("delete");
            }
            if ((flags & FlagStale) != 0)
            {
                if (flagsString.Length != 0)
                {
                    flagsString.Append(",");
                }
                flagsString.Append("stale");
            }
            if ((flags & FlagRefresh) != 0)
            {
                if (flagsString.Length != 0)
                {
                    flagsString.Append(",");
                }
                flagsString.Append("refresh");
            }
            return flagsString.ToString();
        }

        /// <summary>
        /// Going through the lazy properties creates any nested object not yet allocated, so after
        /// Reset all four exist in their reset state.
        /// </summary>
        public void Reset()
        {
            Flags = 0;
            RelationshipId = 0;
            UpdateId = 0;
            EventType = EventTypeEnum.EventTypeNone;
            PermissionId = 0;
            PermissionLevel = 0;
            SymbolId.Reset();
            RequestKey.Reset();
            PermissionLevelData.Reset();
            FieldData.Reset();
        }
    }
}
