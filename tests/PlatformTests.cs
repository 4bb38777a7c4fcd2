using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using ExtensionSolution;
using Janus.Crestron.BeltaLin;
using Janus.Crestron.BeltaLin.IP;
using Newtonsoft.Json.Linq;
using PlatformSolution;
using Xunit;
using static Host;

/// <summary>
/// The platform driver as the host runs it (stubs/CrestronHome): Initialize and the setup link (P1), the
/// setup page's and API's rules (P3, P4), sign-in and home picking through the API with the extensions
/// paired and initialized (P5), user attributes (P6), console text (P7), host-supplied UI files (P8) and
/// Dispose (P9). Each test starts from a processor whose data store holds nothing of BeltaLin's.
/// </summary>
[Collection("Cloud")]
public class PlatformTests
{
    /// <summary>
    /// Extension ids for the home SH#12, listed in sorted order so they compare directly with
    /// Host.Ids.
    /// </summary>
    static readonly string[] Maple = { "DorsaraExtension_4129", "DorsaraExtension_4130", "DorsaraExtension_4131", "DorsaraExtension_4132" };

    public PlatformTests(CloudFixture cloud)
    {
        // xUnit builds a new instance of the class for each test, so the homes file and the stored
        // sign-in state are reset before every test.
        cloud.Reset();
    }

    // ---- P1 Initialize ----

    [Fact]
    public void InitializeSetsTheAuthorizationLinkToTheSetupPage()
    {
        using (var host = new Host())
        {
            // The protocol's _instance is the same object that BeltaLin.Get returns, so the driver
            // and the library share one instance.
            Assert.Same(BeltaLin.Get, host.Protocol._instance);
            string link = host.Platform.UserAttributes["Authorization"].Value;
            Assert.Equal("http://127.0.0.1/cws/brarodex/webview", link);
            // Fetching the link checks that the page is actually served, not only named.
            using (var browser = new HttpClient())
                Assert.Contains("<title>BeltaLin setup</title>", browser.GetStringAsync(link).Result);
        }
    }

    // ---- P3 setup page handler ----

    [Theory]
    [InlineData(true, "GET", "webview", 308)]
    [InlineData(true, "GET", "webview/../webview/index.html", 404)]
    [InlineData(true, "GET", "webview/index.php", 404)]
    [InlineData(true, "POST", "webview/index.html", 501)]
    [InlineData(false, "GET", "webview/index.html", 503)]
    public void SetupPageHandlerRules(bool driverPath, string method, string path, int status)
    {
        // With driverPath false the host sets no DriverPath, and even a valid GET of the page gets
        // 503.
        using (new Host(driverPath))
        {
            var reply = Cws(method, path);
            Assert.Equal(status, reply.Status);
            if (status == 308) Assert.Contains("Location: http://127.0.0.1/cws/brarodex/webview/index.html\r\n", reply.Response);
        }
    }

    // ---- P4 API and the route's other paths ----

    [Theory]
    [InlineData("GET", "api/get_auth_state", 200, "{\"state\":\"0\",\"url\":")]
    [InlineData("GET", "api/unauthorize", 200, "{\"state\":\"0\",\"url\":")]
    [InlineData("GET", "api/get_user_homes_list", 200, "{\"homes\": [], \"homeId\": \"\"}")]
    [InlineData("GET", "api/sign_in", 404, "Unrecognised Command")]
    [InlineData("POST", "api/get_auth_state", 404, "Unrecognised Command")]
    [InlineData("DELETE", "api/get_auth_state", 501, "DELETE method not implemented!")]
    [InlineData("GET", "test/anything", 501, "Tests Unavailable for release build")]
    [InlineData("GET", "logs/debug?consolecommand=debug", 200, "\"output\": \"debug level:")]
    [InlineData("GET", "other", 202, "")]
    public void ApiCommandsAndRoutes(string method, string path, int status, string body)
    {
        using (new Host())
        {
            // The body is checked with Contains, so an empty expected body only needs the status
            // to match. The state and url prefix cover both get_auth_state and unauthorize.
            var reply = Cws(method, path);
            Assert.Equal(status, reply.Status);
            Assert.Contains(body, reply.Body);
        }
    }

    // ---- Sign-in and picking a home through the API; P5 extensions paired and initialized by the host ----

    [Fact]
    public void PickingAHomePairsOneInitializedExtensionPerRoomAndAnotherHomeReplacesThem()
    {
        using (var host = new Host())
        {
            SignIn();
            Assert.Equal("SH#12", (string)PickHome("SH#12")["homeId"]);
            // Picking SH#12 pairs exactly the Maple ids, and the protocol's device list agrees
            // with the host's.
            Assert.Equal(Maple, host.Ids);
            Assert.Equal(Maple, host.Protocol.Devices.Select(d => d.Id).OrderBy(d => d));
            // Initialized: the extension has committed its tile to the host.
            Assert.All(host.Devices.Values, d => Assert.True(d.CommittedValues.ContainsKey("TileStatus")));

            // Switching homes replaces the whole set of extensions, and switching back brings back
            // the same ids.
            PickHome("SH#27");
            Assert.Equal(new[] { "DorsaraExtension_5201", "DorsaraExtension_5202", "DorsaraExtension_5203" }, host.Ids);
            PickHome("SH#12");
            Assert.Equal(Maple, host.Ids);
        }
    }

