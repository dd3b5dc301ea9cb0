/*
 * Carries one news update: a flag byte, the story, an update id and the subscription cookies it
 * applies to. The story and cookie list are created on first access so a deserializer can fill
 * them in place; IsNewRecord and IsDelete interpret the id and flags, and FlagsToString renders
 * flags for display.
 */
using BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters;
using System.Collections.Generic;
using System.Text;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    public class NewsUpdate
    {
        public const int MessageType = Consts.MessageTypes.GatewayMessageNewsUpdate;
        public const byte FlagNone = 0x00;
        public const byte FlagDelete = 0x01;
        public byte Flags;
        NewsStory newsStory = null;
        public int UpdateId;
        IList<long> subscriptionCookieList = null;

        public NewsStory NewsStory
        {
            get
            {
                if (newsStory == null)
                {
                    newsStory = new NewsStory();
                }
                return newsStory;
            }
        }

        public IList<long> SubscriptionCookieList
        {
            get
            {
                if (subscriptionCookieList == null)
                {
                    subscriptionCookieList = new List<long>();
                }
                return subscriptionCookieList;
            }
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

        /// <summary>
        /// Returns "none" for zero, otherwise names each set flag it knows, comma-separated; e.g.
        /// 0x01 gives "delete", while 0x02 has no name here and yields an empty string.
        /// </summary>
        public static string FlagsToString(short flags)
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
            return flagsString.ToString();
        }
    }
}
