/*
 * Displays the calibration status of one corner container. The parent supplies a shape-status
 * object and a flag for whether the container is rectangular through two dependency properties,
 * and the XAML binds to both. Neither property has a change callback, so the control holds no
 * logic beyond storing the values.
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
    /// Interaction logic for SingleShapeCalibrationStatusControl.xaml
    /// </summary>
    public partial class SingleShapeCalibrationStatusControl : ExtendedUserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the SingleShapeCalibrationStatusControl class.
        /// </summary>
        public SingleShapeCalibrationStatusControl()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets/sets the IsRectangularShapeProperty property
        /// </summary>
        public bool IsRectangularShape
        {
            get
            {
                // The property is registered without metadata, so it reads false until it is set
                // or bound.
                return (bool)this.GetValue(IsRectangularShapeProperty);
            }
            set
            {
                // The value is stored only. Any change in how the shape is drawn comes from XAML
                // bindings on this property.
                this.SetValue(IsRectangularShapeProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the ShapeCalibrationStatus property
        /// </summary>
        public TemplateShapeCalibrationStatus ShapeCalibrationStatus
        {
            get
            {
                // The getter returns the current effective value from the property system, cast to
                // TemplateShapeCalibrationStatus. It is the type's default until the parent binds
                // one.
                return (TemplateShapeCalibrationStatus)this.GetValue(ShapeCalibrationStatusProperty);
            }
            set
            {
                // The setter has no callback attached. Replacing the object updates only the
                // bindings that target this property itself.
                this.SetValue(ShapeCalibrationStatusProperty, value);
            }
        }

        #endregion Properties

        #region Fields

        /// <summary>
        /// Contains the description of the dependency property
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsRectangularShapeProperty = System.Windows.DependencyProperty.Register(
                "IsRectangularShape",
                typeof(bool),
                typeof(SingleShapeCalibrationStatusControl));

        /// <summary>
        /// Contains the description of the dependency property
        /// </summary>
        public static readonly System.Windows.DependencyProperty ShapeCalibrationStatusProperty = System.Windows.DependencyProperty.Register(
                "ShapeCalibrationStatus",
                typeof(TemplateShapeCalibrationStatus),
                typeof(SingleShapeCalibrationStatusControl));

        #endregion Fields
    } // SingleShapeCalibrationStatusControl

} // Zenlelio.Micro.Acquisition.Controls
