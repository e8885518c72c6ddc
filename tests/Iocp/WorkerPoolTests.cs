/*
 * Queues one callback on WorkerPool and uses a TaskCompletionSource to carry back its state
 * argument and thread name. It expects the state unchanged and a thread name beginning with iot_.
 */
using System.Threading;
using System.Threading.Tasks;
using Quavono.Framework.Threading;
using Xunit;

namespace Tests.Iocp
{
    public class WorkerPoolTests
    {
        [Fact]
        public void QueueTaskRunsTheCallbackWithItsStateOnAnIOThread()
        {
            var ran = new TaskCompletionSource<object[]>();
            WorkerPool.QueueTask(state => ran.SetResult(new[] { state, Thread.CurrentThread.Name }), "state");

            Assert.True(ran.Task.Wait(10000));
            Assert.Equal("state", ran.Task.Result[0]);
            Assert.StartsWith("iot_", (string)ran.Task.Result[1]);
        }
    }
}
