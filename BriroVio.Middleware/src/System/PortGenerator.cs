/*
 * Hands out port numbers per end point, counting up from 0, under a lock on the shared map.
 */
using System.Collections.Generic;

namespace BriroVio.Middleware.System
{
	public class PortGenerator
	{
        // circular buffer of 0..65535 with each wrap and new common port request
        static IDictionary<int, int> map = new Dictionary<int, int>();
		public static int GenerateNewPort( int endPointId )
		{
            int result;

            lock (map)
            {
                if (!map.TryGetValue(endPointId, out result))
                {
                    result = 0;
                }
                else
                {
                    ++result;
                }
                // The stored value wraps at 65535: when 65534 is stored, the call returns 65535
                // and stores 0, so the next call returns 1.
                map[endPointId] = result % ushort.MaxValue;
            }

            return result;
        }
	}
}
