/*
 * Builds dynamic objects through which image analysis scripts read analysis results as
 * wrapper.Region.Feature, and recovers from such an object the observables the engine must update.
 * CreateWrapper groups the available observable names by region class, and each group becomes one
 * member of an ExpandoObject root. The DotValue variant stores each group as a nested
 * ExpandoObject holding the observables themselves, so scripts write .Value. The other variant
 * stores a GroupWrapper that answers a feature member with the observable's current value
 * directly. ExtractObservables must come from the variant that built the wrapper, since each one
 * only recognizes its own group type.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Linq;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.Processing.Analysis;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.AcquisitionFeedback;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.AcquisitionFeedback
{
    /// <summary>
    /// The private constructor lets only the nested types derive from this class, so Create is the
    /// only way to obtain a factory.
    /// </summary>
    internal abstract class AnalysisFeedbackWrapperFactory
    {
        #region Abstract Methods (2) 

        /// <summary>
        /// Extracts the <see cref="AnalysisFeedbackObservable"/>s from the given <paramref name="wrapper"/> object.
        /// </summary>
        /// <param name="wrapper">The wrapper.</param>
        /// <returns></returns>
        [NotNull]
        public abstract AnalysisFeedbackObservable[] ExtractObservables([CanBeNull] object wrapper);

        /// <summary>
        /// Creates a wrapped observable object for a group of <see cref="AnalysisObservableName"/>.
        /// </summary>
        /// <param name="observableGroup">The observable group.</param>
        /// <returns></returns>
        protected abstract object CreateWrapper(IEnumerable<AnalysisObservableName> observableGroup);

        #endregion Abstract Methods 

        #region Methods (4) 

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalysisFeedbackWrapperFactory"/> class.
        /// </summary>
        private AnalysisFeedbackWrapperFactory()
        { }

        /// <summary>
        /// Creates an instance of type <see cref="AnalysisFeedbackWrapperFactory"/>.
        /// </summary>
        /// <param name="withDotValue">if set to <c>true</c> creates a wrapper factory type that supports the DotValue syntax (wrapper.Data.Value).</param>
        /// <returns></returns>
        public static AnalysisFeedbackWrapperFactory Create(bool withDotValue = false)
        {
            return withDotValue
                    ? new AnalysisFeedbackWrapperFactoryWithDotValue()
                    : new AnalysisFeedbackWrapperFactoryWithoutDotValue();
        }

        /// <summary>
        /// Create a wrapper object for the given <see cref="ImageAnalysisScript"/>.
        /// </summary>
        /// <param name="script">The script.</param>
        /// <returns></returns>
        [NotNull]
        public object CreateWrapper([CanBeNull] ImageAnalysisScript script)
        {
            var root = new ExpandoObject();
            if (script != null)
            {
                // The ExpandoObject is filled through its dictionary view, and each key becomes a
                // member name a script can use.
                IDictionary<string, object> wrapper = root;
                if (script.AnalysisSetting != null)
                {
                    // Analysis names are added first and ROI names after them; Add throws
                    // ArgumentException when a region class key appears in both sources.
                    var scriptObservables = AnalysisObservableName.GetAvailableObservableNames(script.AnalysisSetting)
                        .GroupBy(name => name.RegionClassIdentifier);
                    foreach (var group in scriptObservables)
                    {
                        wrapper.Add(group.Key, CreateWrapper(group));
                    }
                }
                // ROI observables are only added when the interactive setting has ROI layers, so a
                // setting without them contributes nothing.
                if (script.InteractiveMeasurementSetting != null && script.InteractiveMeasurementSetting.RoisLayers != null)
                {
                    var roiObservables = AnalysisObservableName.GetAvailableNormalRoisObservableNames(script.InteractiveMeasurementSetting);
                    var roiObservablesGroup = roiObservables.GroupBy(name => name.RegionClassIdentifier);
                    foreach (var group in roiObservablesGroup)
                    {
                        wrapper.Add(group.Key, CreateWrapper(group));
                    }
                }
            }

            return root;
        }

		/// <summary>
		/// Create a wrapper object for the given <see cref="ImageAnalysisSetting"/>.
		/// </summary>
		/// <param name="script">The analysis setting.</param>
		/// <returns></returns>
		[NotNull]
		public object CreateWrapper([CanBeNull] ImageAnalysisSetting script)
		{
			// Works like the script overload, but uses only the analysis setting and adds no ROI
			// observables; a null setting gives an empty root.
			var root = new ExpandoObject();
			if (script != null)
			{
				IDictionary<string, object> wrapper = root;
				var scriptObservables = AnalysisObservableName.GetAvailableObservableNames(script)
					.GroupBy(name => name.RegionClassIdentifier);
				foreach (var group in scriptObservables)
				{
					wrapper.Add(group.Key, CreateWrapper(group));
				}
			}

			return root;
		}

		#endregion Methods 

        #region Nested Types (2) 

        private sealed class AnalysisFeedbackWrapperFactoryWithDotValue : AnalysisFeedbackWrapperFactory
        {
            #region Methods (2) 

	        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2")]
			public override AnalysisFeedbackObservable[] ExtractObservables(object wrapper)
			{
				// Anything that is not an ExpandoObject, including null, yields an empty array.
				var expandoObject = wrapper as ExpandoObject;
				if(expandoObject == null)
					return new AnalysisFeedbackObservable[0];

				// Only members that are ExpandoObjects count as groups, and within them only
				// AnalysisFeedbackObservable values are kept; other members are skipped.
				var nestedObjects = expandoObject.Select(keyValuePair => keyValuePair.Value)
					.OfType<ExpandoObject>();
				var observables = nestedObjects.SelectMany(
					expandoObject2 => expandoObject2, (expandoObject2, keyValuePair) => keyValuePair.Value);

				return observables.OfType<AnalysisFeedbackObservable>().ToArray();
			}

			/// <summary>
            /// Creates a wrapped observable object for a group of <see cref="AnalysisObservableName"/>.
            /// </summary>
            /// <param name="observableGroup">The observable group.</param>
            /// <returns></returns>
            protected override object CreateWrapper(IEnumerable<AnalysisObservableName> observableGroup)
            {
                var root = new ExpandoObject();
                IDictionary<string, object> wrapper = root;
                // A null group yields an empty group object; a repeated feature identifier
                // replaces the earlier observable.
                if (observableGroup != null)
                {
                    foreach (var analysisObservableName in observableGroup)
                    {
						// Storing the observable itself means a script reads
						// wrapper.Region.Feature.Value.
						wrapper[analysisObservableName.FeatureIdentifier] = new AnalysisFeedbackObservable(analysisObservableName);
                    }
                }
                return root;
            }

            #endregion Methods 
        }

        private sealed class AnalysisFeedbackWrapperFactoryWithoutDotValue : AnalysisFeedbackWrapperFactory
        {
            #region Methods (2) 

			[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
			public override AnalysisFeedbackObservable[] ExtractObservables(object wrapper)
            {
                IDictionary<string, object> expandoObject = wrapper as ExpandoObject;
                if (expandoObject == null)
					return new AnalysisFeedbackObservable[0];

				// Flattens every GroupWrapper member through its enumerator; ExpandoObject groups
				// built by the other variant are ignored.
				var observables = expandoObject.Values.OfType<GroupWrapper>().SelectMany(groupWrapper => groupWrapper, (groupWrapper, observable) => observable);
                
                return observables.ToArray();
            }

            /// <summary>
            /// Creates a wrapped observable object for a group of <see cref="AnalysisObservableName"/>.
            /// </summary>
            /// <param name="observableGroup">The observable group.</param>
            /// <returns></returns>
            protected override object CreateWrapper(IEnumerable<AnalysisObservableName> observableGroup)
            {
                return new GroupWrapper(observableGroup);
            }

            #endregion Methods 

            #region Nested Types (1) 

            /// <summary>
            /// Exposes each feature identifier of one region class as a dynamic member whose read
            /// returns the observable's current value, while enumeration yields the observables
            /// themselves so they can be updated.
            /// </summary>
            private sealed class GroupWrapper : DynamicObject, IEnumerable<AnalysisFeedbackObservable>
            {
                #region Fields (1) 

	            private readonly Dictionary<string, AnalysisFeedbackObservable> observables = new Dictionary<string, AnalysisFeedbackObservable>();

                #endregion Fields 

                #region Constructors (1) 

                [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
                public GroupWrapper(IEnumerable<AnalysisObservableName> item)
                {
                    // A null group throws here, unlike in the DotValue variant; a repeated feature
                    // identifier keeps the last observable.
                    foreach (var observableName in item)
                    {
                        observables[observableName.FeatureIdentifier] = new AnalysisFeedbackObservable(observableName);
                    }
                }

                #endregion Constructors 

                #region Methods (3) 

                // Public Methods (1) 

                [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
                public override bool TryGetMember(System.Dynamic.GetMemberBinder binder, out object result)
                {
                    // The member name is looked up exactly as written, using the dictionary's
                    // default case-sensitive comparison.
                    var key = binder.Name;
                    AnalysisFeedbackObservable observable;
                    if (observables.TryGetValue(key, out observable))
                    {
                        // Returns the value, not the observable, so a script gets a number
                        // directly; before any update this is NaN.
                        result = observable.Value;
                        return true;
                    }

                    // DynamicObject's base implementation returns false, so an unknown feature
                    // name is reported as a missing member by the caller's binder.
                    return base.TryGetMember(binder, out result);
                }

                // Private Methods (2) 

                IEnumerator<AnalysisFeedbackObservable> IEnumerable<AnalysisFeedbackObservable>.GetEnumerator()
                {
                    return observables.Values.GetEnumerator();
                }

				[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
                System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
                {
                    // The non-generic enumerator delegates to the generic one.
                    return ((IEnumerable<AnalysisFeedbackObservable>)this).GetEnumerator();
                }

                #endregion Methods 
            }

            #endregion Nested Types 
        }

        #endregion Nested Types 
    }
}
