/*
 * Returns a named property, or the given default when the key is absent.
 */
using System.Collections.Generic;
using System.Collections;

namespace BriroVio.Middleware.Misc
{
    public class PropertiesUtils
    {
        public static string GetProperty(IDictionary<string, string> properties, string name, string defaultValue)
        {
            string value;

            // A key that is present with a null value returns null, not the default.
            if (!properties.TryGetValue(name, out value))
                return defaultValue;
            else
                return value;
        }    
    }
}
