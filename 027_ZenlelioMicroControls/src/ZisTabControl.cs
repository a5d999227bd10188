/*
 * Extends the WPF TabControl so that a horizontal tab header strip scrolls sideways when its tabs
 * are wider than the space left beside the caption. Loaded handlers store the template parts in
 * fields: header panel, header grid, caption, the two plus/minus panels and the two repeat
 * buttons. Size, item and selection changes then recompute the layout. UpdateNeedPlusMinus decides
 * whether overflow exists and shows the scroll column and panels, UpdateVisibility counts the tabs
 * that fit from firstVisibleIndex, and UpdatePlusMinusEnabled shows the buttons from the strip's
 * TranslateTransform offset. MovePlus and MoveMinus shift that offset by one tab width, optionally
 * animated, and selecting a tab scrolls it into view first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Collections.Specialized;

namespace Zenlelio.Micro.Controls
{
    public partial class ZisTabControl : TabControl
    {
      #region dependency properties

      /// <summary>
      /// ShowTabItems Property
      /// </summary>
      public static readonly DependencyProperty ShowTabItemsProperty =
              DependencyProperty.Register("ShowTabItems", typeof(bool), typeof(ZisTabControl),
              new PropertyMetadata(true, StyleChanged));

      /// <summary>
      /// Gets or sets the ShowTabItems property.
      /// </summary>
      public bool ShowTabItems
      {
          // Setting this to false makes UpdateStyle turn the main border transparent, collapse
          // visible tab items and set both header heights to 0; setting it back to true makes
          // StyleChanged mark every header tab visible again. OnLayoutUpdated only moves the
          // selection while this is true.
          get { return (bool)GetValue(ShowTabItemsProperty); }
          set { SetValue(ShowTabItemsProperty, value); }
      }

        /// <summary>
        /// CornerSize Property
        /// </summary>
        public static readonly DependencyProperty CornerSizeProperty =
            DependencyProperty.Register("CornerSize", typeof(double), typeof(ZisTabControl),
                new PropertyMetadata(8.0, StyleChanged));

        /// <summary>
        /// Gets or sets the CornerSize property.
        /// </summary>
        public double CornerSize
        {
            // Defaults to 8.0; setting it only reruns StyleChanged and so UpdateStyle.
            get { return (double)GetValue(CornerSizeProperty); }
            set { SetValue(CornerSizeProperty, value); }
        }


      /// <summary>
      /// TabItemOverlap Property
      /// </summary>
      public static readonly DependencyProperty TabItemOverlapProperty =
          DependencyProperty.Register("TabItemOverlap", typeof(double), typeof(ZisTabControl),
              new PropertyMetadata(0.0, StyleChanged));

      /// <summary>
      /// Gets or sets the TabItemOverlap property.
      /// </summary>
      public double TabItemOverlap
      {
          // Defaults to 0.0 and is read back through GetRightOverLapWidth, which returns it only
          // when the header panel has children.
          get { return (double)GetValue(TabItemOverlapProperty); }
          set { SetValue(TabItemOverlapProperty, value); }
      }

      /// <summary>
      /// ClipToRoundCorner Property
      /// </summary>
      public static readonly DependencyProperty ClipToRoundCornerProperty =
              DependencyProperty.Register("ClipToRoundCorner", typeof(bool), typeof(ZisTabControl),
              new PropertyMetadata(false, StyleChanged));

      /// <summary>
      /// Gets or sets the ClipToRoundCorner property.
      /// </summary>
      public bool ClipToRoundCorner
      {
          // Read by RecalcLayout, not by StyleChanged, so toggling it changes the clip only on the
          // next size change or header grid load, not at the moment it is set.
          get { return (bool)GetValue(ClipToRoundCornerProperty); }
          set { SetValue(ClipToRoundCornerProperty, value); }
      }


      /// <summary>
      /// HeaderBackground Property
      /// </summary>
      public static readonly DependencyProperty HeaderBackgroundProperty =
          DependencyProperty.Register("HeaderBackground", typeof(Brush), typeof(ZisTabControl),
              new PropertyMetadata(StyleChanged));

      /// <summary>
      /// Gets or sets the HeaderBackground property.
      /// </summary>
      public Brush HeaderBackground
      {
          // Registered without a default value, so it starts as null; any change reruns
          // StyleChanged.
          get { return (Brush)GetValue(HeaderBackgroundProperty); }
          set { SetValue(HeaderBackgroundProperty, value); }
      }

      /// <summary>
      /// CaptionText Property
      /// </summary>
      public static readonly DependencyProperty CaptionTextProperty =
          DependencyProperty.Register("CaptionText", typeof(string), typeof(ZisTabControl),
              new PropertyMetadata(StyleChanged));

      /// <summary>
      /// Gets or sets the CaptionText property.
      /// </summary>
      public string CaptionText
      {
          // A null or empty value collapses the "TabControlText" caption in UpdateStyle. A
          // non-null value is copied into caption.Text by StyleChanged, OnControlLoaded and
          // OnCaptionLoaded, whichever runs after the caption part exists.
          get { return (string)GetValue(CaptionTextProperty); }
          set { SetValue(CaptionTextProperty, value); }
      }

      #endregion dependency properties

      #region data members

      /// <summary>
      /// Index in headerPanel.Children of the leftmost tab scrolled into view. MoveMinus increments
      /// it, MovePlus decrements it, and UpdateNeedPlusMinus resets it to 0 when the overflow state
      /// ends.
      /// </summary>
      private int firstVisibleIndex = 0;

      /// <summary>
      /// Number of tabs from firstVisibleIndex on whose summed widths fit the available width;
      /// UpdateVisibility resets and recounts it on each call.
      /// </summary>
      private int visibleCount = 0;

      /// <summary>
      /// Tab header strip set in OnHeaderPanelLoaded; the X of its TranslateTransform is the scroll
      /// offset, 0 or negative while scrolled left.
      /// </summary>
      private StackPanel headerPanel;

      /// <summary>
      /// Column 3 of this grid is the scroll column that is collapsed or restored; its ActualHeight
      /// drives both the caption font size and the clip radius.
      /// </summary>
      public Grid headerGrid;

      /// <summary>
      /// Shown and hidden together with plusMinusPanel0 by UpdateNeedPlusMinus. In
      /// SelectTabExecuted its visibility gates the loop that scrolls right with MoveMinus.
      /// </summary>
      private DockPanel plusMinusPanel;

      /// <summary>
      /// Its visibility gates the loop in SelectTabExecuted that scrolls left with MovePlus.
      /// </summary>
      private DockPanel plusMinusPanel0;

      /// <summary>
      /// Width of column 3 saved before UpdateNeedPlusMinus collapses it to 0, so the width can be
      /// restored once overflow is found.
      /// </summary>
      private GridLength OldColumn2Width;

      private TabControlCaption caption;

      private RepeatButton minusButton;

      private RepeatButton plusButton;

      private ContentPresenter ContentPanel;

      /// <summary>
      /// Remembers the geometry RecalcLayout assigned, so that turning ClipToRoundCorner off clears
      /// Clip only while it is still this geometry.
      /// </summary>
      private RectangleGeometry roundCornerClip;

      /// <summary>
      /// True while an animated move runs. Further animated moves return false until the
      /// storyboard's Completed handler clears it; non-animated moves ignore it.
      /// </summary>
      private bool inAnimation = false;

      /// <summary>
      /// Bound in the constructor; OnSearchClick's menu items invoke it with the chosen TabItem as
      /// parameter.
      /// </summary>
      private RoutedCommand selectTabCommand = new RoutedCommand();

      #endregion data members

      #region construction/destruction

      public ZisTabControl()
      {
          this.InitializeComponent();
          // LayoutUpdated fires after every layout pass, so the hidden-selection check below runs
          // often.
          this.LayoutUpdated += new EventHandler(OnLayoutUpdated);
          this.CommandBindings.Add(new CommandBinding(selectTabCommand, SelectTabExecuted, SelectTabCanExecute));
      }

      /// <summary>
      /// When ShowTabItems is on and the first selected ZisTabItem found is not Visible, selects
      /// the first Visible ZisTabItem instead. Example: items [A collapsed and selected, B visible]
      /// makes B selected. The outer loop stops after that first selected hidden item, whether or
      /// not a replacement was found.
      /// </summary>
      public void OnLayoutUpdated(object sender, EventArgs e)
      {
        if(ShowTabItems)
        {
          for(int i = 0; i < Items.Count; i++)
          {
            ZisTabItem item = Items[i] as ZisTabItem;
            if(item != null && item.Visibility != Visibility.Visible && item.IsSelected == true)
            {
              for(int j = 0; j < Items.Count; j++)
              {
                ZisTabItem tempItem = Items[j] as ZisTabItem ;
                if(tempItem != null && tempItem.Visibility == Visibility.Visible)
                {
                  tempItem.IsSelected = true;
                  break;
                }
              }
              break;
            }
          }
        }
      }

      #endregion construction/destruction
      #region overwritings

      protected override void OnSelectionChanged(SelectionChangedEventArgs e)
      {
          base.OnSelectionChanged(e);

          // Runs after the base call so that IsSelected already reflects the new selection when
          // the margins are chosen.
          UpdateMargins();

          // The container of the new selection is passed as sender with null args, which makes
          // SelectTabExecuted take the tab from sender and scroll it into view.
          TabItem current = ItemContainerGenerator.ContainerFromItem(SelectedItem) as TabItem;
          SelectTabExecuted(current, null);
      }

      /// <summary>
      /// Only for Top and Bottom placement. The first child gets margin 0 when selected and right
      /// 0.8 otherwise; later selected tabs get left -0.8 so they overlap the gap, and others get
      /// right 0.8. Example with tab 1 selected among three: (0,0,0.8,0), (-0.8,0,0,0),
      /// (0,0,0.8,0). The index i counts all children, not only TabItems.
      /// </summary>
      public void UpdateMargins()
      {
          if (headerPanel == null)
          {
              return;
          }

          for (int i = 0; i < headerPanel.Children.Count; i++)
          {
              if (headerPanel.Children[i] is TabItem)
              {
                  TabItem tabItem = headerPanel.Children[i] as TabItem;

                  if (tabItem != null && tabItem.Visibility == Visibility.Visible)
                  {
                      if (TabStripPlacement != Dock.Left && TabStripPlacement != Dock.Right)
                      {
                          if (i == 0)
                          {
                              if (tabItem.IsSelected)
                              {
                                  tabItem.Margin = new Thickness(0, 0, 0, 0);
                              }
                              else
                              {
                                  //not selected
                                  tabItem.Margin = new Thickness(0, 0, 0.8, 0);
                              }
                          }
                          else
                          {
                              if (tabItem.IsSelected)
                              {
                                  //selected
                                  tabItem.Margin = new Thickness(-0.8, 0, 0, 0);
                              }
                              else
                              {
                                  //not selected
                                  tabItem.Margin = new Thickness(0, 0, 0.8, 0);
                              }
                          }
                      }
                  }
              }
          }
      }

      /// <summary>
      /// Looks up template parts by name on every call. Nothing here changes tab items or heights
      /// while ShowTabItems is true; when it is false, every visible horizontal tab is collapsed
      /// and both header heights are set to 0.
      /// </summary>
      public void UpdateStyle()
      {
        if(this.Template.FindName("TabControlText", this) != null)
        {
          if(CaptionText == "" || CaptionText == null)
          {
            (this.Template.FindName("TabControlText",this) as TabControlCaption).Visibility = Visibility.Collapsed ;
          }
          else
          {
            (this.Template.FindName("TabControlText",this) as TabControlCaption).Visibility = Visibility.Visible ;
          }
        }

        if(!ShowTabItems)
        {
          if(this.Template.FindName("MainBorder", this) != null)
          {
            (this.Template.FindName("MainBorder", this) as Border).BorderBrush = new SolidColorBrush(Colors.Transparent);
            (this.Template.FindName("MainBorder", this) as Border).Background = new SolidColorBrush(Colors.Transparent);
          }
        }

        if (headerPanel != null)
        {
            // Marks whether the first visible horizontal tab has been met; while ShowTabItems is
            // false, both branches below collapse the tab and zero the heights.
            bool firstVisibleItem = false;
            for (int i = 0; i < headerPanel.Children.Count; i++)
            {
                if (headerPanel.Children[i] is TabItem)
                {
                    TabItem tabItem = headerPanel.Children[i] as TabItem;

                  if(tabItem != null && tabItem.Visibility == Visibility.Visible && TabStripPlacement != Dock.Left && TabStripPlacement != Dock.Right)
                    {
                        if (firstVisibleItem)
                        {
                          if(!ShowTabItems)
                          {
                            headerGrid.Height = 0;
                            headerPanel.Height = 0;
                            tabItem.Visibility = Visibility.Collapsed;
                          }
                        }
                        else
                        {
                            firstVisibleItem = true;

                            if (!ShowTabItems)
                            {
                                tabItem.Visibility = Visibility.Collapsed;
                                headerPanel.Height = 0;
                                headerGrid.Height = 0;
                            }
                        }
                    }
                }
            }
        }
      }

      #endregion overwritings
      #region static members

      /// <summary>
      /// Shared change callback for all the style properties above. It reapplies the style, marks
      /// every header child visible when ShowTabItems turns on, then copies the caption text.
      /// </summary>
      private static void StyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
          ZisTabControl tabControl = d as ZisTabControl;
          tabControl.UpdateStyle();
          if (e.Property == ShowTabItemsProperty && tabControl.ShowTabItems)
          {
              tabControl.AllTabItemsVisible();
          }
          // Skipped until OnCaptionLoaded has stored the caption, and that handler then does the
          // same copy.
          if(tabControl.caption != null && tabControl.CaptionText != null)
          {
            tabControl.caption.Text = (string) tabControl.CaptionText.Clone();
          }
      }

      #endregion static members
      #region private methods
      /// <summary>
      /// Sets the caption font size to 40% of the header height scaled by 96/72. Example: a 30 px
      /// header gives 12 * 96 / 72 = 16. Heights below 1, such as a collapsed header, are ignored
      /// so the font is not set to 0. Callers check caption, and headerGrid must already be loaded.
      /// </summary>
      private void UpdateFontSize()
      {
        if(caption.FontSize != headerGrid.ActualHeight * 0.4 * 96 / 72 && headerGrid.ActualHeight >= 1)
        {
          caption.FontSize = headerGrid.ActualHeight * 0.4 * 96 / 72;
        }
      }
      #endregion private methods
      #region eventhandler

      /// <summary>
      /// base.OnItemsChanged runs first; then the overflow state and caption size are recomputed.
      /// </summary>
      protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
      {
          base.OnItemsChanged(e);
          // Adding or removing tabs changes the total strip width, so the overflow state is
          // rechecked before the visible range.
          UpdateNeedPlusMinus();
          UpdateVisibility(true);
          if (caption != null)
          {
            // The caption font only follows the header height in the horizontal placements.
            if(this.TabStripPlacement == Dock.Top || this.TabStripPlacement == Dock.Bottom)
            {
              UpdateFontSize();
            }
          }
      }

      /// <summary>
      /// Sets every TabItem in the header strip to Visible, including tabs that were hidden by
      /// other means.
      /// </summary>
      private void AllTabItemsVisible()
      {
            if (headerPanel != null)
            {
                for (int i = 0; i < headerPanel.Children.Count; i++)
                {
                    TabItem tabItem = headerPanel.Children[i] as TabItem;
                    if (tabItem != null)
                    {
                        tabItem.Visibility = Visibility.Visible;
                    }
                }
            }
      }

      /// <summary>
      /// Returns 0 for an empty header panel and TabItemOverlap otherwise; headerPanel must already
      /// be loaded.
      /// </summary>
      private double GetRightOverLapWidth(TabItem value)
      {
          if (headerPanel.Children.Count == 0)
          {
              return 0;
          }
          return TabItemOverlap;
      }

      /// <summary>
      /// CalcMaxWidth subtracts the caption width, so a resized caption changes how many tabs fit.
      /// </summary>
      private void OnCaptionSizeChanged(object sender, SizeChangedEventArgs e)
      {
            UpdateNeedPlusMinus();
            UpdateVisibility(true);
            if (caption != null)
            {
              UpdateFontSize();
            }
      }

      private void OnSizeChanged(object sender, SizeChangedEventArgs e)
      {
          RecalcLayout();
      }

      /// <summary>
      /// Rebuilds the optional rounded clip, then reruns style, overflow and visible range.
      /// Example: a 24 px header with ClipToRoundCorner gives a clip of the full control size with
      /// radii of 12.
      /// </summary>
      private void RecalcLayout()
      {
          if (ClipToRoundCorner)
          {
              // A new geometry sized to the current ActualWidth and ActualHeight is made on each
              // call, so the clip follows the control's size.
              RectangleGeometry rect = new RectangleGeometry();
              rect.Rect = new Rect(0, 0, ActualWidth, ActualHeight);

              if (headerGrid != null)
              {
                  rect.RadiusX = headerGrid.ActualHeight / 2;
                  rect.RadiusY = headerGrid.ActualHeight / 2;
              }

              Clip = rect;
              roundCornerClip = rect;
          }
          else if (roundCornerClip != null && Clip == roundCornerClip)
          {
              Clip = null;
              roundCornerClip = null;
          }

          UpdateStyle();
          UpdateNeedPlusMinus();
          UpdateVisibility(true);
      }

      private void OnHeaderSizeChanged(object sender, RoutedEventArgs e)
      {
            RecalcLayout();
            if (caption != null)
            {
                UpdateFontSize();
            }
      }

     /// <summary>
     /// Decides whether tabs overflow. It first collapses column 3 and both panels, then measures
     /// the tabs against the full width left after the caption. It restores them as soon as the
     /// running sum of widths plus left margins passes that width. Example: width 300 and tabs of
     /// 120 each overflow at the third tab (360). Column definitions must have at least four
     /// entries.
     /// </summary>
     private void UpdateNeedPlusMinus()
     {
        if (headerPanel == null)
        {
            return;
        }
        if (headerGrid == null)
        {
        	return;
        }
        if(caption == null)
        {
          return;
        }
        double extendByTabItemSize = 0;
        // Captured before any change so that the end of the method can tell whether the overflow
        // state switched.
        double tabWidth = headerGrid.ColumnDefinitions[3].Width.Value;
        int itemsCount = headerPanel.Children.Count;

        if (headerGrid.ColumnDefinitions[3].Width.Value != 0)
        {
            OldColumn2Width = headerGrid.ColumnDefinitions[3].Width;
            headerGrid.ColumnDefinitions[3].Width = new GridLength(0);

            if (plusMinusPanel != null && plusMinusPanel.Visibility != Visibility.Collapsed)
            {
                plusMinusPanel.Visibility = Visibility.Collapsed;
            }
            if (plusMinusPanel0 != null && plusMinusPanel0.Visibility != Visibility.Collapsed)
            {
                plusMinusPanel0.Visibility = Visibility.Collapsed;
            }
        }

        // False excludes the panels, which were just collapsed anyway, so the tabs are measured
        // against the widest possible space.
        double maxWidth = CalcMaxWidth(false);

        UpdateVisibility(true);
        UpdatePlusMinusEnabled();

        //calc size
        for (int i = 0; i < headerPanel.Children.Count; i++)
        {
        	if (headerPanel.Children[i] is TabItem)
            {
                TabItem tabItem = headerPanel.Children[i] as TabItem;
                if (tabItem != null)
                {
                    extendByTabItemSize += tabItem.ActualWidth + tabItem.Margin.Left;

                    if ((extendByTabItemSize) > maxWidth)
                    {
                        headerGrid.ColumnDefinitions[3].Width = OldColumn2Width;

                        if (plusMinusPanel != null && plusMinusPanel.Visibility != Visibility.Visible)
                        {
                            plusMinusPanel.Visibility = Visibility.Visible;
                        }

                        if (plusMinusPanel0 != null && plusMinusPanel0.Visibility != Visibility.Visible)
                        {
                            plusMinusPanel0.Visibility = Visibility.Visible;
                        }

                        break;
                    }
                }
            }
        }

      // When the column width changed and the panels ended up collapsed, nothing overflows any
      // more, so the strip goes back to offset 0 and the first tab.
      if(tabWidth != headerGrid.ColumnDefinitions[3].Width.Value)
      {
        if (plusMinusPanel != null && plusMinusPanel.Visibility == Visibility.Collapsed)
        {
            headerPanel.RenderTransform = new TranslateTransform(0, 0);
            firstVisibleIndex = 0;
        }

        UpdateVisibility(true);
      }
}

        /// <summary>
        /// Available header width: ActualWidth minus the caption width and margins and, when
        /// withPlusMinusPanel is true, each visible panel's width and margins. Example: 500 - (40 +
        /// 40 + 100 + 5 + 5) = 310. Returns 0 until plusMinusPanel is loaded, and caption must be
        /// loaded.
        /// </summary>
        private double CalcMaxWidth(bool withPlusMinusPanel)
        {
            if (plusMinusPanel == null)
            {
                return 0;
            }

            double plusMinus0 = 0;
            double plusMinus = 0;

            if (plusMinusPanel != null && plusMinusPanel.Visibility == Visibility.Visible)
            {
                if (withPlusMinusPanel)
                {
                    var margin = plusMinusPanel.Margin;
                    plusMinus = margin.Left + plusMinusPanel.ActualWidth + plusMinusPanel.Margin.Right;
                }
            }

            if (plusMinusPanel0 != null && plusMinusPanel0.Visibility == Visibility.Visible)
            {
                if (withPlusMinusPanel)
                {
                    var margin = plusMinusPanel0.Margin;
                    plusMinus0 = margin.Left + plusMinusPanel0.ActualWidth + plusMinusPanel0.Margin.Right;
                }
            }

            return ActualWidth - (plusMinus0 + plusMinus + caption.ActualWidth + caption.Margin.Left + caption.Margin.Right);
        }

        /// <summary>
        /// Needs the header panel, caption and both panels loaded, and does nothing for Left or
        /// Right placement. It counts the tabs from firstVisibleIndex whose cumulative width plus
        /// left margin stays within the available width. Example: firstVisibleIndex 2, tabs 100
        /// wide, width 250 gives tabs 2 and 3 (200) before tab 4 reaches 300, so visibleCount is 2
        /// and lastVisibleIndex 3.
        /// </summary>
        private void UpdateVisibility(bool updateFirstIndex)
     {
      if (headerPanel == null || caption == null || plusMinusPanel == null || plusMinusPanel0 == null)
      {
          return;
      }
      if (TabStripPlacement == Dock.Left || TabStripPlacement == Dock.Right)
      {
          return;
      }

      double extendByTabItemSize = 0;
      int itemsCount = headerPanel.Children.Count;

      double maxWidth = 0;
      double extraSize = 0;
      visibleCount = 0;
      extendByTabItemSize = 0;

      maxWidth = CalcMaxWidth(true);

      //calc size
      if (firstVisibleIndex >= 0)
      {
          for (int i = firstVisibleIndex; i < itemsCount; i++)
          {
              if (headerPanel.Children[i] is TabItem)
              {
                  TabItem tabItem = headerPanel.Children[i] as TabItem;
                  if (tabItem != null)
                  {
                      extendByTabItemSize += tabItem.ActualWidth + tabItem.Margin.Left;

                      if ((extendByTabItemSize + extraSize) > maxWidth)
                      {
                          break;
                      }

                      visibleCount += 1;
                  }
              }
          }
      }
      //if firstvisibleindex is wrong, move up

      int lastVisibleIndex = firstVisibleIndex + visibleCount - 1;

      // Only true when firstVisibleIndex lies past the end, for example after tabs were removed.
      // With 3 tabs and firstVisibleIndex 5, visibleCount is 0 and lastVisibleIndex 4, so the
      // strip steps back by one tab without animation.
      if (lastVisibleIndex >= itemsCount)
      {
          MovePlus(false, false);
      }

      int index = 0;
      foreach (var item in headerPanel.Children)
      {
          if (item is TabItem)
          {
              if (index >= firstVisibleIndex && index <= lastVisibleIndex)
              {
                 (item as TabItem).Opacity = 1;
              }
              else
              {
                 (item as TabItem).Opacity = 1;
              }
          }
          ++index;
      }

        UpdatePlusMinusEnabled();
    }

    /// <summary>
    /// Animated step back toward earlier tabs, which moves the strip right.
    /// </summary>
    private void OnClickMinus(object sender, RoutedEventArgs e)
    {
        MovePlus(true, true);
    }

    /// <summary>
    /// The button in plusButton is shown when the strip is shifted left (X &lt; 0) and earlier tabs
    /// are hidden. The one in minusButton is shown when the shifted strip still extends past the
    /// available width. Example: X -100, strip 600 wide, width 400 gives 500 &gt; 400, so both
    /// show. The search button shows when either one does.
    /// </summary>
    private void UpdatePlusMinusEnabled()
    {
        if (headerPanel == null || plusButton == null || minusButton == null)
        {
            return;
        }

        if (TabStripPlacement == Dock.Left || TabStripPlacement == Dock.Right)
        {
            return;
        }

        double translationAmount = 0;

        if (headerPanel.RenderTransform is TranslateTransform)
        {
            translationAmount = (headerPanel.RenderTransform as TranslateTransform).X;
        }

        if (translationAmount < 0)
        {
            plusButton.Visibility = Visibility.Visible;
        }
        else
        {
            plusButton.Visibility = Visibility.Collapsed;
        }

      double maxWidth = CalcMaxWidth(true);

      if((translationAmount + headerPanel.ActualWidth > maxWidth))
      {
          minusButton.Visibility = Visibility.Visible;
      }
      else
      {
          minusButton.Visibility = Visibility.Collapsed;
      }

        Button searchButton = this.Template.FindName("SearchButton", this) as Button;
        if (searchButton != null)
        {
            if (minusButton.Visibility == Visibility.Visible || plusButton.Visibility == Visibility.Visible)
            {
                searchButton.Visibility = Visibility.Visible;
            }
            else
            {
                searchButton.Visibility = Visibility.Collapsed;
            }
        }
    }

    /// <summary>
    /// Animated step toward later tabs, which moves the strip left.
    /// </summary>
    private void OnClickPlus(object sender, RoutedEventArgs e)
    {
        MoveMinus(true);
    }

    /// <summary>
    /// Shifts the strip left by the first visible tab's width plus 1 and advances
    /// firstVisibleIndex. It refuses when that index is already the last child, or when an
    /// animation runs and this call is animated. Example: X -120 and a first tab 99 wide give a
    /// target of -220. If the strip already fits, translationAmount stays 0 and the strip is placed
    /// at offset 0.
    /// </summary>
    private bool MoveMinus(bool animated)
    {
        if (firstVisibleIndex == headerPanel.Children.Count - 1)
        {
            return false;
        }

        if(inAnimation)
        {
            if(animated)
            {
              //do not start animations if one is running ... ignore the button if running
              return false;
            }
        }

        if(animated)
        {
            inAnimation = true;
        }
        double extendByTabItemSize = 0;
        double translationAmount = 0;
        //calc size
        if (firstVisibleIndex >= 0 && headerPanel.Children.Count >= firstVisibleIndex +1)
        {
            if (headerPanel.Children[firstVisibleIndex] is TabItem)
            {
                // The extra 1 matches the spacing that IsTabToLow and IsTabToHigh add per tab.
                extendByTabItemSize = (headerPanel.Children[firstVisibleIndex] as TabItem).ActualWidth + 1;
            }
        }

        double maxWidth = CalcMaxWidth(true);

        if (headerPanel != null)
        {
          if(headerPanel.RenderTransform == null)
          {
            translationAmount = -extendByTabItemSize;
          }
          else
          {
            double oldTransformX = (headerPanel.RenderTransform as TranslateTransform).X;

            if (oldTransformX + headerPanel.ActualWidth > maxWidth)
          	{
            	translationAmount = oldTransformX - extendByTabItemSize;

            	if(firstVisibleIndex < headerPanel.Children.Count - 1)
            	{
                firstVisibleIndex += 1;
            	}
          	}
          }

            // The strip is first placed at the starting position, target plus step (the old offset
            // after a shift), so the animation begins where the strip currently is.
            headerPanel.RenderTransform = new TranslateTransform((translationAmount + extendByTabItemSize), 0);

            if(animated)
            {
              var anim = new DoubleAnimation();
              Storyboard s = new Storyboard();
              anim.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(200));
              Storyboard.SetTargetProperty(anim, new PropertyPath("RenderTransform.X"));

              object targetObj = this.Template.FindName("HeaderPanel", this);

              s.Children.Add(anim);

              anim.From = translationAmount + extendByTabItemSize;
              anim.To = translationAmount;
              if (anim != null)
              {
                // With FillBehavior.Stop the animated value is dropped when the storyboard ends,
                // which is why Completed writes the target X into the base transform, avoiding a
                // jump back.
                anim.FillBehavior = FillBehavior.Stop;
                anim.AccelerationRatio = .5;
                anim.DecelerationRatio = .5;
              }

              // Visible range and buttons are refreshed only after the motion ends, and
              // inAnimation is cleared last so a new animated move can start.
              s.Completed += (senderB, eB) =>
                  {
                      s.Children.Clear();
                      (headerPanel.RenderTransform as TranslateTransform).X = translationAmount;
                      UpdateVisibility(true);
                      UpdatePlusMinusEnabled();
                      inAnimation = false;
                  };
              // The storyboard targets the template element named "HeaderPanel" and composes with
              // any running animation.
              s.Begin(targetObj as StackPanel, HandoffBehavior.Compose);
            }
            else
            {
              headerPanel.RenderTransform = new TranslateTransform(translationAmount, 0);

              UpdateVisibility(true);
              UpdatePlusMinusEnabled();
            }
        }

        return true;
    }

    /// <summary>
    /// Shifts the strip right by the width plus 1 of the tab before firstVisibleIndex and moves
    /// that index back one; it refuses at index 0 or while an animation blocks an animated call.
    /// Example: X -220 and a previous tab 99 wide give -120. A non-negative offset leaves the
    /// target at 0. Without animation the index drops at once; with animation it drops only in
    /// Completed.
    /// </summary>
    private bool MovePlus(bool updateFirstIndex, bool animated)
    {
        if (firstVisibleIndex == 0)
        {
            return false;
        }

        if(inAnimation)
        {
            if(animated)
            {
              //do not start animations if one is running ... ignore the button if running
              return false;
            }
        }

        if(animated)
        {
            inAnimation = true;
        }

        if (headerPanel != null)
        {
            double extendByTabItemSize = 0;
            double translationAmount = 0;

            if (firstVisibleIndex >= 1)
            {
                if (headerPanel.Children[firstVisibleIndex - 1] is TabItem)
                {
                    extendByTabItemSize = (headerPanel.Children[firstVisibleIndex - 1] as TabItem).ActualWidth + 1;
                }
            }

            if(headerPanel.RenderTransform == null)
            {
              translationAmount = extendByTabItemSize;
            }
            else
            {
              double oldTransformX = (headerPanel.RenderTransform as TranslateTransform).X;
              if (oldTransformX < 0)
              {
                  translationAmount = (headerPanel.RenderTransform as TranslateTransform).X + extendByTabItemSize;
              }
            }

            if(!animated)
            {
              headerPanel.RenderTransform = new TranslateTransform(translationAmount, 0);

              headerPanel.RenderTransform = new TranslateTransform(translationAmount, 0);
              if (firstVisibleIndex > 0)
              {
                firstVisibleIndex -= 1;
              }
              UpdateVisibility(updateFirstIndex);
              UpdatePlusMinusEnabled();
            }
            else
            {
              // Starting point one step to the left of the target, so the animation slides right
              // into place.
              headerPanel.RenderTransform = new TranslateTransform(translationAmount - extendByTabItemSize, 0);

              var anim = new DoubleAnimation();
              Storyboard s = new Storyboard();
              anim.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(200));
              Storyboard.SetTargetProperty(anim, new PropertyPath("RenderTransform.X"));
              s.Children.Add(anim);

              anim.From = translationAmount - extendByTabItemSize;
              anim.To = translationAmount;
              if (anim != null)
              {
                anim.FillBehavior = FillBehavior.Stop;
                anim.AccelerationRatio = .5;
                anim.DecelerationRatio = .5;
              }

              s.Completed += (senderB, eB) =>
              {
                  s.Children.Clear();
                  (headerPanel.RenderTransform as TranslateTransform).X = translationAmount;

                  if (firstVisibleIndex > 0)
                  {
                      firstVisibleIndex -= 1;
                  }
                  UpdateVisibility(updateFirstIndex);
                  UpdatePlusMinusEnabled();
                  inAnimation = false;
              };
              // SnapshotAndReplace stops any running animation on the strip and starts from its
              // current value.
              s.Begin(headerPanel, HandoffBehavior.SnapshotAndReplace);
            }
        }

        return true;
    }

    /// <summary>
    /// Copies the caption text now that the template is loaded and sets the initial button
    /// visibility.
    /// </summary>
    private void OnControlLoaded(object sender, RoutedEventArgs e)
    {
      if(caption != null && CaptionText != null)
      {
        caption.Text = (string)CaptionText.Clone();
      }
        UpdatePlusMinusEnabled();
    }

    private void OnMinusButtonLoaded(object sender, RoutedEventArgs e)
    {
        // The RepeatButton loaded through this handler is stored as plusButton, the one
        // UpdatePlusMinusEnabled shows when X is negative.
        plusButton = (RepeatButton)sender;
    }

    /// <summary>
    /// The RepeatButton loaded through this handler is stored as minusButton, the one shown when
    /// tabs extend past the available width.
    /// </summary>
    private void OnPlusButtonLoaded(object sender, RoutedEventArgs e)
    {
        minusButton = (RepeatButton)sender;
    }


    private void OnHeaderPanelLoaded(object sender, RoutedEventArgs e)
    {
        // Style and margins need the strip's children, so they are applied as soon as the strip
        // exists.
        headerPanel = (StackPanel)sender;
        UpdateStyle();
        UpdateMargins();
    }

      private void OnCaptionLoaded(object sender, RoutedEventArgs e)
      {
          caption = (TabControlCaption)sender;

          if (caption != null && CaptionText != null)
          {
              caption.Text = (string)CaptionText.Clone();
          }
          // The caption is one of the four parts UpdateVisibility waits for before it does
          // anything.
          UpdateVisibility(true);
      }

      private void OnHeaderGridLoaded(object sender, RoutedEventArgs e)
      {
          headerGrid = (Grid)sender;
          // The clip radius and the overflow check depend on this grid, so the full layout is
          // recomputed once it exists.
          RecalcLayout();
      }


      private void OnPlusMinusPanelLoaded(object sender, RoutedEventArgs e)
      {
          plusMinusPanel = (DockPanel)sender;
          // Both panels must exist before UpdateVisibility and CalcMaxWidth do any work.
          UpdateVisibility(true);
      }

      private void OnPlusMinusPanel0Loaded(object sender, RoutedEventArgs e)
      {
          plusMinusPanel0 = (DockPanel)sender;
          UpdateVisibility(true);
      }

      private void OnHeaderPanelSizeChanged(object sender, EventArgs e)
      {
          // UpdateNeedPlusMinus calls UpdateVisibility again after it has settled the panels, so
          // the final visible range reflects the new overflow state.
          UpdateVisibility(true);
          UpdateNeedPlusMinus();
          UpdateStyle();
      }

      /// <summary>
      /// this delegate will be called whenever the DataContext is set on the TabControl
      /// copy the datacontext on the main ContentPanel which displays the currently selected page
      /// </summary>
      public void OnDataContextChanged(Object sender, DependencyPropertyChangedEventArgs e)
      {
              // Nothing is copied while ContentPanel is null.
              if (ContentPanel != null) ContentPanel.DataContext = this.DataContext;
      }

    /// <summary>
    /// Scrolls the tab into view and selects it. From the menu command the tab comes from
    /// args.Parameter; from OnSelectionChanged, args is null and sender is the tab. A tab not found
    /// among the header children leaves selectionIndex at 0.
    /// </summary>
    public void SelectTabExecuted(Object sender, ExecutedRoutedEventArgs args)
    {
      int selectionIndex = 0;
      TabItem selectedItem = null;

      if(args != null)
      {
        selectedItem = args.Parameter as TabItem;
      }
      else
      {
        selectedItem = sender as TabItem;
      }

      // Before the header panel loads there is nothing to scroll, and the tab is not selected
      // either.
      if(headerPanel == null)
        return;

      UIElementCollection items = headerPanel.Children;

      for(int i = 0; i < items.Count; i++)
      {
        if(selectedItem == items[i])
        {
          selectionIndex = i;
          break;
        }
      }

      //do we have to move the headerpanel ? move if tab to low or tab to high
      bool moved = false;
      // Steps back one tab at a time without animation while the tab starts left of the view. A
      // refused step ends the method without selecting the tab.
      while(IsTabToLow(selectionIndex)
      	&& plusMinusPanel0.Visibility == Visibility.Visible)
      {
          if (MovePlus(true, false) == false)
          {
              return;
          }
          else
          {
              moved = true;
          }
      }

      if (!moved)
      {
          // Only tried when no left scroll happened; steps forward until the tab's edge fits the
          // header column, returning without selecting if a step is refused.
          while (IsTabToHigh(selectionIndex)
              && plusMinusPanel.Visibility == Visibility.Visible)
          {
              if (MoveMinus(false) == false)
              {
                  //can not be shown
                  return;
              }
          }
      }

      if(selectedItem != null)
      {
        // For the menu path this changes the selection, which re-enters via OnSelectionChanged; by
        // then the tab is in view, so the loops do not move the strip again.
        selectedItem.IsSelected = true;
      }
    }

    public void SelectTabCanExecute(Object sender, CanExecuteRoutedEventArgs args)
    {
      // The select command is always enabled.
      args.CanExecute = true;
    }

    public void OnSearchClick(Object sender, RoutedEventArgs args)
    {
      ContextMenu menu = new ContextMenu();
      UIElementCollection items = headerPanel.Children;

      // Without ItemsSource, one menu entry is built per TabItem in the strip, with that tab's
      // header and the tab as command parameter.
      if (ItemsSource == null)
      {
          for (int i = 0; i < items.Count; i++)
          {
              UIElement element = items[i];
              TabItem tabElem = element as TabItem;

              if (tabElem != null)
              {
                  MenuItem menuItem = new MenuItem();
                  menuItem.Header = tabElem.Header;
                  menuItem.Command = selectTabCommand;
                  menuItem.CommandParameter = tabElem;
                  // CommandTarget routes the command to this control, where the constructor's
                  // CommandBinding handles it.
                  menuItem.CommandTarget = this;

                  menu.Items.Add(menuItem);
              }
          }
      }
      else
      {
          menu.ItemsSource = this.ItemsSource;
          menu.ItemTemplate = this.ItemTemplate;

          // With ItemsSource the menu items exist only after loading, and menu item i is paired
          // with header child i by position, so both lists must be in the same order.
          menu.Loaded += (senderB, eB) =>
          {
              for (int i = 0; i < menu.Items.Count; i++)
              {
                  MenuItem menuItem = menu.ItemContainerGenerator.ContainerFromItem(menu.Items[i]) as MenuItem;

                  menuItem.Command = selectTabCommand;
                  menuItem.CommandParameter = items[i] as TabItem;
                  menuItem.CommandTarget = this;
              }
          };
      }

      menu.IsOpen = true;
    }

    /// <summary>
    /// Sums width plus 1 of the tabs before index to get the tab's left position in the strip; the
    /// tab is hidden on the left when the offset X is below its negation. Example: tabs 99 wide,
    /// index 2 gives 200, and X -250 &lt; -200 returns true. The strip must carry a
    /// TranslateTransform.
    /// </summary>
    public bool IsTabToLow(int index)
    {
      UIElementCollection items = headerPanel.Children;

      double extraSize = 0;

      for(int i = 0; i < index; i++)
      {
        extraSize += ((FrameworkElement)(items[i])).ActualWidth + 1;
      }

      if((headerPanel.RenderTransform as TranslateTransform).X < -extraSize)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Measures against the template column "HeaderColumn1". A tab wider than the column only needs
    /// its left edge (widths plus 1 before it) inside; otherwise its right edge, widths plus both
    /// margins up to and including it, must fit. Example: column 400, tabs 100 wide without
    /// margins, index 4 gives 500, and with X 0 that exceeds 400, so it returns true.
    /// </summary>
    public bool IsTabToHigh(int index)
    {
      double extraSize = 0;
      UIElementCollection items = headerPanel.Children;
      ColumnDefinition cd = this.Template.FindName("HeaderColumn1", this) as ColumnDefinition;

      if (((FrameworkElement)(items[index])).ActualWidth > cd.ActualWidth)
      {
        for (int i = 0; i < index; i++)
        {
          extraSize += ((FrameworkElement)(items[i])).ActualWidth + 1;
        }
      }
      else
      {
        for (int i = 0; i <= index; i++)
        {
          extraSize += ((FrameworkElement)(items[i])).ActualWidth + ((FrameworkElement)(items[i])).Margin.Left + ((FrameworkElement)(items[i])).Margin.Right ;
        }
      }

      if((headerPanel.RenderTransform as TranslateTransform).X + extraSize > cd.ActualWidth)
      {
        return true;
      }

      return false;
    }

      #endregion eventhandler
    }
}
