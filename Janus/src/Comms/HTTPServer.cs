using Crestron.SimplSharp;
using Crestron.SimplSharp.Reflection;
using Crestron.SimplSharp.Net.Http;
using Crestron.SimplSharp.Net.Https;
using Crestron.SimplSharp.Net;

using Janus.Debug;

namespace Janus.Comms
{
    public class HTTPServer
    {

        protected static readonly Debug.Debug DBG = new Debug.Debug(typeof(HTTPServer).FullName);

        private IServerRequestHandler _requestHandler;

        private HttpServer _server;

        public HTTPServer()
        {

            //This is an incoming only connection so we can use HTTP class        
            _server = new HttpServer();
        }

        /// <summary>
        /// The caller's handler is attached directly, so it receives every request on this port.
        /// </summary>
        public void Initialise(int portNum, OnHttpRequestHandler handler)
        {
            _server.Port = portNum; //We don't know the port number that this listener will listen on
            _server.OnHttpRequest += handler; //We need to let the progarmmer to handle the incoming request
            _server.Open(); //Let the server start listening               
        }
        private void OnLocalRequestHandler(object sender, OnHttpRequestArgs e)
        {
            // Throws if no IServerRequestHandler was supplied, which happens only when the other
            // Initialise overload is used.
            _requestHandler.HandleResponse(e);
        }

        /// <summary>
        /// Calling an Initialise overload twice adds the handler again on the same server.
        /// </summary>
        public void Initialise(int portNum, IServerRequestHandler handler)
        {
            _server.Port = portNum; //We don't know the port number that this listener will listen on
            _requestHandler = handler;
            _server.OnHttpRequest += OnLocalRequestHandler; //We need to let the progarmmer to handle the incoming request
            _server.Open(); //Let the server start listening               
        }

        public void StopListener()
        {
            _server.Close();
        }
    }
}
