using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

namespace Janus.Crestron.BeltaLin
{
    public partial class UserHomesResponse
    {
        [JsonProperty("homes", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, DorsaraHome> Homes { get; set; }

        /// <summary>
        /// Builds a reduced JSON of home, room and device ids and names by string formatting, so
        /// names are not escaped. Empty collections give empty arrays, e.g. {"homes": []}.
        /// </summary>
        public string ToBasicJson()
        {
            int homesCount = (Homes != null) ? Homes.Count : 0;
            string[] homes = new string[homesCount];
            if (homesCount > 0)
            {
                int homeNum = 0;
                foreach (KeyValuePair<string, DorsaraHome> hv in Homes)
                {
                    DorsaraHome home = hv.Value;
                    int roomsCount = (home.Rooms != null) ? home.Rooms.Count : 0;
                    string[] rooms = new string[roomsCount];
                    if (roomsCount > 0)
                    {
                        int roomNum = 0;
                        foreach (DorsaraRoom room in home.RoomsList)
                        {
                            int devicesCount = (room.Devices != null) ? room.Devices.Count : 0;
                            string[] devices = new string[devicesCount];
                            if (devicesCount > 0)
                            {
                                int deviceNum = 0;
                                foreach (DorsaraDevice device in room.DevicesList)
                                {
                                    devices[deviceNum] = string.Format("{{\"id\": \"{0}\", \"name\": \"{1}\"}}", device.Id, device.Name);
                                    deviceNum++;
                                }
                            }
                            rooms[roomNum] = string.Format("{{\"id\": {0}, \"name\": \"{1}\", \"devices\": [{2}]}}", room.ID, room.Name, string.Join(",", devices));
                            roomNum++;
                        }
                    }
                    // Needs HomeProfile to be present for every home.
                    homes[homeNum] = string.Format("{{\"id\": \"{0}\", \"name\": \"{1}\", \"rooms\": [{2}]}}", hv.Key, home.HomeProfile.DeviceName, string.Join(",", rooms));
                    homeNum++;
                }
            }

            return string.Format("{{\"homes\": [{0}]}}", string.Join(",", homes));
        }
    }
    public partial class UserHomesResponse
    {
        /// <summary>
        /// Expects the {"homes": ...} wrapper added by the caller.
        /// </summary>
        public static UserHomesResponse FromJson(string json) => JsonConvert.DeserializeObject<UserHomesResponse>(json, Janus.Crestron.BeltaLin.Bindings.Converter.Settings);
    }
}
