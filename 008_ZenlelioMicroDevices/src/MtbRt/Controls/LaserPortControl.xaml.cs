/*
 * Code-behind for a laser port view that keeps its DataContext as a LaserPortViewModel, or null
 * for another type, and exposes a BlankingVisibility dependency property that a host can set or
 * bind.
 */
namespace Zenlelio.Micro.Devices.MtbRt.Controls {
    using System.Windows;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Devices.MtbRt.ViewModels;

    public partial class LaserPortControl : ExtendedUserControl
    {
        /// <summary>
        /// CLR wrapper over BlankingVisibilityProperty; bindings and styles write the dependency
        /// property directly, so logic added to these accessors would not run for them.
        /// </summary>
        public System.Windows.Visibility BlankingVisibility
        {
            get { return (System.Windows.Visibility)GetValue(BlankingVisibilityProperty); }
            set { SetValue(BlankingVisibilityProperty, value); }
        }


        private LaserPortViewModel laserPortViewModel;

        public LaserPortControl() {
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(this.LaserPortControl_DataContextChanged);
            InitializeComponent();
        }

        private void LaserPortControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            this.laserPortViewModel = this.DataContext as LaserPortViewModel;
        }

        /// <summary>
        /// Defaults to Visible, so the blanking part shows unless a host sets or binds another
        /// value.
        /// </summary>
        public static readonly System.Windows.DependencyProperty BlankingVisibilityProperty =
        System.Windows.DependencyProperty.Register("BlankingVisibility", typeof(System.Windows.Visibility), typeof(LaserPortControl),
        new System.Windows.FrameworkPropertyMetadata(System.Windows.Visibility.Visible));

    }
}
