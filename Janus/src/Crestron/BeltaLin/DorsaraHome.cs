/*
 * Models a home that is read from and written to JSON with Newtonsoft. Its rooms are kept both as
 * the deserialized list and as a dictionary keyed by room ID. FromJson and ToJson log any
 * exception and return null instead of throwing.
 */
using Janus.Debug;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Janus.Crestron.BeltaLin
{
    public class DorsaraHome
    {
        protected static readonly Debug.Debug DBG = new Debug.Debug(typeof(DorsaraHome).FullName);

        [JsonProperty("homeId")]
        public string ID { get; set; }

        [JsonProperty("homeName")]
        public string Name { get; set; }

        [JsonProperty("iaqScore")]
        public double IAQScore { get; set; }

        [JsonProperty("iaqColor")]
        public string IAQColor { get; set; }

        private List<DorsaraRoom> _rooms { get; set; }


        [JsonProperty("rooms", NullValueHandling = NullValueHandling.Ignore)]
        public List<DorsaraRoom> RoomsList { 
            get
            {
                return _rooms;
            }
            set
            {
                // Setting the list rebuilds Rooms from it. A later room with the same ID replaces
                // an earlier one, so two rooms with ID 3 leave one entry. A JSON null for "rooms"
                // is ignored, so this setter is not called and Rooms stays empty.
                _rooms = value;
                Rooms.Clear();
                foreach(DorsaraRoom r in _rooms)
                {
                    Rooms[r.ID] = r;
                }
            }
        }

        public Dictionary<int, DorsaraRoom> Rooms = new Dictionary<int, DorsaraRoom>();


        public static DorsaraHome FromJson(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<DorsaraHome>(json);
            } catch (Exception e) {
                DBG.e(string.Format("DorsaraHome FromJson {0}", e.ToString()));
                return null;
            }
        }

        public string ToJson()
        {
            try
            {
                return JsonConvert.SerializeObject(this, Formatting.None, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                });
            }
            catch (Exception e)
            {
                DBG.e(string.Format("DorsaraHome ToJson {0}", e.ToString()));
                return null;
            }
        }
    }
}
