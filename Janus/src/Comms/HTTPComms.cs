/*
 * Wraps the Crestron HTTP client behind the abstract HTTPCommsRequest and HTTPCommsResponse types.
 * The HTTPCrestronRequest constructor copies an HTTPReq's URL, method, body, credentials and
 * headers onto a client request, and onto the client object itself. send then sets the client
 * timeout and dispatches the request. It wraps the result in an HTTPCrestronResponse, which takes
 * the status and headers at once but reads and decodes the body only when asked. A client reused
 * across requests keeps the User-Agent, Accept and KeepAlive of an earlier request unless the new
 * request sets them again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Crestron.SimplSharp;
using CrestronHTTPRequest = Crestron.SimplSharp.Net.Http.HttpClientRequest;
using CrestronHTTPRequestAP = Crestron.SimplSharp.Net.Http.HttpClientAlreadyProcessingException;
using CrestronHTTPRequestTO = Crestron.SimplSharp.Net.Http.HttpClientGeneralTimeoutException;
using CrestronHTTPResponse = Crestron.SimplSharp.Net.Http.HttpClientResponse;
using CrestronHTTPClient = Crestron.SimplSharp.Net.Http.HttpClient;
using CrestronHTTPClientCD = Crestron.SimplSharp.Net.Http.HttpClientConnectionDroppedException;
using Janus.Debug;

namespace Janus.Comms
{
	/// <summary>
	/// Carries the response obtained alongside a failure, which may be null, so that send can still
	/// return a partial response.
	/// </summary>
	class HTTPCrestronException : Exception
	{
		public ICrestronClientResponse Response { get; private set; }

		public HTTPCrestronException(ICrestronClientResponse response, Exception innerException) :
			base(innerException.Message, innerException)
		{
			Response = response;
		}
	}


	public abstract class HTTPCommsRequest
	{
		public readonly HTTPReq Request;

		public HTTPCommsRequest(HTTPReq request)
		{
			Request = request;
		}

		public abstract HTTPCommsResponse send(int timeout);
	}

	class HTTPCrestronRequest : HTTPCommsRequest
	{
		private PrintDebug _debug;
		private ICrestronClient _client;
		private ICrestronClientRequest _request;

		public HTTPCrestronRequest(PrintDebug debug, String username, string password, ICrestronClient client, HTTPReq request)
			: base(request)
		{
			_debug = debug;
			_client = client;

			_client.TimeoutEnabled = true;
			
			_request = client.NewRequest();

			_request.Url = new global::Crestron.SimplSharp.Net.Http.UrlParser(request.Url);
			_debug("HTTPCrestronRequest - Parsed URL = " + _request.Url);
			_request.RequestType = request.Method;
			// When both Bytes and Body are set, Bytes wins and Body is ignored.
			if (request.Bytes != null)
				_request.ContentBytes = request.Bytes;
			else if (request.Body != null)
				_request.ContentString = request.Body;
			// Client credentials are used only when both are given and the caller has not supplied
			// its own Authorization header. Otherwise they are cleared, so credentials left on the
			// client by an earlier request are not sent.
			if (username != null && password != null && !request.Headers.ContainsKey("Authorization"))
			{
				_client.UserName = username;
				_client.Password = password;
			}
			else
			{
				_client.UserName = null;
				_client.Password = null;
			}
			_debug("Request headers:");
			foreach (KeyValuePair<String, String> h in request.Headers)
			{
				_debug("Adding header: " + h.Key + ": " + h.Value);
				// These headers are also mirrored onto client or request properties, and every
				// header is still set verbatim below.
				if (h.Key == "User-Agent")
				{
					_client.UserAgent = h.Value;
				}
				else if (h.Key == "Content-Type")
				{
					_request.ContentType = h.Value;
				}
				else if (h.Key == "KeepAlive")
				{
					// Only the exact lowercase value "true" enables keep-alive, so "True" gives
					// false.
					_client.KeepAlive = (h.Value == "true");
				}
				else if (h.Key == "Accept")
				{
					_client.Accept = h.Value;
				}

				_request.SetHeaderValue(h.Key, h.Value);
			}

		}

		public override HTTPCommsResponse send(int timeout)
		{
			ICrestronClientResponse resp;
			try
			{
				// Milliseconds are rounded to the nearest second: 1499 gives (1499+500)/1000 = 1,
				// 1500 gives 2, and 400 gives 0. Zero or a negative value selects 60 seconds.
				if (timeout > 0)
					_client.Timeout = (timeout + 500) / 1000;           // rounded to seconds
				else
					_client.Timeout = 60;                               // default value
				resp = _client.Dispatch(_request);
			}
			catch (HTTPCrestronException e)
			{
				resp = e.Response;
				if (resp == null)
					throw new HTTPCommsException(null, e.InnerException);
				Janus.Debug.Debug.LogException(e);
			}
			return new HTTPCrestronResponse(_debug, this, resp);
		}
	}

	public abstract class HTTPCommsResponse : HTTPResp
	{
		
		public HTTPReq Request { get { return CommsRequest.Request; } }

		public readonly HTTPCommsRequest CommsRequest;

		public int StatusCode { get; protected set; }

		public string StatusMessage { get; protected set; }

		public Dictionary<String, String> Headers { get; protected set; }

		public HTTPCommsResponse(HTTPCommsRequest request)
		{
			CommsRequest = request;
			Headers = new Dictionary<String, String>();
		}

		public abstract byte[] getBytes();

		public abstract string getBody();
	}

	class HTTPCrestronResponse : HTTPCommsResponse
	{
		protected PrintDebug _debug;
		protected ICrestronClientResponse _httpResp;
		protected byte[] _bytes;
		protected string _body;

		public HTTPCrestronResponse(PrintDebug debug, HTTPCommsRequest req, ICrestronClientResponse httpResp)
			: base(req)
		{
			_debug = debug;
			_httpResp = httpResp;

			// StatusMessage is taken from the response's first header line.
			StatusCode = (int)httpResp.Code;
			StatusMessage = httpResp.FirstHeader;
			httpResp.GetHeaders(Headers);
		}

		public override byte[] getBytes()
		{
			// Content is fetched from the client response once and cached for later calls.
			if (_bytes == null)
				_bytes = _httpResp.ContentBytes;

			return _bytes;
		}

		public override String getBody()
		{
			// The decoded body is cached. It stays null when there are no bytes or decoding fails,
			// so each later call tries again.
			if (_body == null)
			{
				if (_bytes == null)
					_bytes = _httpResp.ContentBytes;

				if (_bytes != null)
				{
					var encoding = Comms.BYTE_ENCODING;
					string contentType;
					// Three spellings are tried because the dictionary's key casing comes from
					// whatever GetHeaders fills in.
					if (Headers.TryGetValue("Content-Type", out contentType) ||
						Headers.TryGetValue("Content-type", out contentType) ||
						Headers.TryGetValue("content-type", out contentType))
					{
						// Captures the charset value up to the next semicolon. For example,
						// "text/html; charset=utf8" gives "utf8", which the next step turns into
						// "utf-8".
						var charSetMatch = System.Text.RegularExpressions.Regex.Match(contentType, @"charset\s*=\s*([^;]+)");
						if (charSetMatch.Success)
						{

							var charSet = charSetMatch.Groups[1].Value;
							var charsetUTF8Match = System.Text.RegularExpressions.Regex.Match(charSet, @"^utf([0-9]+)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
							if (charsetUTF8Match.Success)
							{
								charSet = "utf-" + charsetUTF8Match.Groups[1].Value;
							}

							try
							{
								// An unknown charset name is logged and the default
								// Comms.BYTE_ENCODING is kept.
								encoding = Encoding.GetEncoding(charSet);
							}
							catch (Exception e)
							{
								Janus.Debug.Debug.LogException(e);
								_debug("Unsupported encoding: " + charSet);
							}
						}
					}

					try
					{
						_body = encoding.GetString(_bytes, 0, _bytes.Length);
					}
					catch (Exception e)
					{
						Janus.Debug.Debug.LogException(e);
						_debug("Unable to decode data: " + e.ToString());
					}
				}
			}

			return _body;
		}
	}

	/// <summary>
	/// Pairs a point in time with a Crestron HTTP client instance.
	/// </summary>
	public struct HTTPClientTimeout
	{
		public DateTime Timeout { get; set; }
		public CrestronHTTPClient Client { get; set; }

		public HTTPClientTimeout(DateTime d, CrestronHTTPClient c)
		{
			Timeout = d;
			Client = c;
		}
	}
}
