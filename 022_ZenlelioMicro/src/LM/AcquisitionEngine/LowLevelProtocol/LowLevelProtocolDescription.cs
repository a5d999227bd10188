/*
 * Saves an optional protocol to an XML store; loading always throws, so data only goes out.
 */
using System;

namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    public class LowLevelProtocolDescription : IXPersistable
    {
        public LowLevelProtocol Protocol { get; set; }

        #region IXPersistable Members
        void IXPersistable.LoadFromXml(IXStorage st)
        {
            throw new NotSupportedException();
        }
        void IXPersistable.SaveToXml(IXStorage st)
        {
            // Clearing first means a null Protocol saves an empty node rather than leaving earlier
            // data.
            st.RemoveNodes();

            if (Protocol != null)
            {
                st.SaveAddElementData("Protocol", Protocol);
            }

        }
        #endregion
    }
}
