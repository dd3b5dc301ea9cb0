/*
 * Plain record of an exchange's symbol, name and time zone strings.
 */
using System;
using BriroVio.Middleware.BrivaTec;

namespace BriroVio.ContentPlatform.ContentGatewayApi
{
    public class ExchangeInfo
    {
        public String Symbol;
        public String Name;
        public String TimeZone;
    }
}
