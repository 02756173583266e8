/*
 * Makes names unique by appending a per-name counter, kept in one shared instance until Clear
 * resets it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Welririx.MetaData {
    public class UniqueNameCache {
        private UniqueNameCache() {
            _uniqueNameCache = new Dictionary<string, int>();
        }

        static readonly Lazy<UniqueNameCache> _instance =
         new Lazy<UniqueNameCache>(() => new UniqueNameCache());

        public static UniqueNameCache Instance {
            get { return _instance.Value; }
        }

        public void Clear() {
            _uniqueNameCache.Clear();
        }

        IDictionary<string, int> _uniqueNameCache;

        /// <summary>
        /// An unseen name is stored as -1, so its first call returns it bare and later calls append
        /// 1, 2 and so on: "col", "col1", "col2".
        /// </summary>
        public string Get(string name) {
            if (!_uniqueNameCache.ContainsKey(name)) {
                _uniqueNameCache.Add(name, -1);
            }
            int nr = _uniqueNameCache[name] + 1;
            var res = nr > 0 ? name + nr.ToString() : name;
            _uniqueNameCache[name] = nr;
            return res;
        }
    }
}
