/*
 * Implements a tab item whose brush, clip and lazily loaded content follow its selection state and
 * its place among its siblings in a ZisTabControl. Changing any styling dependency property runs
 * StyleChanged, which calls UpdateStyle. Loading does the same and then asks the parent control to
 * restyle as well. UpdateStyle sets CurrentColor from SelectedColor or NotSelectedColor. For an
 * unselected tab that is not first and whose left neighbour is visible, it also cuts a notch,
 * shifted by the parent's overlap, out of the tab's left edge. Selecting the tab loads its Content
 * once from a resource dictionary named by three string properties.
 */
namespace Zenlelio.Micro.Controls
{
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media;
  using Zenlelio.Micro.Utilities;
  using Zenlelio.Micro.Interface;
  using Zenlelio.Micro.Interfaces;

  /// <summary>
  /// Interaction logic for ZisTabItem.xaml
  /// </summary>
  public partial class ZisTabItem : TabItem, IZisUIObject
  {
    /// <summary>
    /// The styling properties below all share the StyleChanged callback, so any change reapplies
    /// colour and clip at once. None gives a default value, so the brushes start null and
    /// CornerSize starts at 0.
    /// </summary>
    public static readonly DependencyProperty SelectedColorProperty =
        DependencyProperty.Register(
        "SelectedColor",
        typeof(Brush),
        typeof(ZisTabItem),
        new PropertyMetadata(StyleChanged));

    public static readonly DependencyProperty NotSelectedColorProperty =
        DependencyProperty.Register(
        "NotSelectedColor",
        typeof(Brush),
        typeof(ZisTabItem),
        new PropertyMetadata(StyleChanged));

    public static readonly DependencyProperty CurrentColorProperty =
       DependencyProperty.Register(
       "CurrentColor",
       typeof(Brush),
       typeof(ZisTabItem),
       new PropertyMetadata(StyleChanged));

    /// <summary>
    /// This is the shape cut out of an unselected tab's left edge. It is cloned before use, so the
    /// shared instance never receives the translate transform.
    /// </summary>
    public Geometry NotSelectedClipGeometry
    {
      get => (Geometry)GetValue(NotSelectedClipGeometryProperty);
      set => SetValue(NotSelectedClipGeometryProperty, value);
    }

    public static readonly DependencyProperty NotSelectedClipGeometryProperty =
        DependencyProperty.Register(
        "NotSelectedClipGeometry",
        typeof(Geometry),
        typeof(ZisTabItem),
        new PropertyMetadata(StyleChanged));

    public static readonly DependencyProperty CornerSizeProperty =
         DependencyProperty.Register(
         "CornerSize",
         typeof(double),
         typeof(ZisTabItem),
         new PropertyMetadata(StyleChanged));

    /// <summary>
    /// The three ContentResource strings together tell OnSelected where to fetch Content from, and
    /// a load is tried only when all three are non-null.
    /// </summary>
    public static readonly DependencyProperty ContentResourceAssemblyProperty =
     DependencyProperty.Register(
     "ContentResourceAssembly",
     typeof(string),
     typeof(ZisTabItem),
     new PropertyMetadata(StyleChanged));

    public static readonly DependencyProperty ContentResourceTypeProperty =
     DependencyProperty.Register(
     "ContentResourceType",
     typeof(string),
     typeof(ZisTabItem),
     new PropertyMetadata(StyleChanged));

    public static readonly DependencyProperty ContentResourceObjectProperty =
    DependencyProperty.Register(
    "ContentResourceObject",
    typeof(string),
    typeof(ZisTabItem),
    new PropertyMetadata(StyleChanged));

    /// <summary>
    /// This is set once content has loaded, so later selections keep the existing Content. It stays
    /// false when the lookup returned null, so the next selection tries again.
    /// </summary>
    private bool ContentResourceLoaded;

    public Brush SelectedColor
    {
      get => (Brush)GetValue(SelectedColorProperty);
      set => SetValue(SelectedColorProperty, value);
    }

