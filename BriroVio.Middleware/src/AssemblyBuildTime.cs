/*
 * Returns one fixed build timestamp, parsed from a constant string using the invariant culture.
 */
using System;
using System.Globalization;

namespace BriroVio.Middleware
{
    public class AssemblyBuildTime
    {
        public static DateTime GetBuildTime()
        {
            return DateTime.Parse("Dec 07 2010 11:19:21", CultureInfo.InvariantCulture);
        }
    }
}
