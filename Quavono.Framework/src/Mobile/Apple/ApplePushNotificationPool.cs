/*
 * Keeps idle push notification connections in one lock-free queue per app id, so callers reuse
 * them before opening new ones. A connection goes back into its queue through ConnectionReady.
 * GetConnection takes connections out again, drops any marked Failed, and creates a fresh one,
 * reported through isnew, when none is left.
 */
using Quavono.Framework.Collections;


namespace Quavono.Framework.Mobile.Apple
{
    public class ApplePushNotificationPool
    {
        SyncedHashtable<string, LockFreeQueue<ApplePushNotificationConnection>> FConnections = new SyncedHashtable<string, LockFreeQueue<ApplePushNotificationConnection>>();
        private bool FSandBox;

        public ApplePushNotificationPool(bool sandbox)
        {
            FSandBox = sandbox;
        }

        private LockFreeQueue<ApplePushNotificationConnection> GetConnections(string appid)
        {
            // The ContainsKey check skips the factory delegate on the common path; AddIfNotExists
            // creates the queue the first time an app id is used.
            if (!FConnections.ContainsKey(appid))
            {
                FConnections.AddIfNotExists(appid, () =>
                {
                    return new LockFreeQueue<ApplePushNotificationConnection>();
                });
            }

            return FConnections[appid];              
        }

        internal void ConnectionClosed(ApplePushNotificationConnection connection)
        {
        }

        internal void ConnectionReady(ApplePushNotificationConnection connection)
        {
            LockFreeQueue<ApplePushNotificationConnection> queue = GetConnections(connection.AppID);
            queue.Enqueue(connection);
        }

        public ApplePushNotificationConnection GetConnection(string appid, out bool isnew)
        {
            LockFreeQueue<ApplePushNotificationConnection> queue = GetConnections(appid);

            ApplePushNotificationConnection connection = queue.Dequeue();
            // Failed connections are taken out and dropped rather than put back; a null from
            // Dequeue ends the search with an empty queue.
            while (connection != null && connection.Failed)
            {
                connection = queue.Dequeue();
            }

            if (connection != null)
            {
                isnew = false;
                return connection;
            }
            else
            {
                isnew = true;
                return new ApplePushNotificationConnection(appid, FSandBox, this);    
            }
        }
    }
}
