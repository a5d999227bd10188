/*
 * Keeps a navigation overlay window inside this canvas. The XAML places it at CanvasMargin from
 * the right and bottom edges, and the size-change handler moves it back in whenever a resize would
 * push it past an edge.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;

namespace CyriTix.Controls
{
        public partial class CutViewNavigationControl : Canvas
        {
                /// <summary>
                /// The margin in device-independent units that the XAML binds to Canvas.Right and
                /// Canvas.Bottom of the overlay window.
                /// </summary>
                private const int DefaultCanvasMargin = 20;
                
                public CutViewNavigationControl()
                {
                        InitializeComponent();
                }
                
                public int CanvasMargin
                {
                        get
                        {
                                return DefaultCanvasMargin;
                        }
                }
                
                private void OnCanvasSizeChanged(object sender, SizeChangedEventArgs e)
                {
                        // Right plus width above the canvas width means the window's left edge
                        // lies past the canvas's left edge. For example, with canvas width 200,
                        // window width 250 and right 20, the sum is 270, so right becomes 200 −
                        // 250 = −50. That puts the window's left edge at 0.
                        if((Canvas.GetRight(this.navigationToolWindow) + this.navigationToolWindow.ActualWidth > this.ActualWidth) || ((Canvas.GetRight(this.navigationToolWindow) < 0) && (Canvas.GetRight(this.navigationToolWindow) + this.navigationToolWindow.ActualWidth < this.ActualWidth)))
                        {
                                double right = this.ActualWidth - this.navigationToolWindow.ActualWidth;
                                Canvas.SetRight(this.navigationToolWindow, right);
                        }
                        // Same test and placement as above, done vertically with Bottom and the
                        // heights.
                        if((Canvas.GetBottom(this.navigationToolWindow) + this.navigationToolWindow.ActualHeight > this.ActualHeight) || ((Canvas.GetBottom(this.navigationToolWindow) < 0) && (Canvas.GetBottom(this.navigationToolWindow) + this.navigationToolWindow.ActualHeight < this.ActualHeight)))
                        {
                                double bottom = this.ActualHeight - this.navigationToolWindow.ActualHeight;
                                Canvas.SetBottom(this.navigationToolWindow, bottom);
                        }
                }
        }
}
