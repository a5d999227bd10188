/*
 * Holds one named floating-point variable and saves or loads it as the "VariableId" and "Value"
 * attributes of an IXStorage element. Missing data is logged as an error, and any exception from
 * storage is caught and logged as a warning.
 */
using Zenlelio.Micro;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    #region LowLevelProtocolVariable

    public class LowLevelProtocolVariable : IXPersistable
    {
        public string Id
        {
            get { return _id; }
        }

        public double Value { get; set; }

        #region Overrides of IXPersitable

        public virtual void SaveToXml(IXStorage st)
        {
            try
            {
                // Id is written before the value, so a saved element always carries its key. With
                // an empty Id, neither attribute is written.
                if(Id.Length > 0)
                {
                    st.SetAttributeValue("VariableId", Id);

                    st.SetAttributeValue("Value", Value);
                }
                else
                {
                    Log.Error("SaveToXml(): empty varialbe id must not be serialized!");
                }
            }
            catch(System.Exception e)
            {
                Log.WarnFormat("SaveToXml(): Caught exception: {0}", e.Message);
            }
        }

        public virtual void LoadFromXml(IXStorage st)
        {
            try
            {
                // Nothing is reset before this point, so if storage throws before this assignment,
                // the previous Id is kept.
                _id = st.GetAttributeValue("VariableId", string.Empty);

                if(string.IsNullOrEmpty(_id))
                {
                    Log.Error("LoadFromXmlCore(): missing or invalid \"VariableId\" attribute found!");
                }

                // Negative infinity is the default for an absent attribute, so a stored value of
                // negative infinity is also logged as missing.
                Value = st.GetAttributeValue("Value", double.NegativeInfinity);

                if(double.IsNegativeInfinity(Value))
                {
                    Log.Error("LoadFromXmlCore(): missing or invalid \"Value\" attribute found!");
                }
            }
            catch(System.Exception e)
            {
                Log.WarnFormat("LoadFromXml(): Caught exception: {0}", e.Message);
            }
        }

        #endregion Overrides of IXPersitable

        #region Fields

        /// <summary>
        /// Starts as "unknown", and because Id has no setter, only loading can change it.
        /// </summary>
        private string _id = "unknown";

        #endregion Fields

        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(LowLevelProtocolVariable));
    }

    #endregion LowLevelProtocolVariable
}
