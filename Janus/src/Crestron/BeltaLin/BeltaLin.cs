/*
 * Links a Crestron processor to a cloud service. It serves web and API routes under its CWS path,
 * walks a multi-step authorization, then polls the user's homes and sends device commands to a
 * gateway. Each outbound call is built as an HTTPReq and wrapped in a DorsaraMessageItem with a
 * reply callback. The item goes to a DorsaraMsgHandler, and many callbacks call Authorize again,
 * so the authorization steps chain one after another. The auth step, selected home, temperature
 * scale and registered user are kept in a DataStore and reloaded on construction. Results reach
 * the parent SIMPL side through events for extension devices appearing, disappearing or updating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using Crestron.SimplSharp;
using Crestron.SimplSharp.Net;
using Crestron.SimplSharp.Net.Http;
using Crestron.SimplSharp.WebScripting;
using Crestron.SimplSharp.CrestronIO;
using Crestron.SimplSharp.CrestronDataStore;
using Crestron.SimplSharp.Cryptography;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Janus.Debug;
using Janus.Persist;
using Janus.CWS;
using Janus.Comms;

namespace Janus.Crestron.BeltaLin
{
    /// <summary>
    /// Shared through Get and handed to JanusCwsHelper.RegisterCws, after which web requests arrive
    /// through HandleCwsContext.
    /// </summary>
    public class BeltaLin : IDisposable, IJanusCws
    {
        protected static readonly Janus.Debug.Debug DBG = new Janus.Debug.Debug(typeof(BeltaLin).FullName);

        /// <summary>
        /// Set by Dispose(bool) so that a second Dispose does nothing.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Created lazily by Get and cleared by Dispose, so a Get after disposal builds a fresh
        /// instance.
        /// </summary>
        private static BeltaLin _sharedInstance;

        private JanusCwsHelper _jcws;

        private WebviewRequestHandler _webviewRequestHandler;
        private ApiRequestHandler _apiRequestHandler;
        private TestRequestHandler _testRequestHandler;

        /// <summary>
        /// Sent as the uuid parameter to both the authorization-URL and grant requests, which lets
        /// the second request find the grant that belongs to the first.
        /// </summary>
        private string _uuid;
        private DataStore _persistData;
        private string _temperatureScale;
        /// <summary>
        /// Keyed by home ID and replaced wholesale on each successful homes fetch; it stays empty
        /// until then, so every lookup returns null before the first fetch.
        /// </summary>
        private Dictionary<string, DorsaraHome> _homesList = new Dictionary<string, DorsaraHome>();
        /// <summary>
        /// The raw id is what gets persisted, while the formatted form is put into gateway URLs and
        /// compared when device ids are read back from those URLs, so the two must always change
        /// together.
        /// </summary>
        private string _homeId = string.Empty;
        private string _homeIdFormatted = string.Empty;

        private string _cwsPath;
        /// <summary>
        /// Set only once CreateExtensionDrivers gets past its guard, so handleGetUserHomes keeps
        /// retrying creation on each poll until a home is selected and loaded.
        /// </summary>
        private bool _extensionDevicesCreated;

        // delegates/events to send up to parent SIMPL process
        public event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged;
        public event EventHandler<ExtensionDeviceAvailableEventArgs> ExtensionDeviceAvailable;
        public event EventHandler<ExtensionDeviceUnavailableEventArgs> ExtensionDeviceUnavailable;
        public event EventHandler<UpdateReceivedEventArgs> UpdateReceived;
        public event EventHandler<PropertiesChangedEventArgs> PropertiesChanged;
        public delegate void Digital_TwoIntParamDelegate(ushort value, ushort value2);
        public Digital_TwoIntParamDelegate ConnStatusCallbackFn { get; set; }

        /// <summary>
        /// Mirrors whether the last connection state reported by the message handler equalled
        /// MessageHandlerBase.OPERATIONAL.
        /// </summary>
        public bool Operational = false;
        public string IntegrationID { get; set; }
        /// <summary>
        /// Replaced with a new client on every Connect.
        /// </summary>
        internal HTTPSClient _comms;
        private DorsaraMsgHandler _msgHandler;

        /// <summary>
        /// Each set persists the value and raises PropertiesChanged, even if it is unchanged. The
        /// getter returns the stored value, or "F" when none was stored.
        /// </summary>
        public string TemperatureScale
        {
            get 
            {
                return _temperatureScale;
            }
            set
            {
                _temperatureScale = value;
                persistSetValue("TemperatureScale", _temperatureScale);
                if (PropertiesChanged != null)
                {
                    PropertiesChanged(this, new PropertiesChangedEventArgs(_temperatureScale));
                }
            }
        }
        /// <summary>
        /// Setting persists the id and re-announces the rooms. For example, "" to "A" gives changed
        /// false, so rooms are only added; "A" to "B" gives true, so ExtensionDeviceUnavailable
        /// fires first. Setting "A" again gives false, yet the rooms of A are still announced
        /// again.
        /// </summary>
        public string HomeId
        {
            get { return _homeId; }
            set 
            {
                bool changed = !string.IsNullOrEmpty(_homeId) && value != _homeId;
                _homeId = value;
                _homeIdFormatted = formatHomeId(_homeId);
                persistSetValue("SelectedHome", _homeId);
                CreateExtensionDrivers(changed);
            }
        }
        private string _homesListBasic;
        /// <summary>
        /// JSON array of id and name per home from the last homes fetch, or null before one
        /// succeeds; writes are ignored.
        /// </summary>
        public string HomesListBasic
        {
            get { return _homesListBasic; }
            set { }
        }

        public string CwsPath
        {
            get { return _cwsPath; }
        }

        /// <summary>
        /// Write-only; it forwards to the webview handler, which exists once initialiseCws has run
        /// in the constructor.
        /// </summary>
        public string DriverPath
        {
            set
            {
                _webviewRequestHandler.DriverPath = value;
            }
        }

        /// <summary>
        /// The steps are ordered numbers, so code tests progress with &gt;= and &lt;. Each
        /// successful step moves one level up, from 0 (nothing) to 4 (gateway access token held).
        /// </summary>
        private int UNAUTHORIZED = 0;
        private int GRANT_RECEIVED = 1;
        private int PREREGISTERED = 2;
        private int REGISTERED = 3;
        private int AUTHORIZED = 4;

        /// <summary>
        /// Fetched from the authorization service; while it is set and no grant is held, Authorize
        /// polls for the grant instead of fetching a new URL.
        /// </summary>
        private string _authorizationUrl;
        /// <summary>
        /// Single-use: cleared after the code exchange whether that succeeds or fails.
        /// </summary>
        private string _authorizationGrantCode;

        private int _authState;
        /// <summary>
        /// Human-readable text produced by setAuthStatus.
        /// </summary>
        private string _authStatus;

        /// <summary>
        /// The redirect_uri from the authorization URL's query, sent back unchanged in the code
        /// exchange.
        /// </summary>
        private string _callbackUrl;
        /// <summary>
        /// Loaded from persisted JSON or from the registration reply; its Email is part of every
        /// gateway path.
        /// </summary>
        private RegisteredUser _registeredUser;
        /// <summary>
        /// Used only to call registerUser; the gateway calls use _accessToken.
        /// </summary>
        private Token _registerUserAccessToken;
        private Token _accessToken;

        /// <summary>
        /// Selects every endpoint and key through isProd; any value other than "prod" selects the
        /// non-production set.
        /// </summary>
        private string _stage = "prod"; // prod | qa

        /// <summary>
        /// Order matters here: Connect ends in Authorize, which needs the uuid, the CWS path and
        /// the loaded auth state, so those are all prepared first.
        /// </summary>
        public BeltaLin()
        {
            DBG.d("new BeltaLin");
            IntegrationID = "BeltaLin";

            _uuid = generateUUID();
            initialiseCws();

            _persistData = new DataStore("BeltaLin_DataStore");
            initialisePersistantData();

            Connect();
        }

        /// <summary>
        /// Route under which this instance expects its requests.
        /// </summary>
        public string CwsRoute
        {
            get { return "/brarodex"; }
        }

        /// <summary>
        /// The path returned by RegisterCws is stored and given to both handlers, so they and
        /// HandleCwsContext strip the same prefix; the API handler also receives this instance.
        /// </summary>
        private void initialiseCws()
        {
            _jcws = JanusCwsHelper.Get;
            _cwsPath = _jcws.RegisterCws(this);
            _apiRequestHandler = new ApiRequestHandler(DBG, _cwsPath, this);
            _webviewRequestHandler = new WebviewRequestHandler(DBG, _cwsPath);
        }

        /// <summary>
        /// The first path segment after the prefix picks a handler. If none matches, a last segment
        /// of "debug" starts a debug broadcast, and anything else gets 202 with an empty body.
        /// </summary>
        public void HandleCwsContext(Object contextObj)
        {
            HttpCwsContext context = (HttpCwsContext)contextObj;
            DBG.d(string.Format("brarodex Handling : {0}", context.Request.Path));
            int ind = context.Request.Path.IndexOf(_cwsPath);
            // Strips the registered CWS prefix so the first remaining segment selects the handler,
            // e.g. "/cws/brarodex/api/x" becomes "api/x".
            string path = (ind < 0) ? context.Request.Path : context.Request.Path.Remove(ind, _cwsPath.Length);
            // An empty path becomes a single empty segment, which matches no case and ends with
            // the 202 reply.
            path = path.Trim('/');
            string[] pathArr = path.Split('/');
            switch (pathArr.First().ToLower())
            {
                case "webview":
                    if (_webviewRequestHandler == null)
                    {
                        writeContextResponse(context, 503, "Page Unavailable");
                        return;
                    }
                    _webviewRequestHandler.ProcessRequest(context);
                    return;
                case "api":
                    if (_apiRequestHandler == null)
                    {
                        writeContextResponse(context, 503, "Page Unavailable");
                        return;
                    }
                    _apiRequestHandler.ProcessRequest(context);
                    return;
                // Test routes always answer 501 here.
                case "test":
                    writeContextResponse(context, 501, "Tests Unavailable for release build");
                    return;
                default:
                    break;
            }
            // Reached only when the first segment matched nothing, e.g. "x/debug" gives first "x"
            // and last "debug".
            if (pathArr.Last().ToLower() == "debug")
            {
                DBG.BroadcastSetupFromContext(context);
                return;
            }
            writeContextResponse(context, 202, string.Empty);
        }
        private void writeContextResponse(HttpCwsContext context, int statusCode, string response)
        {
            context.Response.StatusCode = statusCode;
            context.Response.Write(response, true);
        }

        /// <summary>
        /// Creates the instance on first access, which also runs the constructor's connect and
        /// authorization start.
        /// </summary>
        public static BeltaLin Get
        {
            get
            {
                if (_sharedInstance == null)
                {
                    _sharedInstance = new BeltaLin();
                }
                return _sharedInstance;
            }
        }

        /// <summary>
        /// Commands are separated by ';' and words by spaces. Only commands whose first word
        /// contains "debug" in any case are forwarded, e.g. "debug on; foo" forwards ["debug","on"]
        /// and ignores "foo".
        /// </summary>
        public void ConsoleCommand(SimplSharpString cmdString)
        {
            string[] rawCommands = cmdString.ToString().Split(';');
            foreach (string rawCommand in rawCommands)
            {
                string[] cmdArgs = rawCommand.Trim().Split(' ');
                if (cmdArgs[0].ToLower().Contains("debug"))
                {
                    Janus.Debug.Debug.ConsoleCommand(cmdArgs);
                }
            }
        }
        public DorsaraHome GetHome()
        {
            return GetHome(_homeId);
        }
        /// <summary>
        /// Null for a null id or an id not in the last fetched list.
        /// </summary>
        public DorsaraHome GetHome(string homeId)
        {
            if (homeId == null || !_homesList.ContainsKey(homeId))
            {
                return null;
            }
            return _homesList[homeId];
        }
        /// <summary>
        /// Looks only in the currently selected home.
        /// </summary>
        public DorsaraRoom GetRoom(int roomId)
        {
            DorsaraHome home = GetHome();
            if (home == null || !home.Rooms.ContainsKey(roomId))
            {
                return null;
            }
            return home.Rooms[roomId];
        }
        /// <summary>
        /// Returns the first room, in RoomsList order, whose Devices contains the id, or null when
        /// no selected home is loaded.
        /// </summary>
        public DorsaraRoom GetRoom(string deviceId)
        {
            DorsaraHome home = GetHome();
            if (home == null)
            {
                return null;
            }
            foreach (DorsaraRoom room in home.RoomsList)
            {
                if (room.Devices.ContainsKey(deviceId))
                {
                    return room;
                }
            }
            return null;
        }
        public DorsaraDevice GetDevice(int roomId, string deviceId)
        {
            DorsaraRoom room = GetRoom(roomId);
            if (room == null || !room.Devices.ContainsKey(deviceId))
            {
                return null;
            }
            return room.Devices[deviceId];
        }
        /// <summary>
        /// A null deviceId returns null, which is how the control handlers end quietly when the id
        /// could not be read back from the URL.
        /// </summary>
        public DorsaraDevice GetDevice(string deviceId)
        {
            DorsaraHome home = GetHome();
            if (home == null || deviceId == null)
            {
                return null;
            }
            foreach (DorsaraRoom room in home.RoomsList)
            {
                if (room.Devices.ContainsKey(deviceId))
                {
                    return room.Devices[deviceId];
                }
            }
            return null;
        }


        #region IDisposable Implementation

        public void Dispose()
        {
            DBG.d("BeltaLin: Dispose");
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes and disposes the message handler, disposes the DataStore, removes the CWS
        /// registration and clears the shared instance, all only on the first call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            DBG.d("Dispose( " + disposing + " )");
            if (!_disposed)
            {
                if (_msgHandler != null)
                {
                    _msgHandler.CloseComms();
                    _msgHandler.Dispose();
                }
                if (_persistData != null)
                {
                    _persistData.Dispose();
                }
                if (_jcws != null)
                {
                    _jcws.RemoveCws(this);
                }
                _sharedInstance = null;
                _disposed = true;
            }
        }
        #endregion

        #region Common request functions
        /// <summary>
        /// Seconds since 1970 counted from DateTime.Now, the same way Token.FromJson computes
        /// ExpiryTime, so the expiry comparison uses one clock basis.
        /// </summary>
        private TimeSpan unixTimestamp()
        {
            return unixTimestamp(DateTime.Now);
        }
        private TimeSpan unixTimestamp(DateTime now)
        {
            var unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0);
            return now.Subtract(unixEpoch);
        }

        /// <summary>
        /// Hashes "mac-seconds-firmware". Because the seconds are part of the input, each
        /// construction normally yields a different id.
        /// </summary>
        private string generateUUID()
        {
            string mac = CrestronEthernetHelper.GetEthernetParameter(CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_MAC_ADDRESS, 0);
            string firmwareVersion = InitialParametersClass.FirmwareVersion;
            TimeSpan timestamp = unixTimestamp();
            string timeVal = ((int)timestamp.TotalSeconds).ToString();

            string inValue = string.Format("{0}-{1}-{2}", mac, timeVal, firmwareVersion);

            return createMD5(inValue);
        }
        /// <summary>
        /// Gives 32 uppercase hex characters, two per byte of the 16-byte MD5 digest; the input is
        /// encoded as ASCII.
        /// </summary>
        private string createMD5(string input)
        {
            // Use input string to calculate MD5 hash
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            MD5 md5 = MD5.Create();
            byte[] hashBytes = md5.ComputeHash(inputBytes);
            // Convert the byte array to hexadecimal string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hashBytes.Length; i++)
            {
                sb.Append(hashBytes[i].ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// A missing token counts as expired. For example, a token fetched at 1000 s with
        /// expires_in 3600 has ExpiryTime 4600, so it is expired from 4600.x s on.
        /// </summary>
        private bool hasAccessTokenExpired(Token token)
        {
            if (token == null)
            {
                return true;
            }
            double expiryTime = token.ExpiryTime;
            double currTime = unixTimestamp().TotalSeconds;

            return (currTime > expiryTime);
        }

        private static string base64Encode(string plainText)
        {
            byte[] data = System.Text.Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Escapes '#' after "SH" so the id can sit in a URL path, e.g. "SH#7" becomes "SH%237".
        /// Null or empty gives "".
        /// </summary>
        private string formatHomeId(string homeId)
        {
            if (string.IsNullOrEmpty(homeId))
            {
                return string.Empty;
            }
            return System.Text.RegularExpressions.Regex.Replace(homeId, "SH#", "SH%23");

        }
        #endregion

        #region Event handling
        private void CreateExtensionDrivers()
        {
            CreateExtensionDrivers(false);
        }
        /// <summary>
        /// The unavailable event is raised before the guard, so extensions are cleared even when
        /// the new home cannot be announced yet.
        /// </summary>
        private void CreateExtensionDrivers(bool clearExistingExtensions)
        {
            if (clearExistingExtensions && ExtensionDeviceUnavailable != null)
            {
                ExtensionDeviceUnavailable(this, new ExtensionDeviceUnavailableEventArgs());
            }
            // Needs full authorization and a selected home that is present in the last fetched
            // list.
            if (_authState < AUTHORIZED || string.IsNullOrEmpty(_homeId) || !_homesList.ContainsKey(_homeId))
            {
                return;
            }

            DBG.i("CreateExtensionDrivers");

            // One ExtensionDeviceAvailable event per room, carrying the generated name, the room
            // name and the room id.
            foreach (DorsaraRoom room in _homesList[_homeId].RoomsList)
            {
                // One extension device per room, named from the room id, e.g. room 4129 gives
                // "DorsaraExtension_4129".
                string name = string.Format("DorsaraExtension_{0}", room.ID);
                string driverInstanceName = room.Name;
                int roomId = room.ID;

                if (ExtensionDeviceAvailable != null)
                {
                    ExtensionDeviceAvailable(this, new ExtensionDeviceAvailableEventArgs(name, driverInstanceName, roomId));
                }
            }
            _extensionDevicesCreated = true;
        }
        /// <summary>
        /// Raises UpdateReceived with false when not authorized or no loaded home is selected, and
        /// with true otherwise, so listeners learn both outcomes.
        /// </summary>
        public void UpdateExtensionDrivers()
        {
            if (_authState < AUTHORIZED || string.IsNullOrEmpty(_homeId) || !_homesList.ContainsKey(_homeId))
            {
                if (UpdateReceived != null)
                {
                    UpdateReceived(this, new UpdateReceivedEventArgs(false));
                }
                return;
            }
            
            DBG.i("UpdateExtensionDrivers");
            if (UpdateReceived != null)
            {
                UpdateReceived(this, new UpdateReceivedEventArgs(true));
            }
        }
        /// <summary>
        /// Maps the device to the room that holds it and updates that room.
        /// </summary>
        public void UpdateExtensionDrivers(string deviceId)
        {
            DorsaraRoom room = GetRoom(deviceId);
            UpdateExtensionDrivers(room.ID);
        }
        public void UpdateExtensionDrivers(int roomId)
        {
            DBG.i(string.Format("UpdateExtensionDriver: {0}", roomId));
            if (UpdateReceived != null)
            {
                UpdateReceived(this, new UpdateReceivedEventArgs(roomId));
            }
        }
        #endregion

        #region Persistant Data
        /// <summary>
        /// Only stages that survive a restart are kept. A stored 0 to 2 becomes 0, since grant and
        /// tokens are not stored. A stored 4 becomes 3, since the access token must be fetched
        /// again. A stored 3 stays 3, because the registered user is persisted.
        /// </summary>
        private void initialisePersistantData()
        {
            _authState = persistGetValue("AuthState", UNAUTHORIZED);
            if (_authState < REGISTERED)
            {
                _authState = UNAUTHORIZED;
            }
            else if (_authState == AUTHORIZED)
            { 
                _authState = REGISTERED;
            }
            string registeredUserJson = persistGetValue("RegisteredUser");
            if (registeredUserJson != null)
            {
                _registeredUser = RegisteredUser.FromJson(registeredUserJson);
            }
            // Assigned to the field directly rather than through HomeId, so loading neither
            // re-persists it nor raises extension events.
            _homeId = persistGetValue("SelectedHome");
            _homeIdFormatted = formatHomeId(_homeId);

            _temperatureScale = persistGetValue("TemperatureScale", "F");
        }

        private string persistGetValue(string key)
        {
            string value;
            _persistData.GetString(key, out value);
            return value;
        }
        /// <summary>
        /// Falls back to the default when the DataStore reports no value was loaded.
        /// </summary>
        private string persistGetValue(string key, string defaultValue)
        {
            string value;
            bool loaded = _persistData.GetString(key, out value);
            return (loaded) ? value : defaultValue;
        }
        private int persistGetValue(string key, int defaultValue)
        {
            int value;
            bool loaded = _persistData.GetInt(key, out value);
            return (loaded) ? value : defaultValue;
        }

        /// <summary>
        /// Returns false instead of throwing when the DataStore write fails.
        /// </summary>
        private bool persistSetValue(string key, string value)
        {
            try
            {
                _persistData.SetString(key, value);
                return true;
            }
            catch (Exception e)
            {
                DBG.e("DataStore write exception: " + e.ToString());
                return false;
            }
        }
        private bool persistSetValue(string key, int value)
        {
            try
            {
                _persistData.SetInt(key, value);
                return true;
            }
            catch (Exception e)
            {
                DBG.e("DataStore write exception: " + e.ToString());
                return false;
            }
        }
        /// <summary>
        /// Returns false instead of throwing when the delete fails.
        /// </summary>
        private bool persistDeleteValue(string key)
        {
            try
            {
                _persistData.DeleteValue(key);
                return true;
            }
            catch (Exception e)
            {
                DBG.e("DataStore delete exception: " + e.ToString());
                return false;
            }
        }
        #endregion

        #region API Consts
        /// <summary>
        /// Read again on every use, so a Stage change moves every later request to the other
        /// endpoint set.
        /// </summary>
        private string TOKEN_API_URL
        {
            get { return (isProd) ? "https://token.api.example/v1" : "https://token-qa.api.example/v1"; }
        }
        private string GATEWAY_URL
        {
            get { return (isProd) ? "https://gateway.api.example/v1" : "https://gateway-qa.api.example/v1"; }
        }
        private string GATEWAY_REGISTER_URL
        {
            get { return (isProd) ? "https://register.api.example/v1" : "https://register-qa.api.example/v1"; }
        }
        private string CLIENT_ID
        {
            get { return (isProd) ? "YOUR_PROD_CLIENT_ID" : "YOUR_QA_CLIENT_ID"; }
        }
        private string CLIENT_SECRET
        {
            get { return (isProd) ? "YOUR_PROD_CLIENT_SECRET" : "YOUR_QA_CLIENT_SECRET"; }
        }
        private string API_KEY
        {
            get { return (isProd) ? "YOUR_PROD_API_KEY" : "YOUR_QA_API_KEY"; }
        }
        #endregion

        #region API Comms
        /// <summary>
        /// Each call builds a new client and handler; the previous handler is unhooked, closed and
        /// disposed first. ClearAuthorization and the constructor both reach this point.
        /// </summary>
        public void Connect()
        {
            DBG.d("Connect()");
            // The old handler is unhooked before it is closed and disposed, so state changes it
            // reports while shutting down no longer reach ConnectionStateChanged.
            if (_msgHandler != null)
            {
                _msgHandler.onConnectStateChanged -= ConnectionStateChanged;
                _msgHandler.CloseComms();
                _msgHandler.Dispose();
            }
            _comms = new HTTPSClient();
            _comms.Initialise("application/json");
            _msgHandler = new DorsaraMsgHandler(this);
            _msgHandler.onConnectStateChanged += ConnectionStateChanged;
            _msgHandler.CloseComms();
            _msgHandler.Initialize(_comms);
            _msgHandler.OpenComms();
            // Starts or resumes the authorization chain on the new handler from the current auth
            // state.
            Authorize();
        }
        /// <summary>
        /// Updates Operational before forwarding both states to listeners.
        /// </summary>
        private void ConnectionStateChanged(int newState, int oldState)
        {
            DBG.i("ConnectionStateChanged " + oldState + ", " + newState);
            Operational = (newState == Janus.MessageHandler.MessageHandlerBase.OPERATIONAL);
            if (ConnectionStatusChanged != null)
            {
                ConnectionStatusChanged(this, new ConnectionStatusEventArgs(newState, oldState));
            }
        }

        internal void Poll()
        {
            SendNextPoll();
        }
        /// <summary>
        /// Until authorized, each poll advances authorization, which also re-checks for the grant
        /// while the user finishes login. After that, each poll requests the homes.
        /// </summary>
        public void SendNextPoll()
        {
            if (_authState < AUTHORIZED)
            {
                Authorize();
                return;
            }
            GetUserHomes();
        }

        /// <summary>
        /// Needs _registeredUser and _accessToken, which are both set once the state reaches
        /// AUTHORIZED.
        /// </summary>
        public void GetUserHomes()
        {
            DBG.v("GetUserHomes");
            string url = string.Format("{0}/partner/user/{1}/home/details", GATEWAY_URL, _registeredUser.Email);
            Dictionary<string, string> headers = new Dictionary<string, string>()
            {
                { "x-api-key", API_KEY },
                { "Authorization", formatBearerAuthorizationHeader(_accessToken.AccessToken) }
            };

            HTTPReq req = assembleHttpGet(url, headers);
            DorsaraMessageItem msg = new DorsaraMessageItem(req, "GET_USER_HOMES", handleGetUserHomes);
            _msgHandler.AddMessage(msg);
        }
        /// <summary>
        /// The reply is a bare array, so it is wrapped to match the "homes" property, e.g. [{...}]
        /// becomes {"homes":[{...}]}; the doubled braces are string.Format escapes.
        /// </summary>
        private void handleGetUserHomes(string jsonResp, int statusCode, HTTPReq lastSent)
        {
            if (statusCode == 200)
            {
                DBG.i(string.Format("handleGetUserHomes {0}", jsonResp));
                string jsonResponse = string.Format("{{\"homes\":{0}}}", jsonResp);
                UserHomesResponse data = UserHomesResponse.FromJson(jsonResponse);
                _homesList = data.Homes;
                _homesListBasic = data.ToBasicJson();

                // Rooms are announced until a fetch manages to create them; later fetches only
                // raise the update event.
                if (!_extensionDevicesCreated)
                {
                    CreateExtensionDrivers();
                }
                UpdateExtensionDrivers();
                return;
            }
            DBG.e(string.Format("handleGetUserHomes Failed  ::  Code = {0}", statusCode));
        }

        /// <summary>
        /// The reply is only logged; no device state is changed.
        /// </summary>
        public void GetDeviceHistoricalData(string deviceId)
        {
            DBG.v("GetDeviceHistoricalData");
            string url = buildControlDeviceURL(deviceId, "historical-data");
            Dictionary<string, string> headers = new Dictionary<string, string>()
            {
                { "x-api-key", API_KEY },
                { "Authorization", formatBearerAuthorizationHeader(_accessToken.AccessToken) }
            };

            HTTPReq req = assembleHttpGet(url, headers);
            DorsaraMessageItem msg = new DorsaraMessageItem(req, string.Format("GET_DEVICE_HISTORICAL_DATA_{0}", deviceId), handleGetDeviceHistoricalData);
            _msgHandler.AddMessage(msg);
        }
        private void handleGetDeviceHistoricalData(string jsonResp, int statusCode, HTTPReq lastSent)
        {
            if (statusCode == 200)
            {
                DBG.i(string.Format("handleGetDeviceHistoricalData {0}", jsonResp));
                return;
            }
            DBG.e(string.Format("handleGetDeviceHistoricalData Failed  ::  Code = {0}", statusCode));
        }

        /// <summary>
        /// Only one button goes into a request: bttn1 takes precedence when both are given, and
        /// with neither the body is "{}".
        /// </summary>
        public void SetDeviceButtonState(string deviceId, bool? bttn1AppState, bool? bttn2AppState)
        {
            string url = buildControlDeviceURL(deviceId, "button-state");
            Dictionary<string, string> headers = new Dictionary<string, string>()
            {
                { "x-api-key", API_KEY },
                { "Content-Type", "application/json" },
                { "Authorization", formatBearerAuthorizationHeader(_accessToken.AccessToken) }
            };
            Dictionary<string, string> payloadObj = new Dictionary<string, string>();
            if (bttn1AppState.HasValue)
            {
                payloadObj["bttn1AppState"] = bttn1AppState.Value ? "on" : "off";
            }
            else if (bttn2AppState.HasValue)
            {
                payloadObj["bttn2AppState"] = bttn2AppState.Value ? "on" : "off";
            }
            string payload = JsonConvert.SerializeObject(payloadObj);
            DBG.v(string.Format("SetDeviceButtonState - {0}", payload));

            HTTPReq req = assembleHttpPost(url, headers, payload);
            DorsaraMessageItem msg = new DorsaraMessageItem(req, string.Format("SET_DEVICE_BUTTON_STATE_{0}", deviceId), handleSetDeviceButtonState);
            _msgHandler.AddMessage(msg);
        }
        /// <summary>
        /// The checks run in order: HTTP status, the reply's Status flag, the sent request, then
        /// the device recovered from the URL. The device state changes only when all four pass.
        /// </summary>
        private void handleSetDeviceButtonState(string jsonResp, int statusCode, HTTPReq lastSent)
        {
            if (statusCode != 200)
            {
                DBG.e(string.Format("handleSetDeviceButtonState Failed  ::  Code = {0}", statusCode));
                return;
            }
            ControlResponse response = ControlResponse.FromJson(jsonResp);
            if (!response.Status)
            {
                DBG.e(string.Format("handleSetDeviceButtonState Failed  ::  Message = {0}", !string.IsNullOrEmpty(response.Message) ? response.Message : ""));
                return;
            }
            if (lastSent == null)
            {
                DBG.e("handleSetDeviceButtonState Failed  ::  LastSent missing");
                return;
            }
            string deviceId = extractDeviceIdFromURL(lastSent.Url);
            DorsaraDevice device = GetDevice(deviceId);
            if (device == null)
            {
                DBG.e(string.Format("handleSetDeviceButtonState Failed  ::  Device {0} not found", deviceId));
                return;
            }

            DBG.i(string.Format("handleSetDeviceButtonState {0}", jsonResp));
            /*
            {
                "roomId": 4129,
                "deviceId": "00338195983a",
                "bttn1AppState": "off",
                "bttn2AppState": "off",
                "hasState": 1
            }
            */
            JObject payloadObj = JsonConvert.DeserializeObject<JObject>(lastSent.Body);
            // The reply carries only Status and Message, so the new state is taken from the body
            // that was sent, e.g. {"bttn1AppState":"on"} sets Bttn1State true.
            DBG.i(lastSent.Body);
            if (payloadObj["bttn1AppState"] != null)
            {
                device.Bttn1State = payloadObj["bttn1AppState"].ToString() == "on";
            }
            if (payloadObj["bttn2AppState"] != null)
            {
                device.Bttn2State = payloadObj["bttn2AppState"].ToString() == "on";
            }

            UpdateExtensionDrivers(deviceId);
        }

        /// <summary>
        /// The intensity is sent as a JSON number under ledIntensity, e.g. {"ledIntensity":40}.
        /// </summary>
        public void SetDeviceLEDIntensity(string deviceId, int ledIntensity)
        {
            string url = buildControlDeviceURL(deviceId, "led-intensity");
            Dictionary<string, string> headers = new Dictionary<string, string>()
            {
                { "x-api-key", API_KEY },
                { "Content-Type", "application/json" },
                { "Authorization", formatBearerAuthorizationHeader(_accessToken.AccessToken) }
            };
            Dictionary<string, int> payloadObj = new Dictionary<string, int>()
            {
                { "ledIntensity", ledIntensity }
            };
            string payload = JsonConvert.SerializeObject(payloadObj);
            DBG.v(string.Format("SetDeviceLEDIntensity - {0}", payload));

            HTTPReq req = assembleHttpPost(url, headers, payload);
            DorsaraMessageItem msg = new DorsaraMessageItem(req, string.Format("SET_DEVICE_LED_INTENSITY_{0}", deviceId), handleSetDeviceLEDIntensity);
            _msgHandler.AddMessage(msg);
        }
        private void handleSetDeviceLEDIntensity(string jsonResp, int statusCode, HTTPReq lastSent)
        {
            if (statusCode != 200)
            {
                DBG.e(string.Format("handleSetDeviceLEDIntensity Failed  ::  Code = {0}", statusCode));
                return;
            }
            ControlResponse response = ControlResponse.FromJson(jsonResp);
            if (!response.Status)
            {
                DBG.e(string.Format("handleSetDeviceLEDIntensity Failed  ::  Message = {0}", !string.IsNullOrEmpty(response.Message) ? response.Message : ""));
                return;
            }
            if (lastSent == null)
            {
                DBG.e("handleSetDeviceLEDIntensity Failed  ::  LastSent missing");
                return;
            }
            string deviceId = extractDeviceIdFromURL(lastSent.Url);
            DorsaraDevice device = GetDevice(deviceId);
            if (device == null)
            {
                DBG.e(string.Format("handleSetDeviceLEDIntensity Failed  ::  Device {0} not found", deviceId));
                return;
            }

            DBG.i(string.Format("handleSetDeviceLEDIntensity {0}", jsonResp));
            // The accepted value is read back from the sent body, as in the button handler.
            JObject payloadObj = JsonConvert.DeserializeObject<JObject>(lastSent.Body);
            if (payloadObj["ledIntensity"] != null)
            {
                device.LEDIntensity = (int)payloadObj["ledIntensity"];
            }

            UpdateExtensionDrivers(deviceId);
        }

        /// <summary>
        /// Both cases use a unit value of 1 with unit "Permanent"; only the dnd flag differs.
        /// </summary>
        public void SetDeviceDND(string deviceId, bool doNotDisturb)
        {
            if (doNotDisturb)
            {
                SetDeviceDND(deviceId, true, 1,	"Permanent");
            }
            else 
            {
                SetDeviceDND(deviceId, false, 1, "Permanent");
            }
        }
        /// <summary>
        /// Always turns do-not-disturb on for the given duration.
        /// </summary>
        public void SetDeviceDND(string deviceId, int unitValue, string units)
        {
            SetDeviceDND(deviceId, true, unitValue, units);
        }
        /// <summary>
        /// Builds a body such as {"dnd":true,"unit":"Permanent","unitValue":1}.
        /// </summary>
        public void SetDeviceDND(string deviceId, bool doNotDisturb, int unitValue, string units)
        {
            string url = buildControlDeviceURL(deviceId, "dnd");
            Dictionary<string, string> headers = new Dictionary<string, string>()
            {
                { "x-api-key", API_KEY },
                { "Content-Type", "application/json" },
                { "Authorization", formatBearerAuthorizationHeader(_accessToken.AccessToken) }
            };
            JObject payloadObj = new JObject();
            payloadObj["dnd"] = doNotDisturb;
            payloadObj["unit"] = units;
            payloadObj["unitValue"] = unitValue;
            string payload = JsonConvert.SerializeObject(payloadObj);
            DBG.v(string.Format("SetDeviceDND - {0}", payload));

            HTTPReq req = assembleHttpPost(url, headers, payload);
            DorsaraMessageItem msg = new DorsaraMessageItem(req, string.Format("SET_DEVICE_DND_{0}", deviceId), handleSetDeviceDND);
            _msgHandler.AddMessage(msg);
        }
        private void handleSetDeviceDND(string jsonResp, int statusCode, HTTPReq lastSent)
        {
            if (statusCode != 200)
            {
                DBG.e(string.Format("handleSetDeviceDND Failed  ::  Code = {0}", statusCode));
                return;
            }
            ControlResponse response = ControlResponse.FromJson(jsonResp);
            if (!response.Status)
            {
                DBG.e(string.Format("handleSetDeviceDND Failed  ::  Message = {0}", !string.IsNullOrEmpty(response.Message) ? response.Message : ""));
                return;
            }
            if (lastSent == null)
            {
                DBG.e("handleSetDeviceDND Failed  ::  LastSent missing");
                return;
            }
            string deviceId = extractDeviceIdFromURL(lastSent.Url);
            DorsaraDevice device = GetDevice(deviceId);
            if (device == null)
            {
                DBG.e(string.Format("handleSetDeviceDND Failed  ::  Device {0} not found", deviceId));
                return;
            }

            DBG.i(string.Format("handleSetDeviceDND {0}", jsonResp));
            // The DND status applied to the device is the flag that was sent, not a value from the
            // reply.
            JObject payloadObj = JsonConvert.DeserializeObject<JObject>(lastSent.Body);
            if (payloadObj["dnd"] != null)
            {
                device.DNDStatus = (bool)payloadObj["dnd"];
            }

            UpdateExtensionDrivers(deviceId);
        }
        #endregion

        #region HTTP Request Helpers
        private HTTPReq assembleHttpGet(string url, Dictionary<string, string> headers)
        {
            return new HTTPReq("GET", url, headers);
        }
        private HTTPReq assembleHttpGet(string url)
        {
            Dictionary<string, string> emptyHeaders = new Dictionary<string, string>();
            return assembleHttpGet(url, emptyHeaders);
        }
        /// <summary>
        /// The body is attached as given; any Content-Type comes from the caller's headers.
        /// </summary>
        private HTTPReq assembleHttpPost(string url, Dictionary<string, string> headers, string body)
        {
            return new HTTPReq("POST", url, headers)
            {
                Body = body
            };
        }
        private HTTPReq assembleHttpPost(string url, string body)
        {
            Dictionary<string, string> emptyHeaders = new Dictionary<string, string>();
            return assembleHttpPost(url, emptyHeaders, body);
        }
        #endregion

        #region Dorsara Response Helpers
        /// <summary>
        /// Joins the two values with ':' and Base64-encodes them as UTF-8, e.g. "a" and "b" give
        /// "Basic YTpi".
        /// </summary>
        private string formatBasicAuthorizationHeader(string username, string password)
        {
            string usernamePassword = string.Format("{0}:{1}", username, password);
            string usernamePasswordBase64 = base64Encode(usernamePassword);
            return string.Format("Basic {0}", usernamePasswordBase64);
        }
        private string formatBearerAuthorizationHeader(string token)
        {
            return string.Format("Bearer {0}", token);
        }
        /// <summary>
        /// Uses the registered user's Email and the formatted home id, so it needs a registered
        /// user.
        /// </summary>
        private string buildControlDeviceURL(string deviceId, string suffix)
        {
            return string.Format("{0}/partner/user/{1}/home/{2}/device/{3}/{4}", GATEWAY_URL, _registeredUser.Email, _homeIdFormatted, deviceId, suffix);
        }
        /// <summary>
        /// Reverses buildControlDeviceURL: group 3 is the device id. It is returned only if the
        /// user and formatted home in the URL still match the current ones, so a reply for a home
        /// that has since changed gives null.
        /// </summary>
        private string extractDeviceIdFromURL(string url)
        {
            Regex regex = new Regex(string.Format("{0}/partner/user/([^/]+)/home/([^/]+)/device/([^/]+)/([^/]+)", GATEWAY_URL));
            Match match = regex.Match(url);
            if (match.Success)
            {
                string user = match.Groups[1].Value;
                string homeId = match.Groups[2].Value;
                string deviceId = match.Groups[3].Value;
                if (homeId == _homeIdFormatted && user == _registeredUser.Email)
                {
                    return deviceId;
                }
                DBG.w("ExtractDeviceIdFromURL Failed - selected home or registered user does not match");
            }
            else
            {
                DBG.w("ExtractDeviceIdFromURL Failed - URL could not be parsed");
            }

            return null;
        }

        /// <summary>
        /// Takes the text after the first '?', drops any '#' fragment and splits pairs on '&amp;'
        /// and '='. For example, "x?a=1&amp;b&amp;redirect_uri=cb#f" gives {a:1, redirect_uri:cb}.
        /// Pairs without '=' are skipped, values are not decoded, and a repeated key keeps its last
        /// value.
        /// </summary>
        private Dictionary<string, string> extractQueryParams(string url)
        {
            Dictionary<string, string> queryParams = new Dictionary<string, string>();
            if(url.IndexOf('?') == -1)
            {
                return queryParams;
            }
            string paramStr = url.Substring(url.IndexOf('?') + 1).Split('#')[0];
            Console.WriteLine(paramStr);
            string[] allParams = paramStr.Split('&');
            foreach (string param in allParams)
            {
                string[] pair = param.Split('=');
                if(pair.Length < 2)
                {
                    continue;
                }
                queryParams[pair[0]] = pair[1];
            }
            return queryParams;
        }
        #endregion

        #region Authorization
        /// <summary>
        /// Base of the service that issues the authorization URL and hands back the grant code.
        /// </summary>
        private string AWS_URL_BASE
        {
            get { return (isProd) ? "https://auth.api.example/prod" : "https://auth.api.example/dev"; }
        }
        private string AWS_API_KEY
        {
            get { return (isProd) ? "YOUR_PROD_AUTH_API_KEY" : "YOUR_DEV_AUTH_API_KEY"; }
        }

        /// <summary>
        /// Setting a different stage drops all authorization and reconnects, because users and
        /// tokens belong to one endpoint set; setting the same stage does nothing.
        /// </summary>
        public string Stage
        {
            get
            {
                return _stage;
            }
            set
            {
                DBG.i(string.Format("Stage.Set - {0}", value));
                if (value == _stage)
                {
                    return;
                }
                _stage = value;
                ClearAuthorization();
            }
        }
        /// <summary>
        /// Derived from _stage; writes are ignored.
        /// </summary>
        internal bool isProd
        {
            get
            {
                return (_stage == "prod");
            }
            set { }
        }
        internal bool isQA
        {
            get
            {
                return (_stage == "qa");
            }
            set { }
        }

        /// <summary>
        /// Writes are ignored; the state only changes through setAuthState.
        /// </summary>
        public int AuthorizationState
        {
            get { return _authState; }
            set { }
        }
        public string AuthorizationUrl
        {
            get { return _authorizationUrl; }
            set { }
        }
        /// <summary>
        /// Performs the one next step for the current state: use or refresh the access token,
        /// register the user, exchange the grant code, fetch the authorization URL, or poll for the
        /// grant.
        /// </summary>
        public void Authorize()
        {
            if (_authState >= AUTHORIZED)
            {
                if (hasAccessTokenExpired(_accessToken))
                {
                    getClientCredentialsAccessToken();
                    return;
                }
                // With a valid token nothing needs authorizing, so the message handler is told to
                // send its next message.
                _msgHandler.SendNextMessage();
                return;
            }
            else if (_authState >= REGISTERED)
            {
                getClientCredentialsAccessToken();
            }
            else if (_authState >= PREREGISTERED)
            {
                registerUser();
            }
            else if (_authState >= GRANT_RECEIVED)
            {
                getRegisterUserAccessToken();
            }
            else if (_authorizationUrl == null)
            {
                getAuthorizationUrl();
            }
            else if (_authorizationGrantCode == null)
            {
                getAuthorizationGrantCode();
            }
            else
            {
                // Reached when both URL and grant are held while the state is still below
                // GRANT_RECEIVED. Clearing both makes the next call start from a new URL.
                DBG.e("Authorize - reached unexcpected end point! Clearing parameters to try and recover...");
                _authorizationUrl = null;
                _authorizationGrantCode = null;
                _msgHandler.SendNextMessage();
            }
        }
        /// <summary>
        /// Forgets every credential and the persisted user but keeps the selected home, then
        /// reconnects so authorization restarts from a fresh URL.
        /// </summary>
        public void ClearAuthorization()
        {
            _authorizationUrl = null;
            _authorizationGrantCode = null;
            _registeredUser = null;
            _accessToken = null;
            _registerUserAccessToken = null;
            persistDeleteValue("RegisteredUser");
            setAuthState(UNAUTHORIZED);
            setAuthStatus("Unauthorized");
            Connect();
        }
        
        /// <summary>
        /// The webview address is built from the processor's current IP and CwsPath with its
        /// slashes trimmed, and is placed in the query without encoding.
        /// </summary>
        private void getAuthorizationUrl()
        {
            DBG.v("getAuthorizationUrl");
            string ipAddress = CrestronEthernetHelper.GetEthernetParameter(CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_CURRENT_IP_ADDRESS, 0);
            string webviewUri = string.Format("http://{0}/cws/{1}/webview/index.html", ipAddress, CwsPath.Trim('/'));
            string authUrlUrl = string.Format("{0}/generate_authorisation_url?uuid={1}&webview_uri={2}", AWS_URL_BASE, _uuid, webviewUri);
            Dictionary<string, string> headers = new Dictionary<string, string>()
            {
                { "x-api-key", AWS_API_KEY }
            };

            HTTPReq req = assembleHttpGet(authUrlUrl, headers);
            DorsaraMessageItem msg = new DorsaraMessageItem(req, "AUTH_URL", handleGetAuthorizationUrl);
            _msgHandler.AddImmediateMessage(msg);
        }
        /// <summary>
        /// On success the state stays UNAUTHORIZED; holding the URL makes the next Authorize call
        /// poll for the grant while the user opens the link.
        /// </summary>
        private void handleGetAuthorizationUrl(string jsonResp, int statusCode, HTTPReq lastSent)
        {
            AuthUrlResponse data = AuthUrlResponse.FromJson(jsonResp);
            if (statusCode == 200 && data.Success)
            {
                DBG.d(string.Format("handleGetAuthorizationUrl Success  ::  URL = {0}", data.URL));
                _authorizationUrl = data.URL;
                Dictionary<string, string> queryParams = extractQueryParams(data.URL);
                if (queryParams.ContainsKey("redirect_uri"))
                {
                    _callbackUrl = queryParams["redirect_uri"];
                }
                setAuthStatus();
                return;
            }
            DBG.e(string.Format("handleGetAuthorizationUrl Failed  ::  Code = {0}", statusCode));
            _authorizationUrl = null;
            setAuthStatus("Failed to retrieve authorization URL");
        }

        private void getAuthorizationGrantCode()
        {
            DBG.v("getAuthorizationGrantCode");
            string authGrantUrl = string.Format("{0}/get_authorization_grant?uuid={1}", AWS_URL_BASE, _uuid);
            Dictionary<string, string> headers = new Dictionary<string, string>()
            {
                { "x-api-key", AWS_API_KEY }
            };

            HTTPReq req = assembleHttpGet(authGrantUrl, headers);
            DorsaraMessageItem msg = new DorsaraMessageItem(req, "AUTH_GRANT", handleGetAuthorizationGrantCode);
            _msgHandler.AddImmediateMessage(msg);
        }
        /// <summary>
        /// On success the grant is stored, the state moves to GRANT_RECEIVED and Authorize
        /// continues straight to the code exchange.
        /// </summary>
        private void handleGetAuthorizationGrantCode(string jsonResp, int statusCode, HTTPReq lastSent)
        {
            AuthGrantCodeResponse data = AuthGrantCodeResponse.FromJson(jsonResp);
            if (statusCode == 200 && data.Success)
            {
                DBG.d(string.Format("handleGetAuthorizationGrantCode Success"));
                _authorizationGrantCode = data.Code;

                setAuthState(GRANT_RECEIVED);
                setAuthStatus();
                Authorize();
                return;
            }
            DBG.e(string.Format("handleGetAuthorizationGrantCode Failed  ::  Code = {0}", statusCode));
            _authorizationGrantCode = null;
            setAuthState(UNAUTHORIZED);
            setAuthStatus();
        }

        /// <summary>
        /// Exchanges the grant code with Basic client credentials. The redirect_uri must be the
        /// same one the authorization URL carried.
        /// </summary>
        private void getRegisterUserAccessToken()
        {
            DBG.v("getRegisterUserAccessToken");
            string url = string.Format("{0}/accesstoken?grant_type=authorization_code&code={1}&redirect_uri={2}", TOKEN_API_URL, _authorizationGrantCode, _callbackUrl);
            Dictionary<string, string> headers = new Dictionary<string, string>()
            {
                { "Authorization", formatBasicAuthorizationHeader(CLIENT_ID, CLIENT_SECRET) },
                { "Content-Type", "application/json" }
            };
            string payload = "{}";

            HTTPReq req = assembleHttpPost(url, headers, payload);
            DorsaraMessageItem msg = new DorsaraMessageItem(req, "REGISTER_USER_ACCESS_TOKEN", handleGetRegisterUserAccessToken);
            _msgHandler.AddImmediateMessage(msg);
        }
        /// <summary>
        /// The grant code is cleared on both paths because it can be used only once. Failure drops
        /// back to UNAUTHORIZED, which leaves a held URL to be polled again.
        /// </summary>
        private void handleGetRegisterUserAccessToken(string jsonResp, int statusCode, HTTPReq lastSent)
        {
            if (statusCode == 200)
            {
                DBG.d(string.Format("handleGetRegisterUserAccessToken Success"));
                _registerUserAccessToken = Token.FromJson(jsonResp);
                _authorizationGrantCode = null;

                setAuthState(PREREGISTERED);
                setAuthStatus();
                Authorize();
                return;
            }

            RequestFailedResponse response = RequestFailedResponse.FromJson(jsonResp);

            DBG.e(string.Format("handleGetRegisterUserAccessToken Failed  ::  Code = {0}, Message = {1}", statusCode, response.Message));
            _registerUserAccessToken = null;
            _authorizationGrantCode = null;
            setAuthState(UNAUTHORIZED);
            setAuthStatus(string.Format("Failed to retrieve user access token - {0} ({1})", response.Message, statusCode));
        }

        /// <summary>
        /// Authenticates with the token from the code exchange, not with the gateway access token.
        /// </summary>
        private void registerUser()
        {
            DBG.v("registerUser");
            string url = string.Format("{0}/partner/user/self-register/L2", GATEWAY_REGISTER_URL);
            Dictionary<string, string> headers = new Dictionary<string, string>()
            {
                { "x-api-key", API_KEY },
                { "Authorization", formatBearerAuthorizationHeader(_registerUserAccessToken.AccessToken) },
                { "Content-Type", "application/json" }
            };
            string payload = "{}";

            HTTPReq req = assembleHttpPost(url, headers, payload);
            DorsaraMessageItem msg = new DorsaraMessageItem(req, "REGISTER_USER", handleRegisterUser);
            _msgHandler.AddImmediateMessage(msg);
        }
        /// <summary>
        /// The raw reply is persisted so the registration survives a restart. On failure the state
        /// is left at PREREGISTERED, so the next Authorize tries to register again.
        /// </summary>
        private void handleRegisterUser(string jsonResp, int statusCode, HTTPReq lastSent)
        {
            if (statusCode == 200)
            {
                _registeredUser = RegisteredUser.FromJson(jsonResp);
                persistSetValue("RegisteredUser", jsonResp);
                DBG.d(string.Format("handleRegisterUser Success  ::  User = {0}", _registeredUser.Email));
                setAuthState(REGISTERED);
                setAuthStatus();
                Authorize();
                return;
            }

            RequestFailedResponse response = RequestFailedResponse.FromJson(jsonResp);

            DBG.e(string.Format("handleRegisterUser Failed  ::  Code = {0}, Message = {1}", statusCode, response.Message));
            _registeredUser = null;
            persistDeleteValue("RegisteredUser");
            setAuthStatus(string.Format("Failed to register user - {0} ({1})", response.Message, statusCode));
        }
        
        /// <summary>
        /// Uses the client_credentials grant, which needs only the client id and secret. That is
        /// why a registered user can get a new token without logging in again.
        /// </summary>
        private void getClientCredentialsAccessToken()
        {
            DBG.v("getClientCredentialsAccessToken");
            string url = string.Format("{0}/accesstoken?grant_type=client_credentials", TOKEN_API_URL);
            Dictionary<string, string> headers = new Dictionary<string, string>()
            {
                { "Authorization", formatBasicAuthorizationHeader(CLIENT_ID, CLIENT_SECRET) },
                { "Content-Type", "application/json" }
            };
            string payload = "{}";

            HTTPReq req = assembleHttpPost(url, headers, payload);
            DorsaraMessageItem msg = new DorsaraMessageItem(req, "ACCESS_TOKEN", handleGetClientCredentialsAccessToken);
            _msgHandler.AddImmediateMessage(msg);
        }
        /// <summary>
        /// On success the state becomes AUTHORIZED and the message handler is told it can proceed.
        /// On failure the state is unchanged, so a later Authorize requests a token again.
        /// </summary>
        private void handleGetClientCredentialsAccessToken(string jsonResp, int statusCode, HTTPReq lastSent)
        {
            if (statusCode == 200)
            {
                DBG.d(string.Format("handleGetClientCredentialsAccessToken Success"));
                _accessToken = Token.FromJson(jsonResp);

                setAuthState(AUTHORIZED);
                setAuthStatus();
                _msgHandler.OnOperational();
                return;
            }

            RequestFailedResponse response = RequestFailedResponse.FromJson(jsonResp);

            DBG.e(string.Format("handleGetClientCredentialsAccessToken Failed  ::  Code = {0}, Message = {1}", statusCode, response.Message));
            _accessToken = null;
            setAuthStatus(string.Format("Failed to retrieve access token - {0} ({1})", response.Message, statusCode));
        }

        /// <summary>
        /// From AUTHORIZED it drops only to REGISTERED so a new access token is fetched. Otherwise
        /// it restarts at UNAUTHORIZED, where a held URL leads to another grant poll.
        /// </summary>
        public void OnUnauthorized()
        {
            if (_authState >= AUTHORIZED)
            {
                setAuthState(REGISTERED);
            }
            else
            {
                setAuthState(UNAUTHORIZED);
            }
            setAuthStatus();
            Authorize();
        }

        /// <summary>
        /// Every change is persisted, and initialisePersistantData later reduces it to a stage that
        /// can be resumed.
        /// </summary>
        private void setAuthState(int state)
        {
            _authState = state;
            persistSetValue("AuthState", _authState);
        }
        private void setAuthStatus(string status)
        {
            _authStatus = status;
            DBG.d(string.Format("Authorization Status: {0}", status));
        }
        /// <summary>
        /// Maps the state to text: 4 gives "Authorized", 1 to 3 give "Authorizing...", and 0
        /// depends on whether an authorization URL is already held.
        /// </summary>
        private void setAuthStatus()
        {
            if (_authState >= AUTHORIZED)
            {
                setAuthStatus("Authorized");
                return;
            }
            if(_authState > UNAUTHORIZED)
            {
                setAuthStatus("Authorizing...");
                return;
            }
            if (_authorizationUrl != null)
            {
                setAuthStatus("Click on the Authorization Link to connect this integration");
                return;
            }
            setAuthStatus("Requesting authorization...");
        }

        public bool Authorized
        {
            get { return (_authState >= AUTHORIZED); }
        }
        #endregion
    }
}
