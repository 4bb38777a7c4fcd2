/*
 * Maps a device record to and from JSON with Newtonsoft.Json, giving each member its JSON key
 * through an attribute. Some values are kept in the wire form inside private members, DND as
 * "On"/"Off" text and button states as integers, and are exposed as bool properties. Capability
 * properties such as sensor flags, fan state and button names come from a DorsaraDeviceDefinition
 * built from DeviceType and DeviceConfig the first time one of them is read. FromJson and ToJson
 * catch serializer exceptions, log them and return null.
 */
using Newtonsoft.Json;
using System;
using Crestron.SimplSharp;
using System.Diagnostics;
using Crestron.SimplSharp.Reflection;

using Crestron.SimplSharp.Cryptography;

using Janus.Debug;
using Janus.Utils;

namespace Janus.Crestron.BeltaLin
{
    public class DorsaraDevice
    {

        /// <summary>
        /// Holds the definition once it is built; it stays null until _deviceDefinition is first
        /// read.
        /// </summary>
        private DorsaraDeviceDefinition _deviceDefinitionStorage;
        private DorsaraDeviceDefinition _deviceDefinition
        {
            get
            {
                // The definition is built on first access and then cached, so changing DeviceType
                // or DeviceConfig afterwards does not rebuild it, and the capability properties
                // keep their first answers.
                if (_deviceDefinitionStorage == null)
                {
                    _deviceDefinitionStorage = new DorsaraDeviceDefinition(DeviceType, DeviceConfig);
                }
                return _deviceDefinitionStorage;
            }
        }

        [JsonProperty("deviceId")]
        public string ID { get; set; }


        [JsonProperty("deviceName")]
        public string Name { get; set; }


        [JsonProperty("deviceType")]
        public string DeviceType { get; set; }


        [JsonProperty("deviceStatus")]
        public string DeviceStatus { get; set; }


        [JsonProperty("description")]
        public string Description { get; set; }


        [JsonProperty("realDeviceName")]
        public string RealName { get; set; }


        [JsonProperty("deviceConfig")]
        public int DeviceConfig { get; set; }


        [JsonProperty("systemType")]
        public string SystemType { get; set; }


        [JsonProperty("model")]
        public string Model { get; set; }


        /// <summary>
        /// The JSON carries DND as text; Json.NET still reads and writes this private member
        /// because it has the attribute, and DNDStatus converts it.
        /// </summary>
        [JsonProperty("dndStatus")]
        private string _dndStatus { get; set; }

        public bool DNDStatus
        {
            // Only the exact, case-sensitive "On" reads as true; "on", "Off", null or any other
            // text reads as false.
            get { return _dndStatus == "On"; }
            set
            {
                // Writing always stores "On" or "Off", whatever text was read before.
                _dndStatus = value ? "On" : "Off";
            }
        }


        [JsonProperty("ledIntensity")]
        public double LEDIntensity { get; set; }


        [JsonProperty("tvoc")]
        public double TVOC { get; set; }


        [JsonProperty("tvocColor")]
        public string TVOCColor;


        [JsonProperty("tvocSensitivity")]
        public double TVOCSensitivity { get; set; }


        [JsonProperty("co2")]
        public double CO2 { get; set; }


        [JsonProperty("co2Color")]
        public string CO2Color { get; set; }


        [JsonProperty("co2Sensitivity")]
        public double CO2Sensitivity { get; set; }


        [JsonProperty("pm25")]
        public double PM25 { get; set; }


        [JsonProperty("pm25Color")]
        public string PM25Color { get; set; }


        [JsonProperty("pm25Sensitivity")]
        public double PM25Sensitivity { get; set; }


        [JsonProperty("humidity")]
        public double Humidity { get; set; }


        [JsonProperty("humidityColor")]
        public string HumidityColor { get; set; }


        [JsonProperty("humiditySensitivity")]
        public double HumiditySensitivity { get; set; }


        [JsonProperty("temperature")]
        public double Temperature { get; set; }


        [JsonProperty("temperatureColor")]
        public string TemperatureColor { get; set; }

        // we can't use 'enum' because the value is used in the json as a value and not as a string, ie '1' not "On" or "Off"

        [JsonProperty("bttn1AppState", NullValueHandling = NullValueHandling.Ignore)]
        private int _bttn1State { get; set; }

        public bool Bttn1State
        {
            get
            {
                // Only the value 1 reads as true; 0, 2 or any other number reads as false, and the
                // setter writes back 1 or 0.
                return _bttn1State == 1;
            }
            set
            {
                // we can't use 'enum' because the value is used in the json as a value and not as a string, ie '1' not "On" or "Off"
                _bttn1State = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Button 2 uses the same 1/0 integer rule as button 1.
        /// </summary>
        [JsonProperty("bttn2AppState", NullValueHandling = NullValueHandling.Ignore)]
        private int _bttn2State { get; set; }

        public bool Bttn2State
        {
            get
            {
                return _bttn2State == 1;
            }
            set
            {
                _bttn2State = value ? 1 : 0;
            }
        }

        public bool HasSensors
        {
            get
            {
                // Reads the definition's "Temperature" flag; if the key is missing the result is
                // false rather than an exception.
                if (_deviceDefinition.Sensors.ContainsKey("Temperature"))
                    return _deviceDefinition.Sensors["Temperature"];
                else
                    return false;
            }
        }

        public bool HasSensorsPM25
        {
            get
            {
                if (_deviceDefinition.Sensors.ContainsKey("PM25"))
                    return _deviceDefinition.Sensors["PM25"];
                else
                    return false;
            }
        }

        public bool UseFanState
        {
            get
            {
                return _deviceDefinition.UseFanState;
            }
        }

        public string Bttn1Name
        {
            get
            {
                // The "Primary" control's name labels button 1; with no such entry the name is
                // empty, which makes Bttn1Exists false.
                if (_deviceDefinition.Controls.ContainsKey("Primary"))
                    return _deviceDefinition.Controls["Primary"];
                else
                    return string.Empty;
            }
        }
        public bool Bttn1Exists
        {
            get
            {
                // A button exists only when its name is neither null nor empty, so an entry mapped
                // to "" counts as absent.
                return !string.IsNullOrEmpty(Bttn1Name);
            }
        }

        public string Bttn2Name
        {
            get
            {
                if (_deviceDefinition.Controls.ContainsKey("Secondary"))
                    return _deviceDefinition.Controls["Secondary"];
                else
                    return string.Empty;
            }
        }
        public bool Bttn2Exists
        {
            get
            {
                return !string.IsNullOrEmpty(Bttn2Name);
            }
        }



        protected static readonly Janus.Debug.Debug DBG = new Janus.Debug.Debug(typeof(DorsaraDevice).FullName);

        /// <summary>
        /// Returns null instead of throwing on malformed JSON or a type mismatch, after logging the
        /// exception, so callers must check for null.
        /// </summary>
        public static DorsaraDevice FromJson(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<DorsaraDevice>(json);
            }
            catch (Exception e)
            {
                DBG.e(String.Format("DorsaraDevice FromJson {0}", e.ToString()));
                return null;
            }
        }

        public string ToJson()
        {
            try
            {
                // Null members, such as an unset Description or colour string, are left out of the
                // output instead of being written as null; any serializer error is logged and
                // gives a null result.
                return JsonConvert.SerializeObject(this,Formatting.None,new JsonSerializerSettings { 
			        NullValueHandling = NullValueHandling.Ignore
			    });
            }
            catch (Exception e)
            {
                DBG.e(String.Format("DorsaraDevice ToJson {0}", e.ToString()));
                return null;
            }
        }
    }

}
