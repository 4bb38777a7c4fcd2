/*
 * Drives an extension tile and page for one room's air-quality devices, fed by a BeltaLin
 * instance. Once the instance is assigned, its connection, update and property events flow into
 * retrieveRoomDetails and the view refreshers; the room is cached, and its JSON text is compared
 * so unchanged updates are skipped. Initialize builds the protocol, loads the room, builds
 * per-device translations and then binds or refreshes the UI. setTileProperties,
 * setDeviceProperties and fireRoomEvents return early until the UI exists. Page buttons, driver
 * property writes and the public index-based functions all look a device up by id or by 1-based
 * index and forward commands to the instance. Shared state is _roomDetails, _jsonRoomDetails, the
 * selected _deviceId and _gaugeParameter.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.RAD.Common.Interfaces;
using Crestron.SimplSharp;                                  // For Basic SIMPL# Classes
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.DeviceTypes.Gateway;
using Crestron.RAD.Common.Attributes.Programming;
using Janus.ExtensionUI;
using Janus.Crestron.BeltaLin;
using PlatformSolution;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using Debug = Janus.Debug.Debug;

namespace ExtensionSolution
{               
    public class Extension : EUIExtensionDevice, ICloudConnected, ISerial
    {
        #region Protected variables

        /// <summary>
        /// One static logger shared by every instance of the class; the console "debug" command in
        /// ConsoleCommand is routed to its Debug class.
        /// </summary>
        protected static readonly Debug DBG = new Debug(typeof(Extension).FullName);
        #endregion

        /// <summary>
        /// Connection state changes report connected only when the new state equals this value.
        /// </summary>
        public const int OPERATIONAL = Janus.MessageHandler.MessageHandlerBase.OPERATIONAL;
        /// <summary>
        /// Holds the last raw status passed to SetConnectionStatus, while the base Connected value
        /// is also forced false when there is no room data or no UI.
        /// </summary>
        private bool _connected                 = false;
        /// <summary>
        /// Set in OnUICreated or OnUIExists; every view refresher and DeviceAvailable checks it
        /// first, because the control fields are null until then.
        /// </summary>
        private bool _uiCreated                 = false;
        /// <summary>
        /// Once true, a changed room rebuilds the device picker's list in retrieveRoomDetails.
        /// </summary>
        private bool _uiBound                   = false;
        /// <summary>
        /// When non-empty, GetUiDefinition returns this text instead of the base definition;
        /// loadXml sets it and raises the definition-changed event.
        /// </summary>
        private string importedXml              = "";

        // ------------ START -- Translations -------------

       /* The following translations are hardcoded default translations.  
        * If no uiDefinition/Translation is provided as configuration to Crestron Studio Pro, these will be used.  
        * If a uiDefinition/Translation is provided as configuration and matches what is in the uiDefinition.xml,
        * then loadXml loadTranslation will be called if the configration has been provided
        */
        private Dictionary<string, string> _defaultTranslations = new Dictionary<string, string>
        {
            { "HomePageSubtitle", "Indoor Air Quality" },
            { "StatusSubheaderLabel", "Status" },
            { "AirQualitySubheaderLabel", "Air Quality" },
            { "ControlSubheaderLabel", "Control" },
            { "Temperature", "Temperature" },
            { "DoNotDisturb", "Do Not Disturb" },
            { "LEDBrightness", "LED Brightness" }
        };

        /// <summary>
        /// Each value n names a control "LEDBrightness{n}" found in OnUICreated, and the same n is
        /// the intensity that button sends, so 0 through 10 need eleven matching controls in the UI
        /// definition.
        /// </summary>
        private List<int> LED_BRIGHTNESS_VALUES = new List<int> { 0,  1,  2,  3,  4,  5,  6,  7,  8,  9, 10 };
        /// <summary>
        /// Each entry names a control "DoNotDisturb{entry}", and the entry text is what its button
        /// passes to SetDeviceDnD, e.g. "5Hours" is parsed there as 5 and "Hour".
        /// </summary>
        private List<string> DND_VALUES = new List<string> { "Off", "1Hour",  "5Hours",  "12Hours",  "1Day",  "3Days",  "5Days", "On" };

        /// <summary>
        /// Filled by createTranslations in Initialize or replaced whole by loadTranslation;
        /// GetLanguageTranslations uses the base translations only while this is empty.
        /// </summary>
        private Dictionary<string, string> _translations = new Dictionary<string, string>();
        // ------------ END -- Translations -------------


        // ------------ START -- Pairing -------------
        public GatewayPairedDeviceInformation PairedDeviceInformation;
        // ------------ END -- Pairing -------------


        private BeltaLin _instance;
        /// <summary>
        /// Assigning the BeltaLin instance wires the driver to it; retrieveRoomDetails,
        /// SetConnectionStatus calls and every command method dereference _instance, so it must be
        /// set before Initialize or the UI callbacks run.
        /// </summary>
        protected BeltaLin instance
        {
            get
            {
                return _instance;
            }
            set
            {
                // A null assignment is ignored and the previous instance stays in place.
                if (value != null)
                {
                    _instance = value;
                    _instance.ConnectionStatusChanged += (sender, args) => 
                    {
                        // Any state other than OPERATIONAL is reported as disconnected.
                        SetConnectionStatus(OPERATIONAL == args.NewState);
                    };
                    _instance.UpdateReceived += (sender, args) =>
                    {
                        // An update is acted on when it covers all rooms or names this room; other
                        // rooms' updates are dropped.
                        if (args.UpdateAll || args.RoomId == _roomId)
                        {
                            if (args.Online)
                            {
                                retrieveRoomDetails();
                            }
                            else
                            {
                                DBG.i(string.Format("Extension {0}: room not found", _roomId));
                                // Clearing the cached JSON makes setTileProperties show
                                // "Disconnected" and makes SetConnectionStatus report false
                                // whatever the instance says.
                                _jsonRoomDetails = "";
                                setTileProperties();
                                SetConnectionStatus(_instance.Operational);
                            }
                        }
                    };
                    _instance.PropertiesChanged += (sender, args) =>
                    {
                        // The scale is stored before the refresh because airQualityFormatValue
                        // reads it when it formats the temperature line.
                        _temperatureScale = args.TemperatureScale;
                        setDeviceProperties();
                    };
                    // Takes the instance's current state and scale now, since the handlers above
                    // only fire on later changes.
                    SetConnectionStatus(_instance.Operational);
                    _temperatureScale = _instance.TemperatureScale;
                    Commit();
                }
            }
        }

        /// <summary>
        /// Normal path: refreshes only when the room's JSON has changed.
        /// </summary>
        private void retrieveRoomDetails()
        {
            retrieveRoomDetails(false);
        }

        /// <summary>
        /// Reloads the room from the instance and refreshes the views only when its JSON text
        /// differs from the cached copy, or when forceRefresh is true. A missing room clears the
        /// cache, so the tile goes to "Disconnected". Either way, it ends by pushing the connection
        /// status.
        /// </summary>
        private void retrieveRoomDetails(bool forceRefresh)
        {
            DorsaraRoom roomDetails = _instance.GetRoom(_roomId);
            if (roomDetails != null)
            {
                DBG.i(string.Format("Extension {0}: updating...", _roomId));
                _roomDetails = roomDetails;
                string jsonRoomDetails = roomDetails.ToJson();
                // Comparing serialised text makes a poll with identical data a no-op: no UI
                // writes, no picker rebuild and no colour events.
                if (jsonRoomDetails != _jsonRoomDetails || forceRefresh)
                {
                    // On initialisation, or when the selected device has left the room, default the
                    // _deviceId to the first device
                    if (getDeviceById(_deviceId) == null && _roomDetails.DevicesList.Count > 0) {
                        _deviceId = _roomDetails.DevicesList[0].ID;
                    }
                    _jsonRoomDetails = jsonRoomDetails;
                    // Once the page is bound, the device selection list follows the room's devices
                    if (_uiBound) {
                        // The list is cleared first so devices that have left the room drop out of
                        // the picker.
                        _deviceSelectButton.Source.Clear();
                        foreach (DorsaraDevice device in _roomDetails.DevicesList) {
                            _deviceSelectButton.Source.AddObject(new DeviceInfo(device.Name, device.ID));
                        }
                    }
                    // Tile, page and colour events are refreshed after the new room and selected
                    // device are in place, because all three read _roomDetails and _deviceId.
                    setTileProperties();
                    setDeviceProperties();
                    fireRoomEvents();
                }
            }
            else
            {
                DBG.i(string.Format("Extension {0}: room details missing", _roomId));
                // An empty cached JSON is the shared "no room" marker read by setTileProperties,
                // setDeviceProperties and SetConnectionStatus.
                _jsonRoomDetails = "";
                setTileProperties();
            }
            // Called on both branches so Connected always reflects the new room state.
            SetConnectionStatus(_instance.Operational);
        }

        /// <summary>
        /// Chooses which room this driver follows; retrieveRoomDetails and the UpdateReceived
        /// filter both read the backing field.
        /// </summary>
        protected int roomId
        {
            get
            {
                return _roomId;
            }
            set
            {
                _roomId = value;
            }
        }

        /// <summary>
        /// Room id 0 is used until something sets roomId.
        /// </summary>
        private int _roomId = 0;
        /// <summary>
        /// Null until the first room load picks the first device; set by the picker and read by the
        /// LED, DND and toggle commands at the time they run.
        /// </summary>
        private string _deviceId = null;
        /// <summary>
        /// Chosen by the four sensor buttons; any value outside the four handled cases is drawn as
        /// humidity by the gauge switch.
        /// </summary>
        private string _gaugeParameter = "humidity";
        /// <summary>
        /// "C" shows the temperature with one decimal; any other value converts the reading to
        /// Fahrenheit.
        /// </summary>
        private string _temperatureScale = "F";

        /// <summary>
        /// Serialised form of the last room seen; empty means no room is known.
        /// </summary>
        private string _jsonRoomDetails = "";
        private DorsaraRoom _roomDetails = null;

        private EUIDefinition _ui;
        private EUILayout _homePage;
        private EUIListButton _deviceSelectButton;
        private EUISubHeader _statusSubHeader;
        private EUITextDisplay _temperatureDisplay;
        private EUISubHeader _airQualitySubHeader;
        private EUIButton _humidityButton;
        private EUIButton _co2Button;
        private EUIButton _pm25Button;
        private EUIButton _tvocButton;
        private EUIRadialGauge<int> _airQualityGauge;
        private EUISubHeader _controlSubHeader;
        private EUIToggle _primaryFunction;
        private EUIToggle _secondaryFunction;

        private EUIStatusAndButton _ledBrightness;
        /// <summary>
        /// Keyed by intensity; filled in OnUICreated and given command handlers in OnUIBound.
        /// </summary>
        private Dictionary<int, EUIButton> _ledBrightnessButtons = new Dictionary<int, EUIButton>();
        private EUIStatusAndButton _doNotDisturb;
        /// <summary>
        /// Keyed by the DND_VALUES text; filled in OnUICreated and given command handlers in
        /// OnUIBound.
        /// </summary>
        private Dictionary<string, EUIButton> _doNotDisturbButtons = new Dictionary<string, EUIButton>();

        public Extension(string id, string name, string information) 
        {
            DBG.d("Create Extension: " + id + ", " + name);
        }

        public Extension() {
            
        }

        /// <summary>
        /// Builds the transport and protocol and initialises the protocol with DriverData before
        /// subscribing to its attribute events. The room is loaded before createTranslations
        /// because the per-device keys come from the room's device list. The UI is then refreshed
        /// directly if it already exists, or bound otherwise.
        /// </summary>
        public void Initialize()
        {
            ConnectionTransport = new GenericTransport();
            ExtensionProtocol protocol = new ExtensionProtocol(ConnectionTransport, this.Id);
            DeviceProtocol = protocol;
            DeviceProtocol.Initialize(DriverData);
            protocol.UserAttributeChanged += onUserAttributeChanged;
            // The platform pairs the extension once the selected home's rooms are known: load the room before the device translations and the UI are made
            retrieveRoomDetails();
            // Replaces any earlier translations with defaults plus the device keys, then tells the
            // base class to fetch them again.
            _translations = createTranslations();
            RaiseLanguageTranslationsChangedEvent();
            // Ensure the UI has been eventualy bound to 'uiBound' if the Bind has happened before the protocol was initialised
            if (_uiCreated) {
                OnUIExists();
            } else {
                BindToUI();
            }
            // The colours seen now are the first sighting, so a change at the next poll fires its event
            fireRoomEvents();

            // Commits whatever the refresh calls above changed.
            Commit();
        }        

        /// <summary>
        /// Writes the tile icon, status text and secondary icon. With no room it shows a
        /// placeholder icon and "Disconnected". Otherwise it shows the room's IAQ colour icon and
        /// text with the score, e.g. colour "green" and score 87.4 give "Fresh Air - 87".
        /// </summary>
        private void setTileProperties()
        {
            if (!_uiCreated) {
                return;
            }
            if (string.IsNullOrEmpty(_jsonRoomDetails))
            {
                _ui.Tile.Icon = airQualityIcon("", "tile");
                _ui.Tile.Status = "Disconnected";
                Commit();
            }
            else
            {
                DBG.i(string.Format("setTileProperties, {0}, {1}", _roomDetails.IAQColor, _roomDetails.IAQScore.ToString()));
                _ui.Tile.Icon = airQualityIcon(_roomDetails.IAQColor, "tile");
                _ui.Tile.Status = string.Format("{0} - {1}", airQualityVerbiage(_roomDetails.IAQColor, "tile"), _roomDetails.IAQScore.ToString("n0"));
                // The secondary icon always follows the first device in the room's list, not the
                // device picked on the page.
                DorsaraDevice deviceInfo = getDeviceByIndex(1);
                if (deviceInfo != null)
                {
                    if (deviceInfo.DNDStatus)
                    {
                        // Do Not Disturb takes priority over any button state.
                        _ui.Tile.SecondaryIcon = "icSleep";
                    }
                    else if (deviceInfo.Bttn1Exists || deviceInfo.Bttn2Exists) 
                    {
                        // Button 1's state is used when it exists; button 2 is only looked at when
                        // button 1 is absent.
                        bool state = deviceInfo.Bttn1Exists ? deviceInfo.Bttn1State : deviceInfo.Bttn2State;
                        // UseFanState picks fan icons over light icons for the same on or off
                        // state.
                        if (deviceInfo.UseFanState)
                        {
                            _ui.Tile.SecondaryIcon = state ? "icFanOn" : "icFanOff";
                        }
                        else
                        {
                            _ui.Tile.SecondaryIcon = state ? "icLightsOnRegular" : "icLightsOffRegular";
                        }
                    }
                    else
                    {
                        _ui.Tile.SecondaryIcon = "";
                    }
                }
                else
                {
                    _ui.Tile.SecondaryIcon = "";
                }
            }
        }

        /// <summary>
        /// Pushes the selected device's values into the page controls. Each section hides itself
        /// when no device is selected, and sensor controls also hide when the device has no
        /// sensors. It does nothing until the UI exists and a room is loaded, and it commits at the
        /// end.
        /// </summary>
        private void setDeviceProperties()
        {
            if (!_uiCreated) {
                return;
            }
            if (string.IsNullOrEmpty(_jsonRoomDetails))
            {
                return;
            }
            else
            {
                _homePage.Title = _roomDetails.Name;

                // A null _deviceId, or an id no longer in the room, gives null here, which takes
                // every "no device" branch below.
                DorsaraDevice deviceInfo = getDeviceById(_deviceId);

                // The device picker is only worth showing when there is more than one device to
                // choose from, and stays to pick one again when the selection is cleared.
                _deviceSelectButton.Visible = _roomDetails.DevicesList.Count > 1;
                _deviceSelectButton.Label = deviceInfo != null ? deviceInfo.Name : "Select a Device";

                if (deviceInfo != null)
                {
                    _statusSubHeader.Visible = deviceInfo.HasSensors || deviceInfo.DNDStatus;
                    _temperatureDisplay.Visible = deviceInfo.HasSensors;
                    // Shows the formatted reading and the current scale letter, e.g. a reading of
                    // 21.5 with scale "F" gives "71 F".
                    _temperatureDisplay.Line1Label = deviceInfo.HasSensors ? string.Format("{0} {1}", airQualityFormatValue(deviceInfo.Temperature, "temperature"), _temperatureScale) : "-";
                }
                else
                {
                    _statusSubHeader.Visible = false;
                    _temperatureDisplay.Visible = false;
                }

                _airQualitySubHeader.Visible = true;

                if (deviceInfo != null)
                {
                    _airQualityGauge.Visible = deviceInfo.HasSensors;
                    _humidityButton.Visible = deviceInfo.HasSensors;
                    _co2Button.Visible = deviceInfo.HasSensors;
                    _pm25Button.Visible = deviceInfo.HasSensors;
                    _tvocButton.Visible = deviceInfo.HasSensors;

                    if (deviceInfo.HasSensors)
                    {
                        switch (_gaugeParameter)
                        {
                            case "humidity":
                            default:
                                _airQualityGauge.Label = "Humidity";
                                _airQualityGauge.GaugeFillColor = deviceInfo.HumidityColor;
                                // Humidity goes onto the 0 to 100 gauge as-is, while the other
                                // three are mapped by calculateScaledValue.
                                _airQualityGauge.RadialValue = airQualityScaleValue(deviceInfo.Humidity, _gaugeParameter);
                                _airQualityGauge.Line1Label = string.Format("{0}%", airQualityFormatValue(deviceInfo.Humidity, _gaugeParameter));
                                _airQualityGauge.Line2Label = airQualityVerbiage(deviceInfo.HumidityColor, _gaugeParameter);
                                break;
                            case "co2":
                                _airQualityGauge.Label = "CO2";
                                _airQualityGauge.GaugeFillColor = deviceInfo.CO2Color;
                                _airQualityGauge.RadialValue = airQualityScaleValue(deviceInfo.CO2, _gaugeParameter);
                                _airQualityGauge.Line1Label = airQualityFormatValue(deviceInfo.CO2, _gaugeParameter);
                                _airQualityGauge.Line2Label = airQualityVerbiage(deviceInfo.CO2Color, _gaugeParameter);
                                break;
                            case "pm25":
                                _airQualityGauge.Label = "PM2.5";
                                _airQualityGauge.GaugeFillColor = deviceInfo.PM25Color;
                                _airQualityGauge.RadialValue = airQualityScaleValue(deviceInfo.PM25, _gaugeParameter);
                                _airQualityGauge.Line1Label = airQualityFormatValue(deviceInfo.PM25, _gaugeParameter);
                                _airQualityGauge.Line2Label = airQualityVerbiage(deviceInfo.PM25Color, _gaugeParameter);
                                break;
                            case "tvoc":
                                _airQualityGauge.Label = "TVOC";
                                _airQualityGauge.GaugeFillColor = deviceInfo.TVOCColor;
                                _airQualityGauge.RadialValue = airQualityScaleValue(deviceInfo.TVOC, _gaugeParameter);
                                _airQualityGauge.Line1Label = airQualityFormatValue(deviceInfo.TVOC, _gaugeParameter);
                                _airQualityGauge.Line2Label = airQualityVerbiage(deviceInfo.TVOCColor, _gaugeParameter);
                                break;
                        }
                        _humidityButton.Icon = airQualityIcon(deviceInfo.HumidityColor, "humidity");
                        _co2Button.Icon = airQualityIcon(deviceInfo.CO2Color, "co2");

                        // Without a PM2.5 sensor the button stays visible but is blank, labelled
                        // "-", and disabled.
                        _pm25Button.Icon = deviceInfo.HasSensorsPM25 ? airQualityIcon(deviceInfo.PM25Color, "pm25") : "";
                        _pm25Button.Label = deviceInfo.HasSensorsPM25 ? "PM2.5" : "-";
                        _pm25Button.Enabled = deviceInfo.HasSensorsPM25;

                        _tvocButton.Icon = airQualityIcon(deviceInfo.TVOCColor, "tvoc");
                    }
                }
                else
                {
                    _airQualityGauge.Visible = false;
                    _humidityButton.Visible = false;
                    _co2Button.Visible = false;
                    _pm25Button.Visible = false;
                    _tvocButton.Visible = false;
                }
                if (deviceInfo != null)
                {
                    _controlSubHeader.Visible = true;
                    _primaryFunction.Visible = deviceInfo.Bttn1Exists;
                    if (deviceInfo.Bttn1Exists)
                    {
                        _primaryFunction.Label = deviceInfo.Bttn1Name;
                        _primaryFunction.Value = deviceInfo.Bttn1State;
                        _primaryFunction.SecondaryLabel = deviceInfo.Bttn1State ? "On" : "Off";
                    }
                    _secondaryFunction.Visible = deviceInfo.Bttn2Exists;
                    if (deviceInfo.Bttn2Exists)
                    {
                        _secondaryFunction.Label = deviceInfo.Bttn2Name;
                        _secondaryFunction.Value = deviceInfo.Bttn2State;
                        _secondaryFunction.SecondaryLabel = deviceInfo.Bttn2State ? "On" : "Off";
                    }
                    _ledBrightness.Visible = true;
                    // Intensity 0 reads "Off"; any other value is shown as its number, e.g. 7
                    // gives "7".
                    _ledBrightness.Status = deviceInfo.LEDIntensity == 0 ? "Off" : deviceInfo.LEDIntensity.ToString();
                    _doNotDisturb.Visible = true;
                    _doNotDisturb.Status = deviceInfo.DNDStatus ? "On" : "Off";
                }
                else
                {
                    _controlSubHeader.Visible = false;
                    _primaryFunction.Visible = false;
                    _secondaryFunction.Visible = false;
                    _ledBrightness.Visible = false;
                    _doNotDisturb.Visible = false;
                }
            }
            Commit();
        }

        /// <summary>
        /// Looks up every control by its id in the UI definition and fixes the gauge range and
        /// picker member type. It then marks the UI as created, so the view refreshers stop
        /// returning early. The lookups use "as", so an id missing from the definition leaves that
        /// field null.
        /// </summary>
        protected override void OnUICreated(EUIDefinition ui)
        {
            DBG.d("OnUICreated");

            _ui = ui;

            // Create references to the UI components

            _homePage = ui["HomePage"] as EUILayout;
            _deviceSelectButton = ui["DeviceSelectButton"] as EUIListButton;
            _statusSubHeader = ui["StatusSubheader"] as EUISubHeader;
            _temperatureDisplay = ui["TemperatureDisplay"] as EUITextDisplay;
            _airQualitySubHeader = ui["AirQualitySubheader"] as EUISubHeader;
            _humidityButton = ui["HumidityButton"] as EUIButton;
            _co2Button = ui["CO2Button"] as EUIButton;
            _pm25Button = ui["PM25Button"] as EUIButton;
            _tvocButton = ui["TVOCButton"] as EUIButton;
            _airQualityGauge = ui["AirQualityGauge"] as EUIRadialGauge<int>;
            _controlSubHeader = ui["ControlSubheader"] as EUISubHeader;
            _primaryFunction = ui["PrimaryFunction"] as EUIToggle;
            _secondaryFunction = ui["SecondaryFunction"] as EUIToggle;
            _ledBrightness = ui["LEDBrightness"] as EUIStatusAndButton;
            // Builds one entry per LED value from ids like "LEDBrightness0" … "LEDBrightness10";
            // Add throws if this runs twice on the same dictionaries.
            foreach(int intensity in LED_BRIGHTNESS_VALUES) {
                _ledBrightnessButtons.Add(intensity, ui[string.Format("LEDBrightness{0}", intensity)] as EUIButton);
            }
            _doNotDisturb = ui["DoNotDisturb"] as EUIStatusAndButton;
            foreach(string dndLevel in DND_VALUES) {
                _doNotDisturbButtons.Add(dndLevel, ui[string.Format("DoNotDisturb{0}", dndLevel)] as EUIButton);
            }

            // Define ranges of RadialValue
            _airQualityGauge.RadialValue.SetMinMax(0, 100);

            // Set the type for the EUISelect members
            _deviceSelectButton.Source.SetMemberType(typeof(DeviceInfo));

            _uiCreated = true;
            // Connected can only become true from this point, since SetConnectionStatus forces
            // false while _uiCreated is false.
            SetConnectionStatus(_instance.Operational);
        }

        /// <summary>
        /// Attaches command handlers to the picker, the sensor buttons and the LED and DND button
        /// sets. It fills the picker from the current room, refreshes tile and page, and marks the
        /// UI as bound.
        /// </summary>
        protected override void OnUIBound(EUIDefinition ui)
        {
            DBG.d("OnUIBound");

            //Define button behaviours
            _deviceSelectButton.Action.OnCommand += (sender, e) => {
                // The first command parameter is taken as a device id; an unknown or missing id
                // clears the selection, which hides the sensor and control sections.
                string deviceId = e.Parameters.FirstOrDefault();
                DorsaraDevice deviceInfo = getDeviceById(deviceId);
                if (deviceInfo != null)
                {
                    _deviceId = deviceInfo.ID;
                }
                else
                {
                    _deviceId = null;
                }
                setDeviceProperties();
            };
            _humidityButton.Action.OnCommand += (sender, e) => {
                // Only changes which reading the gauge shows; the refresh redraws it from the
                // selected device.
                _gaugeParameter = "humidity";
                setDeviceProperties();
            };
            _co2Button.Action.OnCommand += (sender, e) => {
                _gaugeParameter = "co2";
                setDeviceProperties();
            };
            _pm25Button.Action.OnCommand += (sender, e) => {
                _gaugeParameter = "pm25";
                setDeviceProperties();
            };
            _tvocButton.Action.OnCommand += (sender, e) => {
                _gaugeParameter = "tvoc";
                setDeviceProperties();
            };
            foreach (KeyValuePair<int, EUIButton> buttonPair in _ledBrightnessButtons)
            {
                // Copied into a local each pass so each closure keeps its own intensity.
                int value = buttonPair.Key;
                buttonPair.Value.Action.OnCommand += (sender, e) => {
                    // _deviceId is read when the button is pressed, so the command goes to
                    // whichever device is selected then.
                    SetDeviceLEDIntensity(_deviceId, value);
                };
            }
            foreach (KeyValuePair<string, EUIButton> buttonPair in _doNotDisturbButtons)
            {
                string value = buttonPair.Key;
                buttonPair.Value.Action.OnCommand += (sender, e) => {
                    // Passes the button's text, e.g. "1Day", to the string overload, which turns
                    // it into an on, off or timed DND request.
                    SetDeviceDnD(_deviceId, value);
                };
            }

            // Build the device selection list
            try
            {
                // The try block stops an exception while filling the list from ending the binding;
                // the picker is still enabled and the views still refresh.
                _deviceSelectButton.Source.Clear();
                if (_roomDetails.DevicesList != null)
                {
                    foreach (DorsaraDevice deviceInfo in _roomDetails.DevicesList)
                    {
                        _deviceSelectButton.Source.AddObject(new DeviceInfo(deviceInfo.Name, deviceInfo.ID));
                    }
                }
            }
            catch (Exception ex)
            {
                DBG.e(string.Format("OnUIBound Exception : {0}", ex.ToString()));
            }

            _deviceSelectButton.Enabled = true;

            setTileProperties();
            setDeviceProperties();

            // Set last, so refreshes during binding don't rebuild the picker list a second time.
            _uiBound = true;
        }

        // EUIObject for the device selection list
        public class DeviceInfo : EUIObject
        {
            /// <summary>
            /// Name is shown in the picker and Id is the value the picker's command sends back to
            /// the handler above.
            /// </summary>
            public string Name;
            public string Id;

            public DeviceInfo(string name, string id)
            {
                Name = name;
                Id = id;
            }

        }

        /// <summary>
        /// Used when the UI was already created before Initialize: marks it both created and bound,
        /// then brings the status, tile and page up to date.
        /// </summary>
        private void OnUIExists()
        {
            _uiCreated = true;
            _uiBound = true;
            SetConnectionStatus(_instance.Operational);
            setTileProperties();
            setDeviceProperties();
        }

        /// <summary>
        /// Splits the command on spaces and passes all the tokens to the debug handler when the
        /// first token contains "debug" in any case, e.g. "Debug level 3".
        /// </summary>
        public void ConsoleCommand(string cmd)
        {
            string[] parameters = cmd.Split(new char[] { ' ' });

            if (parameters[0].ToLower().Contains("debug"))
            {
                Debug.ConsoleCommand(parameters);
            }
        }

        /// <summary>
        /// Stores the raw status but reports Connected as true only when the UI exists and a room
        /// is loaded; e.g. status true with empty room JSON still gives false.
        /// </summary>
        public void SetConnectionStatus(bool status)
        {
            _connected = status;
            // If RAD UI has been created but no room details exist we should show disconnected
            if (string.IsNullOrEmpty(_jsonRoomDetails) || !_uiCreated) {
                Connected = false;
            } else {
                Connected = _connected;
            }
        }

        private string airQualityVerbiage(string color, string field) {
            // Matching is case-insensitive; a null or unrecognised colour gives "Unknown".
            return color?.ToLower() switch
            {
                "green" => "Fresh Air",
                "yellow" => "Above Level",
                "red"=> "Polluted Air",
                _ => "Unknown"
            };
        }

        private string airQualityIcon(string color, string field)
        {
            // An unknown or null colour gives a placeholder icon for the tile and an empty icon
            // for page buttons.
            return color?.ToLower() switch
            {
                "green" => "icRemoteButtonGreen",
                "yellow" => "icRemoteButtonYellow",
                "red" => "icRemoteButtonRed",
                _ => field == "tile" ? "icPlaceholder" : ""
            };
        }

        /// <summary>
        /// Maps a reading onto the 0 to 100 gauge in three equal thirds between four stops. Below
        /// stop1 it gives 1 and above stop4 it gives 100. For example, CO2 1500 with stops 400,
        /// 1000, 2000 and 5000 falls in the second third and gives 50.
        /// </summary>
        private int calculateScaledValue(double value, int stop1, int stop2, int stop3, int stop4)
        {
            if (value < stop1)
            {
                return 1;
            }
            else if (value <= stop2)
            {
                return calculateScaledSegmentValue(value, stop1, stop2, 1, 3);
            }
            else if (value <= stop3)
            {
                return calculateScaledSegmentValue(value, stop2, stop3, 2, 3);
            }
            else if (value <= stop4)
            {
                return calculateScaledSegmentValue(value, stop3, stop4, 3, 3);
            }
            else
            {
                return 100;
            }
        }
        /// <summary>
        /// Places value proportionally inside the given third: width 100/3, start
        /// (segmentIdx-1)*width. For 1500 between 1000 and 2000 in segment 2: 33.33 + 0.5*33.33 =
        /// 50. The result is truncated and clamped to 1..100, so a value equal to minValue in
        /// segment 1 gives 1, not 0.
        /// </summary>
        private int calculateScaledSegmentValue(double value, int minValue, int maxValue, int segmentIdx, int maxSegments)
        {
            double segmentWidth = ((double)100) / maxSegments;
            double startPoint = (segmentIdx - 1) * segmentWidth;
            double offsetValue = (value - minValue) / (((double)maxValue) - ((double)minValue));
            double scaledValue = startPoint + (offsetValue * segmentWidth);
            int intScaledValue = (int)scaledValue;
            if (intScaledValue < 1)
            {
                intScaledValue = 1;
            }
            else if (intScaledValue > 100)
            {
                intScaledValue = 100;
            }
            return intScaledValue;
        }
        private int airQualityScaleValue(int value, string field) {
            // Integer readings share the double path.
            return airQualityScaleValue((double)value, field);
        }
        private int airQualityScaleValue(double value, string field) {
            // Returns the gauge position for one sensor: humidity and unknown fields are used
            // as-is (truncated), and the others go through calculateScaledValue with fixed stops.
            int scaledValue = 0;
            switch (field)
            {
                case "humidity":
                    scaledValue = (int)value;
                    break;
                case "tvoc":    // Unknown at present; guess
                    scaledValue = calculateScaledValue(value, 0, 1, 10, 45);
                    break;
                case "co2": // 400 Fresh, 400 - 1000 Normal, 1000 - 2000 Above Level, 2000 - 5000 Poor, 5000 Excessive
                    // E.g. 700 lies in the first third: (700-400)/600 = 0.5 of 33.33, giving 16.
                    scaledValue = calculateScaledValue(value, 400, 1000, 2000, 5000);
                    break;
                case "pm25":    // 0, 0-19 Good, 19-250 Fair, 250-1000 Poor
                    // E.g. 100 lies between 19 and 250, in the second third: 33.33 +
                    // (81/231)*33.33 = 45.02, giving 45.
                    scaledValue = calculateScaledValue(value, 0, 19, 250, 1000);
                    break;
                default:
                    scaledValue = (int)value;
                    break;
            }

            return scaledValue;
        }

        private string airQualityFormatValue(int value, string field) {
            // Integer readings share the double path.
            return airQualityFormatValue((double)value, field);
        }

        private string airQualityFormatValue(double value, string field) {
            // Uses "n" formats, so output carries group separators and follows the current
            // culture, e.g. CO2 1234 gives "1,234" in an English culture.
            string formattedValue = "";
            switch (field)
            {
                case "humidity":
                case "co2":
                    formattedValue = value.ToString("n0");
                    break;
                case "tvoc":
                case "pm25":
                    formattedValue = value.ToString("n2");
                    break;
                case "temperature":
                    if (_temperatureScale == "C")
                    {
                        formattedValue = value.ToString("n1");
                    }
                    else
                    {
                        // The reading is treated as Celsius and converted, e.g. 21.5 becomes 70.7
                        // and is shown as "71".
                        formattedValue = (value * 9 / 5 + 32).ToString("n0");
                    }
                    break;
                default:
                    formattedValue = value.ToString();
                    break;
            }
            return formattedValue;
        }

        /// <summary>
        /// Handles the two page toggles by forwarding the new state to the selected device. Any
        /// other key is logged as unrecognised. Success is returned in every case.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            DBG.d("SetDriverPropertyValue");
            string newValue = value.ToString();
            DBG.d($"SetDriverPropertyValue : {propertyKey}, Value : {newValue}");
            switch (propertyKey)
            {
                case "PrimaryFunctionValue":
                    // bool.ToString gives "True", so the text is lowercased before the comparison;
                    // any text other than "true" means off.
                    bool bttn1NewState = newValue.ToLower() == "true";
                    SetDeviceButtons(_deviceId, bttn1NewState, null);
                    break;
                case "SecondaryFunctionValue":
                    bool bttn2NewState = newValue.ToLower() == "true";
                    SetDeviceButtons(_deviceId, null, bttn2NewState);
                    break;
                default:
                    DBG.w($"SetDriverPropertyValue Failed - unrecognised property: {propertyKey}");
                    break;
            }
            Commit();
            return new OperationResult(OperationResultCode.Success);
        }

        /// <summary>
        /// Object-scoped property writes are accepted and ignored.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string objectId, string propertyKey, T value)
        {
            return new OperationResult(OperationResultCode.Success);
        }

        public override void Dispose()
        {
            DBG.i("ExtensionSolution.Dispose is called");

            // Leaves base cleanup to the base class; nothing here is released by this class.
            base.Dispose();
        }

        /** Handles the user attribute events of the device; no attribute is handled at present */
        private void onUserAttributeChanged(object sender, UserAttributesEventArgs e)
        {
            DBG.v(string.Format("onUserAttributeChanged - attributeId : {0}", e.attributeId));
            // Every attribute id reaches the default case and is only logged.
            switch (e.attributeId)
            {
                default:
                    DBG.v(string.Format("onUserAttributeChanged - attributeId : {0}, Not handled", e.attributeId));
                    break;
            }
        }

        /**
         * Loop over a translations json object that looks like:
         * {
         *      "key1": "value1",
         *      "key2": "value2",
         *      ...
         * }
         * And override the translations within the xml associated with the key1 keys with value1 for each key in the JSON object
         * Keys match the Id in the uiDefinition.xml
         * Values are the translations associated with the 'language' within the XML as in the string='translation' of language below
         * <translations>
         *      <translation culture="en-US">
         *          <language group="Main Interface">
         *              <data id="Screen02Label" string="Status" defaultstring="Status" changed="1"/>
         *
         * @param translation - json string of key : value as above
         */
        public void loadTranslation(string translation)
        {
            DBG.v(string.Format("loadTranslation : {0}", translation));
            try
            {
                // Replaces the whole dictionary, so the defaults and device keys from
                // createTranslations are lost unless the JSON repeats them; if the JSON fails to
                // parse, the catch keeps the earlier dictionary.
                _translations = JsonConvert.DeserializeObject<Dictionary<string, string>>(translation);
                foreach(KeyValuePair<string, string> pair in _translations)
                {
                    DBG.v(string.Format("{0} : {1}", pair.Key, pair.Value));
                }
                // Asks the base class to call GetLanguageTranslations again and pick up the new
                // set.
                RaiseLanguageTranslationsChangedEvent();
            }
            catch (Exception ex)
            {
                DBG.e(string.Format("loadTranslation : {0}", ex.ToString()));
            }
        }

        /**
         * Load XML as a string, just the same as the uiDefinition.xml but as a huge string
         *
         * This is perfect if you end up generating your UI programatically and don't want to keep it in a file
         *
         * @param xml - The full UI definition as a string
         */
        public void loadXml(string xml)
        {
            DBG.v(string.Format("loadXml : {0}", xml));
            // The new text is returned from GetUiDefinition on the next fetch raised by the event
            // below.
            importedXml = xml;
            RaiseUiDefinitionChangedEvent();
        }

        protected override ReadOnlyDictionary<string, string> GetLanguageTranslations(string translationsFolderPath, string culture)
        {
            // Uses this driver's dictionary whenever it holds any entry; the translations folder
            // and culture are only consulted when it is empty.
            if (_translations.Count > 0)
            {
                DBG.v("GetLanguageTranslations : _translations");
                return new ReadOnlyDictionary<string, string>(_translations);
            }
            else
            {
                DBG.v("GetLanguageTranslations : _defaultTranslations");
                return base.GetLanguageTranslations(translationsFolderPath, culture);
            }
        }
        protected override string GetUiDefinition(string uiFolderPath)
        {
            DBG.v(string.Format("GetUiDefinition - uiFolderPath : {0}", uiFolderPath));
            // Text given to loadXml takes priority over the definition loaded from the folder.
            if (!string.IsNullOrEmpty(importedXml))
            {
                return importedXml;
            }
            else
            {
                return base.GetUiDefinition(uiFolderPath);
            }
        }

        #region Events

        // The events that have been declared will be available on Crestron Studio Pro. 

        protected Dictionary<string, Action> _events;
        /// <summary>
        /// Maps event ids such as "Device1CO2Red" to actions; fireSensorColorEvent invokes an entry
        /// when a device's colour changes to the colour in its id.
        /// </summary>
        protected Dictionary<string, Action> Events
        {
            get
            {
                return _events;
            }
            set
            {
                _events = value;
            }
        }
        #endregion

        #region Extension Unique Functions

        // button 1: primary function; button 2: secondary function
        public void SetDevicePrimaryFunction(int index, string btnState)
        {
            // Index is 1-based; "on" in any case turns the button on, and any other text turns it
            // off.
            SetDeviceButtons(index, btnState.ToLower() == "on", null);
        }

        public void SetDeviceSecondaryFunction(int index, string btnState)
        {
            // Same rules as the primary function, applied to button 2.
            SetDeviceButtons(index, null, btnState.ToLower() == "on");
        }
        /// <summary>
        /// Resolves a 1-based index to a device id; an index outside the room's list does nothing.
        /// </summary>
        public void SetDeviceButtons(int index, bool? bttn1NewState, bool? bttn2NewState)
        {
            DorsaraDevice deviceInfo = getDeviceByIndex(index);
            if (deviceInfo == null)
            {
                return;
            }
            SetDeviceButtons(deviceInfo.ID, bttn1NewState, bttn2NewState);
        }
        /// <summary>
        /// Each button is sent in its own call and only when a new state was given and the device
        /// has that button; a null state leaves that button unchanged.
        /// </summary>
        public void SetDeviceButtons(string deviceId, bool? bttn1NewState, bool? bttn2NewState)
        {
            DorsaraDevice deviceInfo = getDeviceById(deviceId);
            if (deviceInfo == null)
            {
                return;
            }
            if (bttn1NewState != null && deviceInfo.Bttn1Exists)
            {
                _instance.SetDeviceButtonState(deviceId, bttn1NewState, null);
            }
            if (bttn2NewState != null && deviceInfo.Bttn2Exists)
            {
                _instance.SetDeviceButtonState(deviceId, null, bttn2NewState);
            }
        }
        public void SetDeviceLEDIntensity(string deviceId, int intensity)
        {
            // No device check here: the id goes straight to the instance.
            _instance.SetDeviceLEDIntensity(deviceId, intensity);
        }
        /// <summary>
        /// 1-based index; an index outside the list does nothing.
        /// </summary>
        public void SetDeviceLEDIntensity(int index, int intensity)
        {
            DorsaraDevice deviceInfo = getDeviceByIndex(index);
            if (deviceInfo == null)
            {
                return;
            }
            SetDeviceLEDIntensity(deviceInfo.ID, intensity);
        }
        public void SetDeviceDnD(string deviceId, bool btnState)
        {
            // true turns DND on indefinitely and false turns it off.
            _instance.SetDeviceDND(deviceId, btnState);
        }

        /// <summary>
        /// 1-based index; an index outside the list does nothing.
        /// </summary>
        public void SetDeviceDnD(int index, string value)
        {
            DorsaraDevice deviceInfo = getDeviceByIndex(index);
            if (deviceInfo == null)
            {
                return;
            }
            SetDeviceDnD(deviceInfo.ID, value);
        }
        public void SetDeviceDnD(string deviceId, string value)
        {
            // Accepts "off", "on" or "permanent" in any case, or a count and a unit such as
            // "5Hours" or "12 hours"; any other text sends nothing.
            value = value.ToLower();
            if (value == "off")
            {
                SetDeviceDnD(deviceId, false);
            }
            else if (value == "permanent" || value == "on")
            {
                SetDeviceDnD(deviceId, true);
            }
            else
            {
                // E.g. "5hours" matches with count "5" and unit "hours"; "hours" loses its
                // trailing "s" and gets a capital, so the instance gets 5 and "Hour".
                Match m = DND_MATCH.Match(value);
                if (m.Success)
                {
                    // The count must fit a ushort.
                    int qty = ushort.Parse(m.Groups[1].Value);
                    string unit = m.Groups[2].Value.TrimEnd('s');
                    unit = char.ToUpper(unit[0]) + unit.Substring(1);
                    _instance.SetDeviceDND(deviceId, qty, unit);
                }
            }
        }

        /// <summary>
        /// One or more digits, an optional whitespace character, then a word; used by the DND text
        /// parser above.
        /// </summary>
        static readonly Regex DND_MATCH = new Regex(@"(\d+)\s?(\w+)", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Last colour seen for each "Device{index}{sensor}" key; a key's first sighting is only
        /// recorded, so an event needs a later change.
        /// </summary>
        private Dictionary<string,string> _lastEventValues = new Dictionary<string, string>();

        /// <summary>
        /// Checks the sensor colours of the first four devices in the room and raises a colour
        /// event for each one that has changed. Devices without sensors are skipped, and PM2.5 is
        /// checked only where that sensor exists.
        /// </summary>
        private void fireRoomEvents()
        {
            if (!_uiCreated) {
                return;
            }
            // Only list positions 1 to 4 are checked, matching the four device slots in
            // createTranslations.
            for (int i = 1; i <= 4; i++)
            {
                DorsaraDevice deviceInfo = getDeviceByIndex(i);
                if (deviceInfo != null && deviceInfo.HasSensors)
                {
                    fireSensorColorEvent(i, "Humidity", deviceInfo.HumidityColor);
                    fireSensorColorEvent(i, "CO2", deviceInfo.CO2Color);
                    fireSensorColorEvent(i, "TVOC", deviceInfo.TVOCColor);
                    if (deviceInfo.HasSensorsPM25)
                    {
                        fireSensorColorEvent(i, "PM25", deviceInfo.PM25Color);
                    }
                }
            }
        }
        /// <summary>
        /// Builds the key from the device slot and sensor, and fires an event only when an earlier
        /// colour exists and differs. For example, Device1CO2 going from "Green" to "Red" looks up
        /// "Device1CO2Red". The new colour is stored in every case.
        /// </summary>
        private void fireSensorColorEvent(int index, string sensor, string color)
        {
            string lastValueId = string.Format("Device{0}{1}", index, sensor);
            if (_lastEventValues.ContainsKey(lastValueId) && _lastEventValues[lastValueId] != color)
            {
                string eventId = string.Format("Device{0}{1}{2}", index, sensor, color);
                if (_events.ContainsKey(eventId))
                {
                    DBG.i(string.Format("Sensor Color event: {0}  ::  Should Invoke", eventId));
                    _events[eventId].Invoke();
                }
                else
                {
                    DBG.i(string.Format("Sensor Color event: {0}  ::  Not Invoked", eventId));
                }
            }
            // Stored even when no event fired, so the next change is measured from this colour.
            _lastEventValues[lastValueId] = color;
        }
        /// <summary>
        /// True only when the UI exists and the 1-based index is inside the room's device list.
        /// </summary>
        public bool DeviceAvailable(int index)
        {
            if (!_uiCreated) {
                return false;
            }
            DorsaraDevice deviceInfo = getDeviceByIndex(index);
            if (deviceInfo == null)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Uses the same availability check, so it is false before the UI exists as well as for an
        /// index that is out of range.
        /// </summary>
        public bool DeviceHasSensors(int index)
        {
            if (!DeviceAvailable(index))
            {
                return false;
            }
            DorsaraDevice deviceInfo = getDeviceByIndex(index);
            return deviceInfo.HasSensors;
        }
        public bool DeviceHasSensorsPM25(int index)
        {
            if (!DeviceAvailable(index))
            {
                return false;
            }
            DorsaraDevice deviceInfo = getDeviceByIndex(index);
            return deviceInfo.HasSensorsPM25;
        }
        /// <summary>
        /// Reports whether the device at this 1-based index has button 1.
        /// </summary>
        public bool DeviceHasPrimaryFunction(int index)
        {
            if (!DeviceAvailable(index))
            {
                return false;
            }
            DorsaraDevice deviceInfo = getDeviceByIndex(index);
            return deviceInfo.Bttn1Exists;
        }
        /// <summary>
        /// Reports whether the device at this 1-based index has button 2.
        /// </summary>
        public bool DeviceHasSecondaryFunction(int index)
        {
            if (!DeviceAvailable(index))
            {
                return false;
            }
            DorsaraDevice deviceInfo = getDeviceByIndex(index);
            return deviceInfo.Bttn2Exists;
        }

        #region Utility Functions
        /// <summary>
        /// Converts a 1-based index to a list position, e.g. 1 gives DevicesList[0]; 0, negative
        /// numbers, numbers past the end, or no room give null.
        /// </summary>
        private DorsaraDevice getDeviceByIndex(int index)
        {
            index--;
            if (_roomDetails != null && index >= 0 && index < _roomDetails.DevicesList.Count)
            {
                return _roomDetails.DevicesList[index];
            }
            return null;
        }

        /// <summary>
        /// Looks the id up in the room's Devices dictionary; an empty id, no room, no dictionary or
        /// an unknown id gives null.
        /// </summary>
        private DorsaraDevice getDeviceById(string id)
        {
            if (string.IsNullOrEmpty(id) || _roomDetails == null || _roomDetails.Devices == null) {
                return null;
            }
            if (!_roomDetails.Devices.ContainsKey(id)) {
                return null;
            }
            return _roomDetails.Devices[id];
        }

        /// <summary>
        /// Starts from a copy of the defaults and adds keys for the first four devices: a
        /// sensor-by-colour grid, both function buttons when present, DnD, and LED intensity. A
        /// room with one device gets no name prefix. With several devices, each value begins with
        /// the device name.
        /// </summary>
        internal Dictionary<string,string> createTranslations()
        {
            Dictionary<string,string> translations = new Dictionary<string, string>(_defaultTranslations);

            for (int i = 1; i <= 4; i++)
            {
                DorsaraDevice deviceInfo = getDeviceByIndex(i);
                if (deviceInfo != null)
                {
                    // With a single device, values read "CO2 - Polluted Air"; with more than one,
                    // the name leads, e.g. "Kitchen CO2 - Polluted Air".
                    string devicePrefix = _roomDetails.DevicesList.Count() == 1 ? "" : string.Format("{0} ", deviceInfo.Name);
                    foreach (KeyValuePair<string, string> sensorName in _sensorNames)
                    {
                        foreach (KeyValuePair<string, string> sensorColor in _sensorColors)
                        {
                            // Keys take the same "Device{index}{sensor}{colour}" shape that
                            // fireSensorColorEvent uses for event ids, e.g. "Device2CO2Red".
                            string key = string.Format("Device{0}{1}{2}", i, sensorName.Key, sensorColor.Key);
                            string value = string.Format("{0}{1} - {2}", devicePrefix, sensorName.Value, sensorColor.Value);
                            translations[key] = value;
                        }
                    }
                    if (deviceInfo.Bttn1Exists)
                    {
                        string key = string.Format("Device{0}PrimaryFunction", i);
                        string value = string.Format("{0}{1}", devicePrefix, deviceInfo.Bttn1Name);
                        translations[key] = value;
                    }
                    if (deviceInfo.Bttn2Exists)
                    {
                        string key = string.Format("Device{0}SecondaryFunction", i);
                        string value = string.Format("{0}{1}", devicePrefix, deviceInfo.Bttn2Name);
                        translations[key] = value;
                    }
                    {
                        string key = string.Format("Device{0}DnD", i);
                        string value = string.Format("{0}Do Not Disturb", devicePrefix);
                        translations[key] = value;
                    }
                    {
                        string key = string.Format("Device{0}LEDIntensity", i);
                        string value = string.Format("{0}LED Intensity", devicePrefix);
                        translations[key] = value;
                    }
                }
            }

            DBG.i(string.Format("Translations: {0}", JsonConvert.SerializeObject(translations)));

            return translations;
        }

        #region Translation Names
        /// <summary>
        /// Sensor key to display name; the key is part of the translation id and the value part of
        /// the text, e.g. "PM25" is shown as "PM2.5".
        /// </summary>
        private Dictionary<string, string> _sensorNames = new Dictionary<string, string>()
        {
            {"Temperature", "Temperature"},
            {"Humidity", "Humidity"},
            {"CO2", "CO2"},
            {"TVOC", "TVOC"},
            {"PM25", "PM2.5"},
        };
        /// <summary>
        /// Colour key to verbiage, using the same wording as airQualityVerbiage.
        /// </summary>
        private Dictionary<string, string> _sensorColors = new Dictionary<string, string>()
        {
            {"Green", "Fresh Air"},
            {"Yellow", "Above Level"},
            {"Red", "Polluted Air"},
        };
        #endregion


        #endregion

        #endregion
    }
}
