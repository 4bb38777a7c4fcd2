using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using Janus.Comms;
using Janus.Crestron.BeltaLin;
using Janus.MessageHandler;
using Janus.Persist;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// Sign-in (P2), homes (P5) and device control through the shared BeltaLin instance, and the request
/// queue under it (L1), against the cloud stand-in. Each test starts from the sample homes and a data
/// store holding nothing of BeltaLin's.
/// </summary>
[Collection("Cloud")]
public class CloudTests : IDisposable
{
    /// <summary>
    /// Used by Field and SetField; if a private field is renamed, GetField returns null and the
    /// test fails with a NullReferenceException rather than an assertion.
    /// </summary>
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
    const string WallControl = "00338195983a"; // Maple Street (SH#12), Living Room (4129): LED 7, button 1 on, DND off
    /// <summary>
    /// string.Replace leaves the text unchanged when the searched text is missing, so every edit
    /// made from this copy depends on the exact formatting of homes.json.
    /// </summary>
    static readonly string SampleHomes = File.ReadAllText(Path.Combine(Support.Root, "stubs/Cloud/homes.json"));

    readonly CloudFixture _cloud;
    /// <summary>
    /// Only tests that sign in or call BeltaLin.Get assign this; the queue tests leave it null, and
    /// Dispose skips it then.
    /// </summary>
    BeltaLin _beltaLin;

    public CloudTests(CloudFixture cloud)
    {
        _cloud = cloud;
        // Because the class sits in the Cloud collection, xUnit does not run these tests in
        // parallel with others sharing the fixture, so one test's reset cannot interfere with
        // another test's run.
        _cloud.Reset();
    }

    public void Dispose()
    {
        // Only the instance held last is disposed; the restart test disposes its first instance
        // itself before taking a second.
        if (_beltaLin != null) _beltaLin.Dispose();
    }

