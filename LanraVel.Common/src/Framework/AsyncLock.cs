using LanraVel.Common.Framework.Manager;
using System;
using System.Threading.Tasks;

namespace LanraVel.Common.Framework
{
    /// <summary>
    /// Single shared lock that is polled every 250 ms and is not reentrant.
    /// </summary>
    public sealed class AsyncLock : SingletonBase<AsyncLock>, ISingletonManageable
    {
        private bool _isLocked;
        private readonly object _sync = new object();

        public AsyncLock()
        {
        }

        /// <summary>
        /// The check and the set are atomic, so only one waiter goes in at a time; calling this again
        /// while holding the lock waits for ever.
        /// </summary>
        public async Task<IDisposable> LockAsync()
        {
            while (true)
            {
                lock (_sync)
                {
                    if (!_isLocked)
                    {
                        _isLocked = true;
                        break;
                    }
                }
                await Task.Delay(250);
            }

            // Disposing the result releases the lock; use it in a using block so an exception
            // still frees it.
            return new Releaser(this);
        }

        private void Release()
        {
            lock (_sync)
            {
                _isLocked = false;
            }
        }

        private sealed class Releaser : IDisposable
        {
            private readonly AsyncLock m_toRelease;

            internal Releaser(AsyncLock toRelease)
            {
                m_toRelease = toRelease;
            }

            public void Dispose()
            {
                m_toRelease.Release();
            }
        }
    }
}
