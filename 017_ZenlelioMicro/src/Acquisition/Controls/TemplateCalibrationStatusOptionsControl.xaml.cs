/*
 * Hosts the option panel of the template calibration status tile. All of its content and bindings
 * are defined in XAML; the constructor only builds it.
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
    /// Interaction logic for TemplateCalibrationStatusOptionsControl.xaml
    /// </summary>
    public partial class TemplateCalibrationStatusOptionsControl : ExtendedUserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the TemplateCalibrationStatusOptionsControl class.
        /// </summary>
        public TemplateCalibrationStatusOptionsControl()
        {
            // Without this call the XAML-defined children are never created and the control stays
            // empty.
            InitializeComponent();
        }

        #endregion Constructors
    } // TemplateCalibrationStatusOptionsControl

} // Zenlelio.Micro.Acquisition.Controls
