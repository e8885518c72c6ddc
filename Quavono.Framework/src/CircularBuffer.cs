/*
 * Keeps the most recent items in a fixed-size ring and overwrites the oldest once the ring is
 * full. Enumeration copies the stored items under the same lock that Add uses, then yields from
 * that copy, oldest first.
 */
using System.Collections;
using System.Collections.Generic;

namespace Quavono.Framework
{
	public class CircularBuffer<T> : IEnumerable<T>
	{
		private T[] FItems;
		private int FPosition;
		private bool FLooped;
		private object FLocked=new object();
		
		
		public CircularBuffer(int size)
		{
			FItems=new T[size];
		}
		

		public void Add(T item)
		{
			lock (FLocked)
			{
				FItems[FPosition]=item;
	
				FPosition++;
				if (FPosition>=FItems.Length)
				{
					FPosition=0;
					FLooped=true;
				}
			}
		}
		
		public IEnumerator<T> GetEnumerator()
		{
			T[] snapshot=new T[FItems.Length];
			int snapshotPosition=0;

			lock (FLocked)
			{
				// After wrapping, the oldest item sits at FPosition; for example, size 3 after
				// adding a, b, c, d holds d, b, c at position 1, and enumeration yields b, c, d.
				if (FLooped)
				{
					for (int i=FPosition;i<FItems.Length;i++)
					{
						snapshot[snapshotPosition++]=FItems[i];
					}
					
					for (int i=0;i<FPosition;i++)
					{
						snapshot[snapshotPosition++]=FItems[i];
					}
				}
				else
				{
					for (int i=0;i<FPosition;i++)
					{
						snapshot[snapshotPosition++]=FItems[i];
					}
				}
			}
			
			
			for (int i=0;i<snapshotPosition;i++)
			{
				yield return snapshot[i];
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
