/*
 * Exposes four object-typed dependency properties that the control's markup can bind to, for a
 * laser symbol, a wavelength, a tunable wavelength and a slider. Each property is registered with
 * a change callback whose body is empty, so setting a value only stores it and no code here
 * reacts. The constructor does nothing beyond loading the layout.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Localization;
using Zenlelio.Micro.Resources.Icons;
using Zenlelio.Micro.Utilities;
using System.Windows.Controls.Primitives;

namespace Zenlelio.Micro.AIM.GUI
{
    /// <summary>
    /// Interaction logic for FcsLaserlineControl.xaml
    /// </summary>
    public partial class FcsLaserlineControl : UserControl
    {

        #region DataContextLaserSymbol

        /// <summary>
        /// Dependency property.
        /// </summary>
        public static readonly DependencyProperty DataContextLaserSymbolProperty = DependencyProperty.Register("DataContextLaserSymbol", 
            typeof(object), typeof(FcsLaserlineControl),
            new UIPropertyMetadata((s, e) =>
            {
            }));

        /// <summary>
        /// Gets or sets 
        /// </summary>
        public object DataContextLaserSymbol
        {
            // Returns null until a value is set, since the metadata supplies only a callback and
            // no default value.
            get { return GetValue(DataContextLaserSymbolProperty); }
            // The registered callback fires only when the value actually changes, and its body is
            // empty.
            set { SetValue(DataContextLaserSymbolProperty, value); }
        }
        #endregion

        #region DataContextWavelength

        /// <summary>
        /// Dependency property.
        /// </summary>
        public static readonly DependencyProperty DataContextWavelengthProperty = DependencyProperty.Register("DataContextWavelength",
            typeof(object), typeof(FcsLaserlineControl),
            new UIPropertyMetadata((s, e) =>
            {
            }));

        /// <summary>
        /// Gets or sets 
        /// </summary>
        public object DataContextWavelength
        {
            // Null until set; like the other three properties, the value is kept as is, with no
            // type check beyond object.
            get { return GetValue(DataContextWavelengthProperty); }
            set { SetValue(DataContextWavelengthProperty, value); }
        }
        #endregion

        #region DataContextWavelengthTunable

        /// <summary>
        /// Dependency property.
        /// </summary>
        public static readonly DependencyProperty DataContextWavelengthTunableProperty = DependencyProperty.Register("DataContextWavelengthTunable",
            typeof(object), typeof(FcsLaserlineControl),
            new UIPropertyMetadata((s, e) =>
            {
            }));

        /// <summary>
        /// Gets or sets 
        /// </summary>
        public object DataContextWavelengthTunable
        {
            // Reading and writing go through the dependency property system, so bindings and
            // styles can also supply this value.
            get { return GetValue(DataContextWavelengthTunableProperty); }
            set { SetValue(DataContextWavelengthTunableProperty, value); }
        }
        #endregion


        #region DataContextSlider

        /// <summary>
        /// Dependency property.
        /// </summary>
        public static readonly DependencyProperty DataContextSliderProperty = DependencyProperty.Register("DataContextSlider",
            typeof(object), typeof(FcsLaserlineControl),
            new UIPropertyMetadata((s, e) =>
            {
            }));

        /// <summary>
        /// Gets or sets 
        /// </summary>
        public object DataContextSlider
        {
            // Null until set, because the metadata gives no default.
            get { return GetValue(DataContextSliderProperty); }
            set { SetValue(DataContextSliderProperty, value); }
        }
        #endregion



        /// <summary>
        /// Creates a new Control instance.
        /// </summary>
        public FcsLaserlineControl()
        {
            // Loads the markup, which is where the four properties are bound to.
            InitializeComponent();
        }
    }
}
