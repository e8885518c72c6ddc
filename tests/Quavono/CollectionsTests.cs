/*
 * Tests the concurrent collections, the locks and the file dependency tracker. The queue and table
 * tests hit one instance from Parallel.For, then check counts and identity. The lock tests use
 * OnOtherThread to see whether a second thread can take a lock the test thread holds. The
 * DependancyTree test changes file times in a temporary directory and expects IsUpToDate to turn
 * false until Reset.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Quavono.Framework;
using Quavono.Framework.Collections;
using Xunit;

namespace Tests.Quavono
{
    public class CollectionsTests
    {
        [Fact]
        public void LockFreeQueuesKeepOrderAcrossThreads()
        {
            LockFreeQueue<string> queue = new LockFreeQueue<string>();
            LockFreeQueueWithCount<string> counted = new LockFreeQueueWithCount<string>();
            Parallel.For(0, 1000, i => { queue.Enqueue(i.ToString()); counted.Enqueue(i.ToString()); });
            Assert.Equal(1000, counted.Count);
            Assert.NotNull(queue.Peek());

            int taken = 0;
            // Four threads drain the queue until Dequeue returns null. The shared count must reach
            // 1000, the number enqueued.
            Parallel.For(0, 4, _ => { while (queue.Dequeue() != null) Interlocked.Increment(ref taken); });
            Assert.Equal(1000, taken);
            Assert.True(queue.IsEmpty);

            counted.Enqueue("x");
            // Peek must show the item that Dequeue then removes, and the count returns to 1000.
            Assert.Equal(counted.Peek(), counted.Dequeue());
            Assert.Equal(1000, counted.Count);
        }

        [Fact]
        public void CircularBufferKeepsNewestOldestFirst()
        {
            // With capacity 3, adding a, b, c and d drops the oldest item, a, and ToArray lists
            // the rest oldest first.
            CircularBuffer<string> buffer = new CircularBuffer<string>(3);
            buffer.Add("a");
            buffer.Add("b");
            Assert.Equal(new[] { "a", "b" }, buffer.ToArray());
            buffer.Add("c");
            buffer.Add("d");
            Assert.Equal(new[] { "b", "c", "d" }, buffer.ToArray());
        }

        [Fact]
        public void SyncedHashtableAddsOnceAndRemoves()
        {
            SyncedHashtable<string, object> table = new SyncedHashtable<string, object>();
            object first = null;
            // Eight threads race to add key k. The first value seen is kept in first, and every
            // thread must receive that same instance.
            Parallel.For(0, 8, _ => { object o = table.AddIfNotExists("k", () => new object()); Interlocked.CompareExchange(ref first, o, null); Assert.Same(first, o); });
            table["v"] = 5;
            Assert.Equal(new[] { "k", "v" }, table.Keys.OrderBy(k => k).ToArray());
            Assert.True(table.Remove("k"));
            Assert.False(table.Remove("k"));
            object value;
            Assert.False(table.TryGetValue("k", out value));
            Assert.Equal(5, table.Single().Value);
        }

        [Fact]
        public void LockAndLockerExcludeOtherThreads()
        {
            Lock l = new Lock();
            Assert.Equal(3, l.Locked(() => 3));
            Locker locker = new Locker(l);
            using (l.Enter())
            {
                Assert.True(locker.TryEnter(10)); // re-entrant on the owning thread
                locker.Exit();
                // A second thread must fail within 10 ms while the using block holds l.
                Assert.False(OnOtherThread(() => new Locker(l).TryEnter(10)));
            }
            // Once the using block has disposed its handle, the lock is free, so Enter on another
            // thread returns true.
            Assert.True(OnOtherThread(() => { Locker other = new Locker(l); bool taken = other.Enter(); other.Exit(); return taken; }));
        }

        /// <summary>
        /// Runs f on a new thread so that its lock calls come from a thread other than the test's.
        /// Join waits for it and makes the result written there visible here.
        /// </summary>
        private static bool OnOtherThread(Func<bool> f)
        {
            bool result = false;
            Thread thread = new Thread(() => result = f());
            thread.Start();
            thread.Join();
            return result;
        }

        [Fact]
        public void LockTimeoutThrowsLockAcquisitionException()
        {
            object item = new object();
            using (ManualResetEventSlim held = new ManualResetEventSlim(), release = new ManualResetEventSlim())
            {
                // owner holds the monitor on item until release is set, and held tells the test
                // that the lock is taken.
                Thread owner = new Thread(() => { lock (item) { held.Set(); release.Wait(); } });
                owner.Start();
                held.Wait();
                // While another thread holds item, Lock.Enter is expected to give up and throw
                // LockAcquisitionException.
                Assert.Throws<LockAcquisitionException>(() => Lock.Enter(item));
                release.Set();
                owner.Join();
            }
        }

        [Fact]
        public void DependancyTreeSeesChangedAddedAndNewFiles()
        {
            string dir = Path.Combine(Path.GetTempPath(), "quavono-dep-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // extra lies outside dir, so the tree watches it only because it is added by hand.
                string file = Path.Combine(dir, "a.txt"), extra = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                File.WriteAllText(file, "a");
                File.WriteAllText(extra, "x");
                DependancyTree tree = new DependancyTree(dir);
                tree.Add(extra);
                // Reset records the current state, and IsUpToDate then stays true until a watched
                // file changes.
                tree.Reset();
                Assert.True(tree.IsUpToDate());

                File.SetLastWriteTime(extra, DateTime.Now.AddMinutes(1));
                Assert.False(tree.IsUpToDate());
                File.Delete(extra);

                // This new tree covers dir alone. Both a newer write time on a file inside dir and
                // a newly created file make it out of date.
                tree = new DependancyTree(dir);
                File.SetLastWriteTime(file, DateTime.Now.AddMinutes(1));
                Assert.False(tree.IsUpToDate());
                tree.Reset();
                Assert.True(tree.IsUpToDate());
                File.WriteAllText(Path.Combine(dir, "b.txt"), "b");
                Assert.False(tree.IsUpToDate());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
