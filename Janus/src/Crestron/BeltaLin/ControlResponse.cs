using Janus.Debug;
using Newtonsoft.Json;

namespace Janus.Crestron.BeltaLin
{
	/// <summary>
	/// Status and message reply sent as JSON to a client.
	/// </summary>
	public class ControlResponse
	{
		protected static readonly Janus.Debug.Debug DBG = new Janus.Debug.Debug(typeof(ControlResponse).FullName);

		[JsonProperty("Status")]
		public bool Status;

		[JsonProperty("Message")]
		public string Message;

		/// <summary>
		/// Constructs a new ControlResponse object from a client provided JSON string value.
		/// </summary>
		/// <param name="json">String JSON object to parse.</param>
		/// <returns>New instance of the ControlResponse.</returns>
		public static ControlResponse FromJson(string json)
		{
			// Malformed JSON is logged and gives null, so callers must check for null rather than
			// catch.
			try
			{
				return JsonConvert.DeserializeObject<ControlResponse>(json);
			}
			catch (System.Exception e)
			{
				DBG.e(string.Format("ControlResponse FromJson {0}", e));
				return null;
			}
		}

		/// <summary>
		/// Get the ControlResponse as a JSON string.
		/// </summary>
		/// <returns>String JSON object from the current ControlResponse instance.</returns>
		public string ToJson()
		{
			try
			{
				// Null fields are left out, so a null Message does not appear in the output at
				// all.
				return JsonConvert.SerializeObject(this, Formatting.None, new JsonSerializerSettings
				{
					NullValueHandling = NullValueHandling.Ignore
				});
			}
			catch (System.Exception e)
			{
				DBG.e(string.Format("ControlResponse ToJson {0}", e));
				return null;
			}
		}
	}
}
