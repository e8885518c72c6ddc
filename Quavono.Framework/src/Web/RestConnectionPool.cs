/*
 * A process-wide pool keeps idle RestConnection objects in a stack per host. GetConnection pops
 * one, or creates a new one when the stack is empty. Release pushes a connection back for reuse,
 * while Fail disposes it so it is not returned to the pool. Each host's stack is locked
 * separately, so different hosts do not contend.
 */
using System.Collections.Generic;
using Quavono.Framework.Collections;

namespace Quavono.Framework.Web
{
	public class RestConnectionPool
	{
		private static RestConnectionPool FCurrent=new RestConnectionPool();
		
		private SyncedHashtable<string,Stack<RestConnection>> FConnections=new SyncedHashtable<string,Stack<RestConnection>>();
		
		
		private RestConnectionPool()
		{
		}
		
		
		public RestConnection GetConnection(string host)
		{
			Stack<RestConnection> stack=FConnections.AddIfNotExists(host,delegate() { return new Stack<RestConnection>(); });
			
			RestConnection connection=null;
			
			lock (stack)
			{
				if (stack.Count>0)
				{
					connection=stack.Pop();
				}
			}
			
			if (connection==null)
			{
				connection=new RestConnection(host);
			}
			
			return connection;
		}
		
		
		public void Release(RestConnection connection)
		{
			Stack<RestConnection> stack=FConnections.AddIfNotExists(connection.Host,delegate() { return new Stack<RestConnection>(); });
			
			lock (stack)
			{
				stack.Push(connection);
			}
		}
		
		
		public void Fail(RestConnection connection)
		{
			connection.Dispose();
		}
		
		
		public static RestConnectionPool Current
		{
			get { return FCurrent; }
		}
	}
}
