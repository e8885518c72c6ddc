/*
 * Base for clients that send asynchronous REST requests to one host through pooled connections.
 * Post and Get take a connection from RestConnectionPool.Current, record the caller's state keyed
 * by that connection, and start the request with OnConnectionResponse as its callback. That
 * handler looks up and removes the state, passes the response bytes to OnResponse and returns the
 * connection to the pool; errors go to OnError, and the connection is marked as failed.
 */
using System;
using System.Collections.Generic;
using Quavono.Framework.Collections;

namespace Quavono.Framework.Web
{
    public abstract class RestClient
    {
        /// <summary>
        /// Keyed by connection, so there is one entry per in-flight connection.
        /// </summary>
        private SyncedHashtable<RestConnection, CallData> FActiveConnections = new SyncedHashtable<RestConnection,CallData>();
        private string FHost;
        
        /// <summary>
        /// Leaves the host unset; subclasses assign it through Host before calling Post or Get.
        /// </summary>
        public RestClient()
        {
        }
        
        public RestClient(string host)
        {
            this.FHost = host;
        }

        private class CallData
        {
            public object State;
            public CallData() {}
        }

        private void OnConnectionResponse(RestConnection sender, RestResponse response)
        {
            CallData data = FActiveConnections[sender];
            // The entry is removed before the handlers run, so the connection no longer has an
            // entry here when it goes back to the pool.
            FActiveConnections.Remove(sender);

            try
            {
                byte[] bytes = response.Data;
                try
                {
                    // Exceptions from the subclass handler are only logged, and the connection is
                    // still released as healthy.
                    OnResponse(bytes, data.State);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
                RestConnectionPool.Current.Release(sender);                        
            }
            catch (Exception e)
            {
                // Reached when reading response.Data or releasing the connection throws; OnError
                // receives the caller's state, and the connection is reported as failed.
                try
                {
                    OnError(e, data.State);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
                RestConnectionPool.Current.Fail(sender);
            }
        }

        public void Post(string url, byte[] data, object state)
        {
            RestConnection connection = RestConnectionPool.Current.GetConnection(FHost);

            FActiveConnections.Add(connection, new CallData { State = state });
            try
            {
                // If starting the request throws, the entry added above is removed and the
                // connection is failed before OnError runs.
                connection.Post(url, data, OnConnectionResponse);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                FActiveConnections.Remove(connection);
                RestConnectionPool.Current.Fail(connection);

                OnError(e, state); // last: the handler may throw
            }
        }

        public void Get(string url, object state)
        {
            RestConnection connection = RestConnectionPool.Current.GetConnection(FHost);
            
            FActiveConnections.Add(connection, new CallData { State = state });
            try
            {
                connection.Get(url, OnConnectionResponse);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                FActiveConnections.Remove(connection);
                RestConnectionPool.Current.Fail(connection);

                OnError(e, state); // last: the handler may throw
            }
        }

        protected string Host
        {
            get { return FHost; }
            set { FHost = value; }
        }                

        protected abstract void OnResponse(byte[] data, object state);
        protected abstract void OnError(Exception exception, object state);
    }
}
