/*
 * Speaks HTTP/1.1 over the base socket client and matches each parsed response to pending
 * callbacks in the order the requests were queued. Request methods push an HttpRequestItem onto
 * FCallbacks and then write the bytes. The base read loop hands received bytes to Read, which
 * appends them to FBuffer and advances a state machine through HttpState: the header, then a
 * Content-Length body or a chunked body with optional trailers. When a response is complete,
 * ExecuteCallback dequeues the oldest item and runs its callback on the worker pool with an
 * HttpClientResponse.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Quavono.Framework.Threading;
using Galsavel.Framework;

namespace Quavono.Framework
{
	public class HttpClient : AsyncClient
	{
		/// <summary>
		/// Number of valid bytes at the start of FBuffer; anything past it is stale.
		/// </summary>
		int FIndex;
		HttpState FState;
		HttpHeaders FHeaders;
		/// <summary>
		/// Bytes still expected for the current chunk, including its trailing CRLF.
		/// </summary>
		int FChunkRemaining;
		byte[] FBody;
		/// <summary>
		/// Number of body bytes kept in FBody, not counting chunk CRLFs.
		/// </summary>
		int FBodyIndex;
		volatile LockFreeQueue<HttpRequestItem> FCallbacks = new LockFreeQueue<HttpRequestItem>(); // requests enqueue, the read side dequeues
		/// <summary>
		/// Accumulates received bytes across reads and is grown by CopyToBuffer; it is a separate
		/// array from the base class's receive buffer.
		/// </summary>
		byte[] FBuffer = new byte[10240];
		string FStatus = "";
		/// <summary>
		/// Incremented for each completed response; Read compares it with a saved copy to see
		/// whether a response finished during the call.
		/// </summary>
		int FCompleted;

		public HttpClient(IPEndPoint endpoint)
			: base(endpoint, ClientMode.ReadWrite)
		{
			System.Threading.Thread.MemoryBarrier();
		}

		protected override void Connected()
		{
			Console.WriteLine("Connect");
		}

		/// <summary>
		/// One pending request; Head marks a response that carries no body whatever its headers
		/// say.
		/// </summary>
		class HttpRequestItem
		{
			public HttpCallback Callback;
			public HttpClientRequest Request;
			public bool Head;
		}

		/// <summary>
		/// Always takes the oldest pending item, so responses must arrive in request order; the
		/// callback runs on the worker pool instead of the thread running Read.
		/// </summary>
		private void ExecuteCallback(string response, HttpHeaders headers, byte[] data)
		{
			FLastResponse = DateTime.Now;
			FOutstandingRequests--;
			FCompleted++;
			WorkerPool.QueueTask(PerformCallback, new object[] {
				FCallbacks.Dequeue(),
				new HttpClientResponse(response, headers, data) });
		}

		private void PerformCallback(object state)
		{
			System.Threading.Thread.MemoryBarrier();
			object[] args = (object[])state;
			HttpRequestItem item = (HttpRequestItem)args[0];
			item.Callback(this, item.Request, (HttpClientResponse)args[1]);
		}

		enum HttpState
		{
			Header,
			Body,
			ChunkedBody,
			ChunkedEndHeaderCheck,
			ChunkedEndHeader
		}

		/// <summary>
		/// Returns the offset just past the first CRLFCRLF within FIndex, which is the header
		/// length: for bytes "A\r\n\r\n" it returns 5. It returns -1 while the blank line has not
		/// arrived.
		/// </summary>
		private int IndexOfHeaderEnd()
		{
			for (int x = 3; x < FIndex; x++)
			{
				if (FBuffer[x - 3] == '\r' &&
					FBuffer[x - 2] == '\n' &&
					FBuffer[x - 1] == '\r' &&
					FBuffer[x] == '\n')
					return x + 1;
			}

			return -1;
		}

		/// <summary>
		/// Returns the offset just past the first CRLF found from offset on, or -1; when the buffer
		/// starts with "\r\n", IndexOfLineEnd(0) is 2.
		/// </summary>
		private int IndexOfLineEnd(int offset)
		{
			for (int x = offset + 1; x < FIndex; x++)
			{
				if (FBuffer[x - 1] == '\r' && FBuffer[x] == '\n')
					return x + 1;
			}
			return -1;
		}

		/// <summary>
		/// Copies one whole chunk with its CRLF, growing FBody by doubling or more. FBodyIndex then
		/// advances past the data only, so the next chunk overwrites the CRLF.
		/// </summary>
		private void CopyToBody(int offset, int length)
		{
			if (FBodyIndex + length > FBody.Length)
			{
				int newLength = FBody.Length * 2;
				if (newLength < FBodyIndex + length)
					newLength = FBodyIndex + length;
				byte[] temp = new byte[newLength];
				Buffer.BlockCopy(FBody, 0, temp, 0, FBodyIndex);
				FBody = temp;
			}
			Buffer.BlockCopy(FBuffer, offset, FBody, FBodyIndex, length);
			FBodyIndex += length - 2;
		}

		/// <summary>
		/// Drops the first used bytes by sliding the rest to the front; consuming everything just
		/// empties the buffer.
		/// </summary>
		private void ResetBuffer(int used)
		{
			if (used < FIndex)
			{
				Buffer.BlockCopy(FBuffer, used, FBuffer, 0, FIndex - used);
				FIndex -= used;
			}
			else
			{
				FIndex = 0;
			}
		}

		/// <summary>
		/// Appends to FBuffer, doubling its size or more when the new bytes would not fit; an empty
		/// array leaves it unchanged.
		/// </summary>
		private void CopyToBuffer(byte[] data)
		{
			if (FIndex + data.Length > FBuffer.Length)
			{
				int length = FBuffer.Length * 2;
				if (length < FIndex + data.Length)
					length = FIndex + data.Length;
				byte[] temp = new byte[length];
				Buffer.BlockCopy(FBuffer, 0, temp, 0, FIndex);
				FBuffer = temp;
			}
			Buffer.BlockCopy(data, 0, FBuffer, FIndex, data.Length);
			FIndex += data.Length;
		}

		/// <summary>
		/// Parses as much as the buffered bytes allow and leaves incomplete input in FBuffer for
		/// the next call; any exception, including a bad length or chunk size, is logged.
		/// </summary>
		protected override void Read(byte[] data)
		{
			try
			{
				System.Threading.Thread.MemoryBarrier();
				int completed = FCompleted;
				CopyToBuffer(data);

				if (FState == HttpState.Header)
				{
					int headerEnd = IndexOfHeaderEnd();
					if (headerEnd >= 0)
					{
						// The first line is the status line; the rest goes to HttpHeaders.
						string response = Encoding.ASCII.GetString(FBuffer, 0, headerEnd);
						int headerSplit = response.IndexOf("\r\n");
						FStatus = response.Substring(0, headerSplit);
						FHeaders = new HttpHeaders(response.Substring(headerSplit + 2));
						ResetBuffer(headerEnd);

						if (FHeaders.ContentLength < 0)
							throw new FormatException("Invalid Content-Length: " + FHeaders.ContentLength);

						// A reply to HEAD has no body even when it announces one, so the oldest
						// pending item decides.
						bool head = FCallbacks.Peek().Head;
						if (FHeaders.TransferEncoding == "chunked" && !head)
						{
							FBody = new byte[10240];
							FBodyIndex = 0;
							FChunkRemaining = 0;
							FState = HttpState.ChunkedBody;
						}
						else if (FHeaders.ContentLength == 0 || head)
						{
							ExecuteCallback(FStatus, FHeaders, new byte[0]);

							/* reset */
							FStatus = null;
							FHeaders = null;
						}
						else
						{
							FState = HttpState.Body;
						}
					}
				}

				if (FState == HttpState.ChunkedBody)
				{
					int offset = 0;
					// Loops while the buffer holds more than the rest of the current chunk, so a
					// chunk is copied only once it and its CRLF are fully present, with the next
					// size line begun.
					while (FChunkRemaining < FIndex - offset)
					{
						if (FChunkRemaining > 0)
						{
							CopyToBody(offset, FChunkRemaining);
							offset += FChunkRemaining;
						}
						int end = IndexOfLineEnd(offset);
						if (end < 0)
						{
							/* the chunk size line is still incomplete */
							FChunkRemaining = 0;
							break;
						}
						// The size line is hex without its CRLF: "1a\r\n" gives 26, which becomes
						// 28 once the data's CRLF is added below, and the bound keeps that
						// addition from overflowing.
						FChunkRemaining = Int32.Parse(Encoding.ASCII.GetString(FBuffer, offset, end - offset - 2), System.Globalization.NumberStyles.HexNumber);
						if (FChunkRemaining < 0 || FChunkRemaining > Int32.MaxValue - 2)
							throw new FormatException("Invalid chunk size: " + FChunkRemaining);
						offset = end;

						if (FChunkRemaining == 0)
						{
							// A zero size ends the body; trailers or the final blank line follow.
							FState = HttpState.ChunkedEndHeaderCheck;
							ResetBuffer(offset);
							break;
						}

						FChunkRemaining += 2;
					}
					if (FState == HttpState.ChunkedBody)
						ResetBuffer(offset);
				}
				else if (FState == HttpState.Body)
				{
					// Waits until the whole Content-Length body is buffered; any extra bytes stay
					// for the next response.
					if (FIndex >= FHeaders.ContentLength)
					{
						byte[] body = new byte[FHeaders.ContentLength];
						Buffer.BlockCopy(FBuffer, 0, body, 0, FHeaders.ContentLength);
						ResetBuffer(FHeaders.ContentLength);
						ExecuteCallback(FStatus, FHeaders, body);

						/* reset */
						FStatus = null;
						FHeaders = null;

						FState = HttpState.Header;
					}
				}

				if (FState == HttpState.ChunkedEndHeaderCheck)
				{
					if (FIndex >= 2)
					{
						// A buffer that starts with a bare CRLF has no trailer fields, so the
						// response completes here; otherwise ChunkedEndHeader parses the trailers.
						if (IndexOfLineEnd(0) == 2)
						{
							ResetBuffer(2);
							byte[] body = new byte[FBodyIndex];
							Buffer.BlockCopy(FBody, 0, body, 0, FBodyIndex);
							ExecuteCallback(FStatus, FHeaders, body);
							
							/* reset */
							FBody = null;
							FBodyIndex = 0;
							FStatus = null;
							FHeaders = null;
							FState = HttpState.Header;
						}
						else
						{
							FState = HttpState.ChunkedEndHeader;
						}
					}
				}

				if (FState == HttpState.ChunkedEndHeader)
				{
					int headerEnd = IndexOfHeaderEnd();
					if (headerEnd >= 0)
					{
						string response = Encoding.ASCII.GetString(FBuffer, 0, headerEnd);
						// Trailer fields are merged into the response headers before delivery.
						FHeaders.Append(response);
						byte[] body = new byte[FBodyIndex];
						Buffer.BlockCopy(FBody, 0, body, 0, FBodyIndex);
						ExecuteCallback(FStatus, FHeaders, body);
						ResetBuffer(headerEnd);

						/* reset */
						FBody = null;
						FBodyIndex = 0;
						FStatus = null;
						FHeaders = null;
						FState = HttpState.Header;
					}
				}
				/* the next response may already be in the buffer */
				if (FCompleted != completed && FIndex > 0)
					Read(new byte[0]);
				System.Threading.Thread.MemoryBarrier();
			}
			catch (System.Exception x)
			{
				Dev.Log(x);
			}
		}

		public HttpClientRequest CreateRequest(string host, string url)
		{
			return new HttpClientRequest(this, host, url);
		}

		/// <summary>
		/// Counts the request and queues its item before writing, so the item is in place before
		/// any reply to these bytes is read.
		/// </summary>
		public void ExecuteRequest(HttpClientRequest request, HttpCallback callback)
		{
			FOutstandingRequests++;
			FLastRequest = DateTime.Now;
			FCallbacks.Enqueue(new HttpRequestItem()
			{
				Request = request,
				Callback = callback,
				Head = request.Method == "HEAD"
			});

			Enqueue(request.ToByteArray());
		}

		public void Get(string url, HttpHeaders headers, HttpCallback callback)
		{
			// The item carries no Request, so the callback receives null for it; the built request
			// is echoed to the console with a trailing "#".
			FCallbacks.Enqueue(new HttpRequestItem() { Callback = callback });
			ByteBuilder builder = new ByteBuilder();
			builder.AppendRaw(Encoding.ASCII.GetBytes("GET " + url + " HTTP/1.1\r\n"));
			builder.AppendRaw(headers.ToByteArray());
			byte[] result = builder.ToArray(false);
			Console.WriteLine(Encoding.ASCII.GetString(result) + "#");
			Enqueue(result);
		}

		public void Head(string url, HttpHeaders headers, HttpCallback callback)
		{
			FCallbacks.Enqueue(new HttpRequestItem() { Callback = callback, Head = true });
			ByteBuilder builder = new ByteBuilder();
			builder.AppendRaw(Encoding.ASCII.GetBytes("HEAD " + url + " HTTP/1.1\r\n"));
			builder.AppendRaw(headers.ToByteArray());
			byte[] result = builder.ToArray(false);
			Console.WriteLine(Encoding.ASCII.GetString(result) + "#");
			Enqueue(result);
		}

		/// <summary>
		/// Body bytes follow the headers unchanged; the string overloads encode the body with the
		/// headers' charset.
		/// </summary>
		public void Post(string url, HttpHeaders headers, byte[] data, HttpCallback callback)
		{
			FCallbacks.Enqueue(new HttpRequestItem() { Callback = callback });
			ByteBuilder builder = new ByteBuilder();
			builder.AppendRaw(Encoding.ASCII.GetBytes("POST " + url + " HTTP/1.1\r\n"));
			builder.AppendRaw(headers.ToByteArray());
			builder.AppendRaw(data);
			byte[] result = builder.ToArray(false);
			Console.WriteLine(Encoding.ASCII.GetString(result) + "#");
			Enqueue(result);
		}

		public void Post(string url, HttpHeaders headers, string data, HttpCallback callback)
		{
			FCallbacks.Enqueue(new HttpRequestItem() { Callback = callback });
			ByteBuilder builder = new ByteBuilder();
			builder.AppendRaw(Encoding.ASCII.GetBytes("POST " + url + " HTTP/1.1\r\n"));
			builder.AppendRaw(headers.ToByteArray());
			builder.AppendRaw(headers.CharsetEncoding.GetBytes(data));
			byte[] result = builder.ToArray(false);
			Console.WriteLine(Encoding.ASCII.GetString(result) + "#");
			Enqueue(result);
		}

		public void Put(string url, HttpHeaders headers, byte[] data, HttpCallback callback)
		{
			FCallbacks.Enqueue(new HttpRequestItem() { Callback = callback });
			ByteBuilder builder = new ByteBuilder();
			builder.AppendRaw(Encoding.ASCII.GetBytes("PUT " + url + " HTTP/1.1\r\n"));
			builder.AppendRaw(headers.ToByteArray());
			builder.AppendRaw(data);
			byte[] result = builder.ToArray(false);
			Console.WriteLine(Encoding.ASCII.GetString(result) + "#");
			Enqueue(result);
		}

		public void Put(string url, HttpHeaders headers, string data, HttpCallback callback)
		{
			FCallbacks.Enqueue(new HttpRequestItem() { Callback = callback });
			ByteBuilder builder = new ByteBuilder();
			builder.AppendRaw(Encoding.ASCII.GetBytes("PUT " + url + " HTTP/1.1\r\n"));
			builder.AppendRaw(headers.ToByteArray());
			builder.AppendRaw(headers.CharsetEncoding.GetBytes(data));
			byte[] result = builder.ToArray(false);
			Console.WriteLine(Encoding.ASCII.GetString(result) + "#");
			Enqueue(result);
		}

		DateTime FLastRequest;
		DateTime FLastResponse;
		/// <summary>
		/// Raised by ExecuteRequest and lowered by ExecuteCallback; PrintLasts shows it with both
		/// timestamps.
		/// </summary>
		int FOutstandingRequests;
		public System.Threading.Timer Timer;

		public void PrintLasts()
		{
			Console.WriteLine("LastRequest:  " +FLastRequest);
			Console.WriteLine("LastResponse: " + FLastResponse);
			Console.WriteLine("Outstanding:  " + FOutstandingRequests);
			Console.WriteLine("----------------------------------------");
		}
	}
}
