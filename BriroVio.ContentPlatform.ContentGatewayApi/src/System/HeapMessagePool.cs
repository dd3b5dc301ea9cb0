/*
 * Recycles HeapMessage buffers for four specific message types through a fixed-size stack guarded
 * by a lock. The constructor fills the stack with poolSize messages of byteArraySize bytes each.
 * CreateHeapMessage pops the top message when it is large enough, and DisposeHeapMessage pushes a
 * returned message back if it is at least byteArraySize long and the stack has room. Every other
 * message type, and any request the top entry cannot hold, gets a newly allocated message.
 */
using BriroVio.Middleware.BrivaTec;
using BriroVio.Middleware.System;
using BriroVio.Middleware.Misc;

namespace BriroVio.ContentPlatform.ContentGatewayApi.System
{
    public class HeapMessagePool : IHeapMessageFactory
    {
        #region ctor/dtor

        public HeapMessagePool(int poolSize, int byteArraySize)
        {
            mPoolSize = poolSize;
            mByteArraySize = byteArraySize;
            mCachedHeapMessages = new HeapMessage[poolSize];

            for (var i = 0; i < poolSize; i++)
            {
                DisposeHeapMessage(new HeapMessage(byteArraySize, false));
            }
        }

        #endregion

        #region IHeapMessageFactory Members

        public HeapMessage CreateHeapMessage(int messageType, int length)
        {
            switch (messageType)
            {
                // Only these message type values use the pool. All others fall to the default and
                // allocate directly.
                case 2:
                case 3079:
                case 8448:
                case 8459:
                    break;

                default:
                    return new HeapMessage(length, false);
            }

            lock (mCachedHeapMessagesLock)
            {
                if (mCachedHeapMessagesCount > 0)
                {
                    // Only the top entry is examined. If it is too short, the request falls
                    // through to a fresh allocation without searching deeper entries.
                    var cachedHeapMessage = mCachedHeapMessages[mCachedHeapMessagesCount - 1];
                    if (cachedHeapMessage.Message.Length >= length)
                    {
                        mCachedHeapMessagesCount--;
                        // Clearing the vacated slot drops the pool's reference to the message
                        // being handed out.
                        mCachedHeapMessages[mCachedHeapMessagesCount] = null;

                        cachedHeapMessage.Reset();
                        cachedHeapMessage.MessageType = messageType;
                        return cachedHeapMessage;
                    }
                }
            }

            return new HeapMessage(length, false);
        }

        public void DisposeHeapMessage(HeapMessage heapMessage)
        {
            // Messages smaller than the pool's buffer size are not kept, so every pooled message
            // can serve a request of up to byteArraySize bytes. When the stack is full, the
            // returned message is simply dropped.
            if (heapMessage.Message.Length < mByteArraySize)
            {
                return;
            }
            lock (mCachedHeapMessagesLock)
            {
                if (mCachedHeapMessagesCount < mPoolSize)
                {
                    mCachedHeapMessages[mCachedHeapMessagesCount++] = heapMessage;
                }
            }
        }

        #endregion

        #region data members

        private int mPoolSize;
        private int mByteArraySize;
        private HeapMessage[] mCachedHeapMessages;
        private int mCachedHeapMessagesCount;
        private object mCachedHeapMessagesLock = new object();

        #endregion
    }
}
