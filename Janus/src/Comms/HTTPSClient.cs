/*
 * Adapts Crestron's SIMPL# HTTPS client to the ICrestronClient, ICrestronClientRequest and
 * ICrestronClientResponse interfaces that HTTPClientBase works through. An HTTPSClient builds one
 * CrestronClientHTTPS when it is constructed. CreateRequest passes that client, a debug printer
 * and the inherited Username and Password to every HTTPCrestronRequest it makes. Requests come
 * from that client's NewRequest as wrappers around an HttpsClientRequest; Dispatch unwraps them,
 * sends them and wraps the HttpsClientResponse. When a dispatch throws, the inner HttpsClient is
 * swapped for a freshly configured one before the exception goes back to the caller.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;

using Crestron.SimplSharp;
using Crestron.SimplSharpPro.EthernetCommunication;


namespace Janus.Comms
{
        using global::Crestron.SimplSharp.Net.Https;

        public class HTTPSClient: HTTPClientBase
        {
                /// <summary>
                /// Wraps one HttpsClientRequest. Most members are write-only setters that pass
                /// straight through, and the wrapped Request is exposed so
                /// CrestronClientHTTPS.Dispatch can send it.
                /// </summary>
                protected class CrestronClientRequestHTTPS : ICrestronClientRequest
                {
                        public readonly HttpsClientRequest Request = new HttpsClientRequest();

                        public global::Crestron.SimplSharp.Net.Http.UrlParser Url
                        {
                                get { return Request.Url; }
                                set { Request.Url = value; }
                        }

                        /// <summary>
                        /// Matching is exact and case-sensitive. "POST", "PUT" and "DELETE" pick
                        /// those verbs, and anything else, including "post", null or "PATCH", falls
                        /// back to Get.
                        /// </summary>
                        public string RequestType
                        {
                                set
                                {
                                        if (value == "POST")
                                                Request.RequestType = global::Crestron.SimplSharp.Net.Https.RequestType.Post;
                                        else if (value == "PUT")
                                                Request.RequestType = global::Crestron.SimplSharp.Net.Https.RequestType.Put;
                                        else if (value == "DELETE")
                                                Request.RequestType = global::Crestron.SimplSharp.Net.Https.RequestType.Delete;
                                        else
                                                Request.RequestType = global::Crestron.SimplSharp.Net.Https.RequestType.Get;
                                }
                        }

                        public byte[] ContentBytes {
                                set {
                                        Request.ContentBytes = value;
                                }
                        }

                        public string ContentString {
                                set{
                                        Request.ContentString = value;
                                }
                        }

                        /// <summary>
                        /// Sets the Content-Type header on the request's header collection rather
                        /// than a separate request field.
                        /// </summary>
                        public string ContentType {
                                set {
                                        Request.Header.ContentType = value;
                                }
                        }

                        public void SetHeaderValue (string key, string value)
                        {
                                Request.Header.SetHeaderValue (key, value);
                        }
                }

                /// <summary>
                /// Read-only view over one HttpsClientResponse; every getter reads the wrapped
                /// response each time it is accessed.
                /// </summary>
                protected class CrestronClientResponseHTTPS : ICrestronClientResponse
                {
                        private HttpsClientResponse _response;

                        public CrestronClientResponseHTTPS(HttpsClientResponse response)
                        {
                                _response = response;
                        }

                        public int Code
                        {
                                get { return _response.Code; }
                        }

                        public string FirstHeader
                        {
                                get { return _response.Header.FirstHeader; }
                        }

                        public byte[] ContentBytes
                        {
                                get { return _response.ContentBytes; }
                        }

                        public string ContentString
                        {
                                get { return _response.ContentString; }
                        }

                        /// <summary>
                        /// Copies into the caller's dictionary without clearing it. Existing keys
                        /// are overwritten, other keys stay, and if a header name repeats, the last
                        /// value wins.
                        /// </summary>
                        public void GetHeaders(Dictionary<string,string> outHeaders)
                        {
                                foreach(HttpsHeader header in _response.Header)
                                {
                                         outHeaders[header.Name] = header.Value;
                                }
                        }
                }

                /// <summary>
                /// Owns the HttpsClient that carries connection-wide settings. Those settings are
                /// applied through write-only properties and carried over when Dispatch replaces
                /// the client.
                /// </summary>
                protected class CrestronClientHTTPS : ICrestronClient
                {
                        private HttpsClient _client;

                        public CrestronClientHTTPS()
                        {
                                // Host and peer certificate checks are switched on for the client
                                // made here, and Dispatch copies both flags onto any replacement
                                // client.
                                _client = new HttpsClient();
                                _client.HostVerification = true;
                                _client.PeerVerification = true;

                        }

                        public string UserName {
                                // Null is written only when a user name is already set, so a null
                                // clears an existing value but is never assigned to a client that
                                // has none.
                                set { if (value != null || _client.UserName != null) _client.UserName = value; }
                        }

                        public string Password {
                                // Same rule as UserName: a null clears an existing password and is
                                // otherwise skipped.
                                set { if (value != null || _client.Password != null) _client.Password = value; }
                        }

                        public string UserAgent {
                                set { _client.UserAgent = value; }
                        }

                        public bool KeepAlive {
                                set { _client.KeepAlive = value; }
                        }

                        public string Accept {
                                set { _client.Accept = value; }
                        }

                        public int Timeout {
                                set { _client.Timeout = value; }
                        }

                        public bool TimeoutEnabled {
                                set { _client.TimeoutEnabled = value; }
                        }

                        public ICrestronClientRequest NewRequest ()
                        {
                                return new CrestronClientRequestHTTPS();
                        }

                        /// <summary>
                        /// The request must be one made by NewRequest, since it is cast to
                        /// CrestronClientRequestHTTPS to reach the wrapped HttpsClientRequest.
                        /// </summary>
                        public ICrestronClientResponse Dispatch (ICrestronClientRequest request)
                        {
                                try{
                                        return new  CrestronClientResponseHTTPS(_client.Dispatch(((CrestronClientRequestHTTPS)request).Request));
                                }catch(Exception e){
                                    // Any exception, not only an HTTPS failure, leads to the
                                    // client being replaced, so the next Dispatch starts on a new
                                    // HttpsClient with the same settings.
                                    Janus.Debug.Debug.LogException(e);
                                    var newClient = new HttpsClient();
                                    // Credentials are copied only when set, matching the setters,
                                    // which never put a null onto a client that has no value.
                                    if (_client.UserName != null) newClient.UserName = _client.UserName;
                                    if (_client.Password != null) newClient.Password = _client.Password;
                                    newClient.UserAgent = _client.UserAgent;
                                    newClient.KeepAlive = _client.KeepAlive;
                                    newClient.Accept = _client.Accept;
                                    newClient.Timeout = _client.Timeout;
                                    newClient.TimeoutEnabled = _client.TimeoutEnabled;
                                    newClient.HostVerification = _client.HostVerification;
                                    newClient.PeerVerification = _client.PeerVerification;
                                    _client = newClient;

                                    // Only HttpsException is rewrapped, as an
                                    // HTTPCrestronException. It carries a response wrapper when
                                    // the exception has a response and null otherwise; every other
                                    // exception type is rethrown as caught.
                                    if( e is HttpsException )
                                    {
                                        var ioe = e as HttpsException;
                                        CrestronClientResponseHTTPS response = ioe.Response == null ? null: new CrestronClientResponseHTTPS(ioe.Response);
                                        e = new HTTPCrestronException(response, ioe);
                                    }

                                    throw e;
                                }
                        }
                }

                /// <summary>
                /// One client wrapper shared by all requests this HTTPSClient creates, so a
                /// replacement made after one failed dispatch is the one the next request uses.
                /// </summary>
                private ICrestronClient _client;

                public HTTPSClient() : base()
                {
                        _client = new CrestronClientHTTPS();
                }

                /// <summary>
                /// Each call builds a new HTTPCrestronRequest around the same client wrapper,
                /// binding Debug as a PrintDebug delegate and passing the current Username and
                /// Password.
                /// </summary>
                protected override HTTPCommsRequest CreateRequest(HTTPReq request)
                {
                        return new HTTPCrestronRequest (
                                new PrintDebug(Debug), Username, Password, _client, request);

                }
        }
}
