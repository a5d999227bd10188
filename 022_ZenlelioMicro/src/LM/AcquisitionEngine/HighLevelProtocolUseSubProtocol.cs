/*
 * Represents a step that refers to another protocol by name. Saving writes only SubProtocolName,
 * and this class neither saves nor compresses the SubProtocol list it holds.
 */
using Zenlelio.Micro.AcquisitionEngine;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public class HighLevelProtocolUseSubProtocol : HighLevelProtocolBase
    {
        public const string Name = "UseSubProtocol";
        string data = string.Empty;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="context"></param>
        public HighLevelProtocolUseSubProtocol(ExperimentContext context)
            : base(context)
        {
        }


        /// <summary>
        /// SubProtocol is not part of the saved form; only SubProtocolName links the step to that
        /// protocol in storage.
        /// </summary>
        public HighLevelProtocolList SubProtocol { get; set; }
        public string SubProtocolName { get; set; }

        /// <summary>
        /// return the mnemonic name of the protocol entry
        /// </summary>
        /// <returns></returns>
        public override string GetName()
        {
            return Name;
        }

        public override string ToString()
        {
            return "HighLevelProtocolUseSubProtocol";
        }


        /// <summary>
        /// save the object into an xml storage
        /// </summary>
        /// <param name="st"></param>
        protected override void SaveToXmlCore(Micro.IXStorage st)
        {
            st.RemoveNodes();

            st.SetAttributeValue("SubProtocolName", SubProtocolName);
        }
    }
}
