/*
 * Drives BeltaLin's HTTP traffic on top of MessageHandlerHTTP. A base connect only moves the state
 * to 2; the base connected handling and the first poll wait until the parent calls OnOperational.
 * Polling is a chain: SendNextPoll arms a one-shot AsyncTimer whose expiry asks the parent for the
 * next poll, and the handler holds at most one such timer at a time. Every HTTP reply, whether
 * success, client error or server error, is passed to the handler of the DorsaraMessageItem that
 * was sent. The exception is a 401 while the parent is Authorized, which goes to the parent's
 * OnUnauthorized.
 */
using System;
using Janus.Utils;
using Janus.Comms;
using Janus.Timer;
using Janus.MessageHandler;
using Janus.Debug;
using Crestron.SimplSharp;

using Newtonsoft.Json;

using Crestron.SimplSharpPro;                       	// For Basic SIMPL#Pro classes

namespace Janus.Crestron.BeltaLin
{
    internal class DorsaraMsgHandler : MessageHandlerHTTP
    {
        private static readonly Janus.Debug.Debug DBG = new Janus.Debug.Debug(typeof(DorsaraMsgHandler).FullName);

        private readonly BeltaLin _parent;
        private AsyncTimer _pollTimer;
        /// <summary>
        /// Value handed to AsyncTimer.CreateTimer. Production waits twelve times longer between
        /// polls than other builds (360000 against 30000).
        /// </summary>
        private int PollPeriod
        {
            get { return _parent.isProd ? 360000 : 30000; }
        }

        public DorsaraMsgHandler(BeltaLin parent) : base()
        {
            _parent = parent;
            PING_TIME_PERIOD = 0;
            DELAY_BETWEEN_MESSAGES = 500;
            CONNECTION_TIMEOUT = 5000;
        }

        /// <summary>
        /// Replaces the base behaviour so that connecting alone does not make the handler
        /// operational; the base version runs later from OnOperational.
        /// </summary>
        protected override void OnConnected()
        {
            SetConnectState(2);
        }

        public void OnOperational()
        {
            // Guarded so that repeated calls, once the handler is operational, neither rerun the
            // base connect handling nor start another poll.
            if (ConnectState < OPERATIONAL)
            {
                base.OnConnected();
                _parent.SendNextPoll();
            }
        }

        private void OnUnauthorized()
        {
            _parent.OnUnauthorized();
        }

        public void AddImmediateMessage(MessageItem msg)
        {
            SendImmediateMessage(msg);
        }

        /// <summary>
        /// Any pending timer is stopped and disposed before a new one is armed. Calling this again
        /// therefore restarts the wait instead of adding a second pending poll.
        /// </summary>
        protected override void SendNextPoll()
        {
            if (_pollTimer != null)
            {
                _pollTimer.Stop();
                _pollTimer.Dispose();
            }
            _pollTimer = new AsyncTimer("Poll");
            _pollTimer.Callback += PollTimeOut;
            _pollTimer.CreateTimer(PollPeriod);
        }

        /// <summary>
        /// The field is cleared before calling the parent, so a SendNextPoll reached from there
        /// finds no timer left to stop.
        /// </summary>
        private void PollTimeOut(AsyncTimer firedBy)
        {
            DBG.d("_pollTimeOut()");
            if (_pollTimer != null)
            {
                _pollTimer.Stop();
                _pollTimer.Dispose();
                _pollTimer = null;
            }
            _parent.SendNextPoll();
        }

        /// <summary>
        /// A null response dispatches nothing. A 401 goes to OnUnauthorized only while the parent
        /// is Authorized; a 401 before authorization, and every other client error, reaches the
        /// message's own handler. The sent item must be a DorsaraMessageItem whose Message is an
        /// HTTPReq.
        /// </summary>
        protected override void OnHttpClientError(MessageItem lastSent, HTTPResp response)
        {
            DBG.d("OnHttpClientError");
            if (response != null)
            {
                HTTPReq req = (HTTPReq)lastSent.Message;
                String responseBody = response.getBody();
                int statusCode = response.StatusCode;
                if (statusCode == 401)
                {
                    if (_parent.Authorized)
                    {
                        OnUnauthorized();
                        return;
                    }
                }
                var dispatch = lastSent as DorsaraMessageItem;
                dispatch.Handler(responseBody, statusCode, req);
            }
        }

        protected override void OnHttpServerError(MessageItem lastSent, HTTPResp response)
        {
            DBG.d("OnHttpServerError");
            if (response != null)
            {
                HTTPReq req = (HTTPReq)lastSent.Message;
                String responseBody = response.getBody();
                int statusCode = response.StatusCode;
                var dispatch = lastSent as DorsaraMessageItem;
                dispatch.Handler(responseBody, statusCode, req);
            }

        }

        protected override void OnHttpOk(MessageItem lastSent, HTTPResp response) 
        {
            DBG.d("OnHttpOk");
            if (response != null)
            {
                HTTPReq req = (HTTPReq)lastSent.Message;
                String responseBody = response.getBody();
                int statusCode = response.StatusCode;

                // Logs the request URL and body of each successful exchange before handing the
                // reply on.
                DBG.i(string.Format("LastSent: {0}. {1}", req.Url, req.Body));
                var dispatch = lastSent as DorsaraMessageItem;
                dispatch.Handler(responseBody, statusCode, req);
            }
        }



        /// <summary>
        /// Stops and disposes the poll timer only on an explicit Dispose, then lets the base class
        /// release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_pollTimer != null)
                {
                    _pollTimer.Stop();
                    _pollTimer.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
