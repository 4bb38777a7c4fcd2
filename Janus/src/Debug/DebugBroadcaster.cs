/*
 * Sends debug text as UDP packets to a set of attached addresses and is controlled through HTTP
 * GET query parameters. ProcessRequest reads the query: consolecommand raises the ConsoleCommand
 * event and returns its output, attach and remove create or drop a UDPServer for an address, and
 * port moves every server to a new port. Send writes a message to all attached servers. The
 * address-to-server dictionary is touched only while _clientsLock is held, so attaching, removing,
 * changing ports and sending never interleave.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronSockets;
using Crestron.SimplSharp.WebScripting;
using Janus.Utils;
using Newtonsoft.Json.Linq;

namespace Janus.Debug
{
    public class DebugBroadcaster
    {
        private static DebugBroadcaster _debugBroadcaster;
        public event EventHandler<DebugConsoleCommand> ConsoleCommand;
        /// <summary>
        /// Single shared instance, created on the first call; the constructor is private, so this
        /// is the only way to obtain one.
        /// </summary>
        public static DebugBroadcaster Get()
        {
            if (_debugBroadcaster == null)
            {
                _debugBroadcaster = new DebugBroadcaster();
            }
            return _debugBroadcaster;
        }

        /// <summary>
        /// Keyed by the address string exactly as given in the query, so each distinct spelling of
        /// an address gets its own server.
        /// </summary>
        private readonly Dictionary<string, UDPServer> _udpClients = new Dictionary<string, UDPServer>();
        /// <summary>
        /// Used for servers created from now on; a port request also rebuilds the existing ones.
        /// </summary>
        private int _port = 8900;
        private readonly Locker _clientsLock = new Janus.Utils.Locker();

        private DebugBroadcaster()
        {
        }
        /// <summary>
        /// The status starts at 404 and becomes 200 as soon as any parameter is handled. All
        /// parameters are processed in order, so one request can, for example, attach an address
        /// and change the port. Parameters with empty values are skipped. A JSON body is always
        /// written: either the handled results, or an error plus the command list with the status
        /// left at 404.
        /// </summary>
        public void ProcessRequest(HttpCwsContext context)
        {
            var method = context.Request.HttpMethod;

            switch (method)
            {
                case "GET":
                    var data = new JObject();
                    context.Response.StatusCode = 404;
                    foreach (string query in context.Request.QueryString)
                    {
                        var value = context.Request.QueryString.Get(query);
                        if (string.IsNullOrEmpty(value))
                            continue;

                        if (query.ToLower() == "consolecommand")
                        {
                            string output = _sendConsoleCommand(value);
                            data.Add(new JProperty("consolecommand", value));
                            data.Add(new JProperty("output", output));
                            context.Response.StatusCode = 200;
                        }
                        else if (query.ToLower() == "attach" && _setUnicastAddress(value, true))
                        {
                            data.Add(new JProperty("attach", value));
                            context.Response.StatusCode = 200;
                        }
                        else if (query.ToLower() == "remove")
                        {
                            _setUnicastAddress(value, false);
                            data.Add(new JProperty("remove", value));
                            context.Response.StatusCode = 200;
                        }
                        else if (query.ToLower() == "port" && Int32.TryParse(value, out int port))
                        {
                            _setBroadcastPort(port);
                            data.Add(new JProperty("port", port));
                            context.Response.StatusCode = 200;
                        }
                    }
                    if (context.Response.StatusCode == 200)
                    {
                        context.Response.Write(data.ToString(), true);
                    }
                    else
                    {
                        data.Add(new JProperty("error", "No valid parameters"));
                        data.Add(new JProperty("available_commands,", new JArray {"consolecommand", "attach", "remove", "port"}));

                        context.Response.Write(data.ToString(), true);
                    }
                    break;
                // Any method other than GET gets 501 with a plain-text message.
                default:
                    context.Response.StatusCode = 501;
                    context.Response.Write(string.Format("{0} method not implemented!", method), true);
                    break;
            }
        }

        /// <summary>
        /// Returns an empty string when nobody listens or the command is empty. The text is split
        /// on single spaces, so "log level 3" becomes ["log", "level", "3"], while a double space
        /// yields an empty element. Every subscriber receives the same command object, and the
        /// output is whatever they left in it.
        /// </summary>
        private string _sendConsoleCommand(string consoleCommand)
        {
            string output;
            if (ConsoleCommand == null || string.IsNullOrEmpty(consoleCommand))
            {
                output = "";
            }
            else
            {
                var strArrCommand = consoleCommand.Split(' ');
                var command = new DebugConsoleCommand(strArrCommand);
                ConsoleCommand(this, command);
                output = command.Output;
            }
            return output;
        }

        /// <summary>
        /// Returns true when nothing needed doing, such as attaching an address already present or
        /// removing one that is absent. It returns false only when an exception was caught.
        /// </summary>
        private bool _setUnicastAddress(string ipAddress, bool add)
        {
            using (_clientsLock.Acquire("Debug clients"))
            {
                try
                {
                    if (add)
                    {
                        if (!_udpClients.ContainsKey(ipAddress))
                        {
                            var client = new UDPServer(ipAddress, _port, 10000);
                            client.EnableUDPServer();
                            _udpClients.Add(ipAddress, client);
                        }
                    }
                    else
                    {
                        if (_udpClients.ContainsKey(ipAddress))
                        {
                            _udpClients[ipAddress].DisableUDPServer();
                            _udpClients[ipAddress].Dispose();
                            _udpClients.Remove(ipAddress);
                        }
                    }
                    return true;
                }
                catch (Exception e)
                {
                    CrestronConsole.PrintLine(String.Format("_setUnicastAddress : Exception - {0}", e));
                    return false;
                }
            }
        }
        /// <summary>
        /// The new port is stored before the lock is taken. Keys are copied to a list first, so the
        /// loop does not walk the dictionary's live key collection while assigning into it. If a
        /// rebuild throws, the addresses not yet reached keep their old servers.
        /// </summary>
        private void _setBroadcastPort(int port)
        {
            _port = port;
            using (_clientsLock.Acquire("Debug clients"))
            {
                try
                {
                    foreach (var key in new List<string>(_udpClients.Keys))
                    {
                        _udpClients[key].DisableUDPServer();
                        _udpClients[key].Dispose();
                        _udpClients[key] = new UDPServer(key, _port, 30000);
                        _udpClients[key].EnableUDPServer();
                    }
                }
                catch (Exception e)
                {
                    CrestronConsole.PrintLine(String.Format("_setBroadcastPort : Exception - {0}", e));
                }
            }
        }

        /// <summary>
        /// The message is encoded as ASCII, so characters outside that range are sent as '?'. A
        /// failure on one server is printed, and the loop carries on with the others.
        /// </summary>
        public void Send(string msg)
        {
            using (_clientsLock.Acquire("Debug clients"))
            {
                byte[] buffer = Encoding.ASCII.GetBytes(msg);
                foreach (var udpClient in _udpClients)
                {
                    try
                    {
                        udpClient.Value.SendData(buffer, buffer.Length);
                    }
                    catch (Exception e)
                    {
                        CrestronConsole.PrintLine(String.Format("Send : Exception - {0}", e));
                    }
                }
            }
        }

    }
}
