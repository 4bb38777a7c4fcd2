using System;

using Newtonsoft.Json;

namespace Janus.Crestron.BeltaLin
{
    public partial class AuthUrlResponse
    {
        [JsonProperty("url", NullValueHandling = NullValueHandling.Ignore)]
        public string URL { get; set; }
        /// <summary>
        /// A missing "success" leaves false, so the URL is discarded even on HTTP 200.
        /// </summary>
        [JsonProperty("success", NullValueHandling = NullValueHandling.Ignore)]
        public bool Success { get; set; }
    }

    public partial class AuthUrlResponse
    {
        public static AuthUrlResponse FromJson(string json) => JsonConvert.DeserializeObject<AuthUrlResponse>(json, Janus.Crestron.BeltaLin.Bindings.Converter.Settings);
    }
    public partial class AuthGrantCodeResponse
    {
        [JsonProperty("code", NullValueHandling = NullValueHandling.Ignore)]
        public string Code { get; set; }
        /// <summary>
        /// A missing "success" leaves false, which is treated as not yet granted.
        /// </summary>
        [JsonProperty("success", NullValueHandling = NullValueHandling.Ignore)]
        public bool Success { get; set; }
    }

    public partial class AuthGrantCodeResponse
    {
        public static AuthGrantCodeResponse FromJson(string json) => JsonConvert.DeserializeObject<AuthGrantCodeResponse>(json, Janus.Crestron.BeltaLin.Bindings.Converter.Settings);
    }
}
