/*
 * Builds one shared manager the first time the class is used. It lists the drawable measuring
 * elements found through GraphicElementAttribute, gives each one its default measurement features,
 * and loads or creates the graphic elements, feature selection, feature subset and interactive
 * measure program documents. Startup runs from the static constructor through
 * Initialize(FeatureSelectionManager) to Initialize(TypesCollection[]), whose fixed order fills
 * the element list, applies defaults, loads the group layout, sorts by it, and then registers and
 * opens the documents. Later queries resolve an element through the active feature selection
 * document, either by its Category or by its attached ElementFeatureInfo, and filter its selected
 * features by hierarchy, name or display flag. Valid features come from FeatureManager and
 * FeatureExtra, with Red, Green and Blue variants added for the colour-capable hierarchies.
 */
namespace Zenlelio.Micro.Analyzing
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Document;
    using Zenlelio.Micro.Graphics;
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// Manages the feature selections of the graphic elements and the related feature selection, feature subset and interactive measure program documents.
    /// </summary>
    public class FeatureSelectionManager : IDisposable
    {
        /// <summary>
        /// Holds the single instance of the <see cref="FeatureSelectionManager"/>.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1805:DoNotInitializeUnnecessarily", Justification = "Initialization is done by a gerernic method. By this way the static initialization Code is handled like all other classes Static Initialization Code.")]
        private static readonly FeatureSelectionManager instance;

        /// <summary>
        /// Provides synchronization between multiple threads.
        /// </summary>
        private static readonly object syncObject;

        /// <summary>
        /// Contains the information of the available graphic elements.
        /// </summary>
        private GraphicElementInfoCollection availableGraphicElements = new GraphicElementInfoCollection();

        /// <summary>
        /// Holds a reference to the <see cref="Zenlelio.Micro.Document.GraphicElementsDocument"/>.
        /// </summary>
        private GraphicElementsDocument graphicElementsDocument;

        /// <summary>
        /// Holds the owner thread.
        /// </summary>
        private Thread ownerThread;

        /// <summary>
        /// Initializes static members of the FeatureSelectionManager class.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2207:InitializeValueTypeStaticFieldsInline", Justification = "Static contructor is needed, because it initializes the Command marshalling.")]
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Without the instance the application cannot work more.")]
        [SuppressMessage("Microsoft.Performance", "CA1809:AvoidExcessiveLocals", Justification = "Initialization is done by a gerernic method. By this way the static initialization Code is handled like all other classes Static Initialization Code.")]
        static FeatureSelectionManager()
        {
             // The lock object must exist before the instance is built, because building it runs
             // SetDefaultFeatures, which locks syncObject. Locking a still-null field would throw
             // ArgumentNullException inside the static constructor, and every later use of the
             // class would then throw TypeInitializationException.
             syncObject = new object();

            // The private constructor does nothing, so the instance starts with an empty element
            // list and no graphic elements document; everything else is filled in by the call
            // below.
            instance = new FeatureSelectionManager();
            // Runs the whole startup, including reading settings and opening or saving document
            // files, on whichever thread first touches a static member of this class. An exception
            // here surfaces as TypeInitializationException on that access and on every later one.
            Initialize(instance); // with recognized plugin types
        }

        /// <summary>
        /// Initializes a new instance of the FeatureSelectionManager class.
        /// </summary>
        private FeatureSelectionManager()
        {
        }

        /// <summary>
        /// Gets the single instance of the <see cref="FeatureSelectionManager"/>.
        /// </summary>
        /// <value>The instance.</value>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Instance is disposed when application closes anyway.")]
        public static FeatureSelectionManager Instance
        {
            // Static construction has finished before this getter can run, so the returned manager
            // is already fully initialized.
            get { return instance; }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="FeatureSelectionManager"/> is initialized.
        /// </summary>
        /// <value><c>true</c> if this instance is initialize; otherwise, <c>false</c>.</value>
        public bool IsInitialize
        {
            // Always reports true, since initialization completes inside the static constructor
            // before any caller can reach the instance.
            get { return true; }
        }

        /// <summary>
        /// Gets the available graphic elements.
        /// </summary>
        /// <value>The available graphic elements.</value>
        public GraphicElementInfoCollection AvailableGraphicElements
        {
            // This list comes from attribute reflection and is ordered by the group layout.
            // Element lookups in GetElementInfo use the active feature selection document's own
            // AvailableGraphicElements instead, not this list.
            get { return this.availableGraphicElements; }
        }

        /// <summary>
        /// Gets the FeatureSelectionDocumentCollection.
        /// </summary>
        public FeatureSelectionDocumentCollection FeatureSelectionDocuments
        {
            get
            {
                // A throwaway document is created only to read its DocumentType, which is the key
                // under which the matching collection is registered with the
                // ApplicationDocumentManager.
                FeatureSelectionDocument document = new FeatureSelectionDocument();
                string key = document.DocumentType;
                ApplicationDocumentManager manager = ApplicationDocumentManager.Instance;
                // The as cast gives null if the category under that key has another type. The
                // lookup finds the collection only after InitializeFeatureSelectionDocument has
                // registered it.
                return manager.Categories[key] as FeatureSelectionDocumentCollection;
            }
        }

        /// <summary>
        /// Gets the active <see cref="Zenlelio.Micro.Document.FeatureSelectionDocument"/>.
        /// </summary>
        /// <value>The active <see cref="Zenlelio.Micro.Document.FeatureSelectionDocument"/>.</value>
        public FeatureSelectionDocument ActiveFeatureSelectionDocument
        {
            // Reads through the registered collection on every call, so it always reflects
            // whichever document is current there.
            get { return this.FeatureSelectionDocuments.CurrentItem; }

            set
            {
                // Unlike the subset and measure program setters, this one assigns even when the
                // same document is already current.
                this.FeatureSelectionDocuments.CurrentItem = value;
            }
        }

        /// <summary>
        /// Gets the FeatureSubsetDocumentCollection.
        /// </summary>
        public FeatureSubsetDocumentCollection FeatureSubsetDocuments
        {
            get
            {
                // As with the selection documents, a temporary instance only supplies the category
                // key.
                FeatureSubsetDocument document = new FeatureSubsetDocument();
                string key = document.DocumentType;
                ApplicationDocumentManager manager = ApplicationDocumentManager.Instance;
                // Resolves only after InitializeFeatureSubsetDocument has registered a
                // FeatureSubsetDocumentCollection.
                return manager.Categories[key] as FeatureSubsetDocumentCollection;
            }
        }

        /// <summary>
        /// Gets the active <see cref="Zenlelio.Micro.Document.FeatureSubsetDocument"/>.
        /// </summary>
        /// <value>The active <see cref="Zenlelio.Micro.Document.FeatureSubsetDocument"/>.</value>
        public FeatureSubsetDocument ActiveFeatureSubsetDocument
        {
            get { return this.FeatureSubsetDocuments.CurrentItem; }

            set
            {
                // Assigns only when the reference differs, so setting the document that is already
                // current leaves the collection untouched.
                if (this.FeatureSubsetDocuments.CurrentItem != value)
                {
                    this.FeatureSubsetDocuments.CurrentItem = value;
                }
            }
        }

        /// <summary>
        /// Gets the InteractiveMeasureProgramCollection.
        /// </summary>
        public InteractiveMeasureProgramCollection InteractiveMeasurePrograms
        {
            get
            {
                // A temporary program instance only supplies the category key for the lookup
                // below.
                InteractiveMeasureProgram document = new InteractiveMeasureProgram();
                string key = document.DocumentType;
                ApplicationDocumentManager manager = ApplicationDocumentManager.Instance;
                // Resolves only after InitializeInteractiveMeasureProgram has registered its
                // collection.
                return manager.Categories[key] as InteractiveMeasureProgramCollection;
            }
        }

        /// <summary>
        /// Gets or sets the current <see cref="Zenlelio.Micro.Document.InteractiveMeasureProgram"/>.
        /// </summary>
        /// <value>The current <see cref="Zenlelio.Micro.Document.InteractiveMeasureProgram"/>.</value>
        public InteractiveMeasureProgram ActiveMeasureProgram
        {
            get { return this.InteractiveMeasurePrograms.CurrentItem; }

            set
            {
                // Setting the program that is already current is skipped, as in the subset setter.
                if (this.InteractiveMeasurePrograms.CurrentItem != value)
                {
                    this.InteractiveMeasurePrograms.CurrentItem = value;
                }
            }
        }

        /// <summary>
        /// Initializes the given feature selection manager with the available graphic element types.
        /// </summary>
        /// <param name="featureSelectionManager">The feature selection manager that is initilzed by this method.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "featureSelectionManager is checked if it is null.")]
        public static void Initialize(FeatureSelectionManager featureSelectionManager)
        {
            // A null argument is ignored, so nothing is discovered and the manager keeps its empty
            // element list.
            if (featureSelectionManager == null)
            {
                return;
            }

            // Records the thread running the startup; when called from the static constructor,
            // this is the thread that first used the class.
            featureSelectionManager.ownerThread = Thread.CurrentThread;

            // Discover already loaded plugin types.
            AssemblyAttributeReflector assemblyAttributeReflector = AssemblyAttributeReflector.Instance;
            TypesCollection graphicElements = assemblyAttributeReflector.GetTypesForAttribute(typeof(GraphicElementAttribute));

            // The types are wrapped in a one-element array because the instance Initialize accepts
            // several type collections and merges them into one element list.
            featureSelectionManager.Initialize(new TypesCollection[] { graphicElements });
        }

        /// <summary>
        /// Selects the features with the given names for the element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="featureNames">The feature names.</param>
        public static void SelectFeatures(GraphicElement element, IList<string> featureNames)
        {
            // The lock serializes this method with SetDefaultFeatures; the query methods do not
            // take it.
            lock (syncObject)
            {
                // Null input leaves the element untouched, whereas any other input first discards
                // its current selection.
                if (element == null || featureNames == null)
                {
                    return;
                }

                // Attaching a fresh, empty ElementFeatureInfo discards the element's previous
                // selection, so element.Metadata must be non-null. If the lookup below fails, the
                // element keeps this empty selection.
                ElementFeatureInfo elementFeatureInfo = new ElementFeatureInfo();
                element.Metadata.ElementInfo = elementFeatureInfo;
                // ElementInfo is now set but has no Name, so GetElementInfo fills the Name from
                // element.Category and builds the info from the empty selection. Only the feature
                // groups of the element type matter here.
                GraphicElementInfo graphicElementInfo = Instance.GetElementInfo(element);

                // The info is null when there is no active feature selection document or the
                // element's category is unknown to it.
                if (graphicElementInfo != null)
                {
                    AvailableMeasurementFeatureInfoCollection validFeatures = GetValidFeatures(graphicElementInfo);
                    // The outer loop runs over the valid features, so the result follows their
                    // order, not the order of featureNames, and names not valid for this element
                    // are skipped. Example: names Area and Length against valid features Length,
                    // Perimeter, Area select Length, then Area.
                    foreach (AvailableMeasurementFeatureInfo feature in validFeatures)
                    {
                        foreach (string featureName in featureNames)
                        {
                            // Names must match exactly, including case.
                            if (featureName.Equals(feature.Name, StringComparison.Ordinal))
                            {
                                // Each match becomes a FeatureItem, the form stored in the
                                // element's metadata and read back by
                                // GetElementInfo(ElementFeatureInfo).
                                MeasurementFeatureInfo newFeature = new MeasurementFeatureInfo(feature);
                                FeatureItem featureItem = FeatureHelper.GetFeatureItem(newFeature);
                                elementFeatureInfo.SelectedFeatures.Add(featureItem);
                                // Leaves the inner loop after the first match, so a name listed
                                // twice in featureNames still adds the feature only once.
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the validate features.
        /// </summary>
        /// <param name="graphicElementInfo">The graphic element information.</param>
        /// <returns>
        /// The validate features.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1502:AvoidExcessiveComplexity", Justification = "Needs to iterate.")]
        public static AvailableMeasurementFeatureInfoCollection GetValidFeatures(GraphicElementInfo graphicElementInfo)
        {
            // Always returns a collection, which is empty when the info is null or nothing
            // qualifies.
            AvailableMeasurementFeatureInfoCollection validFeatures = new AvailableMeasurementFeatureInfoCollection();

            if (graphicElementInfo != null)
            {
                // The result keeps the order of FeatureManager.Instance.ValidFeatures.
                foreach (AvailableMeasurementFeatureInfo feature in FeatureManager.Instance.ValidFeatures)
                {
                    if (feature.Valid)
                    {
                        // A Valid feature qualifies when its group is one of the element's feature
                        // groups, or when it belongs to FeatureExtra.Features, which are offered
                        // to every element regardless of group.
                        if (graphicElementInfo.FeaturesGroups.Contains(feature.FeatureGroup)
                              || FeatureExtra.Features.Contains(feature))
                        {
                            validFeatures.Add(feature);
                        }
                    }
                }
            }

            return validFeatures;
        }

        /// <summary>
        /// Gets the validate features.
        /// </summary>
        /// <param name="graphicElementInfo">The graphic element information.</param>
        /// <param name="hierarchy">The hierarchy.</param>
        /// <returns>The validate features.</returns>
        public static AvailableMeasurementFeatureInfoCollection GetValidFeatures(GraphicElementInfo graphicElementInfo, FeatureHierarchy hierarchy)
        {
            // Unlike the single-argument overload, this one also appends Red, Green and Blue
            // variants for the colour-capable hierarchies.
            AvailableMeasurementFeatureInfoCollection validFeatures = new AvailableMeasurementFeatureInfoCollection();

            if (graphicElementInfo != null)
            {
                // A hierarchy that has its own entry in AvailableFeaturesGroups is handled alone.
                // All is handled below only when it has no such entry, and any other hierarchy
                // without an entry yields an empty collection.
                if (FeatureManager.Instance.AvailableFeaturesGroups.Contains(hierarchy))
                {
                    foreach (AvailableMeasurementFeatureInfo feature in FeatureManager.Instance.AvailableFeaturesGroups[hierarchy].Features)
                    {
                        // On this path only features in the hierarchy's own group entry are
                        // considered; FeatureExtra features are not added.
                        if (feature.Valid && graphicElementInfo.FeaturesGroups.Contains(feature.FeatureGroup))
                        {
                            validFeatures.Add(feature);

                            // Each colour variant is added straight after its base feature. For a
                            // feature named Mean the result reads Mean, Mean.Red, Mean.Green,
                            // Mean.Blue.
                            switch (hierarchy)
                            {
                                case FeatureHierarchy.IntensityNeighbor:
                                case FeatureHierarchy.Intensity:
                                case FeatureHierarchy.Topo:
                                case FeatureHierarchy.Texture:
                                    // For rgb features explict write red, green and blue infos, because they have no features definied
                                    AddRgbFeatureInfos(feature, validFeatures);
                                    break;

                                default:
                                    // Do nothing
                                    break;
                            }
                        }
                    }
                }
                else if (hierarchy == FeatureHierarchy.All)
                {
                    // For All, the extra features come first; each is added when Valid, without
                    // checking the element's feature groups.
                    if (FeatureExtra.Features != null)
                    {
                        foreach (AvailableMeasurementFeatureInfo feature in FeatureExtra.Features)
                        {
                            if (feature.Valid)
                            {
                                validFeatures.Add(feature);
                            }
                        }
                    }

                    // Every group entry is then walked in collection order with the same group
                    // check as above. Each entry's own Hierarchy decides whether colour variants
                    // are added.
                    foreach (FeatureGroupItem featureGroup in FeatureManager.Instance.AvailableFeaturesGroups)
                    {
                        FeatureHierarchy featureHierarchy = featureGroup.Hierarchy;
                        foreach (AvailableMeasurementFeatureInfo feature in featureGroup.Features)
                        {
                            if (feature.Valid && graphicElementInfo.FeaturesGroups.Contains(feature.FeatureGroup))
                            {
                                validFeatures.Add(feature);

                                switch (featureHierarchy)
                                {
                                    case FeatureHierarchy.IntensityNeighbor:
                                    case FeatureHierarchy.Intensity:
                                    case FeatureHierarchy.Topo:
                                    case FeatureHierarchy.Texture:
                                        // For rgb features explicit write red, green and blue infos, because they have no features definied
                                        AddRgbFeatureInfos(feature, validFeatures);
                                        break;

                                    default:
                                        // Do nothing
                                        break;
                                }
                            }
                        }
                    }
                }
            }

            // The collection is empty when graphicElementInfo is null or no entry matched.
            return validFeatures;
        }

        /// <summary>
        /// Sets the default features.
        /// </summary>
        /// <param name="graphicElementInfos">The element infos.</param>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "The binder class is restricted with a LinkDemand.")]
        [SuppressMessage("Microsoft.Security", "CA2103:ReviewImperativeSecurity", Justification = "The binder class is restricted with a LinkDemand.")]
        public static void SetDefaultFeatures(GraphicElementInfoCollection graphicElementInfos)
        {
            // Shares the lock with SelectFeatures so that defaults and explicit selections are not
            // built at the same time.
            lock (syncObject)
            {
                if (graphicElementInfos != null)
                {
                    // Each element info is changed in place by appending to its SelectedFeatures;
                    // entries already there are not removed.
                    foreach (GraphicElementInfo graphicElementsInfo in graphicElementInfos)
                    {
                        AvailableMeasurementFeatureInfoCollection validFeatures = GetValidFeatures(graphicElementsInfo);
                        if (validFeatures != null)
                        {
                            //// Find the default features for each  and set to "Selection"
                            Collection<string> visibleNames = ElementDefaultFeatures.GetNames(graphicElementsInfo.Name);
                            // Names and visibility flags are parallel lists: flag i says whether
                            // feature name i starts out with display enabled.
                            Collection<bool> visibleBools = ElementDefaultFeatures.GetVisibility(graphicElementsInfo.Name);

                            // An element without its own defaults gets every
                            // FeatureDefaultInteractive name, all of them displayed.
                            if (visibleNames == null)
                            {
                                visibleNames = new Collection<string>();
                                visibleBools = new Collection<bool>();
                                foreach (string interactiveName in FeatureDefaultInteractive.Names)
                                {
                                    visibleNames.Add(interactiveName);
                                    visibleBools.Add(true);
                                }
                            }

                            // When the two lists differ in length, this element gets no defaults
                            // and the loop moves on to the next element.
                            if (visibleNames.Count != visibleBools.Count)
                            {
                                continue;
                            }

                            // The order of the default names sets the selection order. Example:
                            // names Area, Length with flags true, false add Area as displayed and
                            // Length as selected but hidden. A default name with no matching valid
                            // feature is skipped.
                            for (int i = 0; i < visibleNames.Count; i++)
                            {
                                foreach (AvailableMeasurementFeatureInfo feature in validFeatures)
                                {
                                    // String == is an ordinal, case-sensitive comparison.
                                    if (feature.Name == visibleNames[i])
                                    {
                                        MeasurementFeatureInfo newFeature = new MeasurementFeatureInfo(feature)
                                        {
                                            IsDisplayEnabled = visibleBools[i]
                                        };
                                        graphicElementsInfo.SelectedFeatures.Features.Add(newFeature);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the feature selection documents and the interactive measure program.
        /// </summary>
        /// <remarks>
        /// This methods gets invoked by the <see cref="Initialize(TypesCollection[])"/>.
        /// </remarks>
        public void Initialize()
        {
            // The feature selection and subset documents are set up before the measure program.
            // Each step registers its own collection first, so the collection properties resolve
            // only after this has run.
            this.InitializeFeatureSelections();
            this.InitializeInteractiveMeasureProgram();
        }

        /// <summary>
        /// Gets the selected features.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>
        /// The selected features.
        /// </returns>
        public MeasurementFeatureInfoCollection GetSelectedFeatures(GraphicElement element)
        {
            // Passing false returns every selected feature, whether displayed or not.
            return this.GetSelectedFeatures(element, false);
        }

        /// <summary>
        /// Gets the selected features.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="chooseDisplayedFeatures">if set to <c>true</c> [choose displayed features].</param>
        /// <returns>
        /// The selected features.
        /// </returns>
        public MeasurementFeatureInfoCollection GetSelectedFeatures(GraphicElement element, bool chooseDisplayedFeatures)
        {
            if (element == null)
            {
                return null;
            }

            // The info is either a clone of the document's template, when the element has no
            // metadata info, or is rebuilt from the element's own FeatureItems.
            GraphicElementInfo graphicElementInfo = this.GetElementInfo(element);

            if (graphicElementInfo != null)
            {
                // The result is a collection separate from the info's own selection list.
                MeasurementFeatureInfoCollection selectedFeaturesAndVisibility = new MeasurementFeatureInfoCollection();

                foreach (MeasurementFeatureInfo feature in graphicElementInfo.SelectedFeatures.Features)
                {
                    // With chooseDisplayedFeatures false every feature passes; with true only
                    // features whose IsDisplayEnabled is set are kept.
                    if (chooseDisplayedFeatures == false || feature.IsDisplayEnabled == true)
                    {
                        selectedFeaturesAndVisibility.Add(feature);
                    }
                }

                return selectedFeaturesAndVisibility;
            }

            // Null, rather than an empty collection, means the element could not be resolved; an
            // empty collection means it resolved but nothing matched.
            return null;
        }

        /// <summary>
        /// Gets the selected features.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="featureHierarchy">The feature hierarchy.</param>
        /// <returns>
        /// The selected features.
        /// </returns>
        public MeasurementFeatureInfoCollection GetSelectedFeatures(GraphicElement element, FeatureHierarchy featureHierarchy)
        {
            return this.GetSelectedFeatures(element, featureHierarchy, false);
        }

        /// <summary>
        /// Gets the selected features.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="featureHierarchy">The feature hierarchy.</param>
        /// <param name="chooseDisplayedFeatures">if set to <c>true</c> [choose displayed features].</param>
        /// <returns>
        /// The selected features.
        /// </returns>
        public MeasurementFeatureInfoCollection GetSelectedFeatures(GraphicElement element, FeatureHierarchy featureHierarchy, bool chooseDisplayedFeatures)
        {
            // Wraps the single hierarchy in a list so that the list overload does the filtering.
            List<FeatureHierarchy> featureHierarchies = new List<FeatureHierarchy>
                {
                    featureHierarchy
                };
            return this.GetSelectedFeatures(element, featureHierarchies, chooseDisplayedFeatures);
        }

        /// <summary>
        /// Gets the selected features.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="featureHierarchies">The feature hierarchies.</param>
        /// <returns>
        /// The selected features.
        /// </returns>
        public MeasurementFeatureInfoCollection GetSelectedFeatures(GraphicElement element, IList<FeatureHierarchy> featureHierarchies)
        {
            return this.GetSelectedFeatures(element, featureHierarchies, false);
        }

        /// <summary>
        /// Gets the selected features.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="featureHierarchies">The feature hierarchies.</param>
        /// <param name="chooseDisplayedFeatures">if set to <c>true</c> [choose displayed features].</param>
        /// <returns>
        /// The selected features.
        /// </returns>
        [SuppressMessage("Microsoft.Usage", "CA2200:RethrowToPreserveStackDetails", Justification = "Exception is rethrown")]
        public MeasurementFeatureInfoCollection GetSelectedFeatures(GraphicElement element, IList<FeatureHierarchy> featureHierarchies, bool chooseDisplayedFeatures)
        {
            // Times the call; the section is stopped on both return paths below.
            TimingSection timingSection = new TimingSection(this, 1, "GetSelectedFeatures");
            if (element != null && featureHierarchies != null)
            {
                GraphicElementInfo graphicElementInfo = this.GetElementInfo(element);

                if (graphicElementInfo != null)
                {
                    // Features are filtered in two steps: the feature's Hierarchy must be in
                    // featureHierarchies, and then the display flag must pass.
                    MeasurementFeatureInfoCollection selectedFeaturesAndVisibility = graphicElementInfo.SelectedFeatures.Features;
                    MeasurementFeatureInfoCollection selectedFeatures = new MeasurementFeatureInfoCollection();

                    foreach (MeasurementFeatureInfo feature in selectedFeaturesAndVisibility)
                    {
                        if (featureHierarchies.Contains(feature.Hierarchy))
                        {
                            if (chooseDisplayedFeatures == false || feature.IsDisplayEnabled == true)
                            {
                                selectedFeatures.Add(feature);
                            }
                        }
                    }

                    timingSection.Stop();
                    return selectedFeatures;
                }
            }

            timingSection.Stop();
            // Null when element or featureHierarchies is null or the element cannot be resolved.
            return null;
        }

        /// <summary>
        /// Gets the selected features.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="featureNames">The feature names.</param>
        /// <returns>
        /// The selected features.
        /// </returns>
        public MeasurementFeatureInfoCollection GetSelectedFeatures(GraphicElement element, IList<string> featureNames)
        {
            return this.GetSelectedFeatures(element, featureNames, false);
        }

        /// <summary>
        /// Gets the selected features.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="featureNames">The feature names.</param>
        /// <param name="chooseDisplayedFeatures">if set to <c>true</c> [choose displayed features].</param>
        /// <returns>
        /// The selected features.
        /// </returns>
        public MeasurementFeatureInfoCollection GetSelectedFeatures(GraphicElement element, IList<string> featureNames, bool chooseDisplayedFeatures)
        {
            if (element != null && featureNames != null)
            {
                GraphicElementInfo graphicElementInfo = this.GetElementInfo(element);

                if (graphicElementInfo != null)
                {
                    MeasurementFeatureInfoCollection selectedFeaturesAndVisibility = graphicElementInfo.SelectedFeatures.Features;
                    MeasurementFeatureInfoCollection selectedFeatures = new MeasurementFeatureInfoCollection();

                    foreach (MeasurementFeatureInfo feature in selectedFeaturesAndVisibility)
                    {
                        // Uses the list's own Contains, which for a List<string> is an exact,
                        // case-sensitive match. The result keeps the element's selection order,
                        // not the order of featureNames.
                        if (featureNames.Contains(feature.Name))
                        {
                            if (chooseDisplayedFeatures == false || feature.IsDisplayEnabled == true)
                            {
                                selectedFeatures.Add(feature);
                            }
                        }
                    }

                    return selectedFeatures;
                }
            }

            // Null when element or featureNames is null or the element cannot be resolved.
            return null;
        }

        /// <summary>
        /// Sorts the graphic elements in their own group.
        /// </summary>
        /// <param name="elementInformations">The element informations.</param>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", Justification = "It's intentionally.")]
        public void SortGraphicElementsInGroups(ref GraphicElementInfoCollection elementInformations)
        {
            // Without a loaded graphic elements document, the list is left exactly as passed in.
            if (elementInformations != null && this.graphicElementsDocument != null)
            {
                GraphicElementInfoCollection tempInformation = new GraphicElementInfoCollection();

                // The result is ordered by group, then by element prefix within the group,
                // following the document's layout rather than the incoming order.
                foreach (string group in this.graphicElementsDocument.GraphicElementsGroups.Keys)
                {
                    foreach (string element in this.graphicElementsDocument.GraphicElementsGroups[group])
                    {
                        // Every info is tested against every prefix of its group. An info whose
                        // name starts with two prefixes is added twice, and one that matches no
                        // prefix of its group is dropped from the result.
                        foreach (GraphicElementInfo information in elementInformations)
                        {
                            // try simple string comparison
                            if (information.FeatureGroup.ToString() == group)
                            {
                                if (!string.IsNullOrEmpty(information.Name))
                                {
                                    // Prefixes match regardless of case. Example: group Geometric1
                                    // listing Line, then Circle, with infos CircleArc and
                                    // LineSegment both in Geometric1, gives LineSegment, then
                                    // CircleArc.
                                    if (information.Name.ToUpperInvariant().StartsWith(element.ToUpperInvariant()))
                                    {
                                        tempInformation.Add(information);
                                    }
                                }
                            }
                        }
                    }
                }

                // Replaces the caller's reference with the new collection; the collection
                // originally passed in is not modified.
                elementInformations = tempInformation;
            }
        }

        /// <summary>
        /// Sorts the graphic elements in their own group.
        /// </summary>
        /// <param name="informationList">The information list.</param>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", Justification = "It's intentionally.")]
        public void SortGraphicElementsInGroups(ref IList informationList)
        {
            // Same ordering rules as the typed overload. Every item of informationList must be a
            // GraphicElementInfo, since the foreach casts each one.
            if (informationList != null && this.graphicElementsDocument != null)
            {
                IList tempInformation = new List<GraphicElementInfo>();

                foreach (string group in this.graphicElementsDocument.GraphicElementsGroups.Keys)
                {
                    foreach (string element in this.graphicElementsDocument.GraphicElementsGroups[group])
                    {
                        foreach (GraphicElementInfo information in informationList)
                        {
                            // try simple string comparison
                            if (information.FeatureGroup.ToString() == group)
                            {
                                if (!string.IsNullOrEmpty(information.Name))
                                {
                                    // StartsWith with ignoreCase set to true and the invariant
                                    // culture compares without regard to case, like the
                                    // upper-casing in the typed overload.
                                    if (information.Name.StartsWith(element, true, CultureInfo.InvariantCulture))
                                    {
                                        tempInformation.Add(information);
                                    }
                                }
                            }
                        }
                    }
                }

                // The caller's variable now refers to a List<GraphicElementInfo>, whatever list
                // type it held before.
                informationList = tempInformation;
            }
        }

        /// <summary>
        /// Releases all resource used by the <see cref="FeatureSelectionManager"/>.
        /// </summary>
        public void Dispose()
        {
            // Only the graphic elements document is disposed. The feature selection, subset and
            // measure program documents stay with their collections in the
            // ApplicationDocumentManager.
            if (this.graphicElementsDocument != null)
            {
                this.graphicElementsDocument.Dispose();
            }
        }

        /// <summary>
        /// Gets the element information.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The element info.</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Objects need to be created.")]
        public GraphicElementInfo GetElementInfo(GraphicElement element)
        {
            if (element == null)
            {
                return null;
            }

            GraphicElementInfo graphicElementInfo = null;
            // There are two ways to resolve an element. One with no attached ElementFeatureInfo
            // gets a copy of its type's template from the active document, found by Category; one
            // with an attached info is rebuilt from that info.
            if (element.Metadata == null || element.Metadata.ElementInfo == null)
            {
                FeatureSelectionDocument document = this.ActiveFeatureSelectionDocument;

                if (document == null)
                {
                    return null;
                }

                GraphicElementInfoCollection collection = document.AvailableGraphicElements;

                // Null when the active document has no element collection, the element has no
                // Category, or the category is unknown to the document.
                if (collection == null || string.IsNullOrEmpty(element.Category) || !collection.Contains(element.Category))
                {
                    return null;
                }

                if (collection[element.Category] != null)
                {
                    // The template itself is never handed out; the caller gets the result of its
                    // Clone.
                    return collection[(element.Category)].Clone() as GraphicElementInfo;
                }

                return null;
            }

            if ((element.Metadata.ElementInfo != null) && string.IsNullOrEmpty(element.Metadata.ElementInfo.Name))
            {
                // An info with no Name takes the element's Category, which is written back into
                // the element's metadata. SelectFeatures relies on this to resolve a freshly
                // attached, empty info.
                element.Metadata.ElementInfo.Name = element.Category;
            }

            // From here on the element's own selected features are used, not the template's.
            graphicElementInfo = this.GetElementInfo(element.Metadata.ElementInfo);

            return graphicElementInfo;
        }

        /// <summary>
        /// Gets the element info.
        /// </summary>
        /// <param name="elementFeatureInfo">The element feature info.</param>
        /// <returns>The element info.</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Though method is never called generated code checks for IDisposable.")]
        public GraphicElementInfo GetElementInfo(ElementFeatureInfo elementFeatureInfo)
        {
            // Needs an active feature selection document, because its collection supplies the icon
            // and feature groups.
            if ((elementFeatureInfo == null) || (this.ActiveFeatureSelectionDocument == null))
            {
                return null;
            }

            GraphicElementInfoCollection availableGraphicElements = this.ActiveFeatureSelectionDocument.AvailableGraphicElements;
            // The info's Name must be a key in the active document's collection, for example the
            // Category written in by GetElementInfo(GraphicElement).
            if ((availableGraphicElements == null) || (string.IsNullOrEmpty(elementFeatureInfo.Name)) || !availableGraphicElements.Contains(elementFeatureInfo.Name))
            {
                return null;
            }

            // Icon and feature groups come from the template, while the selection is rebuilt below
            // only from the info's FeatureItems.
            GraphicElementInfo graphicElementInfo = new GraphicElementInfo(elementFeatureInfo.Name, availableGraphicElements[elementFeatureInfo.Name].IconSource, availableGraphicElements[elementFeatureInfo.Name].FeaturesGroups, false);

            foreach (FeatureItem item in elementFeatureInfo.SelectedFeatures)
            {
                // Each FeatureItem becomes a new MeasurementFeatureInfo holding just the values
                // set here, and the element's selection order is kept.
                MeasurementFeatureInfo newFeature = new MeasurementFeatureInfo
                {
                    Name = item.Name,
                    NameLocalized = item.LocalizedName,
                    Expression = item.Expression,
                    IsDisplayEnabled = item.IsDisplayEnabled,
                    IsUserDefined = item.IsUserDefined,
                    DisplayUnit = item.DisplayUnit
                };

                graphicElementInfo.SelectedFeatures.Features.Add(newFeature);
            }

            return graphicElementInfo;
        }

        /// <summary>
        /// Gets the active element feature information.
        /// </summary>
        /// <param name="graphicElementCategory">The name of an element.</param>
        /// <returns>The active element feature information.</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Though method is never called generated code checks for IDisposable.")]
        public ElementFeatureInfo GetElementFeautreInfo(string graphicElementCategory)
        {
            // Looks up the category in the active document's collection, not in this manager's
            // AvailableGraphicElements. Returns null when there is no active document or the
            // category is unknown.
            if (this.ActiveFeatureSelectionDocument != null)
            {
                GraphicElementInfoCollection availableGraphicElements = this.ActiveFeatureSelectionDocument.AvailableGraphicElements;

                if (availableGraphicElements.Contains(graphicElementCategory))
                {
                    // The result carries the template's current selected features, that is, the
                    // type's selection rather than any single element's.
                    return this.GetElementFeautreInfo(availableGraphicElements[graphicElementCategory]);
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the element feature information.
        /// </summary>
        /// <param name="graphicElementInfo">The element info.</param>
        /// <returns>The element feature information.</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Though method is never called generated code checks for IDisposable.")]
        public ElementFeatureInfo GetElementFeautreInfo(GraphicElementInfo graphicElementInfo)
        {
            ElementFeatureInfo feautreInformation = null;

            if (graphicElementInfo == null)
            {
                return null;
            }

            // A new ElementFeatureInfo named after the element type. It can be attached to an
            // element's metadata, and GetElementInfo(ElementFeatureInfo) turns it back into an
            // info.
            feautreInformation = new ElementFeatureInfo
            {
                Name = graphicElementInfo.Name
            };

            foreach (MeasurementFeatureInfo info in graphicElementInfo.SelectedFeatures.Features)
            {
                // FeatureHelper converts each feature into its FeatureItem form, keeping the
                // selection order.
                feautreInformation.SelectedFeatures.Add(FeatureHelper.GetFeatureItem(info));
            }

            return feautreInformation;
        }

        /// <summary>
        /// Initializes the feature selection manager with the available types.
        /// </summary>
        /// <param name="typeInformationCollections">The type information collections.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "typeInformationCollections is not null.")]
        internal void Initialize(TypesCollection[] typeInformationCollections)
        {
            // Replaces the element list with the reflected elements; the order of the steps that
            // follow matters.
            this.availableGraphicElements = GetAvailableGraphicElements(typeInformationCollections);

            // Defaults are applied to these freshly built infos before sorting, which only
            // reorders the same objects.
            SetDefaultFeatures(this.availableGraphicElements);

            // The graphic elements document must be loaded before sorting, because sorting does
            // nothing without it. Its bool result is not used.
            this.InitializeGraphicElementsDocument();

            // Elements whose names match no prefix of their group drop out of the list at this
            // step.
            this.SortAvailableGraphicElementsInGroups();

            // Document collections are registered, and their documents loaded or created, last.
            this.Initialize();
        }

        /// <summary>
        /// Gets the available graphic elements of the application.
        /// </summary>
        /// <param name="typeInformationCollections">The type information collections.</param>
        /// <returns>The ratio elements.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "typeInformationCollections is not null.")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Is not disposable.")]
        private static GraphicElementInfoCollection GetAvailableGraphicElements(TypesCollection[] typeInformationCollections)
        {
            // Element infos from every passed type collection are gathered into one list.
            GraphicElementInfoCollection ratioElements = new GraphicElementInfoCollection();
            foreach (TypesCollection tic in typeInformationCollections)
            {
                foreach (TypeInformation info in tic.Values)
                {
                    GraphicElementAttribute attribute = info.Attribute as GraphicElementAttribute;
                    if (attribute != null)
                    {
                        // Only Measure and Overlay elements are kept, and only when they declare
                        // feature groups; other categories, or a null FeatureGroups, are left out.
                        if (attribute.Category == "Measure"
                            || attribute.Category == "Overlay")
                        {
                            if (attribute.FeatureGroups != null)
                            {
                                // The attribute's Key becomes the info's Name, which the group
                                // sorting matches against the layout's prefixes.
                                string key = attribute.Key;
                                GraphicElementInfo element = new GraphicElementInfo(key, attribute.IconSource, new Collection<FeatureGroup>(System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(attribute.FeatureGroups, g => (FeatureGroup)Enum.Parse(typeof(FeatureGroup), g.ToString())))), attribute.IsCustom);
                                ratioElements.Add(element);
                            }
                        }
                    }
                }
            }

            return ratioElements;
        }

        /// <summary>
        /// Add the "Red", "Green", "Blue" entries to Intensity and IntensityNeighbor and Topo and Texture.
        /// </summary>
        /// <param name="featureInfo">The feature information.</param>
        /// <param name="validFeatures">The valid features.</param>
        private static void AddRgbFeatureInfos(AvailableMeasurementFeatureInfo featureInfo, AvailableMeasurementFeatureInfoCollection validFeatures)
        {
            Localizer localizer = Localizer.Instance;

            // All three variants share the base feature's unit, hierarchy, icon and type
            // information.
            MeasureUnitType unitType = featureInfo.MeasureUnitType;

            // The name gets a .Red suffix, and the variant is placed in FeatureGroup.Geometric1
            // whatever the base feature's group is.
            AvailableMeasurementFeatureInfo red = new AvailableMeasurementFeatureInfo(featureInfo.Name + ".Red", FeatureGroup.Geometric1, featureInfo.Hierarchy, unitType, featureInfo.IconSource, featureInfo.TypeInformation);
            // The localized name joins the localized feature name, looked up as Feature_ plus the
            // name with the plain name as fallback, and the localized colour word. Without
            // translations this gives, for example, Mean.Red.
            red.NameLocalized = localizer.GetString("Feature_" + featureInfo.Name, featureInfo.Name) + "." + localizer.GetString("S_Red", "Red");
            AvailableMeasurementFeatureInfo green = new AvailableMeasurementFeatureInfo(featureInfo.Name + ".Green", FeatureGroup.Geometric1, featureInfo.Hierarchy, unitType, featureInfo.IconSource, featureInfo.TypeInformation);
            green.NameLocalized = localizer.GetString("Feature_" + featureInfo.Name, featureInfo.Name) + "." + localizer.GetString("S_Green", "Green");
            AvailableMeasurementFeatureInfo blue = new AvailableMeasurementFeatureInfo(featureInfo.Name + ".Blue", FeatureGroup.Geometric1, featureInfo.Hierarchy, unitType, featureInfo.IconSource, featureInfo.TypeInformation);
            blue.NameLocalized = localizer.GetString("Feature_" + featureInfo.Name, featureInfo.Name) + "." + localizer.GetString("S_Blue", "Blue");

            // Appended in the order red, green, blue, straight after the base feature that the
            // caller has just added.
            validFeatures.Add(red);
            validFeatures.Add(green);
            validFeatures.Add(blue);
        }

        /// <summary>
        /// Initializes the graphic elements document.
        /// </summary>
        /// <returns><see langword="true"/> if the graphic document was initialized from configuration file; otherwise <see langword="false"/>.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Needs to iterate through many documents.")]
        private bool InitializeGraphicElementsDocument()
        {
            // An empty or missing setting gives an empty path, for which File.Exists returns
            // false, so the default branch runs.
            string filePath = InitializationSettings.Instance.GetValue("GraphicElementManager", "GraphicElementsDocument", string.Empty);
            if (!File.Exists(filePath))
            {
                // The new document is kept as the default whether or not it is saved below.
                this.graphicElementsDocument = new GraphicElementsDocument();
                string[] extension = { GraphicElementsDocument.Extension };
                // The default path is the common application data folder, the document's subfolder
                // and a file named Default; ChangeExtension then adds the document extension.
                // Example: folder D, subfolder S and extension .x give D\S\Default.x.
                string directoryPath = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.CommonApplicationData), GraphicElementsDocument.SubFolder + Path.DirectorySeparatorChar + "Default");
                directoryPath = Path.ChangeExtension(directoryPath, extension[0]);

                // Saved only if the document accepts the path and FeatureManager allows
                // persistence. Otherwise the default lives only in memory, and the next start runs
                // this branch again.
                if (this.graphicElementsDocument.CanSaveAs(directoryPath) && FeatureManager.Instance.IsPersistenceEnabled)
                {
                    ApplicationEnvironment.Instance.CreateDirectory(SpecialFolder.CommonApplicationData, GraphicElementsDocument.SubFolder);
                    this.graphicElementsDocument.SaveAs(directoryPath);
                    // Storing the new path makes the next start open this file instead of creating
                    // another default.
                    InitializationSettings.Instance.SetValue("GraphicElementManager", "GraphicElementsDocument", directoryPath);
                }

                // False means the document was created rather than read from the configured file.
                return false;
            }

            // At startup the field is still null, so a new document is created to open the file
            // into.
            if (this.graphicElementsDocument == null)
            {
                this.graphicElementsDocument = new GraphicElementsDocument();
            }

            this.graphicElementsDocument.Open(filePath);

            return true;
        }

        /// <summary>
        /// Initializes the feature selection and feature subset documents.
        /// </summary>
        private void InitializeFeatureSelections()
        {
            // The selection document is set up before the subset document, and each registers its
            // collection before using it.
            this.InitializeFeatureSelectionDocument();
            this.InitializeFeatureSubsetDocument();
        }

        /// <summary>
        /// Initializes the feature selection document.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Needs to iterate through many documents.")]
        private void InitializeFeatureSelectionDocument()
        {
            // Register the collection which contains FeatureSelectionDocuments:
            ApplicationDocumentManager.Instance.Categories.Add(new FeatureSelectionDocumentCollection());

            // A document is loaded or created only when the newly registered collection has no
            // current document yet.
            if (this.FeatureSelectionDocuments.CurrentItem == null)
            {
                // The setting holds the path of the last active feature selection document.
                string filePath = InitializationSettings.Instance.GetValue("FeatureSelectionManager", "ActiveFeatureSelectionDocument", string.Empty);
                if (!File.Exists(filePath))
                {
                    // When the settings path is empty or the file is gone, the collection creates
                    // a new document.
                    FeatureSelectionDocument featureSelectionDocument = this.FeatureSelectionDocuments.CreateNewItem();
                    if (featureSelectionDocument != null)
                    {
                        string[] extensions = this.FeatureSelectionDocuments.GetSaveFileExtensions();
                        // Saving needs at least one save extension and persistence enabled; the
                        // first extension is used.
                        if (extensions != null && extensions.Length > 0 && FeatureManager.Instance.IsPersistenceEnabled)
                        {
                            string directoryPath = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.CommonApplicationData), FeatureSelectionDocumentCollection.SubFolder + Path.DirectorySeparatorChar + "Default");
                            directoryPath = Path.ChangeExtension(directoryPath, extensions[0]);

                            if (featureSelectionDocument.CanSaveAs(directoryPath))
                            {
                                ApplicationEnvironment.Instance.CreateDirectory(SpecialFolder.CommonApplicationData, FeatureSelectionDocumentCollection.SubFolder);
                                featureSelectionDocument.SaveAs(directoryPath);
                                InitializationSettings.Instance.SetValue("FeatureSelectionManager", "ActiveFeatureSelectionDocument", directoryPath);
                            }
                        }

                        // The new document is added and made current even when it was not saved,
                        // so in this branch lookups always have an active document.
                        this.FeatureSelectionDocuments.Add(featureSelectionDocument);
                        this.FeatureSelectionDocuments.CurrentItem = featureSelectionDocument;
                    }
                }
                else
                {
                    // If Open returns null, CurrentItem stays null and element lookups return
                    // null.
                    FeatureSelectionDocument featureSelectionDocument = this.FeatureSelectionDocuments.Open(filePath);
                    if (featureSelectionDocument != null)
                    {
                        this.FeatureSelectionDocuments.CurrentItem = featureSelectionDocument;
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the feature subset document.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Needs to iterate through many documents.")]
        private void InitializeFeatureSubsetDocument()
        {
            // Register the collection which contains FeatureSubsetDocuments:
            ApplicationDocumentManager.Instance.Categories.Add(new FeatureSubsetDocumentCollection());

            if (this.FeatureSubsetDocuments.CurrentItem == null)
            {
                string filePath = InitializationSettings.Instance.GetValue("FeatureSelectionManager", "ActiveFeatureSubsetDocument", string.Empty);
                // Follows the same load-or-create pattern as the feature selection document, with
                // the same default path scheme under the subset subfolder.
                if (!File.Exists(filePath))
                {
                    FeatureSubsetDocument featureSubsetDocument = this.FeatureSubsetDocuments.CreateNewItem();
                    if (featureSubsetDocument != null)
                    {
                        string[] extensions = this.FeatureSubsetDocuments.GetSaveFileExtensions();
                        if (extensions != null && extensions.Length > 0 && FeatureManager.Instance.IsPersistenceEnabled)
                        {
                            string directoryPath = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.CommonApplicationData), FeatureSubsetDocumentCollection.SubFolder + Path.DirectorySeparatorChar + "Default");
                            directoryPath = Path.ChangeExtension(directoryPath, extensions[0]);

                            if (featureSubsetDocument.CanSaveAs(directoryPath))
                            {
                                ApplicationEnvironment.Instance.CreateDirectory(SpecialFolder.CommonApplicationData, FeatureSubsetDocumentCollection.SubFolder);
                                featureSubsetDocument.SaveAs(directoryPath);
                                InitializationSettings.Instance.SetValue("FeatureSelectionManager", "ActiveFeatureSubsetDocument", directoryPath);
                            }
                        }

                        this.FeatureSubsetDocuments.Add(featureSubsetDocument);
                        this.FeatureSubsetDocuments.CurrentItem = featureSubsetDocument;
                    }
                }
                else
                {
                    FeatureSubsetDocument featureSubsetDocument = this.FeatureSubsetDocuments.Open(filePath);
                    if (featureSubsetDocument != null)
                    {
                        // When the feature string stored in the file differs from FeatureManager's
                        // current one, the document's string is updated from FeatureManager and
                        // saved back to the same path before the document becomes current.
                        if (featureSubsetDocument.AvailableFeturesString != FeatureManager.Instance.AvailableFeaturesString)
                        {
                            featureSubsetDocument.ValidFeaturesString = FeatureManager.Instance.AvailableFeaturesString;
                            featureSubsetDocument.SaveAs(filePath);
                        }

                        this.FeatureSubsetDocuments.CurrentItem = featureSubsetDocument;
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the interactive measure program.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Needs to iterate through many documents.")]
        private void InitializeInteractiveMeasureProgram()
        {
            // Register the collection which contains InteractiveMeasureProgram:
            ApplicationDocumentManager.Instance.Categories.Add(new InteractiveMeasureProgramCollection());

            // An already current measure program is left alone.
            if (this.InteractiveMeasurePrograms.CurrentItem != null)
            {
                return;
            }

            string filePath = InitializationSettings.Instance.GetValue("FeatureSelectionManager", "ActiveMeasureProgram", string.Empty);
            if (!File.Exists(filePath))
            {
                InteractiveMeasureProgram document = this.InteractiveMeasurePrograms.CreateNewItem();

                if (document != null)
                {
                    // do our own init of the default settings to handle the new localized tool names
                    document.SetDefaultMeasureTools();

                    // Defaults are set before saving, so the written file already contains the
                    // measure tools.
                    string[] extensions = this.InteractiveMeasurePrograms.GetSaveFileExtensions();
                    if (extensions != null && extensions.Length > 0 && FeatureManager.Instance.IsPersistenceEnabled)
                    {
                        string directoryPath = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.CommonApplicationData), InteractiveMeasureProgramCollection.SubFolder + Path.DirectorySeparatorChar + "Default");
                        directoryPath = Path.ChangeExtension(directoryPath, extensions[0]);

                        if (document.CanSaveAs(directoryPath))
                        {
                            ApplicationEnvironment.Instance.CreateDirectory(SpecialFolder.CommonApplicationData, InteractiveMeasureProgramCollection.SubFolder);
                            document.SaveAs(directoryPath);
                            InitializationSettings.Instance.SetValue("FeatureSelectionManager", "ActiveMeasureProgram", directoryPath);
                        }
                    }

                    // As with the other documents, the default becomes current even when
                    // persistence is off.
                    this.InteractiveMeasurePrograms.Add(document);
                    this.InteractiveMeasurePrograms.CurrentItem = document;
                }
            }
            else
            {
                // If Open returns null, CurrentItem stays null and ActiveMeasureProgram returns
                // null.
                InteractiveMeasureProgram document = this.InteractiveMeasurePrograms.Open(filePath);
                if (document != null)
                {
                    this.InteractiveMeasurePrograms.CurrentItem = document;
                }
            }
        }

        /// <summary>
        /// Sorts the available graphic elements in their own groups.
        /// </summary>
        private void SortAvailableGraphicElementsInGroups()
        {
            // Passing the field by ref lets the sort replace it with the newly ordered collection,
            // from which unmatched elements are gone.
            this.SortGraphicElementsInGroups(ref this.availableGraphicElements);
        }

        /// <summary>
        /// Gets the current feature selection document.
        /// </summary>
        /// <returns>The current feature selection document.</returns>
        private FeatureSelectionDocument GetCurrentFeatureSelectionDocument()
        {
            // Returns the same value as the ActiveFeatureSelectionDocument getter.
            return this.FeatureSelectionDocuments.CurrentItem;
        }

        /// <summary>
        /// Sets the current feature selection document.
        /// </summary>
        /// <param name="currentFeatureSelectionDocument">The current feature selection document.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Method is called by the Measurement-Interface.")]
        private void SetCurrentFeatureSelectionDocument(object currentFeatureSelectionDocument)
        {
            // The as cast turns null, or any object that is not a FeatureSelectionDocument, into
            // null, and that null is assigned as the current item.
            this.FeatureSelectionDocuments.CurrentItem = currentFeatureSelectionDocument as FeatureSelectionDocument;
        }
    }
}
