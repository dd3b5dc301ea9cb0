/*
 * Represents one service id with its access points. FindServices builds one per matching XML
 * element through the three-argument constructor, each carrying a single access point.
 */
using System.Collections.Generic;
using System.Text;

namespace BriroVio.Middleware.Service
{
    public struct ServiceInstance
    {
        /// <summary>
        /// Readonly fixes only the list reference. Entries can still be added, and copies of the
        /// struct share the same list.
        /// </summary>
        public readonly List<ServiceAccessPoint> ServiceAccessPointList;
        public readonly string ServiceId;


        public ServiceInstance(string serviceId)
        {
            ServiceAccessPointList = new List<ServiceAccessPoint>();
            ServiceId = serviceId;
        }

        public ServiceInstance(string serviceId, ServiceAccessPoint serviceAccessPoint)
        {
            ServiceAccessPointList = new List<ServiceAccessPoint>();
            ServiceAccessPointList.Add(serviceAccessPoint);
            ServiceId = serviceId;
        }

        public ServiceInstance(string serviceId, string url, string id)
            : this(serviceId, new ServiceAccessPoint(url, id))
        {
        }

        public ServiceInstance(string serviceId, string url)
            : this(serviceId, new ServiceAccessPoint(url))
        {
        }

        public override string ToString()
        {
            StringBuilder buffer = new StringBuilder();
            // For id A and two access points, the output is "serviceId=A", then
            // "serviceAccessPointList=", then each access point on its own two-space-indented line
            // using its ToString.
            buffer.Append(string.Format("serviceId={0}\nserviceAccessPointList=", ServiceId));
            foreach (ServiceAccessPoint accessPoint in ServiceAccessPointList)
            {
                buffer.Append("\n  ");
                buffer.Append(accessPoint);
            }

            return buffer.ToString();
        }
    }
}
