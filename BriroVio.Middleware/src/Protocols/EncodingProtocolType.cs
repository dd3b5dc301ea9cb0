/*
 * Selects the message encoding; BMS is 0 and therefore the default.
 */
namespace BriroVio.Middleware.Protocols
{
    public enum EncodingProtocolType
    {
        BMS, AMS
    }
}
