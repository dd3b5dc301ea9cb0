namespace BriroVio.Middleware.GenericMessage
{
    /// <summary>
    /// Whether a field must be present in a generic message.
    /// </summary>
    [global::System.Flags]
    public enum FieldTraits
    {
        MandatoryTraits, 
        OptionalTraits,
        NoTraits = MandatoryTraits,
        None = NoTraits,
        Mandatory = MandatoryTraits,
        Required = MandatoryTraits,
        Optional = OptionalTraits,
        /// <summary>
        /// The field may be absent and then takes its default, so it is not mandatory.
        /// </summary>
        HasDefault = 2
    }
}
