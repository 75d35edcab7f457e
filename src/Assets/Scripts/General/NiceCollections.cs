/*
 * Wraps Dictionary so that failed lookups and key problems are written to the Unity log and
 * rethrown as exceptions that carry the offending key. The indexer getter turns a missing key into
 * NiceKeyNotFoundException and any other failure into a message-less Exception after logging it.
 * The setter converts KeyNotFoundException and ArgumentException into the key-carrying types. Add
 * does not throw on a duplicate key: it logs the key with the current stack trace and keeps the
 * existing value.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using com.drarezo.utilities;
using com.drarezo.utilities.extensions;

namespace Assets.Scripts.General
{
    public class NiceKeyNotFoundException<TKey> : System.Collections.Generic.KeyNotFoundException
    {
        /// <summary>
        /// Logs nothing; only the three-argument constructor writes the key to the error log.
        /// </summary>
        public NiceKeyNotFoundException(TKey key, string message) :
            base(message, null)
        {
            Key = key;
        }

        public NiceKeyNotFoundException(TKey key, string message, Exception innerException) :
            base(message, innerException)
        {
            Debug.LogError("Key/ID Not Found: '" + key.ToString().CheckKey() + "'");
            Key = key;
        }

        public TKey Key { get; private set; }

        public override string ToString()
        {
            // The key is prefixed to the base text, so a key "abc" yields "abc - " followed by the
            // usual exception description.
            return Key + " - " + base.ToString();
        }
    }

    public class NiceArgumentException<TKey> : System.ArgumentException
    {
        public NiceArgumentException(TKey key, string message) :
            base(message)
        {
            Key = key;
        }

        public NiceArgumentException(TKey key, string message, Exception innerException) :
            base(message, innerException)
        {
            // A null key is logged as (null) because ToString cannot be called on it.
            if (key != null)
            {
                Debug.LogError("Argument Exception (Key/ID problem): '" + key.ToString().CheckKey() + "'");
            }
            else
            {
                Debug.LogError("Argument Exception (Key/ID problem): (null)");
            }
            Key = key;
        }

        public TKey Key { get; private set; }

        public override string ToString()
        {
            return Key + " - " + base.ToString();
        }
    }

    public class NiceDictionary<TKey, TVal> : Dictionary<TKey, TVal>
    {
        public NiceDictionary() :
            base()
        { }

        /// <summary>
        /// Declared with new, so this indexer only applies when the object is used through a
        /// NiceDictionary-typed reference; calls made through Dictionary or IDictionary reach the
        /// base indexer directly.
        /// </summary>
        new public TVal this[TKey key]
        {
            get
            {
                try
                {
                    return base[key];
                }
                catch (KeyNotFoundException e)
                {
                    Debug.LogError("nice dictionary catch1 key=" + key);
                    // Passes e's own InnerException, not e itself, so the caught exception is not
                    // kept as the inner one.
                    throw new NiceKeyNotFoundException<TKey>(key, e.Message, e.InnerException);
                }
                catch (Exception e)
                {
                    Debug.LogError("nice dictionary catch2 key=" + key);
                    Debug.LogException(e);
                    // The replacement exception carries no message; the details survive only in
                    // the log lines written just before it.
                    throw new Exception();
                }
            }

            set
            {
                try
                {
                    // A null key makes the base setter throw ArgumentNullException, an
                    // ArgumentException, which the second catch turns into NiceArgumentException
                    // whose constructor logs (null).
                    base[key] = value;
                }
                catch (KeyNotFoundException e)
                {
                    throw new NiceKeyNotFoundException<TKey>(key, e.Message, e.InnerException);
                }
                catch (ArgumentException e)
                {
                    throw new NiceArgumentException<TKey>(key, e.Message, e.InnerException);
                }
            }
        }

        /// <summary>
        /// Hides Dictionary.Add: a repeated key is logged with the stack trace instead of throwing,
        /// and the first value stays.
        /// </summary>
        new public void Add(TKey key, TVal value)
        {
            if (!ContainsKey(key))
            {
                base.Add(key, value);
            }
            else
            {
                Debug.LogError("Key/ID already exists error: '" + key.ToString().CheckKey() + "' \n" + StackTraceUtility.ExtractStackTrace());
            }
        }
    }
}
