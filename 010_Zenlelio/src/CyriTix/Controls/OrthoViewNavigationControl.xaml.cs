/*
 * Keeps the floating navigation tool window inside its canvas when the canvas changes size. The
 * canvas's SizeChanged event runs OnCanvasSizeChanged, which checks the tool's Canvas.Right and
 * Canvas.Bottom offsets against the canvas's actual size. On each axis that meets the test, the
 * offset is set to the canvas size minus the tool size.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriTix.Controls
{
    //-----------------------	OrthoViewNavigationControl	-------------------------
    /// <summary>
    /// A control that contains a navigation tool for the ortho view
    /// </summary>
    public partial class OrthoViewNavigationControl : Canvas
    {
        /// <summary>
        /// Fixed at 20 and returned as it is by CanvasMargin; nothing in this class places the tool
        /// by it.
        /// </summary>
        private const int DefaultCanvasMargin = 20;

        #region	Construction
        /// <summary>
        /// Constructor.
        /// </summary>
        public OrthoViewNavigationControl()
        {
            this.InitializeComponent();
        }
        #endregion

        #region	Properties
        /// <summary>
        /// Return the distance of the navigation Control to the canvas margin
        /// </summary>
        public int CanvasMargin
        {
            get { return DefaultCanvasMargin; }
        }
        #endregion

        #region	Events Handler
        /// <summary>
        /// Handle the size change of navigate canvas
        /// </summary>
        /// <param name="sender">navigation canvas</param>
        /// <param name="e">size changed event Args</param>
        private void OnCanvasSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // && binds tighter than ||, so this is true when Right plus the tool width exceeds the
            // canvas width, or when Right is negative while Right plus width is still less than
            // the canvas width. Example: canvas 300 wide, tool 100, Right 250 gives 350 > 300, so
            // Right becomes 200 and the tool's left edge sits at 0. An unset Canvas.Right is NaN,
            // every comparison with NaN is false, and the tool stays where it is.
            if (Canvas.GetRight(this.navigationToolWindow) + this.navigationToolWindow.ActualWidth > this.ActualWidth ||
                Canvas.GetRight(this.navigationToolWindow) < 0.0 &&
                Canvas.GetRight(this.navigationToolWindow) + this.navigationToolWindow.ActualWidth < this.ActualWidth)
            {
                double right = this.ActualWidth - this.navigationToolWindow.ActualWidth;
                Canvas.SetRight(this.navigationToolWindow, right);
            }

            // Same rule on the vertical axis with Canvas.Bottom and heights. Example: canvas 200
            // high, tool 80, Bottom 150 gives 230 > 200, so Bottom becomes 120 and the tool's top
            // edge sits at 0.
            if (Canvas.GetBottom(this.navigationToolWindow) + this.navigationToolWindow.ActualHeight >
                this.ActualHeight ||
                Canvas.GetBottom(this.navigationToolWindow) < 0.0 &&
                Canvas.GetBottom(this.navigationToolWindow) + this.navigationToolWindow.ActualHeight <
                this.ActualHeight)
            {
                double bottom = this.ActualHeight - this.navigationToolWindow.ActualHeight;
                Canvas.SetBottom(this.navigationToolWindow, bottom);
            }
        }
        #endregion
    }
}
