/*
 * Connects a queued message handler to an HTTP comms object. Initialize must run first, because it
 * stores the comms object and subscribes to its status, response and error events. Each queued
 * message is sent as an HTTPReq, with the queue timer started unless the message inhibits it. Each
 * response is reported to the queue, routed to a virtual hook by status class, and followed by the
 * next send unless DelayNextMessage says to wait.
 */
using System;
using System.Threading;
using Janus.Comms;
using Janus.Debug;

namespace Janus.MessageHandler
{
  /// <summary>
  /// A Message Handler for HTTP communications.
  /// </summary>
  public class MessageHandlerHTTP : MessageHandlerBase
  {
    protected static readonly Debug.Debug DBG = new Debug.Debug(typeof(MessageHandlerHTTP).FullName);
    private HttpCommsInterface _comms;

    public MessageHandlerHTTP()
    {
    }

    public virtual void Initialize(HttpCommsInterface comms)
    {
      DBG.d("Initialized message handler");
      Initialize();
      _comms = comms;
      _comms.onConnectionStatusChanged += OnConnectionStatusChanged;
      _comms.onReceivedFromServer += OnReceivedFromServer;
      _comms.onReceivedHttpError += OnReceivedHttpError;
    }

    protected virtual void OnHttpRedirect(MessageItem lastSent, HTTPResp response)
    {
      DBG.d("OnHttpRedirect: " + response.StatusCode);
    }

    protected virtual void OnHttpClientError(MessageItem lastSent, HTTPResp response)
    {
      DBG.e("OnHttpClientError: " + response.StatusCode);
    }

    protected virtual void OnHttpOk(MessageItem lastSent, HTTPResp response)
    {
      DBG.d("OnHttpOk");
    }

    protected virtual void OnHttpServerError(MessageItem lastSent, HTTPResp response)
    {
      DBG.e("OnHttpServerError: " + response.StatusCode);
    }

    protected virtual void OnGeneralError(MessageItem lastSent, HTTPReq request, int statusCode, string content)
    {
      string error;
      if (request == null)
      {
        error = "New OnGeneralError with no current request";
      }
      else
      {
        error = "New OnGeneralError for " + request.Method + " " + request.Url + "\r\n";
        if (request.Headers != null)
        {
          foreach (var kvp in request.Headers)
          {
            // Authorization values, matched without regard to case, are logged as "***".
            string headerValue = string.Equals(kvp.Key, "Authorization", StringComparison.OrdinalIgnoreCase) ? "***" : kvp.Value;
            error += kvp.Key + ": " + headerValue + "\r\n";
          }
        }
        if (request.Body != null && request.Body.Length > 0)
        {
          error += "\r\n" + request.Body + "\r\n";
        }
      }
      DBG.e(error + ": " + statusCode + ", " + content);
    }

    protected override void SendToNetwork(MessageItem msg)
    {
      if (!msg.InhibitTimer)
      {
        StartQueueTimer(msg.Timeout, msg.Retries);
      }
      _comms.SendRequest((HTTPReq)msg.Message, msg.Timeout);
    }

    protected override void _connect()
    {
      _comms.Connect();
    }

    protected override void _disconnect()
    {
      _comms.Disconnect();
    }

    protected void OnReceivedFromServer(HTTPResp response)
    {
      // This is read before NetworkResponseReceived runs, so the hooks receive the message that
      // was current when the response arrived.
      var lastSent = _currentMessage;
      var statusCode = response.StatusCode;

      NetworkResponseReceived();

      // Groups codes by hundreds: 204 gives 2 and goes to OnHttpOk, as does any 1xx code; 0, a
      // negative code, or 600 and above falls to the default branch.
      switch ((int)Math.Floor(statusCode / 100.0))
      {
        case 1:
        case 2:
          OnHttpOk(lastSent, response);
          break;
        case 3:
          OnHttpRedirect(lastSent, response);
          break;
        case 4:
          OnHttpClientError(lastSent, response);
          break;
        case 5:
          OnHttpServerError(lastSent, response);
          break;
        default:
          DBG.d("Unexpected HTTP response code: " + statusCode);
          OnGeneralError(lastSent, response.Request, statusCode, response.StatusMessage);
          break;
      }

      if (!DelayNextMessage())
      {
        SendNextMessage();
      }
    }

    protected void OnReceivedHttpError(HTTPReq request, int statusCode, string content)
    {
      // This path only reports the error; it calls neither NetworkResponseReceived nor
      // SendNextMessage.
      OnGeneralError(_currentMessage, request, statusCode, content);
    }
  }
}
