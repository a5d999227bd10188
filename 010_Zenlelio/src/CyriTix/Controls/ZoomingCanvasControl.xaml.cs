/*
 * Hosts a ScrollViewer and reports which part of the unzoomed content is visible. The constructor
 * binds Viewport one-way-to-source and Zoom one-way to same-named properties of the DataContext.
 * The view model therefore supplies the zoom and receives the visible rectangle. Each
 * ScrollChanged event divides the scroll offsets and the viewport size by Zoom to produce that
 * rectangle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Rect=System.Windows.Rect;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for ZoomingCanvasControl.xaml
    /// </summary>
    public partial class ZoomingCanvasControl : UserControl
    {
        /// <summary>
        /// DependencyProperty as the backing store for the Viewport member. 
        /// This enables animation, styling, binding, etc. 
        /// </summary>
        public static readonly DependencyProperty ViewportProperty =
            DependencyProperty.Register("Viewport", typeof(Rect), typeof(GenericCanvasControl),
            new PropertyMetadata(new Rect(0, 0, 1, 1)));

        /// <summary>
        /// DependencyProperty as the backing store for the Zoom member. 
        /// This enables animation, styling, binding, etc. 
        /// </summary>
        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register("Zoom", typeof(double), typeof(GenericCanvasControl),
            new PropertyMetadata(1d));

        /// <summary>
        /// Initializes a new instance of the <see cref="ZoomingCanvasControl"/> class.
        /// </summary>
        public ZoomingCanvasControl()
        {
            InitializeComponent();

            // Setup Binding so our viewport coordinates are recognized
            var binding = new Binding {Mode = BindingMode.OneWayToSource, Path = new PropertyPath("Viewport")};
            // OneWayToSource pushes each new Viewport value to the DataContext's Viewport and
            // never reads it back.
            SetBinding(ViewportProperty, binding);

            binding = new Binding {Path = new PropertyPath("Zoom")};
            // This binding uses the default mode, so Zoom follows the DataContext's Zoom and local
            // changes are not written back.
            SetBinding(ZoomProperty, binding);
        }

        /// <summary>
        /// Gets or sets the viewport of our thumbnail.
        /// </summary>
        public Rect Viewport
        {
            get { return (Rect) GetValue(ViewportProperty); }
            set { SetValue(ViewportProperty, value); }
        }

        /// <summary>
        /// Gets or sets the zoom ratio of our thumbnail.
        /// </summary>
        public double Zoom
        {
            get { return (double) GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }


        /// <summary>
        /// Called when [scroll changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.ScrollChangedEventArgs" /> instance containing the event data.</param>
        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scrollViewer = sender as ScrollViewer;

            if (scrollViewer != null)
            {
                // Clamps Zoom to 1e-10 before inverting, so a zero or negative zoom cannot cause a
                // division by zero.
                double zoomInverted = 1/Math.Max(0.0000000001, Zoom);

                var viewportRect = new Rect(scrollViewer.ContentHorizontalOffset, scrollViewer.ContentVerticalOffset,
                                            scrollViewer.ViewportWidth, scrollViewer.ViewportHeight);

                // Scales the visible scroll area back to unzoomed units, e.g. Zoom 2 with offsets
                // 400,200 and an 800x600 viewport gives Viewport (200,100,400,300).
                Viewport = new Rect(viewportRect.Left*zoomInverted, viewportRect.Top*zoomInverted,
                                    viewportRect.Width*zoomInverted, viewportRect.Height*zoomInverted);
            }
        }
    }
}