    /// <summary>The user opens the sign-in link; the service grants the code and sends the browser back to the setup page.</summary>
    HttpResponseMessage OpenAuthorizationPage()
    {
        // With redirects off, the 302 back to the setup page is returned as the response, so its
        // status and Location header can be checked.
        using (var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            return browser.GetAsync(_beltaLin.AuthorizationUrl).Result;
    }

    /// <summary>Signs in as the platform does (BeltaLin.Get), the setup page's trigger_auth_check standing in for the grant poll.</summary>
    BeltaLin SignIn()
    {
        _beltaLin = BeltaLin.Get;
        // The link is not necessarily set when Get returns, so the test waits for it before
        // opening it.
        Assert.True(Support.WaitFor(() => _beltaLin.AuthorizationUrl != null));
        OpenAuthorizationPage();
        // Authorize comes only after the page was opened; called before that, the grant is refused
        // and the state stays at 0, as the refused-grant test shows.
        _beltaLin.Authorize();
        // The homes list is awaited too, so callers that set HomeId straight after do so once the
        // homes have come back.
        Assert.True(Support.WaitFor(() => _beltaLin.Authorized && _beltaLin.Operational && _beltaLin.HomesListBasic != null));
        return _beltaLin;
    }

    object Field(string name) { return typeof(BeltaLin).GetField(name, Private).GetValue(_beltaLin); }

    void SetField(string name, object value) { typeof(BeltaLin).GetField(name, Private).SetValue(_beltaLin, value); }

    /// <summary>
    /// A synchronized writer takes lines written from other threads while the action waits, and
    /// finally restores the old writer even when an assertion inside the action throws.
    /// </summary>
    static string Capture(Action action)
    {
        var old = Console.Out;
        var writer = new StringWriter();
        Console.SetOut(TextWriter.Synchronized(writer));
        try { action(); } finally { Console.SetOut(old); }
        return writer.ToString();
    }

    // ---- P2 sign-in ----

    [Fact]
    public void SignInFollowsTheLinkToAuthorizedAndOperationalAndRequestsTheHomes()
    {
        _beltaLin = BeltaLin.Get;
        Assert.True(Support.WaitFor(() => _beltaLin.AuthorizationUrl != null));
        Assert.StartsWith("https://auth.api.example/prod/authorise?", _beltaLin.AuthorizationUrl);

        HttpResponseMessage page = OpenAuthorizationPage();
        Assert.Equal(HttpStatusCode.Redirect, page.StatusCode);
        Assert.Equal("http://127.0.0.1/cws/brarodex/webview/index.html", page.Headers.Location.ToString());

        _beltaLin.Authorize();
        Assert.True(Support.WaitFor(() => _beltaLin.Authorized && _beltaLin.Operational));
        // 4 is the state the driver reports once signed in; a refused sign-in reads 0, and the
        // refused-token case plants 1 for a received grant.
        Assert.Equal(4, _beltaLin.AuthorizationState);
        Assert.True(Support.WaitFor(() => _beltaLin.HomesListBasic != null));
    }

    [Fact]
    public void ARestartResumesAtRegisteredAndAnnouncesTheSavedHomesRoomsAgain()
    {
        // The home is chosen before Dispose so that the second instance, after the restart, has a
        // saved home whose rooms it can announce.
        SignIn().HomeId = "SH#27";
        _beltaLin.Dispose();

        _beltaLin = BeltaLin.Get;
        var rooms = new List<int>();
        // The list is locked because the event may be raised on another thread while WaitFor reads
        // Count.
        _beltaLin.ExtensionDeviceAvailable += (s, e) => { lock (rooms) rooms.Add(e.RoomId); };
        Assert.True(Support.WaitFor(() => _beltaLin.Authorized && _beltaLin.Operational && rooms.Count == 3));
        // Straight to a client-credentials token: no new link for the user.
        Assert.Null(_beltaLin.AuthorizationUrl);
        // The order is checked: 5201, 5202 and 5203 are the SH#27 rooms, in the order the homes
        // test sees them announced.
        Assert.Equal(new[] { 5201, 5202, 5203 }, rooms);
    }

    [Theory]
    [InlineData(false)] // the grant: the user has not opened the page yet
    [InlineData(true)]  // the token: the service no longer knows the code that was granted
    public void ARefusedGrantOrTokenLeavesTheSignInBelowAuthorizedAndItCanStartAgain(bool token)
    {
        _beltaLin = BeltaLin.Get;
        Assert.True(Support.WaitFor(() => _beltaLin.AuthorizationUrl != null));
        if (token)
        {
            // Plants a grant code the service does not know and marks the grant as received, so
            // Authorize goes on to the token request and is refused there.
            SetField("_authorizationGrantCode", "EXPIRED");
            SetField("_authState", 1); // GRANT_RECEIVED
        }
        _beltaLin.Authorize();
        Thread.Sleep(1500); // the refusal has no event of its own
        Assert.Equal(0, _beltaLin.AuthorizationState);
        Assert.False(_beltaLin.Operational);

        // The same instance recovers with no new Get: opening the page and calling Authorize again
        // reaches Operational.
        OpenAuthorizationPage();
        _beltaLin.Authorize();
        Assert.True(Support.WaitFor(() => _beltaLin.Authorized && _beltaLin.Operational));
    }

    [Theory]
    [InlineData(true)]  // the service answers 401 to a token it no longer honours
    [InlineData(false)] // the token's expiry time has passed when Authorize runs
    public void WhileAuthorizedA401OrAnExpiredTokenFetchesANewToken(bool revoked)
    {
        SignIn();
        // The old Token is kept so that the wait below can tell by reference when a different one
        // has replaced it.
        var old = (Token)Field("_accessToken");
        if (revoked)
        {
            // Changing the token in place makes the next homes request carry a value the service
            // answers with 401.
            old.AccessToken = "REVOKED";
            _beltaLin.GetUserHomes();
        }
        else
        {
            // An expiry of 0 is already past, so Authorize treats the token as expired and
            // requests a new one.
            old.ExpiryTime = 0;
            _beltaLin.Authorize();
        }
        // != on object compares references, so this passes only once the field holds a new Token
        // instance.
        Assert.True(Support.WaitFor(() => Field("_accessToken") != old && _beltaLin.Authorized));
        Assert.True(_beltaLin.Operational);
    }

    [Fact]
    public void ClearAuthorizationForgetsTheUserAndStartsTheSignInOver()
    {
        SignIn().ClearAuthorization();
        Assert.False(_beltaLin.Authorized);
        Assert.False(_beltaLin.Operational);
        Assert.Equal(0, _beltaLin.AuthorizationState);
        // A new DataStore opened under the same name reads back what BeltaLin stored, so this
        // checks the persisted values, not only the ones in memory.
        DataStore store = new DataStore("BeltaLin_DataStore");
        Assert.False(store.GetString("RegisteredUser", out _));
        Assert.True(store.GetInt("AuthState", out int saved) && saved == 0);

        // Clearing restarts the sign-in by itself: a new link appears without another
        // BeltaLin.Get.
        Assert.True(Support.WaitFor(() => _beltaLin.AuthorizationUrl != null));
        OpenAuthorizationPage();
        _beltaLin.Authorize();
        Assert.True(Support.WaitFor(() => _beltaLin.Authorized && _beltaLin.Operational));
    }

    // ---- P5 homes ----

    [Fact]
    public void PickingAHomeAnnouncesItsRoomsAnotherHomeReplacesThemAndHomesRequestsRefresh()
    {
        SignIn();
        Assert.Equal("[{\"id\":\"SH#12\",\"name\":\"Maple Street\"},{\"id\":\"SH#27\",\"name\":\"Lake Cottage\"}]", _beltaLin.HomesListBasic);
        var events = new List<string>();
        // These handlers take no lock, and the assertions follow each HomeId assignment with no
        // wait, so the setter must raise these events before it returns.
        _beltaLin.ExtensionDeviceAvailable += (s, e) => events.Add(e.ExtensionId + " " + e.ExtensionName);
        _beltaLin.ExtensionDeviceUnavailable += (s, e) => events.Add("remove all: " + e.RemoveAll);

        _beltaLin.HomeId = "SH#12";
        Assert.Equal(new[] { "DorsaraExtension_4129 Living Room", "DorsaraExtension_4130 Kitchen",
            "DorsaraExtension_4131 Master Bedroom", "DorsaraExtension_4132 Main Bathroom" }, events);
        events.Clear();
        _beltaLin.HomeId = "SH#27";
        // Switching homes raises a single Unavailable with RemoveAll before it announces the new
        // home's rooms, so the old rooms are not removed one by one.
        Assert.Equal(new[] { "remove all: True", "DorsaraExtension_5201 Great Room",
            "DorsaraExtension_5202 Guest Bedroom", "DorsaraExtension_5203 Laundry" }, events);

        // A reading changed at the service comes with the next homes request, which updates every extension.
        var updates = new List<bool>();
        // Records only updates that are both online and for all extensions; Contains(true) below
        // then needs just one of them.
        _beltaLin.UpdateReceived += (s, e) => { lock (updates) updates.Add(e.Online && e.UpdateAll); };
        // Raises one device's co2 reading from 690 to 1900 at the service; that device's CO2
        // reading 1900 shows the refreshed homes were applied.
        File.WriteAllText(_cloud.HomesFile, SampleHomes.Replace("\"co2\": 690,", "\"co2\": 1900,"));
        _beltaLin.GetUserHomes();
        Assert.True(Support.WaitFor(() => _beltaLin.GetDevice("00338196b10a").CO2 == 1900));
        Assert.Contains(true, updates);
    }

    // ---- Device control ----

    [Fact]
    public void ControlRequestsChangeTheDeviceAndRaiseAnUpdateForItsRoom()
    {
        SignIn().HomeId = "SH#12";
        var rooms = new List<int>();
        // Updates with UpdateAll set are skipped, so only the per-room updates that control
        // replies raise are counted.
        _beltaLin.UpdateReceived += (s, e) => { if (!e.UpdateAll) lock (rooms) rooms.Add(e.RoomId); };

        _beltaLin.SetDeviceButtonState(WallControl, false, null);
        _beltaLin.SetDeviceLEDIntensity(WallControl, 3);
        _beltaLin.SetDeviceDND(WallControl, true);

        // Three requests give three updates, each for room 4129, where the wall control sits.
        Assert.True(Support.WaitFor(() => rooms.Count == 3));
        Assert.Equal(new[] { 4129, 4129, 4129 }, rooms);
        DorsaraDevice device = _beltaLin.GetDevice(WallControl);
        // Each expected value is the opposite of the wall control's starting state (button 1 on,
        // LED 7, DND off), so every assertion proves a change.
        Assert.False(device.Bttn1State);
        Assert.Equal(3, device.LEDIntensity);
        Assert.True(device.DNDStatus);
    }

    [Theory]
    [InlineData(false)] // the service answers status false: it no longer has the device
    [InlineData(true)]  // the reply comes after another home was picked
    public void AControlReplyWithAFailedStatusOrForAnotherHomeChangesNothing(bool otherHome)
    {
        SignIn().HomeId = "SH#12";
        DorsaraDevice device = _beltaLin.GetDevice(WallControl);
        var rooms = new List<int>();
        _beltaLin.UpdateReceived += (s, e) => { if (!e.UpdateAll) lock (rooms) rooms.Add(e.RoomId); };
        if (!otherHome)
            File.WriteAllText(_cloud.HomesFile, SampleHomes.Replace(WallControl, "0033819500ff"));

        _beltaLin.SetDeviceLEDIntensity(WallControl, 1);
        if (otherHome)
            _beltaLin.HomeId = "SH#27";
        // Requests go one at a time, so once a later one is answered the first reply has been handled.
        string later = otherHome ? "00338196b760" : "00338195a2e1";
        _beltaLin.SetDeviceDND(later, true);
        Assert.True(Support.WaitFor(() => _beltaLin.GetDevice(later).DNDStatus));

        // 7 is the LED value before the request, so neither a failed reply nor a reply for the old
        // home changed the device.
        Assert.Equal(7, device.LEDIntensity);
        Assert.Equal(new[] { otherHome ? 5203 : 4130 }, rooms);
    }

    // ---- L1 request queue ----

    /// <summary>
    /// A queue over HTTPSClient that, like DorsaraMsgHandler, stays short of OPERATIONAL until told, and
    /// records what it sends and which handler each reply reaches.
    /// </summary>
    class RecordingQueue : MessageHandlerHTTP
    {
        readonly List<string> _log = new List<string>();
        /// <summary>
        /// Keyed by tag, so a later reply for the same tag overwrites the body stored before.
        /// </summary>
        public readonly Dictionary<string, string> Bodies = new Dictionary<string, string>();

        public RecordingQueue()
        {
            var comms = new HTTPSClient();
            comms.Initialise("application/json");
            Initialize(comms);
            OpenComms();
        }

        /// <summary>
        /// Returns a copy taken under the lock, so the test thread can enumerate it while replies
        /// are still being appended.
        /// </summary>
        public string[] Log { get { lock (_log) return _log.ToArray(); } }

        /// <summary>
        /// Calls the base OnConnected, which the override below keeps from running when the comms
        /// connect, so each test chooses when queued messages may go out.
        /// </summary>
        public void Operate() { base.OnConnected(); }

        protected override void OnConnected() { }

        /// <summary>
        /// Logging before the base call puts each send line ahead of the line for its reply.
        /// </summary>
        protected override void SendToNetwork(MessageItem msg)
        {
            Add("send " + msg.Tag);
            base.SendToNetwork(msg);
        }

        protected override void OnHttpOk(MessageItem lastSent, HTTPResp response) { Add("ok", lastSent, response); }
        protected override void OnHttpRedirect(MessageItem lastSent, HTTPResp response) { Add("redirect", lastSent, response); }
        protected override void OnHttpClientError(MessageItem lastSent, HTTPResp response) { Add("client error", lastSent, response); }
        protected override void OnHttpServerError(MessageItem lastSent, HTTPResp response) { Add("server error", lastSent, response); }

        void Add(string kind, MessageItem lastSent, HTTPResp response)
        {
            // The body is stored before the log line is added, so once a test sees the line it can
            // already read the body, as the token test does.
            lock (_log) Bodies[lastSent.Tag] = response.getBody();
            Add(string.Format("{0} {1} {2}", kind, response.StatusCode, lastSent.Tag));
        }

        void Add(string line) { lock (_log) _log.Add(line); }
    }

    /// <summary>
    /// Without a url argument the request goes to the grant poll; a "{}" body is set only for POST,
    /// and every request is built with SINGLE blocking under its tag.
    /// </summary>
    static MessageItem Request(string tag, string url = "https://auth.api.example/prod/get_authorization_grant?uuid=L1",
        string authorization = null, string method = "GET")
    {
        var headers = new Dictionary<string, string>();
        if (authorization != null) headers["Authorization"] = authorization;
        return new MessageItem(new HTTPReq(method, url, headers) { Body = method == "POST" ? "{}" : null }, tag, BlockTagsType.SINGLE, 2000);
    }

    [Fact]
    public void TheQueueSendsImmediateRequestsAtOnceAndQueuedOnesOnceOperationalOneAtATime()
    {
        var queue = new RecordingQueue();
        queue.AddMessage(Request("queued 1"));
        queue.AddMessage(Request("queued 2"));
        queue.AddMessage(Request("queued 1")); // one queued request per SINGLE tag
        queue.SendImmediateMessage(Request("immediate"));
        // Before Operate only the immediate request goes out, which makes two log lines; the
        // queued requests wait.
        Assert.True(Support.WaitFor(() => queue.Log.Length == 2));
        // The sleep after reaching the expected count shows that nothing else is sent, such as a
        // queued request sent too early.
        Thread.Sleep(500);
        Assert.Equal(new[] { "send immediate", "ok 200 immediate" }, queue.Log);

        queue.Operate();
        Assert.True(Support.WaitFor(() => queue.Log.Length == 6));
        Thread.Sleep(500);
        // The "queued 1" that is sent comes after "queued 2", so the repeated tag displaced the
        // first request and was not dropped.
        Assert.Equal(new[] { "send immediate", "ok 200 immediate", "send queued 2", "ok 200 queued 2",
            "send queued 1", "ok 200 queued 1" }, queue.Log);
        queue.Dispose();
    }

    [Fact]
    public void EachReplyReachesTheHandlerOfItsStatusClass()
    {
        var queue = new RecordingQueue();
        queue.Operate();
        const string homes = "https://gateway.api.example/v1/partner/user/user@example.com/home/details";
        queue.SendImmediateMessage(Request("link", "https://auth.api.example/prod/generate_authorisation_url?uuid=L1&webview_uri=http://127.0.0.1/"));
        queue.SendImmediateMessage(Request("page", "https://auth.api.example/prod/authorise?uuid=L1"));
        queue.SendImmediateMessage(Request("homes without token", homes));
        queue.SendImmediateMessage(Request("token", "https://token.api.example/v1/accesstoken?grant_type=client_credentials", "Basic dXNlcjpwYXNz", "POST"));
        // Four requests each give one send line and one reply line, which makes 8.
        Assert.True(Support.WaitFor(() => queue.Log.Length == 8));
        // The service fails on a homes file it cannot read.
        File.WriteAllText(_cloud.HomesFile, "[");
        // The access token comes from the token reply's body, which Add stored before its log line
        // counted toward the wait above.
        queue.SendImmediateMessage(Request("homes", homes, "Bearer " + JObject.Parse(queue.Bodies["token"])["access_token"]));
        // One more send and its reply bring the count from 8 to 10.
        Assert.True(Support.WaitFor(() => queue.Log.Length == 10));

        Assert.Equal(new[] { "ok 200 link", "redirect 302 page", "client error 401 homes without token", "ok 200 token",
            "server error 500 homes" }, queue.Log.Where(l => !l.StartsWith("send")));
        queue.Dispose();
    }

    [Theory]
    [InlineData(-1, 1)]
    [InlineData(2, 3)]
    public void ATransportErrorIsLoggedAndAtItsTimeoutTheRequestIsSentAgainWhileRetriesLastThenDropped(int retries, int sends)
    {
        var queue = new RecordingQueue();
        queue.Operate();
        string log = Capture(() =>
        {
            var headers = new Dictionary<string, string> { { "Authorization", "Bearer SECRET" } };
            // Nothing listens on port 1 of the local host, so each send fails in transport and
            // reaches none of the HTTP handlers.
            queue.AddMessage(new MessageItem(new HTTPReq("GET", "https://127.0.0.1:1/", headers), "refused", BlockTagsType.SINGLE, 300, retries));
            queue.AddMessage(Request("next"));
            Assert.True(Support.WaitFor(() => queue.Log.Contains("ok 200 next")));
        });

        Assert.Equal(sends, queue.Log.Count(l => l == "send refused"));
        // The failed sends log no reply lines, so with 3 sends, entries 0 to 2 are "send refused"
        // and entry 3 is "send next".
        Assert.Equal("send next", queue.Log[sends]);
        Assert.Contains("New OnGeneralError for GET https://127.0.0.1:1/", log);
        // The Authorization header is logged with its value masked, so the bearer token never
        // appears in the output.
        Assert.Contains("Authorization: ***", log);
        Assert.DoesNotContain("SECRET", log);
        queue.Dispose();
    }
}
