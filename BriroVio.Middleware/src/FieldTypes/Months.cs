/*
 * Names the calendar months with text labels. Undefined takes 0, so each month's value is its
 * usual number, from January at 1 to December at 12, and a default Months value is Undefined.
 */
using BriroVio.Middleware.Misc;

namespace BriroVio.Middleware.FieldTypes
{
    public enum Months
    {
        [EnumDescription("Undefined")]
        Undefined,
        [EnumDescription("January")]
        January,
        [EnumDescription("February")]
        February,
        [EnumDescription("March")]
        March,
        [EnumDescription("April")]
        April,
        [EnumDescription("May")]
        May,
        [EnumDescription("June")]
        June,
        [EnumDescription("July")]
        July,
        [EnumDescription("August")]
        August,
        [EnumDescription("September")]
        September,
        [EnumDescription("October")]
        October,
        [EnumDescription("November")]
        November,
        [EnumDescription("December")]
        December
    }
}
