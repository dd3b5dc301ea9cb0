/*
 * Parses a symbol pattern of at most two parts and tests strings against it. Initialize splits the
 * text at each unescaped '*' and each '~(...)' group into Part entries, flagging wildcard and
 * negated parts and whether the text ends in '*'. IsMatch then walks the parts left to right,
 * tracking how far into the candidate earlier parts matched. Initialize must run before IsMatch.
 */
using System;
using MW=BriroVio.Middleware;

namespace BriroVio.ContentPlatform.ContentGatewayApi.Common
{
  public class SymbolPattern
  {
    /// <summary>
    /// One segment of a parsed pattern: its literal text, whether an unescaped '*' closed it, and
    /// whether it came from a negated '~(...)' group.
    /// </summary>
    public class Part
    {
      string str = "";
      bool wildcardMatch = false;
      bool notMatch = false;

      public string Str
      {
        get { return str; }
        set { str = value; }
      }

      public bool WildcardMatch
      {
        get { return wildcardMatch; }
        set { wildcardMatch = value; }
      }

      public bool NotMatch
      {
        get { return notMatch; }
        set { notMatch = value; }
      }
    }
    
    const char EscapeChar      = '\\';
    const char NotChar         = '~';
    const char NotStartChar    = '(';
    const char NotEndChar      = ')';
    const char WildcardChar    = '*';
    /// <summary>
    /// Initialize throws Gateway_BadPattern once text remains after both parts are used.
    /// </summary>
    const int NumberOfParts    = 2;


    public SymbolPattern()
    {
      parts = new Part[NumberOfParts];
      for(int i=0; i<parts.Length; ++i)
        parts[i] = new Part();
    }

    /// <summary>
    /// A backslash is appended like any other character, then dropped when the next character is
    /// '*' or '~', so 'a\*' yields literal 'a*'. Example: 'AB*CD' gives part 0 'AB' with
    /// WildcardMatch and part 1 'CD'. Throws on empty input, on a '~' not followed by '(', on an
    /// unclosed group, or on a third part.
    /// </summary>
    public void Initialize(string pattern)
    {
      int patternLen = pattern.Length;
      int trailingWildcardLen = 0;
      int currentPart = 0;
      isPattern = true;

      if(patternLen == 0)
      {
        throw new MW.BrivaTec.MiddlewareException(MW.StatusCode.Gateway_BadPattern);
      }

      for(int i=0; i<patternLen; i++)
      {
        if(currentPart >= NumberOfParts)
        {
          throw new MW.BrivaTec.MiddlewareException(MW.StatusCode.Gateway_BadPattern);
        }

        if(pattern[i] == WildcardChar)
        {
          if(i > 0 && pattern[i-1] == EscapeChar)
          {
            // remove the escape character
            parts[currentPart].Str
              = parts[currentPart].Str.Substring(0, parts[currentPart].Str.Length-1)
              + pattern[i];
          }
          else
          {
            parts[currentPart].WildcardMatch = true;
            currentPart++;
            // If this position equals the pattern length after the loop, the pattern ends in a
            // wildcard.
            trailingWildcardLen = i+1;
          }
        }
        else if(pattern[i] == NotChar)
        {
          if(i > 0 && pattern[i-1] == EscapeChar)
          {
            // remove the escape character
            parts[currentPart].Str
              = parts[currentPart].Str.Substring(0, parts[currentPart].Str.Length-1)
              + pattern[i];
          }
          else if(i+1 < patternLen && pattern[i+1] == NotStartChar)
          {
            // close the last not-part
            if(parts[currentPart].Str.Length != 0)
              currentPart++;

            if(currentPart >= NumberOfParts)
            {
              throw new MW.BrivaTec.MiddlewareException(MW.StatusCode.Gateway_BadPattern);
            }

            // Skips '~(' so only the group's text is copied; the for loop's increment then steps
            // past ')'.
            i += 2;
            while(i < patternLen && pattern[i] != NotEndChar)
            {
              parts[currentPart].Str += pattern[i];
              i++;
            }

            if(i < patternLen && pattern[i] == NotEndChar)
            {
              parts[currentPart].NotMatch = true;
              currentPart++;
            }
            else
            {
              throw new MW.BrivaTec.MiddlewareException(MW.StatusCode.Gateway_BadPattern);
            }
          }
          else
          {
            throw new MW.BrivaTec.MiddlewareException(MW.StatusCode.Gateway_BadPattern);
          }
        }
        else
        {
          parts[currentPart].Str += pattern[i];
        }
      }

      // we have non-empty pattern
      if(currentPart == 0)
      {
        // Nothing advanced the part index, so IsMatch compares the whole string to part 0 for
        // equality.
        isPattern = false;
      }
      
      hasTrailingWildcard = (trailingWildcardLen == patternLen);

      patternString = pattern;
    }

