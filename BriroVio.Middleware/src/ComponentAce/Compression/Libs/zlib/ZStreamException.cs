/*
 * Defines ZStreamException, an IOException that takes an optional message and passes it to the
 * base constructor.
 */
#define ZLIB_VERSION_1_2_3
#define ASPX
using System;
using System.IO;

using Interop=System.Runtime;

namespace ComponentAce.Compression.Libs.zlib
{
    public class ZStreamException : System.IO.IOException
    {
        public ZStreamException() : base()
        {
        }

        public ZStreamException( System.String s ) : base( s )
        {
        }
    }
    }
