/*
 * Maps a device type name and a numeric configuration to the sensor readings that device offers
 * and the labels of the outputs it controls. The constructor fills both dictionaries through
 * nested switches on the type and then the configuration. An unrecognised type leaves both
 * dictionaries empty. A recognised type with an unlisted configuration still fills Sensors but
 * leaves Controls empty.
 */
using System.Collections.Generic;

namespace Janus.Crestron.BeltaLin
{

    public class DorsaraDeviceDefinition
    {

        /// <summary>
        /// Keyed by sensor name, with a value that says whether the device reports that reading.
        /// Each of the four known types sets all five keys, so lookups by those names do not throw.
        /// </summary>
        public System.Collections.Generic.Dictionary<string,bool> Sensors = new Dictionary<string,bool>();

        /// <summary>
        /// Keys are "Primary" and, for some configurations, "Secondary". Values are display labels.
        /// </summary>
        public System.Collections.Generic.Dictionary<string,string> Controls = new Dictionary<string,string>();

        public string DeviceType;

        public int DeviceConfig;

        /// <summary>
        /// Starts as true. Of the known types, only RoomSensor turns it off, and HardwiredSensor
        /// and unknown types keep the default.
        /// </summary>
        public bool UseFanState = true;

        public DorsaraDeviceDefinition(string deviceType, int deviceConfig)
        {
            this.DeviceType = deviceType;
            this.DeviceConfig = deviceConfig;

            // Matching is exact and case-sensitive, so "wallcontrol" falls through and leaves both
            // dictionaries empty.
            switch (deviceType)
            {
                // Has every sensor except PM2.5. Each configuration from 1 to 7 gets a Fan as
                // primary, and configurations 2, 5, 6 and 7 also get a Light as secondary.
                case "WallControl":
                    Sensors["Temperature"]=true;
                    Sensors["Humidity"]=true;
                    Sensors["CO2"]=true;
                    Sensors["TVOC"]=true;
                    Sensors["PM25"]=false;
                    this.UseFanState = true;

                    switch(deviceConfig)
                    {
                        case 1:
                            Controls["Primary"]="Fan";
                            break;

                        case 2:
                            Controls["Primary"]="Fan";
                            Controls["Secondary"]="Light";
                            break;
                        case 3:
                            Controls["Primary"]="Fan";
                            break;

                        case 4:
                            Controls["Primary"]="Fan";
                            break;

                        case 5:
                            Controls["Primary"]="Fan";
                            Controls["Secondary"]="Light";
                            break;

                        case 6:
                            Controls["Primary"]="Fan";
                            Controls["Secondary"]="Light";
                            break;

                        case 7:
                            Controls["Primary"]="Fan";
                            Controls["Secondary"]="Light";
                            break;
                    }
                    break;

                // Reports no sensors, but the keys are still written as false.
                case "SmartPlug":
                    Sensors["Temperature"]=false;
                    Sensors["Humidity"]=false;
                    Sensors["CO2"]=false;
                    Sensors["TVOC"]=false;
                    Sensors["PM25"]=false;

                    this.UseFanState =true;
                    
                    // Only configurations 2 and 5 add a secondary output.
                    switch(deviceConfig)
                    {
                        case 1:
                            Controls["Primary"] = "ERV/HRV Only";
                            break;

                        case 2:
                            Controls["Primary"] = "Boost for ERV/HRV";
                            Controls["Secondary"] = "ERV/HRV 120V AC";
                            break;

                        case 3:
                            Controls["Primary"] = "Supply Fannly";
                            break;

                        case 4:
                            Controls["Primary"] = "MUAD";
                            break;

                        case 5:
                            Controls["Primary"] = "MUAD";
                            Controls["Secondary"] = "Smart Outlet";
                            break;
                        case 6:
                            Controls["Primary"] = "120V Device Only";
                            break;
                    }
                    break;

                // Has all five sensors. Configuration 1 deliberately adds no controls.
                case "RoomSensor":
                    Sensors["Temperature"]=true;
                    Sensors["Humidity"]=true;
                    Sensors["CO2"]=true;
                    Sensors["TVOC"]=true;
                    Sensors["PM25"]=true;

                    this.UseFanState =false;

                    switch(deviceConfig)
                    {
                        case 1:
                            break;
                        
                        case 2:
                            Controls["Primary"]="Smart Outlet";
                            break;

                        case 3:
                            Controls["Primary"]="Other Device";
                            break;
                    }
                
                    break;
                // Has all five sensors and no controls for any configuration. UseFanState keeps
                // its default.
                case "HardwiredSensor":
                    Sensors["Temperature"]=true;
                    Sensors["Humidity"]=true;
                    Sensors["CO2"]=true;
                    Sensors["TVOC"]=true;
                    Sensors["PM25"]=true;
                    break;
            }

        }
    }
}
