/*
 * Holds an async callback together with its state object so both can travel as one value.
 */
using System;

namespace Quavono.Framework.IO
{
	public class AsyncPassOn
	{
		public AsyncCallback Callback;
		public object State;
		
		public AsyncPassOn(AsyncCallback callback,object state)
		{
			Callback=callback;
			State=state;
		}
	}
}
