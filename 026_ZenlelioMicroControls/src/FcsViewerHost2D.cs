/*
 * Hosts a native display window from the AimFcsDisplay40 library inside WPF layout.
 * BuildWindowCore takes the viewer object from the FcsViewer2DInterop passed to the constructor,
 * checks which display interface it implements, copies solid brush colours to it, and creates its
 * window under the WPF parent handle. SizeChanged then keeps that window filling the host, and the
 * scroll bar methods relay range and position between a WPF scroll bar and a table display. The
 * viewer field is shared state: it is set when the window is built and cleared when it is
 * destroyed, and every other method does nothing while it holds none of the handled interfaces.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Drawing;
using AimFcsDisplay40;

namespace Zenlelio.Micro.Controls
{
    public class FcsViewerHost2D : HwndHost
    {
        /// <summary>
        /// Set by BuildWindowCore and cleared by DestroyWindowCore; the resize and scroll members
        /// dispatch on which display interface this object implements.
        /// </summary>
        public object viewer;
        public object display;

        /// <summary>
        /// Expected to be an FcsViewer2DInterop; it supplies the viewer object and the Background
        /// and Foreground brushes read when the window is built.
        /// </summary>
        private ContentControl contentControl;

        public FcsViewerHost2D( ContentControl contentControl )
        {
            this.contentControl = contentControl;
            this.SizeChanged += new SizeChangedEventHandler( this.FcsViewerHost2D_SizeChanged );
        }

        #region Event Handling

        /// <summary>
        /// Stretches the native window to the host's new size, truncating each dimension to int
        /// (for example, 300.7 becomes 300). Only the diagram, table, fit parameter and coincidence
        /// interfaces are resized here, so a preview display keeps the size it was given at
        /// creation.
        /// </summary>
        private void FcsViewerHost2D_SizeChanged( object sender, SizeChangedEventArgs e )
        {
            if( viewer is IAimFcsDisplayDiagram )
            {
                ( viewer as IAimFcsDisplayDiagram ).Move( 0, 0, ( int )e.NewSize.Width, ( int )e.NewSize.Height );
            }
            else if( viewer is IAimFcsDisplayTable )
            {
                ( viewer as IAimFcsDisplayTable ).Move( 0, 0, ( int )e.NewSize.Width, ( int )e.NewSize.Height );
            }
            else if( viewer is IAimFcsDisplayFitParameters )
            {
                ( viewer as IAimFcsDisplayFitParameters ).Move( 0, 0, ( int )e.NewSize.Width, ( int )e.NewSize.Height );
            }
            else if( viewer is IAimFcsDisplayCoincidenceDiagram )
            {
                ( viewer as IAimFcsDisplayCoincidenceDiagram ).Move( 0, 0, ( int )e.NewSize.Width, ( int )e.NewSize.Height );
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The returned handle becomes the hosted child window. Each branch follows the same order:
        /// Create under the parent, Move to the current actual size, Show, then read back the
        /// native handle. A viewer that matches none of the interfaces leaves the handle at
        /// IntPtr.Zero.
        /// </summary>
        protected override HandleRef BuildWindowCore( HandleRef hwndParent )
        {
            HandleRef hwnd = new HandleRef( this, IntPtr.Zero );

            try
            {
                // If contentControl is not an FcsViewer2DInterop, the as cast yields null, this
                // dereference throws, and the catch block returns a zero handle.
                viewer = ( this.contentControl as FcsViewer2DInterop ).ViewerObject;

                if( viewer is IAimFcsDisplayDiagram )
                {
                    // Only SolidColorBrush values are translated; any other brush type leaves the
                    // viewer's own default colour.
                    SolidColorBrush brush = this.contentControl.Background as SolidColorBrush;
                    if( brush != null )
                    {
                        ( viewer as IAimFcsDisplayDiagram ).BackgroundColor = ( uint )ColorTranslator.ToOle( System.Drawing.Color.FromArgb( 1, brush.Color.R, brush.Color.G, brush.Color.B ) );
                    }

                    // The foreground brush sets the diagram's axis colour, and the table's text
                    // colour in the branch below.
                    brush = this.contentControl.Foreground as SolidColorBrush;
                    if( brush != null )
                    {
                        ( viewer as IAimFcsDisplayDiagram ).ScaleAxisColor = ( uint )ColorTranslator.ToOle( System.Drawing.Color.FromArgb( 1, brush.Color.R, brush.Color.G, brush.Color.B ) );
                    }

                    ( viewer as IAimFcsDisplayDiagram ).Create( ( int )hwndParent.Handle );
                    ( viewer as IAimFcsDisplayDiagram ).Move( 0, 0, ( int )( this.ActualWidth ), ( int )( this.ActualHeight ) );
                    ( viewer as IAimFcsDisplayDiagram ).Show( true );
                    hwnd = new HandleRef( this, ( IntPtr )( viewer as IAimFcsDisplayDiagram ).GetWindowHandle() );
                }
                else if( viewer is IAimFcsDisplayTable )
                {
                    if( viewer != null )
                    {
                        SolidColorBrush brush = this.contentControl.Background as SolidColorBrush;
                        if( brush != null )
                        {
                            ( viewer as IAimFcsDisplayTable ).BackgroundColor = ( uint )ColorTranslator.ToOle( System.Drawing.Color.FromArgb( 1, brush.Color.R, brush.Color.G, brush.Color.B ) );
                        }

                        brush = this.contentControl.Foreground as SolidColorBrush;
                        if( brush != null )
                        {
                            ( viewer as IAimFcsDisplayTable ).TextColor = ( uint )ColorTranslator.ToOle( System.Drawing.Color.FromArgb( 1, brush.Color.R, brush.Color.G, brush.Color.B ) );
                        }

                        ( viewer as IAimFcsDisplayTable ).Create( ( int )hwndParent.Handle );
                        ( viewer as IAimFcsDisplayTable ).Move( 0, 0, ( int )( this.ActualWidth ), ( int )( this.ActualHeight ) );
                        ( viewer as IAimFcsDisplayTable ).Show( true );
                        hwnd = new HandleRef( this, ( IntPtr )( viewer as IAimFcsDisplayTable ).GetWindowHandle() );
                    }
                }
                else if( viewer is IAimFcsDisplayFitParameters )
                {
                    if( viewer != null )
                    {
                        ( viewer as IAimFcsDisplayFitParameters ).Create( ( int )hwndParent.Handle );
                        ( viewer as IAimFcsDisplayFitParameters ).Move( 0, 0, ( int )( this.ActualWidth ), ( int )( this.ActualHeight ) );
                        ( viewer as IAimFcsDisplayFitParameters ).Show( true );
                        hwnd = new HandleRef( this, ( IntPtr )( viewer as IAimFcsDisplayFitParameters ).GetWindowHandle() );

                        // Unlike the diagram and table branches, the fit parameter display gets
                        // its background after Create and Show, and it takes no foreground colour.
                        SolidColorBrush brush = this.contentControl.Background as SolidColorBrush;
                        if( brush != null )
                        {
                            ( viewer as IAimFcsDisplayFitParameters ).BackgroundColor = ( uint )ColorTranslator.ToOle( System.Drawing.Color.FromArgb( 1, brush.Color.R, brush.Color.G, brush.Color.B ) );
                        }
                    }
                }
                else if( viewer is IAimFcsDisplayCoincidenceDiagram )
                {
                    // Coincidence and preview displays take no colours from the brushes.
                    if( viewer != null )
                    {
                        ( viewer as IAimFcsDisplayCoincidenceDiagram ).Create( ( int )hwndParent.Handle );
                        ( viewer as IAimFcsDisplayCoincidenceDiagram ).Move( 0, 0, ( int )( this.ActualWidth ), ( int )( this.ActualHeight ) );
                        ( viewer as IAimFcsDisplayCoincidenceDiagram ).Show( true );
                        hwnd = new HandleRef( this, ( IntPtr )( viewer as IAimFcsDisplayCoincidenceDiagram ).GetWindowHandle() );
                    }
                }
                else if( viewer is IAimFcsDisplayPreview )
                {
                    if( viewer != null )
                    {
                        ( viewer as IAimFcsDisplayPreview ).Create( ( int )hwndParent.Handle );
                        ( viewer as IAimFcsDisplayPreview ).Move( 0, 0, ( int )( this.ActualWidth ), ( int )( this.ActualHeight ) );
                        ( viewer as IAimFcsDisplayPreview ).Show( true );
                        hwnd = new HandleRef( this, ( IntPtr )( viewer as IAimFcsDisplayPreview ).GetWindowHandle() );
                    }
                }
            }
            catch
            {
                // Any exception during creation is swallowed, and a zero handle with no wrapper
                // object is returned instead.
                hwnd = new HandleRef( null, IntPtr.Zero );
            }

            return hwnd;
        }

        /// <summary>
        /// Only drops the reference to the viewer, so the resize and scroll members after this find
        /// no matching interface and return without acting.
        /// </summary>
        protected override void DestroyWindowCore( HandleRef hwnd )
        {
            viewer = null;
        }

        #endregion

        #region Scroll Bar

        /// <summary>
        /// Only table displays take a scroll position. The double is truncated toward zero, so 12.9
        /// is sent as 12.
        /// </summary>
        public void SetScrollBarPosition( enumAimFcsDisplayScrollBar eScrollBar, double scrollBarValue )
        {
            if( viewer == null )
            {
                return;
            }

            int value = ( int )scrollBarValue;

            if( viewer is IAimFcsDisplayTable )
            {
                ( viewer as IAimFcsDisplayTable ).SetScrollbarPosition( eScrollBar, value );
            }
        }

        /// <summary>
        /// Returns the table's scroll range in doubles for a WPF scroll bar; every output stays 0.0
        /// when there is no table viewer.
        /// </summary>
        public void GetScrollBarProperties( enumAimFcsDisplayScrollBar eScrollBar, double scrollBarSize, double displayWidth, double displayHeight, out double scrollBarMin, out double scrollBarMax, out double scrollBarValue, out double scrollBarViewportSize )
        {
            // Out parameters must be assigned on every path, including the early return below.
            scrollBarMin = 0.0;
            scrollBarMax = 0.0;
            scrollBarValue = 0.0;
            scrollBarViewportSize = 0.0;

            if( viewer == null )
            {
                return;
            }

            // Passes in the external scroll bar size and display area first, so the table can work
            // out its range for that layout before it is queried.
            if( viewer is IAimFcsDisplayTable )
            {
                ( viewer as IAimFcsDisplayTable ).ExternalScrollbarSize = ( int )scrollBarSize;
                ( viewer as IAimFcsDisplayTable ).ExternalDisplayWidth = ( int )displayWidth;
                ( viewer as IAimFcsDisplayTable ).ExternalDisplayHeight = ( int )displayHeight;

                int pnMinPosition;
                int pnMaxPosition;
                int pnPageSize;
                int pnValue;
                ( viewer as IAimFcsDisplayTable ).GetScrollbarProperties( eScrollBar, out pnMinPosition, out pnMaxPosition, out pnPageSize, out pnValue );

                // A range where min is not below max, such as 0 to 0 when the content fits, is
                // reported as all zeros, so the caller sees an empty scroll range.
                if( pnMinPosition < pnMaxPosition )
                {
                    scrollBarMin = pnMinPosition;
                    scrollBarMax = pnMaxPosition;
                    scrollBarValue = pnValue;
                    scrollBarViewportSize = pnPageSize;
                }
                else
                {
                    scrollBarMin = 0.0;
                    scrollBarMax = 0.0;
                    scrollBarValue = 0.0;
                    scrollBarViewportSize = 0.0;
                }
            }
        }

        #endregion
    }
}
