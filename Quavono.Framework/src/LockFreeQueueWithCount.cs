/*
 * Multi-producer, multi-consumer FIFO queue built from linked nodes and compare-and-swap, in which
 * FHead is always a sentinel whose Next holds the first item. Count is kept separately, with
 * interlocked updates made after each link or unlink, so it can briefly lag the list.
 */
using System.Threading;

namespace Quavono.Framework
{
    public class LockFreeQueueWithCount<T> where T : class
    {
        class Node
        {
            public T Value;
            public volatile Node Next;
        }

        volatile Node FHead;
        volatile Node FTail;
        volatile int FCount = 0;

        public LockFreeQueueWithCount()
        {
            this.FHead = this.FTail = new Node();
        }

        /// <summary>
        /// Advances FTail past nodes that enqueuers linked but have not yet moved it to, so the
        /// returned node had no successor when read.
        /// </summary>
        Node GetTailAndCatchUp()
        {
            Node OTail = FTail;
            Node ONext = OTail.Next;
            while (ONext != null)
            {
                Interlocked.CompareExchange(ref FTail, ONext, OTail);
                OTail = FTail;
                ONext = OTail.Next;
            }
            return OTail;
        }

        public void Enqueue(T item)
        {
            Node ONode = new Node();
            ONode.Value = item;

            Node OTail;
            do
            {
                OTail = GetTailAndCatchUp();
                ONode.Next = OTail.Next;
            }
            while (Interlocked.CompareExchange(ref OTail.Next, ONode, null) != null);
            // This move can fail if another thread already advanced FTail; GetTailAndCatchUp
            // brings the tail up to date either way.
            Interlocked.CompareExchange(ref FTail, ONode, OTail);
            Interlocked.Increment(ref FCount);
        }

        /// <summary>
        /// Returns null on empty, which cannot be told apart from a stored null. The removed node
        /// becomes the new sentinel: after Enqueue(a) then Dequeue, FHead is a's node and a is
        /// returned.
        /// </summary>
        public T Dequeue()
        {
            Node OHead;
            Node ONext;
            do
            {
                OHead = FHead;
                ONext = OHead.Next;
                if (ONext == null)
                {
                    return null;
                }
            }
            while (Interlocked.CompareExchange(ref FHead, ONext, OHead) != OHead);
            Interlocked.Decrement(ref FCount);
            return ONext.Value;
        }

        public T Peek()
        {
            Node ONext = FHead.Next;
            if (ONext == null)
            {
                return null;
            }
            return ONext.Value;
        }

        public int Count
        {
            get { return FCount; }
        }

        public bool IsEmpty
        {
            get { return FHead.Next == null; }
        }
    }
}
