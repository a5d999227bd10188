/*
 * Holds five separate values, each an untyped object, as dependency properties, so that markup or
 * code can bind or assign them independently of the control's own DataContext. The class only
 * stores them: it adds no logic beyond loading its XAML part in the constructor. All five wrappers
 * read and write through the shared dependency property store, so a value set in code, by a
 * binding or by a style lands in the same place.
 */
using Zenlelio.Micro;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Interaction logic for LaserlineControl.xaml
    /// </summary>
    public partial class LaserlineControl : UserControl
    {
        /// <summary>
        /// Each of the five registrations uses UIPropertyMetadata with a null default and no change
        /// callback, so assigning a value only updates the stored value; anything that must react
        /// to it has to bind to the property.
        /// </summary>
        public static readonly DependencyProperty DataContextLaserSymbolProperty =
                   DependencyProperty.Register("DataContextLaserSymbol", typeof(object), typeof(LaserlineControl), new UIPropertyMetadata(null));

        public static readonly DependencyProperty DataContextCheckBoxProperty =
                   DependencyProperty.Register("DataContextCheckBox", typeof(object), typeof(LaserlineControl), new UIPropertyMetadata(null));

        public static readonly DependencyProperty DataContextWavelengthProperty =
                   DependencyProperty.Register("DataContextWavelength", typeof(object), typeof(LaserlineControl), new UIPropertyMetadata(null));

        public static readonly DependencyProperty DataContextWavelengthTunableProperty =
                   DependencyProperty.Register("DataContextWavelengthTunable", typeof(object), typeof(LaserlineControl), new UIPropertyMetadata(null));

        public static readonly DependencyProperty DataContextSliderProperty =
                   DependencyProperty.Register("DataContextSlider", typeof(object), typeof(LaserlineControl), new UIPropertyMetadata(null));

        public LaserlineControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The wrapper only forwards to GetValue and SetValue; WPF bindings and styles set the
        /// dependency property directly, so any extra logic placed here would be skipped for them.
        /// </summary>
        public object DataContextLaserSymbol
        {
            get { return GetValue(DataContextLaserSymbolProperty); }
            set { SetValue(DataContextLaserSymbolProperty, value); }
        }

        public object DataContextCheckBox
        {
            get { return GetValue(DataContextCheckBoxProperty); }
            set { SetValue(DataContextCheckBoxProperty, value); }
        }

        public object DataContextWavelength
        {
            get { return GetValue(DataContextWavelengthProperty); }
            set { SetValue(DataContextWavelengthProperty, value); }
        }

        public object DataContextWavelengthTunable
        {
            get { return GetValue(DataContextWavelengthTunableProperty); }
            set { SetValue(DataContextWavelengthTunableProperty, value); }
        }

        public object DataContextSlider
        {
            get { return GetValue(DataContextSliderProperty); }
            set { SetValue(DataContextSliderProperty, value); }
        }
    }
}
