using System.Collections.Generic;
using System.ComponentModel;

namespace Zenlelio.Micro.Analyzing.Parameters
{
    /// <summary>
    /// Base class for a shape detection feature or a spot detection feature; there will be derivations for feature class specific UI visualizations
    /// </summary>
    public class AnalysisFeaturesBase : AnalysisBaseBase, INotifyPropertyChanged
    {
        /// <summary>
        /// The collection of image channel setting
        /// </summary>
        private List<Zenlelio.Micro.Analyzing.Regions.ImageChannelInformation> imageChannelInformation;

        /// <summary>
        /// The image analysis setting
        /// </summary>
        private Zenlelio.Micro.Analyzing.Regions.ImageAnalysisSetting imageAnalysisSetting;

        /// <summary>
        /// Number of changes
        /// </summary>
        private int modificationCount;

        /// <summary>
        /// From INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the collection of image channel setting.
        /// </summary>
        /// <value>
        /// The collection of image channel setting .
        /// </value>
        public List<Zenlelio.Micro.Analyzing.Regions.ImageChannelInformation> ImageChannelInformation
        {
            get { return imageChannelInformation; }
            set { imageChannelInformation = value; }
        }

        /// <summary>
        /// Gets or sets the image analysis setting.
        /// </summary>
        /// <value>
        /// The image analysis setting .
        /// </value>
        public Zenlelio.Micro.Analyzing.Regions.ImageAnalysisSetting ImageAnalysisSetting
        {
            get { return this.imageAnalysisSetting; }
            set { this.imageAnalysisSetting = value; }
        }

        /// <summary>
        /// Gets the  class.
        /// </summary>
        /// <value> A RegionClass .</value>
        public Zenlelio.Micro.Analyzing.Regions.RegionClass SelectedRegionClass
        {
            get
            {
                if (ImageAnalysisSetting == null)
                {
                    return null;
                }

                return this.ImageAnalysisSetting.SelectedRegionClass;
            }
        }

        /// <summary>
        /// Gets a count of modifications from this object or the aggregate of modifications from contained objects
        /// </summary>
        public virtual int ModificationCount
        {
            get { return modificationCount; }
        }

        /// <summary>
        /// Do all necessary actions to reactivate the the derived display control
        /// </summary>
        public virtual void Activate()
        {
        }

        /// <summary>
        /// Do all necessary actions to deactivate the derived display control
        /// </summary>
        public virtual void Deactivate()
        {
        }

        /// <summary>
        /// Do all necessary actions, if the underlying region class has been changed. 
        /// </summary>
        public virtual void RegionClassChanged()
        {
        }

        #region internal functions

        /// <summary>
        /// Increments the modification count,
        /// </summary>
        protected void Touch()
        {
            modificationCount++;
        }

        /// <summary>
        /// Called when a property has changed.
        /// </summary>
        /// <param name="name">The name.</param>
        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
         #endregion
    }
}
