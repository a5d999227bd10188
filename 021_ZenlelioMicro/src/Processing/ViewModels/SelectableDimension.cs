/*
 * Describes one image dimension offered for selection: its display name, whether it can be
 * selected, and how planes off the principal plane are stitched. CanByReference and
 * OffPrincipalPlaneStitchMode guard each other, so the ByReference mode is refused or dropped
 * whenever stitching by reference isn't allowed. The settings round-trip through LoadFromXml and
 * SaveToXml under fixed element names.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
    using CyriTix;
    using CyriTix.View;
    using Zenlelio.Micro.Utilities;

    public sealed class SelectableDimension: BindableObject, IXPersistable
    {
        CyriTix.ImageDimension imageDimension;

        bool isSelectable;

        bool canByReference;

        OffPrincipalPlaneStitchMode offPrincipalPlaneStitchMode;

        ImageDimensionView imageDimensionView;

        bool canStitchMultiple;

        DisplaySetting displaySetting;

        public OffPrincipalPlaneStitchMode OffPrincipalPlaneStitchMode
        {
            get { return this.offPrincipalPlaneStitchMode; }
            set
            {
                if (this.offPrincipalPlaneStitchMode != value)
                {
                    // The new mode is stored unless it is ByReference while CanByReference is
                    // false. The notification is raised either way, so a bound control that
                    // offered a refused ByReference reads back the stored mode.
                    if (canByReference|| (!canByReference && value != OffPrincipalPlaneStitchMode.ByReference))
                        this.offPrincipalPlaneStitchMode = value;
                    this.OnThisPropertyChanged("OffPrincipalPlaneStitchMode");
                }
            }
        }

        public ImageDimensionView ImageDimensionView
        {
            get { return this.imageDimensionView; }
            set 
            {
                this.imageDimensionView = value;
                this.OnThisPropertyChanged("ImageDimensionView");
            }
        }

        public bool CanStitchMultiple
        {
            get { return this.canStitchMultiple; }
            set 
            {
                this.canStitchMultiple = value;
                this.OnThisPropertyChanged("CanStitchMultiple");
            }
        }

        public RelayCommand GetCurrentPositionCommand { get; set; }


        public bool IsChannelDimension
        {
            get
            {
                return this.ImageDimension == ImageDimension.C;
            }
        }

        public DisplaySetting DisplaySetting
        {
            get { return this.displaySetting; }
            set
            {
                this.displaySetting = value;
                this.OnThisPropertyChanged("DisplaySetting");
            }
        }
        
        public ImageDimension ImageDimension
        {
            get
            {
                return this.imageDimension;
            }
            set
            {
                if (this.imageDimension != value)
                {
                    this.imageDimension = value;
                    this.OnThisPropertyChanged("ImageDimension");
                    // Name is derived from ImageDimension, so its notification is raised along
                    // with it.
                    this.OnPropertyChanged("Name");
                }
            }
        }
        
        public string Name
        {
            get
            {
                // A dimension view's text takes precedence; otherwise a channel dimension reads
                // "Channels" and any other dimension reads as its enum name followed by
                // "-Dimension".
                if (this.ImageDimensionView != null)
                {
                    return this.ImageDimensionView.Text;
                }

                if(this.ImageDimension == ImageDimension.C)
                {
                    return "Channels";
                }
                else
                {
                    return this.ImageDimension.ToString() + "-Dimension";
                }
            }
        }
        
        public bool IsSelectable
        {
            get
            {
                return this.isSelectable;
            }
            set
            {
                if (this.isSelectable != value)
                {
                    this.isSelectable = value;
                    this.OnThisPropertyChanged("IsSelectable");
                }
            }
        }
        
        public bool CanByReference
        {
            get
            {
                return this.canByReference;
            }
            set
            {
                if (this.canByReference != value)
                {
                    this.canByReference = value;

                    // The field is updated first. When by-reference stitching is withdrawn while
                    // ByReference is active, the mode falls back to AdjustOffPlane, so ByReference
                    // doesn't stay set after CanByReference turns false.
                    if (!this.canByReference && OffPrincipalPlaneStitchMode == OffPrincipalPlaneStitchMode.ByReference)
                        OffPrincipalPlaneStitchMode = OffPrincipalPlaneStitchMode.AdjustOffPlane;

                    this.OnThisPropertyChanged("CanByReference");
                }
            }
        }

        /// <summary>
        /// Order matters: CanByReference is restored before the stitch mode, so the mode setter
        /// checks a stored ByReference against the restored permission. Missing elements keep their
        /// current values, except CanStitchByReference, which defaults to true.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            this.ImageDimension = st.GetConvertedElementValue("ImageDimension", this.ImageDimension);
            this.CanByReference = st.GetElementValue("CanStitchByReference", true);
            this.OffPrincipalPlaneStitchMode = st.GetConvertedElementValue("OffPrincipalPlaneStitchMode", this.OffPrincipalPlaneStitchMode);
            this.IsSelectable = st.GetElementValue("IsSelectable", this.IsSelectable);
        }

        public void SaveToXml(IXStorage st)
        {
            // Writes the same element names that LoadFromXml reads; the enums and the boolean are
            // stored as invariant strings, which the loader converts back.
            st.SetElementValue("CanStitchByReference", this.CanByReference);
            st.AddElementValue("ImageDimension", PropertyConverter.GetInvariantStringFromEnum(this.ImageDimension));
            st.AddElementValue("OffPrincipalPlaneStitchMode", PropertyConverter.GetInvariantStringFromEnum(this.OffPrincipalPlaneStitchMode));
            st.AddElementValue("IsSelectable", PropertyConverter.GetInvariantStringFromBoolean(this.IsSelectable));
        }
    }
}
