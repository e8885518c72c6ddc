using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Quavono.Framework;
using Quavono.Framework.Mobile.Apple;
using Xunit;

namespace Tests.Apple
{
	/// <summary>
	/// Turns OnSuccess and OnFailure into events that a test can wait on with a timeout; each note
	/// is built for StandIn.AppID, the ID the client certificate is registered under.
	/// </summary>
	class Note : ApplePushNotification
	{
		public readonly ManualResetEventSlim Success=new ManualResetEventSlim(),Failure=new ManualResetEventSlim();
		public Note(string token,string message) : base(StandIn.AppID,token,message) { }
		protected override void OnSuccess() { Success.Set(); }
		protected override void OnFailure() { Failure.Set(); }
	}

	// Makes the certificates with stubs/ApplePush/make-certs.sh, runs the stand-in with mono on the
	// ports the code uses (tests/App.config points the host names at 127.0.0.1) and registers the
	// client certificate.
	public sealed class StandIn : IDisposable
	{
		public const string AppID="tests.apple";
		/// <summary>
		/// Each token is 64 hex digits, 32 bytes, the token length the format test expects in a
		/// frame; the feedback test expects them back in this order, paired with Times.
		/// </summary>
		public static readonly string[] Tokens={ new string('a',64),new string('0',62)+"1f" };
		public static readonly int[] Times={ 1500000000,1600000000 };
		/// <summary>
		/// A fresh folder per fixture, so separate runs never share feedback.txt; Dispose deletes
		/// it.
		/// </summary>
		readonly string FDir=Path.Combine(Path.GetTempPath(),"apple-"+Guid.NewGuid().ToString("N"));
		readonly List<string> FLines=new List<string>();
		Process FProcess;

		public StandIn()
		{
			string stub=Path.GetDirectoryName(typeof(StandIn).Assembly.Location);
			// Walks up from the test assembly's folder until the script turns up; if no parent has
			// it, GetDirectoryName gives null and Path.Combine throws.
			while (!File.Exists(Path.Combine(stub,"stubs/ApplePush/make-certs.sh")))
				stub=Path.GetDirectoryName(stub);
			stub=Path.Combine(stub,"stubs/ApplePush");
			Process script=Process.Start(new ProcessStartInfo("bash","make-certs.sh") { WorkingDirectory=stub,UseShellExecute=false });
			Assert.True(script.WaitForExit(60000) && script.ExitCode==0,"make-certs.sh failed");
			Directory.CreateDirectory(FDir);
			File.WriteAllLines(Path.Combine(FDir,"feedback.txt"),new[] { Tokens[0]+" "+Times[0],Tokens[1]+" "+Times[1] });
			// Waits while another run of these tests holds the ports.
			for (DateTime end=DateTime.Now.AddSeconds(90);FProcess==null;)
			{
				// Clearing the lines keeps a "cannot listen" from an earlier attempt from deciding
				// this one.
				lock (FLines) FLines.Clear();
				Process process=new Process { StartInfo=new ProcessStartInfo("mono",$"\"{typeof(ApplePush.Program).Assembly.Location}\" \"{stub}/certs/server.pfx\" applepush \"{FDir}/feedback.txt\"") { UseShellExecute=false,RedirectStandardOutput=true } };
				// A null Data ends the stream and adds nothing, but it still pulses so that
				// waiting threads recheck.
				process.OutputDataReceived+=(sender,e) => { lock (FLines) { if (e.Data!=null) FLines.Add(e.Data); Monitor.PulseAll(FLines); } };
				process.Start();
				process.BeginOutputReadLine();
				// The first wait gives up to 10 s for either outcome. The second, with 0 ms, only
				// checks the lines already received, so it is false when "cannot listen" came
				// first.
				if (WaitForLine(line => line.StartsWith("listening") || line.StartsWith("cannot listen"),10000) && WaitForLine(line => line.StartsWith("listening"),0))
					FProcess=process;
				else
				{
					// The process is killed so the next attempt can bind; once 90 s have passed
					// the Assert fails the fixture instead of retrying.
					if (!process.HasExited) process.Kill();
					Assert.True(DateTime.Now<end,"the stand-in could not listen on 2195/2196");
					Thread.Sleep(1000);
				}
			}
			ApplePushCertificateManager.Current.RegisterCertificate(File.ReadAllBytes(Path.Combine(stub,"certs/client.p12")),"applepush",AppID,true);
		}

		/// <summary>
		/// Returns the first matching line itself, or null after 10 s: the lambda stores each line
		/// it tests, and Any stops at the first match, so found ends up holding it.
		/// </summary>
		public string WaitForLine(Func<string,bool> match)
		{
			string found=null;
			return WaitForLine(line => match(found=line),10000) ? found : null;
		}

