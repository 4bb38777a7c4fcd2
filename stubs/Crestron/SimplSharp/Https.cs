// Stand-in for Crestron's SIMPL# Net.Https client: each Dispatch hands the request to
// System.Net.Http.HttpClient and waits for the answer; a transport failure throws HttpsException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Crestron.SimplSharp.Net.Http;

namespace Crestron.SimplSharp.Net.Https
{
    /// <summary>
    /// Every Dispatch builds a new HttpClientHandler and HttpClient and merges the client-level
    /// Authorization, User-Agent and Accept headers with the request's own headers. It then copies
    /// the status code, body, a composed status line and all response headers back into an
    /// HttpsClientResponse.
    /// </summary>
    public enum RequestType { Get, Post, Put, Delete }

    public class HttpsHeader
    {
        public string Name { get; private set; }
        public string Value { get; private set; }

        public HttpsHeader(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }

    public class HttpsHeaders : IEnumerable<HttpsHeader>
    {
        private readonly List<HttpsHeader> _headers = new List<HttpsHeader>();

        /// <summary>The status line of a response.</summary>
        public string FirstHeader { get; internal set; }

        public string ContentType { set { SetHeaderValue("Content-Type", value); } }

        public void SetHeaderValue(string name, string value)
        {
            _headers.RemoveAll(h => h.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            _headers.Add(new HttpsHeader(name, value));
        }

        public IEnumerator<HttpsHeader> GetEnumerator() { return _headers.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class HttpsClientRequest
    {
        public UrlParser Url { get; set; }
        public RequestType RequestType { get; set; }
        public string ContentString { get; set; }
        public byte[] ContentBytes { get; set; }
        public HttpsHeaders Header { get; } = new HttpsHeaders();
    }

    public class HttpsClientResponse
    {
        public int Code { get; internal set; }
        public byte[] ContentBytes { get; internal set; }
        public string ContentString { get; internal set; }
        public HttpsHeaders Header { get; } = new HttpsHeaders();
    }

    public class HttpsException : Exception
    {
        public HttpsClientResponse Response { get; private set; }

        public HttpsException(string message, Exception inner) : base(message, inner) { }
    }

    public class HttpsClient
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string UserAgent { get; set; }
        public bool KeepAlive { get; set; }
        public string Accept { get; set; }
        /// <summary>Seconds; used when TimeoutEnabled.</summary>
        public int Timeout { get; set; }
        public bool TimeoutEnabled { get; set; }
        /// <summary>When either is false, any server certificate is accepted.</summary>
        public bool HostVerification { get; set; }
        public bool PeerVerification { get; set; }

        public HttpsClientResponse Dispatch(HttpsClientRequest request)
        {
            var handler = new HttpClientHandler();
            if (!HostVerification || !PeerVerification)
                handler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;
            using (var client = new System.Net.Http.HttpClient(handler))
            {
                try
                {
                    if (TimeoutEnabled && Timeout > 0)
                        client.Timeout = TimeSpan.FromSeconds(Timeout);
                    var message = new HttpRequestMessage(new HttpMethod(request.RequestType.ToString().ToUpperInvariant()), request.Url.ToString());
                    var body = request.ContentBytes ?? (request.ContentString != null ? Encoding.UTF8.GetBytes(request.ContentString) : null);
                    if (body != null)
                        message.Content = new ByteArrayContent(body);
                    message.Headers.ConnectionClose = !KeepAlive;
                    var headers = new HttpsHeaders();
                    if (UserName != null)
                        headers.SetHeaderValue("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(UserName + ":" + Password)));
                    if (UserAgent != null)
                        headers.SetHeaderValue("User-Agent", UserAgent);
                    if (Accept != null)
                        headers.SetHeaderValue("Accept", Accept);
                    foreach (var h in request.Header)
                        headers.SetHeaderValue(h.Name, h.Value);
                    foreach (var h in headers)
                        if (!message.Headers.TryAddWithoutValidation(h.Name, h.Value))
                            message.Content?.Headers.TryAddWithoutValidation(h.Name, h.Value);
                    var answer = client.Send(message);
                    var response = new HttpsClientResponse { Code = (int)answer.StatusCode };
                    response.ContentBytes = answer.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    response.ContentString = answer.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    response.Header.FirstHeader = string.Format("HTTP/{0} {1} {2}", answer.Version, response.Code, answer.ReasonPhrase);
                    foreach (var h in answer.Headers.Concat(answer.Content.Headers))
                        response.Header.SetHeaderValue(h.Key, string.Join(", ", h.Value));
                    return response;
                }
                catch (Exception e)
                {
                    throw new HttpsException(e.Message, e);
                }
            }
        }
    }
}
