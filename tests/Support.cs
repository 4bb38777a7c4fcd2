using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using ExtensionSolution;
using Janus.Crestron.BeltaLin.IP;
using Newtonsoft.Json.Linq;
using PlatformSolution;
using Xunit;

// Tests share ports, the data store and the library's shared instance, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Support
{
    public static readonly string Root = FindRoot();
    public static readonly string Temp = Directory.CreateTempSubdirectory("janus-tests").FullName;

    [ModuleInitializer]
    internal static void Init()
    {
        // The Crestron stand-in keeps its data store here instead of beside the test binaries.
        Environment.SetEnvironmentVariable("CRESTRON_NVRAM", Path.Combine(Temp, "NVRAM"));
        // Tests block pool threads while they wait; on a machine with few cores the timers of the code
        // under test would otherwise wait for the pool to grow.
        ThreadPool.SetMinThreads(32, 32);
    }

    /// <summary>Polls until the condition holds or the time runs out; returns the condition.</summary>
    public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
    {
        var sw = Stopwatch.StartNew();
        while (!condition())
        {
            if (sw.ElapsedMilliseconds > milliseconds) return false;
            Thread.Sleep(50);
        }
        return true;
    }

    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Integration.slnx"))) dir = dir.Parent;
        return dir.FullName;
    }
}

/// <summary>
/// Runs the cloud stand-in on 127.0.0.1:443 over a copy of the sample homes that a test may edit.
/// stubs/Cloud/setup.sh must have run (the README's test command runs it).
/// </summary>
public sealed class CloudFixture : IDisposable
{
    public readonly string HomesFile = Path.Combine(Support.Temp, "homes.json");
    readonly Process _process;

    public CloudFixture()
    {
        File.Copy(Path.Combine(Support.Root, "stubs/Cloud/homes.json"), HomesFile, true);
        string dll = Directory.GetFiles(Path.Combine(Support.Root, "stubs/Cloud/bin"), "Cloud.dll", SearchOption.AllDirectories).First();
        var start = new ProcessStartInfo("dotnet", new[] { dll, HomesFile }) { RedirectStandardOutput = true, RedirectStandardError = true };
        start.Environment["CLOUD_TOKEN_LIFETIME"] = "3600";
        _process = Process.Start(start);
        bool listening = false;
        _process.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("Now listening on")) listening = true; };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
        Assert.True(Support.WaitFor(() => listening || _process.HasExited, 20000) && listening, "cloud stand-in did not start (is another one on port 443?)");
    }

    /// <summary>Back to the sample homes, and a data store holding nothing of BeltaLin's.</summary>
    public void Reset()
    {
        File.WriteAllText(HomesFile, File.ReadAllText(Path.Combine(Support.Root, "stubs/Cloud/homes.json")));
        var store = new Janus.Persist.DataStore("BeltaLin_DataStore");
        foreach (string key in new[] { "AuthState", "RegisteredUser", "SelectedHome", "TemperatureScale" })
            store.DeleteValue(key);
    }

    public void Dispose()
    {
        _process.Kill();
        _process.WaitForExit();
    }
}

[CollectionDefinition("Cloud")]
public class CloudCollection : ICollectionFixture<CloudFixture> { }

/// <summary>
/// The host's part, as stubs/CrestronHome does it: the platform driver initialized, each paired device
/// initialized with its programmable events heard, removed ones dropped; and the user's part on the setup
/// page (sign-in, picking a home) through the processor's web server.
/// </summary>
sealed class Host : IDisposable
{
    public readonly Platform_BeltaLin_IP Platform = new Platform_BeltaLin_IP { Id = 1 };
    public readonly Dictionary<string, AExtensionDevice> Devices = new Dictionary<string, AExtensionDevice>();
    /// <summary>The programmable events fired, as "extension id event name".</summary>
    public readonly List<string> Events = new List<string>();

    public Host(bool driverPath = true)
    {
        if (driverPath) Platform.DriverPath = Path.GetDirectoryName(typeof(Platform_BeltaLin_IP).Assembly.Location);
        Platform.Initialize();
        Platform.Protocol.PairedDeviceAdded += (info, device) =>
        {
            lock (Devices) Devices[info.Id] = device;
            foreach (EventInfo e in device.GetType().GetEvents().Where(e => e.IsDefined(typeof(ProgrammableEventAttribute))))
                e.AddEventHandler(device, new EventHandler((sender, args) => { lock (Events) Events.Add(info.Id + " " + e.Name); }));
            ((Extension)device).Initialize();
        };
        Platform.Protocol.PairedDeviceRemoved += id => { lock (Devices) Devices.Remove(id); };
    }

    public PlatformProtocol Protocol { get { return (PlatformProtocol)Platform.Protocol; } }

    public string[] Ids { get { lock (Devices) return Devices.Keys.OrderBy(k => k).ToArray(); } }

    public void Dispose() { Platform.Dispose(); }

    /// <summary>A request to the processor's web server sent as written (dot segments kept): status, body and the whole response.</summary>
    public static (int Status, string Body, string Response) Cws(string method, string path, string body = "")
    {
        using (var client = new TcpClient("127.0.0.1", 80))
        {
            NetworkStream stream = client.GetStream();
            byte[] request = Encoding.UTF8.GetBytes(string.Format("{0} /cws/brarodex/{1} HTTP/1.0\r\nHost: 127.0.0.1\r\nContent-Length: {2}\r\n\r\n{3}",
                method, path, Encoding.UTF8.GetByteCount(body), body));
            stream.Write(request, 0, request.Length);
            string response = new StreamReader(stream).ReadToEnd();
            return (int.Parse(response.Split(' ')[1]), response.Substring(response.IndexOf("\r\n\r\n") + 4), response);
        }
    }

    public static JObject Api(string command) { return JObject.Parse(Cws("GET", "api/" + command).Body); }

    /// <summary>The user follows the setup page's sign-in link and is sent back to the page, which asks trigger_auth_check.</summary>
    public static void SignIn()
    {
        string url = null;
        Assert.True(Support.WaitFor(() => (url = (string)Api("get_auth_state")["url"]) != null));
        using (var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            Assert.Equal("http://127.0.0.1/cws/brarodex/webview/index.html", browser.GetAsync(url).Result.Headers.Location.ToString());
        Cws("GET", "api/trigger_auth_check");
        Assert.True(Support.WaitFor(() => (string)Api("get_auth_state")["state"] == "4" && Api("get_user_homes_list")["homes"].Any()));
    }

    public static JObject PickHome(string homeId)
    {
        return JObject.Parse(Cws("POST", "api/set_user_home", "{\"homeId\": \"" + homeId + "\"}").Body);
    }
}
