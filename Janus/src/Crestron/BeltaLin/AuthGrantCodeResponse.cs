/*
 * JSON model for a grant-code reply holding a success flag and a code. Its Newtonsoft helpers in
 * both directions log any exception and return null instead of throwing.
 */
using Newtonsoft.Json;

namespace Janus.Crestron.BeltaLin
{
    public class AuthGrantCodeResponse
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }
        
        protected static readonly Janus.Debug.Debug DBG = new Janus.Debug.Debug(typeof(AuthGrantCodeResponse).FullName);

        public static AuthGrantCodeResponse FromJson(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<AuthGrantCodeResponse>(json);
            }
            catch (System.Exception e)
            {
                DBG.e(string.Format("AuthGrantCodeResponse FromJson {0}", e));
                return null;
            }
        }

        public string ToJson()
        {
            try
            {
                // Null fields are left out while Success is always written, so an object with
                // Success false and no Code serializes as {"success":false}.
                return JsonConvert.SerializeObject(this, Formatting.None, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                });
            }
            catch (System.Exception e)
            {
                DBG.e(string.Format("AuthGrantCodeResponse ToJson {0}", e));
                return null;
            }
        }
    }
}
