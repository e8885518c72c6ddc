/*
 * Adds get-or-create, add-or-overwrite, list-copy and chained pair-adding helpers to Dictionary<K,
 * V>, plus a get-or-create for Hashtable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Quavono.Framework
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Invokes creator only when the key is missing, then stores its result and returns it;
        /// otherwise it returns the stored value without calling creator.
        /// </summary>
        public static V GetOrCreate<K, V>(this Dictionary<K, V> dict, K key, Func<V> creator)
        {
            if (!dict.ContainsKey(key))
            {
                V ONew = creator.Invoke();
                dict.Add(key, ONew);
                return ONew;
            }
            return dict[key];
        }

        public static object GetOrCreate(this Hashtable dict, object key, Func<object> creator)
        {
            if (!dict.ContainsKey(key))
            {
                object ONew = creator.Invoke();
                dict.Add(key, ONew);
                return ONew;
            }
            return dict[key];
        }

        public static void SetValue<K, V>(this Dictionary<K, V> dict, K key, V value)
        {
            if (!dict.ContainsKey(key))
            {
                dict.Add(key, value);
                return;
            }

            dict[key] = value;
        }

        /// <summary>
        /// Copies the values in the dictionary's enumeration order, the same order in which
        /// ToKeyList yields the keys.
        /// </summary>
        public static List<V> ToValueList<K, V>(this Dictionary<K, V> dict)
        {
            List<V> ONewList = new List<V>();
            foreach (var OPair in dict)
            {
                ONewList.Add(OPair.Value);
            }
            return ONewList;
        }

        public static List<K> ToKeyList<K, V>(this Dictionary<K, V> dict)
        {
            List<K> ONewList = new List<K>();
            foreach (var OPair in dict)
            {
                ONewList.Add(OPair.Key);
            }
            return ONewList;
        }

        /// <summary>
        /// Reads parameters as alternating key and value items and returns dict for chaining; for
        /// example, AddPairs("a", 1, "b", 2) adds a→1 and b→2. An odd count makes the final value
        /// read throw IndexOutOfRangeException, and a key already present makes Add throw.
        /// </summary>
        public static Dictionary<K, V> AddPairs<K, V>(this Dictionary<K, V> dict, params object[] parameters)
        {
            for (int i = 0; i < parameters.Length; i += 2)
            {
                dict.Add((K)parameters[i], (V)parameters[i + 1]);
            }
            return dict;
        }
    }
}
