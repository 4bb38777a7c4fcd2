/*
 * Sync wraps a Crestron CCriticalSection with explicit Lock and Unlock calls. Locker builds on it
 * so the lock can be held for a using block: Acquire enters the lock and returns the Locker, and
 * Dispose leaves it.
 */
using System;
using Crestron.SimplSharp;

namespace Janus.Utils
{

    public class Sync : IDisposable
    {
        private CCriticalSection _lock = new CCriticalSection();
        private bool _disposed;

        public void Lock()
        {
            _lock.Enter();
        }

        public void Unlock()
        {
            _lock.Leave();
        }

        ~Sync()
        {
            Dispose(false);
        }
        /// <summary>
        /// Releases the critical section on an explicit Dispose; a finalizer call only sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                    _lock.Dispose();
                _disposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Each Acquire must be paired with exactly one Dispose; disposing a Locker only leaves the
    /// lock and never disposes the inner Sync.
    /// </summary>
    public class Locker : IDisposable
    {
        private Sync _sync = new Sync();

        public Locker()
        {
        }

        public IDisposable Acquire()
        {
            return Acquire(null);
        }

        public IDisposable Acquire(string label)
        {
            // Blocks until the critical section is entered; the label is not passed to the lock.
            _sync.Lock();

            return this;
        }

        public void Dispose()
        {
            _sync.Unlock();
        }
    }
}
