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

        public AsyncLock()
        {
        }

        /// <summary>
        /// The check and the set are not atomic, so two waiters can both go in; calling this again
        /// while holding the lock waits for ever.
        /// </summary>
        public async Task<IDisposable> LockAsync()
        {
            while (_isLocked)
                await Task.Delay(250);

            _isLocked = true;

            // Disposing the result releases the lock; use it in a using block so an exception
            // still frees it.
            return new Releaser(this);
        }

        private void Release()
        {
            _isLocked = false;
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
