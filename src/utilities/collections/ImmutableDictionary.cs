/*
 * Subclass of Dictionary whose hiding indexer offers only get; writes go through SetValue, which
 * sets or adds a value in place and returns the same instance for chaining. Base members such as
 * Add and Remove stay callable.
 */
using System.Collections.Generic;

namespace com.drarezo.utilities.collections
{
    public class ImmutableDictionary<TKey, TVal> : Dictionary<TKey, TVal>
    {
        public ImmutableDictionary() : base()
        {
        }

        public ImmutableDictionary(Dictionary<TKey, TVal> baseValues)
        {
            foreach (var key in baseValues.Keys)
            {
                Add(key, baseValues[key]);
            }
        }

        new public TVal this[TKey key]
        {
            get
            {
                return base[key];
            }
        }

        public ImmutableDictionary<TKey, TVal> SetValue(TKey k, TVal v)
        {
            base[k] = v;
            return this;
        }
    }

}
