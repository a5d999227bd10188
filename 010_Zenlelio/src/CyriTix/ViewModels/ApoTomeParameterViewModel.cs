/*
 * Binds the camera mode and grating filter settings of the ApoTomeProcessing decoder to a view
 * through DecoderParameterViewModelHelper. Each property reads a named value from the helper and
 * supplies a default when the value is empty. Setting a property writes the value back, and only
 * when the helper reports a change does it invalidate the decoder under a wait cursor. When the
 * helper raises DecoderValuesChanged or the Viewer is replaced, both properties are raised again
 * so bindings read the new values.
 */
namespace CyriTix.ViewModels
{
    using Zenlelio.Micro;
    public class ApoTomeParameterViewModel : BindableObject
    {
        private MetadataListItemCollection viewModeListItems;
        private MetadataListItemCollection filterIndexItems;

        public ApoTomeParameterViewModel()
		{
            // Each pair is a stored key followed by its localized label; the keys are the values
            // that ViewMode accepts.
            this.viewModeListItems = new MetadataListItemCollection(
                "Sectioned", Localizer.Instance.GetString("ApoTomeProcessingMode_Sectioned", "Sectioned") ,
                "Widefield", Localizer.Instance.GetString("ApoTomeProcessingMode_Widefield", "Widefield"));

            this.filterIndexItems = new MetadataListItemCollection(
                "Off", Localizer.Instance.GetString("ApoTomeFilter_Off", "Off"), 
                "Weak", Localizer.Instance.GetString("ApoTomeFilter_Weak", "Weak"),
                "Medium", Localizer.Instance.GetString("ApoTomeFilter_Medium", "Medium"),
                "Strong", Localizer.Instance.GetString("ApoTomeFilter_Strong", "Strong"));

            // The helper exists before this runs, because field initializers run ahead of the
            // constructor body.
            this.decoderParameterHelper.DecoderValuesChanged += this._DecoderValuesChanged;
        }
        private DecoderParameterViewModelHelper decoderParameterHelper =
			new DecoderParameterViewModelHelper("ApoTomeProcessing");
	    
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
                string metadata = this.decoderParameterHelper.GetValue("CameraMode");
                if (string.IsNullOrEmpty(metadata))
                {
                    // When the helper holds no value, "Sectioned" is shown.
                    return "Sectioned";
                }
                return metadata;
            }

            set
            {
                // SetValue reports whether the stored value changed; if it did not, nothing is
                // recalculated and no notification is raised.
                bool processingValueChanged = this.decoderParameterHelper.SetValue("CameraMode", value);
                if (processingValueChanged)
                {
                    // The wait cursor covers InvalidateEx, which runs on this thread, and the
                    // cursor is set back to the arrow after it returns.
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


        public string FilterIndex
        {
            get
            {
                string metadata = this.decoderParameterHelper.GetValue("GratingFilterMode");
                if (string.IsNullOrEmpty(metadata))
                {
                    // When the helper holds no filter value, "Off" is shown.
                    return "Off";
                }
                return metadata;
            }

            set
            {
                bool processingValueChanged = this.decoderParameterHelper.SetValue("GratingFilterMode", value);
                if (processingValueChanged)
                {
                    System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.Wait);

                    this.decoderParameterHelper.InvalidateEx(false);

                    System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.Arrow);

                    this.OnPropertyChanged("FilterIndex");
                }
            }
        }

        public MetadataListItemCollection FilterIndexItems
        {
            get { return this.filterIndexItems; }
        }

        /// <summary>
        /// Raises both decoder-backed properties together because they come from the same helper.
        /// </summary>
        private void _OnPropertiesChanged()
		{
			this.OnPropertyChanged("ViewMode");
			this.OnPropertyChanged("FilterIndex"); 
		}

        private void _DecoderValuesChanged(object sender, System.EventArgs e)
        {
            this._OnPropertiesChanged();
        }
    }
}
