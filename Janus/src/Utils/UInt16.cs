using Janus.Debug;
using System;

namespace Janus.Utils
{
    class UInt16
    {
        /// <summary>
        /// Attempt to parse a string that should represent a numerical value as UInt16 and fail safe
        /// back to a null.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static ushort? ParseOrNull(string value)
        {
            var v = Long.ParseOrNull(value);
            // An out-of-range value, for example 65536 or -1, gives null.
            return v == null || v < ushort.MinValue || v > ushort.MaxValue ? null : (ushort?)v;
        }
    }
}
