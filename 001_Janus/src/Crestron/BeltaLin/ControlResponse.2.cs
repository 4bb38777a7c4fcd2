using System;

using Newtonsoft.Json;

namespace Janus.Crestron.BeltaLin
{
    public partial class ControlResponse
    {
        [JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }

        /// <summary>
        /// A missing "status" leaves false, which the handlers treat as a failed request.
        /// </summary>
        [JsonProperty("status", NullValueHandling = NullValueHandling.Ignore)]
        public bool Status { get; set; }
    }

    public partial class ControlResponse
    {
        public static ControlResponse FromJson(string json) => JsonConvert.DeserializeObject<ControlResponse>(json, Janus.Crestron.BeltaLin.Bindings.Converter.Settings);
    }
}
