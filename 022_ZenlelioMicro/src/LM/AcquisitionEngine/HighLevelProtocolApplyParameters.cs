/*
 * Command that applies a parameter collection to one component. It has flags for triggering the
 * higher-level component and for keeping the command out of merging. The parameters are registered
 * with the protocol description and only their id is kept, so Parameters is looked up again on
 * every read. Saving writes the base attributes plus the id and the trigger flag.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    using System;
    using Zenlelio.Micro.AcquisitionEngine;
    using Zenlelio.Micro.Hardware;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Execution of arbitrary parameters on a specific camera or non-camera component.
    /// </summary>
    public class HighLevelProtocolApplyParameters : HighLevelProtocolCommandBase
    {
        /// <summary>
        /// Defines the name of the macro
        /// (e.g. used in check-in reports)
        /// </summary>
        public const string Name = "ApplyParameters";

        /// <summary>
        /// Initializes a new instance of the <see cref="HighLevelProtocolApplyParameters" /> class.
        /// </summary>
        /// <param name="context">Experiment context</param>
        /// <param name="component">HardwareComponent to apply parameters to</param>
        /// <param name="parameters">parameters to apply before aquire</param>
        public HighLevelProtocolApplyParameters(ExperimentContext context, IHardwareComponent component, ParameterCollection parameters)
            : base(context, component)
        {
            // The base constructor has already resolved ProtocolDescription when a component was
            // given. The returned id is all that is stored.
            this.ParametersId = this.ProtocolDescription.RegisterParameters(parameters);
            // This three-argument form always triggers and allows merging, the same as passing
            // true and false to the other constructor.
            this.UseTrigger = true;
            this.DontMerge = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HighLevelProtocolApplyParameters" /> class.
        /// </summary>
        /// <param name="context">Experiment context</param>
        /// <param name="component">HardwareComponent to apply parameters to</param>
        /// <param name="parameters">parameters to apply before aquire</param>
        /// <param name="useTrigger">Trigger the higher level component after applying the parameters.</param>
        /// <param name="dontMerge"> True if the command must not optimized (e.g. when a camera is not able to capture the command itself.</param>
        public HighLevelProtocolApplyParameters(ExperimentContext context, IHardwareComponent component, ParameterCollection parameters, bool useTrigger, bool dontMerge = false)
            : base(context, component)
        {
            this.ParametersId = this.ProtocolDescription.RegisterParameters(parameters);
            this.UseTrigger = useTrigger;
            this.DontMerge = dontMerge;
        }

        /// <summary>
        /// Gets or sets the id of the registered parameters.
        /// </summary>
        /// <value>The id under which the parameters are registered in the protocol description</value>
        public int ParametersId { get; set; }

        /// <summary>
        /// Gets the parameters
        /// </summary>
        /// <value>The parameters to pass to the <code>Component</code></value>
        public ParameterCollection Parameters
        {
            get
            {
                // Looks up by ParametersId each time, so reassigning ParametersId through its
                // public setter changes what is returned.
                return this.ProtocolDescription.GetParametersById(this.ParametersId);
            }
        }

        /// <summary>
        /// Gets the UseTrigger
        /// </summary>
        /// <value>True iff the higher level hardware component should be triggered</value>
        public bool UseTrigger { get; private set; }

        /// <summary>
        /// Gets a value indicating whether [dont merge].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [dont merge]; otherwise, <c>false</c>.
        /// </value>
        public bool DontMerge
        {
            get;
            private set;
        }

        #region IAcquisitionModeProtocol Members

        /// <summary>
        /// Gets the instruction.
        /// </summary>
        /// <value>The instruction.</value>
        public override string GetName()
        {
            // Also the element name when a Branch saves this command as content.
            return HighLevelProtocolApplyParameters.Name;
        }

        /// <summary>
        /// Text for informal purposes only
        /// </summary>
        /// <returns>Name String for informal purposes only</returns>
        public override string ToString()
        {
            // Needs a non-null Component; a command built without one throws here.
            return "HighLevelProtocolApplyParameters [" + this.Component.ComponentId + "]";
        }

        /// <summary>
        /// Saves all properties to XML inside the class
        /// </summary>
        /// <param name="st">The IXStorage instance.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            // The storage is cleared here and again in the base method, before the base writes
            // ComponentId and State. The parameters are referenced by Id rather than written out.
            st.RemoveNodes();
            base.SaveToXmlCore(st);
            st.SetAttributeValue("Id", this.ParametersId.ToString());
            st.SetAttributeValue("UseTrigger", PropertyConverter.GetInvariantStringFromBoolean(this.UseTrigger));
        }

        #endregion IAcquisitionModeProtocol Members
    }
}
