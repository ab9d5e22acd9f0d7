/*
 * Keeps values in a process-wide in-memory dictionary as JSON strings, each with a UTC expiration.
 * Put serializes a value and stamps its expiry. Get deserializes it into whatever type the caller
 * asks for. Has and Get first run an expiry sweep that is throttled to once a minute. Get checks
 * no expiry itself, so an entry can outlive its TTL by up to a minute.
 */
using System.IO;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace RALVORIA.Common
{
    public static class LocalCache
    {
        static string cachePath = ".dravolia_cache";
        /// <summary>
        /// Starts at DateTime's default value, so the first Has or Get always performs a sweep.
        /// </summary>
        static DateTime lastEvict = new DateTime();

        public class CacheItem {
            public DateTime expiration;
            public string val;

            /// <summary>
            /// Serializes at store time, so later changes to the passed object do not reach the
            /// cached copy.
            /// </summary>
            public static CacheItem Create(object val, TimeSpan ttl) {
                return new CacheItem {
                    val = JsonConvert.SerializeObject(val),
                    expiration = DateTime.UtcNow.Add(ttl)
                };
            }
        }

        private static Dictionary<string, CacheItem> _cache;

        private static Dictionary<string, CacheItem> cache {
            get {
                if(_cache == null)
                    _cache = new Dictionary<string, CacheItem>();
                return _cache;
            }
        }

        private static void evictExpired() {
            var now = DateTime.UtcNow;
            // Example: a sweep runs at t=0, an entry expires at t=30s, and Get is called at t=45s.
            // No sweep is due yet, so Get still returns the stale value.
            if(lastEvict.AddMinutes(1) < now) {
                // Keys are gathered first because removing from a Dictionary while enumerating it
                // throws.
                var deleteKeys = new List<string>();
                foreach(var k in cache.Keys) {
                    if(now > cache[k].expiration) {
                        deleteKeys.Add(k);
                    }
                }

                foreach(var k in deleteKeys) {
                    cache.Remove(k);
                }

                lastEvict = now;
                save();
            }
        }

        private static void save() {
        }

        public static bool Has(string key) {
            evictExpired();
            return cache.ContainsKey(key);
        }

        public static void Put(string key, object val, TimeSpan ttl) {
            if(cache.ContainsKey(key))
                cache[key] = CacheItem.Create(val, ttl);
            else
                cache.Add(key, CacheItem.Create(val, ttl));
            save();
        }

        public static void Put(string key, object val) {
            Put(key, val, TimeSpan.FromMinutes(5));
        }

        public static T Get<T>(string key, T defaultValue) {
            evictExpired();
            T val = defaultValue;
            // Stored JSON that cannot convert to T is only logged, and defaultValue is returned
            // instead.
            try {
                if(cache.ContainsKey(key))
                    val = JsonConvert.DeserializeObject<T>(cache[key].val);
            } catch(Exception e) {
                Debug.LogWarning(e);
            }
            return val;
        }

        public static void Delete(string key) {
            if(cache.ContainsKey(key)) {
                cache.Remove(key);
                save();
            }
        }

    }
}
