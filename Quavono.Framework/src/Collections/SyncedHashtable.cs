/*
 * Wraps a non-generic Hashtable behind IDictionary<K, V>. Reads go straight to the table, and
 * every write takes a lock on the table itself, so only one writer changes it at a time. Keys and
 * Values hand out array copies made under that lock. CopyTo and the enumerator walk the key copy
 * and look each value up again, so they skip entries removed or set to null in the meantime. A
 * stored null value counts as absent for TryGetValue, Contains and the enumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Quavono.Framework.Collections
{
    public class SyncedHashtable<K, V> : IDictionary<K, V>
    {
        /// <summary>
        /// Also serves as the lock object for every write; the reference is set once here and never
        /// replaced.
        /// </summary>
        volatile Hashtable FItems = new Hashtable();

        /// <summary>
        /// Checks once without the lock so an existing key needs no locking, then checks again
        /// under the lock because another thread may have added the key in between; creator runs
        /// only in that locked branch. Example: two threads ask for key k at once; one adds
        /// creator's value, the other finds k on the recheck, and both return that same value.
        /// </summary>
        public V AddIfNotExists(K key, Func<V> creator)
        {
            if (!FItems.ContainsKey(key))
            {
                lock (FItems)
                {
                    if (!FItems.ContainsKey(key))
                    {
                        FItems.Add(key, creator.Invoke());
                    }
                }
            }
            return (V)FItems[key];
        }

        public void Add(K key, V value)
        {
            lock (FItems)
            {
                FItems.Add(key, value);
            }
        }

        public bool ContainsKey(K key)
        {
            return FItems.ContainsKey(key);
        }

        /// <summary>
        /// Copies the keys into a new array under the lock, so the caller gets a snapshot that
        /// later adds or removes do not change.
        /// </summary>
        public ICollection<K> Keys
        {
            get
            {
                lock (FItems)
                {
                    K[] OKeys = new K[FItems.Keys.Count];
                    FItems.Keys.CopyTo(OKeys, 0);
                    return OKeys;
                }
            }
        }

        /// <summary>
        /// Returns true only to the caller whose locked recheck found the key, so when two removers
        /// race, just one gets true.
        /// </summary>
        public bool Remove(K key)
        {
            if (FItems.ContainsKey(key))
            {
                lock (FItems)
                {
                    if (FItems.ContainsKey(key))
                    {
                        FItems.Remove(key);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Hashtable returns null for a missing key, so a key stored with a null value also reports
        /// false.
        /// </summary>
        public bool TryGetValue(K key, out V value)
        {
            object ORes = FItems[key];
            if (ORes != null)
            {
                value = (V)ORes;
                return true;
            }
            value = default(V);
            return false;
        }

        public ICollection<V> Values
        {
            get
            {
                lock (FItems)
                {
                    V[] OValues = new V[FItems.Values.Count];
                    FItems.Values.CopyTo(OValues, 0);
                    return OValues;
                }
            }
        }

        /// <summary>
        /// Setting adds the key or overwrites its value, whereas Add throws when the key already
        /// exists.
        /// </summary>
        public V this[K key]
        {
            get
            {
                return (V)FItems[key];
            }
            set
            {
                lock (FItems)
                {
                    FItems[key] = value;
                }
            }
        }

        public void Add(KeyValuePair<K, V> item)
        {
            Add(item.Key, item.Value);
        }

        public void Clear()
        {
            lock (FItems)
            {
                FItems.Clear();
            }
        }

        /// <summary>
        /// A null item.Value always gives false.
        /// </summary>
        public bool Contains(KeyValuePair<K, V> item)
        {
            object ORes = FItems[item.Key];
            if (ORes != null)
            {
                if (item.Value != null)
                {
                    return item.Value.Equals((V)ORes);
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Writes one entry into consecutive slots from arrayIndex for each snapshot key that still
        /// has a non-null value.
        /// </summary>
        public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex)
        {
            V value;
            foreach (K key in Keys)
            {
                if (TryGetValue(key, out value))
                {
                    array[arrayIndex] = new KeyValuePair<K, V>(key, value);
                    arrayIndex++;
                }
            }
        }

        public int Count
        {
            get { return FItems.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removes the entry only when item.Value is non-null and equals the stored value, checked
        /// under the lock.
        /// </summary>
        public bool Remove(KeyValuePair<K, V> item)
        {
            if (FItems.ContainsKey(item.Key))
            {
                lock (FItems)
                {
                    if (FItems.ContainsKey(item.Key))
                    {
                        if (item.Value != null)
                        {
                            if (item.Value.Equals(FItems[item.Key]))
                            {
                                FItems.Remove(item.Key);
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            ICollection<K> OKeys = Keys;
            foreach (K OKey in OKeys)
            {
                V OValue;
                if (TryGetValue(OKey, out OValue))
                {
                    yield return new KeyValuePair<K, V>(OKey, OValue);
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
