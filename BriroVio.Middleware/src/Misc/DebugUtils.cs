using System;
using System.Text;


namespace BriroVio.Middleware.Misc
{
#region DebugUtils class

public class DebugUtils
{
    //code sample for hex dump of byte[]
    //output example of hexadecimal with dots for useless chars: (note: always two more spaces at the end (due to code from "How to" resource))
    //0x00000000:   00   02   02   0e   ..   ..    ..
    //0x00000000:   00 02 02 0e    ..

    public static string BufferToHexDumpString(byte[] buffer, int bufferLength, int bytesPerLine)
    {
        int dwordSeperationInterval = 4; //seperate dwords (4 bytes) with an extra space/separator
        char defaultChar = '.';

        // Zero bytes per line returns empty output, which also avoids dividing by zero below.
        if (bytesPerLine == 0)
            return "";

        // Each byte takes two hex digits, plus one space before each group of four. Example: 16
        // bytes per line gives 32 + 4 = 36 characters.
        int maxHexStringSize = bytesPerLine * 2 + bytesPerLine / dwordSeperationInterval; //total max size for hex dump (with space seperators)
        // Rounds up to whole lines. Example: 17 bytes at 16 per line gives 2 lines.
        int noOfLines = (bufferLength + bytesPerLine - 1) / bytesPerLine; //rounding up (even 1 byte requires one bytesPerLine)

        int currentPos = 0;
        int count = bufferLength;

        StringBuilder sb = new StringBuilder();

        for (int i = 0; i < noOfLines; i++)
        {
            int loopCount = Math.Min(count, bytesPerLine);

            StringBuilder sb1 = new StringBuilder(); //separately formatted container for a line, so spacing on last line is ok
            StringBuilder sb2 = new StringBuilder(); //The String part on the line

            for (int j = 0; j < loopCount; j++)
            {
                sb1.Append(string.Format("{0}{1:x2}", (j % dwordSeperationInterval == 0) ? " " : "", buffer[currentPos])); //add the actual formatted data, with a separator for dwords (2 char hex + optional space)

                //replace useless cahracters with defaultChar...
                sb2.Append(string.Format("{0}", (char.IsControl((char) buffer[currentPos]) ? defaultChar : (char) buffer[currentPos])));  

                currentPos++;
                count--;
            }

            // Pads the hex column to its full width so a short last line still lines up its text
            // column. The address is the line's starting offset.
            string s = string.Format("0x{0:x8}:   {1,-" + maxHexStringSize + "}    {2}", i * bytesPerLine, sb1, sb2);

            sb.Append(s); //copy to string builder
            sb.Append("\n"); //add a line feed
        }

        return sb.ToString();
    }        

    internal static string BufferToHexDumpStringSimple(byte[] buffer, int bufferLength, int bytesPerLine)
    {
        if (bytesPerLine == 0)
            return "";

        StringBuilder sb = new StringBuilder();

        for (int i = 0; i < bufferLength; i++)
        {
            sb.Append(string.Format("0x{0:x2} ", buffer[i])); //add the actual formatted data, with a separator for dwords (2 char hex + optional space)

            // Breaks the line after every bytesPerLine bytes.
            if (i != 0 && (i + 1) % bytesPerLine == 0)
                sb.Append("\n"); //time for a linefeed...
        }

        return sb.ToString();
    }
}
#endregion
}
