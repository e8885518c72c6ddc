/*
 * Polls the Apple feedback service for one app on a background thread. Each cycle connects over
 * TLS with the app's client certificate, reads until the server closes the connection, and passes
 * each decoded record to the client as a FeedbackItem. It then waits a minute and reconnects,
 * which it also does after any error. Records are parsed out of a 4096-byte buffer that keeps a
 * partial record between reads.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Galsavel.Framework;
using System.Configuration;

namespace Quavono.Framework.Mobile.Apple
{
	public class AppleFeedbackConnection
	{
		private X509Certificate2 FCertificate;
		private AppleFeedbackClient FClient;
		private string FAppID;
		private string FHost;
		private Socket FSocket;
		private DateTime FReferenceDate=new DateTime(1970,1,1);
		private volatile NetworkStream FNetworkStream;
		private volatile SslStream FSslStream;
		private volatile int FResponseOffset;
		private volatile int FResponseLength;
		private volatile byte[] FResponse=new byte[4096];
		private Thread FThread;
		
		
		public AppleFeedbackConnection(string appid,bool sandbox,AppleFeedbackClient client)
		{
			Dev.Log("AppleFeedbackConnection",appid,sandbox);
			FCertificate=ApplePushCertificateManager.Current.GetCertificate(appid,sandbox);
			FClient=client;
			FAppID=appid;
			FHost=sandbox ? "feedback.sandbox.push.apple.com" : "feedback.push.apple.com";
			if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["AppleFeedbackHost"]))
				FHost=ConfigurationManager.AppSettings["AppleFeedbackHost"];
			
			FThread=new Thread(Execute);
			FThread.IsBackground=true;
			FThread.Start();
		}


		public void Execute()
		{
			while (true)
			{			
				try
				{
					FSocket=new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp);
					FSocket.Connect(FHost,2196);
					FNetworkStream=new NetworkStream(FSocket);
					FSslStream=new SslStream(FNetworkStream);
					
					X509Certificate2Collection collection=new X509Certificate2Collection();
					collection.Add(FCertificate);
					FSslStream.AuthenticateAsClient(FHost,collection,System.Security.Authentication.SslProtocols.Tls12,false);
					
					FResponseOffset=FResponseLength=0;
					while (true)
					{
						// Appends to whatever bytes are still buffered after the last parse.
						int read=FSslStream.Read(FResponse,FResponseLength,FResponse.Length-FResponseLength);
						if (read==0)
						{
							break;
						}

						FResponseLength+=read;
						ParseData();
					}
	
					FSslStream.Close();
					FSocket.DisconnectAsync(new SocketAsyncEventArgs());
				}
				catch (Exception e)
				{
					Dev.Log(e);
				}
				finally
				{
					if (FSocket!=null)
						FSocket.Close();
				}
				
				
				// Waits a minute before reconnecting, whether the cycle ended normally or with an
				// error.
				Thread.Sleep(60000);
			}
		}
		
		
		private void ParseData()
		{
			// Each record is a 4-byte big-endian count of seconds since 1970, a 2-byte big-endian
			// token length, and then the token bytes.
			while (FResponseOffset+6<FResponseLength)
			{
				int feedbackTime=IPAddress.NetworkToHostOrder(BitConverter.ToInt32(FResponse,FResponseOffset));	FResponseOffset+=4;
				// BitConverter reads in machine order, so the network-order fields are swapped
				// back; for example, the bytes 00 20 yield a token length of 32.
				int tokenLength=IPAddress.NetworkToHostOrder(BitConverter.ToInt16(FResponse,FResponseOffset)); FResponseOffset+=2;
				byte[] token=new byte[tokenLength];
			
				if (FResponseLength-FResponseOffset>=tokenLength)
				{
					Buffer.BlockCopy(FResponse,FResponseOffset,token,0,tokenLength);
					FResponseOffset+=tokenLength;
					
					FClient.Feedback(new FeedbackItem
					                 {
					                 	Time=FReferenceDate.AddSeconds(feedbackTime),
					                 	AppID=FAppID,
					                 	Token=ByteArrayExtensions.ToHexString(token)
					                 });
				}
				else
				{
					// When the token is incomplete, the code steps back over the 6-byte header and
					// moves the partial record to the start of the buffer, so the next read
					// appends to it.
					FResponseOffset-=6;
					if (FResponseOffset>0)
					{
						Buffer.BlockCopy(FResponse,FResponseOffset,FResponse,0,FResponseLength-FResponseOffset);
						FResponseLength-=FResponseOffset;
						FResponseOffset=0;
					}
					
					break;
				}
			}
			
			// What is left, at most a record's first bytes, moves to the start of the buffer, so the
			// next read has room for the rest.
			if (FResponseOffset>0)
			{
				Buffer.BlockCopy(FResponse,FResponseOffset,FResponse,0,FResponseLength-FResponseOffset);
				FResponseLength-=FResponseOffset;
				FResponseOffset=0;
			}
		}
		
		
		public string AppID
		{
			get { return FAppID; }
		}
	}
}