    // ---- P6 user attributes ----

    [Theory]
    [InlineData("C", "21.5 C")]
    [InlineData("F", "71 F")]
    [InlineData("", "71 F")]
    public void TemperatureScaleReachesEveryExtension(string value, string livingRoom)
    {
        // The last two characters of the expected label, " C" or " F", are the unit that every
        // extension's label must end with.
        string unit = livingRoom.Substring(livingRoom.Length - 2);
        using (var host = new Host())
        {
            SignIn();
            PickHome("SH#12");
            host.Protocol._instance.UpdateExtensionDrivers(); // as each poll does
            // The scale is first set to the other unit so that the final set is a real change. An
            // empty value ends in Fahrenheit, as the third case expects.
            host.Protocol.SetUserAttribute("TemperatureScale", unit == " C" ? "F" : "C");
            host.Protocol.SetUserAttribute("TemperatureScale", value);
            Assert.All(host.Devices.Values, d => Assert.EndsWith(unit, (string)d.CommittedValues["TemperatureDisplayLine1Label"]));
            // 21.5 C is 70.7 F, which the label shows rounded as 71 F.
            Assert.Equal(livingRoom, host.Devices[Maple[0]].CommittedValues["TemperatureDisplayLine1Label"]);
        }
    }

    // ---- P7 console text, also as the Support attribute (P6) ----

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ConsoleTextSetsDebugLevelsAndSwitchesTheStage(bool asSupportAttribute)
    {
        using (var host = new Host())
        {
            Action<string> console = text =>
            {
                if (asSupportAttribute) host.Protocol.SetUserAttribute("Support", text);
                else host.Platform.ConsoleCommand(text);
            };
            // The finally puts the debug level back to w, so a failing assertion does not leave
            // the shared level at e for later tests.
            try
            {
                console("debug e");
                Assert.StartsWith("debug level: e", Janus.Debug.Debug.ConsoleCommand(new[] { "debug" }));
            }
            finally
            {
                Janus.Debug.Debug.ConsoleCommand(new[] { "debug", "w" });
            }
            BeltaLin shared = host.Protocol._instance;
            // Waits for a first authorization URL, so the stage switch has to replace an existing
            // one.
            Assert.True(Support.WaitFor(() => shared.AuthorizationUrl != null));
            console("stage QA");
            Assert.Equal("qa", shared.Stage);
            // Sign-in starts over at the qa service.
            Assert.True(Support.WaitFor(() => shared.AuthorizationUrl != null && shared.AuthorizationUrl.StartsWith("https://auth.api.example/dev/")));
            console("stage prod");
            Assert.True(Support.WaitFor(() => shared.AuthorizationUrl != null && shared.AuthorizationUrl.StartsWith("https://auth.api.example/prod/")));
        }
    }

    // ---- P8 host-supplied UI definition and translation ----

    [Fact]
    public void HostSuppliedUiDefinitionAndTranslationReachTheExtension()
    {
        using (var host = new Host())
        {
            SignIn();
            PickHome("SH#12");
            const string xml = "<uiDefinition><tile id=\"Tile\" /></uiDefinition>";
            // The XML and translation sent for Maple[1] reach only that extension, and Maple[0]
            // keeps its own definition containing DeviceSelectButton.
            host.Protocol.UpdateExtensionXML(Maple[1], xml);
            host.Protocol.UpdateExtensionTranslation(Maple[1], "{\"HomePageSubtitle\": \"Luft\"}");
            Assert.Equal(xml, host.Devices[Maple[1]].UiDefinition);
            Assert.Equal(new Dictionary<string, string> { { "HomePageSubtitle", "Luft" } }, host.Devices[Maple[1]].LanguageTranslations);
            Assert.Contains("DeviceSelectButton", host.Devices[Maple[0]].UiDefinition);
        }
    }

    // ---- P9 Dispose ----

    [Fact]
    public void DisposeRemovesTheRouteAndTheSharedInstance()
    {
        var host = new Host();
        Assert.Equal(200, Cws("GET", "api/get_auth_state").Status);
        // After Dispose the web server refuses the connection, and the private static
        // _sharedInstance, read by reflection, is null.
        host.Dispose();
        Assert.ThrowsAny<SocketException>(() => Cws("GET", "api/get_auth_state"));
        Assert.Null(typeof(BeltaLin).GetField("_sharedInstance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
    }
}
