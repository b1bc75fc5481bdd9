using System;
using System.Threading;

namespace SymeDor
{
    // A lock on one object, held until the using block ends; it gives up with a
    // TimeoutException rather than wait for ever.
    public struct TimedLock : IDisposable
    {
        private object target;

        public static TimedLock Lock(object o)
        {
            if (!Monitor.TryEnter(o, TimeSpan.FromSeconds(10)))
            {
                throw new TimeoutException("Timed out waiting for a lock.");
            }
            TimedLock tl = new TimedLock();
            tl.target = o;
            return tl;
        }

        public void Dispose()
        {
            Monitor.Exit(target);
        }
    }
}
