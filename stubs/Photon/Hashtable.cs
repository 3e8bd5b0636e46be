// Stand-in for Photon's ExitGames.Client.Photon.Hashtable: a dictionary whose indexer gives null for a missing key.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }
        public Hashtable(int capacity) : base(capacity) { }

        public new object this[object key]
        {
            get { object v; return TryGetValue(key, out v) ? v : null; }
            set { base[key] = value; }
        }

        public object Clone()
        {
            var h = new Hashtable();
            foreach (var kv in this) h[kv.Key] = kv.Value;
            return h;
        }

        public override string ToString()
        {
            var parts = new List<string>();
            foreach (var kv in this) parts.Add(kv.Key + "=" + kv.Value);
            return "{" + string.Join(", ", parts) + "}";
        }

        // Merges props (null values remove keys); false and no change when an expected value differs.
        internal bool MergeChecked(Hashtable props, Hashtable expected)
        {
            if (expected != null)
                foreach (var kv in expected)
                    if (!Equals(this[kv.Key], kv.Value)) return false;
            if (props == null) return true;
            foreach (var kv in props)
            {
                if (kv.Value == null) Remove(kv.Key);
                else this[kv.Key] = kv.Value;
            }
            return true;
        }
    }
}
