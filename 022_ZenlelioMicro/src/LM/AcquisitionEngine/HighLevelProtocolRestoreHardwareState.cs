/*
 * Protocol node for restoring the hardware state. It carries no data beyond its context, so saving
 * yields an empty element. It derives from HighLevelProtocolBase rather than the command base, so
 * it has no component and no experiment state.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    using Zenlelio.Micro.AcquisitionEngine;

    /// <summary>
    /// Restores the entire setup to the last setting of a HighLevelProtocolRetrieveHardwareState command.
    /// </summary>
    public class HighLevelProtocolRestoreHardwareState : HighLevelProtocolBase
    {
        /// <summary>
        /// Defines the name of the macro
        /// (e.g. used in check-in reports)
        /// </summary>
        public const string Name = "RestoreHardwareState";

        /// <summary>
        /// Initializes a new instance of the <see cref="HighLevelProtocolRestoreHardwareState"/> class.
        /// </summary>
        /// <param name="context">Experiment context</param>
        public HighLevelProtocolRestoreHardwareState(ExperimentContext context)
            : base(context)
        {
        }

        #region IAcquisitionModeProtocol Members

        /// <summary>
        /// Gets the instruction.
        /// </summary>
        /// <value>The instruction.</value>
        public override string GetName()
        {
            // Also names its element when saved as branch content.
            return HighLevelProtocolRestoreHardwareState.Name;
        }

        /// <summary>
        /// Text for informal purposes only.
        /// </summary>
        /// <returns>Name String for informal purposes only</returns>
        public override string ToString()
        {
            return "HighLevelProtocolRestoreHardwareState";
        }

        /// <summary>
        /// Saves all properties to XML inside the class
        /// </summary>
        /// <param name="st">IXStorage used for storing all data</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            // Clears the storage and adds nothing, so the element carries no attributes.
            st.RemoveNodes();
        }

        #endregion IAcquisitionModeProtocol Members
    }
}
