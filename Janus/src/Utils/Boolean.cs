/*
 * Parses text to a nullable bool: exactly "true" or "false", in any letter case, gives that value,
 * and null or any other text gives null.
 */
using System;
using System.Text.RegularExpressions;

namespace Janus.Utils
{
	class Boolean
	{
		public static bool? ParseOrNull (string value)
		{
			if (value != null)
			{
				Regex r = new Regex ("^(false|true)$");
				MatchCollection matches = r.Matches (value.ToLower ());

				if (matches.Count == 1)
				{
					try
					{
						return bool.Parse (value);
					}
					catch (Exception e)
					{
						Debug.Debug.LogException (e);
					}
				}
			}

			return null;
		}

	}
}
