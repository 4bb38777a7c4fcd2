using System;
using Janus.Comms;
using Janus.Debug;
using Janus.Timer;
using Janus.Utils;

namespace Janus.Discovery
{
  /// <summary>
  /// Implementation of SDDP message discovery.
  /// 
  /// As defined in http://www.crestron.com.au/getmedia/19fa2223-ed1f-4b1b-99c6-15e98b070594/crestron_technical_bulletin
  /// </summary>
  public class SDDPDiscoverer : Discoverer<SDDPDevice>
  {
    protected static readonly Debug.Debug DBG = new Debug.Debug(typeof(Discoverer<SDDPDevice>).FullName);
    public const int DEFAULT_POLL_PERIOD = 600000;

    private static readonly char[] EOLCHARS = new char[] { '\r', '\n' }; 
    private bool _discoveryOn = false;
    /// <summary>
    /// Guards creation and teardown of _udp in StartDiscovery and StopDiscovery.
    /// </summary>
    private Locker _udpLocker = new Locker();
    private UDP _udp = null;
    private string[] _deviceTypes = new string[0];
    private int _typeIndex = 0;
    private AsyncTimer _pollingTimer = null;
    private int _pollPeriod = DEFAULT_POLL_PERIOD;

    public SDDPDiscoverer()
    {
    }
    public override void StartDiscovery()
    {
      // "*" asks for every type and also lets every valid device through the type filter in
      // _dataReceive.
      StartDiscovery(new string[] { "*" });
    }
    public virtual void StartDiscovery(params string[] deviceTypes)
    {
      DBG.v("StartDiscovery");
      using (_udpLocker.Acquire("UDP Discovery"))
      {
        // Lists count as the same only with equal entries in equal order, so {"a","b"} against
        // {"b","a"} restarts discovery.
        bool isSameTypes = (deviceTypes.Length == _deviceTypes.Length);
        for (int i = 0; i < deviceTypes.Length && isSameTypes; ++i)
        {
          isSameTypes = deviceTypes[i] == _deviceTypes[i];
        }
        // A running search for other types is torn down so the new list takes effect; the same
        // list while running leaves everything as it is.
        if (_udp != null && !isSameTypes)
        {
          StopDiscovery();
        }
        if (_udp == null)
        {
          DBG.i("Starting SDDP discovery");
          _deviceTypes = deviceTypes;
          _typeIndex = 0;
          _udp = new UDP();
          _udp.DataRX += _dataReceive;
          _udp.SocketStatusChange += _onConnectionChange;
          _udp.ConnectTo("239.255.255.250", 1902);
        }
      }
    }

    private void _onConnectionChange(Socket socket, Socket.J_SocketStatus status)
    {
      DBG.d("OnConnectionChange " + socket.GetHashCode() + " status: " + status);
      // The _discoveryOn check keeps a repeated CONNECTED status from sending an extra search and
      // starting a second timer.
      if (Socket.J_SocketStatus.CONNECTED == status && !_discoveryOn)
      {
        _discoveryOn = true;
        _search();
      }
      else if (Socket.J_SocketStatus.DISCONNECTED == status)
      {
        _discoveryOn = false;
        _stopPollingTimer();
      }
    }
    public bool DiscoveryOn
    {
      get
      {
        return _discoveryOn;
      }
    }
    public int PollingPeriod
    {
      get
      {
        return _pollPeriod;
      }
      set
      {
        // Zero or negative falls back to DEFAULT_POLL_PERIOD, 600000 ms or ten minutes.
        if (value <= 0)
        {
          _pollPeriod = DEFAULT_POLL_PERIOD;
        }
        else
        {
          _pollPeriod = value;
        }

        // restart the polling
        if (_discoveryOn)
        {
          _stopPollingTimer();
          _startPollingTimer();
        }
        else
        {
          DBG.v("Timeout changed to " + _pollPeriod + " but not currently discovering");
        }
      }
    }
    public override void StopDiscovery()
    {
      DBG.i("Stopping SDDP discovery");
      using (_udpLocker.Acquire("UDP Discovery"))
      {
        _stopPollingTimer();
        if (_udp != null)
        {
          _udp.Disconnect();
          _udp.DataRX -= _dataReceive;
          _udp.SocketStatusChange -= _onConnectionChange;
          _udp = null;
        }
      }
    }
    private void _search()
    {
      string search = "SEARCH " + _deviceTypes[_typeIndex] + " SDDP/1.0\r\nFrom: \"239.255.255.250:1902\"\r\nTran: \r\nTimeout: 30\r\n";
      DBG.d("Sending SEARCH: " + search);
      byte[] searchBytes = System.Text.Encoding.ASCII.GetBytes(search);
      _udp.SendData(searchBytes);
      // The pending timer is dropped before a fresh one starts, so searches triggered by the timer
      // and by a reconnect never stack.
      _stopPollingTimer();
      // Wraps to 0 after the last entry: with three types the index goes 0, 1, 2, 0; with one type
      // it stays 0.
      _typeIndex = _typeIndex >= _deviceTypes.Length - 1 ? 0 : _typeIndex + 1;
      _startPollingTimer();
    }
    private void _startPollingTimer()
    {
      DBG.v("Next SDDP discovery in " + _pollPeriod + "ms");
      _pollingTimer = new AsyncTimer("SDDPDiscoveryPollingTimer");
      _pollingTimer.Callback = _timerCalledBack;
      _pollingTimer.Start(_pollPeriod);
    }

