/*
 * Lets scripts ask whether a feedback observable has changed, using an id that may omit the
 * service prefix and this wrapper's own prefix.
 */
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Acquisition.Processing.Analysis;
using Zenlelio.Micro.Utilities;
using System;
namespace Zenlelio.Micro.AcquisitionFeedback
{
	/// <summary>
	/// Provides wrapped access to AcquisitionFeedback.
	/// </summary>
	public class FeedbackWrapper
	{
		/// <summary>
		/// Gets or sets the observable prefix of this wrapper.
		/// </summary>
		protected string ObservablePrefix { get; set; }


		/// <summary>
		/// Determines that a member change has been observed for the provided observable identifier.
		/// </summary>
		/// <param name="observableId"></param>
		/// <returns></returns>
		public bool HasChanged(string observableId)
		{
			//the feedback xml stores ids always with prefix ZenService -> we don't have to write ZenService for addressing ids!
			if (observableId.StartsWith("ZenService."))
			{
				// Replace removes every occurrence of the service prefix, not only the leading
				// one.
				observableId = observableId.Replace("ZenService.", string.Empty);
			}
			// Adding the prefix only when it is absent makes both a short and a full id resolve:
			// with prefix P., both X and P.X look up P.X.
			if (!observableId.StartsWith(ObservablePrefix))
				observableId = observableId.Insert(0, ObservablePrefix);

			return ExperimentFeedbackManager.Instance.Observables[observableId].HasChanged;
		}
	}
}
