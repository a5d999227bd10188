/*
 * One filter set of the spectral database: its id, its name and the ids of its excitation
 * filters, beam splitters and emission filters, which refer to FilterRecord ids. Stored as a
 * "Filterset" element with one child element per referenced id.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.Devices
{
    public class FiltersetRecord : IXPersistable
    {
        public FiltersetRecord()
        {
            ExcitationFilterIds = new List<string>();
            BeamSplitterIds = new List<string>();
            EmissionFilterIds = new List<string>();
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public List<string> ExcitationFilterIds { get; private set; }

        public List<string> BeamSplitterIds { get; private set; }

        public List<string> EmissionFilterIds { get; private set; }

        public void LoadFromXml(IXStorage st)
        {
            Id = st.GetAttributeValue("Id", string.Empty);
            Name = st.GetAttributeValue("Name", string.Empty);
            LoadIds(st, "ExcitationFilter", ExcitationFilterIds);
            LoadIds(st, "BeamSplitter", BeamSplitterIds);
            LoadIds(st, "EmissionFilter", EmissionFilterIds);
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("Id", Id);
            st.SetAttributeValue("Name", Name);
            SaveIds(st, "ExcitationFilter", ExcitationFilterIds);
            SaveIds(st, "BeamSplitter", BeamSplitterIds);
            SaveIds(st, "EmissionFilter", EmissionFilterIds);
        }

        private static void LoadIds(IXStorage st, string elementName, List<string> ids)
        {
            ids.Clear();
            foreach (IXStorage element in st.GetElements(elementName))
            {
                ids.Add(element.GetAttributeValue("Id", string.Empty));
            }
        }

        private static void SaveIds(IXStorage st, string elementName, List<string> ids)
        {
            foreach (string id in ids)
            {
                st.AddElement(elementName).SetAttributeValue("Id", id);
            }
        }
    }
}
