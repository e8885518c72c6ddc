/*
 * A reusable holder for a callback and its state, kept in an object pool under a fixed index: Set
 * loads it, Execute calls the callback with the state, and Free clears both so the pooled object
 * keeps no references.
 */
using Quavono.Framework.Collections;

namespace Quavono.Framework.Threading
{
    /// <summary>
    /// A pooled callback with its state, run by an IO thread.
    /// </summary>
    public class BasicTask : IPoolableObject
    {
        private int FIndex;
        private WorkCallback FCallback;
        private object FState;

        public BasicTask(int index)
        {
            FIndex = index;
        }

        public int Index
        {
            get { return FIndex; }
        }

        public void Set(WorkCallback callback, object state)
        {
            FCallback = callback;
            FState = state;
        }

        public void Execute()
        {
            FCallback(FState);
        }

        public void Free()
        {
            FCallback = null;
            FState = null;
        }
    }
}
