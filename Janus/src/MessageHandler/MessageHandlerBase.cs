using System;
using System.Collections.Generic;
using Janus.Timer;

namespace Janus.MessageHandler
{
  /// <summary>
  /// Request queue over a transport. One request is on the network at a time. Immediate requests are
  /// sent in any state, ahead of the queue; queued requests wait for OPERATIONAL. After a response
  /// the next one follows DELAY_BETWEEN_MESSAGES later, and an empty queue asks for the next poll.
  /// A request unanswered within its timeout is sent again while retries remain, else dropped.
  /// </summary>
  public abstract class MessageHandlerBase : IDisposable
  {
    protected static readonly Debug.Debug BASE_DBG = new Debug.Debug(typeof(MessageHandlerBase).FullName);

    public delegate void ConnectStateChangedEventHandler(int newState, int oldState);
    public event ConnectStateChangedEventHandler onConnectStateChanged;

    public const int DISCONNECTED = 0;
    public const int CONNECTED = 1;
    public const int OPERATIONAL = Int16.MaxValue;

    protected int PING_TIME_PERIOD = 0;
    protected int DELAY_BETWEEN_MESSAGES = 0;
    protected int CONNECTION_TIMEOUT = 5000;

    protected MessageItem _currentMessage;

    private readonly object _lock = new object();
    private readonly List<MessageItem> _immediate = new List<MessageItem>();
    private readonly List<MessageItem> _queue = new List<MessageItem>();
    private readonly AsyncTimer _queueTimer = new AsyncTimer("Queue");
    private readonly AsyncTimer _delayTimer = new AsyncTimer("Delay");
    private int _retriesLeft;
    private bool _delaying;
    private bool _initialized;
    private int _connectState = DISCONNECTED;

    public int ConnectState
    {
      get { return _connectState; }
    }

    public void Initialize()
    {
      _initialized = true;
      _queueTimer.Callback = queueTimedOut;
      _delayTimer.Callback = t => { lock (_lock) _delaying = false; SendNextMessage(); };
    }

    public void OpenComms()
    {
      if (_initialized) _connect();
    }

    public void CloseComms()
    {
      if (!_initialized) return;
      _disconnect();
      SetConnectState(DISCONNECTED);
    }

    protected abstract void _connect();
    protected abstract void _disconnect();
    protected abstract void SendToNetwork(MessageItem msg);

    protected void SetConnectState(int state)
    {
      int old = _connectState;
      _connectState = state;
      if (old != state && onConnectStateChanged != null)
        onConnectStateChanged(state, old);
    }

    protected virtual void OnConnected()
    {
      SetConnectState(OPERATIONAL);
      SendNextMessage();
    }

    protected void OnConnectionStatusChanged(bool isConnected)
    {
      if (isConnected)
      {
        SetConnectState(CONNECTED);
        OnConnected();
      }
      else
      {
        SetConnectState(DISCONNECTED);
      }
    }

    /// <summary>
    /// A SINGLE tag replaces a queued request with the same tag instead of adding another.
    /// </summary>
    public void AddMessage(MessageItem msg)
    {
      lock (_lock)
      {
        if (msg.TagBlock == BlockTagsType.SINGLE)
          _queue.RemoveAll(m => m.Tag == msg.Tag);
        msg.markAsQueued();
        _queue.Add(msg);
      }
      SendNextMessage();
    }

    public void SendImmediateMessage(MessageItem msg)
    {
      lock (_lock) _immediate.Add(msg);
      SendNextMessage();
    }

    /// <summary>
    /// Sends the next request unless one is on the network or the delay between requests runs.
    /// </summary>
    public void SendNextMessage()
    {
      MessageItem next = null;
      bool poll = false;
      lock (_lock)
      {
        if (_currentMessage != null || _delaying) return;
        if (_immediate.Count > 0)
        {
          next = _immediate[0];
          _immediate.RemoveAt(0);
        }
        else if (_connectState == OPERATIONAL && _queue.Count > 0)
        {
          next = _queue[0];
          _queue.RemoveAt(0);
        }
        else
        {
          poll = _queue.Count == 0;
        }
        if (next != null)
        {
          _currentMessage = next;
          _retriesLeft = next.Retries;
        }
      }
      if (next != null)
        SendToNetwork(next);
      else if (poll)
        SendNextPoll();
    }

    protected virtual void SendNextPoll()
    {
    }

    protected void StartQueueTimer(int timeout, int retries)
    {
      if (timeout > 0) _queueTimer.CreateTimer(timeout);
    }

    protected void NetworkResponseReceived()
    {
      _queueTimer.Stop();
      lock (_lock) _currentMessage = null;
    }

    /// <summary>
    /// Starts the pause before the next request; false when there is none.
    /// </summary>
    protected bool DelayNextMessage()
    {
      if (DELAY_BETWEEN_MESSAGES <= 0) return false;
      lock (_lock) _delaying = true;
      _delayTimer.CreateTimer(DELAY_BETWEEN_MESSAGES);
      return true;
    }

    private void queueTimedOut(AsyncTimer timer)
    {
      MessageItem msg;
      lock (_lock)
      {
        msg = _currentMessage;
        if (msg == null) return;
        if (_retriesLeft > 0)
        {
          _retriesLeft--;
        }
        else
        {
          _currentMessage = null;
          msg = null;
        }
      }
      if (msg != null)
      {
        BASE_DBG.w("Request " + msg.Tag + " timed out, sending again");
        SendToNetwork(msg);
      }
      else
      {
        BASE_DBG.w("Request timed out, dropped");
        SendNextMessage();
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        _queueTimer.Dispose();
        _delayTimer.Dispose();
      }
    }
  }
}
