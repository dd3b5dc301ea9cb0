/*
 * Writes and reads the user context of RequestParameters as a single string. Each side touches
 * only that one field.
 */
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi.RequestParameters
{
    public class RequestParametersSerializer
    {
        public static void Serialize(MessageBuilder messageBuilder, RequestParameters requestParameters)
        {
            messageBuilder.AppendString(requestParameters.UserContext);
        }

        public static void Deserialize(MessageValidator messageValidator, RequestParameters requestParameters)
        {
            // Overwrites UserContext with the next string in the message.
            requestParameters.UserContext = messageValidator.ValidateString();
        }
    }
}
