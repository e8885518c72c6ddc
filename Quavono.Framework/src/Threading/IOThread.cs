/*
 * Starts a named thread on construction that calls WorkerPool.ProcessIO with this instance in a
 * loop, logging any exception and looping again, so one failing call does not end the thread;
 * the loop ends when the application domain unloads.
 */
using System;
using System.Threading;
using Galsavel.Framework;


namespace Quavono.Framework.Threading
{
	public class IOThread
	{
		private string FID;
		private Thread FThread;
		private volatile bool FTerminated;
		
		
		public IOThread(string id)
		{
			FID=id;
			FThread=new Thread(Execute);
			FThread.Name=id;
			FThread.IsBackground=true; // only the domain's unload ends the loop, so the process must not wait for it
			AppDomain.CurrentDomain.DomainUnload+=delegate { FTerminated=true; };
			FThread.Start();
		}
		
		
		private void Execute()
		{
			while (!FTerminated)
			{
				try
				{
					WorkerPool.ProcessIO(this);
				}
				catch (Exception e)
				{
					Dev.Log(e);
				}
			}
		}
		
		
		public string Name
		{
			get { return FID; }
		}
	}
}
