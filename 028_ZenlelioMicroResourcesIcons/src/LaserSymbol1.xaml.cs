/*
 * A Viewbox icon that shows a laser symbol in one of three states: critical, enabled or disabled.
 * For each of three drawn parts (the laser itself, an inner background and an outer background) it
 * exposes a brush per state plus one active brush. Every dependency property here, including the
 * two state flags and the active brushes, routes changes through StyleChanged to UpdateStyle.
 * UpdateStyle copies the brush for the current state into the three active brushes. The
 * constructor runs UpdateStyle once so the initial look matches the default state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlelio.Micro.Resources.Icons
{
    public partial class LaserSymbol1 : Viewbox
    {
        #region « Dependency properties » 
        /// <summary>
        /// Active laser brush, an output rather than an input: any value set here is replaced at
        /// once by the StyleChanged pass that the set itself triggers. The same holds for the two
        /// active background brushes below. Each default brush is created once at registration and
        /// shared by every instance.
        /// </summary>
        public static readonly DependencyProperty LaserBrushProperty =
            DependencyProperty.Register("LaserBrush", typeof(Brush), typeof(LaserSymbol1), new UIPropertyMetadata(new SolidColorBrush(Colors.Black), StyleChanged));

        public static readonly DependencyProperty LaserInnerBackBrushProperty =
            DependencyProperty.Register("LaserInnerBackBrush", typeof(Brush), typeof(LaserSymbol1), new UIPropertyMetadata(new SolidColorBrush(Colors.Yellow), StyleChanged));

        public static readonly DependencyProperty LaserOuterBackBrushProperty =
            DependencyProperty.Register("LaserOuterBackBrush", typeof(Brush), typeof(LaserSymbol1), new UIPropertyMetadata(new SolidColorBrush(Colors.Yellow), StyleChanged));

        /// <summary>
        /// The per-state brushes feed UpdateStyle, and changing any of them recomputes the active
        /// brushes immediately. Defaults: the laser is Red when enabled, Black when disabled and
        /// Yellow when critical; the inner and outer backgrounds are Yellow when enabled, Gray when
        /// disabled and Red when critical.
        /// </summary>
        public static readonly DependencyProperty LaserEnabledBrushProperty =
            DependencyProperty.Register("LaserEnabledBrush", typeof(Brush), typeof(LaserSymbol1), new UIPropertyMetadata(new SolidColorBrush(Colors.Red), StyleChanged));

        public static readonly DependencyProperty LaserDisabledBrushProperty =
            DependencyProperty.Register("LaserDisabledBrush", typeof(Brush), typeof(LaserSymbol1), new UIPropertyMetadata(new SolidColorBrush(Colors.Black), StyleChanged));

        public static readonly DependencyProperty LaserCriticalBrushProperty =
            DependencyProperty.Register("LaserCriticalBrush", typeof(Brush), typeof(LaserSymbol1), new UIPropertyMetadata(new SolidColorBrush(Colors.Yellow), StyleChanged));

        public static readonly DependencyProperty LaserInnerEnabledBackBrushProperty =
            DependencyProperty.Register("LaserInnerEnabledBackBrush", typeof(Brush), typeof(LaserSymbol1), new UIPropertyMetadata(new SolidColorBrush(Colors.Yellow), StyleChanged));

        public static readonly DependencyProperty LaserInnerDisabledBackBrushProperty =
            DependencyProperty.Register("LaserInnerDisabledBackBrush", typeof(Brush), typeof(LaserSymbol1), new UIPropertyMetadata(new SolidColorBrush(Colors.Gray), StyleChanged));

        public static readonly DependencyProperty LaserInnerCriticalBackBrushProperty =
            DependencyProperty.Register("LaserInnerCriticalBackBrush", typeof(Brush), typeof(LaserSymbol1), new UIPropertyMetadata(new SolidColorBrush(Colors.Red), StyleChanged));

        public static readonly DependencyProperty LaserOuterEnabledBackBrushProperty =
            DependencyProperty.Register("LaserOuterEnabledBackBrush", typeof(Brush), typeof(LaserSymbol1), new UIPropertyMetadata(new SolidColorBrush(Colors.Yellow), StyleChanged));

        public static readonly DependencyProperty LaserOuterDisabledBackBrushProperty =
            DependencyProperty.Register("LaserOuterDisabledBackBrush", typeof(Brush), typeof(LaserSymbol1), new UIPropertyMetadata(new SolidColorBrush(Colors.Gray), StyleChanged));

        public static readonly DependencyProperty LaserOuterCriticalBackBrushProperty =
            DependencyProperty.Register("LaserOuterCriticalBackBrush", typeof(Brush), typeof(LaserSymbol1), new UIPropertyMetadata(new SolidColorBrush(Colors.Red), StyleChanged));

        /// <summary>
        /// The state flags decide which brush set is active; critical outranks enabled, so
        /// IsLaserEnabled matters only while IsLaserCritical is false.
        /// </summary>
        public static readonly DependencyProperty IsLaserEnabledProperty =
            DependencyProperty.Register("IsLaserEnabled", typeof(bool), typeof(LaserSymbol1), new UIPropertyMetadata(false, StyleChanged));

        public static readonly DependencyProperty IsLaserCriticalProperty =
            DependencyProperty.Register("IsLaserCritical", typeof(bool), typeof(LaserSymbol1), new UIPropertyMetadata(false, StyleChanged));

        /// <summary>
        /// The CLR wrappers only get and set the dependency values, so bindings and styles bypass
        /// them and still reach StyleChanged.
        /// </summary>
        public Brush LaserBrush
        {
            get
            {
                return (Brush)GetValue(LaserBrushProperty);
            }
            set
            {
                SetValue(LaserBrushProperty, value);
            }
        }

        public Brush LaserInnerBackBrush
        {
            get
            {
                return (Brush)GetValue(LaserInnerBackBrushProperty);
            }
            set
            {
                SetValue(LaserInnerBackBrushProperty, value);
            }
        }

        public Brush LaserOuterBackBrush
        {
            get
            {
                return (Brush)GetValue(LaserOuterBackBrushProperty);
            }
            set
            {
                SetValue(LaserOuterBackBrushProperty, value);
            }
        }

        public Brush LaserEnabledBrush
        {
            get
            {
                return (Brush)GetValue(LaserEnabledBrushProperty);
            }
            set
            {
                SetValue(LaserEnabledBrushProperty, value);
            }
        }

        public Brush LaserDisabledBrush
        {
            get
            {
                return (Brush)GetValue(LaserDisabledBrushProperty);
            }
            set
            {
                SetValue(LaserDisabledBrushProperty, value);
            }
        }

        public Brush LaserCriticalBrush
        {
            get
            {
                return (Brush)GetValue(LaserCriticalBrushProperty);
            }
            set
            {
                SetValue(LaserCriticalBrushProperty, value);
            }
        }

        public Brush LaserInnerEnabledBackBrush
        {
            get
            {
                return (Brush)GetValue(LaserInnerEnabledBackBrushProperty);
            }
            set
            {
                SetValue(LaserInnerEnabledBackBrushProperty, value);
            }
        }

        public Brush LaserInnerDisabledBackBrush
        {
            get
            {
                return (Brush)GetValue(LaserInnerDisabledBackBrushProperty);
            }
            set
            {
                SetValue(LaserInnerDisabledBackBrushProperty, value);
            }
        }

        public Brush LaserInnerCriticalBackBrush
        {
            get
            {
                return (Brush)GetValue(LaserInnerCriticalBackBrushProperty);
            }
            set
            {
                SetValue(LaserInnerCriticalBackBrushProperty, value);
            }
        }

        public Brush LaserOuterEnabledBackBrush
        {
            get
            {
                return (Brush)GetValue(LaserOuterEnabledBackBrushProperty);
            }
            set
            {
                SetValue(LaserOuterEnabledBackBrushProperty, value);
            }
        }

        public Brush LaserOuterDisabledBackBrush
        {
            get
            {
                return (Brush)GetValue(LaserOuterDisabledBackBrushProperty);
            }
            set
            {
                SetValue(LaserOuterDisabledBackBrushProperty, value);
            }
        }

        public Brush LaserOuterCriticalBackBrush
        {
            get
            {
                return (Brush)GetValue(LaserOuterCriticalBackBrushProperty);
            }
            set
            {
                SetValue(LaserOuterCriticalBackBrushProperty, value);
            }
        }

        public bool IsLaserCritical
        {
            get
            {
                return (bool)GetValue(IsLaserCriticalProperty);
            }
            set
            {
                SetValue(IsLaserCriticalProperty, value);
            }
        }

        public bool IsLaserEnabled
        {
            get
            {
                return (bool)GetValue(IsLaserEnabledProperty);
            }
            set
            {
                SetValue(IsLaserEnabledProperty, value);
            }
        }

        #endregion

        #region « event handlers »
        /// <summary>
        /// The shared change callback for all fourteen properties; it does not check which property
        /// changed and always recomputes all three active brushes.
        /// </summary>
        private static void StyleChanged(DependencyObject a_DependencyObject, DependencyPropertyChangedEventArgs a_DepPropChangedEventArgs)
        {
            ((LaserSymbol1)a_DependencyObject).UpdateStyle(a_DepPropChangedEventArgs.Property.Name);
        }
        #endregion

        #region « methods »
        /// <summary>
        /// Because the three active brushes also use StyleChanged, assigning one re-enters this
        /// method. The nested pass assigns the same brush objects, and WPF raises no change for an
        /// unchanged value, so the re-entry stops there.
        /// </summary>
        private void UpdateStyle(string a_PropertyName)
        {
            // Critical is checked first, then enabled, and disabled is the fallback. For example,
            // with IsLaserCritical false and IsLaserEnabled true and default brushes, the laser
            // becomes Red and both backgrounds Yellow. With both flags true, the laser becomes
            // Yellow and both backgrounds Red.
            this.LaserBrush = this.IsLaserCritical ? LaserCriticalBrush : (this.IsLaserEnabled ? LaserEnabledBrush : LaserDisabledBrush);
            this.LaserInnerBackBrush = this.IsLaserCritical ? LaserInnerCriticalBackBrush : (this.IsLaserEnabled ? LaserInnerEnabledBackBrush : LaserInnerDisabledBackBrush);
            this.LaserOuterBackBrush = this.IsLaserCritical ? LaserOuterCriticalBackBrush : (this.IsLaserEnabled ? LaserOuterEnabledBackBrush : LaserOuterDisabledBackBrush);
        }
        #endregion

        #region « constructors and destructor »

        public LaserSymbol1()
        {
            this.InitializeComponent();
            // Default values raise no change callbacks, so without this call the active brushes
            // would keep their own defaults (Black, Yellow, Yellow) rather than the disabled set.
            // With both flags false, this call yields a Black laser with Gray inner and outer
            // backgrounds.
            this.UpdateStyle("");
        }

        #endregion
    }
}
