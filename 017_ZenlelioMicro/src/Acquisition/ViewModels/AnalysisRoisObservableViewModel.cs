/*
 * Specializes the observable view model for regions of interest. It redeclares the region class
 * and feature descriptions and the tooltip with new, so they show the ROI name after its first dot
 * and show a bracketed channel suffix as readable text. Because these members hide the base
 * members rather than override them, code that holds the object through the base type still gets
 * the base texts.
 */
using System.Linq;
using System;
using System.Text;
using Zenlelio.Micro.Acquisition.Processing.Analysis;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// 	Represents an observable region class in an analysis specification
    /// </summary>
    internal class AnalysisRoisObservableViewModel : AnalysisObservableViewModel
    {

        #region Constructor

        /// <summary>
        /// 	Creates an instance of the viewmodel
        /// </summary>
        /// <param name="item"> The model item, that is shown by this viewmodel </param>
        public AnalysisRoisObservableViewModel(AnalysisObservableName item) : base(item)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// 	Returns a tooltip text
        /// </summary>
        public new string ToolTip
        {
            // Redeclared with the same body as the base, so that it binds to the ROI versions of
            // the two descriptions hidden here.
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(RegionClassDescription);
                sb.Append(FeatureDescription);
                return sb.ToString();
            }
        }

        /// <summary>
        /// 	Returns the localized region class description
        /// </summary>
        public new string RegionClassDescription 
        {
            get 
            { 
                // Drops everything up to and including the first dot. "Rois.Roi1" gives "Roi1".
                // With no dot, IndexOf returns -1, the start index is 0, and the whole name is
                // kept.
                return Localizer.Instance.GetStringFormat("ExperimentFeedbackWindow_RoiDescriptionFormat",
                                                          "ROI: {0}", RegionClassDisplayName.Substring(RegionClassDisplayName.IndexOf(".")+1));
            }
        }

        /// <summary>
        /// 	Returns the localized feature description textstring
        /// </summary>
        public new string FeatureDescription
        {
            get
            {
                string feature = FeatureDisplayName;
                string channel = String.Empty;
                // Only checks whether any '[' exists; the parsing below uses the last bracket
                // pair.
                int noFound = feature.Count( c => c  == '[');

                if (noFound > 0)
                {
                    int start = feature.LastIndexOf('[');
                    int end = feature.LastIndexOf(']');
                    // For "Mean[Ch1]": start is 4 and end is 8, so channel is Substring(5, 3) =
                    // "Ch1" and feature becomes "Mean". The result is "Mean in channel Ch1".
                    channel = feature.Substring(start + 1, end - start - 1);
                    feature = feature.Substring(0, start);
                    feature = feature + Localizer.Instance.GetString("S_in_channel", " in channel ") + channel;
                }

                return Localizer.Instance.GetStringFormat("ExperimentFeedbackWindow_FeatureDescriptionFormat",
                                                          "Feature: {0}", feature);
            }

        }

        #endregion

    }
}
