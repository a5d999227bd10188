/*
 * Binds the processing mode and shading-correction settings of the ElnerioProcessing decoder to a
 * view through DecoderParameterViewModelHelper. The values are stored as strings in the helper.
 * The bool is converted with PropertyConverter in both directions, and an empty value means false.
 * Each setter writes through the helper and invalidates the decoder under a wait cursor only when
 * the helper reports a change. When the helper raises DecoderValuesChanged or the Viewer is
 * replaced, both properties are raised again so bindings refresh.
 */
namespace CyriTix.ViewModels
{
    using Zenlelio.Micro;
    using Zenlelio.Micro.Utilities;

    public class VivaTomeParameterViewModel : BindableObject
    {
        private MetadataListItemCollection viewModeListItems;

        public VivaTomeParameterViewModel()
		{
            // The keys are the stored processing-mode values, each followed by its localized label
            // for display.
            this.viewModeListItems = new MetadataListItemCollection(
                "None", Localizer.Instance.GetString("VivaTomeProcessingMode_None", "None"),
                "Sectioned", Localizer.Instance.GetString("VivaTomeProcessingMode_Sectioned", "Sectioned"),
                "Widefield", Localizer.Instance.GetString("VivaTomeProcessingMode_Widefield", "Widefield"),
                "SideBySide", Localizer.Instance.GetString("VivaTomeProcessingMode_SideBySide", "SideBySide"));

            // The helper exists before this runs, because field initializers run ahead of the
            // constructor body.
            this.decoderParameterHelper.DecoderValuesChanged += this._DecoderValuesChanged;
        }

        private DecoderParameterViewModelHelper decoderParameterHelper =
			new DecoderParameterViewModelHelper("ElnerioProcessing");
	    
		/// <summary>
		/// Gets or sets the viewer.
		/// </summary>
		/// <value>The viewer.</value>
		public ImageViewModel Viewer
		{
			get
			{
				return this.decoderParameterHelper.Viewer;
			}

			set
			{
				if (this.decoderParameterHelper.Viewer != value)
				{
					this.decoderParameterHelper.Viewer = value;
					this.OnPropertyChanged("Viewer");

					// A different viewer can hold different decoder values, so both dependent
					// properties are raised again.
					this._OnPropertiesChanged();
				}
			}
		}

        public string ViewMode
        {
            get
            {
                string metadata = this.decoderParameterHelper.GetValue("ProcessingMode");
                if (string.IsNullOrEmpty(metadata))
                {
                    // When the helper holds no processing mode, "None" is shown, which is also the
                    // first key in ViewModeListItems.
                    return "None";
                }
                return metadata;
            }

            set
            {
                // SetValue reports whether the stored value changed; if it did not, nothing is
                // recalculated and no notification is raised.
                bool processingValueChanged = this.decoderParameterHelper.SetValue("ProcessingMode", value);
                if (processingValueChanged)
                {
                    System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.Wait);

                    this.decoderParameterHelper.InvalidateEx(false);

                    System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.Arrow);

                    this.OnPropertyChanged("ViewMode");
                }
            }
        }

        public MetadataListItemCollection ViewModeListItems
        {
            get { return this.viewModeListItems; }
        }

        public bool UseShadingCorrection
        {
            get
            {
                string metadata = this.decoderParameterHelper.GetValue("UseShadingCorrection");
				if (string.IsNullOrEmpty(metadata))
				{
					return false;
				}

				// Text that cannot be read as a boolean falls back to false, the default passed
				// in.
				return PropertyConverter.GetBooleanFromString(metadata, false);
            }

            set
            {
                // The bool is stored as an invariant string, so it is written the same way
                // whatever the culture and can be read back by the getter.
                bool processingValueChanged = this.decoderParameterHelper.SetValue("UseShadingCorrection", PropertyConverter.GetInvariantStringFromBoolean(value));
                if (processingValueChanged)
                {
                    // The wait cursor covers InvalidateEx, which runs on this thread, and is then
                    // set back to the arrow.
                    System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.Wait);

                    this.decoderParameterHelper.InvalidateEx(false);

                    System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.Arrow);

                    this.OnPropertyChanged("UseShadingCorrection");
                }
            }
        }

        /// <summary>
        /// Raises both decoder-backed properties together because they come from the same helper.
        /// </summary>
        private void _OnPropertiesChanged()
		{
			this.OnPropertyChanged("ViewMode");
			this.OnPropertyChanged("UseShadingCorrection"); 
		}

        private void _DecoderValuesChanged(object sender, System.EventArgs e)
        {
            this._OnPropertiesChanged();
        }
    }
}
