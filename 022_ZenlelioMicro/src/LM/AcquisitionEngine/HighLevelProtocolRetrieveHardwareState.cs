/*
 * Protocol node for retrieving the hardware state, with a single option, ExcludeXYZ. The option is
 * set in the constructor, can be changed later through the public setter, and is the only value
 * this node saves. Like the restore node it derives from HighLevelProtocolBase, so it registers no
 * component and keeps no experiment state.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    using Zenlelio.Micro.AcquisitionEngine;

    /// <summary>
    /// Retrieves the all possible setups.
    /// </summary>
    public class HighLevelProtocolRetrieveHardwareState : HighLevelProtocolBase
    {
        /// <summary>
        /// Defines the name of the macro
        /// (e.g. used in check-in reports)
        /// </summary>
        public const string Name = "RetrieveHardwareState";

        /// <summary>
        /// Initializes a new instance of the <see cref="HighLevelProtocolRetrieveHardwareState"/> class.
        /// </summary>
        /// <param name="context">Experiment context</param>
        /// <param name="excludeXYZ">Flag, whether the XYZ position should be excluded from the retrieving operation.</param>
        public HighLevelProtocolRetrieveHardwareState(ExperimentContext context, bool excludeXYZ)
            : base(context)
        {
            // Stored as given; there is no default, so the caller must choose.
            this.ExcludeXYZ = excludeXYZ;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the XYZ position of stage and focus should be excluded from the retrieving operation.
        /// </summary>
        public bool ExcludeXYZ { get; set; }

        #region IAcquisitionModeProtocol Members

        /// <summary>
        /// Gets the instruction.
        /// </summary>
        /// <value>The instruction.</value>
        public override string GetName()
        {
            // Also names its element when saved as branch content. Its pairing with
            // RestoreHardwareState is by name only, since nothing here links the two nodes.
            return HighLevelProtocolRetrieveHardwareState.Name;
        }

        /// <summary>
        /// Text for informal purposes only.
        /// </summary>
        /// <returns>Name String for informal purposes only</returns>
        public override string ToString()
        {
            return "HighLevelProtocolRetrieveHardwareState";
        }

        /// <summary>
        /// Saves all properties to XML inside the class
        /// </summary>
        /// <param name="st">IXStorage used for storing all data</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            st.RemoveNodes();
            // The bool is passed directly to SetAttributeValue, whereas ApplyParameters converts
            // UseTrigger to text through PropertyConverter first.
            st.SetAttributeValue("ExcludeXYZ", this.ExcludeXYZ);
        }

        #endregion IAcquisitionModeProtocol Members
    }
}
