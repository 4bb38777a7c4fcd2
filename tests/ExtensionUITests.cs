/*
 * Tests one room extension without the cloud: per-device translations, replacing translations and
 * the UI definition, and binding of the UI controls. The first test puts a parsed DorsaraHome into
 * BeltaLin's private _homesList and _homeId by reflection. It then builds the extension through
 * RoomExtension and updates the drivers for room 7 before Initialize, so the translations are
 * built from that room's devices.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExtensionSolution;
using Janus.Crestron.BeltaLin;
using Janus.ExtensionUI;
using Xunit;

public class ExtensionUITests
{
    /// <summary>
    /// Used to reach private instance fields of BeltaLin and Extension.
    /// </summary>
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    /// <summary>An extension for room 7, built as PlatformProtocol builds it.</summary>
    static Extension_BeltaLin_IP RoomExtension(BeltaLin beltaLin)
    {
        // The number in the id matches room 7, which SetRoomId assigns.
        var extension = new Extension_BeltaLin_IP("DorsaraExtension_7", "Kitchen");
        extension.SetInstance(beltaLin);
        extension.SetRoomId(7);
        return extension;
    }

    [Fact]
    public void TranslationsAreMadePerDeviceAndReplacedAsTheUiDefinitionIs()
    {
        using (BeltaLin beltaLin = BeltaLin.Get)
        {
            // The selected home, as the homes request would leave it: room 7 with two devices.
            const string colours = "'humidityColor':'Green','co2Color':'Red','tvocColor':'Green'";
            // The two devices differ only in name and deviceConfig (2 against 1). Only d1 gets a
            // secondary function label.
            DorsaraHome home = DorsaraHome.FromJson("{'homeId':'H1','rooms':[{'roomId':7,'roomName':'Kitchen','iaqColor':'Green','devices':["
                + "{'deviceId':'d1','deviceName':'Hood','deviceType':'WallControl','deviceConfig':2," + colours + "},"
                + "{'deviceId':'d2','deviceName':'Vent','deviceType':'WallControl','deviceConfig':1," + colours + "}]}]}");
            // Sets the state a homes request and home pick would leave, so no request is made.
            typeof(BeltaLin).GetField("_homesList", Private).SetValue(beltaLin, new Dictionary<string, DorsaraHome> { { "H1", home } });
            typeof(BeltaLin).GetField("_homeId", Private).SetValue(beltaLin, "H1");
            Extension_BeltaLin_IP extension = RoomExtension(beltaLin);
            beltaLin.UpdateExtensionDrivers(7);
            extension.Initialize();

            IDictionary<string, string> labels = extension.LanguageTranslations;
            // The label joins the device name, the sensor and the verbiage for the colour: Hood,
            // CO2 and, for Red, "Polluted Air".
            Assert.Equal("Hood CO2 - Polluted Air", labels["Device1CO2Red"]);
            Assert.Equal("Hood Light", labels["Device1SecondaryFunction"]);
            Assert.Equal("Vent Fan", labels["Device2PrimaryFunction"]);
            Assert.False(labels.ContainsKey("Device2SecondaryFunction"));
            // The room has two devices, so no Device3 labels are made.
            Assert.False(labels.ContainsKey("Device3DnD"));
            Assert.Equal("Status", labels["StatusSubheaderLabel"]);

            // loadTranslation replaces the whole dictionary; the generated labels are gone
            // afterwards.
            extension.loadTranslation("{'Device1CO2Red':'Bad air'}");
            Assert.Equal(new Dictionary<string, string> { { "Device1CO2Red", "Bad air" } }, extension.LanguageTranslations);

            Assert.Contains("DeviceSelectButton", extension.UiDefinition);
            // The UI definition is replaced outright by the given text.
            extension.PublicLoadXml("<uiDefinition />");
            Assert.Equal("<uiDefinition />", extension.UiDefinition);
        }
    }

    [Fact]
    public void BindingFindsEveryControlOfTheShippedUiDefinition()
    {
        using (BeltaLin beltaLin = BeltaLin.Get)
        {
            Extension_BeltaLin_IP extension = RoomExtension(beltaLin);
            extension.Initialize();

            // Collects every EUIControl field plus the LED brightness and DnD button dictionaries:
            // 15 single controls, 11 LED buttons and 8 DnD buttons, 34 in all.
            var controls = typeof(Extension).GetFields(Private).Where(f => typeof(EUIControl).IsAssignableFrom(f.FieldType)).Select(f => f.GetValue(extension)).ToList();
            controls.AddRange(((Dictionary<int, EUIButton>)typeof(Extension).GetField("_ledBrightnessButtons", Private).GetValue(extension)).Values);
            controls.AddRange(((Dictionary<string, EUIButton>)typeof(Extension).GetField("_doNotDisturbButtons", Private).GetValue(extension)).Values);
            Assert.Equal(15 + 11 + 8, controls.Count);
            // No null means each control was found in the shipped UI definition during Initialize.
            Assert.DoesNotContain(null, controls);
            // Without the room's details the tile says so.
            Assert.Equal("Disconnected", extension.CommittedValues["TileStatus"]);
        }
    }
}