    private void _stopPollingTimer()
    {
      if (_pollingTimer != null)
      {
        _pollingTimer.Stop();
      }
      _pollingTimer = null;
    }
    private void _timerCalledBack(AsyncTimer from)
    {
      DBG.d("Discovery timer callback " + from.GetHashCode());
      _search();
    }

    private void _dataReceive(Socket socket, byte[] theData)
    {
      var received = System.Text.Encoding.UTF8.GetString(theData, 0, theData.Length);

      // A header counts only at the very start of the datagram.
      bool notify = received.IndexOf("SDDP/1.0 200 OK\r\n") == 0 || received.IndexOf("NOTIFY ALIVE SDDP/1.0\r\n") == 0 || received.IndexOf("NOTIFY IDENTIFY SDDP/1.0\r\n") == 0;
      bool offline = received.IndexOf("NOTIFY OFFLINE SDDP/1.0\r\n") == 0;

      if (notify || offline)
      {
        DBG.d("DataReceive: " + received);
        var device = new SDDPDevice();
        var lines = received.Split(EOLCHARS);
        foreach (var line in lines)
        {
          // Splits on the first ": " only; colon > 0 also skips the empty entries left between CR
          // and LF and the status line, which has no ": ".
          var colon = line.IndexOf(": ");
          if (colon > 0)
          {
            var field = line.Substring(0, colon);
            var value = line.Substring(colon + 2);
            try
            {
              // Outer quotes are removed, then \" and \\ are unescaped, so "a\"b" becomes a"b.
              if (value.Length > 1 && value[0] == '"' && value[value.Length - 1] == '"')
              {
                value = value.Substring(1, value.Length - 2);
                value = value.Replace("\\\"", "\"");
                value = value.Replace("\\\\", "\\");
              }
              switch (field)
              {
                case "From":
                  colon = value.IndexOf(':');
                  if (colon < 0)
                  {
                    device.Ip = value;
                  }
                  else
                  {
                    // For a value host:port, only the part before the first colon is kept.
                    device.Ip = value.Substring(0, colon); // just IP, not the port
                  }
                  break;
                case "Host":
                  device.HostName = value;
                  break;
                case "Max-Age":
                  // If UInt32.Parse rejects the value it throws; the catch below logs this and
                  // parsing goes on with the next line.
                  device.MaxAge = UInt32.Parse(value);
                  break;
                case "Type":
                  device.ProductType = value;
                  break;
                case "Primary-Proxy":
                  device.PrimaryProxy = value;
                  break;
                case "Proxies":
                  device.Proxies = value;
                  break;
                case "Manufacturer":
                  device.Manufacturer = value;
                  break;
                case "Model":
                  device.Model = value;
                  break;
                case "Driver":
                  device.Driver = value;
                  break;
                case "Config-URL":
                  device.ConfigURL = value;
                  break;
                case "Tran":
                  break;
                default:
                  DBG.w("Unexpected field in SDDP message: " + field + ": " + value);
                  break;
              }
            }
            catch (Exception e)
            {
              DBG.w("Failed to parse SDDP line: " + line + ": " + e);
            }
          }
        }
        DBG.i("Found " + device);

        // filter out unwanted types
        bool found = false;
        if (!device.IsValid)
        {
          DBG.v("Invalid SDDP message");
        }
        else
        {
          // this should not be too inefficient, unlikely to be more than a couple of entries
          foreach (var type in _deviceTypes)
          {
            // A type matches as "*", by equality, or when ProductType contains the type followed
            // by ":", so "panel" matches "panel:touch".
            if (type == "*" || type == device.ProductType || device.ProductType.IndexOf(type + ":") >= 0)
            {
              found = true;
              break;
            }
          }
          if (!found)
          {
            DBG.v("Unwanted SDDP type: " + device.ProductType);
          }
        }

        if (found)
        {
          // Offline notices that pass the filter call RaiseOffline; the other accepted headers
          // call RaiseDiscovery.
          if (notify)
          {
            DBG.v("Found SDDP device: " + device);
            RaiseDiscovery(device);
          }
          else
          {
            DBG.v("SDDP device offline: " + device);
            RaiseOffline(device);
          }
        }
      }
    }
  }
}
