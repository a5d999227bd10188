/*
 * Shows the calibration status of the four corner containers of a sample carrier, plus one flag
 * for whether the shapes are rectangular. The parent binds one TemplateShapeCalibrationStatus per
 * corner and the flag to the dependency properties below. The XAML presumably forwards each
 * corner's status to a single-shape status control. All five properties are registered without
 * metadata, so no code here runs when they change. Each corner is independent: setting one never
 * touches the others.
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
    /// Interaction logic for TemplateCalibrationStatusControl.xaml
    /// </summary>
    public partial class TemplateCalibrationStatusControl : ExtendedUserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the TemplateCalibrationStatusControl class.
        /// </summary>
        public TemplateCalibrationStatusControl()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets/sets the HasRectangularShapesProperty property
        /// </summary>
        public bool HasRectangularShapes
        {
            get
            {
                // The property is registered without metadata, so it reads false until it is set
                // or bound.
                return (bool)this.GetValue(HasRectangularShapesProperty);
            }
            set
            {
                // The value is stored only. Whatever the XAML does with the flag, for all corners
                // at once, is driven by bindings on this property.
                this.SetValue(HasRectangularShapesProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the UpperLeftShapeCalibrationStatusProperty property
        /// </summary>
        public TemplateShapeCalibrationStatus UpperLeftShapeCalibrationStatus
        {
            get
            {
                // The upper-left status is read from its own dependency property. It is the type's
                // default until the parent supplies one.
                return (TemplateShapeCalibrationStatus)this.GetValue(UpperLeftShapeCalibrationStatusProperty);
            }
            set
            {
                // The value is stored only. No callback checks it against the other corners.
                this.SetValue(UpperLeftShapeCalibrationStatusProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the UpperRightShapeCalibrationStatusProperty property
        /// </summary>
        public TemplateShapeCalibrationStatus UpperRightShapeCalibrationStatus
        {
            get
            {
                // The upper-right status is read the same way and is likewise the type's default
                // until it is set.
                return (TemplateShapeCalibrationStatus)this.GetValue(UpperRightShapeCalibrationStatusProperty);
            }
            set
            {
                this.SetValue(UpperRightShapeCalibrationStatusProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the LowerLeftShapeCalibrationStatusProperty property
        /// </summary>
        public TemplateShapeCalibrationStatus LowerLeftShapeCalibrationStatus
        {
            get
            {
                // The lower-left status is read from its dependency property and is the type's
                // default until it is bound.
                return (TemplateShapeCalibrationStatus)this.GetValue(LowerLeftShapeCalibrationStatusProperty);
            }
            set
            {
                this.SetValue(LowerLeftShapeCalibrationStatusProperty, value);
            }
        }

        /// <summary>
        /// Gets/sets the LowerRightShapeCalibrationStatusProperty property
        /// </summary>
        public TemplateShapeCalibrationStatus LowerRightShapeCalibrationStatus
        {
            get
            {
                // The lower-right status is read from its dependency property. Because all four
                // corners share one pattern, a new corner needs a property, a registration and a
                // XAML binding together.
                return (TemplateShapeCalibrationStatus)this.GetValue(LowerRightShapeCalibrationStatusProperty);
            }
            set
            {
                this.SetValue(LowerRightShapeCalibrationStatusProperty, value);
            }
        }

        #endregion Properties

        #region Fields

        /// <summary>
        /// Contains the description of the dependency property
        /// </summary>
        public static readonly System.Windows.DependencyProperty HasRectangularShapesProperty = System.Windows.DependencyProperty.Register(
                "HasRectangularShapes",
                typeof(bool),
                typeof(TemplateCalibrationStatusControl));

        /// <summary>
        /// Contains the description of the dependency property
        /// </summary>
        public static readonly System.Windows.DependencyProperty UpperLeftShapeCalibrationStatusProperty = System.Windows.DependencyProperty.Register(
                "UpperLeftShapeCalibrationStatus",
                typeof(TemplateShapeCalibrationStatus),
                typeof(TemplateCalibrationStatusControl));

        /// <summary>
        /// Contains the description of the dependency property
        /// </summary>
        public static readonly System.Windows.DependencyProperty UpperRightShapeCalibrationStatusProperty = System.Windows.DependencyProperty.Register(
                "UpperRightShapeCalibrationStatus",
                typeof(TemplateShapeCalibrationStatus),
                typeof(TemplateCalibrationStatusControl));

        /// <summary>
        /// Contains the description of the dependency property
        /// </summary>
        public static readonly System.Windows.DependencyProperty LowerLeftShapeCalibrationStatusProperty = System.Windows.DependencyProperty.Register(
                "LowerLeftShapeCalibrationStatus",
                typeof(TemplateShapeCalibrationStatus),
                typeof(TemplateCalibrationStatusControl));

        /// <summary>
        /// Contains the description of the dependency property
        /// </summary>
        public static readonly System.Windows.DependencyProperty LowerRightShapeCalibrationStatusProperty = System.Windows.DependencyProperty.Register(
                "LowerRightShapeCalibrationStatus",
                typeof(TemplateShapeCalibrationStatus),
                typeof(TemplateCalibrationStatusControl));

        #endregion Fields
    } // TemplateCalibrationStatusControl

} // Zenlelio.Micro.Acquisition.Controls
