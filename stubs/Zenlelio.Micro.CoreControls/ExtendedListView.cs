// Stand-in for ExtendedListView of the absent control library Zenlelio.Micro.CoreControls: a ListView with an optional list control bar and heading.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public class ExtendedListView : ListView
    {
        public static readonly DependencyProperty IsListControlEnabledProperty =
            DependencyProperty.Register("IsListControlEnabled", typeof(bool), typeof(ExtendedListView), new PropertyMetadata(false));

        public static readonly DependencyProperty IsHeadingEnabledProperty =
            DependencyProperty.Register("IsHeadingEnabled", typeof(bool), typeof(ExtendedListView), new PropertyMetadata(false));

        public static readonly DependencyProperty AllowInternalDropProperty =
            DependencyProperty.Register("AllowInternalDrop", typeof(bool), typeof(ExtendedListView), new PropertyMetadata(false));

        /// <summary>
        /// Whether items of the list itself may be dropped onto it (drag handlers keep their drop effect then).
        /// </summary>
        public bool AllowInternalDrop
        {
            get { return (bool)GetValue(AllowInternalDropProperty); }
            set { SetValue(AllowInternalDropProperty, value); }
        }

        /// <summary>
        /// Whether the bar of list controls under the list is shown.
        /// </summary>
        public bool IsListControlEnabled
        {
            get { return (bool)GetValue(IsListControlEnabledProperty); }
            set { SetValue(IsListControlEnabledProperty, value); }
        }

        /// <summary>
        /// The buttons of the list control bar.
        /// </summary>
        public Collection<ListControlItem> ListControlItems { get; } = new Collection<ListControlItem>();

        /// <summary>
        /// Whether the heading above the list is shown.
        /// </summary>
        public bool IsHeadingEnabled
        {
            get { return (bool)GetValue(IsHeadingEnabledProperty); }
            set { SetValue(IsHeadingEnabledProperty, value); }
        }
    }
}
