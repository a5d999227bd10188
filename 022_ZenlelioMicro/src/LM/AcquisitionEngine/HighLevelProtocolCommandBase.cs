/*
 * Base for protocol commands that target one hardware component. On construction it stores the
 * component, keeps a cloned snapshot of the context's experiment state, and registers the
 * component id with the protocol description. On save it writes the component id and state as
 * attributes. A null component marks a group command and is neither registered nor saved.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    using Zenlelio.Micro.AcquisitionEngine;
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Hardware;

    /// <summary>
    /// Thats the base class of all high level protocol commands.
    /// </summary>
    public abstract class HighLevelProtocolCommandBase : HighLevelProtocolBase
    {
        private ExperimentStateData experimentState;

        /// <summary>
        /// Initializes a new instance of the <see cref="HighLevelProtocolCommandBase"/> class.
        /// </summary>
        /// <param name="context">Experiment context</param>
        /// <param name="component">IHardwareComponent that is referenced by the command, can be <code>null</code> for composite.</param>
        protected HighLevelProtocolCommandBase(ExperimentContext context, IHardwareComponent component)
            : base(context)
        {
            this.Component = component;
            // The value passes through the private setter, which calls Clone a second time. A null
            // context throws here.
            this.ExperimentState = context.ExperimentState.Clone() as ExperimentStateData;

            // If we have no component, its a group - we dont register component id
            if (this.Component != null)
            {
                // This needs ProtocolDescription to resolve, so a command with a component must be
                // built in a context whose experiment block is an AcquisitionBlockData.
                this.ProtocolDescription.RegisterComponent(component.ComponentId);
            }
        }

        /// <summary>
        /// Gets the HardwareComponent involved in this command (or null)
        /// </summary>
        public IHardwareComponent Component { get; private set; }

        /// <summary>
        /// Gets the experiment state - i.e:  pull, push
        /// </summary>
        /// <value>The acquisition state.</value>
        public ExperimentStateData ExperimentState
        {
            get
            {
                return this.experimentState;
            }

            private set
            {
                // A null value leaves the field unchanged, and so does a Clone result that is not
                // ExperimentStateData. On a new command the field then stays null.
                if (value != null)
                {
                    this.experimentState = value.Clone() as ExperimentStateData;
                }
            }
        }

        /// <summary>
        /// Saves all properties to XML inside the class
        /// </summary>
        /// <param name="st">IXStorage used for storing all data</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            // Runs before the attributes are set. Derived classes call it once more before calling
            // this base method.
            st.RemoveNodes();

            if (this.Component != null)
            {
                st.SetAttributeValue("ComponentId", this.Component.ComponentId);
            }

            if (this.ExperimentState != null)
            {
                st.SetAttributeValue("State", this.ExperimentState.ToString());
            }
        }
    }
}
