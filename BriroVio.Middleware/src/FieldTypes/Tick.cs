/*
 * Marks a tick as unchanged, up, down or undefined, labelled =, +, - and a space.
 */
using BriroVio.Middleware.Misc;

namespace BriroVio.Middleware.FieldTypes
{
    public enum Tick
    {
        [EnumDescription("=")]
        TickUnchanged,
        [EnumDescription("+")]
        TickUp,
        [EnumDescription("-")]
        TickDown,
        [EnumDescription(" ")]
        TickUndefined,
        [EnumDescription("")]
        NumberOfTicks
    }
}
