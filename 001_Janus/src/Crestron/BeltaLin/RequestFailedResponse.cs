using System;

using Newtonsoft.Json;

namespace Janus.Crestron.BeltaLin
{
    public partial class RequestFailedResponse
    {
        [JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }
    }
    public partial class RequestFailedResponse
    {
        /// <summary>
        /// Used only on failure paths, where Message may be null.
        /// </summary>
        public static RequestFailedResponse FromJson(string json) => JsonConvert.DeserializeObject<RequestFailedResponse>(json, Janus.Crestron.BeltaLin.Bindings.Converter.Settings);
    }
}
