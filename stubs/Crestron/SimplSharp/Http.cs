// Stand-in for Crestron's SIMPL# Net.Http: UrlParser, an HttpServer that hands each request on a port to
// its handlers (System.Net.HttpListener), and the HttpClient types that are named but never called.
using System;
using System.Net;

namespace Crestron.SimplSharp.Net.Http
{
    public class UrlParser
    {
        private readonly string _url;

        public UrlParser(string url) { _url = url; }

        public override string ToString() { return _url; }
    }

    public class HttpClient { }
    public class HttpClientRequest { }
    public class HttpClientResponse { }
    public class HttpClientAlreadyProcessingException : Exception { }
    public class HttpClientGeneralTimeoutException : Exception { }
    public class HttpClientConnectionDroppedException : Exception { }

    public class OnHttpRequestArgs : EventArgs
    {
        public HttpListenerRequest Request { get; internal set; }
        public HttpListenerResponse Response { get; internal set; }
    }

    public delegate void OnHttpRequestHandler(object sender, OnHttpRequestArgs e);

    public class HttpServer
    {
        private HttpListener _listener;

        public int Port { get; set; }

        public event OnHttpRequestHandler OnHttpRequest;

        public void Open()
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add(string.Format("http://{0}:{1}/", CrestronEthernetHelper.Address, Port));
            _listener.Start();
            Listening.Accept(_listener, c => OnHttpRequest?.Invoke(this, new OnHttpRequestArgs { Request = c.Request, Response = c.Response }));
        }

        public void Close() { _listener.Close(); }
    }

    static class Listening
    {
        // Hands each request to handle on a pool thread, and sends the response when handle returns.
        internal static void Accept(HttpListener listener, Action<HttpListenerContext> handle)
        {
            listener.BeginGetContext(ar =>
            {
                HttpListenerContext context;
                try { context = listener.EndGetContext(ar); }
                catch (Exception) { return; }
                Accept(listener, handle);
                try { handle(context); }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    context.Response.Abort();
                }
                context.Response.Close();
            }, null);
        }
    }
}
