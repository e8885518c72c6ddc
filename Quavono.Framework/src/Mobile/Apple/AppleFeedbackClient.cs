/*
 * Opens one feedback connection per app ID registered with the certificate manager at
 * construction, first for sandbox and then for production. It collects the FeedbackItems handed to
 * Feedback in a queue that consumers read through FeedbackQueue.
 */
using Quavono.Framework.Collections;

namespace Quavono.Framework.Mobile.Apple
{
    public class AppleFeedbackClient
    {
        LockFreeQueue<FeedbackItem> FFeedbackQueue = new LockFreeQueue<FeedbackItem>();
        SyncedHashtable<string, AppleFeedbackConnection> FFeedbackConnections = new SyncedHashtable<string, AppleFeedbackConnection>();
        public AppleFeedbackClient()
        {
            foreach (string OKey in ApplePushCertificateManager.Current.GetAppIDs(true))
            {
                // Connections are keyed by app ID alone, so an ID registered in both modes keeps
                // only its sandbox connection, because AddIfNotExists skips the later one.
                FFeedbackConnections.AddIfNotExists(OKey, () => new AppleFeedbackConnection(OKey, true, this));
            }
            foreach (string OKey in ApplePushCertificateManager.Current.GetAppIDs(false))
            {
                FFeedbackConnections.AddIfNotExists(OKey, () => new AppleFeedbackConnection(OKey, false, this));
            }
        }

        internal void Feedback(FeedbackItem item)
        {
            FFeedbackQueue.Enqueue(item);
        }

        public LockFreeQueue<FeedbackItem> FeedbackQueue
        {
            get { return FFeedbackQueue; }
        }
    }
}
