/*
 * Wraps another executer, set through ParentExecuter, and chains each lifecycle call to it after
 * running the base step on this object. Callers see the wrapped executer's answer, and the base
 * results of EndSetup, Start and Stop are discarded. Without a ParentExecuter, EndSetup, Start and
 * Stop report false, while BeginSetup just returns.
 */
using System.Linq;

using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// Decorator class to focus and stabilize. It is processed decorating a LowLevelProtocolExecuterBase.
    /// </summary>
    public abstract class LowLevelProtocolCompoundExecuter : LowLevelProtocolExecuterBase
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(LowLevelProtocolCompoundExecuter));

        /// <summary>
        /// Initializes a new instance of the LowLevelProtocolCompoundExecuter class.
        /// </summary>
        protected LowLevelProtocolCompoundExecuter(IHardwareComponent component)
            : base(component)
        {
        }

        /// <summary>
        /// Gets/sets the Executer to decorate
        /// </summary>
        public ILowLevelProtocolExecuter ParentExecuter { get; set; }

        /// <summary>
        /// Prepares the component for the following action.
        /// </summary>
        public override void BeginSetup(ExperimentTriggerMode triggerMode)
        {
            log.DebugFormat("{0}BeginSetup( triggerMode:{1} )", this, triggerMode);
            base.BeginSetup(triggerMode);

            // The base setup on this object has already run even when no wrapped executer is set.
            if (null == ParentExecuter)
                return;

            ParentExecuter.BeginSetup(triggerMode);
        }

        /// <summary>
        /// Releases the component from preparation for following action.
        /// </summary>
        public override bool EndSetup()
        {
            log.DebugFormat("{0}EndSetup()", this);

            base.EndSetup();

            // Reports false here although this object's own base EndSetup has completed.
            if (null == ParentExecuter)
                return false;

            return ParentExecuter.EndSetup();
        }

        /// <summary>
        /// Starts the current mode.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <returns>
        /// true in case of success else false
        /// </returns>
        public override bool Start(out string description)
        {
            log.DebugFormat(ToString() + "Start()");
            // The description from the base start is overwritten by the wrapped executer's, except
            // when none is set.
            base.Start(out description);

            if (null == ParentExecuter)
                return false;
            return ParentExecuter.Start(out description);
        }

        /// <summary>
        /// Stops the current mode.
        /// </summary>
        /// <returns>
        /// true in case of success else false
        /// </returns>
        public override bool Stop()
        {
            log.DebugFormat("{0}Stop()", this);

            // This object is stopped first, then the wrapped executer.
            base.Stop();

            if (null == ParentExecuter)
                return false;
            return ParentExecuter.Stop();
        }
    }
}
