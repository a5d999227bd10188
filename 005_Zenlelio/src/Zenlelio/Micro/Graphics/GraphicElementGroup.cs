using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;
namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Represents a group object that combines <see cref="GraphicElement"/> objects into one single <see cref="GraphicElement"/> object.
    /// </summary>
    public class GraphicElementGroup : GraphicElement
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicElementGroup"/> class.
        /// </summary>
        public GraphicElementGroup() : this("GraphicElementGroup") { }

        GraphicElementCollection children = new GraphicElementCollection();

        /// <summary>
        /// Protected constructor internally used.
        /// </summary>
        /// <param name="category"></param>
        protected GraphicElementGroup(string category)
            : base(category)
        {
            // Group currently does not produce the proper adorner layer with handles
            // Hence rotation is disabled.
            this.IsRotationEnable = false;
        }

        /// <summary>
        /// Gets the child elements of the objects.
        /// </summary>
        public GraphicElementCollection Children
        {
            get { return children; }
        }
        /// <summary>
        /// Adds a child graphic element into the collection.
        /// </summary>
        /// <param name="element">child graphic element</param>
        public void AddChild(GraphicElement element)
        {
            // Any property change on a child marks the group as modified. The handler is never
            // removed, so the group keeps a reference from each child.
            element.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnChildPropertyChanged);
            // Elements added straight through Children do not get this handler.
            Children.Add(element);
        }

        /// <summary>
        /// Load from xml, which is implemented here.
        /// </summary>
        /// <param name="st">storage for xml</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
        }

        /// <summary>
        /// Save to xml, which is implemented here.
        /// </summary>
        /// <param name="st">storage for xml</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
        }

        #region HitTest and Draw
        protected override void RenderCore(System.Windows.Media.DrawingContext drawingContext, RenderContext renderContext)
        {
        }

        protected override void RenderAdornerLayerCore(System.Windows.Media.DrawingContext drawingContext, RenderContext renderContext)
        {
        }

        protected override HandleCollection GetHandlesCore()
        {
            HandleCollection handles = new HandleCollection();
            foreach (GraphicElement element in this.Children)
            {
                // The handles are the children's own objects, so they still report the child as
                // owner, not the group.
                HandleCollection childHandles = element.GetHandles();
                foreach (Handle handle in childHandles)
                {
                    handles.Add(handle);
                }
            }
            return handles;
        }

        protected override bool IntersectsRectCore(Rect rect)
        {
            return false;
        }

        protected override System.Windows.Media.Geometry GetGeometryCore()
        {
            GeometryGroup group = new GeometryGroup();
            foreach (GraphicElement element in this.Children)
            {
                System.Windows.Media.Geometry childGeometry = element.GetGeometry();

                // create and apply rotation for better hittesting
                if (element.Rotation != 0)
                {
                    System.Windows.Media.RotateTransform rotation = element.GetRotateTransform();
                    // A frozen geometry cannot be changed, so a rotated clone is made and frozen
                    // again; an unfrozen one is changed in place, which also changes the child's
                    // geometry.
                    if (childGeometry.IsFrozen)
                    {
                        childGeometry = childGeometry.Clone();
                        // Replaces any transform the child geometry already had.
                        childGeometry.Transform = rotation;
                        childGeometry.Freeze();
                    }
                    else
                    {
                        childGeometry.Transform = rotation;
                    }
                }
                group.Children.Add(childGeometry);
            }
            return group;
        }
        #endregion //HitTest and Draw

        void OnChildPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.SetModified();
        }
    }
}
