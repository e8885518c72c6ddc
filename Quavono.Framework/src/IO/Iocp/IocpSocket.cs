/*
 * Wraps a native TCP stream socket handle and runs connect, disconnect, read and write operations
 * through the Begin/End pattern. The handle is registered with the completion port that WorkerPool
 * shares. Each Begin call takes an IocpSocketAsyncResult from a per-socket object pool, and the
 * matching End call returns it in a finally block, even when the operation fails. Close releases
 * the handle and disposes the pooled results, after which no Begin or End call may be made.
 */
using Quavono.Framework.Collections;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Quavono.Framework.Threading;
namespace Quavono.Framework.IO.Iocp
{
    public class IocpSocket
    {
        private volatile IntPtr FHandle;
        private volatile CompletionPort FCompletionPort;
        private IPEndPoint FLocalEndPoint;
        private IPEndPoint FRemoteEndPoint;
     
        private volatile ObjectPool<IocpSocketAsyncResult> FResults;
        private int FLock = 0;
        private CompletionRegister FCompletionRegister = new CompletionRegister();

        public IocpSocket(AddressFamily addressfamily)
        {
            // The shared port is fetched first so that CreateAsyncResult can hand it to each
            // pooled result.
            FCompletionPort = WorkerPool.GetCompletionPort();

            FHandle = Quavono.Framework.WinApi.WSA.WSASocket(
                addressfamily, SocketType.Stream, ProtocolType.Tcp, IntPtr.Zero, 0, 1);
            
            // A parameterless SocketException picks up the last Win32 error code.
            if (FHandle == WinApi.WAPI.INVALID_HANDLE_VALUE)
            {
                throw new SocketException();
            }

            // The pool is built only after FHandle is set, because its factory, CreateAsyncResult,
            // binds each result to the current handle and port.
            FResults = new ObjectPool<IocpSocketAsyncResult>(4, CreateAsyncResult);

            // associate with IO completion port
            FCompletionPort.Register(FHandle);
        }

        /// <summary>
        /// Adopts an already open socket handle together with its endpoints; the handle is not
        /// checked against INVALID_HANDLE_VALUE.
        /// </summary>
        public IocpSocket(IntPtr handle, IPEndPoint local, IPEndPoint remote)
        {
            FLocalEndPoint = local;
            FRemoteEndPoint = remote;

            FCompletionPort = WorkerPool.GetCompletionPort();
            FHandle = handle;

            FResults = new ObjectPool<IocpSocketAsyncResult>(4, CreateAsyncResult);

            // associate with IO completion port
            FCompletionPort.Register(FHandle);
        }

        private IocpSocketAsyncResult CreateAsyncResult(int index)
        {
            return new IocpSocketAsyncResult(index, FCompletionPort, FHandle); 
        }

        /// <summary>
        /// The finalizer only reports a socket that was never closed; it does not release the
        /// handle.
        /// </summary>
        ~IocpSocket()
        {
            if (FHandle != WinApi.WAPI.INVALID_HANDLE_VALUE)
            {
                Console.WriteLine("Socket not closed");
            }
        }


        /// <summary>
        /// The INVALID_HANDLE_VALUE check makes a second Close a no-op. The spin keeps trying to
        /// swap FLock from 0 to 1 before the pooled results are disposed; afterwards FResults is
        /// null.
        /// </summary>
        public void Close()
        {
            if (FHandle != WinApi.WAPI.INVALID_HANDLE_VALUE)
            {
                WinApi.WAPI.CloseHandle(FHandle);
                FHandle = WinApi.WAPI.INVALID_HANDLE_VALUE;

                // wait for all io completion tasks to finish.
                while (Interlocked.CompareExchange(ref FLock, 1, 0) != 0); 

                // clean up!
                IocpSocketAsyncResult[] results = FResults.GetAllObjects();
                for (int i = 0; i < results.Length; i++)
                {
                    results[i].Dispose();
                    results[i] = null;
                }
                FResults = null;

                // release lock!! not needed really, but assert.
                Interlocked.Exchange(ref FLock, 0); 
            }
        }


