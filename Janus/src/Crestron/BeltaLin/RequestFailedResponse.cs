using System;
using Janus.Debug;
using JsonConverter = Newtonsoft.Json.JsonConvert;

namespace Janus.Crestron.BeltaLin
{
    public class RequestFailedResponse
    {
        [Newtonsoft.Json.JsonProperty("message")]
        public string Message { get; set; }

        protected static readonly Janus.Debug.Debug DBG = new Janus.Debug.Debug(typeof(RequestFailedResponse).FullName);

        /// <summary>
        /// Parses an error reply body; returns null when the text is not valid JSON for this shape,
        /// so callers must null-check.
        /// </summary>
        public static RequestFailedResponse FromJson(string json)
        {
            try
            {
                var jsonObject = JsonConverter.DeserializeObject<RequestFailedResponse>(json);
                return jsonObject;
            }
            catch (Exception exception)
            {
                DBG.e($"RequestFailedResponse FromJson {exception.ToString()}");
                return null;
            }
        }

        public string ToJson()
        {
            try
            {
                // Null properties are omitted, so an unset Message serializes to an empty object.
                var json = JsonConverter.SerializeObject(this, Newtonsoft.Json.Formatting.None,
                    new Newtonsoft.Json.JsonSerializerSettings
                    {
                        NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
                    });

                return json;
            }
            catch (Exception exception)
            {
                DBG.e($"RequestFailedResponse ToJson {exception.ToString()}");
                return null;
            }
        }
    }
}
