/*
 * Rebuilds a set of ToolBoxControl items into one grid and animates each section's list row open
 * or shut when its divider is clicked. At initialization it moves every item's label, splitter and
 * list into a new grid with a 28-pixel row and a proportional row per item. It then places that
 * grid in this control's cell of the parent grid. Once loaded, it records each row's starting
 * height in pixels and as a share of the total. A click starts a half-second height animation on
 * one list row; when it completes, that row gets a star height and every other list row returns to
 * its starting share.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// It animates the size of the toolbox child items when clicking them.
    /// </summary>
    public class AnimationToolBoxControl : ItemsControl
    {
        #region Private Fields
        /// <summary>
        /// Built in Initialized and holds all sections. It stays null when there are no items or
        /// the parent is not a Grid, which makes Loaded return early.
        /// </summary>
        private Grid newGrid;
        private Grid rootGrid;
        private GridLengthAnimation gridAnimation;
        private Duration animationDuration;
        /// <summary>
        /// Starting pixel height per row, indexed like newGrid.RowDefinitions. It is the target
        /// height when a collapsed row is expanded.
        /// </summary>
        private List<double> initActualRowHeightList;
        /// <summary>
        /// Share of the total height per row, later used as a star weight: a 150-pixel row in a
        /// 600-pixel grid gives 0.25.
        /// </summary>
        private List<double> initRowHeightList;
        /// <summary>
        /// This and labelRowId are set by the latest DoAnimation and read again in
        /// GridAnimation_Completed, so only one click's rows are tracked at a time.
        /// </summary>
        private int currentRowId;
        private int labelRowId;
        #endregion

        #region Public Properties

        /// <summary>
        /// Read only during Initialized to decide whether dividers get the click handler, so set it
        /// in markup. It defaults to false.
        /// </summary>
        public bool IsAnimationEnabled
        {
            get { return (bool)GetValue(IsAnimationEnabledProperty); }
            set { SetValue(IsAnimationEnabledProperty, value); }
        }

        #endregion Public Properties

        #region Public Methods

        public AnimationToolBoxControl()
        {
            // Initialized fires before Loaded, so the grid is rebuilt before row heights are
            // measured.
            this.Initialized += new EventHandler(AnimationToolBoxControl_Initialized);
            this.Loaded += new RoutedEventHandler(AnimationToolBoxControl_Loaded);
        }

        #endregion Public Methods

        #region Private Methods

        private void AnimationToolBoxControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (newGrid == null || initActualRowHeightList != null)
            {
                return;
            }

            initActualRowHeightList = new List<double>(newGrid.RowDefinitions.Count);
            initRowHeightList = new List<double>();
            double gridHeight = 0;

            // Actual heights exist only after layout, which is why this runs on Loaded rather than
            // in Initialized.
            foreach (var row in newGrid.RowDefinitions)
            {
                gridHeight += row.ActualHeight;
            }

            for (int i = 0; i < newGrid.RowDefinitions.Count; i++)
            {
                RowDefinition row = newGrid.RowDefinitions[i];
                initActualRowHeightList.Add(row.ActualHeight);
                initRowHeightList.Add(row.ActualHeight / gridHeight);

                // Caps every row except the last, label rows included, at its starting height.
                // Splitter drags and expansions therefore cannot grow a row past its original
                // size.
                if (i < newGrid.RowDefinitions.Count - 1)
                {
                    row.MaxHeight = row.ActualHeight;
                }
            }
        }

        private void AnimationToolBoxControl_Initialized(object sender, System.EventArgs e)
        {
            int itemsNumber = base.Items.Count;

            // Without items or a Grid parent, no grid is built and the items stay where they are.
            if (itemsNumber < 1)
            {
                return;
            }

            rootGrid = (this.Parent) as Grid;

            if (rootGrid == null)
            {
                return;
            }

            newGrid = new Grid();

            // Two rows per item: even row 2k holds item k's label and splitter at 28 pixels, and
            // odd row 2k+1 holds its list at one star. For example, three items give rows 0 to 5.
            for (int i = 0; i < itemsNumber; i++)
            {
                RowDefinition row1 = new RowDefinition();
                row1.Height = new GridLength(28);
                newGrid.RowDefinitions.Add(row1);

                RowDefinition row2 = new RowDefinition();
                newGrid.RowDefinitions.Add(row2);
            }

            int newRowIndex = 0;
            // Items are copied first because the loop removes them from Items. Every item must be
            // a ToolBoxControl for the copy to succeed.
            ToolBoxControl[] items = new ToolBoxControl[itemsNumber];
            base.Items.CopyTo(items, 0);

            for (int i = 0; i < items.Length; i++)
            {
                ToolBoxControl item = items.GetValue(i) as ToolBoxControl;
                item = items[i];

                if (IsAnimationEnabled)
                {
                    item.MouseButtonStateChanged += AnimationToolBoxControl_MouseButtonEventHandler;
                }

                // Move item's content to new grid.
                base.Items.Remove(item);

                // Label, splitter and list are detached from their template grid before being
                // added to newGrid, because an element can have only one parent.
                Grid oldGrid = item.toolboxLabel.Parent as Grid;
                oldGrid.Children.Remove(item.toolboxLabel);
                oldGrid.Children.Remove(item.toolboxSplitter);
                oldGrid.Children.Remove(item.toolboxListView);
                rootGrid.Children.Remove(oldGrid);
                // Label and splitter share the even row. The post-increments put the list in the
                // next odd row and then move on to the next item's label row.
                Grid.SetRow(item.toolboxLabel, newRowIndex);
                Grid.SetRow(item.toolboxSplitter, newRowIndex++);
                Grid.SetRow(item.toolboxListView, newRowIndex++);

                item.toolboxLabel.Visibility = Visibility.Visible;
                item.toolboxSplitter.Visibility = Visibility.Visible;

                newGrid.Children.Add(item.toolboxLabel);
                newGrid.Children.Add(item.toolboxSplitter);
                newGrid.Children.Add(item.toolboxListView);

                if (!IsAnimationEnabled)
                {
                    item.toolboxSplitter.Cursor = System.Windows.Input.Cursors.Arrow;
                }
            }

            // newGrid takes this control's cell in the parent grid.
            int currentColomnIndex = Grid.GetColumn(this);
            int currentRowIndex = Grid.GetRow(this);
            Grid.SetColumn(newGrid, currentColomnIndex);
            Grid.SetRow(newGrid, currentRowIndex);
            rootGrid.Children.Add(newGrid);

            // One animation object is created here and reused for every click.
            InitAnimation();
        }

        /// <summary>
        /// The sender is the clicked splitter passed on by ToolBoxControl; its grid row identifies
        /// the section.
        /// </summary>
        private void AnimationToolBoxControl_MouseButtonEventHandler(Object sender, MouseButtonEventArgs e)
        {
            DoAnimation(ref sender);
        }

        private void InitAnimation()
        {
            gridAnimation = new GridLengthAnimation();
            // Half a second per expand or collapse.
            animationDuration = new Duration(TimeSpan.Parse("0:0:0.5"));
            gridAnimation.Duration = animationDuration;
            gridAnimation.Completed += GridAnimation_Completed;
        }

        private void DoAnimation(ref object sender)
        {
            UIElement s = sender as UIElement;
            labelRowId = Grid.GetRow(s);

            // Only even rows hold labels, so a sender in an odd row is ignored.
            if (labelRowId % 2 != 0)
            {
                return;
            }

            currentRowId = labelRowId + 1;
            RowDefinition rowbinintoCurrent = newGrid.RowDefinitions[currentRowId];
            double currentHeight = rowbinintoCurrent.ActualHeight;

            RowDefinition row = newGrid.RowDefinitions[labelRowId];
            double labelHeight = row.ActualHeight;
            double delta = labelHeight;

            // A list row no taller than its label counts as collapsed. At 0 pixels it animates
            // back to its starting height, say 150; at 150 it animates down to 0.
            if (currentHeight <= delta)
            {
                // Need to be expanded.
                gridAnimation.From = currentHeight;
                gridAnimation.To = initActualRowHeightList[currentRowId];
            }
            else
            {
                // Need to be shrunk.
                gridAnimation.From = currentHeight;
                gridAnimation.To = 0;
            }

            rowbinintoCurrent.BeginAnimation(RowDefinition.HeightProperty, gridAnimation);
        }

        private void GridAnimation_Completed(Object sender, EventArgs e)
        {
            // The row is judged again after the animation. If it is taller than its label, it gets
            // its starting share as a star weight (for example 0.25); otherwise it gets 0 stars.
            RowDefinition rowBindingTocurrent = newGrid.RowDefinitions[currentRowId];
            double currentHeight = rowBindingTocurrent.ActualHeight;
            RowDefinition label = newGrid.RowDefinitions[labelRowId];
            double labelHeight = label.ActualHeight;
            double delta = currentHeight > labelHeight ?
                initRowHeightList[currentRowId] : 0;
            rowBindingTocurrent.Height = new GridLength(delta, GridUnitType.Star);
            // Removing the animation after Height is set lets the new star height show instead of
            // the animation's held end value.
            rowBindingTocurrent.BeginAnimation(RowDefinition.HeightProperty, null);

            int index = 0;

            // Every other list row returns to its starting share, undoing splitter drags. Label
            // rows keep their 28 pixels.
            foreach (RowDefinition row in newGrid.RowDefinitions)
            {
                if (row != rowBindingTocurrent)
                {
                    if (index % 2 != 0)
                    {
                        row.Height = new GridLength(initRowHeightList[index], GridUnitType.Star);
                    }
                }

                index++;
            }
        }
        #endregion Private Methods

        #region Dependency properties
        public static DependencyProperty IsAnimationEnabledProperty =
            DependencyProperty.Register("IsAnimationEnabled", typeof(bool), typeof(AnimationToolBoxControl));
        #endregion Dependency properties
    }
}
