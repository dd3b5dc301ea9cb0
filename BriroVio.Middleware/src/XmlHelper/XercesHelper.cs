using System.Text;
namespace BriroVio.Middleware.XmlHelper
{
    public class XercesHelper
    {
        /// <summary>Build the code identifier.</summary>
        /// <param name="prefix">Prefix string.</param>
        /// <param name="name">Name of the item.</param>
        /// <returns>The code identifier.</returns>
        public static string MakeCodeIdentifier(string prefix, string name)
        {
            // The result is upper case throughout, with '_' inserted before each upper-case letter
            // that starts a lowercase run. For example ("x", "FooBar") gives "X_FOO_BAR", and ("",
            // "HTTPServer") gives "HTTP_SERVER".
            StringBuilder codeIdentifier = new StringBuilder(prefix.ToUpper());
            int nameLength = name.Length;
            // for each character in name
            for (int i = 0; i < nameLength; i++)
            {
                char c = name[i];

                // if its not the last character and its an upper case next char upper case and we  don't already have an underscore
                if (i < (nameLength - 1) && char.IsUpper(c) && char.IsLower(name[i + 1]) && codeIdentifier.Length != 0 && '_' != codeIdentifier[codeIdentifier.Length - 1])
                {
                    // add an underscore
                    codeIdentifier.Append('_');
                }

                // append the uppercase char
                codeIdentifier.Append(char.ToUpper(c));
            }
            return codeIdentifier.ToString();
        }

        /// <summary>Build the description.</summary>
        /// <param name="name">Name of the item.</param>
        /// <returns>The description.</returns>
        public static string MakeDescription(string name)
        {
            // Words are split the same way as MakeCodeIdentifier, with only the first letter
            // capitalised. For example "FooBar" gives "Foo bar", and an empty name gives "".
            StringBuilder description = new StringBuilder();
            int nameLength = name.Length;
            // for each character in name
            for (int i = 0; i < nameLength; i++)
            {
                char c = name[i];

                // if its not the last character and its an upper case next char upper case and we  don't already have a space
                if (i < (nameLength - 1) && char.IsUpper(c) && char.IsLower(name[i + 1]) && description.Length != 0 && ' ' != description[description.Length - 1])
                {
                    // add a space
                    description.Append(' ');
                }

                // append the char
                if (i != 0)
                {
                    description.Append(char.ToLower(c));
                }
                else
                {
                    description.Append(char.ToUpper(c));
                }
            }
            return description.ToString();
        }
    }
}
