/*
 * One filter of the spectral database: its id, its name and its transmission spectrum. Stored as
 * a "Filter" element with Id and Name attributes and the spectrum as exeml data.
 */
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.Devices
{
    public class FilterRecord : IXPersistable
    {
        public FilterRecord()
        {
            Data = new TransmittanceDataCollection();
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public TransmittanceDataCollection Data { get; set; }

        public void LoadFromXml(IXStorage st)
        {
            Id = st.GetAttributeValue("Id", string.Empty);
            Name = st.GetAttributeValue("Name", string.Empty);
            Data = new TransmittanceDataCollection();
            Data.LoadFromXml(st);
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("Id", Id);
            st.SetAttributeValue("Name", Name);
            Data.SaveToXml(st);
        }
    }
}
