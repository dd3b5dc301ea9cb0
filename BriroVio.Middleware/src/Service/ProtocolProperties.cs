namespace BriroVio.Middleware.Service
{
    /// <summary>
    /// Summary description for ProtocolProperties.
    /// </summary>
    class ProtocolProperties
    {
        /// <summary>
        /// Configuration key that names the protocol to use.
        /// </summary>
        internal const string ProtocolPropery = "melvilix.protocol";
    }
}
