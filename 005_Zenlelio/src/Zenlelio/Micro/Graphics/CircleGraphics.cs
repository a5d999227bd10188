/*
 * Defines a circle overlay element, stored as a center and a radius, together with two helper
 * lines. The reference line is drawn for the InOut and OutIn creation modes. The annotation line
 * shows a radius or diameter measurement. The creation mode is never saved; loading derives it
 * from the element's Category, and the mode then decides which lines are stored, drawn and offered
 * as handles. Geometry changes go through SetCircle, which raises one visual notification.
 * Transform and scale paths then move the reference and annotation lines so they stay in step with
 * the circle. A small connected-angle subclass of AngleGraphics is also declared here.
 */
namespace Zenlelio.Micro.Graphics {
	using System;
	using System.Windows;
	using System.Collections.Generic;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Linq;

	using CyriTix;
	using Zenlelio.Micro.Reflection;
	using Zenlelio.Micro.Utilities;
	using System.Globalization;

	/// <summary>
	/// CircleGraphics class defines a circle with following features:
	/// - center in X and Y coordinates as double values
	/// - radius as double value
	/// </summary>
	[GraphicElement("CircleGraphics", "Overlay",
		"Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayCircle",
		FeatureGroup.Region2d, FeatureGroup.Image)]
	public class CircleGraphics : GraphicElement {
		/// <summary>
		/// This enum defines the possible creation modes of a circle.
		/// </summary>
		public enum Creation {
			/// <summary>
			/// Members without explicit values take 0 through 3, so Points is 3 and TaugentPoints
			/// is the only member set to 4; GetIconNameCore and the rendering and handle branches
			/// have no case for TaugentPoints, so it behaves like Standard there.
			/// </summary>
			Standard,
			InOut,
			OutIn,
			Points,
			// Names that callers of another version use
			TaugentPoints = 4,
		}

		#region Fields

		/// <summary>
		/// Handle ids 1 to 9 are the box handles and 0 is the whole-circle geometry handle;
		/// creation-point handles and re-wrapped annotation handles are numbered upward from this
		/// value.
		/// </summary>
		public const int CreationPointHandleStartIndex = 10;
		private double centerX;
		private double centerY;
		private double radius;
		/// <summary>
		/// Created on first access of ReferenceLine, as a horizontal line from the center to the
		/// right edge; it is only saved and drawn in InOut and OutIn modes.
		/// </summary>
		private LineGraphics referenceLine;
		private Creation creationMode = Creation.Standard;
		private ObservablePointCollection creationPoints;
		/// <summary>
		/// Created on first access of AnnotationLine; it carries the radius or diameter measurement
		/// and keeps any position the user drags it to until a visibility flag changes.
		/// </summary>
		private LineGraphics annotationLine = null;
		/// <summary>
		/// Picks the cursor of the geometry handle (id 0) in GetHandlesCore.
		/// </summary>
		private bool editPointsMode = false;
		/// <summary>
		/// Static, so the cursor resource is loaded once and shared by every instance.
		/// </summary>
		private static Cursor penToolAddPointCursor;
		private static Cursor geometryHandleCursor;

		private bool isRadiusVisible;
		private bool isDiameterVisible;

		#endregion

		#region Constructors

