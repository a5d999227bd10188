/*
 * Adds four triangular arrow buttons to the image element, one just outside each side of its
 * rectangle; each button's handle carries its NavigationDirection as an int. IntersectsRectCore
 * resets and then records which button a hit rectangle touches, and WasNavigatorButtonSelected
 * reports that result. RenderCore draws the image first and then the buttons, filling the hit one
 * with the highlight brush. SetCurrentNavigationDirection stores a direction and raises
 * NavigationRequested, so a hit test has to come before the check and the request.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// Image navigator graphic.
    /// </summary>
    [GraphicElementAttribute("NavigatorImageGraphics", "Overlay")]
    public class NavigatorImageGraphics : ImageGraphics
    {
        #region Private Fields

        /// <summary>
        /// Changes only through SetCurrentNavigationDirection, whether or not anyone handles the
        /// event.
        /// </summary>
        private NavigationDirection currentNavigationDirection;
        /// <summary>
        /// Written each time GetHandlesCore runs, so it is zero until handles are first built.
        /// </summary>
        private double navigatorButtonSize;
        /// <summary>
        /// The direction of the button touched by the last hit test, as the same int stored in each
        /// handle's OwnerContext, so DrawHandles can compare them directly.
        /// </summary>
        private int hitHandle = 0;

        /// <summary>
        /// Fill used only for the button that matches HitHandle.
        /// </summary>
        private Brush highlightedHandleStroke = Brushes.White;

        #endregion
        #region Public Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigatorImageGraphics"/> class.
        /// </summary>
        public NavigatorImageGraphics()
            : base("NavigatorImageGraphics")
        {
        }

        #endregion

        #region Public Events

        /// <summary>
        /// NavigationRequested event - triggered if user clicks on navigation directions.
        /// </summary>
        public event EventHandler<MoveNavigatorImageGraphicsEventArgs> NavigationRequested;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets currentNavigationDirection property.
        /// </summary>
        public NavigationDirection CurrentNavigationDirection
        {
            get
            {
                return this.currentNavigationDirection;
            }
        }

        /// <summary>
        /// Gets navigatorButtonSize property.
        /// </summary>
        public double NavigatorButtonSize
        {
            get
            {
                return this.navigatorButtonSize;
            }
        }

        /// <summary>
        /// Gets or sets hitHandle property.
        /// </summary>
        private int HitHandle
        {
            get
            {
                return this.hitHandle;
            }
            set
            {
                if (this.hitHandle != value)
                {
                    this.hitHandle = value;
                    // Changing the hit button marks the element modified so the highlight moves;
                    // setting the same value causes no redraw.
                    this.SetModified();
                }
            }
        }

        #endregion
        #region private methods

        /// <summary>
        /// Set the current navigation direction so a movement request can take place.
        /// </summary>
        internal void SetCurrentNavigationDirection(NavigationDirection navigationDirection)
        {
            this.currentNavigationDirection = navigationDirection;

            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot cause a null call.
            var handler = this.NavigationRequested;

            if (handler != null)
            {
                handler(this, new MoveNavigatorImageGraphicsEventArgs(navigationDirection));
            }
        }

        internal bool WasNavigatorButtonSelected()
        {
            // True only when the last IntersectsRectCore call matched a button; a hit on the image
            // body leaves None.
            return this.hitHandle != (int)NavigationDirection.None;
        }

        /// <summary>
        /// Renders the graphic.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="renderContext">The render context.</param>
        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            base.RenderCore(drawingContext, renderContext);

            this.DrawHandles(drawingContext, renderContext);
        }

        /// <summary>
        /// Returns the selection handles.
        /// </summary>
        /// <returns>The selection handles.</returns>
        protected override HandleCollection GetHandlesCore()
        {
            HandleCollection handles = new HandleCollection();

            // Example: HandleSize 4 gives buttonWidth 8 and offset 2, so NavigatorButtonSize is
            // 10. The left triangle's tip sits 10 left of Left, and its base sits 2 left of Left,
            // reaching 8 above and below the vertical centre.
            var buttonWidth = this.HandleSize * 2;
            var buttonOffset = this.HandleSize * 0.5;

            // Written as a side effect of building handles, so callers read the size from the most
            // recent build.
            this.navigatorButtonSize = buttonWidth + buttonOffset;

            var halfWidth = this.Width * 0.5;
            var halfHeight = this.Height * 0.5;

            // build left hanlde
            var leftGeometry = GenerateNavigatorGeometry(
                new Point(this.Left - buttonWidth - buttonOffset, this.Top + this.Height * 0.5),
                new Point(this.Left - buttonOffset, this.Top + halfHeight - buttonWidth),
                new Point(this.Left - buttonOffset, this.Top + halfHeight + buttonWidth));

            // build right hanlde
            var rightGeometry = GenerateNavigatorGeometry(
                new Point(this.Left + this.Width + buttonWidth + buttonOffset, this.Top + halfHeight),
                new Point(this.Left + this.Width + buttonOffset, this.Top + halfHeight - buttonWidth),
                new Point(this.Left + this.Width + buttonOffset, this.Top + halfHeight + buttonWidth));

            // build top hanlde
            var topGeometry = GenerateNavigatorGeometry(
                new Point(this.Left + halfWidth, this.Top - buttonWidth - buttonOffset),
                new Point(this.Left + halfWidth - buttonWidth, this.Top - buttonOffset),
                new Point(this.Left + halfWidth + buttonWidth, this.Top - buttonOffset));

            // build bottom hanlde
            var bottomGeometry = GenerateNavigatorGeometry(
                new Point(this.Left + halfWidth, this.Top + this.Height + buttonWidth + buttonOffset),
                new Point(this.Left + halfWidth - buttonWidth, this.Top + this.Height + buttonOffset),
                new Point(this.Left + halfWidth + buttonWidth, this.Top + this.Height + buttonOffset));

            // Storing the direction as OwnerContext lets hit testing and drawing map a handle back
            // to its direction without keeping a separate table.
            handles.Add(new Handle(this, (int)NavigationDirection.Left, leftGeometry, System.Windows.Input.Cursors.Arrow));
            handles.Add(new Handle(this, (int)NavigationDirection.Right, rightGeometry, System.Windows.Input.Cursors.Arrow));
            handles.Add(new Handle(this, (int)NavigationDirection.Up, topGeometry, System.Windows.Input.Cursors.Arrow));
            handles.Add(new Handle(this, (int)NavigationDirection.Down, bottomGeometry, System.Windows.Input.Cursors.Arrow));

            return handles;
        }

        /// <summary>
        /// <paramref name="rect"/> must be represented in virtual space. Note: the method does not take into account selection handles.
        /// Use <see cref="GetHitHandle"/> and/or <see cref="GetHitTestHandle"/> and/or <see cref="GetHandles"/> for hit-testing of handles.
        /// </summary>
        /// <param name="rect">
        /// hit rectangle.
        /// </param>
        /// <returns>
        /// true - if rectangle intersect the RectangleGraphics region;
        /// otherwise - false.
        /// </returns>
        protected override bool IntersectsRectCore(Rect rect)
        {
            // Resetting first means a body hit or a miss always leaves None rather than an earlier
            // button.
            this.HitHandle = (int)NavigationDirection.None;

            // The image body takes priority; buttons are only tested when the rectangle misses the
            // body.
            if (base.IntersectsRectCore(rect))
            {
                return true;
            }

            var hitGeometry = new RectangleGeometry(rect);

            var handleCollection = base.GetHandles();

            foreach (var handle in handleCollection)
            {
                // Any overlap between the hit rectangle and the triangle counts as a hit. The
                // first matching button in the collection wins.
                var detail = hitGeometry.FillContainsWithDetail(handle.Geometry);

                if (detail != IntersectionDetail.Empty)
                {
                    this.HitHandle = (int)handle.OwnerContext;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Generate a geometry that represents a navigator style button.
        /// </summary>
        /// <param name="point1">The first point of the triangle.</param>
        /// <param name="point2">The second point of the triangle.</param>
        /// <param name="point3">The third point of the triangle.</param>
        /// <returns>A line geometry object.</returns>
        private static Geometry GenerateNavigatorGeometry(Point point1, Point point2, Point point3)
        {
            // The figure starts at point1, and point1 is also in the list, so the closed triangle
            // repeats its first point as a zero-length segment.
            var points = new List<Point>(3);
            points.Add(point1);
            points.Add(point2);
            points.Add(point3);

            StreamGeometry geometry = new StreamGeometry();

            using (StreamGeometryContext ctx = geometry.Open())
            {
                ctx.BeginFigure(point1, true, true);
                ctx.PolyLineTo(points, true, true);
                ctx.Close();
            }

            // Freezing makes the geometry immutable, so it can be shared by handles and drawing
            // without copying.
            geometry.Freeze();

            return geometry;
        }

        private void DrawHandles(DrawingContext drawingContext, RenderContext renderContext)
        {
            // Handles are rebuilt on every render from the current position and size, so the
            // buttons follow moves and also refresh NavigatorButtonSize.
            var handleCollection = this.GetHandlesCore();

            foreach (var handle in handleCollection)
            {
                var context = (int)handle.OwnerContext;

                if (context == this.HitHandle)
                {
                    // When the element has a positive stroke, the hit button is drawn with no
                    // outline at all. Otherwise it gets a hairline outline.
                    Pen handlePen = null;

                    if (this.StrokeThickness <= 0)
                    {
                        // Dividing by scale keeps the outline width fixed on screen. For example,
                        // hairline 1 at scale 4 is drawn 0.25 world units wide.
                        handlePen = new Pen(this.Stroke, this.HairlineThickness / renderContext.Scale);
                        handlePen.Freeze();
                    }

                    drawingContext.DrawGeometry(this.highlightedHandleStroke, handlePen, handle.Geometry);
                }
                else
                {
                    // Buttons that were not hit are filled with the element's stroke brush and
                    // have no outline.
                    drawingContext.DrawGeometry(this.Stroke, null, handle.Geometry);
                }
            }
        }
        #endregion
    }
}
