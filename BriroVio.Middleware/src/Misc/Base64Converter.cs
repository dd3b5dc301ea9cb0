using System;
using System.Text;

namespace BriroVio.Middleware.Misc
{
    /// <summary>
    /// Base64 transport encoding. Text (proxy credentials) uses the standard alphabet; binary data
    /// goes into URLs, so it uses the URL-safe alphabet ('-' and '_' for '+' and '/').
    /// </summary>
    public static class Base64Converter
    {
        public static string Encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public static string Encode(byte[] data, int offset, int length)
        {
            return Convert.ToBase64String(data, offset, length).Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// Most bytes whose encoding fits in base64Length characters; always a multiple of 3, so
        /// that no padding is needed between chunks.
        /// </summary>
        public static int OriginalMaxLengthFromBase64Length(int base64Length)
        {
            return base64Length / 4 * 3;
        }
    }
}
