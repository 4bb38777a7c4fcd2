/*
 * Drives the room extensions end to end through the Host: sign in, pick a home, then read
 * committed page values, send commands, property sets and programmable operations, and check the
 * result after polls. EditHomes rewrites the homes file that the cloud fixture serves, so a poll
 * brings edited data in. Poll waits for the full update a poll sends. Offered and RunOperation
 * find operations by reflection, through their attributes and IsSupported methods. SignIn and
 * PickHome come from the static Host import and must run before a room's devices carry values.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using ExtensionSolution;
using Janus.Crestron.BeltaLin;
using Newtonsoft.Json.Linq;
using Xunit;
using static Host;

/// <summary>
/// The extensions the platform pairs for the rooms of the picked home, as the host runs them
/// (stubs/CrestronHome): tile and page (E1), page actions (E2), programmable operations (E3) and events
/// (E4), connection (E6). Polls are driven directly. Each test starts from the sample homes (which also
/// drops the control changes the cloud stand-in holds) and a data store holding nothing of BeltaLin's.
/// </summary>
[Collection("Cloud")]
public class ExtensionTests
{
    /// <summary>
    /// The number after each extension id is the room's roomId in the homes data. For example,
    /// Bathroom's 4132 is the room removed in the connection test, and LivingRoom's 4129 is given
    /// to the unbound extension.
    /// </summary>
    const string LivingRoom = "DorsaraExtension_4129", Kitchen = "DorsaraExtension_4130", Bedroom = "DorsaraExtension_4131", Bathroom = "DorsaraExtension_4132";
    // Living Room devices 1..4: wall control (fan on, light off, LED 7, DND off), room sensor (PM2.5), plug (fan), ceiling sensor (LED 0).
    const string WallControl = "00338195983a", RoomSensor = "0033819598b4", CeilingSensor = "00338195a1d7";
    /// <summary>
    /// Read once for the class. EditHomes parses a fresh copy on every call, so edits made by one
    /// test never pile onto another's.
    /// </summary>
    static readonly string SampleHomes = File.ReadAllText(Path.Combine(Support.Root, "stubs/Cloud/homes.json"));

    /// <summary>
    /// Shared by every test in the "Cloud" collection, which xUnit runs one at a time, so tests do
    /// not overlap on its files.
    /// </summary>
    readonly CloudFixture _cloud;

    public ExtensionTests(CloudFixture cloud)
    {
        _cloud = cloud;
        // xUnit builds a new instance for each test, so this reset runs before every test.
        _cloud.Reset();
    }

    /// <summary>The committed values of the keys, as text joined by " | " ("-" for a key never set).</summary>
    static string Values(AExtensionDevice device, params string[] keys)
    {
        return string.Join(" | ", keys.Select(k => device.CommittedValues.TryGetValue(k, out object v) ? Convert.ToString(v) : "-"));
    }

    /// <summary>One poll of the homes, as the poll timer sends it; returns once the extensions have had its update.</summary>
    static void Poll(Host host)
    {
        BeltaLin beltaLin = host.Protocol._instance;
        bool updated = false;
        // Only an update flagged UpdateAll counts. The handler is attached before SendNextPoll so
        // an update raised during that call is not missed.
        EventHandler<UpdateReceivedEventArgs> seen = (s, e) => { if (e.UpdateAll) updated = true; };
        beltaLin.UpdateReceived += seen;
        beltaLin.SendNextPoll();
        Assert.True(Support.WaitFor(() => updated));
        // Detached so later polls do not keep updating this closure.
        beltaLin.UpdateReceived -= seen;
    }

    /// <summary>Writes the sample homes with an edit; the cloud stand-in serves them from the next request.</summary>
    void EditHomes(Action<JArray> edit)
    {
        JArray homes = JArray.Parse(SampleHomes);
        edit(homes);
        // The file is fully replaced with the edited copy of the sample homes.
        File.WriteAllText(_cloud.HomesFile, homes.ToString());
    }

    /// <summary>
    /// A JSONPath filter across every room's devices array, matching on deviceId. It returns null
    /// when no device has the id.
    /// </summary>
    static JObject Device(JArray homes, string id) { return (JObject)homes.SelectToken("$..devices[?(@.deviceId == '" + id + "')]"); }

    /// <summary>Waits until the page shows the value, then checks that the next poll (the cloud's data) keeps it.</summary>
    static void AssertShownAndKeptByTheCloud(Host host, string extension, string key, string value)
    {
        // The failure message reports the value actually shown, so a mismatch can be read without
        // a debugger.
        Assert.True(Support.WaitFor(() => Values(host.Devices[extension], key) == value), key + " is " + Values(host.Devices[extension], key));
        // The poll reloads the room from the cloud's data. A value the page showed but the cloud
        // did not store would be replaced here and fail the next check.
        Poll(host);
        Assert.Equal(value, Values(host.Devices[extension], key));
    }

    static MethodInfo[] Operations(AExtensionDevice device)
    {
        // Lists every public method marked as a programmable operation, whether or not the device
        // supports it.
        return device.GetType().GetMethods().Where(m => m.IsDefined(typeof(ProgrammableOperationAttribute))).ToArray();
    }

    /// <summary>The operations the host offers: those whose IsSupported method says so.</summary>
    static string Offered(AExtensionDevice device)
    {
        // Each operation's IsSupportedAttribute names a parameterless bool method on the device,
        // which is invoked by reflection. The names of the operations it approves are joined with
        // spaces, in GetMethods order.
        return string.Join(" ", Operations(device).Where(m => (bool)device.GetType().GetMethod(m.GetCustomAttribute<IsSupportedAttribute>().MethodName).Invoke(device, null)).Select(m => m.Name));
    }

    static void RunOperation(AExtensionDevice device, string operation, object value)
    {
        // Refuses to run an operation the host would not offer, so a test cannot reach an
        // unsupported one by reflection.
        Assert.Contains(operation, Offered(device).Split(' '));
        // The value is passed as the operation's single argument.
        device.GetType().GetMethod(operation).Invoke(device, new[] { value });
    }

    // ---- E1 tile and page ----

    [Fact]
    public void TileAndPageShowTheRoomOnceTheHomeIsPicked()
    {
        using (var host = new Host())
        {
            SignIn();
            PickHome("SH#12");
            AExtensionDevice room = host.Devices[LivingRoom];
            Assert.Equal("icRemoteButtonGreen | Fresh Air - 86 | icFanOn | Living Room", Values(room, "TileIcon", "TileStatus", "TileSecondaryIcon", "HomePageTitle"));
            Assert.Equal("True | Living Room Wall Control | 71 F", Values(room, "DeviceSelectButtonVisible", "DeviceSelectButtonLabel", "TemperatureDisplayLine1Label"));
            // The picker's source holds the room's devices in room order, the four listed in the
            // comment above the ids.
            Assert.Equal(new[] { WallControl, RoomSensor, "0033819599c2", CeilingSensor },
                ((Array)room.CommittedValues["DeviceSelectButtonSource"]).Cast<Extension.DeviceInfo>().Select(d => d.Id));
            Assert.Equal("Humidity | 44 | 44% | Fresh Air | Green", Values(room, "AirQualityGaugeLabel", "AirQualityGaugeRadialValue", "AirQualityGaugeLine1Label", "AirQualityGaugeLine2Label", "AirQualityGaugeGaugeFillColor"));
            // CO2ButtonIcon is set while the PM2.5 button is disabled: its label was never
            // committed ("-") and its icon was committed empty or null ("").
            Assert.Equal("icRemoteButtonGreen | False | - | ", Values(room, "CO2ButtonIcon", "PM25ButtonEnabled", "PM25ButtonLabel", "PM25ButtonIcon"));
            Assert.Equal("Fan | True | On | Light | False | Off", Values(room, "PrimaryFunctionLabel", "PrimaryFunctionValue", "PrimaryFunctionSecondaryLabel", "SecondaryFunctionLabel", "SecondaryFunctionValue", "SecondaryFunctionSecondaryLabel"));
            Assert.Equal("7 | Off", Values(room, "LEDBrightnessStatus", "DoNotDisturbStatus"));
        }
    }

    [Theory]
    [InlineData("SH#12", Kitchen, "icRemoteButtonYellow | Above Level - 58 | icFanOn | True | True")]
    [InlineData("SH#12", Bedroom, "icRemoteButtonRed | Polluted Air - 33 | icSleep | True | True")]
    [InlineData("SH#12", Bathroom, "icRemoteButtonYellow | Above Level - 67 | icFanOff | False | True")]
    [InlineData("SH#27", "DorsaraExtension_5203", "icRemoteButtonGreen | Fresh Air - 79 | icFanOff | False | False")]
    public void TileShowsColourScoreAndDevice1sStateAndThePageOnlyWhatTheRoomHas(string home, string extension, string expected)
    {
        using (var host = new Host())
        {
            SignIn();
            PickHome(home);
            // Secondary icon: DND over button 1; device picker for several devices; temperature for a device with sensors.
            Assert.Equal(expected, Values(host.Devices[extension], "TileIcon", "TileStatus", "TileSecondaryIcon", "DeviceSelectButtonVisible", "TemperatureDisplayVisible"));
        }
    }

    // ---- E2 page actions ----

    [Fact]
    public void APageActionGoesToTheCloudAndThePageShowsTheNewState()
    {
        using (var host = new Host())
        {
            SignIn();
            PickHome("SH#12");
            // DoCommand returns a result whose Code reports whether the command was accepted.
            Assert.Equal(OperationResultCode.Success, host.Devices[LivingRoom].DoCommand("LEDBrightness3").Code);
            AssertShownAndKeptByTheCloud(host, LivingRoom, "LEDBrightnessStatus", "3");
        }
    }

    [Theory]
    [InlineData(LivingRoom, "LEDBrightness0", "LEDBrightnessStatus", "Off")]
    [InlineData(LivingRoom, "DoNotDisturb5Hours", "TileSecondaryIcon", "icSleep")]
    [InlineData(LivingRoom, "DoNotDisturbOn", "DoNotDisturbStatus", "On")]
    [InlineData(Bedroom, "DoNotDisturbOff", "DoNotDisturbStatus", "Off")]
    [InlineData(LivingRoom, "PrimaryFunctionValue=false", "PrimaryFunctionSecondaryLabel", "Off")]
    [InlineData(LivingRoom, "SecondaryFunctionValue=TRUE", "SecondaryFunctionValue", "True")]
    public void ButtonsAndTogglesReachTheCloudAndThePageShowsTheNewState(string extension, string action, string key, string value)
    {
        using (var host = new Host())
        {
            SignIn();
            PickHome("SH#12");
            AExtensionDevice room = host.Devices[extension];
            // An action of the form "Name=value" becomes a property set, for example
            // "PrimaryFunctionValue=false" sets PrimaryFunctionValue to "false". Any other action
            // is a command.
            string[] property = action.Split('=');
            Assert.Equal(OperationResultCode.Success, (property.Length == 2 ? room.SetPropertyValue(property[0], property[1]) : room.DoCommand(action)).Code);
            AssertShownAndKeptByTheCloud(host, extension, key, value);
        }
    }

    [Theory]
    [InlineData(RoomSensor, "True | Living Room Sensor | True | True | 5")]
    [InlineData(CeilingSensor, "True | Living Room Ceiling Sensor | True | True | Off")]
    [InlineData("0033819500ff", "True | Select a Device | False | False | 7")]
    [InlineData(null, "True | Select a Device | False | False | 7")]
    public void DevicePickerShowsThePickedDeviceAndAnUnknownIdClearsTheSelection(string deviceId, string expected)
    {
        using (var host = new Host())
        {
            SignIn();
            PickHome("SH#12");
            AExtensionDevice room = host.Devices[LivingRoom];
            // A null id sends the command with no arguments. Both that case and an id the room
            // lacks clear the selection, hide the PM2.5 and LED controls and leave
            // LEDBrightnessStatus at device 1's 7.
            Assert.Equal(OperationResultCode.Success, room.DoCommand("DeviceSelectButton", deviceId == null ? new string[0] : new[] { deviceId }).Code);
            Assert.Equal(expected, Values(room, "DeviceSelectButtonVisible", "DeviceSelectButtonLabel", "PM25ButtonVisible", "LEDBrightnessVisible", "LEDBrightnessStatus"));
        }
    }

    [Theory]
    [InlineData("HumidityButton", "Humidity | 61 | 61% | Above Level | Yellow")]
    [InlineData("CO2Button", "CO2 | 43 | 1,310 | Above Level | Yellow")]
    [InlineData("PM25Button", "PM2.5 | 35 | 34.50 | Above Level | Yellow")]
    [InlineData("TVOCButton", "TVOC | 41 | 3.10 | Above Level | Yellow")]
    public void GaugeButtonsShowTheSensorScaledWithItsColourAndVerbiage(string button, string expected)
    {
        using (var host = new Host())
        {
            SignIn();
            PickHome("SH#12");
            AExtensionDevice room = host.Devices[Kitchen];
            // The kitchen device is picked first so each gauge button reads its sensors. Each row
            // shows the label, radial value, reading, verbiage and fill colour.
            room.DoCommand("DeviceSelectButton", "00338195a3f6");
            Assert.Equal(OperationResultCode.Success, room.DoCommand(button).Code);
            Assert.Equal(expected, Values(room, "AirQualityGaugeLabel", "AirQualityGaugeRadialValue", "AirQualityGaugeLine1Label", "AirQualityGaugeLine2Label", "AirQualityGaugeGaugeFillColor"));
        }
    }

    [Fact]
    public void ADeviceThatLeavesTheRoomLeavesThePickerAndItsSelectionGoesToTheFirst()
    {
        using (var host = new Host())
        {
            SignIn();
            PickHome("SH#12");
            AExtensionDevice room = host.Devices[LivingRoom];
            room.DoCommand("DeviceSelectButton", RoomSensor);
            // The selected sensor is removed from the cloud's data. After the poll the picker
            // drops it and the selection moves to the wall control, the first device.
            EditHomes(homes => Device(homes, RoomSensor).Remove());
            Poll(host);
            Assert.Equal("True | Living Room Wall Control | True", Values(room, "DeviceSelectButtonVisible", "DeviceSelectButtonLabel", "LEDBrightnessVisible"));
            Assert.Equal(new[] { WallControl, "0033819599c2", CeilingSensor },
                ((Array)room.CommittedValues["DeviceSelectButtonSource"]).Cast<Extension.DeviceInfo>().Select(d => d.Id));
        }
    }

    [Fact]
    public void AMissingColourReadsUnknownWithNoIcon()
    {
        using (var host = new Host())
        {
            SignIn();
            PickHome("SH#12");
            AExtensionDevice room = host.Devices[LivingRoom];
            room.DoCommand("DeviceSelectButton", RoomSensor);
            room.DoCommand("PM25Button");
            // Picking another device while the PM2.5 gauge is open keeps that gauge, now for the
            // wall control, whose PM2.5 verbiage reads Unknown.
            Assert.Equal(OperationResultCode.Success, room.DoCommand("DeviceSelectButton", WallControl).Code);
            Assert.Equal("PM2.5 | Unknown | Living Room Wall Control", Values(room, "AirQualityGaugeLabel", "AirQualityGaugeLine2Label", "DeviceSelectButtonLabel"));
            // A reading the cloud sends without its colour
            EditHomes(homes => Device(homes, WallControl).Remove("co2Color"));
            Poll(host);
            room.DoCommand("CO2Button");
            // With no co2Color, the CO2 button gets an empty icon and the gauge's verbiage reads
            // Unknown.
            Assert.Equal(" | Unknown", Values(room, "CO2ButtonIcon", "AirQualityGaugeLine2Label"));
        }
    }

    // ---- E3 programmable operations ----

    [Fact]
    public void OperationsAreOfferedForTheRoomsDevicesAndRunAgainstTheCloud()
    {
        using (var host = new Host())
        {
            SignIn();
            PickHome("SH#12");
            AExtensionDevice room = host.Devices[LivingRoom];
            // Only operations for devices the room has and functions they support are offered; for
            // instance, device 2 has no primary or secondary function here.
            Assert.Equal("Device1PrimaryFunction Device1SecondaryFunction Device1LEDIntensity Device1DnD Device2LEDIntensity Device2DnD"
                + " Device3PrimaryFunction Device3LEDIntensity Device3DnD Device4LEDIntensity Device4DnD", Offered(room));
            // Operation labels come from the room's translations and use the device's own name.
            Assert.Equal("ERV Plug ERV/HRV Only", room.LanguageTranslations["Device3PrimaryFunction"]);
            // The DnD operation's parameter lists its choices through AvailableValuesAttribute,
            // and the host offers these.
            Assert.Equal(new[] { "Off", "1 Hour", "5 Hours", "12 Hours", "1 Day", "3 Days", "5 Days", "Permanent" },
                room.GetType().GetMethod("Device2DnD").GetParameters()[0].GetCustomAttribute<AvailableValuesAttribute>().Values);
            // Turning device 1's primary function off shows as PrimaryFunctionValue False, and the
            // poll confirms the cloud holds it.
            RunOperation(room, "Device1PrimaryFunction", "Off");
            AssertShownAndKeptByTheCloud(host, LivingRoom, "PrimaryFunctionValue", "False");
        }
    }

    [Theory]
    [InlineData(Kitchen, "Device1PrimaryFunction Device1LEDIntensity Device1DnD Device2PrimaryFunction Device2LEDIntensity Device2DnD"
        + " Device3PrimaryFunction Device3SecondaryFunction Device3LEDIntensity Device3DnD")]
    [InlineData(Bedroom, "Device1PrimaryFunction Device1SecondaryFunction Device1LEDIntensity Device1DnD Device2PrimaryFunction Device2LEDIntensity Device2DnD")]
    [InlineData(Bathroom, "Device1PrimaryFunction Device1LEDIntensity Device1DnD")]
    public void OperationsAreOfferedOnlyForDevicesTheRoomHasAndFunctionsTheyHave(string extension, string offered)
    {
        using (var host = new Host())
        {
            SignIn();
            PickHome("SH#12");
            Assert.Equal(offered, Offered(host.Devices[extension]));
        }
    }

    [Theory]
    [InlineData(LivingRoom, "Device1DnD", "1 Hour", "DoNotDisturbStatus", "On")]
    [InlineData(LivingRoom, "Device1DnD", "Permanent", "DoNotDisturbStatus", "On")]
    [InlineData(Bedroom, "Device1DnD", "Off", "DoNotDisturbStatus", "Off")]
    [InlineData(LivingRoom, "Device1LEDIntensity", 0, "LEDBrightnessStatus", "Off")]
    [InlineData(LivingRoom, "Device1SecondaryFunction", "ON", "SecondaryFunctionValue", "True")]
    public void OperationValuesReachTheCloudForTheirDevice(string extension, string operation, object value, string key, string shown)
    {
        using (var host = new Host())
        {
            SignIn();
            PickHome("SH#12");
            RunOperation(host.Devices[extension], operation, value);
            AssertShownAndKeptByTheCloud(host, extension, key, shown);
        }
    }

    // ---- E4 programmable events ----

    [Fact]
    public void ASensorColourChangeFiresItsEventOnceAtTheNextPoll()
    {
        using (var host = new Host())
        {
            SignIn();
            PickHome("SH#12");
            // A first poll of unchanged data fires nothing, which sets the baseline the colour
            // change is compared against.
            Poll(host);
            Assert.Empty(host.Events);
            EditHomes(homes => Device(homes, WallControl)["co2Color"] = "Red");
            Poll(host);
            // The second poll sees the same colour again, so the single entry shows the event
            // fires on the change and not on each poll after it.
            Poll(host);
            Assert.Equal(new[] { LivingRoom + " Device1CO2Red" }, host.Events);
        }
    }

    [Theory]
    [InlineData(WallControl, "humidityColor", "Yellow", "Device1HumidityYellow")]
    [InlineData(RoomSensor, "pm25Color", "Red", "Device2PM25Red")]
    [InlineData(CeilingSensor, "tvocColor", "Yellow", "Device4TVOCYellow")]
    [InlineData(WallControl, "pm25Color", "Red", null)]
    [InlineData(WallControl, "temperatureColor", "Red", null)]
    public void TheEventNamesTheDeviceTheSensorAndTheColour(string deviceId, string field, string colour, string expected)
    {
        using (var host = new Host())
        {
            SignIn();
            PickHome("SH#12");
            EditHomes(homes => Device(homes, deviceId)[field] = colour);
            Poll(host);
            // A null expectation means no event: pm25Color on the wall control and
            // temperatureColor raise none.
            Assert.Equal(expected == null ? new string[0] : new[] { LivingRoom + " " + expected }, host.Events);
        }
    }

    // ---- E6 connection ----

    [Fact]
    public void ConnectedOnceTheRoomIsShownAndARoomThatDisappearsShowsDisconnected()
    {
        using (var host = new Host())
        {
            SignIn();
            PickHome("SH#12");
            Assert.All(host.Devices.Values, d => Assert.True(d.Connected));
            // Removes the Bathroom room (4132) from the cloud's data.
            EditHomes(homes => homes.SelectToken("$..rooms[?(@.roomId == 4132)]").Remove());
            Poll(host);
            // The missing room shows disconnected with a placeholder icon, while the other rooms
            // stay connected.
            Assert.Equal("False | icPlaceholder | Disconnected", host.Devices[Bathroom].Connected + " | " + Values(host.Devices[Bathroom], "TileIcon", "TileStatus"));
            Assert.True(host.Devices[LivingRoom].Connected);
        }
    }

    [Theory]
    [InlineData("home removed")]
    [InlineData("signed out")]
    [InlineData("page not created")]
    public void NotConnectedWithoutTheRoomTheCloudOrThePage(string loss)
    {
        using (var host = new Host())
        {
            SignIn();
            PickHome("SH#12");
            AExtensionDevice room = host.Devices[LivingRoom];
            // Each case removes one thing a connection needs; the shared wait after the switch
            // checks that the room then reports disconnected.
            switch (loss)
            {
                case "home removed":
                    EditHomes(homes => homes.SelectToken("$[?(@.homeId == 'SH#12')]").Remove());
                    Poll(host);
                    Assert.Equal("Disconnected", Values(room, "TileStatus"));
                    break;
                case "signed out":
                    // Api comes from the static Host import; "unauthorize" ends the session with
                    // the cloud.
                    Api("unauthorize");
                    break;
                case "page not created":
                    // Built and paired as PlatformProtocol does it, before the host initializes it.
                    var unbound = new Janus.Crestron.BeltaLin.Extension_BeltaLin_IP(LivingRoom, "Living Room");
                    // This extension has its instance and room set, the room loaded and its
                    // connection status set true, but Initialize is never called, and it still
                    // reports disconnected.
                    unbound.SetInstance(host.Protocol._instance);
                    unbound.SetRoomId(4129);
                    host.Protocol._instance.UpdateExtensionDrivers(); // the room is loaded
                    unbound.SetConnectionStatus(true);
                    room = unbound;
                    break;
            }
            // Waits rather than asserting at once, since some losses are noticed only after the
            // host reacts.
            Assert.True(Support.WaitFor(() => !room.Connected));
        }
    }
}
