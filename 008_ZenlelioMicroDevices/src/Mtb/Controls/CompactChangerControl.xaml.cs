/*
 * Changer panel that loads its XAML layout, takes part in popup quick settings through
 * IPopupQuickSetting, and exposes one bindable string, ChangerElementFilter.
 */
namespace Zenlelio.Micro.Devices.Mtb.Controls
{
    using System.Windows;

    using Zenlelio.Micro.CoreControls;

    /// <summary>
    /// Interaction logic for CompactChangerControl.xaml
    /// </summary>
    public partial class CompactChangerControl : IPopupQuickSetting
    {
        /// <summary>
        /// Registered as a dependency property so XAML can bind or style it; the metadata default
        /// is string.Empty, so reading it before any set gives an empty string rather than null.
        /// </summary>
        public static readonly DependencyProperty ChangerElementFilterProperty = DependencyProperty.Register(
            "ChangerElementFilter", typeof(string), typeof(CompactChangerControl), new FrameworkPropertyMetadata(string.Empty));

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CompactChangerControl"/> class.
        /// </summary>
        public CompactChangerControl()
        {
            InitializeComponent();
        }

        #endregion Constructor

        /// <summary>
        /// Bindings and styles call GetValue and SetValue directly and skip this wrapper, so logic
        /// placed in it would not run for them.
        /// </summary>
        public string ChangerElementFilter
        {
            get { return (string) GetValue(ChangerElementFilterProperty); }
            set { SetValue(ChangerElementFilterProperty, value); }
        }
    }
}
