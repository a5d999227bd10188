/*
 * What the tiles and panorama views share: the starting zoom, scrolling the viewport one step in
 * a direction (the navigation buttons), and keeping the live navigator inside the viewport while
 * the stage moves.
 */
using System.Windows;
using CyriTix.ViewModels;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Acquisition.Controls
{
    internal static class TilesViewControlHelper
    {
        /// <summary>The share of the viewport's width or height that one scroll step moves.</summary>
        private const double ScrollStep = 0.5;

        internal enum ScrollDirection
        {
            Left,
            Right,
            Top,
            Bottom,
            LeftTop,
            RightTop,
            LeftBottom,
            RightBottom,
        }

        internal static void SetInitialZoom(double zoom, ImageViewModel viewer)
        {
            viewer.Zoom = zoom;
        }

        internal static void ScrollViewport(ScrollDirection scrollDirection, ImageViewModel viewer)
        {
            if (viewer == null)
            {
                return;
            }

            Rect viewport = viewer.Viewport;
            double dx = 0.0;
            double dy = 0.0;
            switch (scrollDirection)
            {
                case ScrollDirection.Left:
                case ScrollDirection.LeftTop:
                case ScrollDirection.LeftBottom:
                    dx = -viewport.Width * ScrollStep;
                    break;
                case ScrollDirection.Right:
                case ScrollDirection.RightTop:
                case ScrollDirection.RightBottom:
                    dx = viewport.Width * ScrollStep;
                    break;
            }

            switch (scrollDirection)
            {
                case ScrollDirection.Top:
                case ScrollDirection.LeftTop:
                case ScrollDirection.RightTop:
                    dy = -viewport.Height * ScrollStep;
                    break;
                case ScrollDirection.Bottom:
                case ScrollDirection.LeftBottom:
                case ScrollDirection.RightBottom:
                    dy = viewport.Height * ScrollStep;
                    break;
            }

            viewer.ViewportOrigin = new Point(viewer.ViewportOrigin.X + dx, viewer.ViewportOrigin.Y + dy);
        }

        /// <summary>
        /// Scrolls the viewport when the navigator (with a margin around it) has left it: by the
        /// distance the navigator moved since <paramref name="lastNavigatorBounds"/>, so that it stays
        /// where it was on the screen, or, where that is not enough, just far enough to show it.
        /// </summary>
        internal static void EnsureNavigatorInViewport(ImageGraphics navigator, Rect lastNavigatorBounds, ImageViewModel viewer, double margin)
        {
            if (navigator == null || viewer == null)
            {
                return;
            }

            Rect viewport = viewer.Viewport;
            Rect bounds = navigator.Bounds;
            if (viewport.IsEmpty || bounds.IsEmpty)
            {
                return;
            }

            bounds.Inflate(margin, margin);
            if (viewport.Contains(bounds))
            {
                return;
            }

            double dx = 0.0;
            double dy = 0.0;
            if (!lastNavigatorBounds.IsEmpty)
            {
                dx = navigator.Bounds.X - lastNavigatorBounds.X;
                dy = navigator.Bounds.Y - lastNavigatorBounds.Y;
            }

            viewport.Offset(dx, dy);
            if (!viewport.Contains(bounds))
            {
                dx += bounds.Left < viewport.Left ? bounds.Left - viewport.Left : (bounds.Right > viewport.Right ? bounds.Right - viewport.Right : 0.0);
                dy += bounds.Top < viewport.Top ? bounds.Top - viewport.Top : (bounds.Bottom > viewport.Bottom ? bounds.Bottom - viewport.Bottom : 0.0);
            }

            viewer.ViewportOrigin = new Point(viewer.ViewportOrigin.X + dx, viewer.ViewportOrigin.Y + dy);
        }
    }
}
