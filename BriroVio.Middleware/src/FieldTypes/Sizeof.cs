using BriroVio.Middleware.NumericUtils;

namespace BriroVio.Middleware.FieldTypes
{
    /// <summary>
    /// Sizes used when validating serialized field types.
    /// </summary>
    public static class Sizeof
    {
        /// <summary>
        /// Largest number of bytes a serialized signed integral may take.
        /// </summary>
        public const byte MaxSignedIntegralBytes = NumericConsts.SizeSignedLong;
    }
}
