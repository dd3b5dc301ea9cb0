using System;
using System.Collections.Generic;

namespace BriroVio.Middleware.Misc
{
    public class CollectionUtil
    {
        /// <summary>
        /// Sort a list, but also returns a bool indicating if the list contained duplicates
        /// </summary>
        /// <param name="list"></param>
        /// <returns>false if it finds duplicates, true otherwise</returns>
        public static bool SortAndCheckForDuplicates<T>(List<T> list) where T : IComparable<T>
        {
            //Make sure the list is sorted
            list.Sort();

            IDictionary<T, T> t = new Dictionary<T, T>();

            foreach (T o in list)
                t[o] = o; 

            return t.Count == list.Count;
        }

        /// <summary>
        /// Same result as SortAndCheckForDuplicates; duplicates are not removed.
        /// </summary>
        public static bool SortUnique<T>(List<T> list) where T : IComparable<T>
        {
            return SortAndCheckForDuplicates(list);
        }
    }

    /// <summary>
    /// Problem with using Enum.GetName is that it is relatively slow.
    /// This was moved to it's own class (rather than creating another
    /// method within Enum because it was dying on some of the gateway
    /// DLL junk (because of SOAP and XML issues...)
    /// </summary>
    public class EnumDescription : Attribute
    {
        /// <summary>
        /// Attribute placed on enum members to map each one to a display string.
        /// </summary>
        public string text;

        public EnumDescription(string text)
        {
            this.text = text;
        }

        public static string GetDescription(Enum en)
        {
            Type type = en.GetType();
            // Looks up the enum member whose name matches the value's ToString. A combined or
            // undefined value has no such member and falls back to the name text.
            global::System.Reflection.MemberInfo[] memInfo = type.GetMember(en.ToString());

            if (memInfo != null && memInfo.Length > 0)
            {
                object[] attrs = memInfo[0].GetCustomAttributes(typeof(EnumDescription), false);

                if (attrs != null && attrs.Length > 0)
                {
                    return ((EnumDescription)attrs[0]).text;
                }
            }

            return en.ToString();
        }

        /// <summary>
        /// Linear search over all values. A null description and an unmatched description both
        /// throw with an invalid-parameter status; when several members share a description, the
        /// first match wins.
        /// </summary>
        public static Enum GetValueByDescription(Type type, string description)
        {
            if (description == null)
                throw new BrivaTec.MiddlewareException(StatusCode.StatusCodeInvalidParameter);

            Array values = Middleware.Misc.EnumHelper.GetValues(type);
            foreach(Enum value in values)
                if (GetDescription(value) == description)
                    return value;

            throw new BrivaTec.MiddlewareException(StatusCode.StatusCodeInvalidParameter, description + " is not a valid description for enumeration " + type.ToString());
        }
    }
}
