using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CyriTix;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
	/// <summary>
	/// Graphic element displaying a series of points relative to a coordinate system.
	/// </summary>
	[Zenlelio.Micro.Reflection.GraphicElement("PointsRelativeGraphics", "Overlay", "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayEvents",
		FeatureGroup.Points, FeatureGroup.Angle, FeatureGroup.Image)]
	public class PointsRelativeGraphics : GraphicElement
	{
		/// <summary>
		/// Created lazily by the LocalCoordinateSystem getter. Code that reads this field directly
		/// (ScaleImageTransform, TransformCore, RenderAdornerLayerCore) assumes the getter has
		/// already run at least once.
		/// </summary>
		private CoordinateSystemGraphics localCoordinateSystem;
		private EventsGraphics points;

		/// <summary>
		/// Initializes a new instance of the <see cref="PointsRelativeGraphics"/> class.
		/// </summary>
		public PointsRelativeGraphics()
			: base("PointsRelativeGraphics")
		{
			this.SetMetadata(new GraphicElementMetadata(
				GraphicElementMetadata.GraphicElementFeatures.HasLines | GraphicElementMetadata.GraphicElementFeatures.HasText | GraphicElementMetadata.GraphicElementFeatures.HasMeasure));

			this.PropertyChanged += this.OnPointsRelativeGraphicsPropertyChanged;

			// set default values
			this.FontSize = 24;
			this.StrokeZoomWithImage = false;
		}

		/// <summary>
		/// Gets or sets the local coordinate system.
		/// </summary>
		/// <value>The local coordinate system.</value>
		public CoordinateSystemGraphics LocalCoordinateSystem
		{
			get
			{
				// Lazy creation also subscribes to change notifications, so edits to a
				// default-created system still trigger a redraw of this element.
				if (this.localCoordinateSystem == null)
				{
					this.localCoordinateSystem = new CoordinateSystemGraphics();
					this.localCoordinateSystem.PropertyChanged += this.OnLocalCoordinateSystemPropertyChanged;
				}

				return this.localCoordinateSystem;
			}

			set
			{
				// The handler is moved from the old instance to the new one so that a replaced
				// coordinate system stops forcing redraws of this element.
				if (localCoordinateSystem != value)
				{
					if (localCoordinateSystem != null)
						localCoordinateSystem.PropertyChanged -= OnLocalCoordinateSystemPropertyChanged;

					localCoordinateSystem = value;

					if (localCoordinateSystem != null)
						localCoordinateSystem.PropertyChanged += OnLocalCoordinateSystemPropertyChanged;

					OnVisualPropertyChanged("LocalCoordinateSystem");
				}
			}
		}

		/// <summary>
		/// Gets or sets the event points.
		/// </summary>
		/// <value>The event points.</value>
		public EventsGraphics Points
		{
			get
			{
				if (this.points == null)
				{
					// Lazy creation subscribes here too, so a default-created point set reports
					// its changes as geometry changes.
					this.points = new EventsGraphics();
					this.points.PropertyChanged += this.OnPointsPropertyChanged;
				}

				return this.points;
			}

			set
			{
				if (points != value)
				{
					if (points != null)
						points.PropertyChanged -= OnPointsPropertyChanged;

					points = value;
					
					if (points != null)
						points.PropertyChanged += OnPointsPropertyChanged;

					// Replacing the point set changes the shape of the element, so listeners to
					// Geometry are told before the visual refresh.
					OnPropertyChanged("Geometry");
					OnVisualPropertyChanged("Points");
				}
			}
		}

		public override void ScaleImageTransform(double scale)
		{
			base.ScaleImageTransform(scale);

			// These use the fields directly and throw if neither getter has run yet.
			this.localCoordinateSystem.ScaleImageTransform(scale);
			this.points.ScaleImageTransform(scale);
		}

		/// <summary>
		/// Core loader from storage (OLE storages or XML DOMs).
		/// </summary>
		/// <param name="st">The storage to load data from.</param>
		protected override void LoadFromXmlCore(IXStorage st)
		{
			base.LoadFromXmlCore(st);

			IXStorage geometryStorage = st.GetElement("Geometry");

			if (geometryStorage != null)
			{
				IXStorage localCoordinateSystemStorage = geometryStorage.GetElement("LocalCoordinateSystem");

				if (localCoordinateSystemStorage != null)
				{
					// The field is assigned without subscribing to PropertyChanged, so a
					// coordinate system created here does not raise geometry redraws until it is
					// replaced through the setter.
					if (this.localCoordinateSystem == null)
						this.localCoordinateSystem = new CoordinateSystemGraphics();

					if (this.localCoordinateSystem.BaseLine1 == null)
						this.localCoordinateSystem.BaseLine1 = new LineGraphics();

					localCoordinateSystemStorage.LoadElementData("AxisX", this.localCoordinateSystem.BaseLine1);
					// The current values are passed as defaults, so missing DeltaX or DeltaY
					// elements leave the values unchanged.
					this.localCoordinateSystem.DeltaX = localCoordinateSystemStorage.GetElementValue("DeltaX", this.localCoordinateSystem.DeltaX);
					this.localCoordinateSystem.DeltaY = localCoordinateSystemStorage.GetElementValue("DeltaY", this.localCoordinateSystem.DeltaY);
				}

				ObservablePointCollection pointCollection = null;
				// When the stored string is missing, an empty string is passed in. If that yields
				// null, the existing points are kept.
				pointCollection = Zenlelio.Micro.Utilities.PropertyConverter.GetPointCollectionFromInvariantString(geometryStorage.GetElementValue("Points", string.Empty), pointCollection);

				if (pointCollection != null)
				{
					// This is a fresh instance, so the PropertyChanged handler is moved to it
					// from the old one.
					if (this.points != null)
						this.points.PropertyChanged -= this.OnPointsPropertyChanged;

					this.points = new EventsGraphics();
					this.points.Points = pointCollection;
					this.points.PropertyChanged += this.OnPointsPropertyChanged;
				}
			}
		}

		/// <summary>
		/// Core saver to storage (OLE storages or XML DOMs).
		/// </summary>
		/// <param name="st">The storage to save data to.</param>
		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);

			IXStorage geometryStorage = st.OpenElement("Geometry");

			if (localCoordinateSystem != null)
			{
				IXStorage localCoordinateSystemStorage = geometryStorage.AddElement("LocalCoordinateSystem");

				if (this.localCoordinateSystem.BaseLine1 != null)
					localCoordinateSystemStorage.SaveElementData("AxisX", this.localCoordinateSystem.BaseLine1);

				// DeltaX and DeltaY are written only when a normal line exists. Otherwise the
				// loader falls back to its current values.
				if (this.localCoordinateSystem.NormalLine != null)
				{
					localCoordinateSystemStorage.SetElementValue("DeltaX", this.localCoordinateSystem.DeltaX);
					localCoordinateSystemStorage.SetElementValue("DeltaY", this.localCoordinateSystem.DeltaY);
				}
			}

			if (this.points != null)
			{
				geometryStorage.SetElementValue("Points", Zenlelio.Micro.Utilities.PropertyConverter.GetInvariantStringFromPointCollection(this.Points.Points));
			}
		}

		/// <summary>
		/// Transforms with the specified transform.
		/// </summary>
		/// <param name="transform">The transform.</param>
		protected override void TransformCore(Transform transform)
		{
			if (transform == null)
			{
				return;
			}

			// These use the fields directly, so they require both parts to have been created
			// through the getters or by loading.
			this.localCoordinateSystem.Transform(transform);
			this.points.Transform(transform);
		}

		/// <summary>
		/// Renders this element.
		/// </summary>
		/// <param name="drawingContext">The drawing context.</param>
		/// <param name="renderContext">The render context.</param>
		protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
		{
			this.LocalCoordinateSystem.Render(drawingContext, renderContext);

			EventsGraphics eventsGraphics = this.Points;
			// The marker size is divided by the render scale so markers keep a constant on-screen
			// size. For example, a size of 10 at a scale of 2 gives 5 image units.
			eventsGraphics.MarkerSize = this.MarkerSize / renderContext.Scale;
			eventsGraphics.Render(drawingContext, renderContext);
		}

		/// <summary>
		/// Renders the adorner layer.
		/// </summary>
		/// <param name="drawingContext">The drawing context.</param>
		/// <param name="renderContext">The render context.</param>
		protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
		{
			HandleCollection handles = this.GetHandles();

			if (handles != null)
			{
				Brush handleBrush = SharedResources.HandleBrush;
				Pen handlePen = GetHandlePen(renderContext);

				foreach (Handle handle in handles)
				{
					// If the owner is an EventsGraphics object, then it is a vertex.
					// We can identify anchor points from local coordinate system with NormalLine.
					if (handle.Owner is EventsGraphics || handle.Owner == this.localCoordinateSystem.NormalLine || (int)handle.OwnerContext != 0)
					{
						drawingContext.DrawGeometry(handleBrush, handlePen, handle.Geometry);
					}
				}
			}
		}

		/// <summary>
		/// Core of the <see cref="H:GetHandles"/> method.
		/// </summary>
		/// <returns>A <see cref="T:CyriTix.HandleCollection"/> collection containing all handles in the graphic element.</returns>
		protected override HandleCollection GetHandlesCore()
		{
			HandleCollection handles = new HandleCollection();
			// Text handles get consecutive contexts 0, 1, 2 and so on, one per text item.
			int handleCtx = 0;

			foreach (GraphicElementText text in this.TextCollection)
			{
				text.AddTextHandles(handles, handleCtx);
				handleCtx++;
			}

			// The size is pushed to the children before their handles are requested, so child
			// handles match this element's handle size.
			this.LocalCoordinateSystem.HandleSize = this.HandleSize;
			this.Points.HandleSize = this.HandleSize;

			HandleCollection localCoordinateSystemHandles = this.LocalCoordinateSystem.GetFreeHandles();
			if (localCoordinateSystemHandles != null && localCoordinateSystemHandles.Count > 0)
			{
				foreach (Handle localCoordinateSystemHandle in localCoordinateSystemHandles)
				{
					// Skip the handle of the entire coordinate system.
					if (localCoordinateSystemHandle.Owner == this.LocalCoordinateSystem && (int)localCoordinateSystemHandle.OwnerContext == 0) continue;

					// -1 handles should not generate free handles at all!
					if ((int)localCoordinateSystemHandle.OwnerContext < 0) continue;

					// Reparenting makes a drag on a child handle act through this element.
					localCoordinateSystemHandle.OwnerParent = this;

					// Add whole base-line as move all element handle.
					if (localCoordinateSystemHandle.Owner == localCoordinateSystem.BaseLine1 && (int)localCoordinateSystemHandle.OwnerContext == 0)
					{
						// The base line's handle is rebuilt with a SizeAll cursor so that it moves
						// the whole element.
						Handle newHandle = new Handle(localCoordinateSystemHandle.Owner, 0, localCoordinateSystemHandle.Geometry, Cursors.SizeAll);
						newHandle.OwnerParent = localCoordinateSystemHandle.OwnerParent;
						handles.Add(newHandle);
					}
					// Add normal anchor to rotate coordinate system.
					else if (localCoordinateSystemHandle.Owner == localCoordinateSystem.NormalLine && (int)localCoordinateSystemHandle.OwnerContext == 0)
					{
						// The normal-line anchor gets a cursor that follows the current rotation,
						// which marks it as the rotation grip.
						Handle newHandle = new Handle(localCoordinateSystemHandle.Owner, 0, localCoordinateSystemHandle.Geometry, this.GetRotatedCursor(Cursors.SizeWE));
						newHandle.OwnerParent = localCoordinateSystemHandle.OwnerParent;
						handles.Add(newHandle);
					}
					else
					{
						handles.Add(localCoordinateSystemHandle);
					}
				}
			}

			HandleCollection eventsGraphicsHandles = this.Points.GetFreeHandles();
			if (eventsGraphicsHandles != null && eventsGraphicsHandles.Count > 0)
			{
				foreach (Handle eventsHandle in eventsGraphicsHandles)
				{
					// -1 handles should not generate free handles at all!
					if ((int)eventsHandle.OwnerContext < 0) continue;

					eventsHandle.OwnerParent = this;
					handles.Add(eventsHandle);
				}
			}

			// Add move-all element handle.
			handles.Add(new Handle(this, 0, new RectangleGeometry(new Rect(Bounds.Left, Bounds.Top, Bounds.Width, Bounds.Height)), Cursors.ScrollAll));

			// Add rotation anchor.
			if (this.IsRotationEnable)
			{
				handles.Add(this.GetRotationHandle(1));
			}

			return handles;
		}

		/// <summary>
		/// Updates the handles; called by <see cref="M:UpdateHandles"/>.
		/// </summary>
		/// <param name="renderContext">The render context.</param>
		protected override void UpdateHandlesCore(RenderContext renderContext)
		{
			if (this.points != null)
			{
				this.points.UpdateHandles(renderContext);
			}

			if (this.localCoordinateSystem != null)
			{
				this.localCoordinateSystem.UpdateHandles(renderContext);
			}

			base.UpdateHandlesCore(renderContext);
		}

		/// <summary>
		/// Check to see if the element intersects a given rectangle.
		/// </summary>
		/// <param name="rect">Rectangle to check against.</param>
		/// <returns>true if the element intersects with the given rect.</returns>
		protected override bool IntersectsRectCore(Rect rect)
		{
			Geometry geometry = new RectangleGeometry(this.Bounds);

			if (geometry != null)
			{
				// Create rectangle geometry from the selection region.
				var myRect = new RectangleGeometry(rect);
				var intersectionDetail = IntersectionDetail.Empty;

				// The bounds are axis-aligned, so they are rotated to the element's orientation
				// before testing.
				if(this.Rotation != 0.0)
				{
					geometry = GeometryHelper.GetTransformedGeometry(geometry, this.GetRotateTransform());
				}

				Point p1 = rect.Location;
				Point p2 = new Point(rect.Right, rect.Top);
				Point p3 = new Point(rect.Left, rect.Bottom);
				Point p4 = new Point(rect.Right, rect.Bottom);

				// A corner of the selection inside the element counts as a hit. This covers a
				// selection rectangle that lies wholly within the element.
				if(geometry.FillContains(p1) || geometry.FillContains(p2) || geometry.FillContains(p3) || geometry.FillContains(p4))
				{
					return true;
				}

				// Intersect the selection region with the geometry.
				intersectionDetail = myRect.FillContainsWithDetail(geometry);

				// If the intersection detail is not empty, the selection region contains
				// at least part of the element.
				if (intersectionDetail != IntersectionDetail.Empty)
				{
                    return true;
                }
			}

			return false;
		}

		/// <summary>
		/// Core routine to retrieve the <see cref="Geometry"/> object describing this element.
		/// </summary>
		/// <returns>A <see cref="Geometry"/> object describing this element.</returns>
		protected override Geometry GetGeometryCore()
		{
			GeometryGroup geometryGroup = new GeometryGroup();

			Geometry localCoordinateSystemGeometry = this.LocalCoordinateSystem.GetGeometry();

			if (localCoordinateSystemGeometry != null)
			{
				geometryGroup.Children.Add(localCoordinateSystemGeometry);
			}

			Geometry eventGeometry = this.Points.GetGeometry();

			if (eventGeometry != null)
			{
				geometryGroup.Children.Add(eventGeometry);
			}

			// An empty group is returned rather than null when neither part has geometry.
			return geometryGroup;
		}

		/// <summary>
		/// Gets the points.
		/// </summary>
		/// <returns>The points of the coordinate system lines and the event points.</returns>
		protected override IList<Point> GetPointsCore()
		{
			IList<Point> points = new List<Point>();

			if (this.LocalCoordinateSystem.BaseLine1 != null)
			{
				points.Add(new Point(this.LocalCoordinateSystem.BaseLine1.X1, this.LocalCoordinateSystem.BaseLine1.Y1));
				points.Add(new Point(this.LocalCoordinateSystem.BaseLine1.X2, this.LocalCoordinateSystem.BaseLine1.Y2));
			}

			if (this.LocalCoordinateSystem.NormalLine != null)
			{
				points.Add(new Point(this.LocalCoordinateSystem.NormalLine.X1, this.LocalCoordinateSystem.NormalLine.Y1));
				points.Add(new Point(this.LocalCoordinateSystem.NormalLine.X2, this.LocalCoordinateSystem.NormalLine.Y2));
			}

			// Points is never null here because its getter creates the instance on demand.
			if (this.Points != null)
			{
				foreach (var point in this.Points.Points)
				{
					points.Add(point);
				}
			}

			return points;
		}

		/// <summary>
		/// Gets the icon.
		/// </summary>
		/// <returns>Returns the icon for this element.</returns>
		protected override string GetIconNameCore()
		{
			return "OverlayEvents";
		}

		/// <summary>
		/// Inits the coordinates of the graphic by the specified start point.
		/// </summary>
		/// <param name="startPoint">The start point.</param>
		protected override void InitCore(Point startPoint)
		{
			this.LocalCoordinateSystem.Init(startPoint);
		}

		/// <summary>
		/// Copies the geometry from the specified element.
		/// </summary>
		/// <param name="sourceElement"></param>
		protected override void CopyGeometryFromCore(GraphicElement sourceElement)
		{
			PointsRelativeGraphics source = sourceElement as PointsRelativeGraphics;

			if (source != null)
			{
				this.LocalCoordinateSystem.CopyGeometryFrom(source.LocalCoordinateSystem);
				this.Points.CopyGeometryFrom(source.Points);
			}
		}

		/// <summary>
		/// QueryNewRenderOnScaleChangeCore
		/// </summary>
		/// <param name="oldScale"></param>
		/// <param name="newScale"></param>
		/// <param name="isControlSelected"></param>
		/// <returns>TRUE if re render is needed</returns>
		protected override bool QueryNewRenderOnScaleChangeCore(double oldScale, double newScale, bool isControlSelected)
		{
			// Marker size depends on the render scale, so every zoom change needs a new render.
			return true;
		}

		/// <summary>
		/// Events local coordinate system property changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
		/// <remarks>Fires geometry-changed events so that this element knows when to redraw.</remarks>
		private void OnLocalCoordinateSystemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			this.OnVisualPropertyChanged("Geometry");
		}

		/// <summary>
		/// Events points property changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
		/// <remarks>Fires geometry-changed events so that this element knows when to redraw.</remarks>
		private void OnPointsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			this.OnVisualPropertyChanged("Geometry");
		}

		/// <summary>
		/// Events overlay property changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
		/// <remarks>Passes the changed property on to the coordinate system and the points.</remarks>
		private void OnPointsRelativeGraphicsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Every property change on this element is mirrored onto both children, so they share
			// styling such as the font size set in the constructor.
			this.ResyncProperty(e.PropertyName, this.LocalCoordinateSystem);
			this.ResyncProperty(e.PropertyName, this.Points);
		}
	}
}
