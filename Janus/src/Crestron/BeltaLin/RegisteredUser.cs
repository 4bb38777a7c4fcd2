/*
 * Holds the account returned by user registration. Its Email becomes part of every gateway path
 * that BeltaLin builds. BeltaLin stores the raw registration reply and later rebuilds this object
 * with FromJson. Tenant and Username are left out of output when null, as are all null properties
 * in ToJson. Both conversions return null instead of throwing.
 */
using System;
using Newtonsoft.Json;
using Janus.Utils;

namespace Janus.Crestron.BeltaLin
{
  public class RegisteredUser
  {
    protected static readonly Debug.Debug DBG = new Debug.Debug(typeof(RegisteredUser).FullName);

    [JsonProperty("email")]
    public string Email { get; set; }

    [JsonProperty("level")]
    public string Level { get; set; }

    [JsonProperty("tenant", NullValueHandling = NullValueHandling.Ignore)]
    public string Tenant { get; set; }

    [JsonProperty("username", NullValueHandling = NullValueHandling.Ignore)]
    public string Username { get; set; }

    /// <summary>
    /// A malformed or empty stored value yields null rather than an exception during start-up
    /// loading.
    /// </summary>
    public static RegisteredUser FromJson(string json)
    {
      try
      {
        return JsonConvert.DeserializeObject<RegisteredUser>(json);
      }
      catch (Exception e)
      {
        DBG.e($"RegisteredUser FromJson {e.ToString()}");
        return null;
      }
    }

    /// <summary>
    /// Null fields are omitted, so a user with only email and level writes just those two keys.
    /// </summary>
    public string ToJson()
    {
      try
      {
        var settings = new JsonSerializerSettings
        {
          NullValueHandling = NullValueHandling.Ignore,
        };

        return JsonConvert.SerializeObject(this, Formatting.None, settings);
      }
      catch (Exception e)
      {
        DBG.e($"RegisteredUser ToJson {e.ToString()}");
        return null;
      }
    }
  }
}
