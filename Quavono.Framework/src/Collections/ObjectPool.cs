using System;
using System.Collections.Generic;

namespace Quavono.Framework.Collections
{
    /// <summary>
    /// A thread-safe pool of objects made by a factory that takes the object's index. Allocation
    /// takes the longest-free object and makes a new one when none is free; Free resets the object
    /// through its own Free and returns it to the pool.
    /// </summary>
    public class ObjectPool<T> where T : IPoolableObject
    {
        private Func<int, T> FFactory;
        private List<T> FObjects = new List<T>();
        private Queue<T> FFree = new Queue<T>();

        public ObjectPool(int count, Func<int, T> factory)
        {
            FFactory = factory;
            for (int i = 0; i < count; i++)
            {
                FFree.Enqueue(Create());
            }
        }

        private T Create()
        {
            T item = FFactory(FObjects.Count);
            FObjects.Add(item);
            return item;
        }

        public T AllocateObject()
        {
            lock (FObjects)
            {
                return FFree.Count > 0 ? FFree.Dequeue() : Create();
            }
        }

        public void Free(T item)
        {
            item.Free();
            lock (FObjects)
            {
                FFree.Enqueue(item);
            }
        }

        public T GetObject(int index)
        {
            lock (FObjects)
            {
                return FObjects[index];
            }
        }

        public T[] GetAllObjects()
        {
            lock (FObjects)
            {
                return FObjects.ToArray();
            }
        }
    }
}
