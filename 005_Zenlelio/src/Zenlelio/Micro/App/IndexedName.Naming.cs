/*
 * The rest of IndexedName that the slide scanner's naming rules use: the suffix (%S), a preview of
 * the next name, the index widths to choose from, and the settings as XML.
 */
using System.Linq;

namespace Zenlelio.Micro.App
{
    public partial class IndexedName : IXPersistable
    {
        /// <summary>
        /// The index widths that the %I token supports.
        /// </summary>
        private static readonly int[] SupportedDigits = Enumerable.Range(1, 5).ToArray();

        /// <summary>
        /// Gets or sets the suffix (token %S).
        /// </summary>
        public string Suffix { get; set; }

        /// <summary>
        /// Gets or sets the text that stands for the original name (token %N) in <see cref="Preview"/>.
        /// </summary>
        public string OriginalPreviewName { get; set; }

        /// <summary>
        /// Gets the next name as the current settings make it, without counting the index on.
        /// </summary>
        public string Preview
        {
            get { return MakeName(string.Empty, OriginalPreviewName); }
        }

        /// <summary>
        /// Gets the numbers of digits that the index can have.
        /// </summary>
        public int[] Digits
        {
            get { return (int[])SupportedDigits.Clone(); }
        }

        public void LoadFromXml(IXStorage st)
        {
            Format = st.GetElementValue("Format", Format);
            Prefix = st.GetElementValue("Prefix", Prefix);
            Suffix = st.GetElementValue("Suffix", Suffix);
            NumberOfDigits = st.GetElementValue("NumberOfDigits", NumberOfDigits);
            CurrentIndex = st.GetElementValue("CurrentIndex", CurrentIndex);
            IsIndexPersisted = st.GetElementValue("IsIndexPersisted", IsIndexPersisted);
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetElementValue("Format", Format ?? string.Empty);
            st.SetElementValue("Prefix", Prefix ?? string.Empty);
            st.SetElementValue("Suffix", Suffix ?? string.Empty);
            st.SetElementValue("NumberOfDigits", NumberOfDigits);
            st.SetElementValue("CurrentIndex", CurrentIndex);
            st.SetElementValue("IsIndexPersisted", IsIndexPersisted);
        }
    }
}