    public Brush CurrentColor
    {
      get => (Brush)GetValue(CurrentColorProperty);
      set => SetValue(CurrentColorProperty, value);
    }

    public string ContentResourceAssembly
    {
      get => (string)GetValue(ContentResourceAssemblyProperty);
      set => SetValue(ContentResourceAssemblyProperty, value);
    }

    public string ContentResourceType
    {
      get => (string)GetValue(ContentResourceTypeProperty);
      set => SetValue(ContentResourceTypeProperty, value);
    }

    public string ContentResourceObject
    {
      get => (string)GetValue(ContentResourceObjectProperty);
      set => SetValue(ContentResourceObjectProperty, value);
    }


    public FrameworkElement Icon
    {
      get { return (FrameworkElement)GetValue(IconProperty); }
      set { SetValue(IconProperty, value); }
    }

    public static readonly DependencyProperty IconProperty =
        DependencyProperty.RegisterAttached("Icon",
            typeof(FrameworkElement), typeof(TabItem), new UIPropertyMetadata(null));

    public Brush NotSelectedColor
    {
      get => (Brush)GetValue(NotSelectedColorProperty);
      set => SetValue(NotSelectedColorProperty, value);
    }

    public double CornerSize
    {
      get => (double)GetValue(CornerSizeProperty);
      set => SetValue(CornerSizeProperty, value);
    }

    public ZisTabItem() {
      this.InitializeComponent();
      
    }

    /// <summary>
    /// The owner is either the logical parent or, when the visual parent is a TabItem, that item's
    /// logical parent. Otherwise this is null, and each caller in this class returns early or skips
    /// its work on null.
    /// </summary>
    public ZisTabControl TabControlParent
    {
      get
      {
        if (this.Parent is ZisTabControl)
        {
          return this.Parent as ZisTabControl;
        }
        else if (this.VisualParent is TabItem)
        {
          TabItem temp = this.VisualParent as TabItem;
          if (temp != null)
            return temp.Parent as ZisTabControl;
        }
        return null;
      }
    }

    public void UpdateStyle()
    {
      // Without a parent there is no item index or overlap to work from, so the current colour and
      // clip are left as they are.
      if (TabControlParent == null)
        return;

      UpdateClip();
      
      // The position among the parent's items decides the clip. The first item is never clipped,
      // and for later items the previous item's state matters.
      int index = TabControlParent.Items.IndexOf(this);

     
      if (this.IsSelected)
      {
        this.CurrentColor = SelectedColor;
      }
      else
      {
        this.CurrentColor = NotSelectedColor;

      }

      // A selected tab is drawn whole over its neighbours. So is a tab whose left neighbour is
      // fully transparent or Hidden, because there is nothing to overlap.
      if (this.IsSelected || (index > 0 && ((TabControlParent.Items[index - 1] as ZisTabItem).Opacity == 0 || (TabControlParent.Items[index - 1] as ZisTabItem).Visibility == Visibility.Hidden)))
      {
        this.Clip = null;
        return;
      }

      if (this != TabControlParent.Items[0])
      {
        if (NotSelectedClipGeometry != null)
        {
          // The clip keeps this tab's rectangle minus the neighbour-shaped cut; ActualWidth is used
          // so an unset Width still gives valid bounds.
          CombinedGeometry ClipGeometry = new CombinedGeometry
          {
            GeometryCombineMode = GeometryCombineMode.Exclude,
            Geometry1 = new RectangleGeometry
            {
              Rect = new Rect(0, 0, this.ActualWidth, this.ActualHeight)
            }
          };

          var clip = NotSelectedClipGeometry.Clone();
          if (clip != null)
          {
            // This centres the cut on the overlap. For example, with TabItemOverlap 10 and a clip
            // 8 wide, the shape moves right by 10 - 4 = 6.
            clip.Transform = new TranslateTransform(TabControlParent.TabItemOverlap - (clip.Bounds.Width / 2), 0);
          }
          ClipGeometry.Geometry2 = clip;

          if (ClipGeometry != null)
          {
            this.Clip = ClipGeometry;
          }
        }
        else
        {
          // With no notch shape, an unselected tab is drawn unclipped.
          this.Clip = null;
        }

      }
      else
      {
        this.Clip = null;
      }


    }

