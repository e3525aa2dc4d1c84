/*
 * Extension methods that search a dictionary's entries with a predicate and return matching keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Telranex
{
    public static class DictionaryExt
    {
        /// <summary>
        /// Returns the first matching key in the dictionary's enumeration order, which Dictionary
        /// does not define. If nothing matches, key is default and the result is false.
        /// </summary>
        public static bool FindKey<Key, Value>(this Dictionary<Key, Value> dictionary, Predicate<KeyValuePair<Key, Value>> match, out Key key)
        {
            foreach (KeyValuePair<Key, Value> pair in dictionary)
            {
                if (match(pair))
                {
                    key = pair.Key;

                    return true;
                }
            }

            key = default;

            return false;
        }

        /// <summary>
        /// Always assigns a new list, empty if nothing matches. The return value tells whether at
        /// least one key was found.
        /// </summary>
        public static bool FindKeys<Key, Value>(this Dictionary<Key, Value> dictionary, Predicate<KeyValuePair<Key, Value>> match, out List<Key> keys)
        {
            keys = new List<Key>();

            foreach (KeyValuePair<Key, Value> pair in dictionary)
            {
                if (match(pair))
                {
                    keys.Add(pair.Key);
                }
            }

            return keys.Count > 0;
        }
    }
}
