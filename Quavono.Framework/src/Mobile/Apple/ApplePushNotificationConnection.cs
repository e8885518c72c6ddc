/*
 * Holds one TLS connection to the Apple push gateway for one app, opened and authenticated in the
 * constructor. A pending read waits for the gateway to reply, and any completion of that read
 * marks the connection failed, disconnects it and reports it closed to the owning pool. Send
 * writes a notification asynchronously and counts it as outstanding. OnWrite completes the write,
 * calls the notification's success hook and tells the pool the connection is ready again. A failed
 * write instead marks the connection failed, reports it closed, calls the failure hook and
 * disconnects.
 */
using System;
using System.IO;
using System.Threading;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Galsavel.Framework;
using System.Configuration;
using System.Threading.Tasks;

namespace Quavono.Framework.Mobile.Apple
{
	public class ApplePushNotificationConnection
	{
		private ApplePushNotificationPool FOwningPool;
		private X509Certificate2 FCertificate;
		private string FAppID;
		private string FHost;
		private Socket FSocket;
		private volatile NetworkStream FNetworkStream;
		private volatile SslStream FSslStream;
		private volatile int FOutstandingMessages;
		private volatile bool FFailed;
		private volatile byte[] FErrorResponse=new byte[256];
		
		
		public ApplePushNotificationConnection(string appid,bool sandbox,ApplePushNotificationPool owningPool)
		{

			FCertificate=ApplePushCertificateManager.Current.GetCertificate(appid,sandbox);
			FOwningPool=owningPool;
			FAppID=appid;
			FHost=sandbox ? "gateway.sandbox.push.apple.com" : "gateway.push.apple.com";
			if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["ApplePushGatewayHost"]))
				FHost=ConfigurationManager.AppSettings["ApplePushGatewayHost"];
			
			
			
			FSocket=new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp);
			try
			{
				FSocket.Connect(FHost,2195);
				FNetworkStream=new NetworkStream(FSocket);
				FSslStream=new SslStream(FNetworkStream);
				
				X509Certificate2Collection collection=new X509Certificate2Collection();
				collection.Add(FCertificate);
				FSslStream.AuthenticateAsClient(FHost,collection,System.Security.Authentication.SslProtocols.Tls12,false);
			}
			catch
			{
				FSocket.Close();
				throw;
			}

			// Any completion of this read, whether with data or on close, is treated as failure in
			// OnResponseRead.
			// ReadAsync, since Mono's SslStream lets a pending BeginRead hold up every BeginWrite.
			FSslStream.ReadAsync(FErrorResponse,0,FErrorResponse.Length).ContinueWith(OnResponseRead);
		}
		
		
		private void Terminate()
		{
			try
			{
				// The disconnect is started asynchronously and any exception is ignored, because
				// the connection is already being abandoned.
				SocketAsyncEventArgs args=new SocketAsyncEventArgs();
				FSocket.DisconnectAsync(args);
			}
			catch
			{
			}
		}
		
		
		private void OnResponseRead(IAsyncResult ar)
		{
			try
			{
				// Set before the read's end, so the connection counts as failed even if the read threw.
				FFailed=true;
				((Task<int>)ar).Wait();
			}
			catch
			{
			}
			
			// A reply or a clean close ends the connection as a failed read does.
			Terminate();
			FOwningPool.ConnectionClosed(this);
		}
		
		
		public bool Send(ApplePushNotification notification)
		{
			try
			{
				// Counted before the write starts and decremented only in OnWrite after EndWrite
				// succeeds.
				Interlocked.Increment(ref FOutstandingMessages);
				
				byte[] buffer=notification.ToBytes();
				FSslStream.BeginWrite(buffer,0,buffer.Length,OnWrite,notification);
				return true;
			}
			catch (Exception e)
			{
				FFailed=true;
				Dev.Log(e);
				FOwningPool.ConnectionClosed(this);
				Terminate();
				return false;
			}
		}
		
		
		private void OnWrite(IAsyncResult ar)
		{
			try
			{
				FSslStream.EndWrite(ar);
				Interlocked.Decrement(ref FOutstandingMessages);
				
				ApplePushNotification notification=(ApplePushNotification)ar.AsyncState;
				notification.OnSuccess();
				
				FOwningPool.ConnectionReady(this);
			}
			catch (Exception e)
			{
				FFailed=true;
				Dev.Log(e);
				FOwningPool.ConnectionClosed(this);
				ApplePushNotification notification=(ApplePushNotification)ar.AsyncState;
				notification.OnFailure();
				Terminate();
			}
		}
		
		
		public string AppID
		{
			get { return FAppID; }
		}
		
		
		public int OutstandingMessages
		{
			get { return FOutstandingMessages; }
		}
		
		
		public bool Failed
		{
			get { return FFailed; }
		}
	}
}
