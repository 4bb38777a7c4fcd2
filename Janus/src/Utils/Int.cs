/*
 * Parses text as a whole number, returning null if it is not one or lies outside int range.
 */
using System;

namespace Janus.Utils
{
  class Int
  {
    public static Nullable<int> ParseOrNull(string value)
    {
      var parsed = Long.ParseOrNull(value);
      if (!parsed.HasValue || parsed.Value < int.MinValue || parsed.Value > int.MaxValue)
      {
        return null;
      }
      return (int)parsed.Value;
    }
  }
}
