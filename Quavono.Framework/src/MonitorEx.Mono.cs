/*
 * Wraps Monitor entry so that every variant reports success through a ref flag; Enter blocks and
 * then always sets the flag to true.
 */
using System.Threading;

namespace Quavono.Framework
{
	public static class MonitorEx
	{	
		public static void Enter(object obj,ref bool lockTaken)
		{
			Monitor.Enter(obj);
			lockTaken=true;
		}
		
		public static void TryEnter(object obj,ref bool lockTaken)
		{
			lockTaken=Monitor.TryEnter(obj);
		}
		
		public static void TryEnter(object obj,int msTimeout,ref bool lockTaken)
		{
			lockTaken=Monitor.TryEnter(obj,msTimeout);
		}
	}
}
