/*
 * Passes the shared MeasureFeedback's ImageAnalysisSetting change on as this control's own
 * PropertyChanged, so bindings on the control refresh when the setting is replaced. It also
 * exposes a ClassViewModel that is created on first read.
 */
using System;
using System.ComponentModel;
using Zenlelio.Micro.Analyzing.Extra;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Analyzing.ViewModels;


namespace Zenlelio.Micro.Analyzing.Controls
{
    public partial class HierarchyEditControl : ExtendedUserControl, INotifyPropertyChanged
    {
        private Zenlelio.Micro.Analyzing.ViewModels.ClassViewModel classViewModel;
        private MeasureFeedback measureFeedback;

        public event PropertyChangedEventHandler PropertyChanged;

        public HierarchyEditControl()
        {
            // FeatureManager must supply this MeasureFeedback type; otherwise the cast yields null
            // and the subscription below throws.
            this.measureFeedback = FeatureManager.Instance.MeasureFeedback as MeasureFeedback;
            this.Loaded += (s, args) =>
            {
                this.measureFeedback.PropertyChanged -= new PropertyChangedEventHandler(measureFeedback_PropertyChanged);
                this.measureFeedback.PropertyChanged += new PropertyChangedEventHandler(measureFeedback_PropertyChanged);
            };
            this.Unloaded += (s, args) => this.measureFeedback.PropertyChanged -= new PropertyChangedEventHandler(measureFeedback_PropertyChanged);

            InitializeComponent();
        }

        protected void OnPropertyChanged(string name)
        {
            // The null check covers the case where nobody has subscribed, because raising an event
            // that has no handlers would throw.
            if (this.PropertyChanged!= null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        private void measureFeedback_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ImageAnalysisSetting")
            {
                // The notification is forwarded under the same property name, so listeners on this
                // control see the setting change.
                OnPropertyChanged("ImageAnalysisSetting");
            }
        }

        public Zenlelio.Micro.Analyzing.ViewModels.ClassViewModel ClassViewModel
        {
            get
            {
                if (classViewModel == null)
                {
                    // The view model is created on first read and kept afterwards.
                    classViewModel = new ClassViewModel();
                }
                return classViewModel;
            }
        }

        public string Name1
        {
            get
            {
                return "Hello";
            }
        }
    }
}