		/// <summary>
		/// Rechecks all lines each time it wakes, and Monitor.Wait releases the lock until a new
		/// line pulses it; the remaining time is recomputed every round, so the total wait stays
		/// within the deadline.
		/// </summary>
		bool WaitForLine(Func<string,bool> match,int milliseconds)
		{
			DateTime end=DateTime.Now.AddMilliseconds(milliseconds);
			lock (FLines)
			{
				while (!FLines.Any(match))
					if (DateTime.Now>=end || !Monitor.Wait(FLines,end-DateTime.Now))
						return false;
				return true;
			}
		}

		public void Dispose()
		{
			if (!FProcess.HasExited) FProcess.Kill();
			FProcess.WaitForExit(5000);
			Directory.Delete(FDir,true);
		}
	}

	/// <summary>
	/// xUnit creates one StandIn for all tests of this class and disposes it after them.
	/// </summary>
	public class ApplePushJobTests : IClassFixture<StandIn>
	{
		readonly StandIn FStandIn;
		public ApplePushJobTests(StandIn standIn) { FStandIn=standIn; }

		[Fact]
		public void SendReachesGatewayAndCallsOnSuccess()
		{
			ApplePushNotificationPool pool=new ApplePushNotificationPool(true);
			// The 300-character message is longer than the 255-byte payload allows, so it is cut,
			// as the last assertion checks.
			Note[] notes={ new Note(StandIn.Tokens[0],"hello \"there\""),new Note(StandIn.Tokens[1],new string('x',300)) };
			foreach (Note note in notes)
			{
				bool isnew;
				Assert.True(Send(pool.GetConnection(StandIn.AppID,out isnew),note));
				// Waits for OnSuccess before the next note is sent.
				Assert.True(note.Success.Wait(10000));
			}
			string first=FStandIn.WaitForLine(line => line.StartsWith("gateway: token "+StandIn.Tokens[0]));
			// The quotes in the message come out escaped, and the three-argument note gets badge 0
			// and sound "default".
			Assert.EndsWith("payload {\"aps\": { \"alert\" : \"hello \\\"there\\\"\", \"badge\" : 0, \"sound\" : \"default\"} }",first);
			string second=FStandIn.WaitForLine(line => line.StartsWith("gateway: token "+StandIn.Tokens[1]));
			// The 8 skips "payload "; the cut payload is exactly 255 UTF-8 bytes.
			Assert.Equal(255,Encoding.UTF8.GetByteCount(second.Substring(second.IndexOf("payload ")+8)));
		}

		[Fact]
		public void SendOnFailedConnectionCallsOnFailure()
		{
			bool isnew;
			// A pool of its own, so the broken connection is never handed to another test.
			ApplePushNotificationConnection connection=new ApplePushNotificationPool(true).GetConnection(StandIn.AppID,out isnew);
			// A token that is not 32 bytes long breaks the frame, and the gateway drops the connection.
			Send(connection,new Note("abcd","broken"));
			// Failed is set before the disconnect ends, and until then a note can still be written: waits for both.
			Socket socket=(Socket)ApplePushFormatTests.Get(connection,"FSocket");
			// Polls for up to 100 × 50 ms = 5 s until Failed is set and the socket has closed.
			for (int i=0;i<100 && (!connection.Failed || socket.Connected);i++)
				Thread.Sleep(50);
			Assert.True(connection.Failed && !socket.Connected);
			Note note=new Note(StandIn.Tokens[0],"too late");
			Send(connection,note);
			Assert.True(note.Failure.Wait(10000));
			Assert.False(note.Success.IsSet);
		}

		static bool Send(ApplePushNotificationConnection connection,Note note)
		{
			// Running Send on a task lets a blocking Send fail the test after 10 s instead of
			// hanging it.
			Task<bool> send=Task.Run(() => connection.Send(note));
			Assert.True(send.Wait(10000),"Send blocked");
			return send.Result;
		}

		[Fact]
		public void FeedbackClientQueuesListedTokensAndTimes()
		{
			LockFreeQueue<FeedbackItem> queue=new AppleFeedbackClient().FeedbackQueue;
			List<FeedbackItem> items=new List<FeedbackItem>();
			// Polls the queue for up to 200 × 50 ms = 10 s until both items of feedback.txt
			// arrive.
			for (int i=0;i<200 && items.Count<2;i++)
			{
				FeedbackItem item=queue.Dequeue();
				if (item!=null) items.Add(item); else Thread.Sleep(50);
			}
			Assert.Equal(StandIn.Tokens,items.Select(item => item.Token));
			Assert.Equal(StandIn.Times.Select(t => new DateTime(1970,1,1).AddSeconds(t)),items.Select(item => item.Time));
			Assert.All(items,item => Assert.Equal(StandIn.AppID,item.AppID));
		}
	}

