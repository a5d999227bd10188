/*
 * Builds, once per process, the catalogue of measurement features by reflecting over module types
 * marked with the measurement module and module extension attributes, turning every method that
 * carries a FeatureAttribute into an AvailableMeasurementFeatureInfo. Licence-derived name sets
 * sort each feature into up to five categories (interactive, region, regions, draw, condition),
 * each with its own list and per-hierarchy group list, while a dictionary keyed by method name
 * holds every first-seen feature. The Instance getter drives a fixed order: extension names are
 * collected first so the licence sets can include them, then features are gathered, the hierarchy
 * document is loaded or created, groups are sorted, extra features are appended, the stored
 * selection is applied and measure objects are created. After that, callers choose features
 * through the Valid flag, which the valid-features list and string mirror.
 */
#pragma warning disable 1591

namespace Zenlelio.Micro.Analyzing
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Reflection;
	using System.Text;

    using Zenlelio.Micro.Analyzing;
    using Zenlelio.Micro.Analyzing.Measurement;
    using Zenlelio.Micro.Analyzing.Regions;
	using Zenlelio.Micro.Graphics;
	using Zenlelio.Micro.Reflection;

	/// <summary>
	/// Represents a singleton class that contains the collection of available measurement features.
	/// </summary>
	public class FeatureManager : IDisposable
	{
		#region private member variables

		/// <summary>
		/// Sole instance, created lazily by Instance and never cleared, not even by Dispose.
		/// </summary>
		private static FeatureManager instance;

		/// <summary>
		/// Semicolon-separated names last given to the ValidFeaturesString setter or last produced
		/// by its getter; only the parameterless UpdateValidFeaturesFromString reads it, during
		/// initialization.
		/// </summary>
		private string validFeaturesString;
		/// <summary>
		/// Cached list of features whose Valid flag is set; null until first built, then replaced
		/// as a whole by the update and select methods.
		/// </summary>
		private AvailableMeasurementFeatureInfoCollection validFeatures;

		/// <summary>
		/// Settings document whose FeatureHierarchies keys give the display order of the
		/// interactive groups; it is loaded or created before sorting and disposed by Dispose.
		/// </summary>
		private FeatureHierarchiesDocument featureHierarchiesDocument;

		private SelectedFeatures selectedFeatures = new SelectedFeatures();

		/// <summary>
		/// Interactive features in discovery order, followed by extra features; validity, both
		/// feature strings and measure-object creation all work from this list.
		/// </summary>
		private AvailableMeasurementFeatureInfoCollection availableFeatures = new AvailableMeasurementFeatureInfoCollection();
		/// <summary>
		/// Every discovered feature by method name, whatever its categories, plus the extra
		/// features; the first member seen with a given name wins.
		/// </summary>
		private AvailableMeasurementFeatureInfoDictionary availableFeaturesDictionary = new AvailableMeasurementFeatureInfoDictionary();
		/// <summary>
		/// One group per FeatureHierarchy, holding the interactive features of that hierarchy.
		/// </summary>
		private FeatureGroupItemCollection availableFeaturesGroups = new FeatureGroupItemCollection();

		/// <summary>
		/// Per-category lists and their group lists, filled from the matching licensed name sets;
		/// the same feature object can sit in several of them at once.
		/// </summary>
		private AvailableMeasurementFeatureInfoCollection availableRegionFeatures = new AvailableMeasurementFeatureInfoCollection();
		private AvailableMeasurementFeatureInfoCollection availableRegionsFeatures = new AvailableMeasurementFeatureInfoCollection();
		private AvailableMeasurementFeatureInfoCollection availableDrawFeatures = new AvailableMeasurementFeatureInfoCollection();
		private AvailableMeasurementFeatureInfoCollection availableConditionFeatures = new AvailableMeasurementFeatureInfoCollection();
		private FeatureGroupItemCollection availableRegionFeaturesGroups = new FeatureGroupItemCollection();
		private FeatureGroupItemCollection availableRegionsFeaturesGroups = new FeatureGroupItemCollection();
		private FeatureGroupItemCollection availableDrawFeaturesGroups = new FeatureGroupItemCollection();
		private FeatureGroupItemCollection availableConditionFeaturesGroups = new FeatureGroupItemCollection();

		/// <summary>
		/// Names permitted per category, rebuilt from the licences by GenerateLicensedFeatureList
		/// before discovery begins.
		/// </summary>
		private HashSet<string> licensedInteractiveFeatureSet = new HashSet<string>();
		private HashSet<string> licensedRegionFeatureSet = new HashSet<string>();
		private HashSet<string> licensedRegionsFeatureSet = new HashSet<string>();
		private HashSet<string> licensedDrawFeatureSet = new HashSet<string>();
		private HashSet<string> licensedConditionFeatureSet = new HashSet<string>();

		/// <summary>
		/// One instance per distinct Measure2dBase type behind the interactive and extra features.
		/// </summary>
		private List<Measure2dBase> availableMeasureObjects = new List<Measure2dBase>();
		/// <summary>
		/// Feature name to the method that computes it, found by name on the measure objects; when
		/// two objects expose the same name the later one wins, and the object map below is kept in
		/// step.
		/// </summary>
		private Dictionary<string, MethodInfo> availableMeasureMethodsDir = new Dictionary<string, MethodInfo>();
		private Dictionary<string, Measure2dBase> availableMeasureObjectsDir = new Dictionary<string, Measure2dBase>();

		/// <summary>
		/// Extension modules recorded by DetectModuleExtensionFeatures; the list is cleared each
		/// time that method runs.
		/// </summary>
		private List<MeasurementModuleExtensionInfo> measurementModuleExtensions = new List<MeasurementModuleExtensionInfo>();
		private List<string> measurementModules = new List<string>();

		/// <summary>
		/// Created on first access through the property and kept for the life of the instance.
		/// </summary>
		private ImageAnalysisSettingCollection imageAnalysisSettingCollection;

		/// <summary>
		/// Holders for collaborators typed as object; this class only stores and returns them and
		/// never reads them itself.
		/// </summary>
		private object analyzer;
		private object measureFeedback;

		private object analyzerDataViewModel;
		private object analyzerExecuterViewModel;

		private object scripter;

		#endregion private member variables


		#region private constructor

		/// <summary>
		/// Private, so Instance is the only way to obtain the catalogue.
		/// </summary>
		private FeatureManager()
		{}

		#endregion private constructor


		#region public properties

		/// <summary>
		/// Gets the ouly one instance of this class.
		/// </summary>
		public static FeatureManager Instance
		{
			get
			{
				// The field is assigned before discovery runs, so a call back into Instance during
				// initialization gets this partly built object instead of starting a second build.
				// If no AssemblyAttributeReflector is available, the instance keeps all its
				// collections empty.
				if (instance == null)
				{
					instance = new FeatureManager();

					// Detect measurement features
					AssemblyAttributeReflector reader = AssemblyAttributeReflector.Instance;
					if (reader != null)
					{
						// Extension detection must run before InitializeFeatures because it adds
						// extension feature names to FeatureModuleRegion.Names, which
						// GenerateLicensedFeatureList then unions into the region set. The same
						// extension collection is passed on so that its types are scanned for
						// features too.
						TypesCollection extensionsModulesCollection = reader.GetTypesForAttribute(typeof(MeasurementModuleExtensionAttribute));
						instance.DetectModuleExtensionFeatures(extensionsModulesCollection);

						TypesCollection modulesCollection = reader.GetTypesForAttribute(typeof(MeasurementModuleAttribute));

						instance.InitializeFeatures(modulesCollection, extensionsModulesCollection);
					}
				}

				return instance;
			}
		}

		/// <summary>
		/// Gets if persistence is enabled or not.
		/// </summary>
		public bool IsPersistenceEnabled
		{
			get
			{
				// True whenever ZENLicensor.IsLicensedZENlite is false; otherwise true only when
				// the inline documentation module is licensed and measurement is enabled. It
				// decides whether a newly created hierarchy document is saved.
				return (!ZENLicensor.IsLicensedZENlite || (ZENLicensor.IsLicensed(ZENLicenseID.ModuleInlineDocumentation) && ZENLicensor.Instance.IsEnabledMeasurement));
			}
		}

		/// <summary>
		/// Gets the image analysis setting collection.
		/// </summary>
		public ImageAnalysisSettingCollection ImageAnalysisSettingCollection
		{
			get
			{
				if (imageAnalysisSettingCollection == null)
				{
					imageAnalysisSettingCollection = new ImageAnalysisSettingCollection();
				}

				return imageAnalysisSettingCollection;
			}
		}

		/// <summary>
		/// Gets or sets the scripter.
		/// </summary>
		public object Scripter
		{
			get { return scripter; }
			set { scripter = value; }
		}

		/// <summary>
		/// Gets or sets the analysis image list.
		/// </summary>
		public object ProcList { get; set; }

		/// <summary>
		/// Gets or sets the analyzer.
		/// </summary>
		public object Analyzer
		{
			get { return analyzer; }
			set { analyzer = value; }
		}

		/// <summary>
		/// Gets or sets the MeasureFeedback.
		/// </summary>
		public object MeasureFeedback
		{
			get { return measureFeedback; }
			set { measureFeedback = value; }
		}

        /// <summary>
		/// Gets or sets the analyzer data view model.
		/// </summary>
		public object AnalyzerDataViewModel
        {
			get { return analyzerDataViewModel; }
			set { analyzerDataViewModel = value; }
		}

		/// <summary>
		/// Gets or sets the analyzer executer view model.
		/// </summary>
		public object AnalyzerExecuterViewModel
		{
			get { return analyzerExecuterViewModel; }
			set { analyzerExecuterViewModel = value; }
		}

		/// <summary>
		/// Returns the collection of available measurement features.
		/// </summary>
		public AvailableMeasurementFeatureInfoCollection AvailableFeatures
		{
			get { return availableFeatures; }
		}

		/// <summary>
		/// Returns the collection of available region measurement features.
		/// </summary>
		public AvailableMeasurementFeatureInfoCollection AvailableRegionFeatures
		{
			get { return availableRegionFeatures; }
		}

		/// <summary>
		/// Returns the collection of available condition measurement features.
		/// </summary>
		public AvailableMeasurementFeatureInfoCollection AvailableConditionFeatures
		{
			get { return availableConditionFeatures; }
		}

		/// <summary>
		/// Returns the collection of available regions measurement features.
		/// </summary>
		public AvailableMeasurementFeatureInfoCollection AvailableRegionsFeatures
		{
			get { return availableRegionsFeatures; }
		}

		/// <summary>
		/// Returns the collection of available draw measurement features.
		/// </summary>
		public AvailableMeasurementFeatureInfoCollection AvailableDrawFeatures
		{
			get { return availableDrawFeatures; }
		}
		/// <summary>
		/// Returns the dictionary of all available measurement features.
		/// </summary>
		public AvailableMeasurementFeatureInfoDictionary AvailableFeaturesDictionary
		{
			get { return availableFeaturesDictionary; }
		}

		/// <summary>
		/// Returns the collection of available measurement features groups.
		/// </summary>
		public FeatureGroupItemCollection AvailableFeaturesGroups
		{
			get { return availableFeaturesGroups; }
		}

		/// <summary>
		/// Returns the collection of available region measurement features groups.
		/// </summary>
		public FeatureGroupItemCollection AvailableRegionFeaturesGroups
		{
			get { return availableRegionFeaturesGroups; }
		}

		/// <summary>
		/// Returns the collection of available condition measurement features groups.
		/// </summary>
		public FeatureGroupItemCollection AvailableConditionFeaturesGroups
		{
			get { return availableConditionFeaturesGroups; }
		}

		/// <summary>
		/// Returns the collection of available regions measurement features groups.
		/// </summary>
		public FeatureGroupItemCollection AvailableRegionsFeaturesGroups
		{
			get { return availableRegionsFeaturesGroups; }
		}

		/// <summary>
		/// Returns the collection of available draw measurement features groups.
		/// </summary>
		public FeatureGroupItemCollection AvailableDrawFeaturesGroups
		{
			get { return availableDrawFeaturesGroups; }
		}

		/// <summary>
		/// Returns the collection of valid measurement features.
		/// </summary>
		public AvailableMeasurementFeatureInfoCollection ValidFeatures
		{
			get
			{
				// Built from the Valid flags on first read; later reads return the cached list, so
				// code that flips Valid flags directly must call UpdateValidFeatures, or the list
				// keeps its earlier contents.
				if (validFeatures == null)
				{
					UpdateValidFeatures();
				}

				return validFeatures;
			}
		}

		/// <summary>
		/// Gets/sets the valid features string.
		/// </summary>
		public string ValidFeaturesString
		{
			get
			{
				// Recomputed from the Valid flags of AvailableFeatures on every read and written
				// back to the field, replacing any value set earlier. Example: features A (valid),
				// B (not valid) and C (valid) give "A;C"; with no valid feature the result is an
				// empty string.
				StringBuilder stringBuilder = new StringBuilder();
				for (int i = 0; i < AvailableFeatures.Count; i++)
				{
					AvailableMeasurementFeatureInfo availableMeasurementFeature = AvailableFeatures[i];
					if (availableMeasurementFeature.Valid)
					{
						if (stringBuilder.Length > 0)
						{
							stringBuilder.Append(";");
						}

						stringBuilder.Append(availableMeasurementFeature.Name);
					}
				}

				validFeaturesString = stringBuilder.ToString();

				return validFeaturesString;
			}

			set
			{
				// Only stores the string; it affects the flags only when the parameterless
				// UpdateValidFeaturesFromString runs during initialization, and the next read of
				// the getter overwrites it.
				validFeaturesString = value;
			}
		}

		/// <summary>
		/// Gets the available features string.
		/// </summary>
		public string AvailableFeaturesString
		{
			get
			{
				// Lists every available feature, valid or not, in list order; the separator goes
				// before every item except the first, so A, B and C give "A;B;C".
				StringBuilder stringBuilder = new StringBuilder();
				for (int i = 0; i < AvailableFeatures.Count; i++)
				{
					AvailableMeasurementFeatureInfo availableMeasurementFeature = AvailableFeatures[i];

					if (i > 0)
					{
						stringBuilder.Append(";");
					}

					stringBuilder.Append(availableMeasurementFeature.Name);
				}

				return stringBuilder.ToString();
			}
		}

		/// <summary>
		/// Returns the list of all available measurement objects.
		/// </summary>
		public List<Measure2dBase> AvailableMeasureObjects
		{
			get { return availableMeasureObjects; }
		}

		/// <summary>
		/// Gets the available measure methods directory.
		/// </summary>
		public Dictionary<string, MethodInfo> AvailableMeasureMethodsDir
		{
			get { return availableMeasureMethodsDir; }
		}

		/// <summary>
		/// Gets the available measure objects directory.
		/// </summary>
		public Dictionary<string, Measure2dBase> AvailableMeasureObjectsDir
		{
			get { return availableMeasureObjectsDir; }
		}

		/// <summary>
		/// Gets the measurement module extensions that have been detected.
		/// </summary>
		internal List<MeasurementModuleExtensionInfo> MeasurementModuleExtensions
		{
			get { return measurementModuleExtensions; }
		}

		#endregion public properties

		/// <summary>
		/// Unintializes the feature manager.
		/// </summary>
		internal void Uninitialize()
		{

		}

		/// <summary>
		/// Gets the collection of feature groups defined by the designation.
		/// </summary>
		/// <param name="elementName">element name string.</param>
		/// <returns>Collection of feature groups defined by the designation.</returns>
		public static Collection<FeatureGroup> GetFeatureGroups(String elementName)
		{
			// Returns null when the name is null or empty, when the element list is missing, when
			// the name is not in it, or when its entry is null.
			GraphicElementInfoCollection graphicElements = FeatureSelectionManager.Instance.AvailableGraphicElements;

			if (!String.IsNullOrEmpty(elementName) && graphicElements != null && graphicElements.Contains(elementName))
			{
				GraphicElementInfo graphicElement = graphicElements[elementName];
				if (graphicElement != null)
				{
					// Construct the collection of feature groups
					Collection<FeatureGroup> featureGroups = new Collection<FeatureGroup>();
					foreach (FeatureGroup featureGroup in graphicElement.FeaturesGroups)
					{
						featureGroups.Add(featureGroup);
					}

					return featureGroups;
				}
			}

			return null;
		}

		/// <summary>
		/// Updates the measurement features from the specified list of names.
		/// </summary>
		/// <param name="validFeaturesString">List of valid measurement features in a simple string format separated by ";" characters.</param>
		public void UpdateValidFeaturesFromString(string validFeaturesString)
		{
			// A null string leaves every Valid flag and the cached list unchanged, which is the
			// case during the first initialization because no string has been stored by then.
			if (validFeaturesString == null)
			{
				return;
			}

			// All flags are cleared first, so an empty string, or one that names no known feature,
			// leaves every feature invalid.
			foreach (AvailableMeasurementFeatureInfo availableMeasurementFeature in this.availableFeatures)
			{
				availableMeasurementFeature.Valid = false;
			}

			// Names are looked up in the dictionary, not in the interactive list, so a feature
			// present only in the region, regions, draw or condition lists is also marked valid
			// and added. Unknown names are ignored and the list follows the string's order.
			// Example: with X known and Y unknown, "X;Y" marks only X valid and the list holds
			// just X.
			string[] featureNames = validFeaturesString.Split(new char[] { ';' });
			this.validFeatures = new AvailableMeasurementFeatureInfoCollection();
			foreach (string featureName in featureNames)
			{
				AvailableMeasurementFeatureInfo availableMeasurementFeatureInfo;
				bool exists = this.availableFeaturesDictionary.TryGetValue(featureName, out availableMeasurementFeatureInfo);
				if (exists)
				{
					availableMeasurementFeatureInfo.Valid = true;
					this.validFeatures.Add(availableMeasurementFeatureInfo);
				}
			}
		}

		/// <summary>
		/// Selects/unselects all available measurement features.
		/// </summary>
		public void SelectValidFeatures(bool valid)
		{
			// Creates the list if it was never built, then gives every interactive feature the
			// same flag, so the list ends up holding either all of AvailableFeatures or nothing.
			if (this.validFeatures == null)
			{
				this.validFeatures = new AvailableMeasurementFeatureInfoCollection();
			}

			this.validFeatures.Clear();
			foreach (AvailableMeasurementFeatureInfo availableMeasurementFeature in this.availableFeatures)
			{
				availableMeasurementFeature.Valid = valid;
				if (availableMeasurementFeature.Valid)
				{
					this.validFeatures.Add(availableMeasurementFeature);
				}
			}
		}

		/// <summary>
		/// Updates the valid features.
		/// </summary>
		public void UpdateValidFeatures()
		{
			// Replaces the cached list with the valid features in AvailableFeatures order;
			// features marked valid through the dictionary but absent from AvailableFeatures are
			// not included.
			this.validFeatures = new AvailableMeasurementFeatureInfoCollection();
			for (int i = 0; i < this.availableFeatures.Count; i++)
			{
				AvailableMeasurementFeatureInfo availableMeasurementFeature = this.availableFeatures[i];
				if (availableMeasurementFeature.Valid)
				{
					this.validFeatures.Add(availableMeasurementFeature);
				}
			}
		}

		#region Private methods

		/// <summary>
		/// Orders a group list by the fixed hierarchy sequence shown; it is used for the region,
		/// regions, draw and condition lists. A group is kept only when its hierarchy is in the
		/// sequence and its Name equals that hierarchy's localized name; every other group is
		/// dropped. The field passed by ref is replaced with a new collection rather than reordered
		/// in place.
		/// </summary>
		private static void SortAvailableRegionFeaturesGroups(ref FeatureGroupItemCollection availableFeaturesGroups)
		{
			List<FeatureHierarchy> featureHierarchies = new List<FeatureHierarchy>() { FeatureHierarchy.Geometric, FeatureHierarchy.Intensity, FeatureHierarchy.Image, FeatureHierarchy.Texture, FeatureHierarchy.Topo, FeatureHierarchy.Position, FeatureHierarchy.Geometric1, FeatureHierarchy.Position1, FeatureHierarchy.Neighbor, FeatureHierarchy.Polygon, FeatureHierarchy.Other };

			FeatureGroupItemCollection sorteddAvailableFeaturesGroups = new FeatureGroupItemCollection();

			for (int i = 0; i < featureHierarchies.Count; i++)
			{
				FeatureHierarchy featureHierarchy = featureHierarchies[i];
				string hierarchyName = featureHierarchy.ToString();
				// The localization key is "FeatureHierarchy_" plus the enum name, with the plain
				// name as the second argument; the Name match depends on this giving the same text
				// as the features' HierarchyNameLocalized.
				string hierarchyNameLocalized = Localizer.Instance.GetString("FeatureHierarchy_" + hierarchyName, hierarchyName);

				foreach (FeatureGroupItem featureGroupItem in availableFeaturesGroups)
				{
					if (featureGroupItem.Hierarchy == featureHierarchy && featureGroupItem.Name == hierarchyNameLocalized)
					{
						sorteddAvailableFeaturesGroups.Add(featureGroupItem);
					}
				}
			}

			availableFeaturesGroups = sorteddAvailableFeaturesGroups;
		}

		/// <summary>
		/// Scans module and extension types for feature methods, distributes the features into the
		/// category lists and then runs the ordered finishing steps. The extension types are added
		/// to the module collection passed in, so the caller's collection grows.
		/// </summary>
		private void InitializeFeatures(TypesCollection measurementModuleTypesCollection, TypesCollection measurementModuleExtensionTypesCollection)
		{
			foreach (TypeInformation typeInformation in measurementModuleExtensionTypesCollection.Values)
			{
				measurementModuleTypesCollection.Add(typeInformation);
			}

			FeatureNamesGenerator namesGenerator = new FeatureNamesGenerator(false);

			// Feature lists and groups are cleared so that a rerun starts empty; the measure
			// objects and their maps are not cleared here.
			this.availableFeaturesDictionary.Clear();

			this.availableFeaturesGroups.Clear();
			this.availableFeatures.Clear();
			this.availableDrawFeatures.Clear();
			this.availableRegionsFeatures.Clear();
			this.availableRegionFeatures.Clear();
			this.availableConditionFeatures.Clear();

			{
				this.availableRegionFeaturesGroups.Clear();
				this.availableRegionsFeaturesGroups.Clear();
				this.availableDrawFeaturesGroups.Clear();
				this.availableConditionFeaturesGroups.Clear();
			}

			// These cache the last loaded assembly and type, so consecutive entries from the same
			// assembly or type reuse them. A new assembly resets the type cache, so a type with
			// the same name is looked up again in the new assembly.
			string currentAssembly = string.Empty;
			string currentType = string.Empty;

			Assembly assembly = null;
			System.Type type = null;

			// Generate licensed feature list
			this.GenerateLicensedFeatureList();

			// Iterate through each module and generate available feature types
			foreach (TypeInformation typeInformation in measurementModuleTypesCollection.Values)
			{
				// Verify if measurementModuleAttribute
				MeasurementModuleAttribute measurementModuleAttribute = typeInformation.Attribute as MeasurementModuleAttribute;
				// Entries whose attribute is neither kind are skipped. The licensed name sets used
				// below are built just before this loop, so licence changes take effect only on a
				// new initialization.
				MeasurementModuleExtensionAttribute measurementModuleExtensionAttribute = typeInformation.Attribute as MeasurementModuleExtensionAttribute;
				if (measurementModuleAttribute != null || measurementModuleExtensionAttribute != null)
				{
					// Load assembly
					string ModuleAssemblyName = typeInformation.Assembly;
					if (currentAssembly != ModuleAssemblyName)
					{
						assembly = Assembly.Load(ModuleAssemblyName);
						currentAssembly = ModuleAssemblyName;
						currentType = string.Empty;
					}

					// Load type
					string moduleTypeName = typeInformation.TypeName;
					if (currentType != moduleTypeName)
					{
						type = assembly.GetType(moduleTypeName);
						currentType = moduleTypeName;
					}

					// Extract all members
					MemberInfo[] memberInfos = type.GetMembers();
					foreach (MemberInfo memberInfo in memberInfos)
					{
						// Only members that are a MethodInfo go on; a property's PropertyInfo is
						// not a MethodInfo, so properties are dropped by the cast below, and the
						// return type always comes from a method.
						if (memberInfo.MemberType == MemberTypes.Method || memberInfo.MemberType == MemberTypes.Property)
						{
							MethodInfo methodInfo = memberInfo as MethodInfo;
							if (methodInfo == null)
							{
								continue;
							}

							String memberName = memberInfo.Name;

							// Gets attributes
							object[] attributes = memberInfo.GetCustomAttributes(false);
							if (attributes == null || attributes.Length < 1)
							{
								continue;
							}

							// The first FeatureAttribute among the member's attributes is used and
							// any others are ignored.
							FeatureAttribute markupAttribute = null;
							foreach (object attribute in attributes)
							{
								markupAttribute = attribute as FeatureAttribute;
								if (markupAttribute != null)
								{
									break;
								}
							}

							if (markupAttribute != null)
							{
								// The info is built and passed to the names generator for every
								// attributed method, including names that the dictionary check
								// below then rejects as duplicates.
								AvailableMeasurementFeatureInfo availableMeasurementFeature = new AvailableMeasurementFeatureInfo(
									memberName,
									markupAttribute.Group,
									markupAttribute.Hierarchy,
									markupAttribute.MeasureUnitType,
									markupAttribute.FeaturePrepareType,
									markupAttribute.UnitText,
									markupAttribute.IconSource,
									markupAttribute.Expression,
									markupAttribute.MeasureStatisticType,
									markupAttribute.FeaturesResult,
									markupAttribute.NeedNoRegions,
									typeInformation,
									methodInfo.ReturnType);

								// Update available measurement features names based on the measurement name
								namesGenerator.Append(memberName, availableMeasurementFeature.NameLocalized);

								// The first occurrence of a name wins; a later method with the
								// same name, in any module, is left out of every category.
								if (!this.availableFeaturesDictionary.ContainsKey(memberName))
								{
									this.availableFeaturesDictionary[memberName] = availableMeasurementFeature;

									// The category checks run in turn on the name, so one feature
									// can enter several lists. A continue in the regions, draw,
									// condition or interactive branch skips all later checks for
									// this member, so the branch order decides which categories
									// the feature still reaches.
									if (this.IsRegionsFeatureEnabled(memberName))
									{
										if (availableRegionsFeatures.Contains(availableMeasurementFeature) || availableRegionsFeatures.Contains(memberName))
										{
											continue;
										}

										availableRegionsFeatures.Add(availableMeasurementFeature);

										// Groups are keyed by hierarchy: the first feature of a
										// hierarchy creates the group with its localized hierarchy
										// name and icon, and later features are appended to it.
										if (availableRegionsFeaturesGroups.Contains(markupAttribute.Hierarchy))
										{
											FeatureGroupItem featureGroupItem = availableRegionsFeaturesGroups[markupAttribute.Hierarchy];
											featureGroupItem.Features.Add(availableMeasurementFeature);
										}
										else
										{
											FeatureGroupItem featureGroupItem = new FeatureGroupItem(availableMeasurementFeature.HierarchyNameLocalized, availableMeasurementFeature.HierarchyIconSource, markupAttribute.Hierarchy);
											featureGroupItem.Features.Add(availableMeasurementFeature);
											availableRegionsFeaturesGroups.Add(featureGroupItem);
										}
									}

									if (this.IsDrawFeatureEnabled(memberName))
									{
										if (availableDrawFeatures.Contains(availableMeasurementFeature) || availableDrawFeatures.Contains(memberName))
										{
											continue;
										}

										availableDrawFeatures.Add(availableMeasurementFeature);

										if (availableDrawFeaturesGroups.Contains(markupAttribute.Hierarchy))
										{
											FeatureGroupItem featureGroupItem = availableDrawFeaturesGroups[markupAttribute.Hierarchy];
											featureGroupItem.Features.Add(availableMeasurementFeature);
										}
										else
										{
											FeatureGroupItem featureGroupItem = new FeatureGroupItem(availableMeasurementFeature.HierarchyNameLocalized, availableMeasurementFeature.HierarchyIconSource, markupAttribute.Hierarchy);
											featureGroupItem.Features.Add(availableMeasurementFeature);
											availableDrawFeaturesGroups.Add(featureGroupItem);
										}
									}

									if (this.IsConditionFeatureEnabled(memberName))
									{
										if (availableConditionFeatures.Contains(availableMeasurementFeature) || availableConditionFeatures.Contains(memberName))
										{
											continue;
										}

										availableConditionFeatures.Add(availableMeasurementFeature);

										if (availableConditionFeaturesGroups.Contains(markupAttribute.Hierarchy))
										{
											FeatureGroupItem featureGroupItem = availableConditionFeaturesGroups[markupAttribute.Hierarchy];
											featureGroupItem.Features.Add(availableMeasurementFeature);
										}
										else
										{
											FeatureGroupItem featureGroupItem = new FeatureGroupItem(availableMeasurementFeature.HierarchyNameLocalized, availableMeasurementFeature.HierarchyIconSource, markupAttribute.Hierarchy);
											featureGroupItem.Features.Add(availableMeasurementFeature);
											availableConditionFeaturesGroups.Add(featureGroupItem);
										}
									}

									if (this.IsInteractiveFeatureEnabled(memberName))
									{
										if (availableFeatures.Contains(availableMeasurementFeature) || availableFeatures.Contains(memberName))
										{
											continue;
										}

										availableFeatures.Add(availableMeasurementFeature);
										if (availableFeaturesGroups.Contains(markupAttribute.Hierarchy))
										{
											FeatureGroupItem featureGroupItem = availableFeaturesGroups[markupAttribute.Hierarchy];
											featureGroupItem.Features.Add(availableMeasurementFeature);
										}
										else
										{
											FeatureGroupItem featureGroupItem = new FeatureGroupItem(availableMeasurementFeature.HierarchyNameLocalized, availableMeasurementFeature.HierarchyIconSource, markupAttribute.Hierarchy);
											featureGroupItem.Features.Add(availableMeasurementFeature);
											availableFeaturesGroups.Add(featureGroupItem);
										}
									}

									if (this.IsRegionFeatureEnabled(memberName))
									{
										// The region branch comes last and uses a negated test
										// instead of continue, so it cuts no other check short.
										if (!availableRegionFeatures.Contains(availableMeasurementFeature) && !availableRegionFeatures.Contains(memberName))
										{
											availableRegionFeatures.Add(availableMeasurementFeature);
											if (availableRegionFeaturesGroups.Contains(markupAttribute.Hierarchy))
											{
												FeatureGroupItem featureGroupItem = availableRegionFeaturesGroups[markupAttribute.Hierarchy];
												featureGroupItem.Features.Add(availableMeasurementFeature);
											}
											else
											{
												FeatureGroupItem featureGroupItem = new FeatureGroupItem(availableMeasurementFeature.HierarchyNameLocalized, availableMeasurementFeature.HierarchyIconSource, markupAttribute.Hierarchy);
												featureGroupItem.Features.Add(availableMeasurementFeature);
												availableRegionFeaturesGroups.Add(featureGroupItem);
											}
										}
									}
								}
							}
						}
					}
				}
			}

			// Gets the FeatureHierarchiesDocument
			this.InitializeFeatureHierarchiesDocument();

			// Sort collections
			{
				// The hierarchy document is loaded after the interactive groups exist because it
				// is checked against them, and sorting depends on it. Extra features are added
				// after sorting, so they join the list and dictionary but no group. The selection
				// is applied once they exist so that stored names can include them, and measure
				// objects are built last from the final list.
				SortAvailableFeaturesGroups(ref this.availableFeaturesGroups);
				SortAvailableRegionFeaturesGroups(ref this.availableRegionFeaturesGroups);
				SortAvailableRegionFeaturesGroups(ref this.availableRegionsFeaturesGroups);
				SortAvailableRegionFeaturesGroups(ref this.availableDrawFeaturesGroups);
				SortAvailableRegionFeaturesGroups(ref this.availableConditionFeaturesGroups);
			}

			// Add extra features
			this.AddExtraFeatures();

			// Select or all features
			this.UpdateValidFeaturesFromString();

			namesGenerator.Close();

			// Initialize measure objects
			this.InitializeMeasureObjects();
		}

		/// <summary>
		/// Records every extension type and adds the names of its attribute-marked members to
		/// FeatureModuleRegion.Names, which later makes them region-licensed. It uses the same
		/// assembly and type caching as InitializeFeatures. Unlike the feature scan, it does not
		/// filter out properties, so a marked property name still enters the set.
		/// </summary>
		private void DetectModuleExtensionFeatures(TypesCollection measurementModuleExtensionAttributeCollection)
		{
			measurementModuleExtensions.Clear();

			string currentAssembly = string.Empty;
			string currentType = string.Empty;
			Assembly assembly = null;
			System.Type type = null;
			foreach (TypeInformation moduleExtensionInfo in measurementModuleExtensionAttributeCollection.Values)
			{
				MeasurementModuleExtensionAttribute extensionAttribute = moduleExtensionInfo.Attribute as MeasurementModuleExtensionAttribute;
				if (extensionAttribute != null)
				{
					// Load assembly
					string ModuleAssemblyName = moduleExtensionInfo.Assembly;
					if (currentAssembly != ModuleAssemblyName)
					{
						assembly = Assembly.Load(ModuleAssemblyName);
						currentAssembly = ModuleAssemblyName;
						currentType = string.Empty;
					}

					// Load type
					string moduleTypeName = moduleExtensionInfo.TypeName;
					if (currentType != moduleTypeName)
					{
						type = assembly.GetType(moduleTypeName);
						currentType = moduleTypeName;
					}

					MeasurementModuleExtensionInfo measurementModuleExtensionInfo = new MeasurementModuleExtensionInfo(moduleTypeName, ModuleAssemblyName, extensionAttribute.IsIntensity);
					measurementModuleExtensions.Add(measurementModuleExtensionInfo);

					// Extract all members
					MemberInfo[] memberInfos = type.GetMembers();
					foreach (MemberInfo memberInfo in memberInfos)
					{
						if (memberInfo.MemberType == MemberTypes.Method || memberInfo.MemberType == MemberTypes.Property)
						{
							// Gets attributes
							object[] attributes = memberInfo.GetCustomAttributes(false);
							if (attributes == null || attributes.Length < 1)
							{
								continue;
							}

							// Verify if valid feature
							foreach (object attribute in attributes)
							{
								if (attribute is FeatureAttribute)
								{
									FeatureModuleRegion.Names.Add(memberInfo.Name);
									break;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Creates one measure object per distinct Measure2dBase type among the interactive and
		/// extra features, then maps each feature name to the method of that name on those objects.
		/// </summary>
		private void InitializeMeasureObjects()
		{
			if (this.AvailableFeatures == null)
			{
				return;
			}

			foreach (AvailableMeasurementFeatureInfo availableMeasurementFeatureInfo in this.AvailableFeatures)
			{
				if (availableMeasurementFeatureInfo.TypeInformation != null)
				{
					// An instance is created for every feature with type information, even when
					// its type already has an object; the type check below discards the duplicate,
					// and results that are not Measure2dBase are ignored.
					object measureObject = availableMeasurementFeatureInfo.TypeInformation.CreateInstance();

					Measure2dBase measure2dBase = measureObject as Measure2dBase;
					if (measure2dBase != null)
					{
						bool exist = false;
						foreach (Measure2dBase measureObjectBase in this.availableMeasureObjects)
						{
							if (measureObjectBase.GetType() == measureObject.GetType())
							{
								exist = true;
								break;
							}
						}

						if (!exist)
						{
							this.availableMeasureObjects.Add(measure2dBase);
						}
					}
				}
			}

			foreach (Measure2dBase measure2dBase in this.availableMeasureObjects)
			{
				foreach (AvailableMeasurementFeatureInfo availableMeasurementFeatureInfo in this.AvailableFeatures)
				{
					try
					{
						// When the type has overloads of that name, the one marked with a
						// FeatureAttribute is taken, else the first found. Objects are
						// visited in list order, so for a name found on several objects the last
						// object's method and instance are stored.
						MethodInfo methodInfo = FindFeatureMethod(measure2dBase.GetType(), availableMeasurementFeatureInfo.Name);
						if (methodInfo != null)
						{
							this.availableMeasureMethodsDir[availableMeasurementFeatureInfo.Name] = methodInfo;
							this.availableMeasureObjectsDir[availableMeasurementFeatureInfo.Name] = measure2dBase;
						}
					}
					catch (Exception)
					{
					}
				}
			}
		}
		/// <summary>
		/// Finds the public method with the given name, preferring one marked with a FeatureAttribute.
		/// </summary>
		private static MethodInfo FindFeatureMethod(System.Type type, string name)
		{
			MethodInfo found = null;
			foreach (MethodInfo candidate in type.GetMethods())
			{
				if (candidate.Name == name)
				{
					if (candidate.IsDefined(typeof(FeatureAttribute), false))
					{
						return candidate;
					}

					if (found == null)
					{
						found = candidate;
					}
				}
			}

			return found;
		}
		#endregion Private methodss

		/// <summary>
		/// Updates the measurement features from the UpdateValidFeaturesString.
		/// </summary>
		private void UpdateValidFeaturesFromString()
		{
			// Applies the stored validFeaturesString; a null string changes nothing.
			this.UpdateValidFeaturesFromString(this.validFeaturesString);
		}

		/// <summary>
		/// Opens the hierarchy document named in the initialization settings, or creates one when
		/// the setting is empty or the file is missing.
		/// </summary>
		private bool InitializeFeatureHierarchiesDocument()
		{
			string featureHierarchiesDocumentFileName = InitializationSettings.Instance.GetValue("FeatureManager", "FeatureHierarchiesDocument", string.Empty);
			// File.Exists returns false for an empty path, so a missing setting leads into the
			// creation branch.
			if (!System.IO.File.Exists(featureHierarchiesDocumentFileName))
			{
				featureHierarchiesDocument = new FeatureHierarchiesDocument();

				string[] fileExtensions = new string[] { FeatureHierarchiesDocument.Extension };
				// The default path is a file named Default in the document's subfolder of the
				// common application data folder, with the document's extension. The document is
				// saved and recorded in the settings only when it can be saved there and
				// persistence is enabled; otherwise it stays in memory, the setting is left
				// unchanged, and the next initialization tries again.
				string fileName = System.IO.Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.CommonApplicationData), FeatureHierarchiesDocument.SubFolder, "Default");
				fileName = System.IO.Path.ChangeExtension(fileName, fileExtensions[0]);
				if (featureHierarchiesDocument.CanSaveAs(fileName))
				{
					if (IsPersistenceEnabled)
					{
						ApplicationEnvironment.Instance.CreateDirectory(SpecialFolder.CommonApplicationData, FeatureHierarchiesDocument.SubFolder);
						featureHierarchiesDocument.SaveAs(fileName);
						InitializationSettings.Instance.SetValue("FeatureManager", "FeatureHierarchiesDocument", fileName);
					}
				}

				return false;
			}
			else
			{
				if (featureHierarchiesDocument == null)
				{
					featureHierarchiesDocument = new FeatureHierarchiesDocument();
				}

				featureHierarchiesDocument.Open(featureHierarchiesDocumentFileName);

				// Verify that the documents contains the same number of FeatureHierarchy as the available FeatureGroups groups
				bool mismatch = false;

				// The stored hierarchies are accepted only when their count equals the number of
				// interactive groups and every stored value equals the Name of some group. Group
				// names are localized, so values written under another localization fail this
				// test. Only the interactive groups are compared, not the other category groups.
				if (featureHierarchiesDocument.FeatureHierarchies.Count != availableFeaturesGroups.Count)
				{
					mismatch = true;
				}
				else
				{
					foreach (string featureHierarchy in featureHierarchiesDocument.FeatureHierarchies.Values)
					{
						bool exist = false;
						foreach (FeatureGroupItem availableFeatureGroup in availableFeaturesGroups)
						{
							if (availableFeatureGroup.Name == featureHierarchy)
							{
								exist = true;
								break;
							}
						}

						if (!exist)
						{
							mismatch = true;
							break;
						}
					}
				}

				if (mismatch)
				{
					// On a mismatch the hierarchies are set to null and the document is saved back
					// to the same file, whatever IsPersistenceEnabled returns.
					featureHierarchiesDocument.FeatureHierarchies = null;
					featureHierarchiesDocument.SaveAs(featureHierarchiesDocumentFileName);
				}
			}

			return true;
		}

		/// <summary>
		/// Reorders the interactive groups in the enumeration order of the document's
		/// FeatureHierarchies keys; a group is kept only when its hierarchy appears there and its
		/// Name equals that hierarchy's localized name. With no document loaded the list is left as
		/// it is.
		/// </summary>
		private void SortAvailableFeaturesGroups(ref FeatureGroupItemCollection availableFeaturesGroups)
		{
			if (featureHierarchiesDocument != null)
			{
				FeatureGroupItemCollection sorteddAvailableFeaturesGroups = new FeatureGroupItemCollection();
				foreach (FeatureHierarchy featureHierarchy in featureHierarchiesDocument.FeatureHierarchies.Keys)
				{
					string hierarchyName = featureHierarchy.ToString();
					string hierarchyNameLocalized = Localizer.Instance.GetString("FeatureHierarchy_" + hierarchyName, hierarchyName);

					foreach (FeatureGroupItem featureGroupItem in availableFeaturesGroups)
					{
						if (featureGroupItem.Hierarchy == featureHierarchy && featureGroupItem.Name == hierarchyNameLocalized)
						{
							sorteddAvailableFeaturesGroups.Add(featureGroupItem);
						}
					}
				}

				availableFeaturesGroups = sorteddAvailableFeaturesGroups;
			}
		}

		/// <summary>
		/// Rebuilds the five licensed name sets from scratch. The interactive set always gets the
		/// FeatureDefaultBase names and adds further sets depending on the licence kind. A licensed
		/// inline documentation module adds the FeatureModuleInteractive names when it is enabled
		/// and the FeatureDefaultInteractive names when it is not. Either of the two module
		/// licences checked below gives the same region, regions, draw and condition names, and
		/// because these are unions, holding both adds nothing extra.
		/// </summary>
		private void GenerateLicensedFeatureList()
		{
			licensedInteractiveFeatureSet.Clear();
			licensedRegionFeatureSet.Clear();
			licensedRegionsFeatureSet.Clear();
			licensedDrawFeatureSet.Clear();
			licensedConditionFeatureSet.Clear();

			licensedInteractiveFeatureSet.UnionWith(FeatureDefaultBase.Names);

			if (ZENLicensor.IsLicensedZENlite)
			{
				licensedInteractiveFeatureSet.UnionWith(FeatureModuleLE.Names);
			}

			if (ZENLicensor.IsLicensedZENsystem || ZENLicensor.IsLicensedZENdesk || ZENLicensor.IsLicensedZENpro)
			{
				licensedInteractiveFeatureSet.UnionWith(FeatureModuleBase.Names);
			}

			if (ZENLicensor.IsLicensed(ZENLicenseID.ModuleInlineDocumentation))
			{
				if (ZENLicensor.Instance.GetIsEnabled(ZENLicenseID.ModuleInlineDocumentation))
				{
					licensedInteractiveFeatureSet.UnionWith(FeatureModuleInteractive.Names);
				}
				else
				{
					licensedInteractiveFeatureSet.UnionWith(FeatureDefaultInteractive.Names);
				}
			}

			if (ZENLicensor.IsLicensed(ZENLicenseID.ModuleImageAnalysis))
			{
				licensedRegionFeatureSet.UnionWith(FeatureModuleImage.Names);
				licensedRegionFeatureSet.UnionWith(FeatureModuleRegion.Names);
				licensedRegionsFeatureSet.UnionWith(FeatureModuleImage.Names);
				licensedRegionsFeatureSet.UnionWith(FeatureModuleRegions.Names);
				licensedDrawFeatureSet.UnionWith(FeatureModuleDraw.Names);
				licensedConditionFeatureSet.UnionWith(FeatureModuleCondition.Names);
			}

			if (ZENLicensor.IsLicensed(ZENLicenseID.ModuleMeasureInlineDocumentation))
			{
				licensedRegionFeatureSet.UnionWith(FeatureModuleImage.Names);
				licensedRegionFeatureSet.UnionWith(FeatureModuleRegion.Names);
				licensedRegionsFeatureSet.UnionWith(FeatureModuleImage.Names);
				licensedRegionsFeatureSet.UnionWith(FeatureModuleRegions.Names);
				licensedDrawFeatureSet.UnionWith(FeatureModuleDraw.Names);
				licensedConditionFeatureSet.UnionWith(FeatureModuleCondition.Names);
			}

			// override draw 
			{
				// The FeatureModuleRegion names, which include the extension feature names
				// collected earlier, are always added to the region set, whatever the licences.
				licensedRegionFeatureSet.UnionWith(FeatureModuleRegion.Names);
			}
		}

		/// <summary>
		/// Null or empty names are never enabled; any other name must match an entry exactly, since
		/// HashSet&lt;string&gt; compares with case-sensitive ordinal equality by default. The
		/// sibling checks below follow the same rule for their own sets.
		/// </summary>
		private bool IsInteractiveFeatureEnabled(string featureName)
		{
			if (string.IsNullOrEmpty(featureName))
			{
				return false;
			}

			return licensedInteractiveFeatureSet.Contains(featureName);
		}

		private bool IsRegionFeatureEnabled(string featureName)
		{
			if (string.IsNullOrEmpty(featureName))
			{
				return false;
			}

			return licensedRegionFeatureSet.Contains(featureName);
		}

		private bool IsRegionsFeatureEnabled(string featureName)
		{
			if (string.IsNullOrEmpty(featureName))
			{
				return false;
			}

			return licensedRegionsFeatureSet.Contains(featureName);
		}

		private bool IsDrawFeatureEnabled(string featureName)
		{
			if (string.IsNullOrEmpty(featureName))
			{
				return false;
			}

			return licensedDrawFeatureSet.Contains(featureName);
		}

		private bool IsConditionFeatureEnabled(string featureName)
		{
			if (string.IsNullOrEmpty(featureName))
			{
				return false;
			}

			return licensedConditionFeatureSet.Contains(featureName);
		}

		/// <summary>
		/// Appends the FeatureExtra features to the interactive list when the list does not already
		/// contain them, and always writes them into the dictionary. For a name shared with a
		/// discovered feature, the dictionary, and so string-based selection, resolves to the extra
		/// feature.
		/// </summary>
		private void AddExtraFeatures()
		{
			if (FeatureExtra.Features != null)
			{
				foreach (AvailableMeasurementFeatureInfo extraFeature in FeatureExtra.Features)
				{
					if (!availableFeatures.Contains(extraFeature))
					{
						availableFeatures.Add(extraFeature);
					}

					availableFeaturesDictionary[extraFeature.Name] = extraFeature;
				}
			}
		}

		#region IDisposable Members

		/// <summary>
		/// OnDispose the object.
		/// </summary>
		public void Dispose()
		{
			// Disposes only the hierarchy document and clears the field, so a second call does
			// nothing; the static instance and its feature lists are kept.
			if (featureHierarchiesDocument != null)
			{
				featureHierarchiesDocument.Dispose();
				featureHierarchiesDocument = null;
			}
		}

		#endregion
	}
}
