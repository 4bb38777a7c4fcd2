// Stand-in for Crestron's SIMPL# WebScripting (CWS, the processor's web server): each HttpCwsServer serves
// http://<address setting>:80/cws/<path>/ through its own System.Net.HttpListener and hands every request
// to its HttpRequestHandler; the response is sent when the handler returns.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using Crestron.SimplSharp.Net.Http;

namespace Crestron.SimplSharp.WebScripting
{
    public interface IHttpCwsHandler
    {
        void ProcessRequest(HttpCwsContext context);
    }

    public class HttpCwsServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public IHttpCwsHandler HttpRequestHandler { get; set; }

        public HttpCwsServer(string path)
        {
            _listener.Prefixes.Add(string.Format("http://{0}:80/cws/{1}/", CrestronEthernetHelper.Address, path.Trim('/')));
        }

        public void Register()
        {
            _listener.Start();
            Listening.Accept(_listener, c => HttpRequestHandler.ProcessRequest(new HttpCwsContext(c)));
        }

        public void Unregister() { _listener.Stop(); }

        public void Dispose() { _listener.Close(); }
    }

    public class HttpCwsContext
    {
        public HttpCwsRequest Request { get; private set; }
        public HttpCwsResponse Response { get; private set; }

        internal HttpCwsContext(HttpListenerContext context)
        {
            Request = new HttpCwsRequest(context.Request);
            Response = new HttpCwsResponse(context.Response);
        }
    }

    public class HttpCwsRequest
    {
        private readonly HttpListenerRequest _request;

        internal HttpCwsRequest(HttpListenerRequest request) { _request = request; }

        /// <summary>The URL path after /cws, as sent (dot segments kept).</summary>
        public string Path { get { return _request.RawUrl.Split('?')[0].Substring("/cws".Length); } }
        public Uri Url { get { return _request.Url; } }
        public string HttpMethod { get { return _request.HttpMethod; } }
        public NameValueCollection QueryString { get { return _request.QueryString; } }
        public int ContentLength { get { return (int)_request.ContentLength64; } }
        public Stream InputStream { get { return _request.InputStream; } }
        /// <summary>
        /// This stub never fills these values, whereas CWS fills them from the parameters of the
        /// route that matched the request.
        /// </summary>
        public HttpCwsRouteData RouteData { get; } = new HttpCwsRouteData();
    }

    public class HttpCwsRouteData
    {
        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();
    }

    public class HttpCwsResponse
    {
        private readonly HttpListenerResponse _response;

        internal HttpCwsResponse(HttpListenerResponse response) { _response = response; }

        public int StatusCode { get { return _response.StatusCode; } set { _response.StatusCode = value; } }
        public string ContentType { get { return _response.ContentType; } set { _response.ContentType = value; } }
        public WebHeaderCollection Headers { get { return _response.Headers; } }

        public void Write(string text, bool endResponse) { Write(Encoding.UTF8.GetBytes(text), endResponse); }

        public void WriteFile(string path, bool endResponse)
        {
            if (File.Exists(path))
                Write(File.ReadAllBytes(path), endResponse);
            else
                StatusCode = 404;
        }

        /// <summary>Sets where the client goes; the status code stays what the caller set.</summary>
        public void Redirect(string url) { _response.RedirectLocation = url; }

        private void Write(byte[] data, bool endResponse)
        {
            _response.OutputStream.Write(data, 0, data.Length);
            if (endResponse)
                _response.Close();
        }
    }
}
