/*
 * A user control that exposes a SelectedFeatures dependency property and can raise PropertyChanged
 * notifications; its markup holds a single extended list box.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Interaktionslogik für FeatrureListControl.xaml
    /// </summary>
    public partial class FeatrureListControl : Zenlelio.Micro.CoreControls.ExtendedUserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null check skips raising the event when no handler is subscribed.
        /// </summary>
        protected void OnPropertyChanged(String name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #region Constructor

        public FeatrureListControl()
        {
            // Loads the XAML and creates featuresListbox; it must run before that element is used.
            this.InitializeComponent();
        }

        #endregion Constructor

        public SelectedFeatures SelectedFeatures
        {
            // The wrapper only forwards to GetValue and SetValue, so bindings, styles and the
            // change callback all see the same stored value.
            get { return (SelectedFeatures)base.GetValue(SelectedFeaturesProperty); }
            set { base.SetValue(SelectedFeaturesProperty, value); }
        }

        /// <summary>
        /// Registered with a null default, so SelectedFeatures reads null until it is set; every
        /// change invokes SelectedFeaturesChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedFeaturesProperty =
            DependencyProperty.Register("SelectedFeatures", typeof(SelectedFeatures), typeof(FeatrureListControl), new PropertyMetadata(null, SelectedFeaturesChanged));

        private static void SelectedFeaturesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
