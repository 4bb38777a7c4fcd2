using Janus.Debug;
using Newtonsoft.Json;

namespace Janus.Crestron.BeltaLin
{
	/// <summary>
	/// Reply model holding the home id chosen from the setup page.
	/// </summary>
	public class SetUserHomeWebviewResponse
	{
		protected static readonly Janus.Debug.Debug DBG = new Janus.Debug.Debug(typeof(SetUserHomeWebviewResponse).FullName);

		[JsonProperty("homeId")]
		public string HomeId;

		/// <summary>
		/// Constructs a new SetUserHomeWebviewResponse object from a client provided JSON string value.
		/// </summary>
		/// <param name="json">String JSON object to parse.</param>
		/// <returns>New instance of the SetUserHomeWebviewResponse.</returns>
		public static SetUserHomeWebviewResponse FromJson(string json)
		{
			// Malformed JSON is logged and gives null, so callers must check for null rather than
			// catch.
			try
			{
				return JsonConvert.DeserializeObject<SetUserHomeWebviewResponse>(json);
			}
			catch (System.Exception e)
			{
				DBG.e(string.Format("SetUserHomeWebviewResponse FromJson {0}", e));
				return null;
			}
		}

		/// <summary>
		/// Get the SetUserHomeWebviewResponse as a JSON string.
		/// </summary>
		/// <returns>String JSON object from the current SetUserHomeWebviewResponse instance.</returns>
		public string ToJson()
		{
			try
			{
				// A null HomeId is left out, so the output can be an empty JSON object.
				return JsonConvert.SerializeObject(this, Formatting.None, new JsonSerializerSettings
				{
					NullValueHandling = NullValueHandling.Ignore
				});
			}
			catch (System.Exception e)
			{
				DBG.e(string.Format("SetUserHomeWebviewResponse ToJson {0}", e));
				return null;
			}
		}
	}
}
