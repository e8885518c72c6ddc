/*
 * Keeps a singly linked list of nodes that threads can enqueue to and dequeue from without locks,
 * using compare-and-swap on the links and on the head and tail fields. FHead always points to an
 * empty sentinel node, so the first item lives in FHead.Next, and each dequeued node becomes the
 * next sentinel.
 */
using System.Threading;

namespace Galsavel.Framework.Collections
{
	/// <remarks>
	/// Use only on .NET Framework 3 and above
	/// </remarks>
	public class LockFreeQueue<T> where T : class
	{
		private volatile Node FHead;
		private volatile Node FTail;

		public LockFreeQueue()
		{
			FHead = FTail = new Node();
		}

		private Node GetTailAndCatchUp()
		{
			Node ltail = FTail;

			Node ltmp = ltail.Next;
			
			while (ltmp != null)
			{
				// A failed swap means another thread already moved the tail; rereading FTail and
				// looping keeps the returned tail from lagging behind the last linked node.
				Interlocked.CompareExchange<Node>(ref FTail, ltmp, ltail);
				ltail = FTail;
				ltmp = ltail.Next;
			}

			return ltail;
		}

		public void Enqueue(T item)
		{
			Node lnode = new Node();
			lnode.Value = item;

			Node ltail;

			do
			{
				ltail = GetTailAndCatchUp();
				lnode.Next = ltail.Next;
			}
			while (Interlocked.CompareExchange<Node>(ref ltail.Next, lnode, null) != null);

			Interlocked.CompareExchange<Node>(ref FTail, lnode, ltail);
		}

		public T Dequeue()
		{
			Node head, head_next;
			do
			{
				head = FHead;
				head_next = head.Next;

				if (head_next == null)
				{
					// not found
					return null;
				}
			}
			while (Interlocked.CompareExchange<Node>(ref FHead, head_next, head) != head);

			return head_next.Value;
		}

		public T Peek()
		{
			Node head = FHead.Next;
			if (head == null)
			{
				// not found
				return null;
			}
			else
			{
				return head.Value;
			}

		}

		public bool IsEmpty
		{
			get { return FHead.Next == null; }
		}

		private class Node
		{
			public T Value;
			public volatile Node Next;
		}
	}
}
