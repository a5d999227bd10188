/*
 * Builds a ContentControl from its XAML markup and adds one ClippingPlanePresentationMode
 * dependency property. The markup can read that property to choose what it shows, and the code
 * here holds no other state.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>
    /// Interaction logic for MiscellaneousClippingPlanePresentationMode.xaml
    /// </summary>
    public partial class MiscellaneousClippingPlanePresentationMode : ContentControl
    {
        /// <summary>
        /// Starts as ClippingPlanePresentationMode.Standard and registers no change callback, so a
        /// new value has no effect in this code-behind.
        /// </summary>
        public static readonly DependencyProperty ClippingPlanePresentationModeProperty = 
            DependencyProperty.Register("ClippingPlanePresentationMode", typeof (ClippingPlanePresentationMode), typeof (MiscellaneousClippingPlanePresentationMode), new UIPropertyMetadata(ClippingPlanePresentationMode.Standard));

        #region constructor

        public MiscellaneousClippingPlanePresentationMode()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The property has the same name as its enum type, and C# still resolves the cast in the
        /// getter to the type.
        /// </summary>
        public ClippingPlanePresentationMode ClippingPlanePresentationMode
        {
            get { return (ClippingPlanePresentationMode) GetValue(ClippingPlanePresentationModeProperty); }
            set { SetValue(ClippingPlanePresentationModeProperty, value); }
        }

        #endregion
    }
}
