// Stand-in for WPF's System.Windows.ResourceDictionary under Mono (runtime only): keyed resources with merged dictionaries, which the application context and its themes hold.
using System.Collections;
using System.Collections.ObjectModel;

namespace System.Windows
{
    public class ResourceDictionary
    {
        private readonly Hashtable entries = new Hashtable();

        public Collection<ResourceDictionary> MergedDictionaries { get; } = new Collection<ResourceDictionary>();

        public object this[object key]
        {
            get
            {
                if (entries.ContainsKey(key))
                    return entries[key];
                // The dictionary merged last wins.
                for (int i = MergedDictionaries.Count - 1; i >= 0; i--)
                {
                    if (MergedDictionaries[i] != null && MergedDictionaries[i].Contains(key))
                        return MergedDictionaries[i][key];
                }
                return null;
            }
            set { entries[key] = value; }
        }

        public bool Contains(object key)
        {
            return entries.ContainsKey(key);
        }
    }
}
