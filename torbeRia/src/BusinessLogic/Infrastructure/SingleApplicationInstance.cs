using System;
using System.Threading;

namespace torbeRia.BusinessLogic.Infrastructure
{
    class SingleApplicationInstance : IDisposable
    {
        private const string MUTEX_NAME = "{mileVioMutex84043}";
        /// <summary>
        /// This is created once per process on first use of the type, unowned: the constructor's
        /// WaitOne takes it, once, so Dispose's one release frees it.
        /// </summary>
        private static Mutex GuardMutex = new Mutex(initiallyOwned: false, name: MUTEX_NAME);
        private bool createdNew = false;
        private bool disposed = false;

        public SingleApplicationInstance()
        {
            // A zero timeout returns at once, and the result is false while another process holds
            // the mutex.
            createdNew = GuardMutex.WaitOne(TimeSpan.Zero, exitContext: true);
        }

        public bool IsSingleInstance
        {
            get { return createdNew; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Only an owning instance releases, and only once. The finalizer path releases
                // nothing.
                if (disposing && createdNew && GuardMutex != null)
                {
                    GuardMutex.ReleaseMutex();
                    GuardMutex.Dispose();
                    createdNew = false;
                }

                disposed = true;
            }
        }

        ~SingleApplicationInstance()
        {
            Dispose(false);
        }
    }
}
