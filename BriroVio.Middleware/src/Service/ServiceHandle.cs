/*
 * Holds a service's id and URL, plus the client address that OpenService reads and the circuit
 * address it fills in.
 */
using BriroVio.Middleware.System;

namespace BriroVio.Middleware.Service
{
    public class ServiceHandle
    {
        public Address CircuitAddress;
        public Address ClientAddress;
        public string ServiceId = "";
        public string Url = "";

        public ServiceHandle(string serviceId, string url)
        {
            ServiceId = serviceId;
            Url = url;
        }
    }
}
