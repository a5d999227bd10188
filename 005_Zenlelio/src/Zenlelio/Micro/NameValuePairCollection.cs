using System.Collections.ObjectModel;

namespace Zenlelio.Micro
{
    /// <summary>
    /// The metadata entries of a <see cref="Parameter"/>, in the order they were added.
    /// </summary>
    public class NameValuePairCollection : Collection<NameValuePair>
    {
        /// <summary>
        /// Copies the collection and each of its pairs, so a change to a copy's entry leaves this one as it is.
        /// </summary>
        public NameValuePairCollection Clone()
        {
            var clone = new NameValuePairCollection();
            foreach (NameValuePair pair in this)
            {
                clone.Add(new NameValuePair(pair.Name, pair.Value));
            }

            return clone;
        }
    }
}
