/*
 * Runs a caller-supplied callback once, or repeatedly, after a delay in milliseconds, using a
 * Crestron CTimer. Start, CreateTimer and CreateTimerWithRepeat all go through TimerCreation,
 * which needs Callback to be set first. It creates the CTimer on first use and resets the same
 * instance on later calls, under a lock shared with Stop. Stop halts the CTimer but keeps it, so a
 * later start re-arms it. Dispose releases it.
 */
using System;
using Crestron.SimplSharp;
using Janus.Utils;
using Janus.Debug;

namespace Janus.Timer
{
    public class AsyncTimer : IDisposable
    {
        public long StartDelay
        {
            get
            {
                return _startDelay;
            }
        }

        public long Repeat
        {
            get
            {
                return _repeat;
            }
        }

        /// <summary>
        /// Invoked with this AsyncTimer as its argument, on the CTimer's thread.
        /// </summary>
        public TimerCallback Callback { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Set true when the timer is armed. Cleared at the start of every firing and by Stop.
        /// </summary>
        public bool Running
        {
            get
            {
                return _running;
            }
        }

        private readonly Janus.Debug.Debug DBG;
        private bool _disposed;
        private long _startDelay;
        private long _repeat;
        private bool _running;
        private CTimer _timer;
        /// <summary>
        /// Serialises creating or resetting the CTimer against Stop. The callback path does not
        /// take it.
        /// </summary>
        private Sync _timerLock = new Sync();

        private delegate void DebugCall(string msg);


        public AsyncTimer() : this(null)
        {

        }

        public AsyncTimer(string name)
        {
            DBG = new Janus.Debug.Debug(this, true);
            Name = name;
        }

        /// <summary>
        /// Passes false so the finalizer does not touch the managed CTimer.
        /// </summary>
        ~AsyncTimer()
        {
            Dispose(false);
        }

        /**
         * <summary>
         * Disposes of all resources associated with this timer object.
         * </summary>
        */
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing.
            if ( !_disposed )
            {
                if ( disposing && _timer != null )
                {
                    _timer.Dispose();
                    _timer = null;
                }

                _disposed = true;
            }
        }

        /**
         * <summary>Starts this timer.</summary>
         * <param name="time">Time in milliseconds for the timer to delay.</param>
        */
        public void Start(long time)
        {
            CreateTimer(time);
        }

        /**
         * <summary>
         * Starts this timer on a repeating cycle.
         * </summary>
         * <remarks>
         *  Cycle will begin after waiting the time specified in <paramref name="time">time</paramref>
         * </remarks>
         * <param name="time">Time in milliseconds for the timer to first activate.</param>
         * <param name="repeat">Time in milliseconds for the timer to repeat after first being called.</param>
        */
        public void CreateTimerWithRepeat(long time, long repeat)
        {
            TimerCreation(time, repeat);
        }

        public void CreateTimer(long time)
        {
            TimerCreation(time, 0);
        }

        public void Stop()
        {
            _myDebug(DBG.v, (Name??"") + ": Locking to stop timer");
            // Cleared before the lock is taken, so Running already reads false while Stop waits
            // for a concurrent create.
            _running = false;
            try
            {
                _timerLock.Lock();

                _myDebug(DBG.d, (Name??"") + ": Stopping timer");
                if (_timer != null)
                {

                    // The timer is only stopped, not disposed, so the next TimerCreation resets it
                    // instead of building a new one.
                    _timer.Stop();
                }
            }
            finally
            { 
                _timerLock.Unlock();
                _myDebug(DBG.v, (Name??"") + ": Unlocked timer for stop");
            }
        }

        private void TimerCallback(object state)
        {
            _running = false;
            if (this.Callback != null)
            {
                _myDebug(DBG.v, (Name??"") + ": Calling timer callback ");
                // Exceptions from the callback are logged and swallowed so they do not escape into
                // the timer's thread.
                try
                {
                    this.Callback(this);
                }
                catch (Exception e)
                {
                    Janus.Debug.Debug.LogException(e);
                    _myDebug(DBG.d, (Name??"") + ": Callback threw exception: " + e);
                }
            }
            else
            {
                _myDebug(DBG.v, (Name??"") + ": null callback - ending timer");
                // A callback that has become null by firing time stops the timer, ending any
                // repeat.
                Stop();
            }
        }

        private void TimerCreation(long time, long repeat) {

            // Without a callback the start request is dropped after an error log, and the delay
            // and repeat values stay unchanged.
            if(this.Callback == null)
            {
                _myDebug(DBG.e, (Name??"") + ": Callback is null. Can not start a timer with a null value in Callback.");
                return;
            }
            _startDelay = time;
            _repeat = repeat;
            // A repeat of 0 means a one-shot timer, so CreateTimerWithRepeat(1000, 0) acts like
            // Start(1000). CreateTimerWithRepeat(500, 2000) fires at 500 ms and then every 2000
            // ms.
            if(0==_repeat) {
                _myDebug(DBG.v, (Name??"") + ": Locking to create timer with delay of: "+time+"ms");
                try
                {
                    _timerLock.Lock();

                    // Running is set before the timer is armed, so a very short delay that fires
                    // at once clears it.
                    _running = true;
                    if(_timer==null) {
                        _myDebug(DBG.d, (Name??"") + ": Creating timer with delay of: "+time+"ms");
                        _timer=new CTimer(this.TimerCallback,time);
                    } else {
                        _myDebug(DBG.d, (Name??"") + ": Resetting timer to delay of: "+time+"ms");
                        _timer.Reset(time);
                    }
                }
                finally
                {
                	_timerLock.Unlock();
                    _myDebug(DBG.v, (Name??"") + ": Unlocked timer for create");
                }
            }
            else 
            {
                _myDebug(DBG.d, (Name??"") + ": Locking to create timer with delay of: "+time+"ms and repeating every "+repeat+"ms");
                try
                {
                    _timerLock.Lock();
                    _running = true;
                    if(_timer==null) {
                        _myDebug(DBG.d, (Name??"") + ": Creating timer with delay of: "+time+"ms and repeating every "+repeat+"ms");
                        _timer=new CTimer(this.TimerCallback,null,time,repeat);
                    } else
                    {
                        _myDebug(DBG.d, (Name??"") + ": Resetting timer to delay of: "+time+"ms and repeating every "+repeat+"ms");
                        _timer.Reset(time, repeat);
                    }
                }
                finally
                {
                	_timerLock.Unlock();
                    _myDebug(DBG.v, (Name??"") + ": Unlocked timer for create");
                }
            }
        }
        /// <summary>
        /// Takes the level method as a delegate, for example DBG.v or DBG.e, so each call site
        /// picks the log level.
        /// </summary>
        private void _myDebug(DebugCall debugCall, String msg)
        {
            debugCall(msg);
        }
    }
}
