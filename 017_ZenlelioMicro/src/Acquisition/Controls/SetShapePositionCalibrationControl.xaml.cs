/*
 * Shows the editing view for one shape position. The parent wizard gives it a ShapePosition
 * through the dependency property below, and the XAML binds to that value. The control adds no
 * logic of its own.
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
    /// Interaction logic for SetShapePositionCalibrationControl.xaml
    /// </summary>
    public partial class SetShapePositionCalibrationControl : ExtendedUserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the SetShapePositionCalibrationControl class.
        /// </summary>
        public SetShapePositionCalibrationControl()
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
                // The getter reads the value through the dependency-property system rather than
                // from a field. A value set by a binding, a style or the parent is therefore what
                // gets returned, cast back to ShapePosition.
                return (ShapePosition)this.GetValue(ShapePositionProperty);
            }
            set
            {
                // The setter only stores the value. The registration gives no change callback, so
                // nothing in this class reacts to a new position; only the XAML bindings pick it
                // up.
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
                typeof(SetShapePositionCalibrationControl),
                new UIPropertyMetadata());

        #endregion Fields
    } // SetShapePositionCalibrationControl
} // Zenlelio.Micro.Acquisition.Controls
