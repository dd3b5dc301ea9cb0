/*
 * Holds a serialized field payload and the message version needed to parse it; it is empty when
 * there are zero data bytes, and Reset clears both for reuse.
 */
using BriroVio.Middleware.Misc;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
    public class FieldData
    {
        public int MessageVersion;
        public SerializableBuffer Buffer;

        public FieldData()
        {
            Buffer = new SerializableBuffer();
        }

        public bool IsEmpty()
        {
            return (0 == Buffer.DataLength);
        }

        internal void Reset()
        {
            MessageVersion = 0;
            Buffer.Reset();
        }
    }
}
