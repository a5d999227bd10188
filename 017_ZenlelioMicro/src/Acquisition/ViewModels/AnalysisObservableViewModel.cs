/*
 * Wraps one analysis observable (a region class paired with one of its features) to supply
 * localized display texts and a two-line tooltip, and to supply script-editor code completion.
 * Every text is rebuilt on each read from the wrapped item, so nothing is cached apart from the
 * shared empty completion array. The static GetCompletionData counts the dots in the code typed so
 * far. One dot gives a list of distinct region classes; two to four dots give the features of the
 * region class just before the last character.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using ICSharpCode.AvalonEdit.CodeCompletion;
using Zenlelio.Micro.Acquisition.Processing.Analysis;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// 	Represents an observable region class in an analysis specification
    /// </summary>
    internal class AnalysisObservableViewModel : INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// One shared zero-length array, so the empty result costs no new allocation on each
        /// request.
        /// </summary>
        private static readonly ICompletionData[] emptyCompletionData = new ICompletionData[0];
        /// <summary>
        /// The wrapped model item, set once in the constructor; every instance property reads from
        /// it.
        /// </summary>
        private readonly AnalysisObservableName item;

        #endregion

        #region Constructor

        /// <summary>
        /// 	Creates an instance of the viewmodel
        /// </summary>
        /// <param name="item"> The model item, that is shown by this viewmodel </param>
        public AnalysisObservableViewModel(AnalysisObservableName item)
        {
            this.item = item;
        }

        #endregion

        #region Events

        /// <summary>
        /// 	Not used.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            // Handlers are dropped, so no change notification is ever raised; bindings read each
            // value once.
            add { }
            remove { }
        }

        #endregion

        #region Properties

        ///<summary>
        /// 	Cached value for the completion data which is empty and can be returned in different cases as replacement for null or to avoid the allocation of a new list.
        ///</summary>
        public static ICompletionData[] EmptyCompletionData
        {
            get { return emptyCompletionData; }
        }

        /// <summary>
        /// 	Returns the localized feature description textstring
        /// </summary>
        public string FeatureDescription
        {
            get
            {
#pragma warning disable 612,618
                return Localizer.Instance.GetStringFormat("ExperimentFeedbackWindow_FeatureDescriptionFormat", "Feature: {0}",
                                                          FeatureDisplayName);
#pragma warning restore 612,618
            }
        }

        /// <summary>
        /// 	Returns the feature display name
        /// </summary>
        public string FeatureDisplayName
        {
            get { return item.FeatureDisplayName; }
        }

        /// <summary>
        /// 	Returns the feature identifier
        /// </summary>
        public string FeatureIdentifier
        {
            get { return item.FeatureIdentifier; }
        }

        /// <summary>
        /// 	Returns the full qualified identifier
        /// </summary>
        public string Identifier
        {
            // The string concatenation uses item.ToString(), so this is the mapping prefix
            // followed by the same text that ToString of this view model returns.
            get { return ObservableMapping.Analysis + item; }
        }

        /// <summary>
        /// 	Returns the localized region class description
        /// </summary>
        public string RegionClassDescription
        {
            get
            {
                return Localizer.Instance.GetStringFormat("ExperimentFeedbackWindow_RegionClassDescriptionFormat",
                                                          "Region Class: {0}", RegionClassDisplayName);
            }
        }

        /// <summary>
        /// 	Returns the region class display name
        /// </summary>
        public string RegionClassDisplayName
        {
            get { return item.RegionClassDisplayName; }
        }

        /// <summary>
        /// 	Returns the region class identifier
        /// </summary>
        public string RegionClassIdentifier
        {
            get { return item.RegionClassIdentifier; }
        }

        /// <summary>
        /// 	Returns a tooltip text
        /// </summary>
        public string ToolTip
        {
            get
            {
                // The result has two lines: the region class description, a line break, then the
                // feature description with no trailing newline.
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(RegionClassDescription);
                sb.Append(FeatureDescription);
                return sb.ToString();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// 	Gets the completion data for given source.
        /// </summary>
        ///<param name="currentCode"> The current code. </param>
        ///<param name="observables"> The observables. </param>
        ///<returns> </returns>
        public static ICollection<ICompletionData> GetCompletionData(string currentCode,
                                                                     IEnumerable<AnalysisObservableViewModel>
                                                                         observables)
        {
            // For example, "a." has one dot and lists region classes, while "a.Nuclei." has two
            // and lists the features of Nuclei. Zero dots, or more than four, fall through to the
            // empty array.
            var countDots = currentCode.Count(c => c == '.');
            switch (countDots)
            {
                case 1:
                    return GetRegionClassCompletionData(observables).ToList();
                case 2:
                case 3:
                case 4:
                    // These lambdas are typed to this base class, so the completion descriptions
                    // always come from the base properties, even for ROI instances.
                    return GetFeatureCompletionData(currentCode, observables).ToList();
            }
            return EmptyCompletionData;
        }

        /// <summary>
        /// 	Gets the completion data for features in a specific region class.
        /// </summary>
        ///<param name="currentCode"> The current code. </param>
        ///<param name="observables"> The observables. </param>
        ///<returns> </returns>
        private static IEnumerable<ICompletionData> GetFeatureCompletionData(string currentCode,
                                                                             IEnumerable<AnalysisObservableViewModel>
                                                                                 observables)
        {
            // This drops the final character of the code, normally the dot just typed. The caller
            // only gets here with at least two dots, so the length is at least 2 and the substring
            // length is never negative. For "a.Nuclei.", cc1 becomes "a.Nuclei".
            string cc1 = currentCode.Substring(0, currentCode.Length - 1);
            IEnumerable<AnalysisObservableViewModel> matchingRegionClasses =
                observables.Where(observable => cc1.EndsWith(observable.RegionClassIdentifier, StringComparison.InvariantCulture));
            return matchingRegionClasses.Select(
                observable1 =>
                    new CompletionData(observable1.FeatureIdentifier, MemberTypes.Property, observable1.FeatureDescription));
        }

        /// <summary>
        /// 	Gets the completion data for region classes.
        /// </summary>
        ///<param name="observables"> The observables. </param>
        ///<returns> </returns>
        private static IEnumerable<ICompletionData> GetRegionClassCompletionData(IEnumerable<AnalysisObservableViewModel> observables)
        {
            // Many observables share one region class, one per feature. Grouping by identifier and
            // keeping the first of each group gives one entry per region class, in the order in
            // which each first appears.
            IEnumerable<AnalysisObservableViewModel> uniqueRegions = from observable in observables
                                                                     group observable by observable.RegionClassIdentifier
                                                                     into observablesByRegion
                                                                     select observablesByRegion.First();
            return uniqueRegions.Select(
                regionClass =>
                    new CompletionData(
                    regionClass.RegionClassIdentifier, MemberTypes.Property, regionClass.RegionClassDescription));
        }

        /// <summary>
        /// Delegates to the model item; Identifier reuses this same text.
        /// </summary>
        public override string ToString()
        {
            return item.ToString();
        }

        #endregion
    }
}
