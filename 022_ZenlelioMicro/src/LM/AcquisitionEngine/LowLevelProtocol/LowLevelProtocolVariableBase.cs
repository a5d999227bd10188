/*
 * Supplies the shared Id handling for typed protocol variables. The public save and load methods
 * write or read "VariableId" and then call the protected SaveToXmlCore and LoadFromXmlCore hooks,
 * which subclasses override to store their value. Loading always resets first, and any exception
 * from storage or a hook is caught and logged as a warning.
 */
using Zenlelio.Micro;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    #region LowLevelProtocolVariableBase

    public class LowLevelProtocolVariableBase : IXPersistable
    {
        #region meta

        public LowLevelProtocolVariableBase()
        {
            // Reset is virtual and runs here, before any subclass constructor body.
            Reset();
        }

        public string Id
        {
            get { return _id; }
        }

        public virtual void Reset()
        {
            _id = "unknown";
        }

        public virtual string ToStringEx()
        {
            return _id;
        }

        #endregion meta

        #region IXPersistable

        public void SaveToXml(IXStorage st)
        {
            try
            {
                // With an empty Id nothing is written, not even the subclass value, so the hook
                // only ever runs after the id attribute has been set.
                if(Id.Length > 0)
                {
                    st.SetAttributeValue("VariableId", Id);

                    SaveToXmlCore(st);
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

        public void LoadFromXml(IXStorage st)
        {
            // If an exception is thrown before the id is read, the Id is left as "unknown" rather
            // than keeping the previous one.
            Reset(); // clear prior to load

            try
            {
                _id = st.GetAttributeValue("VariableId", string.Empty);

                if(string.IsNullOrEmpty(_id))
                {
                    Log.Error("LoadFromXmlCore(): missing or invalid \"VariableId\" attribute found!");
                }

                LoadFromXmlCore(st);
            }
            catch(System.Exception e)
            {
                Log.WarnFormat("LoadFromXml(): Caught exception: {0}", e.Message);
            }
        }

        protected virtual void SaveToXmlCore(IXStorage st)
        {}

        protected virtual void LoadFromXmlCore(IXStorage st)
        {}

        #endregion IXPersitable

        #region Fields

        private string _id;

        #endregion Fields

        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(LowLevelProtocolVariableBase));
    }

    #endregion LowLevelProtocolVariableBase
}