		public CircleGraphics()
			: this("CircleGraphics") {

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CircleGraphics"/> class.
		/// </summary>
		protected CircleGraphics(string category)
			: base(category) {
			// initialize graphic element metadata
			this.SetMetadata(new GraphicElementMetadata(
				GraphicElementMetadata.GraphicElementFeatures.HasLines |
				GraphicElementMetadata.GraphicElementFeatures.HasFill |
				GraphicElementMetadata.GraphicElementFeatures.HasText |
				GraphicElementMetadata.GraphicElementFeatures.HasAnnotation));
			// Rotation stays disabled, yet IntersectsRectCore still handles a non-zero Rotation
			// through the rotated-geometry path.
			this.IsRotationEnable = false;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the x coordinate of the circle's center.
		/// </summary>
		public double CenterX {
			get { return this.centerX; }
			// Assigning the current value raises nothing; the reference and annotation lines are
			// not moved here, only by the update and transform methods.
			set {
				if (this.centerX != value) {
					this.centerX = value;
					this.OnPropertyChanged("Geometry");
					this.OnVisualPropertyChanged("CenterX");
				}
			}
		}

		/// <summary>
		/// Gets or sets the y coordinate of the circle's center.
		/// </summary>
		public double CenterY {
			get { return this.centerY; }
			set {
				if (this.centerY != value) {
					this.centerY = value;
					this.OnPropertyChanged("Geometry");
					this.OnVisualPropertyChanged("CenterY");
				}
			}
		}

		/// <summary>
		/// Gets or sets the circle's radius.
		/// </summary>
		public double Radius {
			get { return this.radius; }
			// Negative values are ignored without an error, so the radius never drops below zero
			// through this setter or SetCircle.
			set {
				if (value >= 0 && this.radius != value) {
					this.radius = value;
					this.OnPropertyChanged("Geometry");
					this.OnVisualPropertyChanged("Radius");
				}
			}
		}

		/// <summary>
		/// Gets or sets the circle's creation mode.
		/// </summary>
		public Creation CreationMode {
			get { return this.creationMode; }
			// No change notification is raised, and handles and icon only pick up the new mode the
			// next time they are queried.
			set {
				this.creationMode = value;
			}
		}

		/// <summary>
		/// Gets the circle creation points.
		/// </summary>
		public ObservablePointCollection CreationPoints {
			// Lazily created so that loading and copying can add to it even when nothing was set
			// before.
			get {
				if (this.creationPoints == null) {
					this.creationPoints = new ObservablePointCollection();
				}
				return this.creationPoints;
			}
		}

		/// <summary>
		/// Gets the reference line.
		/// </summary>
		public LineGraphics ReferenceLine {
			get {
				if (this.referenceLine == null) {
					this.referenceLine = new LineGraphics();
					this.ResetReferenceLine();
				}
				return this.referenceLine;
			}
		}

		public LineGraphics AnnotationLine {
			get {
				if (this.annotationLine == null) {
					this.annotationLine = new LineGraphics();
					this.ResetAnnotationLine();
				}
				return this.annotationLine;
			}
		}

		public bool IsRadiusVisible {
			get {
				return this.isRadiusVisible;
			}
			// Any real change resets both helper lines to their default positions, which discards
			// an annotation line the user has dragged.
			set {
				var oldValue = this.isRadiusVisible;
				this.isRadiusVisible = value;
				if (oldValue != value) {
					this.ResetReferenceLineAndAnnotationLine();
				}
			}
		}

		public bool IsDiameterVisible {
			get {
				return this.isDiameterVisible;
			}
			// Both flags can be true at once; ResetAnnotationLine and SetAnnotationShapeProperties
			// then give the diameter layout precedence.
			set {
				var oldValue = this.isDiameterVisible;
				this.isDiameterVisible = value;
				if (oldValue != value) {
					this.ResetReferenceLineAndAnnotationLine();
				}
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Sets the circle.
		/// </summary>
		/// <param name="centerX">The center X.</param>
		/// <param name="centerY">The center Y.</param>
		/// <param name="radius">The radius.</param>
		public void SetCircle(double centerX, double centerY, double radius) {
			// Writes the fields directly instead of using the property setters, so all three
			// values can change but only one "Geometry" visual notification is raised.
			bool updated = false;
			bool radiusChanged = false;

			if (this.centerX != centerX) {
				this.centerX = centerX;
				updated = true;
				this.OnPropertyChanged("CenterX");
			}

			if (this.centerY != centerY) {
				this.centerY = centerY;
				updated = true;
				this.OnPropertyChanged("CenterY");
			}

			// A negative radius is skipped here just as in the Radius setter, while the center may
			// still change.
			if (radius >= 0 && this.radius != radius) {
				this.radius = radius;
				updated = true;
				radiusChanged = true;
				this.OnPropertyChanged("Radius");
			}

			if (updated) {
				this.OnVisualPropertyChanged("Geometry");

				if (radiusChanged && this.IsDisplayIdVisible) {
					GraphicElementText textElement = this.TextCollection.GetTextElement("Label");
					if (textElement != null) {
						// Places the label against the radius; for example, radius 100 and
						// FontSize 12 give 100 - 70.71 - 12 = 17.29, so OffsetX is 17.29 and
						// OffsetY is -17.29.
						textElement.OffsetX = this.Radius - this.Radius * Math.Sin(Math.PI / 4) - this.FontSize;
						textElement.OffsetY = -textElement.OffsetX;
					}
				}
			}
		}

		/// <summary>
		/// Scales the image transform.
		/// </summary>
		/// <param name="scale">The scale.</param>
		public override void ScaleImageTransform(double scale) {
			base.ScaleImageTransform(scale);
			// Center and radius are scaled together with the reference line, while the annotation
			// line is left unscaled by this method.
			this.SetCircle(this.centerX * scale, this.centerY * scale, this.radius * scale);
			this.ReferenceLine.ScaleImageTransform(scale);
		}

		public void UpdateAnnotationLine() {
			// Does nothing while no measurement is shown, so a hidden annotation line keeps its
			// old coordinates.
			if (this.IsDiameterVisible || this.IsRadiusVisible) {
				this.UpdateAnnotationLinePosition();
				this.OnVisualPropertyChanged("AnnotationLine");
			}
		}

		public void ResetReferenceLineAndAnnotationLine() {
			this.ResetReferenceLine();
			this.ResetAnnotationLine();
		}

		/// <summary>
		/// Returns the rendered width of the first annotation text whose format is "[m]", or 0 when
		/// there is none; ScaleAnnotationLine uses it to leave room for the measurement text.
		/// </summary>
		public double GetMeasurementTextWidth() {
			double textWidth = 0d;
			if (this.AnnotationLine.TextCollection != null) {
				var firstText = this.AnnotationLine.TextCollection.FirstOrDefault(text => text.TextFormat == "[m]");
				if (firstText != null) {
					textWidth = firstText.RenderedSize.Width;
				}
			}
			return textWidth;
		}
		#endregion

		#region GraphicElement implementation

		/// <summary>
		/// Loads the element from the given storage.
		/// </summary>
		/// <param name="st">The storage.</param>
		protected override void LoadFromXmlCore(IXStorage st) {
			IXStorage geoNode = st.GetElement("Geometry");
			if (geoNode != null) {
				// Each missing value falls back to the current one, so a partial Geometry node
				// keeps whatever the element already had.
				double x1 = geoNode.GetElementValue("CenterX", this.CenterX);
				double y1 = geoNode.GetElementValue("CenterY", this.CenterY);
				double radius = geoNode.GetElementValue("Radius", this.Radius);
				this.SetCircle(x1, y1, radius);

				IXStorage creationPoints = geoNode.GetElement("CreationPoints");
				if (creationPoints != null) {
					IXStorage[] points = creationPoints.GetElements("Point");
					// The NaN point marks a string that could not be parsed; the comparison uses
					// Equals because the == operator on Point is false whenever a coordinate is
					// NaN.
					Point invalidPoint = new Point(double.NaN, double.NaN);
					foreach (IXStorage p in points) {
						Point pt = PropertyConverter.GetPointFromString(p.Value, invalidPoint);
						if (!pt.Equals(invalidPoint)) {
							// Points are appended to the existing collection and are not cleared
							// first.
							this.CreationPoints.Add(pt);
						}
					}
				}
				// The mode comes from the Category and not from stored data; an unknown category
				// leaves the current mode unchanged and loads no reference line.
				if (this.Category == "CircleGraphics") {
					this.CreationMode = Creation.Standard;
				} else if (this.Category == "PointsCircleGraphics") {
					this.CreationMode = Creation.Points;
				} else if (this.Category == "InOutCircleGraphics") {
					this.CreationMode = Creation.InOut;
					geoNode.LoadElementData("ReferenceLine", this.ReferenceLine);
				} else if (this.Category == "OutInCircleGraphics") {
					this.CreationMode = Creation.OutIn;
					geoNode.LoadElementData("ReferenceLine", this.ReferenceLine);
				}
				geoNode.LoadElementData("AnnotationLine", this.AnnotationLine);
			}
		}

		/// <summary>
		/// Saves the element to an XML node.
		/// </summary>
		/// <param name="st">Storage-Class in which the Data should be saved.</param>
		protected override void SaveToXmlCore(IXStorage st) {
			IXStorage geoNode = st.OpenElement("Geometry");
			geoNode.SetElementValue("CenterX", this.CenterX);
			geoNode.SetElementValue("CenterY", this.CenterY);
			geoNode.SetElementValue("Radius", this.Radius);
			geoNode.SaveElementData("AnnotationLine", this.AnnotationLine);

			// Old Point children are removed before writing, so saving again into the same storage
			// does not duplicate creation points.
			IXStorage creationPoints = geoNode.OpenElement("CreationPoints");
			if (creationPoints != null) {
				creationPoints.RemoveNodes();
			}
			for (int i = 0; i < this.CreationPoints.Count; i++) {
				// Invariant culture keeps '.' as the decimal mark, so the ',' between X and Y
				// cannot be confused with a decimal comma; this is the "x,y" text that
				// LoadFromXmlCore parses back.
				creationPoints.AddElementValue("Point", string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0},{1}", this.CreationPoints[i].X, this.CreationPoints[i].Y));
			}

			if (this.creationMode == Creation.InOut || this.creationMode == Creation.OutIn) {
				geoNode.SaveElementData("ReferenceLine", this.ReferenceLine);
			}
		}

		/// <summary>
		/// Transforms the specified transformation.
		/// </summary>
		/// <param name="transformation">The transformation.</param>
		protected override void TransformCore(Transform transformation) {
			if (transformation == null) {
				return;
			}

			// The center goes through the full transform, but the radius only changes for a
			// ScaleTransform.
			Point location = transformation.Transform(new Point(this.CenterX, this.CenterY));

			double newRadius = this.Radius;
			if (transformation is ScaleTransform) {
				// Only ScaleX is used, and the absolute value is taken because SetCircle would
				// ignore a negative radius; for example, ScaleX -2 on radius 5 gives radius 10.
				newRadius = Math.Abs((transformation as ScaleTransform).ScaleX * this.Radius);
			}
			// SetCircle runs before the annotation line is transformed, so ScaleAnnotationLine
			// already sees the new radius.
			this.SetCircle(location.X, location.Y, newRadius);
			this.ReferenceLine.Transform(transformation);
			this.TransformAnnotationLine(transformation);
		}

		/// <summary>
		/// Renders a graphic element.
		/// </summary>
		/// <param name="drawingContext">The drawing context.</param>
		/// <param name="renderContext">The render context.</param>
		protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext) {
			// In Points mode the creation points are drawn as half-transparent handles beneath the
			// circle; the Pop call ends the PushOpacity so the circle itself is drawn fully
			// opaque.
			if (this.CreationMode == Creation.Points) {
				this.UpdateHandles(renderContext);
				Brush squareBrush = SharedResources.HandleBrush;
				Pen squarePen = this.GetHandlePen(renderContext);
				drawingContext.PushOpacity(0.5);
				foreach (Point pt in this.CreationPoints) {
					Geometry handleGeometry = this.CreateHandleGeometry(pt, GeometryOrientation.Point);
					drawingContext.DrawGeometry(squareBrush, squarePen, handleGeometry);
				}
				drawingContext.Pop();
			}

			drawingContext.DrawEllipse(this.GetFillBrush(), this.GetLinePen(renderContext),
				new Point(this.CenterX, this.CenterY), this.Radius, this.Radius);

			// The reference line appears only in InOut and OutIn modes and is hidden whenever a
			// radius or diameter measurement takes its place.
			if (this.CreationMode != Creation.Standard
				&& this.CreationMode != Creation.Points
				&& !this.IsRadiusVisible
				&& !this.IsDiameterVisible) {
				this.ReferenceLine.CopyRenderPropertiesFrom(this);
				// Rotation is forced to 0 after copying render properties, so the line is not
				// rotated by anything copied from the circle.
				this.ReferenceLine.Rotation = 0.0;
				this.ReferenceLine.Render(drawingContext, renderContext);
			}

			if (this.IsRadiusVisible || this.IsDiameterVisible) {
				this.DrawRadiusDiameterMeasurement(drawingContext, renderContext);
			}
		}

		/// <summary>
		/// Renders an adorner layer.
		/// </summary>
		/// <param name="drawingContext">The drawing context.</param>
		/// <param name="renderContext">The render context.</param>
		protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext) {
			// Only handles with a non-null OwnerContext are drawn here, which leaves out the
			// re-wrapped annotation, text and geometry handles that this element creates with a
			// null context.
			HandleCollection handles = this.GetHandles();
			if (handles != null) {
				Brush squareBrush = SharedResources.HandleBrush;
				Pen squarePen = this.GetHandlePen(renderContext);

				foreach (Handle h in handles) {
					// only draw the handle when it belongs to *this element
					if (h.OwnerContext != null) {
						drawingContext.DrawGeometry(squareBrush, squarePen, h.Geometry);
					}
				}
			}
		}

		/// <summary>
		/// Returns the geometric handles in the local coordinate system.
		/// </summary>
		/// <returns>The handles.</returns>
		protected override HandleCollection GetHandlesCore() {
			HandleCollection handles = new HandleCollection();
			int handleIdx = 0;
			if (this.creationMode != Creation.Points) {
				// The nine box handles sit at list positions 0 to 8 with ids 1 to 9; the center
				// handle (id 5) is at position 4, and the RemoveAt(4) below depends on this order.
				handles.Add(new Handle(this, 1, CreateHandleGeometry(new Point(this.CenterX - Radius, this.CenterY - Radius), GeometryOrientation.TopLeft), this.GetRotatedCursor(Cursors.SizeNWSE)));
				handles.Add(new Handle(this, 2, CreateHandleGeometry(new Point(this.CenterX, this.CenterY - Radius), GeometryOrientation.Top), this.GetRotatedCursor(Cursors.SizeNS)));
				handles.Add(new Handle(this, 3, CreateHandleGeometry(new Point(this.CenterX + Radius, this.CenterY - Radius), GeometryOrientation.TopRight), this.GetRotatedCursor(Cursors.SizeNESW)));
				handles.Add(new Handle(this, 4, CreateHandleGeometry(new Point(this.CenterX - Radius, this.CenterY), GeometryOrientation.Left), this.GetRotatedCursor(Cursors.SizeWE)));
				handles.Add(new Handle(this, 5, CreateHandleGeometry(new Point(this.CenterX, this.CenterY), GeometryOrientation.Center), this.GetRotatedCursor(Cursors.ScrollAll)));
				handles.Add(new Handle(this, 6, CreateHandleGeometry(new Point(this.CenterX + Radius, this.CenterY), GeometryOrientation.Right), this.GetRotatedCursor(Cursors.SizeWE)));
				handles.Add(new Handle(this, 7, CreateHandleGeometry(new Point(this.CenterX - Radius, this.CenterY + Radius), GeometryOrientation.BottomLeft), this.GetRotatedCursor(Cursors.SizeNESW)));
				handles.Add(new Handle(this, 8, CreateHandleGeometry(new Point(this.CenterX, this.CenterY + Radius), GeometryOrientation.Bottom), this.GetRotatedCursor(Cursors.SizeNS)));
				handles.Add(new Handle(this, 9, CreateHandleGeometry(new Point(this.CenterX + Radius, this.CenterY + Radius), GeometryOrientation.BottomRight), this.GetRotatedCursor(Cursors.SizeNWSE)));

				// reserved indexes >= 10 for creation points
				handleIdx = CreationPointHandleStartIndex;
			} else {
				// Points mode offers only the center handle plus one handle per creation point,
				// numbered 10, 11, 12 and so on.
				handles.Add(new Handle(this, 5, CreateHandleGeometry(new Point(this.CenterX, this.CenterY), GeometryOrientation.Center), this.GetRotatedCursor(Cursors.ScrollAll)));
				// index 5 is reserved for the center handle
				handleIdx = CreationPointHandleStartIndex;
				foreach (Point pt in this.CreationPoints) {
					handles.Add(new Handle(this, handleIdx++, CreateHandleGeometry(pt, GeometryOrientation.Point), Cursors.SizeAll));
				}
			}

			if (this.annotationLine != null) {
				// Only annotation handles whose context is the int -1 are taken, and they are
				// re-wrapped with new ids that continue after the creation-point ids.
				IEnumerable<Handle> annotationHandles = this.annotationLine.GetHandles().Where(h => h.OwnerContext is int && ((int)h.OwnerContext == -1));
				foreach (Handle h in annotationHandles) {
					handles.Add(new Handle(this, handleIdx++, h.Geometry, h.Cursor));
				}
			}

			// The counter now restarts as a text-element index, passed to AddTextHandles once per
			// text element.
			handleIdx = 0;
			foreach (GraphicElementText textElement in this.TextCollection) {
				textElement.AddTextHandles(handles, handleIdx);
				handleIdx++;
			}

			if (penToolAddPointCursor == null) {
				// Loaded on first use only; if the stream is null the cursor stays null and the
				// geometry handle gets that null cursor in edit-points mode.
				var resourceStream = Application.GetResourceStream(new Uri("/Zenlelio.Micro;component/Graphics/PenToolAddPoint.cur", UriKind.Relative));
				if (resourceStream != null) {
					penToolAddPointCursor = new Cursor(resourceStream.Stream);
				}
			}
			if (geometryHandleCursor == null) {
				geometryHandleCursor = Cursors.ScrollAll;
			}

			// add geometry handle
			EllipseGeometry geometry = new EllipseGeometry(new Point(this.CenterX, this.CenterY), this.Radius, this.Radius);
			// Id 0 covers the whole circle and is added after the text handles.
			handles.Add(new Handle(this, 0, geometry, this.editPointsMode ? penToolAddPointCursor : geometryHandleCursor));
			//do not show points handles when the element creation mode is set to Creation.Standard
			if (this.creationMode != Creation.Standard && this.creationMode != Creation.Points) {
				// remove middle handle (won't be used)
				handles.RemoveAt(4);

				// Removing position 4 first drops the center handle. Each kept reference-line
				// handle is then inserted at the front, so these handles end up in reverse order
				// ahead of all the others.
				HandleCollection referenceLineHandles = this.ReferenceLine.GetHandles();
				foreach (Handle h in referenceLineHandles) {
					// only use the handles of the reference line when it belongs to this element
					if (h.OwnerContext != null) {
						h.OwnerParent = this;
						handles.Insert(0, h);
					}
				}
			}

			return handles;
		}

		/// <summary>
		/// Checks the intersection with the specified rectangle.
		/// </summary>
		/// <param name="rect">The rectangle.</param>
		/// <returns>
		/// True when the element intersects with the rectangle; false otherwise.
		/// </returns>
		protected override bool IntersectsRectCore(Rect rect) {
			// For the circle's own ellipse this is non-null, so the intersection tests below
			// always run.
			Geometry geo = this.GetGeometry();

			if (geo != null) {
				RectangleGeometry rectGeo = new RectangleGeometry(rect);
				IntersectionDetail intersectionDetail = IntersectionDetail.Empty;
				if (this.Rotation != 0.0) {
					intersectionDetail = rectGeo.FillContainsWithDetail(GeometryHelper.GetTransformedGeometry(geo, this.GetRotateTransform()));
				} else {
					// Quick test: a rectangle corner lies strictly inside when (dx² + dy²) / r² is
					// below 1; for example, center (0,0), radius 10 and corner (6,6) give 72/100,
					// which is a hit. With radius 0 each quotient is NaN or infinite, so every
					// corner test fails and the geometry test decides.
					double squareRadius = this.radius * this.radius;
					if (Math.Pow(rect.Left - this.centerX, 2) / squareRadius + Math.Pow(rect.Top - this.centerY, 2) / squareRadius < 1) {
						return true;
					}
					if (Math.Pow(rect.Left - this.centerX, 2) / squareRadius + Math.Pow(rect.Bottom - this.centerY, 2) / squareRadius < 1) {
						return true;
					}
					if (Math.Pow(rect.Right - this.centerX, 2) / squareRadius + Math.Pow(rect.Top - this.centerY, 2) / squareRadius < 1) {
						return true;
					}
					if (Math.Pow(rect.Right - this.centerX, 2) / squareRadius + Math.Pow(rect.Bottom - this.centerY, 2) / squareRadius < 1) {
						return true;
					}
					// Covers the cases where no corner is inside, such as the circle lying wholly
					// within the rectangle or an edge crossing it.
					intersectionDetail = rectGeo.FillContainsWithDetail(geo);
				}
				if (intersectionDetail != IntersectionDetail.Empty) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Updates the handles.
		/// </summary>
		/// <param name="renderContext">The render context.</param>
		protected override void UpdateHandlesCore(RenderContext renderContext) {
			// Only lines already created are updated, so this never forces the lazy lines into
			// existence.
			if (this.referenceLine != null) {
				this.referenceLine.UpdateHandles(renderContext);
			}
			if (this.annotationLine != null) {
				this.annotationLine.UpdateHandles(renderContext);
			}
			base.UpdateHandlesCore(renderContext);
		}

		/// <summary>
		/// Initializes an element with a specified start point.
		/// </summary>
		/// <param name="startPoint">The start point.</param>
		protected override void InitCore(Point startPoint) {
			// Starts with radius 1 and a zero-length reference line at the start point, which the
			// drag that follows then stretches.
			this.SetCircle(startPoint.X, startPoint.Y, 1);
			this.ReferenceLine.X1 = startPoint.X;
			this.ReferenceLine.Y1 = startPoint.Y;
			this.ReferenceLine.X2 = startPoint.X;
			this.ReferenceLine.Y2 = startPoint.Y;
		}

		protected override string GetIconNameCore() {
			if (this.creationMode == Creation.Points) {
				return "Overlay3PointCircle";
			} else if (this.creationMode == Creation.InOut) {
				return "OverlayInOutCircle";
			} else if (this.creationMode == Creation.OutIn) {
				return "OverlayOutInCircle";
			} else {
				return "OverlayCircle";
			}
		}

		/// <summary>
		/// Gets the geometry.
		/// </summary>
		/// <returns>The geometry or null.</returns>
		protected override Geometry GetGeometryCore() {
			// Matches GetBoundsCore: a square of side 2r around the center.
			return new EllipseGeometry(new Rect(this.centerX - this.radius, this.centerY - this.radius, 2 * this.radius, 2 * this.radius));
		}

		/// <summary>
		/// Gets the X center of the bounds.
		/// </summary>
		/// <returns>The x center.</returns>
		protected override double GetBoundsCenterXCore() {
			return this.centerX;
		}

		/// <summary>
		/// Gets the Y center of the bounds.
		/// </summary>
		/// <returns>The y center.</returns>
		protected override double GetBoundsCenterYCore() {
			return this.centerY;
		}

		/// <summary>
		/// Gets the height of the bounds.
		/// </summary>
		/// <returns>The height of bounding rect.</returns>
		protected override double GetBoundsHeightCore() {
			return this.radius * 2;
		}

		/// <summary>
		/// Gets the width of the bounds.
		/// </summary>
		/// <returns>The width of bounding rect.</returns>
		protected override double GetBoundsWidthCore() {
			return this.radius * 2;
		}

		/// <summary>
		/// Gets the bounding rectangle of the element.
		/// </summary>
		/// <returns>The bounding rectangle.</returns>
		protected override Rect GetBoundsCore() {
			return new Rect(this.centerX - this.radius, this.centerY - this.radius, this.radius * 2, this.radius * 2);
		}

		/// <summary>
		/// Copies the geometry information of the source element.
		/// </summary>
		/// <param name="sourceElement">The source element.</param>
		protected override void CopyGeometryFromCore(GraphicElement sourceElement) {
			// A source of another type is ignored. The fields are written without notifications,
			// so callers must raise any refresh themselves; creation mode and visibility flags are
			// not copied here.
			CircleGraphics source = sourceElement as CircleGraphics;
			if (source != null) {
				this.centerX = source.CenterX;
				this.centerY = source.CenterY;
				this.radius = source.Radius;
				this.ReferenceLine.CopyGeometryFrom(source.ReferenceLine);
				this.AnnotationLine.CopyGeometryFrom(source.AnnotationLine);
				this.creationPoints = new ObservablePointCollection(source.CreationPoints);
			}
		}

		/// <summary>
		/// Copies all properties and geometry information from the source element.
		/// </summary>
		/// <param name="sourceElement">The source element.</param>
		protected override void CopyAllPropertiesFromCore(GraphicElement sourceElement) {
			CircleGraphics source = sourceElement as CircleGraphics;
			if (source != null) {
				// The base copy only runs for a CircleGraphics source.
				base.CopyAllPropertiesFromCore(sourceElement);
				this.creationMode = source.CreationMode;
				this.ReferenceLine.CopyAllPropertiesFrom(source.ReferenceLine);

				this.AnnotationLine.MeasurementText = source.AnnotationLine.MeasurementText;
				// The flags are set last, so if they differ from the current values, their setters
				// reset both helper lines and override the copied reference-line geometry.
				this.IsRadiusVisible = source.IsRadiusVisible;
				this.IsDiameterVisible = source.IsDiameterVisible;
			}
		}

		/// <summary>
		/// Adjust element's size and center
		/// </summary>
		/// <param name="cX">Center x</param>
		/// <param name="cY">Center y</param>
		/// <param name="w">The width</param>
		/// <param name="h">The height</param>
		protected override void AdjustElementSizeAndCenterCore(double cX, double cY, double w, double h) {
			// If the width still equals the current diameter, the height is taken as the changed
			// side; for example, radius 5 with w 10 and h 16 gives radius 8. The reference line is
			// then laid horizontally from the center to the right edge.
			if (w == this.Radius * 2.0) {
				this.SetCircle(cX, cY, h / 2.0);
				ReferenceLine.X1 = cX;
				ReferenceLine.Y1 = cY;
				ReferenceLine.X2 = cX + h / 2.0;
				ReferenceLine.Y2 = cY;
			} else {
				this.SetCircle(cX, cY, w / 2.0);
				ReferenceLine.X1 = cX;
				ReferenceLine.Y1 = cY;
				ReferenceLine.X2 = cX + w / 2.0;
				ReferenceLine.Y2 = cY;
			}
		}

		/// <summary>
		/// Enables the label text.
		/// </summary>
		/// <param name="enable">if true, enables the id text; false otherwise.</param>
		protected override void EnableIdTextCore(bool enable) {
			base.EnableIdTextCore(enable);
			if (enable) {
				GraphicElementText textElement = this.TextCollection.GetTextElement("Label");
				if (textElement != null) {
					// Uses the same label offset formula as SetCircle, so enabling the label
					// places it where a radius change would.
					textElement.OffsetX = this.Radius - this.Radius * Math.Sin(Math.PI / 4) - this.FontSize;
					textElement.OffsetY = -textElement.OffsetX;
				}
			}
		}

		/// <summary>
		/// Gets a list of contour polygon points.
		/// </summary>
		/// <returns></returns>
		protected override IList<Point> GetPointsCore() {
			return GeometryHelper.ConvertCircleToPolygon(this.centerX, this.centerY, this.radius);
		}

		protected override bool SupportEditPointsModeCore() {
			// Only Points-mode circles have points to edit; other modes report no edit-points
			// support.
			return this.CreationMode == Creation.Points;
		}

		/// <summary>
		/// Sets the mode in which the graphic element can be edited.
		/// </summary>
		/// <param name="isEditPointsMode">Specifies whether the graphic element can be edited.</param>
		protected override void SetEditPointsModeCore(bool isEditPointsMode) {
			this.editPointsMode = isEditPointsMode;
		}

		/// <summary>
		/// The null check keeps these reset helpers from creating lines that have not been asked
		/// for yet.
		/// </summary>
		private void ResetReferenceLine() {
			if (this.referenceLine != null) {
				this.referenceLine.X1 = this.CenterX;
				this.referenceLine.Y1 = this.CenterY;
				this.referenceLine.X2 = this.CenterX + this.Radius;
				this.referenceLine.Y2 = this.CenterY;
			}
		}

		private void ResetAnnotationLine() {
			if (this.annotationLine != null) {
				// The diameter layout spans the full width from the left edge, while the radius
				// layout starts at the center; both end at the right edge.
				this.annotationLine.X1 = this.IsDiameterVisible ? this.CenterX - this.Radius : this.CenterX;
				this.annotationLine.Y1 = this.CenterY;
				this.annotationLine.X2 = this.CenterX + this.Radius;
				this.annotationLine.Y2 = this.CenterY;
				this.annotationLine.SetDefaultLineEnding();
			}
		}

		private void DrawRadiusDiameterMeasurement(DrawingContext drawingContext, RenderContext renderContext) {
			if (this.annotationLine != null) {
				this.SetAnnotationShapeProperties(this.annotationLine);
				this.annotationLine.Render(drawingContext, renderContext);
			}
		}

		private void SetAnnotationShapeProperties(LineGraphics annotationShape) {
			if (annotationShape == null) {
				return;
			}

			annotationShape.CopyRenderPropertiesFrom(this);
			if (this.IsDiameterVisible) {
				annotationShape.LineBeginStyle = LineEndingsStyle.ClosedArrow;
				annotationShape.LineEndStyle = LineEndingsStyle.ClosedArrow;
			} else if (this.IsRadiusVisible) {
				const double epsilon = 0.0001;
				Vector v = new Vector(annotationShape.X2 - annotationShape.X1, annotationShape.Y2 - annotationShape.Y1);

				// A radius line longer or shorter than the radius has been dragged. The custom
				// ending is placed one radius along the line from X1, and the text is aligned
				// toward the line's direction. For example, a line from (0,0) to (30,0) with
				// radius 20 gets its ending at (20,0) and Right alignment.
				if (Math.Abs(v.Length - this.Radius) > epsilon) {
					if (annotationShape.X2 > annotationShape.X1) {
						annotationShape.HorizontalAlignment = HorizontalAlignment.Right;
					} else {
						annotationShape.HorizontalAlignment = HorizontalAlignment.Left;
					}

					Vector scaledVector = Vector.Multiply(v, this.Radius / v.Length);
					Point newLastPoint = new Point(scaledVector.X + annotationShape.X1, scaledVector.Y + annotationShape.Y1);
					annotationShape.SetCustomLineEnding(newLastPoint, Math.PI);
				} else {
					annotationShape.SetDefaultLineEnding();
				}

				annotationShape.LineBeginStyle = LineEndingsStyle.Flat;
				annotationShape.LineEndStyle = LineEndingsStyle.ClosedArrow;
			}

			annotationShape.IsMeasurementVisible = this.IsMeasurementVisible;
		}

		private void UpdateAnnotationLinePosition() {
			if (this.AnnotationLine == null) {
				return;
			}

			if (this.IsDiameterVisible) {
				// Diameter mode moves the whole line so its midpoint sits on the circle center,
				// which keeps its length and angle.
				Point annotationCenter = new Point((this.AnnotationLine.X1 + this.AnnotationLine.X2) / 2, (this.AnnotationLine.Y1 + this.AnnotationLine.Y2) / 2);
				double deltaX = this.CenterX - annotationCenter.X;
				double deltaY = this.CenterY - annotationCenter.Y;

				const double epsilon = 0.0001;
				if (Math.Abs(deltaX) > epsilon || Math.Abs(deltaY) > epsilon) {
					this.AnnotationLine.X1 = this.AnnotationLine.X1 + deltaX;
					this.AnnotationLine.Y1 = this.AnnotationLine.Y1 + deltaY;
					this.AnnotationLine.X2 = this.AnnotationLine.X2 + deltaX;
					this.AnnotationLine.Y2 = this.AnnotationLine.Y2 + deltaY;
				}
			} else if (this.IsRadiusVisible) {
				// Radius mode pins the start to the center and shifts the end by the same delta,
				// so the direction and length are kept; for example, with the center moved to
				// (5,0), the line (0,0)-(20,0) becomes (5,0)-(25,0).
				double deltaX = this.CenterX - this.AnnotationLine.X1;
				double deltaY = this.CenterY - this.AnnotationLine.Y1;

				this.AnnotationLine.X1 = this.CenterX;
				this.AnnotationLine.Y1 = this.CenterY;

				const double epsilon = 0.0001;
				if (Math.Abs(deltaX) > epsilon || Math.Abs(deltaY) > epsilon) {
					this.AnnotationLine.X2 = this.AnnotationLine.X2 + deltaX;
					this.AnnotationLine.Y2 = this.AnnotationLine.Y2 + deltaY;
				}
			}
		}

		private void TransformAnnotationLine(Transform transformation) {
			if (this.IsDiameterVisible) {
				this.AnnotationLine.Transform(transformation);
			} else if (this.IsRadiusVisible) {
				// A radius line is only resized for a ScaleTransform; other transforms leave it in
				// place until UpdateAnnotationLine pins it to the center again.
				if (transformation is ScaleTransform) {
					this.ScaleAnnotationLine(Math.Abs((transformation as ScaleTransform).ScaleX));
				}
			}
		}

		public void ScaleAnnotationLine(double scale) {
			Vector v = new Vector(this.AnnotationLine.X2 - this.AnnotationLine.X1, this.AnnotationLine.Y2 - this.AnnotationLine.Y1);

			if (this.IsRadiusVisible) {
				// Radius has already been scaled by TransformCore, so Radius / scale is the
				// previous radius. If the line was not exactly that long, it becomes radius + text
				// width + 10. For example, new radius 20, scale 2, line length 25 and text width
				// 30 give scale (20 + 30 + 10) / 25 = 2.4 and a new length of 60.
				double vectorLengthAfterScale = this.Radius / scale;
				const double epsilon = 0.0001;
				if (Math.Abs(v.Length - vectorLengthAfterScale) > epsilon) {
					scale = (this.Radius + this.GetMeasurementTextWidth() + 10) / v.Length;
				}
			}

			Vector scaledVector = Vector.Multiply(v, scale);

			if (this.IsDiameterVisible) {
				// Diameter mode moves the start back by half the growth, so the line's midpoint
				// stays where it was.
				double deltaX = (scaledVector.X - v.X) / 2;
				this.AnnotationLine.X1 = this.AnnotationLine.X1 - deltaX;
				double deltaY = (scaledVector.Y - v.Y) / 2;
				this.AnnotationLine.Y1 = this.AnnotationLine.Y1 - deltaY;
			}
			this.AnnotationLine.X2 = this.AnnotationLine.X1 + scaledVector.X;
			this.AnnotationLine.Y2 = this.AnnotationLine.Y1 + scaledVector.Y;
		}
		#endregion
	}

	/// <summary>
	/// Angle graphics of the connected type.
	/// </summary>
	[GraphicElement("ConnectedAngleGraphics",
		"Overlay",
		"Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayAngle",
		FeatureGroup.Angle, FeatureGroup.Image)]
	public class ConnectedAngleGraphics : AngleGraphics {
		/// <summary>
		/// Passes its own category name to AngleGraphics and fixes the angle type to Connected.
		/// </summary>
		public ConnectedAngleGraphics()
			: base("ConnectedAngleGraphics") {
			this.AngleType = ConnectionType.Connected;
		}
	}

}
