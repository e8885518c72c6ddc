/*
 * Keeps one IOCP socket connected to an endpoint and drives an asynchronous read loop over it for
 * subclasses. The constructor starts connecting at once. OnConnect retries against the same
 * endpoint after each failure. On success it queues OnConnected on the worker pool, which calls
 * the subclass's Connected and, in Read mode, starts reading. Each completed read is copied into a
 * new array of exactly the received length and passed to Read before the next read is issued, and
 * a zero-byte read closes the socket and reconnects. Enqueue writes a packet straight to the
 * socket.
 */
using System;
using System.Net;
using System.Net.Sockets;

using Quavono.Framework.IO.Iocp;
using Quavono.Framework.Threading;
using Galsavel.Framework;

namespace Quavono.Framework
{
	public abstract class AsyncClient
	{
		IPEndPoint FEndPoint;
		IocpSocket FSocket;
		volatile LockFreeQueue<byte[]> FPackets;
		ClientMode FMode;

		/// <summary>
		/// Receive buffer, allocated only in Read mode; its length caps how many bytes one read can
		/// return, 10240 by default.
		/// </summary>
		byte[] FBuffer;
		/// <summary>
		/// Delegates created once, so every BeginRead and BeginWrite reuses them instead of
		/// converting the method group again.
		/// </summary>
		AsyncCallback FOnReadEnd;
		AsyncCallback FOnWriteEnd;

		protected abstract void Connected();

		public AsyncClient(IPEndPoint endpoint, ClientMode mode) :
			this(endpoint, mode, 1024 * 10)
		{
		}

		public AsyncClient(IPEndPoint endpoint) :
			this(endpoint, ClientMode.Write, 1024 * 10)
		{
		}

		Lock FLock = new Lock();

		public AsyncClient(IPEndPoint endpoint, ClientMode mode, int bufferSize)
		{
			using (FLock.Enter()) {
				FOnReadEnd = OnReadEnd;
				FOnWriteEnd = OnWriteEnd;

				FMode = mode;
				if ((FMode & ClientMode.Read) == ClientMode.Read)
					FBuffer = new byte[bufferSize];

				FEndPoint = endpoint;
				FSocket = new IocpSocket(FEndPoint.AddressFamily);
				FSocket.BeginConnect(FEndPoint, OnConnect, null);

				FPackets = new LockFreeQueue<byte[]>();
			}
		}

		public void Pause()
		{
			using (FLock.Enter()) {
				FSocket.Close();
			}
		}

		/// <summary>
		/// Starts a fresh connection to the given endpoint on a new socket; OnReadEnd pairs this
		/// with Pause to reconnect to the current endpoint.
		/// </summary>
		public void Resume(IPEndPoint endpoint)
		{
			using (FLock.Enter()) {
				FEndPoint = endpoint;
				FSocket = new IocpSocket(FEndPoint.AddressFamily);
				FSocket.BeginConnect(FEndPoint, OnConnect, null);
			}
		}

		void OnConnect(IAsyncResult ar)
		{
			try
			{
				using (FLock.Enter()) {
					FSocket.EndConnect(ar);
				}
				WorkerPool.QueueTask(OnConnected);
			}
			catch (Exception x)
			{
				Dev.Log(x);
				try
				{
					using (FLock.Enter()) {
						FSocket.BeginConnect(FEndPoint, OnConnect, null);
					}
				}
				catch (Exception y)
				{
					Dev.Log(y);
				}
			}
		}

		void OnConnected(object state)
		{
			Connected();

			if ((FMode & ClientMode.Read) == ClientMode.Read)
				BeginRead();
		}

		void BeginRead()
		{
			try
			{
				FSocket.BeginRead(FBuffer, 0, FBuffer.Length, FOnReadEnd, null);
			}
			catch (Exception x)
			{
				Dev.Log(x);
			}
		}

		protected virtual void Read(byte[] data)
		{
		}

		void OnReadEnd(IAsyncResult ar)
		{
			try
			{
				int read = FSocket.EndRead(ar);
				if (read > 0)
				{
					byte[] data = new byte[read];
					// The copy holds only this read's bytes, so FBuffer can be handed to the next
					// BeginRead while Read keeps its data.
					Buffer.BlockCopy(FBuffer, 0, data, 0, read);
					Read(data);
					BeginRead();
				}
				else
				{
					// the peer closed the connection: close this socket and connect again
					Pause();
					Resume(FEndPoint);
				}
			}
			catch (Exception x)
			{
				Dev.Log(x);
			}
		}

		void OnWriteEnd(IAsyncResult ar)
		{
			try
			{
				FSocket.EndWrite(ar);
			}
			catch (Exception x)
			{
				Dev.Log(x);
			}
		}

		public void Enqueue(byte[] packet)
		{
			FSocket.BeginWrite(packet, 0, packet.Length, FOnWriteEnd, null);
		}
	}
}
