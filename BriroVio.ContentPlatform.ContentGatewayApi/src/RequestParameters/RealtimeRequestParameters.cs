/*
 * Base for realtime requests. It holds the permission level, the block limit, the flags and three
 * lazily created parts: request blocks, subscribe settings and conflation settings. It writes them
 * in a layout that depends on the message version: versions below 3 are refused, and version 9 and
 * up adds the user context in front and the conflation settings at the end. Subclasses call
 * base.Serialize first and then append their own fields, so this layout is the start of every
 * subclass message.
 */
using System.Collections.Generic;
using BriroVio.ContentPlatform.ContentGatewayApi.Common;
using BriroVio.Middleware;
using BriroVio.Middleware.BrivaTec;
using BriroVio.ContentPlatform.ContentGatewayApi.Consts;

namespace BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters
{
    public class RealtimeRequestParameters : RequestParameters, IRequestParameters
    {
        /// <summary>
        /// Bit values for Flags, combined with OR.
        /// </summary>
        public const int FlagNone = 0;
        public const int FlagIgnoreAlias = 0x01;
        //This is not required in the middleware connections but could be required for implementations that have multiple
        //update threads sharing one set of realtime subscriptions. These implementations will have a recipient queue for each
        //updater thread and will need the requestId to send updates to the correct recipient queue.
        public const int FlagUseRequestIdInUpdates = 0x02;

        public const byte DefaultMaxResponseBlocks = 64;

        /// <summary>
        /// Stored as a byte but written as a 16-bit value.
        /// </summary>
        public byte Flags;
        public byte PermissionLevel;
        public byte MaxResponseBlocks;

        private IList<RequestBlock> requestBlockList;
        private SubscribeParameters subscribeParameters;
        private ConflationParameters conflationParameters;

        public RealtimeRequestParameters()
        {
            Flags = FlagNone;
            PermissionLevel = 255;
            MaxResponseBlocks = DefaultMaxResponseBlocks;
        }

        public IList<RequestBlock> RequestBlockList
        {
            get
            {
                if (requestBlockList == null)
                {
                    requestBlockList = new List<RequestBlock>();
                }

                return requestBlockList;
            }
            // This setter and the two below accept null. The getter then supplies a fresh empty
            // object, so Serialize always writes each part.
            set { requestBlockList = value; }
        }

        public SubscribeParameters SubscribeParameters
        {
            get
            {
                if (subscribeParameters == null)
                {
                    subscribeParameters = new SubscribeParameters();
                }

                return subscribeParameters;
            }
            set { subscribeParameters = value; }
        }

        public ConflationParameters ConflationParameters
        {
            get
            {
                if (conflationParameters == null)
                {
                    conflationParameters = new ConflationParameters();
                }

                return conflationParameters;
            }
            set
            {
                conflationParameters = value;
            }
        }
    
        #region ISerializable Members

        public virtual void Serialize(MessageBuilder messageBuilder)
        {
            // Example: version 2 throws before anything is appended, version 5 writes neither user
            // context nor conflation settings, and version 9 writes both.
            if (messageBuilder.MessageVersion < 3)
            {
                throw new MiddlewareException(StatusCode.IncompatibleApiVersions);
            }
            if (messageBuilder.MessageVersion >= 9)
            {
                // From version 9 on, the user context from the RequestParameters base is written
                // first.
                RequestParametersSerializer.Serialize(messageBuilder, this);
            }

            messageBuilder.AppendByte(PermissionLevel);
            messageBuilder.AppendByte(MaxResponseBlocks);
            RequestBlockListSerializer.Serialize(messageBuilder, RequestBlockList);
            SubscribeParametersSerializer.Serialize(messageBuilder, SubscribeParameters);

            // The byte is widened to ushort, so Flags takes two bytes on the wire.
            messageBuilder.AppendUShort(Flags);

            if (messageBuilder.MessageVersion >= 9)
            {
                // Conflation settings come last, after the flags, under the same version check as
                // the user context.
                ConflationParametersSerializer.Serialize(messageBuilder, ConflationParameters);
            }
        }

        public virtual void Deserialize(MessageValidator messageValidator)
        {
            throw new global::System.Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
