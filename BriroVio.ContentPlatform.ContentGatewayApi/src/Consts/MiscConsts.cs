namespace BriroVio.ContentPlatform.ContentGatewayApi.Consts {
    public class MiscConsts {
        /// <summary>
        /// Because the type is long, 0xffffffff is 4294967295, not -1. Compare against this
        /// constant rather than -1.
        /// </summary>
        public const long ContextUndefined = 0xffffffff;
        public const long SubscriptionCookieUndefined = 0xffffffff;

        // Number of messages ClassConstructor must receive prior to purging underlying store
        public const int NCachedClassConstructorThreshold = 10000;
    }
}
