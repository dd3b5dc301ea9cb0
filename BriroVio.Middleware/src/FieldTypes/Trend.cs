/*
 * Marks a trend as unchanged, up, down or undefined; TrendUnchanged is 0, the default value.
 */
using BriroVio.Middleware.Misc;

namespace BriroVio.Middleware.FieldTypes
{
    public enum Trend
    {
        [EnumDescription("=")]
        TrendUnchanged,
        [EnumDescription("+")]
        TrendUp,
        [EnumDescription("-")]
        TrendDown,
        [EnumDescription(" ")]
        TrendUndefined,
        [EnumDescription("")]
        NumberOfTrends
    }
}
