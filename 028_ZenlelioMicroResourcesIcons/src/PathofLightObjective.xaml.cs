/*
 * A UserControl icon that, after loading its XAML, exposes three brush properties and one boolean
 * flag as dependency properties so that callers can set or bind them. No property registers a
 * change callback or coerces its value, so code here never reacts to a change. The values take
 * effect only through whatever reads or binds to them.
 */
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    public partial class PathofLightObjective : UserControl
    {
        #region « constructors and destructor »

        public PathofLightObjective()
        {
            InitializeComponent();
        }
        
        #endregion

        /// <summary>
        /// All three brush properties default to null, so any part painted with one stays unpainted
        /// until a brush is supplied.
        /// </summary>
        public static readonly DependencyProperty ContrastMethodColorProperty = DependencyProperty.Register("ContrastMethodColor", typeof(Brush), typeof(PathofLightObjective), new UIPropertyMetadata(null));

        public Brush ContrastMethodColor
        {
            get { return (Brush)GetValue(ContrastMethodColorProperty); }
            set { SetValue(ContrastMethodColorProperty, value); }
        }

        public static readonly DependencyProperty ImmersionTypeColorProperty = DependencyProperty.Register("ImmersionTypeColor", typeof(Brush), typeof(PathofLightObjective), new UIPropertyMetadata(null));

        public Brush ImmersionTypeColor
        {
            get { return (Brush)GetValue(ImmersionTypeColorProperty); }
            set { SetValue(ImmersionTypeColorProperty, value); }
        }

        public static readonly DependencyProperty MagnificationColorProperty = DependencyProperty.Register("MagnificationColor", typeof(Brush), typeof(PathofLightObjective), new UIPropertyMetadata(null));

        public Brush MagnificationColor
        {
            get { return (Brush)GetValue(MagnificationColorProperty); }
            set { SetValue(MagnificationColorProperty, value); }
        }

        /// <summary>
        /// Inverted defaults to false; like the brushes, it is only stored, and no code here acts
        /// on it.
        /// </summary>
        public static readonly DependencyProperty InvertedProperty = DependencyProperty.Register("Inverted", typeof(bool), typeof(PathofLightObjective), new UIPropertyMetadata(false));

        public bool Inverted
        {
            get { return (bool)GetValue(InvertedProperty); }
            set { SetValue(InvertedProperty, value); }
        }
    }
}
