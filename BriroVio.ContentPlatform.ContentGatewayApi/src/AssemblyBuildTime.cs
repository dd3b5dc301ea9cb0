using System;
using System.Globalization;

namespace BriroVio.ContentPlatform.ContentGatewayApi
{
    internal class AssemblyBuildTime
    {
        internal static DateTime GetBuildTime()
        {
            // DateTime.Parse uses the invariant culture when reading this text.
            return DateTime.Parse( "Dec 07 2010 11:19:49", CultureInfo.InvariantCulture );
        }
    }
}
