using System;

using Newtonsoft.Json;

namespace Janus.Crestron.BeltaLin
{
    public partial class Token
    {
        [JsonProperty("access_token", NullValueHandling = NullValueHandling.Ignore)]
        public string AccessToken { get; set; }

        /// <summary>
        /// Compared against epoch seconds on the local clock, so this value has to be an absolute
        /// time.
        /// </summary>
        [JsonProperty("expires_in", NullValueHandling = NullValueHandling.Ignore)]
        public double ExpiryTime { get; set; }
        
        [JsonProperty("token_type", NullValueHandling = NullValueHandling.Ignore)]
        public string TokenType { get; set; }
    }
    public partial class Token
    {
        public static Token FromJson(string json) => JsonConvert.DeserializeObject<Token>(json, Janus.Crestron.BeltaLin.Bindings.Converter.Settings);
    }
}
