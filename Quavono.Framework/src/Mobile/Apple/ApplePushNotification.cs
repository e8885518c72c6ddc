/*
 * Builds one notification in Apple's binary push format and exposes the success and failure hooks
 * that the sending connection calls. ToBytes writes command 0, a two-byte token length of 32, the
 * token decoded from hex, a big-endian two-byte payload length, and then a JSON aps payload with
 * alert, badge and sound.
 */
using System.Net;
using Galsavel.Framework;

namespace Quavono.Framework.Mobile.Apple
{
	public class ApplePushNotification
	{
		private string FAppID;
		private string FMessage;
		private string FToken;
		private int FBadge;
		private string FSound="default";
		
		
		public ApplePushNotification(string appid,string token,string message)
		{
			FAppID=appid;
			FToken=token;
			FMessage=message;
		}
		
		
		public ApplePushNotification(string appid,string token,string message,int badge)
		{
			FAppID=appid;
			FToken=token;
			FMessage=message;
			FBadge=badge;
		}
		
		
		public ApplePushNotification(string appid,string token,string message,int badge,string sound)
		{
			FAppID=appid;
			FToken=token;
			FMessage=message;
			FBadge=badge;
			FSound=sound;
		}
		
		
		public ApplePushNotification(string appid,string token,string message,string sound)
		{
			FAppID=appid;
			FToken=token;
			FMessage=message;
			FSound=sound;
		}
		

		public byte[] ToBytes()
		{
			ByteBuilder buffer=new ByteBuilder();
			
			buffer.Append((byte)0);
			buffer.Append((byte)0);
			buffer.Append((byte)32);
			buffer.AppendRaw(FToken.ToBytesFromHex());
			
			string json="{\"aps\": { \"alert\" : \""+JsonString(FMessage)+"\", \"badge\" : "+FBadge+", \"sound\" : \""+JsonString(FSound)+"\"} }";
			
			byte[] jsonBytes=System.Text.Encoding.UTF8.GetBytes(json);
			// If the payload is over 255 bytes, the message loses as many characters as the
			// payload has excess bytes; for example, 270 bytes removes 15 characters, and FMessage
			// keeps the shortened text.
			if (jsonBytes.Length>255)
			{
				FMessage=FMessage.Substring(0,FMessage.Length-(jsonBytes.Length-255));
				json="{\"aps\": { \"alert\" : \""+JsonString(FMessage)+"\", \"badge\" : "+FBadge+", \"sound\" : \""+JsonString(FSound)+"\"} }";
				jsonBytes=System.Text.Encoding.UTF8.GetBytes(json);
			}
			
			Dev.Log(json);
			
			buffer.Append(IPAddress.HostToNetworkOrder((short)jsonBytes.Length));
			buffer.AppendRaw(jsonBytes);
			
			return buffer.ToArray();
		}
		
		
		private static string JsonString(string value)
		{
			return global::System.Web.HttpUtility.JavaScriptStringEncode(value);
		}
	
		
		public string AppID
		{
			get { return FAppID; }
		}
		
		
		/// <summary>
		/// Called by the connection after a write completes; subclasses can override it to react.
		/// </summary>
		protected internal virtual void OnSuccess()
		{
		}
		
		
		protected internal virtual void OnFailure()
		{
		}
	}
}
