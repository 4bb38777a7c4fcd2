/*
 * Models one room of a home for Newtonsoft JSON. Its devices are kept both as the list read from
 * "devices" and as a dictionary keyed by device ID. DorsaraHome builds its Rooms dictionary from
 * these objects by their ID.
 */
using Janus.Debug;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Janus.Crestron.BeltaLin
{
    public class DorsaraRoom
    {
        protected static readonly Debug.Debug DBG = new Debug.Debug(typeof(DorsaraRoom).FullName);

        [JsonProperty("roomId")]
        public int ID { get; set; }

        [JsonProperty("roomType")]
        public string Type { get; set; }

        [JsonProperty("roomName")]
        public string Name { get; set; }

        [JsonProperty("iaqScore")]
        public double IAQScore { get; set; }

        [JsonProperty("iaqColor")]
        public string IAQColor { get; set; }

        private List<DorsaraDevice> _devices { get; set; }


        [JsonProperty("devices", NullValueHandling = NullValueHandling.Ignore)]
        public List<DorsaraDevice> DevicesList {
            get
            {
                return _devices;
            }
            set
            {
                // Rebuilds Devices on each assignment, and a duplicate device ID keeps the last
                // device. A JSON null for "devices" skips this setter and leaves Devices empty.
                _devices = value;
                Devices.Clear();
                foreach (DorsaraDevice d in _devices)
                {
                    Devices[d.ID] = d;
                }
            }
        }
        /// <summary>
        /// Like Rooms on DorsaraHome, this public field is also written by ToJson alongside
        /// "devices".
        /// </summary>
        public Dictionary<string, DorsaraDevice> Devices = new Dictionary<string, DorsaraDevice>();


        public static DorsaraRoom FromJson(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<DorsaraRoom>(json);
            } catch (Exception e) {
                DBG.e(string.Format("DorsaraRoom FromJson {0}", e.ToString()));
                return null;
            }
        }

        public string ToJson()
        {
            try
            {
                // Null properties are left out of the output. On any serializer exception the
                // error is logged and null is returned, so callers must check for null.
                return JsonConvert.SerializeObject(this, Formatting.None, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                });
            }
            catch (Exception e)
            {
                DBG.e(string.Format("DorsaraRoom ToJson {0}", e.ToString()));
                return null;
            }
        }
    }
}
