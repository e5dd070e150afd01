/*
 * A dictionary whose indexer read and ContainsKey compare keys with Equals in a linear scan
 * instead of a hash lookup, so their cost grows with the entry count. Writes still go through the
 * base hashed indexer.
 */
using System.Collections.Generic;
using System.Linq;

namespace Vector.HardwareConfigurator.Migration
{
    public class HashlessDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public new TValue this[TKey key]
        {
            get
            {
                foreach (var i in this.AsEnumerable())
                {
                    if (i.Key.Equals(key))
                        return i.Value;
                }

                throw new KeyNotFoundException();
            }
            set { base[key] = value; }
        }

        /// <summary>
        /// This hides the base method rather than overriding it, so calls made through a Dictionary
        /// reference still use hashing.
        /// </summary>
        public new bool ContainsKey(TKey key)
        {
            return Keys.Any(k => k.Equals(key));
        }
    }
}
