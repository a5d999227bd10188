/*
 * The spectral database: the filter records and the filter set records that refer to them.
 * Stored as one element with a "Filter" child per filter and a "Filterset" child per filter set.
 */
using System.Collections.Generic;

namespace Zenlelio.Micro.Devices
{
    public class SpectralDatabase : IXPersistable
    {
        private readonly List<FilterRecord> filterRecords = new List<FilterRecord>();

        private readonly List<FiltersetRecord> filtersetRecords = new List<FiltersetRecord>();

        public IList<FilterRecord> FilterRecords
        {
            get { return filterRecords; }
        }

        public IList<FiltersetRecord> FiltersetRecords
        {
            get { return filtersetRecords; }
        }

        public void LoadFromXml(IXStorage st)
        {
            filterRecords.Clear();
            foreach (IXStorage element in st.GetElements("Filter"))
            {
                var filter = new FilterRecord();
                filter.LoadFromXml(element);
                filterRecords.Add(filter);
            }

            filtersetRecords.Clear();
            foreach (IXStorage element in st.GetElements("Filterset"))
            {
                var filterset = new FiltersetRecord();
                filterset.LoadFromXml(element);
                filtersetRecords.Add(filterset);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            foreach (FilterRecord filter in filterRecords)
            {
                filter.SaveToXml(st.AddElement("Filter"));
            }

            foreach (FiltersetRecord filterset in filtersetRecords)
            {
                filterset.SaveToXml(st.AddElement("Filterset"));
            }
        }
    }
}
