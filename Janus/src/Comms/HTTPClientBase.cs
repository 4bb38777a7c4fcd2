using System;
using System.Threading;

namespace Janus.Comms
{
	/// <summary>
	/// A failed HTTP exchange, with the response if one came back.
	/// </summary>
	public class HTTPCommsException : Exception
	{
		public HTTPCommsResponse Response { get; private set; }

		public HTTPCommsException(HTTPCommsResponse response, Exception innerException)
			: base(innerException != null ? innerException.Message : "HTTP request failed", innerException)
		{
			Response = response;
		}
	}

	/// <summary>
	/// HTTP transport: each request is sent on a worker thread and its response, or the error, is
	/// raised as an event. It has no connection of its own, so Connect and Disconnect only report
	/// the state.
	/// </summary>
	public abstract class HTTPClientBase : HttpCommsInterface
	{
		protected static readonly Janus.Debug.Debug DBG = new Janus.Debug.Debug(typeof(HTTPClientBase).FullName);

		public event ReceivedFromHTTPEventHandler onReceivedFromServer;
		public event ConnectionStatusChangedEventHandler onConnectionStatusChanged;
		public event ErrorFromHTTPEventHandler onReceivedHttpError;

		public string Username { get; set; }
		public string Password { get; set; }
		public string ContentType { get; private set; }
		public bool IsConnected { get; private set; }

		/// <summary>
		/// The content type is added to requests that carry a body and name none.
		/// </summary>
		public void Initialise(string contentType)
		{
			ContentType = contentType;
		}

		public void Connect()
		{
			setConnected(true);
		}

		public void Disconnect()
		{
			setConnected(false);
		}

		public void SendRequest(HTTPReq request, int timeout)
		{
			if (ContentType != null && (request.Body != null || request.Bytes != null) && !request.Headers.ContainsKey("Content-Type"))
				request.Headers["Content-Type"] = ContentType;
			new Thread(() => send(request, timeout)) { IsBackground = true }.Start();
		}

		protected abstract HTTPCommsRequest CreateRequest(HTTPReq request);

		protected void Debug(string msg)
		{
			DBG.v(msg);
		}

		private void send(HTTPReq request, int timeout)
		{
			HTTPCommsResponse response;
			try
			{
				response = CreateRequest(request).send(timeout);
			}
			catch (Exception e)
			{
				Janus.Debug.Debug.LogException(e);
				var error = e as HTTPCommsException;
				if (onReceivedHttpError != null)
					onReceivedHttpError(request, 0, error != null && error.InnerException != null ? error.InnerException.Message : e.Message);
				return;
			}
			if (onReceivedFromServer != null)
				onReceivedFromServer(response);
		}

		private void setConnected(bool connected)
		{
			if (IsConnected == connected) return;
			IsConnected = connected;
			if (onConnectionStatusChanged != null)
				onConnectionStatusChanged(connected);
		}
	}
}