	public class ApplePushFormatTests
	{
		[Theory]
		[InlineData(5)]
		[InlineData(300)]
		public void ToBytesWritesFrameAndCutsMessageToPayloadLimit(int messageLength)
		{
			string token="000102030405060708090a0b0c0d0e0f101112131415161718191a1b1c1d1e1f";
			byte[] frame=new ApplePushNotification("app",token,new string('m',messageLength),3,"bell").ToBytes();
			// Frame layout: command byte 0, a big-endian length of 32, the token bytes, a
			// big-endian payload length at bytes 35–36, then the payload from 37.
			Assert.Equal(new byte[] { 0,0,32 },frame.Take(3));
			Assert.Equal(Enumerable.Range(0,32).Select(i => (byte)i),frame.Skip(3).Take(32));
			int length=frame[35]<<8|frame[36];
			Assert.Equal(frame.Length-37,length);
			Func<int,string> json=count => "{\"aps\": { \"alert\" : \""+new string('m',count)+"\", \"badge\" : 3, \"sound\" : \"bell\"} }";
			// The JSON around an empty message is 56 characters, so 300 m's are cut to 255 − 56 =
			// 199, while 5 stay whole.
			Assert.Equal(json(Math.Min(messageLength,255-json(0).Length)),Encoding.UTF8.GetString(frame,37,length));
		}

		[Fact]
		public void FeedbackRecordsParseAcrossReads()
		{
			// GetUninitializedObject runs no constructor, so no connection opens; only the fields
			// ParseData reads are set.
			AppleFeedbackClient client=(AppleFeedbackClient)FormatterServices.GetUninitializedObject(typeof(AppleFeedbackClient));
			AppleFeedbackConnection connection=(AppleFeedbackConnection)FormatterServices.GetUninitializedObject(typeof(AppleFeedbackConnection));
			Set(client,"FFeedbackQueue",new LockFreeQueue<FeedbackItem>());
			Set(connection,"FClient",client);
			Set(connection,"FAppID","app");
			Set(connection,"FReferenceDate",new DateTime(1970,1,1));
			Set(connection,"FResponse",new byte[4096]);
			// Two records: 1 second with token 0..31, then 2 seconds with token 32..63.
			byte[] data=new byte[76];
			for (int r=0;r<2;r++)
			{
				data[r*38+3]=(byte)(r+1);
				data[r*38+5]=32;
				for (int i=0;i<32;i++) data[r*38+6+i]=(byte)(r*32+i);
			}
			// The second record is split inside its token, then the whole buffer is consumed.
			Feed(connection,data,0,50);
			FeedbackItem first=client.FeedbackQueue.Dequeue();
			Assert.True(client.FeedbackQueue.IsEmpty);
			Feed(connection,data,50,26);
			FeedbackItem[] items={ first,client.FeedbackQueue.Dequeue() };
			Assert.Equal(new[] { 1.0,2.0 },items.Select(item => (item.Time-new DateTime(1970,1,1)).TotalSeconds));
			Assert.Equal(string.Concat(Enumerable.Range(32,32).Select(i => i.ToString("x2"))),items[1].Token);
			Assert.Equal(0,Get(connection,"FResponseOffset"));
			Assert.Equal(0,Get(connection,"FResponseLength"));

			// A full buffer that ends in the first six bytes of a record: they move to its start.
			List<byte> full=new List<byte>(Record(56));
			for (int r=1;r<107;r++) full.AddRange(Record(32));
			byte[] last=Record(32);
			full.AddRange(last.Take(6));
			Feed(connection,full.ToArray(),0,4096);
			int count=0;
			while (client.FeedbackQueue.Dequeue()!=null) count++;
			Assert.Equal(107,count);
			// Only the partial header remains, moved to the buffer's start.
			Assert.Equal(6,Get(connection,"FResponseLength"));
			Feed(connection,last,6,32);
			Assert.NotNull(client.FeedbackQueue.Dequeue());
		}

		static byte[] Record(int tokenLength)
		{
			byte[] record=new byte[6+tokenLength];
			record[5]=(byte)tokenLength;
			return record;
		}

		/// <summary>
		/// Acts as one socket read: appends count bytes after FResponseLength, then calls the
		/// private ParseData.
		/// </summary>
		static void Feed(AppleFeedbackConnection connection,byte[] data,int offset,int count)
		{
			int length=(int)Get(connection,"FResponseLength");
			Buffer.BlockCopy(data,offset,(byte[])Get(connection,"FResponse"),length,count);
			Set(connection,"FResponseLength",length+count);
			typeof(AppleFeedbackConnection).GetMethod("ParseData",BindingFlags.NonPublic|BindingFlags.Instance).Invoke(connection,null);
		}

		/// <summary>
		/// Looks only at fields declared on the object's own type, as private fields of base
		/// classes are not found this way.
		/// </summary>
		internal static object Get(object target,string field)
		{
			return target.GetType().GetField(field,BindingFlags.NonPublic|BindingFlags.Instance).GetValue(target);
		}

		static void Set(object target,string field,object value)
		{
			target.GetType().GetField(field,BindingFlags.NonPublic|BindingFlags.Instance).SetValue(target,value);
		}
	}
}
