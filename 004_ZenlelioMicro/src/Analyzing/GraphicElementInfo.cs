/*
 * Describes one drawing tool for measurement: its name, icon, feature groups, help topic and the
 * measurement features selected for it. Most values are filled lazily by lookups on the name: the
 * icon from FeatureSelectionManager's available elements, the groups from FeatureManager, the help
 * ID from HelpIDConverter and the display name from Localizer. For that reason only the name, the
 * custom flag and the selected features are written to XML. Name changes raise PropertyChanged for
 * binding.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Analyzing
{
	public class GraphicElementInfo : IXPersistable, INotifyPropertyChanged
	{
		public GraphicElementInfo() { }
		public GraphicElementInfo(string name, string iconSource, Collection<FeatureGroup> featureGroups, bool isCustom = false)
		{
			this.name = name;
			this.iconSource = iconSource;
			this.featureGroups = featureGroups;
			this.isCustom = isCustom;
		}

		public GraphicElementInfo(string name, string iconSource, FeatureGroup group1, FeatureGroup group2)
		{
			this.name = name;
			this.iconSource = iconSource;

			this.featureGroups = new Collection<FeatureGroup>();
			this.featureGroups.Add(group1);
			this.featureGroups.Add(group2);
		}

		// Events

        public event PropertyChangedEventHandler PropertyChanged;



		// Properties

		string iconSource;
		public string IconSource
		{
			get
			{
				if (string.IsNullOrEmpty(this.iconSource))
				{
					// The icon is copied from the registered element with the same name. When this
					// instance is itself the registered one, the field stays empty and the lookup
					// repeats on each read.
					if (FeatureSelectionManager.Instance.AvailableGraphicElements != null && this.Name != null && FeatureSelectionManager.Instance.AvailableGraphicElements.Contains(this.Name))
					{
						GraphicElementInfo tmpInfo = FeatureSelectionManager.Instance.AvailableGraphicElements[this.Name];
						if (tmpInfo != this)
						{
							this.iconSource = tmpInfo.iconSource;
						}
					}
				}

				return this.iconSource;
			}

			set
			{
				this.iconSource = value;
			}
		}

		string name;
		public string Name
		{
			get
			{
				return this.name;
			}

			set
			{
				if (this.name != value)
				{
					this.name = value;
					// Recomputing the localized name here keeps it in step with the name.
					// LoadFromXml writes the field directly instead, so in that case the
					// LocalizedName getter computes it on first read.
					this.LocalizedName = GetLocalizedName(this.name);
					this.OnPropertyChanged("Name");
				}
			}
		}

		string localizedName;
		public string LocalizedName
		{
			get
			{
				if (string.IsNullOrEmpty(this.localizedName))
				{
					this.localizedName = GetLocalizedName(this.name);
				}

				return this.localizedName;
			}
			set
			{
				if (this.localizedName != value)
				{
					this.localizedName = value;
					this.OnPropertyChanged("LocalizedName");
				}
			}
		}

		Collection<FeatureGroup> featureGroups = new Collection<FeatureGroup>();
		public Collection<FeatureGroup> FeaturesGroups
		{
			get
			{
				if ((featureGroups == null || featureGroups.Count == 0) && !string.IsNullOrEmpty(this.Name))
					featureGroups = FeatureManager.GetFeatureGroups(this.Name);

				return featureGroups;
			}
			set { featureGroups = value; }
		}

		public FeatureGroup FeatureGroup
		{
			get
			{
				if (FeaturesGroups != null && FeaturesGroups.Count > 0)
				{
					return featureGroups[0];
				}

				// The first group is the primary one and is used as the grouping key in
				// GraphicElementsDocument; with no groups the result is Unknown.
				return FeatureGroup.Unknown;
			}
		}

		EnumLocalizer<FeatureGroup> localizedFeatureGroup;
		public EnumLocalizer<FeatureGroup> LocalizedFeatureGroup
		{
			get
			{
				if (localizedFeatureGroup == null)
				{
					// It is built once, from the primary group at first read; later changes to the
					// groups do not refresh it.
					localizedFeatureGroup = new EnumLocalizer<FeatureGroup>(this.FeatureGroup, "FeatureGroup");
				}

				return localizedFeatureGroup;
			}
		}
		

		// Selected Features

		SelectedFeatures selectedFeatures = new SelectedFeatures();
		public SelectedFeatures SelectedFeatures
		{
			get
			{
				return selectedFeatures;
			}

			set
			{
				if (this.selectedFeatures != value)
				{
					this.selectedFeatures = value;
					this.OnPropertyChanged("SelectedFeatures");
				}
			}
		}

		string featuresString = null;
		public string FeaturesString
		{
			get
			{
				return featuresString;
			}

			set
			{
				featuresString = value;
			}
		}


		/*
		 * Help Topics
		 */
		public bool HasHelpID
		{
			get { return !string.IsNullOrEmpty(this.HelpID); }
		} 

		string helpId;
		public string HelpID
		{
			get
			{
				if (string.IsNullOrEmpty(this.helpId))
					this.helpId = HelpIDConverter.GetHelpID<GraphicElementsHelpID>(name);

				return this.helpId;
			}
			set { this.helpId = value; }
		}



		bool isCustom = false;
		public bool IsCustom
		{
			get { return this.isCustom; }
			set { this.isCustom = value; }
		}



		// Methods
		public static string GetLocalizedName(string name)
		{
			// For the name PolygonGraphics the resource key is GraphicElement_PolygonGraphics,
			// with the raw name passed as the second argument.
			return Localizer.Instance.GetString("GraphicElement_" + name, name);
		}

		public object Clone()
		{
			// FeatureGroup is an enum, so copying the items gives the clone its own list. The
			// selected features are cloned too, while FeaturesString and HelpID are not carried
			// over.
			Collection<FeatureGroup> featureGroups = new Collection<FeatureGroup>();
			if(FeaturesGroups != null)
				foreach (var item in FeaturesGroups)
				{
					featureGroups.Add(item);
				}

			return new GraphicElementInfo(Name, IconSource, featureGroups, IsCustom) { SelectedFeatures = this.SelectedFeatures.Clone() as SelectedFeatures };
		}

		public void SaveToXml(IXStorage st)
		{
			st.SetAttributeValue("Name", name);
			st.SetAttributeValue("IsCustom", isCustom);

			// Save "Selected Features"
			if (selectedFeatures != null && selectedFeatures.Features.Count > 0)
			{
				foreach (MeasurementFeatureInfo item in selectedFeatures.Features)
				{
					// Each selected feature becomes its own SelectedFeature child element, which
					// LoadFromXml reads back by that name.
					st.SaveAddElementData("SelectedFeature", item);
				}
			}
		}

		public void LoadFromXml(IXStorage st)
		{
			name = st.GetAttributeValue("Name", name);

			// Files without this attribute keep the current value, which is false for a new
			// instance.
			if(st.HasAttribute("IsCustom"))
			{
				isCustom = st.GetAttributeValue("IsCustom", isCustom);
			}

			IXStorage[] selectedFeaturesEl = st.GetElements("SelectedFeature");

			foreach (IXStorage item in selectedFeaturesEl)
			{
				var fInfo = new MeasurementFeatureInfo();
				item.LoadElementData(fInfo);
				// Loaded features are appended to the existing list, so loading into an instance
				// that already has features keeps them.
				selectedFeatures.Features.Add(fInfo);
			}
		}

		#region Notification Implementation

		protected virtual void OnPropertyChanged(string propertyName)
		{
			var tmpEvent = this.PropertyChanged;
			if (tmpEvent != null)
			{
				tmpEvent(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion

	}
}
