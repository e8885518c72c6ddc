/*
 * A multi-producer, multi-consumer FIFO queue that uses compare-and-swap instead of locks. FHead
 * points at a sentinel node whose Next holds the first item, and a dequeue makes that node the new
 * sentinel. FTail can lag behind the last node, and each enqueuer moves it forward before
 * appending.
 */
using System.Threading;

namespace Quavono.Framework
{
    public class LockFreeQueue<T> where T : class
    {
        private class Node
        {
            public T Value;
            public volatile Node Next;
        }

        private volatile Node FHead;
        private volatile Node FTail;
        
        public LockFreeQueue()
        {
            this.FTail = this.FHead = new Node();
        }

        /// <summary>
        /// Another enqueuer may have linked a node without yet moving FTail, so this follows Next
        /// and advances FTail until it reaches the last node.
        /// </summary>
        private Node GetTailAndCatchUp()
        {
            Node tail = FTail;
            Node next = tail.Next;

            while (next != null)
            {
                Interlocked.CompareExchange(ref FTail, next, tail);
                tail = FTail;
                next = tail.Next;
            }
            return tail;
        }

        public void Enqueue(T item)
        {
            Node node = new Node();
            node.Value = item;

            Node tail;
            do
            {
                tail = GetTailAndCatchUp();
                node.Next = tail.Next;
            }
            while (Interlocked.CompareExchange(ref tail.Next, node, null) != null);
            // If this fails, another thread has moved FTail already, or the next GetTailAndCatchUp
            // will move it.
            Interlocked.CompareExchange(ref FTail, node, tail);
        }

        public T Dequeue()
        {
            Node oldHead, nextHead;
            do
            {
                oldHead = FHead;
                nextHead = oldHead.Next;
                // An empty queue returns null, so a null item cannot be told apart from an empty
                // queue.
                if (nextHead == null) return default(T);
            }
            while (Interlocked.CompareExchange(ref FHead, nextHead, oldHead) != oldHead);
            return nextHead.Value;
        }

        /// <summary>
        /// Peek and IsEmpty read without synchronization, so concurrent operations can change the
        /// answer as soon as it is returned.
        /// </summary>
        public T Peek()
        {
            Node head = FHead.Next;
            if (head == null) return default(T);
            return head.Value;
        }

        public bool IsEmpty
        {
            get { return FHead.Next == null; }
        }
    }
}
