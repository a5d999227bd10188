namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// One appliance of an image (a device- or application-specific part of its metadata), known
    /// by its id ("SIM:1", "Topography:1" …), with its data.
    /// </summary>
    public class Appliance : IXPersistable
    {
        private ApplianceData data;

        public string Id { get; set; }

        /// <summary>
        /// Gets whether the appliance holds data.
        /// </summary>
        public bool HasData
        {
            get { return this.data != null && this.data.HasContent; }
        }

        /// <summary>
        /// Gets or sets the data; read, it is created when missing.
        /// </summary>
        public ApplianceData Data
        {
            get
            {
                if (this.data == null)
                {
                    this.data = new ApplianceData();
                }

                return this.data;
            }

            set
            {
                this.data = value;
            }
        }

        public Appliance Clone()
        {
            return new Appliance { Id = this.Id, data = this.data != null ? this.data.Clone() : null };
        }

        public void LoadFromXml(IXStorage st)
        {
            this.Id = st.GetAttributeValue("Id", string.Empty);
            this.data = null;
            if (st.HasElement("Data"))
            {
                st.LoadElementData("Data", this.Data);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("Id", this.Id);
            if (this.HasData)
            {
                st.SaveElementData("Data", this.data);
            }
            else
            {
                st.RemoveElement("Data");
            }
        }
    }
}
