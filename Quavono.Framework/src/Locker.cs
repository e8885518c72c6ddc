using System.Threading;

namespace Quavono.Framework
{
    /// <summary>
    /// Helper which enters and leaves a Monitor on an object,
    /// giving up when the lock cannot be taken in time.
    /// </summary>
    public class Locker
    {
        private object FItem;
        private bool FLockTaken;

        public Locker(object item)
        {
            FItem = item;
        }

        public bool Enter()
        {
            FLockTaken = false;

            MonitorEx.TryEnter(FItem, 10000, ref FLockTaken);
            if (!FLockTaken)
            {
                throw new LockAcquisitionException("Timout expired prior to acquisition");
            }

            return FLockTaken;
        }

        public bool TryEnter(int timeout)
        {
            FLockTaken = false;

            MonitorEx.TryEnter(FItem, timeout, ref FLockTaken);
            return FLockTaken;
        }

        public void Exit()
        {
            if (FLockTaken)
            {
                Monitor.Exit(FItem);
                FLockTaken = false;
            }
        }
    }
}
