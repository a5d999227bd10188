namespace Zenlelio.Micro.AcquisitionEngine
{
    using Zenlelio.Micro.LM.AcquisitionEngine;

    /// <summary>
    /// A pause experiment execution controller.
    /// </summary>
    internal sealed class PauseExperimentExecutionController : ExperimentExecutionController, IContextEntry
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PauseExperimentExecutionController"/> class.
        /// </summary>
        /// <param name="context">The experiment context.</param>
        public PauseExperimentExecutionController(ExperimentContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Initializes the controller and prepares the hardware for the execution
        /// of experiments.
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        /// Uninitializes the experiment execution controller.
        /// </summary>
        public void Uninitialize()
        {
        }
    }

    /// <summary>
    /// A resume experiment execution controller.
    /// </summary>
    internal sealed class ResumeExperimentExecutionController : ExperimentExecutionController, IContextEntry
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResumeExperimentExecutionController"/> class.
        /// </summary>
        /// <param name="context">The experiment context.</param>
        public ResumeExperimentExecutionController(ExperimentContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Initializes the controller and prepares the hardware for the execution
        /// of experiments.
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        /// Uninitializes the experiment execution controller.
        /// </summary>
        public void Uninitialize()
        {
        }
    }

    /// <summary>
    /// A start experiment controller.
    /// </summary>
    internal sealed class StartExperimentExecutionController : ExperimentExecutionController, IContextEntry
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StartExperimentExecutionController"/> class.
        /// </summary>
        /// <param name="context">The experiment context.</param>
        public StartExperimentExecutionController(ExperimentContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Initializes the controller and prepares the hardware for the execution
        /// of experiments.
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        /// Uninitializes the experiment execution controller.
        /// </summary>
        public void Uninitialize()
        {
        }
    }

    /// <summary>
    /// A stop experiment execution controller.
    /// </summary>
    internal sealed class StopExperimentExecutionController : ExperimentExecutionController, IContextEntry
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StopExperimentExecutionController"/> class.
        /// </summary>
        /// <param name="context">The experiment context.</param>
        public StopExperimentExecutionController(ExperimentContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Initializes the controller and prepares the hardware for the execution
        /// of experiments.
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        /// Uninitializes the experiment execution controller.
        /// </summary>
        public void Uninitialize()
        {
        }
    }
}
