/*
 * Tests library network parts over loopback. The debug broadcaster's HTTP endpoint attaches an
 * address and port that then get log lines by UDP. The SDDP discoverer sends multicast searches
 * and turns replies and notifications into events. HTTPServer hands requests to a delegate or a
 * handler object. Udp provides sockets that share a port with the library's own and reads with a
 * one-second timeout.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using OnHttpRequestArgs = Crestron.SimplSharp.Net.Http.OnHttpRequestArgs;
using Janus.Comms;
using Janus.Crestron.BeltaLin;
using Janus.Discovery;
using Xunit;

static class Udp
{
    /// <summary>A socket on address:port that shares the port with the library's own.</summary>
    public static UdpClient Listen(string address, int port)
    {
        var udp = new UdpClient();
        // ReuseAddress must be set before Bind, or binding fails on a port the library already
        // holds.
        udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        udp.Client.Bind(new IPEndPoint(IPAddress.Parse(address), port));
        // After a second with no datagram, Receive throws a SocketException, which Receive below
        // turns into null.
        udp.Client.ReceiveTimeout = 1000;
        return udp;
    }

    /// <summary>The next datagram's text, or null when none comes within a second.</summary>
    public static string Receive(UdpClient udp)
    {
        var from = new IPEndPoint(IPAddress.Any, 0);
        try { return Encoding.ASCII.GetString(udp.Receive(ref from)); }
        catch (SocketException) { return null; }
    }

    /// <summary>Every datagram that comes until none has for a second.</summary>
    public static List<string> Drain(UdpClient udp)
    {
        var texts = new List<string>();
        // Stops at the first one-second gap, so a test waits at least a second each time it
        // drains.
        for (string text = Receive(udp); text != null; text = Receive(udp)) texts.Add(text);
        return texts;
    }
}

public class DebugBroadcasterTests : IDisposable
{
    const string Debug = "http://127.0.0.1/cws/brarodex/setup/debug";
    readonly HttpClient _http = new HttpClient();
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets this instance and Dispose disposes
    /// it afterwards.
    /// </summary>
    readonly BeltaLin _beltaLin = BeltaLin.Get;

    public void Dispose() { _beltaLin.Dispose(); }

    string Get(string query, HttpStatusCode status)
    {
        // Blocks on the request, and any status other than the expected one fails the test.
        HttpResponseMessage response = _http.GetAsync(Debug + query).Result;
        Assert.Equal(status, response.StatusCode);
        return response.Content.ReadAsStringAsync().Result;
    }

    [Fact]
    public void AttachedAddressGetsLogLinesOnTheBroadcastPortUntilRemoved()
    {
        var log = new Janus.Debug.Debug("Tests.Broadcast");
        using (UdpClient listener = Udp.Listen("127.0.0.1", 40911))
        {
            try
            {
                // The responses echo the settings as JSON, which confirms that attach and port
                // were applied.
                Assert.Contains("\"attach\": \"127.0.0.1\"", Get("?attach=127.0.0.1", HttpStatusCode.OK));
                Assert.Contains("\"port\": 40911", Get("?port=40911", HttpStatusCode.OK));
                log.e("over udp");
                // Each forwarded line ends in \r\n.
                Assert.Contains("[E] Tests.Broadcast: over udp\r\n", Udp.Drain(listener));
                Assert.Contains("\"output\": \"debug level: ", Get("?consolecommand=debug", HttpStatusCode.OK));
                Get("?remove=127.0.0.1", HttpStatusCode.OK);
                log.e("not sent");
                // Once the address is removed, a new line is not sent to it.
                Assert.DoesNotContain("[E] Tests.Broadcast: not sent\r\n", Udp.Drain(listener));
            }
            finally
            {
                // Both settings go back in one query so later tests see the broadcaster as before,
                // even if an assertion failed.
                Get("?remove=127.0.0.1&port=8900", HttpStatusCode.OK);
            }
        }
    }

    [Fact]
    public void NoValidParameterGives404WithTheCommandsAndOtherMethods501()
    {
        // An unparsable port or an empty attach with an unknown parameter both give 404, and the
        // body lists the four commands.
        Get("?port=abc", HttpStatusCode.NotFound);
        string body = Get("?attach=&other=1", HttpStatusCode.NotFound);
        foreach (string command in new[] { "consolecommand", "attach", "remove", "port" })
            Assert.Contains("\"" + command + "\"", body);
        // Methods other than GET answer 501.
        Assert.Equal(HttpStatusCode.NotImplemented, _http.PostAsync(Debug, new StringContent("")).Result.StatusCode);
    }
}

public class SDDPDiscovererTests : IDisposable
{
    /// <summary>
    /// A full reply. The escaped quotes in Manufacturer must read back as Acme "One".
    /// </summary>
    const string Reply = "SDDP/1.0 200 OK\r\nFrom: \"127.0.0.1:1902\"\r\nHost: \"fan-1\"\r\nMax-Age: 1800\r\nType: \"acme:fan:2\"\r\n" +
        "Primary-Proxy: \"fan\"\r\nProxies: \"fan,light\"\r\nManufacturer: \"Acme \\\"One\\\"\"\r\nModel: \"F2\"\r\nDriver: \"fan.c4z\"\r\n";
    readonly SDDPDiscoverer _discoverer = new SDDPDiscoverer();
    readonly List<string> _events = new List<string>();
    readonly UdpClient _sender = new UdpClient();

    public SDDPDiscovererTests()
    {
        // The list is locked because the test reads it while discovery callbacks may still be
        // adding to it.
        _discoverer.DeviceDiscovered += (d, device) => { lock (_events) _events.Add("discovered " + device); };
        _discoverer.DeviceOffline += (d, device) => { lock (_events) _events.Add("offline " + device); };
    }

    public void Dispose()
    {
        _discoverer.StopDiscovery();
        _sender.Dispose();
    }

    /// <summary>
    /// ASCII gives one byte per character, so message.Length is the byte count.
    /// </summary>
    void Send(string message) { _sender.Send(Encoding.ASCII.GetBytes(message), message.Length, "127.0.0.1", 1902); }

    [Fact]
    public void SearchRepeatsEveryPollingPeriodAndAReplyRaisesDeviceDiscovered()
    {
        SDDPDevice found = null;
        _discoverer.DeviceDiscovered += (d, device) => found = device;
        using (UdpClient group = Udp.Listen("239.255.255.250", 1902))
        {
            // Joins the search group on the loopback interface so the discoverer's searches are
            // received here.
            group.JoinMulticastGroup(IPAddress.Parse("239.255.255.250"), IPAddress.Loopback);
            // With a 200 ms period, three searches arrive within the one-second timeout, cycling
            // acme, other, acme.
            _discoverer.PollingPeriod = 200;
            _discoverer.StartDiscovery("acme", "other");
            Assert.True(_discoverer.DiscoveryOn);
            foreach (string type in new[] { "acme", "other", "acme" })
                Assert.StartsWith("SEARCH " + type + " SDDP/1.0\r\n", Udp.Receive(group));
        }
        // Sent to port 1902 on loopback, which the discoverer listens on.
        Send(Reply);
        Assert.True(Support.WaitFor(() => found != null));
        // MaxAge is compared as the uint 1800u, since boxed values of different types are not
        // equal.
        Assert.Equal(new object[] { "127.0.0.1", "fan-1", 1800u, "acme:fan:2", "fan", "fan,light", "Acme \"One\"", "F2", "fan.c4z" },
            new object[] { found.Ip, found.HostName, found.MaxAge, found.ProductType, found.PrimaryProxy, found.Proxies, found.Manufacturer, found.Model, found.Driver });
    }

    [Fact]
    public void OfflineRaisesDeviceOfflineWhileUnwantedTypesAndInvalidMessagesRaiseNothing()
    {
        // The "acme:fan" filter accepts type "acme:fan:2" but not "acme:light".
        _discoverer.StartDiscovery("acme:fan");
        Send(Reply.Replace("acme:fan:2", "acme:light"));
        // The wrong type, the missing Driver header and the 404 status raise nothing. Only the
        // NOTIFY OFFLINE message adds the first event.
        Send(Reply.Replace("Driver", "Drv"));
        Send(Reply.Replace("SDDP/1.0 200 OK", "SDDP/1.0 404 Not Found"));
        Send(Reply.Replace("SDDP/1.0 200 OK", "NOTIFY OFFLINE SDDP/1.0"));
        Assert.True(Support.WaitFor(() => _events.Count > 0));
        // NOTIFY ALIVE raises discovered, so the list ends with exactly these two entries in
        // order.
        Send(Reply.Replace("SDDP/1.0 200 OK", "NOTIFY ALIVE SDDP/1.0"));
        Assert.True(Support.WaitFor(() => _events.Count > 1));
        lock (_events) Assert.Equal(new[] { "offline 127.0.0.1: fan-1 Acme \"One\" F2 acme:fan:2", "discovered 127.0.0.1: fan-1 Acme \"One\" F2 acme:fan:2" }, _events);
    }
}

public class HTTPServerTests
{
    class Handler : IServerRequestHandler
    {
        public void HandleResponse(OnHttpRequestArgs e) { Answer(e, "handler"); }
    }

    static void Answer(OnHttpRequestArgs e, string by)
    {
        // The body echoes who answered, the method and the path with its query, with status 201,
        // so the test can tell which server handled the request.
        byte[] body = Encoding.UTF8.GetBytes(by + " " + e.Request.HttpMethod + " " + e.Request.Url.PathAndQuery);
        e.Response.StatusCode = 201;
        e.Response.OutputStream.Write(body, 0, body.Length);
    }

    [Fact]
    public void BothInitialisesHandRequestsOnThePortToTheCallersHandler()
    {
        var withDelegate = new HTTPServer();
        // Two servers on separate ports: one given a delegate, one a handler object.
        withDelegate.Initialise(8931, (sender, e) => Answer(e, "delegate"));
        var withHandler = new HTTPServer();
        withHandler.Initialise(8932, new Handler());
        using (var http = new HttpClient())
        {
            try
            {
                HttpResponseMessage response = http.GetAsync("http://127.0.0.1:8931/a?b=1").Result;
                Assert.Equal(HttpStatusCode.Created, response.StatusCode);
                Assert.Equal("delegate GET /a?b=1", response.Content.ReadAsStringAsync().Result);
                Assert.Equal("handler POST /z", http.PostAsync("http://127.0.0.1:8932/z", new StringContent("x")).Result.Content.ReadAsStringAsync().Result);
            }
            finally
            {
                // Stopped in finally so the ports are released even if an assertion fails.
                withDelegate.StopListener();
                withHandler.StopListener();
            }
        }
    }
}
