// Stand-in for Crestron's SIMPL# CTimer and CCriticalSection: hands on to System.Threading (Timer, Monitor).
using System;
using System.Threading;

namespace Crestron.SimplSharp
{
    public class CTimer : IDisposable
    {
        private readonly Timer _timer;

        /// <summary>
        /// This stub takes System.Threading.TimerCallback, where Crestron's CTimer takes its own
        /// CTimerCallbackFunction delegate; both pass one object.
        /// </summary>
        public CTimer(TimerCallback callback, long dueTime) : this(callback, null, dueTime, Timeout.Infinite) { }

        public CTimer(TimerCallback callback, object userObject, long dueTime, long repeatPeriod)
        {
            _timer = new Timer(callback, userObject, dueTime, repeatPeriod);
        }

        public void Reset(long dueTime) { _timer.Change(dueTime, Timeout.Infinite); }

        public void Reset(long dueTime, long repeatPeriod) { _timer.Change(dueTime, repeatPeriod); }

        public void Stop() { _timer.Change(Timeout.Infinite, Timeout.Infinite); }

        public void Dispose() { _timer.Dispose(); }
    }

    public class CCriticalSection
    {
        public void Enter() { Monitor.Enter(this); }

        public void Leave() { Monitor.Exit(this); }

        public void Dispose() { } // a Monitor holds nothing to release
    }
}
