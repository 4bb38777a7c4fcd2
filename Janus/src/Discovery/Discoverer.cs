using Janus.Debug;
using Janus.Utils;

namespace Janus.Discovery
{
	/// <summary>
	/// Base for device discovery; subclasses find devices of type T and report them through
	/// RaiseDiscovery and RaiseOffline.
	/// </summary>
	public abstract class Discoverer<T>
	{
		public delegate void DiscoveredEventHandler(Discoverer<T> discoverer, T theDevice);

		protected static readonly Janus.Debug.Debug DBG = new Janus.Debug.Debug(typeof(Discoverer<T>).FullName);

		/// <summary>
		/// One lock guards both events, so adding to one waits on adding to the other.
		/// </summary>
		private Sync DiscoveredEventHandlerLock = new Sync();

		public Discoverer()
		{
		}

		public abstract void StartDiscovery();

		public abstract void StopDiscovery();

		/// <summary>
		/// Internal DeviceDiscovered event handler
		/// </summary>
		private event DiscoveredEventHandler _deviceDiscovered;

		/// <summary>
		/// Synchronized access to DeviceDiscovered event handler
		/// </summary>
		public event DiscoveredEventHandler DeviceDiscovered
		{
			add
			{
				try
				{
					DiscoveredEventHandlerLock.Lock();
					_deviceDiscovered += value;
				}
				finally
				{
					DiscoveredEventHandlerLock.Unlock();
				}
			}
			remove
			{
				try
				{
					DiscoveredEventHandlerLock.Lock();
					_deviceDiscovered -= value;
				}
				finally
				{
					DiscoveredEventHandlerLock.Unlock();
				}
			}
		}

		/// <summary>
		/// Fires the DeviceDiscovered event
		/// </summary>
		/// <param name="found">Discovered device</param>
		protected void RaiseDiscovery(T found)
		{
			DBG.d("RaiseDiscovery");

			if (_deviceDiscovered != null)
			{
				DBG.v("RaiseDiscovery1");
				_deviceDiscovered(this, found);
			}
		}

		/// <summary>
		/// Internal DeviceOffline event handler
		/// </summary>
		private event DiscoveredEventHandler _deviceOffline;

		/// <summary>
		/// Synchronized access to DeviceOffline event handler
		/// </summary>
		public event DiscoveredEventHandler DeviceOffline
		{
			add
			{
				try
				{
					DiscoveredEventHandlerLock.Lock();
					_deviceOffline += value;
				}
				finally
				{
					DiscoveredEventHandlerLock.Unlock();
				}
			}
			remove
			{
				try
				{
					DiscoveredEventHandlerLock.Lock();
					_deviceOffline -= value;
				}
				finally
				{
					DiscoveredEventHandlerLock.Unlock();
				}
			}
		}

		/// <summary>
		/// Fires the DeviceOffline event
		/// </summary>
		/// <param name="offline">Lost device</param>
		protected void RaiseOffline(T offline)
		{
			DBG.d("RaiseOffline");

			if (_deviceOffline != null)
			{
				DBG.v("RaiseOffline1");
				_deviceOffline(this, offline);
			}
		}
	}
}