    /// <summary>
    /// This is a plain field-backed value with no change notification, unlike the dependency
    /// properties above.
    /// </summary>
    string key;
    public string Key
    {
      get
      {
        return key;
      }

      set
      {
        key = value;
      }
    }
    /// <summary>
    /// Once the item is loaded, this styles the tab first and then the parent control, in that
    /// order.
    /// </summary>
    private void OnTabItemLoaded(object sender, RoutedEventArgs e)
    {
      UpdateStyle();

      if (TabControlParent != null && TabControlParent != null)
      {
        TabControlParent.UpdateStyle();
      }
    }

    /// <summary>
    /// Focus selects the tab, so keyboard focus and selection stay together.
    /// </summary>
    private void OnGotFocus(object sender, RoutedEventArgs e)
    {
      IsSelected = true;
    }

    /// <summary>
    /// A tab with Opacity 0 swallows left clicks, both in this handler and in the override below.
    /// The override returns before the base TabItem handling, so an invisible tab is not selected
    /// by the mouse.
    /// </summary>
    private void LeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
      if(this.Opacity == 0) {
        e.Handled = true;
      }
    }

    protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e) {
      if (this.Opacity == 0) {
        e.Handled = true;
        return;
      }
      base.OnMouseLeftButtonDown(e);
    }

    /// <summary>
    /// CurrentColor is set here as well as in UpdateStyle, so the colour follows selection even
    /// without a restyle.
    /// </summary>
    protected override void OnSelected(RoutedEventArgs e)
    {
      base.OnSelected(e);
      this.CurrentColor = SelectedColor;
      // Content is resolved on first selection: the object from ObjectFromString is used as a
      // ResourceDictionary and indexed by ContentResourceObject.
      if (!this.ContentResourceLoaded && this.ContentResourceType != null && this.ContentResourceAssembly != null && this.ContentResourceObject != null)
      {
        var temp = Helpers.ObjectFromString(this.ContentResourceAssembly, this.ContentResourceType);
        object content = (temp as ResourceDictionary)[this.ContentResourceObject];
        if (content != null)
        {
          this.Content = content;
          this.ContentResourceLoaded = true;
        }
      }
    }

    protected override void OnUnselected(RoutedEventArgs e)
    {
      base.OnUnselected(e);
      this.CurrentColor = NotSelectedColor;
    }

    /// <summary>
    /// Font height follows tab height. It takes 40% of ActualHeight as points and converts that to
    /// device-independent pixels by 96/72, so a tab 30 units tall gives 12 × 96 / 72 = 16.
    /// </summary>
    private void OnSizeChanged(object sender, RoutedEventArgs e)
    {
      this.FontSize = (this.ActualHeight * 0.4) * 96 / 72;
    }

    /// <summary>
    /// This is the shared callback for every styling property, and it restyles the instance whose
    /// property changed.
    /// </summary>
    private static void StyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((ZisTabItem)d).UpdateStyle();
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
      base.OnPropertyChanged(e);
    }

    /// <summary>
    /// This only drops the clip when the previous item is Hidden. UpdateStyle makes the same
    /// decision straight after, together with the Opacity check.
    /// </summary>
    private void UpdateClip()
    {
      if (TabControlParent != null)
      {
        int index = TabControlParent.Items.IndexOf(this);
        if (index > 0)
        {
          ZisTabItem prevTabItem = TabControlParent.Items[index - 1] as ZisTabItem;
          if (prevTabItem.Visibility == Visibility.Hidden)
          {
            this.Clip = null;
          }
        }
      }
    }
  }
}
