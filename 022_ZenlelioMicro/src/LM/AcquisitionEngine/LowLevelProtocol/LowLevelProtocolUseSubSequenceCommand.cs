/*
 * A step that calls a subsequence by its key, saved as a single attribute.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
    public class LowLevelProtocolUseSubSequenceCommand : LowLevelProtocolCommand
    {
        public LowLevelProtocolUseSubSequenceCommand()
                : this(string.Empty, "", "")
        {
        }

        public LowLevelProtocolUseSubSequenceCommand(string owner = "", string name = "", string subRoutineName = "")
            : base(owner, name)
        {
            SubRoutineKey = subRoutineName;
        }
        #region Properties

        public string SubRoutineKey { get; set; }
        #endregion Properties

        /// <summary>
        /// The key is stored under the attribute name Key, not SubRoutineKey, so saving and loading
        /// must change together.
        /// </summary>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // attributes
            st.SetAttributeValue("Key", SubRoutineKey);
        }

        /// <summary>
        /// A missing Key attribute loads as an empty string.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            
            // load attributes
            SubRoutineKey = st.GetAttributeValue("Key", string.Empty);
        }

    }
}
