using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// Represents image analysis setting properties.
	/// </summary>
	public class AppliancesImageAnalysisSetting : MetadataStore
	{
		/// <summary>
		/// Type source from which the setting object is created on demand.
		/// </summary>
		private const string ImageAnalysisSettingSource = "Zenlelio.Micro.Processing; Zenlelio.Micro.Analyzing.Regions.ImageAnalysisSetting";

		private object imageAnalysisSetting;

	    #region Properties

		/// <summary>
		/// Denotes whether this instance has an image analysis setting or not.
		/// </summary>
		public bool HasImageAnalysisSetting
		{
			get { return this.imageAnalysisSetting != null; }
		}

		/// <summary>
		/// Image Analysis Settings are stored here.
		/// </summary>
		public object ImageAnalysisSetting
		{
			get 
			{
				// Reading creates the setting from that source, after which
				// HasImageAnalysisSetting is true.
				if (this.imageAnalysisSetting == null)
					this.imageAnalysisSetting = Helpers.ObjectFromSource(ImageAnalysisSettingSource);

				return this.imageAnalysisSetting;
			}

			set 
			{ 
				this.imageAnalysisSetting = value;
			}
		}

		#endregion

		/// <summary>
		/// Resets image analysis settings.
		/// </summary>
		public void ResetImageAnalysisSetting()
		{
			// Does nothing when the setting is not an IAnalysisSetting.
			var setting = imageAnalysisSetting as Interfaces.IAnalysisSetting;
			if (setting != null)
			{
				setting.Reset();
			}
		}

		/// <summary>
		/// Denotes whether the setting is empty or not.
		/// </summary>
		public bool IsImageAnalysisSettingEmpty()
		{
			var setting = imageAnalysisSetting as Interfaces.IAnalysisSetting;

			// No setting, or one of another type, counts as empty.
			if (setting == null)
				return true;

			return setting.IsImageAnalysisSettingEmpty();
		}

        #region ICloneable Members

		/// <summary>
		/// Creates a copy of this instance.
		/// </summary>
		/// <returns>Copy.</returns>
		public AppliancesImageAnalysisSetting Clone()
		{
			var clone = new AppliancesImageAnalysisSetting();

			AddClonedItems(clone);

			return clone;
		}
        #endregion

        #region Overriden methods

		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);

			var clone = store as AppliancesImageAnalysisSetting;
			if (clone != null)
			{
				// A setting that is not an IAnalysisSetting is not carried into the clone.
				var cloneable = this.imageAnalysisSetting as Interfaces.IAnalysisSetting;
				if (cloneable != null)
				{
					clone.ImageAnalysisSetting = cloneable.Clone();
				}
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
				case "ImageAnalysisSetting":
					// Loading creates the setting through the getter; a non-persistable object is
					// passed on as null.
					st1.LoadElementData(this.ImageAnalysisSetting as IXPersistable);
					break;
				default:
					result = false;
					break;
			}

			return result;
		}

		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);

			// Unlike the other stores, an absent setting leaves any old element in place rather
			// than removing it.
			if (this.imageAnalysisSetting != null)
			{
				st.SaveElementData("ImageAnalysisSetting", this.imageAnalysisSetting as IXPersistable);
			}
		}
        #endregion
	}
}
