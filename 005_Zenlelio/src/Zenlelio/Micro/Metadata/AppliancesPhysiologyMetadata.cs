using CyriTix.View;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// Represents special settings that are unique to physiology.
	/// </summary>
	public class AppliancesPhysiologyMetadata : MetadataStore
	{
		#region Members

		private PhysiologyViewMode viewMode;
		private PhysiologyMeasurementSettings measurementSettings;
		private PhysiologyChartSettings chartSettings;
		private DisplaySetting displaySetting;

		#endregion // Members

		#region Properties

		/// <summary>
		/// Indicates whether the ViewMode state is true.
		/// </summary>
		public bool HasViewMode
		{
			get { return this.viewMode != null; }
		}

		/// <summary>
		/// Returns the viewMode, or sets the viewMode equal to a new value.
		/// </summary>
		public PhysiologyViewMode ViewMode
		{
			get 
			{
				// Each sub-setting is created on demand by its getter, which also makes its Has...
				// flag true.
				if (this.viewMode != null)
					return this.viewMode;
				
				this.viewMode = new PhysiologyViewMode();
				return this.viewMode;
			}
			set { this.viewMode = value; }
		}

		/// <summary>
		/// Indicates whether the MeasurementSettings state is true.
		/// </summary>
		public bool HasMeasurementSettings
		{
			get { return this.measurementSettings != null; }
		}

		/// <summary>
		/// Returns the MeasurementSettings, or sets the MeasurementSettings equal to a new settings.
		/// </summary>
		public PhysiologyMeasurementSettings MeasurementSettings
		{
			get 
			{
				if (this.measurementSettings != null)
					return this.measurementSettings;
				
				this.measurementSettings = new PhysiologyMeasurementSettings();
				return this.measurementSettings;
			}
			set { this.measurementSettings = value; }
		}

		/// <summary>
		/// Returns the ChartSettings, or sets the ChartSettings equal to a new settings.
		/// </summary>
		public PhysiologyChartSettings ChartSettings
		{
			get 
			{
				if (this.chartSettings != null)
					return this.chartSettings;
				
				this.chartSettings = new PhysiologyChartSettings();
				return this.chartSettings;
			}
			set { this.chartSettings = value; }
		}
		
		/// <summary>
		/// Indicates whether ChartSettings state is true.
		/// </summary>
		public bool HasChartSettings
		{
			get { return this.chartSettings != null; }
		}

		/// <summary>
		/// Indicates whether this instance has a display setting or not.
		/// </summary>
		public bool HasDisplaySetting
		{
			get { return displaySetting != null; }
		}

		/// <summary>
		/// Gets or sets the physiology display setting.
		/// </summary>
		public DisplaySetting DisplaySetting
		{
			get
			{
				if (displaySetting == null)
					displaySetting = new DisplaySetting();

				return displaySetting;
			}
			set { displaySetting = value; }
		}
		#endregion // Properties

		#region ICloneable Members

		/// <summary>
		/// Creates a clone.
		/// </summary>
		/// <returns>Clone.</returns>
		public AppliancesPhysiologyMetadata Clone()
		{
			var clone = new AppliancesPhysiologyMetadata();

			AddClonedItems(clone);

			return clone;
		}
		#endregion

        #region Overriden methods
		
		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);

			var clone = store as AppliancesPhysiologyMetadata;
			if (clone != null)
			{
				// Absent parts are set to null explicitly, so the clone mirrors presence exactly.
				clone.viewMode = this.viewMode != null ? this.viewMode.Clone() : null;
				clone.measurementSettings = this.measurementSettings != null ? this.measurementSettings.Clone() : null;
				clone.chartSettings = this.chartSettings != null ? this.chartSettings.Clone() : null;
				clone.displaySetting = this.displaySetting != null ? this.displaySetting.Clone() : null;
			}
		}

		protected override bool LoadSingleElement(IXStorage st1)
		{
			if (base.LoadSingleElement(st1))
			{
				return true;
			}

			bool result = true;
			switch (st1.Name)
			{
				case "ViewMode":
					// Loading through the getters creates each part that appears in the file.
					st1.LoadElementData(ViewMode);
					break;
				case "MeasurementSettings":
					st1.LoadElementData(MeasurementSettings);
					break;
				case "ChartSettings":
					st1.LoadElementData(ChartSettings);
					break;
				case "DisplaySetting":
					st1.LoadElementData(DisplaySetting);
					break;
				default:
					result = false;
					break;
			}

			return result;
		}

		protected override void SaveToXmlCore(IXStorage st)
		{
			// Unlike the other stores here, the base save is not called first.
			st.SaveElementDataOrRemoveElement("ViewMode", this.viewMode);
			st.SaveElementDataOrRemoveElement("MeasurementSettings", this.measurementSettings);
			st.SaveElementDataOrRemoveElement("ChartSettings", this.chartSettings);
			st.SaveElementDataOrRemoveElement("DisplaySetting", this.displaySetting);
		}
        #endregion
	}
}
