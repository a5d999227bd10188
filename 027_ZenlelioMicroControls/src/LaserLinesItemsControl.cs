/*
 * Lets a list of laser lines inside a TreeView reuse the line collection shown for its parent tree
 * item. An unnamed instance climbs the visual tree past its own TreeViewItem to the next
 * TreeViewItem above. It then searches that item's visuals, without entering nested items, for an
 * instance named "LaserLinesDummy" and copies its ItemsSource. Changing any dependency property of
 * an instance reruns this lookup. Item changes on an instance scan its enclosing TreeViewItem for
 * unnamed instances and make them repeat the lookup.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.Specialized;

namespace Zenlelio.Micro.Controls
{
    public class LaserLinesItemsControl : ItemsControl
    {
        #region Dependency properties
        public static readonly DependencyProperty LaserLinesProperty =
            DependencyProperty.Register("LaserLines", typeof(LaserLineList), typeof(LaserLinesItemsControl), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));
        public static readonly DependencyProperty MinWaveLengthProperty =
            DependencyProperty.Register("MinWaveLength", typeof(double), typeof(LaserLinesItemsControl), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));
        public static readonly DependencyProperty MaxWaveLengthProperty =
            DependencyProperty.Register("MaxWaveLength", typeof(double), typeof(LaserLinesItemsControl), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));
        public static readonly DependencyProperty CenterWaveLengthProperty =
            DependencyProperty.Register("CenterWaveLength", typeof(double), typeof(LaserLinesItemsControl), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));
        public static readonly DependencyProperty BandWidthProperty =
            DependencyProperty.Register("BandWidth", typeof(double), typeof(LaserLinesItemsControl), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));
        public static readonly DependencyProperty MinPixelProperty =
            DependencyProperty.Register("MinPixel", typeof(double), typeof(LaserLinesItemsControl), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));
        public static readonly DependencyProperty MaxPixelProperty =
            DependencyProperty.Register("MaxPixel", typeof(double), typeof(LaserLinesItemsControl), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));
        #endregion

        [Bindable(true)]
        public LaserLineList LaserLines
        {
            get { return (LaserLineList)GetValue(LaserLinesProperty); }
            set { SetValue(LaserLinesProperty, value); }
        }
        public double CenterWaveLength
        {
            get { return (double)GetValue(CenterWaveLengthProperty); }
            set { SetValue(CenterWaveLengthProperty, value); }
        }
        public double BandWidth
        {
            get { return (double)GetValue(BandWidthProperty); }
            set { SetValue(BandWidthProperty, value); }
        }
        public double MinWaveLength
        {
            get { return (double)GetValue(MinWaveLengthProperty); }
            set { SetValue(MinWaveLengthProperty, value); }
        }
        public double MaxWaveLength
        {
            get { return (double)GetValue(MaxWaveLengthProperty); }
            set { SetValue(MaxWaveLengthProperty, value); }
        }
        public double MinPixel
        {
            get { return (double)GetValue(MinPixelProperty); }
            set { SetValue(MinPixelProperty, value); }
        }
        public double MaxPixel
        {
            get { return (double)GetValue(MaxPixelProperty); }
            set { SetValue(MaxPixelProperty, value); }
        }
        #region Dependency property handler
        /// <summary>
        /// Only an unnamed instance copies lines; the dummy and any other named instance leave
        /// their ItemsSource alone. The first loop stops at the nearest TreeViewItem ancestor, and
        /// the second continues from there to the next TreeViewItem above it, so the search starts
        /// at the parent tree item. If either ancestor is missing, testcontainer ends as null and
        /// nothing is searched.
        /// </summary>
        private void GetLaserLinesFromParent()
        {
            if (this.Name == "")
            {
                DependencyObject testcontainer = this;
                while (testcontainer != null)
                {
                    testcontainer = VisualTreeHelper.GetParent(testcontainer);
                    if (testcontainer is TreeViewItem)
                        break;
                }

                while (testcontainer != null)
                {
                    testcontainer = VisualTreeHelper.GetParent(testcontainer);
                    if (testcontainer is TreeViewItem)
                        break;
                }
                if (testcontainer != null)
                    EnumVisual(testcontainer as Visual);
            }
        }

        /// <summary>
        /// Returns the nearest TreeViewItem ancestor, or null when the control is not inside one.
        /// </summary>
        private Visual GetTreeViewItemParent()
        {
            DependencyObject testcontainer = this;
            while (testcontainer != null)
            {
                testcontainer = VisualTreeHelper.GetParent(testcontainer);
                if (testcontainer is TreeViewItem)
                    break;
            }
            if (testcontainer != null)
                return testcontainer as Visual;
            return null;
        }

        /// <summary>
        /// Recursive depth-first search that does not enter nested TreeViewItems; every dummy found
        /// assigns ItemsSource, so the last match in visit order wins.
        /// </summary>
        public void EnumVisual(Visual myVisual)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(myVisual); i++)
            {
                Visual childVisual = (Visual)VisualTreeHelper.GetChild(myVisual, i);
                if (childVisual is LaserLinesItemsControl)
                {
                    if ((childVisual as LaserLinesItemsControl).Name == "LaserLinesDummy")
                    {
                        // The reference to the same collection is assigned, so both controls read
                        // from one source.
                        this.ItemsSource = (childVisual as LaserLinesItemsControl).ItemsSource;
                    }
                }
                // Stopping at TreeViewItems keeps the search inside the parent item's own visuals,
                // away from its child items.
                if (!(childVisual is TreeViewItem))
                    EnumVisual(childVisual);
            }
        }

        /// <summary>
        /// Depth-first search for unnamed instances to refresh, and unlike EnumVisual it also
        /// enters nested TreeViewItems. When one is found among a node's children it is refreshed
        /// and not descended into, and the rest of that node's children are skipped. The callers
        /// above still scan their own remaining children. A null start, as for a control outside
        /// any tree item, does nothing.
        /// </summary>
        public void EnumVisual1(Visual myVisual, NotifyCollectionChangedEventArgs e)
        {
            if (myVisual == null)
                return;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(myVisual); i++)
            {
                Visual childVisual = (Visual)VisualTreeHelper.GetChild(myVisual, i);
                if (childVisual is LaserLinesItemsControl)
                {
                    if ((childVisual as LaserLinesItemsControl).Name == "")
                    {
                        (childVisual as LaserLinesItemsControl).GetLaserLinesFromParent();
                        return;
                    }
                }
                EnumVisual1(childVisual, e);
            }
        }

        /// <summary>
        /// When this control's items change, the unnamed instances that EnumVisual1 finds below its
        /// nearest TreeViewItem, including those inside nested items, repeat their lookup.
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            Visual parent = GetTreeViewItemParent();
            EnumVisual1(parent, e);
        }

        /// <summary>
        /// Shared by all seven properties, so a change to any one of them runs
        /// GetLaserLinesFromParent.
        /// </summary>
        private static void StyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LaserLinesItemsControl)d).UpdateStyle(e.Property.Name);
        }

        private void UpdateStyle(string Name)
        {
            GetLaserLinesFromParent();
        }
        #endregion
    }
}
