using System.Windows.Controls;
using System.Windows;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.AIM
{
  /// <summary>
  /// Interaction logic for AimOverlayCoordinateLabelControl.xaml
  /// </summary>
  public partial class AimOverlayCoordinateLabelControl : UserControl
  {

    /// <summary>
    /// The name of the Title dependency propert
    /// </summary>
    public static readonly DependencyProperty TitleProperty =
      DependencyProperty.Register("Title", typeof(string), typeof(AimOverlayCoordinateLabelControl), new UIPropertyMetadata());

    #region Title
    /// <summary>
    /// Name of the title (header of window)
    /// </summary>
    public string Title
    {
      get { return (string)GetValue(TitleProperty); }
      set { SetValue(TitleProperty, value); }
    }
    #endregion // Title

    #region CloseEvent
    /// <summary>
    /// Close event
    /// </summary>
    public static readonly RoutedEvent CloseEvent =
      EventManager.RegisterRoutedEvent("Close", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(AimOverlayCoordinateLabelControl));

    /// <summary>
    /// Close event handler
    /// </summary>
    public event RoutedEventHandler Close
    {
      add { AddHandler(CloseEvent, value); }
      remove { RemoveHandler(CloseEvent, value); }
    }
    #endregion // CloseEvent

    /// <summary>
    /// Initializes a new instance of <see cref="AimOverlayCoordinateLabelControl"/>.
    /// </summary>
    public AimOverlayCoordinateLabelControl()
    {
      InitializeComponent();
    }

    #region OnCloseWindow
    /// <summary>
    /// Handles button click event.
    /// </summary>
    private void OnCloseWindow(object sender, RoutedEventArgs e)
    {
      // Raised before the window closes, so handlers still run while the control sits in its
      // window and can act on its state.
      RaiseEvent(new RoutedEventArgs(CloseEvent, this));
      // Both template buttons close the window; the sender is the button that was clicked.
      CloseWindow(sender, e);
    }
    #endregion // OnCloseWindow

    #region CloseWindow
    /// <summary>
    /// Helper to find the parent window and close it.
    /// </summary>
    /// <param name="sender">The object that sent this event.</param>
    /// <param name="e">The event args.</param>
    private void CloseWindow(object sender, RoutedEventArgs e)
    {
      // Anything that is not a ContentControl is ignored, and the click then only raises Close.
      ContentControl target = sender as ContentControl;

      if (target == null) return;

      // Walks up from the button to the enclosing WindowFrame, the frame type the customise window
      // creator also uses.
      DependencyObject parent = VisualTreeHelperEx.FindVisualParent(target, typeof(Zenlelio.Micro.Controls.WindowFrame));

      Window window = parent as Window;
      // If no WindowFrame is found above the control, nothing is closed and no error is raised.
      if (window == null) return;
      window.Close();
    }
    #endregion //CloseWindow
  }
}
