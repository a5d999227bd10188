/*
 * Pairs a binary data block with the name of its attachment; the Data setter keeps the name equal
 * to the block's Name, or empty when the block is removed. Only the attachment name is written to
 * and read from XML, under "AttachmentName"; the binary block itself is not part of the XML.
 */
using CyriTix;

namespace Zenlelio.Micro.Metadata
{
    public class PositionBinaryList : IXPersistable
    {
        private string attachmentName;

        private BinaryData data;

        public BinaryData Data
        {
            get
            {
                return this.data;
            }

            set
            {
                if (value != null)
                {
                    this.data = value;
                    this.attachmentName = value.Name;
                }
                else
                {
                    this.data = null;
                    this.attachmentName = string.Empty;
                }
            }
        }

        public PositionBinaryList Clone()
        {
            PositionBinaryList clone = new PositionBinaryList();
            // The name is copied even when there is no data, so a list filled only from XML keeps
            // its name in the clone.
            clone.attachmentName = this.attachmentName;

            if (this.data != null)
            {
                clone.data = this.data.Clone();
            }

            return clone;
        }

        public void LoadFromXml(IXStorage st)
        {
            // Reads only the name and leaves data as it is.
            this.attachmentName = st.GetElementValue("AttachmentName", string.Empty);
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetElementValue("AttachmentName", this.attachmentName);
        }
    }
}