        private IocpSocketAsyncResult GetAsyncResult()
        {
            return FResults.AllocateObject();
        }


        public IAsyncResult BeginConnect(IPEndPoint endpoint, AsyncCallback callback, object state)
        {
            // The remote endpoint is recorded at the start, before the connect completes, and
            // stays set if the connect fails.
            FRemoteEndPoint = endpoint;
            IocpSocketAsyncResult result = GetAsyncResult();
            result.BeginConnect(endpoint, callback, state);
            return result;
        }

        public void EndConnect(IAsyncResult ar)
        {
            // ar must be an IocpSocketAsyncResult returned by a Begin call. Freeing it in finally
            // returns the slot to the pool even if EndConnect throws, and the other End methods
            // follow the same rule.
            IocpSocketAsyncResult result = (IocpSocketAsyncResult)ar;
            try
            {
                result.EndConnect();
            }
            finally
            {
                FResults.Free(result);
            }
        }


        public IAsyncResult BeginDisconnect(IPEndPoint endpoint, AsyncCallback callback, object state)
        {
            IocpSocketAsyncResult result = GetAsyncResult();
            result.BeginDisconnect(callback, state);
            return result;
        }

        public void EndDisconnect(IAsyncResult ar)
        {
            IocpSocketAsyncResult result = (IocpSocketAsyncResult)ar;
            try
            {
                result.EndDisconnect();
            }
            finally
            {
                FResults.Free(result);
            }
        }

        public IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            IocpSocketAsyncResult result = GetAsyncResult();
            // A plain byte range is wrapped as a one-element TransferBuffer array, so all three
            // overloads reach the same array-based call.
            result.BeginRead(new TransferBuffer[]{ new TransferBuffer(buffer, offset, count) }, callback, state);
            return result;
        }

        public IAsyncResult BeginRead(TransferBuffer buffer, AsyncCallback callback, object state)
        {
            IocpSocketAsyncResult result = GetAsyncResult();
            result.BeginRead(new TransferBuffer[] { buffer }, callback, state);
            return result;
        }

        public IAsyncResult BeginRead(TransferBuffer[] buffers, AsyncCallback callback, object state)
        {
            IocpSocketAsyncResult result = GetAsyncResult();
            result.BeginRead(buffers, callback, state);
            return result;
        }

        public int EndRead(IAsyncResult ar)
        {
            IocpSocketAsyncResult result = (IocpSocketAsyncResult)ar;
            try
            {
                return result.EndRead();
            }
            finally
            {
                FResults.Free(result);
            }
        }


        public IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            IocpSocketAsyncResult result = GetAsyncResult();
            result.BeginWrite(new TransferBuffer[]{ new TransferBuffer(buffer, offset, count) }, callback, state);
            return result;
        }

        public IAsyncResult BeginWrite(TransferBuffer buffer, AsyncCallback callback, object state)
        {
            IocpSocketAsyncResult result = GetAsyncResult();
            result.BeginWrite(new TransferBuffer[] { buffer }, callback, state);
            return result;
        }

        public IAsyncResult BeginWrite(TransferBuffer[] buffers, AsyncCallback callback, object state)
        {
            IocpSocketAsyncResult result = GetAsyncResult();
            result.BeginWrite(buffers, callback, state);
            return result;
        }

        public void EndWrite(IAsyncResult ar)
        {
            IocpSocketAsyncResult result = (IocpSocketAsyncResult)ar;
            try
            {
                result.EndWrite();
            }
            finally
            {
                FResults.Free(result);
            }
        }

        /// <summary>
        /// LocalEndPoint is known only for sockets built from an existing handle; the AddressFamily
        /// constructor leaves it null.
        /// </summary>
        public IPEndPoint LocalEndPoint
        {
            get { return FLocalEndPoint; }
        }

        public IPEndPoint RemoteEndPoint
        {
            get { return FRemoteEndPoint; }
        }
    }
}
