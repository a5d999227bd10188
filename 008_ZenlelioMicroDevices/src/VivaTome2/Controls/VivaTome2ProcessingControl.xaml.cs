/*
 * Code-behind for the processing user control. It loads its XAML in the constructor and adds one
 * boolean dependency property, IsLiveModeVisible, which defaults to true and can be set by
 * binding, style or code.
 */
namespace Zenlelio.Micro.Devices.VivaTome2.Controls
{
    using System.Windows;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Reflection;
    using ViewModels;

    /// <summary>
    /// Provide a processing control for the VivaTome2 processing tab.
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class VivaTome2ProcessingControl : ExtendedUserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VivaTome2ProcessingControl"/> class.
        /// </summary>
        public VivaTome2ProcessingControl()
        {
            this.InitializeComponent();
        }

        #region IsLiveModeVisible Property

        /// <summary>
        /// Identifies the <see cref="IsLiveModeVisible"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsLiveModeVisibleProperty =
            DependencyProperty.Register("IsLiveModeVisible",
            typeof(bool),
            typeof(VivaTome2ProcessingControl),
            new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Gets or sets the IsLiveModeVisible.
        /// </summary>
        /// <value>
        /// The IsLiveModeVisible.
        /// </value>
        public bool IsLiveModeVisible
        {
            // The wrapper only forwards to GetValue and SetValue, so a value set by a binding or
            // style is seen here too; extra logic belongs in property metadata, not in these
            // accessors.
            get { return (bool)GetValue(IsLiveModeVisibleProperty); }
            set { SetValue(IsLiveModeVisibleProperty, value); }
        }
        #endregion
    }
}
