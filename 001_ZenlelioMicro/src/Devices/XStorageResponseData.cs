/*
 * Payload of a response that hands over a stored configuration (e.g. the microscope or the
 * devices configuration) as it is: saving writes the content of the storage, loading keeps it.
 */
namespace Zenlelio.Micro.Devices
{
    public class XStorageResponseData : IXPersistable
    {
        public XStorageResponseData()
        {
        }

        public XStorageResponseData(IXStorage storage)
        {
            this.Storage = storage;
        }

        public IXStorage Storage { get; private set; }

        public void LoadFromXml(IXStorage st)
        {
            this.Storage = st;
        }

        public void SaveToXml(IXStorage st)
        {
            if (this.Storage == null)
            {
                return;
            }

            foreach (string name in this.Storage.GetAttributeNames())
            {
                st.SetAttributeValue(name, this.Storage.GetAttributeValue(name, string.Empty));
            }

            IXStorage copy = this.Storage.Clone();
            foreach (IXStorage child in GetChildren(copy))
            {
                st.AddElement(child);
            }
        }

        private static System.Collections.Generic.IEnumerable<IXStorage> GetChildren(IXStorage storage)
        {
            System.Xml.Linq.XElement element = storage.StorageElement as System.Xml.Linq.XElement;
            if (element == null)
            {
                yield break;
            }

            foreach (System.Xml.Linq.XElement child in element.Elements())
            {
                yield return new XStorage(child);
            }
        }
    }
}
