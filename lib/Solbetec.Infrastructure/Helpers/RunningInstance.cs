using System;
using System.Threading;

namespace Solbetec.Helpers
{
    /// <summary>
    /// Holds a named system mutex for as long as the instance lives, so that only one process with the
    /// same identifier runs at a time. The timeout is in milliseconds.
    /// </summary>
    public class RunningInstance : IDisposable
    {
        private Mutex mutex;

        /// <exception cref="TimeoutException">Another instance holds the mutex for longer than the timeout.</exception>
        public RunningInstance(int timeout, Guid identifier)
        {
            mutex = new Mutex(false, "Global\\" + identifier.ToString("B"));
            bool acquired;
            try
            {
                acquired = mutex.WaitOne(timeout);
            }
            catch (AbandonedMutexException)
            {
                // The previous owner ended without releasing it: the mutex is now ours.
                acquired = true;
            }

            if (!acquired)
            {
                mutex.Dispose();
                mutex = null;
                throw new TimeoutException("Another instance of the application is running.");
            }
        }

        public void Dispose()
        {
            if (mutex != null)
            {
                mutex.ReleaseMutex();
                mutex.Dispose();
                mutex = null;
            }
        }
    }
}
