namespace Zenlelio.Micro.Controls
{
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Provides an extended TabControl.
  /// </summary>
  public partial class ExtendedTabControl : TabControl
  {

    #region Dependecy properies

    /// <summary>
    /// Identifies the IsDarkBackground dependency property.
    /// </summary>
    public static readonly DependencyProperty IsDarkBackgroundProperty =
      DependencyProperty.RegisterAttached("IsDarkBackground", typeof(bool), typeof(ExtendedTabControl),
          new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

    /// <summary>
    /// Identifies the IsActivated dependency property.
    /// </summary>
    public static readonly DependencyProperty IsActivatedProperty =
        DependencyProperty.RegisterAttached("IsActivated", typeof(bool), typeof(ExtendedTabControl),
        new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits));

    /// <summary>
    /// Identifies the DisableContentCaching dependency property. This tab control keeps no content
    /// of unselected tabs (one content presenter shows the selected tab), so the value states
    /// what derived controls rely on.
    /// </summary>
    public static readonly DependencyProperty DisableContentCachingProperty =
        DependencyProperty.Register("DisableContentCaching", typeof(bool), typeof(ExtendedTabControl),
        new FrameworkPropertyMetadata(false));

    #endregion Dependecy properies

    /// <summary>
    /// Constructor of the class ExtendedTabControl.
    /// </summary>
    public ExtendedTabControl()
    {
      this.InitializeComponent();
    }
    
    /// <summary>
    /// Gets or sets whether the TabControl has a dark background.
    /// </summary>
    public bool IsDarkBackground
    {
      get { return (bool)GetValue(IsDarkBackgroundProperty); }
      set { SetValue(IsDarkBackgroundProperty, value); }
    }
    /// <summary>
    /// Sets whether the TabControl has a dark background.
    /// </summary>
    public static void SetIsDarkBackground(UIElement element, bool value)
    {
      element.SetValue(IsDarkBackgroundProperty, value);
    }
    /// <summary>
    /// Gets whether the TabControl has a dark background.
    /// </summary>
    public static bool GetIsDarkBackground(UIElement element)
    {
      return (bool)element.GetValue(IsDarkBackgroundProperty);
    }

    /// <summary>
    /// Gets or sets whether the TabControl is selectable.
    /// </summary>
    public bool IsActivated
    {
      get { return (bool)GetValue(IsActivatedProperty); }
      set { SetValue(IsActivatedProperty, value); }
    }
    /// <summary>
    /// Sets whether the TabControl is selectable.
    /// </summary>
    public static void SetIsActivated(UIElement element, bool value)
    {
      element.SetValue(IsActivatedProperty, value);
    }
    /// <summary>
    /// Gets whether the TabControl is selectable.
    /// </summary>
    public static bool GetIsDeactivated(UIElement element)
    {
      // Returns IsActivated itself, not its inverse, despite the method name.
      return (bool)element.GetValue(IsActivatedProperty);
    }
  }
}
