/*
 * One feedback record: the reported time, the app ID and the token as a hex string.
 */
using System;

namespace Quavono.Framework.Mobile.Apple
{
	public class FeedbackItem
	{
		public DateTime Time;
		public string AppID;
		public string Token;
	}
}
