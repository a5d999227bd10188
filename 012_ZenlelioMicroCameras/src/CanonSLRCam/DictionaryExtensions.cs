// Added (absent from the first commit): the reverse lookup that the Canon driver uses on its name tables (key of a display name).
using System.Collections.Generic;

namespace Zenlelio.Micro.Cameras.CanonSLRCam
{
    internal static class DictionaryExtensions
    {
        /// <summary>
        /// Finds the first key whose value is the given text; false (and the default key) when there is none.
        /// </summary>
        public static bool FindKeyByValue<TKey>(this Dictionary<TKey, string> dictionary, string value, out TKey key)
        {
            foreach (KeyValuePair<TKey, string> pair in dictionary)
            {
                if (pair.Value == value)
                {
                    key = pair.Key;
                    return true;
                }
            }

            key = default(TKey);
            return false;
        }
    }
}
