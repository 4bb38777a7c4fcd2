using System;

namespace Janus.Utils
{
  class Int
  {
    public static Nullable<int> ParseOrNull(string value)
    {
      var parsed = Long.ParseOrNull(value);
      if (!parsed.HasValue)
      {
        return null;
      }
      return (int)parsed.Value;
    }
  }
}
