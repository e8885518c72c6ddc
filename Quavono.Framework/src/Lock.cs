/*
 * A Monitor-based lock with a ten-second limit: Enter throws LockAcquisitionException if it cannot
 * take the monitor in time. The instance Enter returns this, so using (x.Enter()) releases the
 * lock through Dispose; Locked runs a function inside that pattern and returns its result.
 */
using System;
using System.Threading;

namespace Quavono.Framework
{
	public class Lock : IDisposable
	{
		
		public Lock Enter()
		{
			bool lockTaken=false;
			MonitorEx.TryEnter(this,10000,ref lockTaken);
		
			if (!lockTaken)
			{
				throw new LockAcquisitionException("Timout expired prior to acquisition");
			}
			
			return this;
		}
		
		public static void Enter(object item)
		{
			bool lockTaken=false;
			MonitorEx.TryEnter(item,10000,ref lockTaken);
		
			if (!lockTaken)
			{
				throw new LockAcquisitionException("Timout expired prior to acquisition");
			}
		}
		
		public void Exit()
		{
			Monitor.Exit(this);
		}
		
		public static void Exit(object item)
		{	
			Monitor.Exit(item);
		}
		
		public void Dispose()
		{
			Monitor.Exit(this);
		}
		
		
		public T Locked<T>(Func<T> locked)
		{
			T ret;
			using (Enter())
			{
				ret=locked();
			}
			
			return ret;
		}
	}
}
