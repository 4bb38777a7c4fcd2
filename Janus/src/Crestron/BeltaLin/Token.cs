/*
 * Holds an access token reply and stamps it with an absolute expiry when it is read. FromJson sets
 * ExpiryTime to the current seconds since 1970 plus expires_in. BeltaLin compares that value with
 * its own clock, computed the same way, to decide when to fetch a new token.
 */
using Newtonsoft.Json;
using System;

namespace Janus.Crestron.BeltaLin
{

    public class Token
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty("scope")]
        public string Scope { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("expires_in")]
        public double ExpiresIn { get; set; }

        /// <summary>
        /// Absolute expiry in seconds since 1970, computed in FromJson rather than read from the
        /// reply; ToJson writes it under its own name.
        /// </summary>
        public double ExpiryTime { get; set; }

        protected static readonly Janus.Debug.Debug DBG = new Janus.Debug.Debug(typeof(Token).FullName);
         
        /// <summary>
        /// For example, a reply with expires_in 3600 read at 1000 s gets ExpiryTime 4600. If the
        /// JSON deserialises to null, the stamping line throws and the method returns null.
        /// </summary>
        public static Token FromJson(string json)
        {
            try
            {
                
                var token = JsonConvert.DeserializeObject<Token>(json);
                token.ExpiryTime = token.unixTimestamp().TotalSeconds + token.ExpiresIn;
                return token;
            }
            catch (Exception e)
            {
                DBG.e(String.Format("Token FromJson {0}", e.ToString()));
                return null;
            }
        }
        public string ToJson()
        {
            try
            {
                return JsonConvert.SerializeObject(this,Formatting.None,new JsonSerializerSettings { 
			        NullValueHandling = NullValueHandling.Ignore
			    });
            }
            catch (Exception e)
            {
                DBG.e(String.Format("Token ToJson {0}", e.ToString()));
                return null;
            }
        }

        private TimeSpan unixTimestamp()
        {
                        
            return unixTimestamp(DateTime.Now);
        }

        /// <summary>
        /// Counts from a 1970 epoch without a time zone against DateTime.Now, matching the
        /// calculation BeltaLin uses for comparison.
        /// </summary>
        private TimeSpan unixTimestamp(DateTime now)
        {
            DateTime unixEpoch = new DateTime(1970,1,1,0,0,0);
            return now.Subtract(unixEpoch);
        }
        
    }
        
}
