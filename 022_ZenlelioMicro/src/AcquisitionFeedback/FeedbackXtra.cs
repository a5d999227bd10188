/*
 * Gives feedback scripts an entry point whose System property exposes the system actions for the
 * current experiment.
 */
namespace Zenlelio.Micro.AcquisitionFeedback
{
	using Zenlelio.Micro.AcquisitionEngine;

	// ReSharper disable once ClassNeverInstantiated.Global
	public class FeedbackXtra
    {
        private FeedbackXtraSystem system;
        
        private readonly ExperimentContext context;

        public FeedbackXtra(ExperimentContext context)
        {
            this.context = context;
        }

        public FeedbackXtraSystem System
        {
            get
            {
                // Creates the system-actions object on first access and returns that same
                // instance, sharing this context, on every later access.
                if (system == null)
                {
                    system = new FeedbackXtraSystem(context);
                }
                return system;
            }
        }
    }
}
