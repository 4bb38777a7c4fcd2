/*
 * Parses text made of an optional minus sign and digits into a long; null, other text or a failed
 * parse gives null.
 */
using System;
using System.Text.RegularExpressions;
using Janus.Debug;

namespace Janus.Utils
{
  class Long
  {
    public static Nullable<long> ParseOrNull(string value)
    {
      if (value != null)
      {
        var parseStrictRegex = new Regex(@"^-?\d+$"); //anchor the start and end of sting
        var matches = parseStrictRegex.Matches(value);
        if (matches.Count == 1)
        {
          try
          {
            // Digits beyond long range pass the pattern but make this throw; the error is logged
            // and null is returned.
            return Int64.Parse(value);
          }
          catch (Exception e)
          {
            Debug.Debug.LogException(e);
          }
        }
      }
      return null;
    }
  }
}
