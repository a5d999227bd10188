/*
 * Keeps the navigation tool window inside its canvas. On every resize of the canvas, the window's
 * Right and Bottom offsets plus its actual size are checked against the canvas's actual size, and
 * the window is moved when it sticks out.
 */
#region References

using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Resources;

#endregion //References

namespace CyriTix.Controls
{
  /// <summary>
  /// <para>Interaction logic for NavigationControl.xaml</para>
  /// </summary>
  public partial class NavigationControl : Canvas
  {
    /// <summary>
    /// A fixed margin, returned unchanged by CanvasMargin for every instance.
    /// </summary>
    private const int DefaultCanvasMargin = 20;

    #region Constructor

    /// <summary>
    /// Constructor of the NavigationControl class.
    /// </summary>
    public NavigationControl()
    {
      InitializeComponent();
    }

    #endregion //Constructor

    #region Properties

    /// <summary>
    /// Returns the margin which is valid for the NavigationControl class.
    /// </summary>
    public int CanvasMargin
    {
      get
      {
        return NavigationControl.DefaultCanvasMargin;
      }
    }

    #endregion //Properties

    #region Methods

    /// <summary>
    /// This method gets called if the size of the NavigationControl changes.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnCanvasSizeChanged(object sender, SizeChangedEventArgs e)
    {
      //If the right border of the navigation tool window is out of bounds than set the
      //new position        
      if (Canvas.GetRight(this.navigationToolWindow) + this.navigationToolWindow.ActualWidth > this.ActualWidth ||
          (Canvas.GetRight(this.navigationToolWindow) < 0 &&
          Canvas.GetRight(this.navigationToolWindow) + this.navigationToolWindow.ActualWidth < this.ActualWidth))
      {
        // Right is measured from the canvas's right edge, so Right plus the window width exceeding
        // the canvas width means the window's left edge has passed x = 0. Both cases set Right to
        // canvas width minus window width, which puts the left edge at 0. For example, with a
        // 300-wide canvas and a 100-wide window, Right 250 or Right -20 both become 200. An unset
        // Right is NaN, so every comparison fails and nothing moves.
        double right = this.ActualWidth - this.navigationToolWindow.ActualWidth;
        Canvas.SetRight(this.navigationToolWindow, right);
      }

      //If the bottom border of the navigation tool window is out of bounds than set 
      //the new position
      if (Canvas.GetBottom(this.navigationToolWindow) + this.navigationToolWindow.ActualHeight > this.ActualHeight ||
          (Canvas.GetBottom(this.navigationToolWindow) < 0 &&
          Canvas.GetBottom(this.navigationToolWindow) + this.navigationToolWindow.ActualHeight < this.ActualHeight))
      {
        // Applies the same rule vertically, which puts the top edge at 0. A window taller than the
        // canvas gets a negative Bottom.
        double bottom = this.ActualHeight - this.navigationToolWindow.ActualHeight;
        Canvas.SetBottom(this.navigationToolWindow, bottom);
      }

    }

    #endregion //Methods
  }
}
