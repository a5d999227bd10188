/*
 * A FrameworkElement that hosts raw Visual objects, such as a DrawingVisual, so they can be placed
 * inside panels like a Canvas.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace CyriTix.View
{
    public class VisualHost : FrameworkElement
    {
        private VisualCollection children;

        public VisualHost()
        {
            // Creating the VisualCollection with this element as parent makes each added visual a
            // visual child of the host.
            children = new VisualCollection(this);
        }

        public VisualCollection Children
        {
            get { return children; }
        }

        /// <summary>
        /// WPF walks the host's children through this count and GetVisualChild, so both must
        /// reflect the collection.
        /// </summary>
        protected override int VisualChildrenCount 
        {
            get { return children.Count; }
        }

        protected override Visual GetVisualChild(int index) 
        {
            if (index < 0 || index >= children.Count) 
            {
                // Indexes outside 0 to Count - 1 throw instead of returning null.
                throw new ArgumentOutOfRangeException();
            }

            return children[index];
        }
    }
}
