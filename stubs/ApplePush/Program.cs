/*
 * Stands in for Apple's binary push gateway (port 2195) and feedback service (port 2196) on
 * loopback, over TLS 1.2 with the server certificate that make-certs.sh makes; both require a
 * client certificate. The gateway reads frames (command 0, big-endian token length, token, big-endian
 * payload length, JSON payload) and logs each token (hex) and payload; it drops the connection
 * with a reset on any other command, a token length other than 32 or a payload over 256 bytes. The feedback service
 * answers each connection with one record (big-endian Int32 seconds since 1970, big-endian token
 * length, token) per line "token-hex [seconds]" of the file it is given, then closes.
 * Usage: mono ApplePush.exe server.pfx password feedback-file [gateway-port] [feedback-port]
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace ApplePush
{
	public static class Program
	{
		private static X509Certificate2 FCertificate;
		private static string FFeedbackFile;

		public static int Main(string[] args)
		{
			if (args.Length<3)
			{
				Console.WriteLine("Usage: ApplePush.exe server.pfx password feedback-file [gateway-port] [feedback-port]");
				return 1;
			}
			FCertificate=new X509Certificate2(args[0],args[1]);
			FFeedbackFile=args[2];
			TcpListener gateway=new TcpListener(IPAddress.Loopback,args.Length>3 ? int.Parse(args[3]) : 2195);
			TcpListener feedback=new TcpListener(IPAddress.Loopback,args.Length>4 ? int.Parse(args[4]) : 2196);
			try
			{
				gateway.Start();
				feedback.Start();
			}
			catch (SocketException e)
			{
				Console.WriteLine("cannot listen: "+e.Message);
				return 2;
			}
			Console.WriteLine("listening: gateway {0}, feedback {1}",gateway.LocalEndpoint,feedback.LocalEndpoint);
			Thread thread=new Thread(() => Accept(gateway,ServeGateway));
			thread.IsBackground=true;
			thread.Start();
			Accept(feedback,ServeFeedback);
			return 0;
		}

		private static void Accept(TcpListener listener,Action<TcpClient,SslStream> serve)
		{
			while (true)
			{
				TcpClient client=listener.AcceptTcpClient();
				Thread thread=new Thread(() => Serve(client,serve));
				thread.IsBackground=true;
				thread.Start();
			}
		}

		private static void Serve(TcpClient client,Action<TcpClient,SslStream> serve)
		{
			try
			{
				using (client)
				using (SslStream ssl=new SslStream(client.GetStream(),false,(sender,certificate,chain,errors) => certificate!=null))
				{
					ssl.AuthenticateAsServer(FCertificate,true,SslProtocols.Tls12,false);
					Console.WriteLine("{0} client {1}",serve.Method.Name,ssl.RemoteCertificate.Subject);
					serve(client,ssl);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("{0} ended: {1}",serve.Method.Name,e.Message);
			}
		}

		private static void ServeGateway(TcpClient client,SslStream ssl)
		{
			int command;
			while ((command=ssl.ReadByte())>=0)
			{
				int tokenLength=command==0 ? ReadLength(ssl) : 0;
				byte[] token=tokenLength==32 ? ReadExactly(ssl,tokenLength) : null;
				int payloadLength=token!=null ? ReadLength(ssl) : 0;
				if (token==null || payloadLength>256)
				{
					// Like the gateway, drops the connection (with a reset) on a frame it refuses.
					Console.WriteLine("gateway: refused frame (command {0}, token length {1}, payload length {2}), dropping the connection",command,tokenLength,payloadLength);
					client.LingerState=new LingerOption(true,0);
					return;
				}
				byte[] payload=ReadExactly(ssl,payloadLength);
				Console.WriteLine("gateway: token {0} payload {1}",BitConverter.ToString(token).Replace("-","").ToLowerInvariant(),Encoding.UTF8.GetString(payload));
			}
		}

		private static int ReadLength(SslStream ssl)
		{
			byte[] length=ReadExactly(ssl,2);
			return length[0]<<8|length[1];
		}

		private static byte[] ReadExactly(SslStream ssl,int length)
		{
			byte[] data=new byte[length];
			int offset=0;
			while (offset<length)
			{
				int read=ssl.Read(data,offset,length-offset);
				if (read==0)
				{
					throw new EndOfStreamException("connection closed inside a frame");
				}
				offset+=read;
			}
			return data;
		}

		private static void ServeFeedback(TcpClient client,SslStream ssl)
		{
			foreach (string line in File.ReadAllLines(FFeedbackFile))
			{
				string[] fields=line.Split(new[] { ' ','\t' },StringSplitOptions.RemoveEmptyEntries);
				if (fields.Length==0)
				{
					continue;
				}
				byte[] token=new byte[fields[0].Length/2];
				for (int i=0;i<token.Length;i++)
				{
					token[i]=Convert.ToByte(fields[0].Substring(i*2,2),16);
				}
				int seconds=fields.Length>1 ? int.Parse(fields[1]) : (int)(DateTime.UtcNow-new DateTime(1970,1,1)).TotalSeconds;
				byte[] record=new byte[6+token.Length];
				record[0]=(byte)(seconds>>24);
				record[1]=(byte)(seconds>>16);
				record[2]=(byte)(seconds>>8);
				record[3]=(byte)seconds;
				record[4]=(byte)(token.Length>>8);
				record[5]=(byte)token.Length;
				Buffer.BlockCopy(token,0,record,6,token.Length);
				ssl.Write(record,0,record.Length);
				Console.WriteLine("feedback: token {0} time {1}",fields[0].ToLowerInvariant(),seconds);
			}
			ssl.Flush();
		}
	}
}
