using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Shapes;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Represents an interaction point on <see cref="GraphicElement"/>.
    /// </summary>
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public class Handle
	{
		private GraphicElement owner;
        private GraphicElement ownerParent;
		private System.Windows.Media.Geometry geometry;
		private object ownerContext;
		private Cursor cursor;
        private System.Windows.Media.Transform transform;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="Handle"/> class.
        /// </summary>
		public Handle() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Handle"/> class.
        /// </summary>
        /// <param name="owner">the owner of handle</param>
        /// <param name="context">content of the handle</param>
        /// <param name="geometry">geometry of the handle</param>
        /// <param name="cursor">cursor of the handle</param>
        public Handle(GraphicElement owner, object context, System.Windows.Media.Geometry geometry, Cursor cursor)
        {
            this.owner = owner;
            this.ownerContext = context;
            this.geometry = geometry;
            this.cursor = cursor;
        }
		
        /// <summary>
        /// Transforms the Geometry with the defined transform.
        /// </summary>
		public virtual Transform Transform
        {
            set
            {
				// Assigning the same transform object again leaves the geometry unchanged.
				if (transform != value)
				{
                    // Each new transform is applied to the geometry as it is now, not to the
                    // original, so transforms add up. For example, two translations by 5 move the
                    // handle by 10.
                    transform = value;
                    TransformGeometry(transform);
				}
            }
			get { return transform; }
		}

        /// <summary>
        /// Gets the geometry of the handle.
        /// </summary>
        public System.Windows.Media.Geometry Geometry
        {
            get { return this.geometry; }
        }

        /// <summary>
        /// Gets or sets the Cursor of the passed Handle Object.
        /// Handle Object is the Element shown during drawing.
        /// </summary>
        public Cursor Cursor
        {
            get {
                return cursor;
            }
            set
            {
                cursor = value;
            }

        }

        /// <summary>
        /// Gets the owner of the Handle.
        /// </summary>
		public GraphicElement Owner
		{
			protected set { owner = value; }
			get { return owner; }
        }
        /// <summary>
        /// Gets the owner parent of the Handle.
        /// </summary>
        public GraphicElement OwnerParent
		{
			set { ownerParent = value; }
			get { return ownerParent; }
		}

        /// <summary>
        /// Gets the content of the Hnadle.
        /// </summary>
		public object OwnerContext
		{
			protected set { ownerContext = value; }
			get { return ownerContext; }
		}

        /// <summary>
        /// Transforms the geometry of the handle.
        /// </summary>
        private void TransformGeometry(Transform transform)
		{
			if (transform != null)
			{
				LineGeometry line = this.Geometry as LineGeometry;
				if (line != null)
				{
                    // Geometry objects may be frozen, so a new instance is built instead of
                    // changing this one.
                    geometry = new LineGeometry(transform.Transform(line.StartPoint), transform.Transform(line.EndPoint));
				}
				else
				{
					EllipseGeometry ellipse = this.Geometry as EllipseGeometry;
					if (ellipse != null)
					{
                        // Only the centre is moved; the radii stay the same, so a rotation or
                        // scale does not change the size of the circle.
                        geometry = new EllipseGeometry(transform.Transform(ellipse.Center), ellipse.RadiusX, ellipse.RadiusY);
					}
					else
					{
						// Union with an empty geometry flattens the shape into a PathGeometry with
						// the transform applied to its points.
						PathGeometry result = Geometry.Combine(Geometry.Empty, Geometry, GeometryCombineMode.Union, transform);
                        geometry = result;
					}
				}
			}
		}
	}


    /// <summary>
    /// Extends the Handle class but use path list as internal container rather than geometry
    /// because the geometry type is immutable and couldn't be changed directly.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class TouchHandle : Handle
    {
        /// <summary>
        /// Overrides Handle.Transform; code that uses a Handle reference reaches this member,
        /// which transforms the paths, since the base has no geometry here.
        /// </summary>
        private System.Windows.Media.Transform transform;
        private List<Path> pathList = new List<Path>();

        public TouchHandle(GraphicElement owner, object context, List<Path> pathList, Cursor cursor)
        {
            this.Owner = owner;
            this.OwnerContext = context;
            // The caller's list is kept without copying, so transforms change the caller's Path
            // objects.
            this.pathList = pathList;
            this.Cursor = cursor;
        }

        public List<Path> PathList
        {
            get
            {
                return pathList;
            }
        }

        /// <summary>
        /// Transforms the Path with the defined transform.
        /// </summary>
        public override Transform Transform
        {
            set
            {
                if (transform != value)
                {
                    transform = value;
                    TransformGeometry(transform);
                }
            }
            get { return transform; }
        }

        private void TransformGeometry(Transform transform)
        {
            if (transform != null)
            {
                for (int i = 0; i < this.pathList.Count; i++)
                {
                    // The current value is cloned because the path data may be frozen. The
                    // transform replaces any earlier one, so unlike Handle, transforms do not add
                    // up.
                    var clonedData = pathList[i].Data.CloneCurrentValue();
                    clonedData.Transform = transform;
                    pathList[i].Data = clonedData;
                }
            }
        }
    }
}
