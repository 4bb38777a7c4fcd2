/*
 * Converts the reply of the authorization-URL request, a success flag and a URL, to and from JSON
 * with Newtonsoft.Json. BeltaLin reads Success and URL from it, then takes the redirect_uri query
 * value out of the URL for the later token exchange. Both conversions return null instead of
 * throwing when Newtonsoft.Json fails.
 */
using Janus.Debug;
using Newtonsoft.Json;
using System;

namespace Janus.Crestron.BeltaLin
{
    public class AuthUrlResponse
    {
        protected static readonly Debug.Debug DBG = new Debug.Debug(typeof(AuthUrlResponse).FullName);

        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("url")]
        public string URL { get; set; } 

        /// <summary>
        /// Returns null on malformed JSON, so a caller reading Success on the result must expect
        /// null.
        /// </summary>
        public static AuthUrlResponse FromJson(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<AuthUrlResponse>(json);
            }
            catch (Exception e)
            {
                DBG.e(string.Format("AuthUrlResponse FromJson {0}", e.ToString()));
                return null;
            }
        }

        public string ToJson()
        {
            try
            {
                // Null properties are left out, so an object with no URL serialises as just the
                // success flag.
                return JsonConvert.SerializeObject(this, Formatting.None, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                });
            }
            catch (Exception e)
            {
                DBG.e(string.Format("AuthUrlResponse ToJson {0}", e.ToString()));
                return null;
            }
        }
    }
}
