/*
 * Builds tasks for the laser line only when triggering is not hardware-driven. If a command has no
 * experiment state, or the executer runs under hardware triggering, it gets no task list. All
 * other commands go to the base executer.
 */
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Components.MtbRt;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// Low level protocol executer for MtbRtLaserLine
    /// </summary>
    [LowLevelProtocolExecuter(typeof(MtbRtLaserLine))]
    public class MtbRtLaserLineLowLevelProtocolExecuter : LowLevelProtocolExecuterBase
    {
        #region Memer

        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(MtbRtLaserLineLowLevelProtocolExecuter));

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="MtbRtLaserLineLowLevelProtocolExecuter"/> class.
        /// </summary>
        /// <param name="component">The component.</param>
        public MtbRtLaserLineLowLevelProtocolExecuter(IHardwareComponent component)
            : base(component)
        {
        }

        #endregion

        #region ILowLevelProtocolExecuter Members

        /// <summary>
        /// Create protocol tasks for the command.
        /// </summary>
        /// <param name="command">Command to add.</param>
        /// <param name="data">Additional data needed to add the command.</param>
        /// <returns>List of tasks to during acquisition made from command.</returns>        
        public override LowLevelProtocolTaskList CreateTasks(HighLevelProtocolCommandBase command, params object[] data)
        {
            if (command.ExperimentState == null)
            {
                return null;
            }

            // Under hardware triggering every command yields null, pause and resume commands
            // included, so no task list comes from this executer.
            if (this.TriggerMode == ExperimentTriggerMode.Hardware)
            {
                return null;
            }

            return base.CreateTasks(command, data);
        }
        #endregion ILowLevelProtocolExecuter Members
    } // MtbRtLaserLineLowLevelProtocolExecuter

} // Zenlelio.Micro.LM.AcquisitionEngine
