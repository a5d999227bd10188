/*
 * Acquire-image command for a camera component. It reuses all of HighLevelProtocolApplyParameters,
 * including saving, and changes only its name and text. It is always built with the three-argument
 * base constructor, so it triggers and may be merged.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    using System;
    using Zenlelio.Micro.AcquisitionEngine;
    using Zenlelio.Micro.Hardware;

    /// <summary>
    /// Acquire command given to a camera hardware component. 
    /// It allows to apply various parameter to the camera before acquiring an image. 
    /// </summary>
    public class HighLevelProtocolAcquireImage : HighLevelProtocolApplyParameters
    {
        /// <summary>
        /// Defines the name of the macro
        /// (e.g. used in check-in reports)
        /// </summary>
        public const string Name = "AcquireImage";

        /// <summary>
        /// Initializes a new instance of the <see cref="HighLevelProtocolAcquireImage" /> class.
        /// </summary>
        /// <param name="context">Experiment context</param>
        /// <param name="component">HardwareComponent to apply parameters to</param>
        /// <param name="parameters">parameters to apply before aquire</param>
        public HighLevelProtocolAcquireImage(ExperimentContext context, IHardwareComponent component, ParameterCollection parameters)
            : base(context, component, parameters)
        {
        }

        #region IAcquisitionModeProtocol Members

        /// <summary>
        /// Gets the instruction.
        /// </summary>
        /// <value>The instruction.</value>
        public override string GetName()
        {
            // Returns its own Name constant, so a Branch saves this command under a different
            // element name from a plain apply-parameters command.
            return HighLevelProtocolAcquireImage.Name;
        }

        /// <summary>
        /// Text for informal purposes only
        /// </summary>
        /// <returns>Name String for informal purposes only</returns>
        public override string ToString()
        {
            // Like the base text, this needs a non-null Component.
            return "HighLevelProtocolAcquireImage [" + this.Component.ComponentId + "]";
        }

        #endregion IAcquisitionModeProtocol Members
    }
}
