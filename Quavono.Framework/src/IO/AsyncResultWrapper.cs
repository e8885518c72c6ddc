using System.Threading;
using System;

namespace Quavono.Framework.IO
{
    /// <summary>
    /// AsyncResultWrapper is simple wrapper for IAsyncCallback methods.
    /// AsyncResultWrapper helps by providing a fixed result object that lives 
    /// for the entire lifetime of the classes that uses it.
    /// So that single implementation:
    /// 
    /// public void Read(AsyncCallback callback, object state) 
    /// {
    ///     FResult.SetResult(
    ///         FStream.BeginRead(FBuffer, 0, FBuffer.Length, callback, state));
    ///     
    /// }
    /// 
    /// public void Write(AsyncCallback callback, object state) 
    /// {
    ///     FResult.SetResult(
    ///         FStream.BeginWrite(FBuffer, 0, 10, callback, state));
    ///     
    /// }
    /// 
    /// 
    /// can be used instead of simply returning the IAsyncResult interface
    /// in the above methods.
    /// 
    /// </summary>
    public class AsyncResultWrapper : IAsyncResult
    {
        private IAsyncResult FResult;

        public AsyncResultWrapper()
        {            
        }

        public void SetResult(IAsyncResult result)
        {
            FResult = result;
        }


        public IAsyncResult AsyncResult
        {
            get { return FResult; }
        }


        public virtual object AsyncState
        {
            get { return FResult.AsyncState; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get { return FResult.AsyncWaitHandle; }
        }

        public bool CompletedSynchronously
        {
            get { return FResult.CompletedSynchronously; }
        }

        public bool IsCompleted
        {
            get { return FResult.IsCompleted; }
        }
    }
}
