/*
 * Reads the message field from an error reply so BeltaLin can include it in failure logs and
 * status text. Conversion in either direction returns null instead of throwing, so callers must
 * handle a null result. Only the message key is mapped, and other keys in the reply are ignored
 * when reading.
 */
using System;
using Janus.Debug;
using Newtonsoft.Json;

namespace Janus.Crestron.BeltaLin
{
    public class RequestFailedResponse
    {
        [JsonProperty("message")]
        public string Message { get; set; }

        protected static readonly Janus.Debug.Debug DBG = new Janus.Debug.Debug(typeof(RequestFailedResponse).FullName);

        /// <summary>
        /// Gives null for malformed JSON, including an error body that is not JSON at all.
        /// </summary>
        public static RequestFailedResponse FromJson(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<RequestFailedResponse>(json);
            }
            catch (Exception exception)
            {
                DBG.e($"RequestFailedResponse FromJson {exception.ToString()}");
                return null;
            }
        }

        /// <summary>
        /// A null Message serialises as "{}" because null values are ignored.
        /// </summary>
        public string ToJson()
        {
            try
            {
                return JsonConvert.SerializeObject(this, Formatting.None,
                    new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    });
            }
            catch (Exception exception)
            {
                DBG.e($"RequestFailedResponse ToJson {exception.ToString()}");
                return null;
            }
        }
    }
}
