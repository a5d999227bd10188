/*
 * Displays pixel information with two visibility switches, CoordinateVisibility and
 * ValueVisibility. Both are registered with a default of Visible, so everything shows until a
 * caller, style or binding hides it. The code-behind has no logic beyond these dependency
 * properties.
 */
namespace CyriTix.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Control for displaying pixel information.
    /// </summary>
    public partial class PixelPositionInformationControl
    {

        #region Constructors and Destructors
        
        /// <summary>
        ///   Initializes a new instance of the <see cref = "PixelPositionInformationControl" /> class.
        /// </summary>
        public PixelPositionInformationControl()
        {
            this.InitializeComponent();            
        }

        #endregion Constructors and Destructors

        #region Public Properties

        #region "CoordinateVisibility"

        /// <summary>
        /// Visibility of Values of the control
        /// </summary>
        public static readonly DependencyProperty ValueVisibilityProperty =
                DependencyProperty.Register("ValueVisibility", typeof(Visibility), typeof(PixelPositionInformationControl), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Visibility of Coordinates of the control
        /// </summary>
        public static readonly DependencyProperty CoordinateVisibilityProperty =
                DependencyProperty.Register("CoordinateVisibility", typeof(Visibility), typeof(PixelPositionInformationControl), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Gets or sets Visibility of coordinates of the control
        /// </summary>
        public Visibility CoordinateVisibility
        {
            // The wrappers only call GetValue and SetValue. Bindings and styles set the dependency
            // property directly without going through these accessors, so any extra behaviour
            // belongs in the property metadata rather than here.
            get { return (Visibility)GetValue(PixelPositionInformationControl.CoordinateVisibilityProperty); }
            set { SetValue(PixelPositionInformationControl.CoordinateVisibilityProperty, value); }
        }

        /// <summary>
        /// Gets or sets Visibility of values of the control
        /// </summary>
        public Visibility ValueVisibility
        {
            get { return (Visibility)GetValue(PixelPositionInformationControl.ValueVisibilityProperty); }
            set { SetValue(PixelPositionInformationControl.ValueVisibilityProperty, value); }
        }

        #endregion "CoordinateVisibility"

        #endregion Public Properties
    }
}
