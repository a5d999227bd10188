/*
 * Serves as the single object that feedback scripts see, giving them actions, extra helpers,
 * analysis values and wrappers for experiment, environment and hardware values. Every public
 * property builds its object on first read and returns that same instance afterwards. Assigning an
 * analysis script swaps the analysis object for a wrapper built by a shared factory. The
 * observables carried by that wrapper can then be pulled out for watching.
 */
using System;
using System.Dynamic;
using Zenlelio.Micro.Acquisition.Processing.Analysis;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.AcquisitionFeedback
{
    public class FeedbackLibrary
    {
        /// <summary>
        /// One factory is shared by every library instance; it both builds analysis wrappers and
        /// extracts their observables.
        /// </summary>
        private static readonly AnalysisFeedbackWrapperFactory AnalysisWrapperFactory =
            AnalysisFeedbackWrapperFactory.Create(false);

        private readonly ExperimentContext context;
        private FeedbackActions actions;
        private object analysis;
        private ImageAnalysisScript analysisScript;
        private EnvironmentFeedbackWrapper environment;
        private ExperimentFeedbackWrapper experiment;
        private HardwareFeedbackWrapper hardware;
        private FeedbackXtra xtra;

        public FeedbackLibrary()
        {
            // With this constructor, Actions and Xtra are later built with a null context.
            context = null;
        }

        public FeedbackLibrary(ExperimentContext context)
        {
            this.context = context;
        }

        // ReSharper disable InconsistentNaming
        public FeedbackActions Actions
        {
            get
            {
                if (actions == null)
                {
                    actions = new FeedbackActions(context);
                }
                return actions;
            }
        }

        public FeedbackXtra Xtra
        {
            get
            {
                if (xtra == null)
                {
                    xtra = new FeedbackXtra(context);
                }
                return xtra;
            }
        }

        public object Analysis
        {
            get
            {
                if (analysis == null)
                {
                    // Until an analysis script is assigned, scripts get an empty ExpandoObject to
                    // which they can add their own members.
                    analysis = new ExpandoObject();
                }
                return analysis;
            }
        }

        public ExperimentFeedbackWrapper Experiment
        {
            get
            {
                if (experiment == null)
                {
                    experiment = new ExperimentFeedbackWrapper();
                }
                return experiment;
            }
        }

        public EnvironmentFeedbackWrapper Environment
        {
            get
            {
                if (environment == null)
                {
                    environment = new EnvironmentFeedbackWrapper();
                }
                return environment;
            }
        }

        public HardwareFeedbackWrapper Hardware
        {
            get
            {
                if (hardware == null)
                {
                    hardware = new HardwareFeedbackWrapper();
                }
                return hardware;
            }
        }
        // ReSharper restore InconsistentNaming

        internal ImageAnalysisScript AnalysisScript
        {
            get { return analysisScript; }
            set
            {
                analysisScript = value;
                // Replaces the current analysis object outright, so members added to an earlier
                // ExpandoObject or wrapper are dropped; assigning null also hands null to the
                // factory.
                analysis = AnalysisWrapperFactory.CreateWrapper(value);
            }
        }

        [NotNull]
        internal AnalysisFeedbackObservable[] GetAnalysisFeedbackObservables()
        {
            // Reads through the Analysis property, so with no script assigned the extraction runs
            // on the empty ExpandoObject.
            return AnalysisWrapperFactory.ExtractObservables(Analysis);
        }
    }
}
