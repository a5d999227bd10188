/*
 * Lays children out in a grid of fixed 320 by 320 cells, as many per row as fit the width. Once
 * more than one row is needed, the leftover width is spread evenly between columns.
 * ArrangeOverride stores each child's computed cell in the ChildTarget attached property. It
 * places the child at ChildLocation, which is seeded from the target only when the child has no
 * local ChildLocation yet.
 */
namespace Zenlelio.Micro.Controls {
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public class GalleryPanel : System.Windows.Controls.Panel {
        /// <summary>
        /// Cell position last computed for the child by ArrangeOverride.
        /// </summary>
        private static readonly DependencyProperty ChildTargetProperty =
            DependencyProperty.RegisterAttached("ChildTarget", typeof(System.Windows.Point), typeof(GalleryPanel));
        /// <summary>
        /// Where the child is actually placed. AffectsParentArrange makes any change to it re-run
        /// this panel's arrange.
        /// </summary>
        private static readonly DependencyProperty ChildLocationProperty =
            DependencyProperty.RegisterAttached("ChildLocation", typeof(System.Windows.Point), typeof(GalleryPanel),
                                                new FrameworkPropertyMetadata(new System.Windows.Point(),
                                                                              FrameworkPropertyMetadataOptions.
                                                                                  AffectsParentArrange));

        private double itemHeight = 320;
        private double itemWidth = 320;

        public static void SetChildTarget(UIElement element, System.Windows.Point point) {
            element.SetValue(ChildTargetProperty, point);
        }

        public static System.Windows.Point GetChildTarget(UIElement element) {
            return (System.Windows.Point)element.GetValue(ChildTargetProperty);
        }

        public static void SetChildLocation(UIElement element, System.Windows.Point point) {
            element.SetValue(ChildLocationProperty, point);
        }

        public static System.Windows.Point GetChildLocation(UIElement element) {
            return (System.Windows.Point)element.GetValue(ChildLocationProperty);
        }

        /// <summary>
        /// Every child is measured at the fixed cell size, whatever space is offered.
        /// </summary>
        protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize) {
            System.Windows.Size itemSize = new System.Windows.Size(this.itemWidth, this.itemHeight);
            foreach (UIElement child in this.Children) {
                child.Measure(itemSize);
            }

            int childrenPerRow = 0;

            // With unbounded width all children share one row. An empty panel still counts one
            // column, so the height division below never divides by zero and yields 0.
            if (availableSize.Width == double.PositiveInfinity) {
                childrenPerRow = System.Math.Max(1, this.Children.Count);
            } else {
                // A 1000-wide panel fits floor(1000 / 320) = 3 per row; any width under 320 still
                // gives 1.
                childrenPerRow = System.Math.Max(1, (int)System.Math.Floor(availableSize.Width / this.itemWidth));
            }

            double width = childrenPerRow * this.itemWidth;
            // Seven children at three per row give ceiling(7/3) = 3 rows, so 960 high.
            double height = this.itemHeight * System.Math.Ceiling((double)this.Children.Count / childrenPerRow);

            return new System.Windows.Size(width, height);
        }

        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize) {
            // The row length is worked out again from the final width, which can differ from the
            // width offered during measure.
            int childrenPerRow = System.Math.Max(1, (int)System.Math.Floor(finalSize.Width / this.itemWidth));
            System.Windows.Size itemSize = new System.Windows.Size(this.itemWidth, this.itemHeight);

            for (int index = 0; index < this.Children.Count; index++) {
                UIElement child = this.Children[index];

                System.Windows.Point target = CalcChildOffset(index, childrenPerRow, this.itemWidth, this.itemHeight, finalSize.Width, this.Children.Count);
                child.SetValue(ChildTargetProperty, target);

                // With no local ChildLocation the child is placed straight at its target. After
                // that it stays at its stored location until that property changes.
                if (child.ReadLocalValue(ChildLocationProperty) == DependencyProperty.UnsetValue) {
                    child.SetValue(ChildLocationProperty, target);
                    child.Arrange(new Rect(target, itemSize));
                } else {
                    System.Windows.Point location = (System.Windows.Point)child.GetValue(ChildLocationProperty);
                    child.Arrange(new Rect(location, itemSize));
                }
            }

            return finalSize;
        }

        private static System.Windows.Point CalcChildOffset(int index, int childrenPerRow, double itemWidth, double itemHeight,
                                                   double panelWidth, int totalChildren) {
            // The spacer is the free width divided by the column count. Half of it pads the left
            // edge and a full spacer separates columns. It stays 0 when every child fits in one
            // row, which packs them to the left.
            double spacer = 0.0;
            if (totalChildren > childrenPerRow) {
                spacer = (panelWidth - (childrenPerRow * itemWidth)) / (childrenPerRow);
            }

            int rowIndex = index / childrenPerRow;
            int columnIndex = index % childrenPerRow;

            // Width 1000, three columns and five children give spacer (1000 − 960) / 3 ≈ 13.3.
            // Index 4 is then row 1, column 1, at x ≈ 6.7 + 333.3 = 340 and y = 320.
            double x = (0.5f * spacer) + columnIndex * (itemWidth + spacer);
            double y = rowIndex * itemHeight;

            return new System.Windows.Point(x, y);
        }
    }
}
