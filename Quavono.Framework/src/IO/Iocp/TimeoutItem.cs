/*
 * Runs the result's Timeout once after the delay through a one-shot Timer, unless Cancel comes
 * first.
 */
using System.Threading;

namespace Quavono.Framework.IO.Iocp
{
    /// <summary>
    /// Calls the result's Timeout once the time is up, unless cancelled first.
    /// </summary>
    public class TimeoutItem
    {
        private IIocpResult FResult;
        private Timer FTimer;
        private int FDone;

        internal TimeoutItem(IIocpResult result, int milliseconds)
        {
            FResult = result;
            FTimer = new Timer(Elapsed, null, milliseconds, System.Threading.Timeout.Infinite);
        }

        private void Elapsed(object state)
        {
            // The atomic swap lets only the first of Elapsed or Cancel act, so Timeout runs at
            // most once.
            if (Interlocked.Exchange(ref FDone, 1) == 0)
            {
                FResult.Timeout();
            }
        }

        public void Cancel()
        {
            Interlocked.Exchange(ref FDone, 1);
            FTimer.Dispose();
        }
    }
}
