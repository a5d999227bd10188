namespace Zenlelio.Micro.Metadata
{
    using System.Diagnostics;

    /// <summary>
    /// Simple class that allow referencing to objects of type <see cref="IMPersistable"/>.
    /// </summary>
    [DebuggerDisplay("{GetType().Name} => {this.Id}")]
    public class ObjectReference : IXPersistable
    {
        private string id;

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        public string Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        public ObjectReference Clone()
        {
            ObjectReference retData = new ObjectReference();
            retData.Id = this.Id;
            return retData;
        }

        /// <inheritdoc />
        public void SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("Id", this.Id);
        }

        /// <inheritdoc />
        public void LoadFromXml(IXStorage st)
        {
            // A missing attribute loads as an empty string, never null, while a freshly created
            // reference has a null Id.
            this.id = st.GetAttributeValue("Id", string.Empty);
        }
    }
}
