/*
 * Holds API and middleware version and build strings, each preset to "n/a" so a field never filled
 * in reads "n/a" rather than null.
 */
using System;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
	public class ApiInfo
	{
		public String ApiVersion;
		public String ApiBuildDateTime;
		public String MiddlewareVersion;
		public String MiddlewareBuildDateTime;

		public ApiInfo()
		{
			ApiVersion = "n/a";
			ApiBuildDateTime = "n/a";
			MiddlewareVersion = "n/a";
			MiddlewareBuildDateTime = "n/a";
		}
	}
}
