/*
 * Code-behind for a changer panel that lets a user pick a list position by pressing the mouse
 * elsewhere and releasing it over an item, besides ordinary clicks; a flag set on mouse down tells
 * the two cases apart.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices.Mtb.Controls
{
    /// <summary>
    /// Interaction logic for ChangerControl.xaml
    /// </summary>
    public partial class ChangerControl : ExtendedUserControl, IPopupQuickSetting
    {
        public static readonly DependencyProperty ChangerElementFilterProperty = DependencyProperty.Register("ChangerElementFilter", typeof(string), typeof(ChangerControl), new FrameworkPropertyMetadata(string.Empty));
        /// <summary>
        /// True from any mouse press inside the control until the next left-button release.
        /// </summary>
        private bool isMousePressedDirectlyOverControl;

        public ChangerControl()
        {
            InitializeComponent();
        }

        public string ChangerElementFilter
        {
            get { return (string)GetValue(ChangerElementFilterProperty); }
            set { SetValue(ChangerElementFilterProperty, value); }
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            isMousePressedDirectlyOverControl = true;
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            // Only a release with no press inside the control selects here; an ordinary click is
            // left to the list box. For example, pressing outside, dragging over the third item
            // and releasing makes that item's data the selection.
            if (!isMousePressedDirectlyOverControl)
            {
                var position = e.GetPosition(changerListBox);
                var hitResult = changerListBox.InputHitTest(position);
                if (hitResult == null)
                {
                    return;
                }

                var listBoxItem = ExtendedVisualTreeHelper.FindVisualParent(hitResult as DependencyObject, typeof(ListBoxItem), false) as ListBoxItem;
                if (listBoxItem == null)
                {
                    return;
                }

                changerListBox.SelectedItem = listBoxItem.DataContext;
            }
            // The early returns happen only when the flag is already false, so after any release
            // it is false.
            isMousePressedDirectlyOverControl = false;
        }
    }
}
