/*
 * Shows the read-only view for one shape position. The parent sets a ShapePosition through the
 * dependency property below, and the XAML binds to that value. The class has the same shape as the
 * editing control but is registered as its own owner type, so the two properties are separate.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.GUI;
    using CyriTix;
    using Zenlelio.Micro.Acquisition.Wizards;

    /// <summary>
    /// Interaction logic for ViewShapePositionCalibrationControl.xaml
    /// </summary>
    public partial class ViewShapePositionCalibrationControl : ExtendedUserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ViewShapePositionCalibrationControl class.
        /// </summary>
        public ViewShapePositionCalibrationControl()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets/sets the ShapePosition property.
        /// </summary>
        public ShapePosition ShapePosition
        {
            get
            {
                // The getter returns whatever the property system currently holds for this
                // control, whether it came from a local set or a binding, cast to ShapePosition.
                return (ShapePosition)this.GetValue(ShapePositionProperty);
            }
            set
            {
                // The setter stores the value only. No change callback is registered, so any
                // update shown on screen comes from the XAML bindings alone.
                this.SetValue(ShapePositionProperty, value);
            }
        }

        #endregion Properties

        #region Fields

        /// <summary>
        /// Contains the description of the dependency property
        /// </summary>
        public static readonly System.Windows.DependencyProperty ShapePositionProperty = System.Windows.DependencyProperty.Register(
                "ShapePosition",
                typeof(ShapePosition),
                typeof(ViewShapePositionCalibrationControl),
                new UIPropertyMetadata());

        #endregion Fields
    } // ViewShapePositionCalibrationControl

} // Zenlelio.Micro.Acquisition.Controls
