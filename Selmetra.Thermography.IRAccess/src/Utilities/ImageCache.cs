using System;
using System.Collections.Generic;
using System.Linq;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    /// <summary>
    /// Pairs a cached object with its number of outstanding users. The count starts at 0, and the
    /// cache raises it when the record is stored.
    /// </summary>
    public class CacheRecord
    {
        public object item;
        public int referenceCount;
        public CacheRecord(object o)
        {
            item = o;
            referenceCount = 0;
        }
    }

    /// <summary>
    /// Reference-counted store whose keys are upper-cased with the invariant culture, so lookups
    /// ignore case.
    /// </summary>
    public class ImageCache
    {
        // the actual cache dictionary, keyed by the upper-cased key string.
        Dictionary<String, CacheRecord> cache;
        public ImageCache()
        {
            cache = new Dictionary<String, CacheRecord>();
        }
        /// <summary>
        /// Null values are ignored. For a key already present, the stored item is kept, the passed
        /// value is dropped, and only the count rises, so every Add needs a matching Remove.
        /// </summary>
        public void Add(string key, object value)
        {
            string cacheKey = key.ToUpperInvariant();
            if (value != null) // make sure we don't add nulls
            {
                if (!cache.ContainsKey(cacheKey))
                {
                    cache.Add(cacheKey, new CacheRecord(value));
                }
                cache[cacheKey].referenceCount++;
            }
        }
        /// <summary>
        /// A new key starts at count 1. For an existing key, the old item is disposed and replaced,
        /// possibly by null, and the count is left as it is. A null value for an absent key reaches
        /// the indexer and throws KeyNotFoundException.
        /// </summary>
        public void Update(string key, object value)
        {
            string cacheKey = key.ToUpperInvariant();
            if(!cache.ContainsKey(cacheKey) && value!=null)
            {
                cache.Add(cacheKey, new CacheRecord(value));
                cache[cacheKey].referenceCount = 1;
            }
            else
            {
                (cache[cacheKey].item as IDisposable)?.Dispose();
                cache[cacheKey].item = value;
            }
        }
        /// <summary>
        /// Moves the record, count included, to the new key. The value only gates the move and is
        /// not stored. newKey must not already be present, or Dictionary.Add throws.
        /// </summary>
        public void Rename(string oldKey, string newKey, object value)
        {
            string oldKeyU = oldKey.ToUpperInvariant();
            if (cache.ContainsKey(oldKeyU) && value != null)
            {
                // retrieve the old element
                CacheRecord cacheReference = cache[oldKeyU];
                // Remove the old copy from the cache
                cache.Remove(oldKeyU);
                // Add the record in the cache with the new name
                string newKeyU = newKey.ToUpperInvariant();
                cache.Add(newKeyU, cacheReference);
            }
        }
        /// <summary>
        /// Returns the item without touching the count, so no Remove is owed. Null or empty keys
        /// yield null.
        /// </summary>
        public object Peek(string key)
        {
            if (!String.IsNullOrEmpty(key))
            {
                string cacheKey = key.ToUpperInvariant();
                if (cache.ContainsKey(cacheKey))
                {
                    return cache[cacheKey].item;
                }
            }
            return null;
        }
        /// <summary>
        /// Each successful call raises the count and must be balanced by a Remove. A missing key
        /// returns null and adds nothing.
        /// </summary>
        public object GetReferenceTo(string key)
        {
            string cacheKey = key.ToUpperInvariant();
            if (cache.ContainsKey(cacheKey))
            {
                CacheRecord record = cache[cacheKey];
                record.referenceCount++;
                return record.item;
            }
            return null;
        }
        public void Remove(string key)
        {
            string cacheKey = key.ToUpperInvariant();
            if (cache.ContainsKey(cacheKey))
            {
                // decrement the reference count
                cache[cacheKey].referenceCount--;
                if (cache[cacheKey].referenceCount <= 0)
                {
                    // Retrieve a copy of the item. If it was an IDisposable object,
                    //   we want to Dispose of it after removing it from the cache.
                    IDisposable copyOfItem = cache[cacheKey].item as IDisposable;

                    // Remove the item from the cache. This will cause the garbage
                    //   collector to release all our references to the object.
                    //   If we then call the Dispose on it (some of our objects have
                    //   static references this is a safety net to make sure we don't
                    //   leave stray references to the object.
                    // If we instead dispose of the item before removing it from the
                    //   cache, we run the risk that other threads accessing a previously
                    //   updated object will get a disposed item.
                    cache.Remove(cacheKey);

                    if (copyOfItem != null)
                    {
                        copyOfItem.Dispose();
                    }

                    // Make sure that we've got all our references released.
                    //   the cache should now be shorter. This is another safety net
                    //   to make sure that all our IDisposable object are decommited
                    //   and all unmanaged memory is released.
                    GC.Collect(0, GCCollectionMode.Forced);
                }
            }
        }
        /// <summary>
        /// Drops every entry regardless of its count, without disposing any item.
        /// </summary>
        public void Clear()
        {
            cache.Clear();
        }
        public int Count
        {
            get
            {
                return cache.Count;
            }
        }
    }
}
