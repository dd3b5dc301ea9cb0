/*
 * Returns an enumeration's values: as T[] for a generic caller (the cast throws unless T is an
 * enum), or as an Array for a Type known only at run time.
 */
using System;

namespace BriroVio.Middleware.Misc
{
    /// <summary>
    /// Values of an enumeration.
    /// </summary>
    public static class EnumHelper
    {
        public static T[] GetValues<T>()
        {
            return (T[])Enum.GetValues(typeof(T));
        }

        public static Array GetValues(Type type)
        {
            return Enum.GetValues(type);
        }
    }
}
