/*
 * Turns the homes list from the gateway into a dictionary keyed by home ID, plus a short id and
 * name summary. BeltaLin wraps the bare reply array under "homes" before calling FromJson.
 * Assigning that property during deserialisation fills the Homes dictionary, which BeltaLin then
 * uses for every lookup. ToBasicJson produces the HomesListBasic text, and each conversion returns
 * null on failure.
 */
using System;
using System.Collections.Generic;

using Janus.Debug;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Janus.Crestron.BeltaLin
{
    public class UserHomesResponse
    {
        protected static readonly Debug.Debug DBG = new Debug.Debug(typeof(UserHomesResponse).FullName);

        /// <summary>
        /// Backing store for HomesList; being private, it is never serialised itself.
        /// </summary>
        private List<DorsaraHome> _homes { get; set; }

        [JsonProperty("homes")]
        public List<DorsaraHome> HomesList
        {
            get
            {
                return _homes;
            }

            // Rebuilds Homes from scratch on each assignment, and a later home with a repeated ID
            // replaces the earlier one. A null list throws here, which FromJson turns into a null
            // result.
            set
            {
                _homes = value;
                Homes.Clear();
                foreach (DorsaraHome home in _homes)
                {
                    Homes[home.ID] = home;
                }
            }
        }

        /// <summary>
        /// A public field, so ToJson writes it alongside "homes" under its own name Homes.
        /// </summary>
        public Dictionary<string, DorsaraHome> Homes = new Dictionary<string, DorsaraHome>();

        public static UserHomesResponse FromJson(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<UserHomesResponse>(json);
            }
            catch (Exception e)
            {
                DBG.e($"UserHomesResponse FromJson {e.ToString()}");
                return null;
            }
        }

        public string ToJson()
        {

            try
            {
                var jsonSettings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                };

                return JsonConvert.SerializeObject(this, Formatting.None, jsonSettings);
            }
            catch (Exception e)
            {
                DBG.e($"UserHomesResponse ToJson {e.ToString()}");
                return null;
            }
        }

        /// <summary>
        /// Keeps only id and name per home, e.g. [{"id":"SH#7","name":"Flat"}]. It returns null
        /// when no list was ever set, because the loop then throws.
        /// </summary>
        public string ToBasicJson()
        {
            try
            {
                JArray basicHomes = new JArray();

                foreach (DorsaraHome home in _homes)
                {
                    JObject simpleHome = new JObject();
                    simpleHome["id"] = home.ID;
                    simpleHome["name"] = home.Name;

                    basicHomes.Add(simpleHome);
                }
                var jsonSettings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                };

                return JsonConvert.SerializeObject(basicHomes, Formatting.None, jsonSettings);
            }
            catch (Exception e)
            {
                DBG.e($"UserHomesResponse ToBasicJson {e.ToString()}");
                return null;
            }
        }
    }
}
