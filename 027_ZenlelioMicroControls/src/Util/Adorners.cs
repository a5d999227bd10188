/*
 * Two canvas adorners share one pattern: each owns a Thumb kept in its own VisualCollection, and
 * every DragDelta first runs EnforceSize, then rewrites the adorned element's size or
 * Canvas.Left/Top, then raises an event. EnforceSize turns an auto (NaN) Width, Height, Left or
 * Top into a number and resets MaxWidth/MaxHeight from the parent's actual size, which serves as
 * the bound for all later clamping. ResizingAdorner puts a small visible thumb on one chosen
 * corner and changes the element's size; for left or top corners it also moves Left or Top so the
 * opposite edge stays fixed. MovingAdorner covers the element with an invisible thumb and moves it
 * while keeping it inside the parent. Positions are read and written only through Canvas attached
 * properties.
 */
namespace Zenlelio.Micro.Controls.Util
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Windows.Input;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Adornedとはその領域の右下にThumbを表示する
    /// これをドラッグすることでAdorned領域を拡大縮小できる
    /// </summary>
    public class Adorners
    {
        public Adorners()
        {
        }

        /// <summary>
        /// Resizes its element from a single corner chosen at construction, and raises SizeChanged
        /// after every drag step.
        /// </summary>
        public class ResizingAdorner : Adorner
        {
            /// <summary>
            /// The values are only compared for equality in this class, so their numbers have no
            /// effect.
            /// </summary>
            public enum ResizingAdornerCorner
            {
                resizingAdornerCornerLeftTop = 0,
                resizingAdornerCornerLeftBottom = 1,
                resizingAdornerCornerRightTop = 2,
                resizingAdornerCornerRightBottom = 4
            }

            public event EventHandler SizeChanged;

            Thumb resizingThumb = null;
            VisualCollection visualChildren;

            /// <summary>
            /// The field initializer runs before the constructor body, so the one-argument
            /// constructor passes RightBottom here.
            /// </summary>
            ResizingAdornerCorner currentResizingAdornerCorner = ResizingAdornerCorner.resizingAdornerCornerRightBottom;

            public ResizingAdorner(UIElement adornedElement)
                : base(adornedElement)
            {
                InternalConstruct(adornedElement, currentResizingAdornerCorner);
            }

            public ResizingAdorner(UIElement adornedElement,
                ResizingAdornerCorner resizingAdornerCorner)
                : base(adornedElement)
            {
                InternalConstruct(adornedElement, resizingAdornerCorner);
            }

            private void InternalConstruct(UIElement adornedElement,
                ResizingAdornerCorner resizingAdornerCorner)
            {
                // Must exist before BuildAdornerCorner adds the thumb to it, and before layout
                // calls VisualChildrenCount or GetVisualChild.
                visualChildren = new VisualCollection(this);

                currentResizingAdornerCorner = resizingAdornerCorner;

                // LeftTop and RightBottom lie on the same diagonal, so they share the NW-SE
                // cursor; the other two corners get NE-SW.
                if (currentResizingAdornerCorner == ResizingAdornerCorner.resizingAdornerCornerLeftTop ||
                    currentResizingAdornerCorner == ResizingAdornerCorner.resizingAdornerCornerRightBottom)
                    BuildAdornerCorner(ref resizingThumb, Cursors.SizeNWSE);

                else
                    BuildAdornerCorner(ref resizingThumb, Cursors.SizeNESW);

                resizingThumb.DragDelta += new DragDeltaEventHandler(HandleDragDelta);
            }

            private void HandleDragDelta(object sender, DragDeltaEventArgs args)
            {
                FrameworkElement adornedElement = this.AdornedElement as FrameworkElement;
                Thumb hitThumb = sender as Thumb;
                if (adornedElement == null || hitThumb == null)
                    return;

                // Ensure that the Width and Height are properly initialized after the resize.
                EnforceSize(adornedElement);

                // Right and bottom edges follow the drag; size never drops below the thumb's size,
                // and MaxWidth/MaxHeight were already reduced by Left/Top in EnforceSize. Example:
                // parent 300 wide, Left 50, Width 200, drag +80 gives 280, capped to 250.
                if (currentResizingAdornerCorner == ResizingAdornerCorner.resizingAdornerCornerRightBottom)
                {
                    double width1 = Math.Max(
                        adornedElement.Width + args.HorizontalChange,
                        hitThumb.DesiredSize.Width
                        );
                    double height1 = Math.Max(
                        adornedElement.Height + args.VerticalChange,
                        hitThumb.DesiredSize.Height
                        );

                    // limit to the maximum size
                    width1 = Math.Min(adornedElement.MaxWidth, width1);
                    height1 = Math.Min(adornedElement.MaxHeight, height1);

                    adornedElement.Width = width1;
                    adornedElement.Height = height1;
                }
                else if (currentResizingAdornerCorner == ResizingAdornerCorner.resizingAdornerCornerRightTop)
                {
                    // The right edge follows the drag, but the height grows as the top edge moves
                    // up (a negative VerticalChange), so Top moves by the old height minus the new
                    // one and the bottom edge stays where it is.
                    adornedElement.Width = Math.Min(adornedElement.MaxWidth,
                        Math.Max(adornedElement.Width + args.HorizontalChange,
                        hitThumb.DesiredSize.Width
                        ));

                    double heightRT = Math.Max(adornedElement.Height - args.VerticalChange,
                        hitThumb.DesiredSize.Height
                        );
                    double moveTopRT = Canvas.GetTop(adornedElement) + adornedElement.Height - heightRT;
                    // Example: Top 40, Height 100, drag -60 gives height 160 and Top -20; the
                    // overshoot is taken off the height (140) and Top is pinned to 0, so the
                    // bottom edge still stays at 140.
                    if (moveTopRT < 0)
                    {
                        heightRT += moveTopRT;
                        moveTopRT = 0;
                    }
                    adornedElement.Height = heightRT;
                    Canvas.SetTop(adornedElement, moveTopRT);
                }
                else if(currentResizingAdornerCorner == ResizingAdornerCorner.resizingAdornerCornerLeftBottom)
                {
                    // Mirror of the top-edge case on the horizontal axis: the width grows as the
                    // left edge moves left, and any overshoot past 0 is taken off the width.
                    double widthLB = Math.Max(adornedElement.Width - args.HorizontalChange,
                        hitThumb.DesiredSize.Width
                        );
                    double moveLeftLB = Canvas.GetLeft(adornedElement) + adornedElement.Width - widthLB;
                    if (moveLeftLB < 0)
                    {
                        widthLB += moveLeftLB;
                        moveLeftLB = 0;
                    }
                    adornedElement.Width = widthLB;
                    Canvas.SetLeft(adornedElement, moveLeftLB);

                    // EnforceSize reduces MaxHeight only for right-hand corners, so this cap
                    // subtracts Top itself to keep the bottom edge inside the parent.
                    adornedElement.Height = Math.Min(adornedElement.MaxHeight - Canvas.GetTop(adornedElement),
                        Math.Max(adornedElement.Height + args.VerticalChange,
                        hitThumb.DesiredSize.Height
                        ));
                }
                else // Resizing Adorner Corner = LeftTop
                {
                    // Both dimensions change against the drag direction, and both Left and Top
                    // shift so that the right and bottom edges stay fixed.
                    double width1 = Math.Max(adornedElement.Width - args.HorizontalChange,
                        hitThumb.DesiredSize.Width
                        );

                    double height1 = Math.Max(adornedElement.Height - args.VerticalChange,
                        hitThumb.DesiredSize.Height
                        );

                    double left = Canvas.GetLeft(adornedElement);
                    double top  = Canvas.GetTop(adornedElement);

                    // Dragging the top-left corner moves Left and Top by the amount the size
                    // shrinks, so the far edges stay put.
                    double moveWhitdh = left + (adornedElement.Width - width1);
                    double moveHeight = top + (adornedElement.Height - height1);

                    // MaxWidth/MaxHeight here are the parent's full size, since this corner is not
                    // reduced in EnforceSize; this keeps the new Left/Top at least one thumb's
                    // size away from the parent's far edge.
                    if (adornedElement.MaxWidth - hitThumb.DesiredSize.Width < moveWhitdh)
                        moveWhitdh = adornedElement.MaxWidth - hitThumb.DesiredSize.Width;

                    if (adornedElement.MaxHeight - hitThumb.DesiredSize.Height < moveHeight)
                        moveHeight = adornedElement.MaxHeight - hitThumb.DesiredSize.Height;

                    double diffX = 0;
                    double diffY = 0;

                    // Example: Left 10, Width 100, drag -30 gives width 130 and Left -20; diffX
                    // becomes -20, so the width becomes 110 and Left becomes 0.
                    if (moveWhitdh < 0)
                    {
                        diffX += moveWhitdh;
                        moveWhitdh = 0;
                    }

                    if (moveHeight < 0)
                    {
                        diffY += moveHeight;
                        moveHeight = 0;
                    }


                    adornedElement.Width  = width1 + diffX;
                    adornedElement.Height = height1 + diffY;

                    Canvas.SetLeft(adornedElement, moveWhitdh);
                    Canvas.SetTop(adornedElement,  moveHeight);
                }

                // Raised after every drag step, even when clamping left the size and position
                // unchanged.
                if (null != SizeChanged)
                    SizeChanged(this, new EventArgs());
            }

            /// <summary>
            /// Centres the thumb on the chosen corner of the adorned element's desired size, with
            /// half of it outside the element, and sizes it from the adorner's own DesiredSize.
            /// </summary>
            protected override Size ArrangeOverride(Size finalSize)
            {
                double desiredWidth = AdornedElement.DesiredSize.Width;
                double desiredHeight = AdornedElement.DesiredSize.Height;

                double adornerWidth = this.DesiredSize.Width;
                double adornerHeight = this.DesiredSize.Height;

                if (currentResizingAdornerCorner == ResizingAdornerCorner.resizingAdornerCornerRightBottom)
                    resizingThumb.Arrange(new Rect(desiredWidth - adornerWidth / 2,
                        desiredHeight - adornerHeight / 2, adornerWidth, adornerHeight));

                else if (currentResizingAdornerCorner == ResizingAdornerCorner.resizingAdornerCornerRightTop)
                    resizingThumb.Arrange(new Rect(desiredWidth - adornerWidth / 2,
                        0 - adornerHeight / 2, adornerWidth, adornerHeight));

                else if (currentResizingAdornerCorner == ResizingAdornerCorner.resizingAdornerCornerLeftBottom)
                    resizingThumb.Arrange(new Rect(0 - adornerWidth / 2,
                        desiredHeight - adornerHeight / 2, adornerWidth, adornerHeight));

                else
                    resizingThumb.Arrange(new Rect(0 - adornerWidth / 2,
                        0 - adornerHeight / 2, adornerWidth, adornerHeight));

                return finalSize;
            }

            /// <summary>
            /// ref lets this assign the caller's field; the null check makes a second call do
            /// nothing. Adding the thumb to visualChildren is what makes it rendered and
            /// hit-tested.
            /// </summary>
            private void BuildAdornerCorner(ref Thumb cornerThumb, Cursor customizedCursor)
            {
                if (cornerThumb != null) return;

                cornerThumb = new Thumb();

                // Set some arbitrary visual characteristics.
                cornerThumb.Cursor = customizedCursor;
                // Gives a 10x10 black square at 40% opacity.
                cornerThumb.Height = cornerThumb.Width = 10;
                cornerThumb.Opacity = 0.4;
                cornerThumb.Background = new SolidColorBrush(Colors.Black);

                visualChildren.Add(cornerThumb);
            }

            /// <summary>
            /// A NaN Width, Height, Left or Top would turn every later sum into NaN, so each is
            /// given a real value first. Max sizes are reassigned from the parent each time, so the
            /// subtraction below does not build up across drag steps while a parent exists.
            /// </summary>
            private void EnforceSize(FrameworkElement adornedElement)
            {
                if (adornedElement.Width.Equals(Double.NaN))
                    adornedElement.Width = adornedElement.DesiredSize.Width;
                if (adornedElement.Height.Equals(Double.NaN))
                    adornedElement.Height = adornedElement.DesiredSize.Height;

                FrameworkElement parent = adornedElement.Parent as FrameworkElement;
                if (parent != null)
                {
                    adornedElement.MaxHeight = parent.ActualHeight;
                    adornedElement.MaxWidth = parent.ActualWidth;
                }
                double left = Canvas.GetLeft(adornedElement);
                double top = Canvas.GetTop(adornedElement);

                if (left.Equals(Double.NaN))
                {
                    Canvas.SetLeft(adornedElement, 0);
                    left = 0;
                }

                if (top.Equals(Double.NaN))
                {
                    Canvas.SetTop(adornedElement, 0);
                    top = 0;
                }

                // For right-hand corners the cap becomes the room left between the element's
                // Left/Top and the parent's far edges. Example: parent 400 wide, Left 100 gives
                // MaxWidth 300.
                if( currentResizingAdornerCorner == ResizingAdornerCorner.resizingAdornerCornerRightBottom ||
                    currentResizingAdornerCorner == ResizingAdornerCorner.resizingAdornerCornerRightTop)
                {
                    adornedElement.MaxWidth = adornedElement.MaxWidth - left;
                    adornedElement.MaxHeight = adornedElement.MaxHeight - top;
                }
            }

            /// <summary>
            /// This override and GetVisualChild expose the thumb to WPF's visual tree; without them
            /// it would not be drawn or receive the mouse.
            /// </summary>
            protected override int VisualChildrenCount
            {
                get
                {
                    return visualChildren.Count;
                }
            }

            protected override Visual GetVisualChild(int index)
            {
                return visualChildren[index];
            }
        }

        /// <summary>
        /// Moves its element by dragging anywhere on it, and raises PositionChanged after every
        /// step.
        /// </summary>
        public class MovingAdorner : Adorner
        {
            public event EventHandler PositionChanged;

            Thumb thumb = null;
            VisualCollection visualChildren;

            public MovingAdorner(UIElement adornedElement)
                : base(adornedElement)
            {
                visualChildren = new VisualCollection(this);
                BuildAdornerCorner(ref thumb, Cursors.SizeAll);

                thumb.DragDelta += new DragDeltaEventHandler(HandleDragDelta);
            }

            private void HandleDragDelta(object sender, DragDeltaEventArgs args)
            {
                FrameworkElement adornedElement = this.AdornedElement as FrameworkElement;
                Thumb hitThumb = sender as Thumb;
                if (adornedElement == null || hitThumb == null)
                    return;

                // Ensure that the Width and Height are properly initialized after the resize.
                EnforceSize(adornedElement);

                double left = Canvas.GetLeft(adornedElement);
                double top  = Canvas.GetTop(adornedElement);

                // Clamps the far edges first and the near edges last, so an element wider than its
                // parent ends at 0. Example: parent 300, Width 100, Left 180, drag +50 gives 230,
                // and since 230+100 > 300 Left becomes 200.
                double moveLeft = left + args.HorizontalChange;
                double moveTop = top + args.VerticalChange;

                if (moveLeft + adornedElement.Width > adornedElement.MaxWidth)
                    moveLeft = adornedElement.MaxWidth - adornedElement.Width;

                if (moveTop + adornedElement.Height > adornedElement.MaxHeight)
                    moveTop = adornedElement.MaxHeight - adornedElement.Height;

                moveLeft = Math.Max(0, moveLeft);
                moveTop  = Math.Max(0, moveTop);

                Canvas.SetLeft(adornedElement, moveLeft);
                Canvas.SetTop(adornedElement,  moveTop);

                if (null != PositionChanged)
                    PositionChanged(this, new EventArgs());
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                // The thumb spans the adorner from its origin, so the whole element acts as the
                // drag handle.
                thumb.Arrange(new Rect(0, 0,
                    this.DesiredSize.Width, this.DesiredSize.Height));

                return finalSize;
            }

            private void BuildAdornerCorner(ref Thumb moveThumb, Cursor customizedCursor)
            {
                if (moveThumb != null) return;

                moveThumb = new Thumb();

                // Set some arbitrary visual characteristics.
                moveThumb.Cursor  = customizedCursor;
                // Zero opacity hides the thumb but leaves it hit-testable, so it still takes drags
                // and shows the SizeAll cursor.
                moveThumb.Opacity = 0;

                visualChildren.Add(moveThumb);
            }

            /// <summary>
            /// Unlike the resize version, this does not reduce MaxWidth/MaxHeight by position,
            /// because HandleDragDelta adds Width and Height itself when clamping.
            /// </summary>
            private void EnforceSize(FrameworkElement adornedElement)
            {
                if (adornedElement.Width.Equals(Double.NaN))
                    adornedElement.Width = adornedElement.DesiredSize.Width;
                if (adornedElement.Height.Equals(Double.NaN))
                    adornedElement.Height = adornedElement.DesiredSize.Height;

                FrameworkElement parent = adornedElement.Parent as FrameworkElement;
                if (parent != null)
                {
                    adornedElement.MaxHeight = parent.ActualHeight;
                    adornedElement.MaxWidth = parent.ActualWidth;
                }
                double left = Canvas.GetLeft(adornedElement);
                double top = Canvas.GetTop(adornedElement);

                if (left.Equals(Double.NaN))
                {
                    Canvas.SetLeft(adornedElement, 0);
                }

                if (top.Equals(Double.NaN))
                {
                    Canvas.SetTop(adornedElement, 0);
                }
            }

            protected override int VisualChildrenCount
            {
                get
                {
                    return visualChildren.Count;
                }
            }

            protected override Visual GetVisualChild(int index)
            {
                return visualChildren[index];
            }

        }
    }
}
