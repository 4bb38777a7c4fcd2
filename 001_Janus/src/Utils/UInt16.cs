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
            // The value is cast without a range check, so out-of-range values wrap; for example
            // 65536 gives 0.
            return v == null ? null : (ushort?)v;
        }
    }
}