    public Part GetPart(int i)
    {
      return parts[i];
    }


    public bool HasTrailingWildcard
    {
      get { return hasTrailingWildcard; }
    }

    public bool IsPattern
    {
      get { return isPattern; }
    }

    public string PatternString
    {
      get { return patternString; }
    }


    /// <summary>
    /// Parts before fromPart are not tested, and their text lengths count as already consumed from
    /// the start of str. Part 0 must be a prefix, and later parts are searched from leftIndex
    /// onward; negated parts invert each test. Example with 'AB*CD': 'ABXCD' matches, while 'ABD'
    /// fails because only one character follows 'AB'.
    /// </summary>
    public bool IsMatch(string str, int fromPart)
    {
      if(isPattern == false)
      {
        return str == parts[0].Str;
      }

      int strLen = str.Length;
      int leftIndex = 0;
      int findIndex;

      for(int p=0; p<NumberOfParts; p++)
      {
        Part part = parts[p];
        int partLen = part.Str.Length;

        if(p < fromPart)
        {
          leftIndex += partLen;
          continue;
        }

        // Empty non-negated parts, such as the part after a trailing '*', constrain nothing.
        if(part.NotMatch == false && partLen == 0)
        {
          continue;
        }

        // A last part not followed by '*' is anchored to the end of str.
        if(p == NumberOfParts-1 && hasTrailingWildcard == false)
        {
          if(!part.NotMatch)
          {
            if(strLen-leftIndex < partLen)
            {
              return false;
            }
            else
            {
              return str.EndsWith(part.Str);
            }
          }
          else
          {
            if(strLen-leftIndex < partLen)
            {
              return true;
            }
            // After a wildcard or negated part the forbidden text is checked only at the end;
            // otherwise it must not occur from leftIndex on. Example: 'AB~(C)' rejects 'ABXC',
            // since 'C' is found at index 3.
            if(parts[p-1].WildcardMatch || parts[p-1].NotMatch)
            {
              return !str.EndsWith(part.Str);
            }
            else
            {
              return (-1 == str.IndexOf(part.Str, leftIndex));
            }
          }
        }

        if(p == 0)
        {
          if(str.StartsWith(part.Str))
          {
            if(part.NotMatch)
            {
              return false;
            }
            else
            {
              leftIndex += partLen;
              continue;
            }
          }
          else
          {
            if(!part.NotMatch)
            {
              return false;
            }
            else
            {
              continue;
            }
          }
        }
        else
        {
          findIndex = str.IndexOf(part.Str, leftIndex);
          if(findIndex != -1)
          {
            if(part.NotMatch)
            {
              return false;
            }
            else
            {
              leftIndex = findIndex + partLen;
              continue;
            }
          }
          else
          {
            if(!part.NotMatch)
            {
              return false;
            }
            else
            {
              continue;
            }
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Always two entries, created by the constructor and filled by Initialize.
    /// </summary>
    Part[] parts;
    bool isPattern;
    bool hasTrailingWildcard = false;
    string patternString;
  }
}
