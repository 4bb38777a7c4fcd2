using System.Collections.Generic;
using Crestron.SimplSharp.WebScripting;

namespace Janus.CWS
{
    /// <summary>
    /// Something served on the processor's web server under /cws + CwsRoute.
    /// </summary>
    public interface IJanusCws
    {
        string CwsRoute { get; }
        void HandleCwsContext(object context);
    }

    /// <summary>
    /// Registers one CWS server per route and hands every request under it to its owner.
    /// </summary>
    public class JanusCwsHelper
    {
        private static JanusCwsHelper _instance;
        private readonly Dictionary<IJanusCws, HttpCwsServer> _servers = new Dictionary<IJanusCws, HttpCwsServer>();

        public static JanusCwsHelper Get
        {
            get { return _instance ?? (_instance = new JanusCwsHelper()); }
        }

        /// <summary>
        /// Returns the path the owner is served under, the part of the URL after /cws.
        /// </summary>
        public string RegisterCws(IJanusCws owner)
        {
            RemoveCws(owner);
            var server = new HttpCwsServer(owner.CwsRoute);
            server.HttpRequestHandler = new Handler(owner);
            server.Register();
            lock (_servers) _servers[owner] = server;
            return owner.CwsRoute;
        }

        public void RemoveCws(IJanusCws owner)
        {
            HttpCwsServer server;
            lock (_servers)
            {
                if (!_servers.TryGetValue(owner, out server)) return;
                _servers.Remove(owner);
            }
            server.Unregister();
            server.Dispose();
        }

        private class Handler : IHttpCwsHandler
        {
            private readonly IJanusCws _owner;

            public Handler(IJanusCws owner)
            {
                _owner = owner;
            }

            public void ProcessRequest(HttpCwsContext context)
            {
                _owner.HandleCwsContext(context);
            }
        }
    }
}
