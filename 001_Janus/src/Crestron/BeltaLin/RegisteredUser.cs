using System;

using Newtonsoft.Json;

namespace Janus.Crestron.BeltaLin
{
    public partial class RegisteredUser
    {
        [JsonProperty("email", NullValueHandling = NullValueHandling.Ignore)]
        public string Email { get; set; }

        [JsonProperty("tenant", NullValueHandling = NullValueHandling.Ignore)]
        public string Tenant { get; set; }

        /// <summary>
        /// Email is used as the user path segment in every gateway URL.
        /// </summary>
        [JsonProperty("username", NullValueHandling = NullValueHandling.Ignore)]
        public string Username { get; set; }
    }
    public partial class RegisteredUser
    {
        public static RegisteredUser FromJson(string json) => JsonConvert.DeserializeObject<RegisteredUser>(json, Janus.Crestron.BeltaLin.Bindings.Converter.Settings);
    }
}
