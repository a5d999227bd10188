/*
 * Hosts a region collection control and keeps its RegionInstanceCollection fed from the shared
 * MeasureFeedback. The constructor subscribes to that object's PropertyChanged before building the
 * XAML, and each matching notification copies the current collection into the child.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Zenlelio.Micro.Analyzing.Extra;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Apl;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// RegionInstanceTableControl.xaml 的交互逻辑
    /// </summary>
    public partial class RegionInstanceTableControl : ExtendedUserControl, INotifyPropertyChanged
    {
        private MeasureFeedback measureFeedback;

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Skipping the call when nobody listens avoids invoking a null delegate.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        #region Constructor

        public RegionInstanceTableControl()
        {
            measureFeedback = FeatureManager.Instance.MeasureFeedback as MeasureFeedback;
            this.MeasureFeedback.PropertyChanged += new PropertyChangedEventHandler(measureFeedback_PropertyChanged);
            this.Loaded += RegionInstanceTableControl_Loaded;
            this.Unloaded += RegionInstanceTableControl_Unloaded;
            InitializeComponent();
        }

        private void RegionInstanceTableControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.MeasureFeedback.PropertyChanged -= measureFeedback_PropertyChanged;
            this.MeasureFeedback.PropertyChanged += measureFeedback_PropertyChanged;
        }

        private void RegionInstanceTableControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.MeasureFeedback.PropertyChanged -= measureFeedback_PropertyChanged;
        }

        void measureFeedback_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matched on the exact notification string; the value copied is
            // Region2dInstanceCollection, read through the MeasureFeedback property.
            if (e.PropertyName == "RegionInstanceCollection")
            {
                regionInstanceCollectionControl.RegionInstanceCollection = MeasureFeedback.Region2dInstanceCollection;
            }
        }
        
        #endregion

        #region Property

        public MeasureFeedback MeasureFeedback
        {
            get { return measureFeedback; }
            // Replacing the object raises MeasureFeedback but leaves the handler attached to the
            // instance subscribed in the constructor.
            set
            {
                measureFeedback = value;
                OnPropertyChanged("MeasureFeedback");
            }
        }

        #endregion
    }
}
