/*
 * Binds one analysis result name to a feedback observable whose id is the analysis mapping prefix
 * joined with that name, starting out with NaN and no change recorded.
 */
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Processing.Analysis;
using Zenlelio.Micro.AcquisitionFeedback;

namespace Zenlelio.Micro.AcquisitionFeedback
{
	/// <summary>
	/// Provides wrapped access to an image analysis observable.
	/// </summary>
	public sealed class AnalysisFeedbackObservable : FeedbackObservable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AnalysisFeedbackObservable"/> class.
		/// </summary>
		/// <param name="name">The analysis observable name.</param>
		public AnalysisFeedbackObservable(AnalysisObservableName name)
			: base(ObservableMapping.Analysis + name)
		{
			this.name = name;
			// This assignment goes through the base setter: NaN differs from the null
			// PreviousValue, so the setter stores NaN, moves null into PreviousValue and raises
			// HasChanged.
			Value = double.NaN;
			// These two lines undo that side effect, leaving both values NaN and no change
			// pending.
			PreviousValue = double.NaN;
			HasChanged = false;
		}

		private readonly AnalysisObservableName name;

		/// <summary>
		/// Gets the <see cref="AnalysisObservableName"/>.
		/// </summary>
		public AnalysisObservableName Name
		{
			get { return name; }
		}
	}
}
