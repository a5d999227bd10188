/*
 * Converts a collection of graphic layers into a ZiplLayers object. DoConvert walks every layer
 * and every element in order, picks a branch by the element's Category string, casts the element
 * to its concrete class and builds one ZiplShape whose subtype and point array describe the
 * geometry. For several kinds, a non-zero rotation is applied by running the points through the
 * element's rotation transform, so only the rotated coordinates are stored. A shared block after
 * the branch copies visibility, name, colours, font, stroke, markers, text and a metadata tag id
 * onto the shape and appends it to the current layer. Colours are packed by UInt32FromBrush with
 * red in the low byte, and GetColorFromUInt32 unpacks that same layout.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;

namespace CyriTix.Codecs
{
    /// <summary>
    ///   Class for converting <see cref="GraphicLayerCollection"/> to <see cref="ZiplLayers"/>
    /// </summary>
    internal class LayersToZiplLayersConverter
    {
        /// <summary>
        ///   Gets the ZIPL file format object.
        /// </summary>
        /// <value>The <see cref="ZiplLayers"/> object.</value>
        public ZiplLayers Layers
        {
            // Returns null until DoConvert has run. After that it returns the object built by the
            // most recent call, because each call replaces the backing field with a fresh
            // instance.
            get { return ziplLayers; }
        }

        /// <summary>
        ///   Object which will be filled by conversion.
        /// </summary>
        private ZiplLayers ziplLayers;

        /// <summary>
        ///   Transforms the layers.
        /// </summary>
        /// <param name="layers">The layers.</param>
        public void DoConvert(GraphicLayerCollection layers)
        {
            // A new container is created on every call, so results never accumulate across calls,
            // and an object a caller obtained from Layers earlier is not touched again by a later
            // conversion.
            ziplLayers = new ZiplLayers();

            // Each input layer yields exactly one ZiplLayer, appended at the end of this loop in
            // input order. A layer is appended even when none of its elements produces a shape.
            foreach (GraphicLayer layer in layers)
            {
                // Shapes for this layer are collected here and the layer is handed to the result
                // container only after all of its elements have been processed.
                ZiplLayer ziplLayer = new ZiplLayer();

                // Elements are visited in collection order and their shapes are appended in that
                // order. The one exception is a multi-polygon, whose child shapes are added before
                // the multi-polygon's own shape.
                foreach (GraphicElement element in layer.Elements)
                {
                    // Stays null when the category matches no case or when the as-cast inside the
                    // matching case fails. The null check after the switch then drops the element
                    // silently, with no exception and no placeholder shape.
                    ZiplShape ziplShape = null;

                    // The branch is chosen by the Category string, not by the runtime type. Each
                    // case then casts with as, so the category and the concrete class must agree
                    // for any shape to be produced.
                    switch (element.Category)
                    {
                        case "BezierGraphics":
                            {
                                // Closed Bezier outlines are stored as their point list, with the
                                // subtype choosing between the plain and the measured polygon
                                // spline.
                                BezierGraphics bezierGrapics = element as BezierGraphics;

                                if (bezierGrapics != null)
                                {
                                    ziplShape = new ZiplShape();
                                    // Every case in this switch sets ShapeType to SimpleShape; the
                                    // distinction between kinds of geometry is carried only by
                                    // ShapeSubType.
                                    ziplShape.ShapeType = ZiplShape.ZiplShapeType.SimpleShape;
                                    // The array is sized to the source point count before either
                                    // path runs, so the rotated loop and CopyTo can both write
                                    // into it by index.
                                    ziplShape.Points = new Point[bezierGrapics.Points.Count];

                                    // A rotation of exactly zero copies the points unchanged. Any
                                    // other angle maps every point through the element's rotation
                                    // transform, so the stored coordinates already include the
                                    // rotation and no separate angle is written.
                                    if (element.Rotation != 0)
                                    {
                                        // GetRotateTransform is asked for the transform only when
                                        // a rotation is present. Only a non-null result drives the
                                        // point mapping.
                                        RotateTransform trans = element.GetRotateTransform();
                                        if (trans != null)
                                        {
                                            int i = 0;
                                            // The foreach yields points in index order, so i
                                            // always names the matching destination slot. For
                                            // three points, slots 0, 1 and 2 receive the first,
                                            // second and third transformed points.
                                            foreach (Point pt in bezierGrapics.Points)
                                            {
                                                ziplShape.Points[i] = trans.Transform(pt);
                                                ++i;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // CopyTo writes every point starting at index 0. It relies
                                        // on the array having been sized to Points.Count just
                                        // above; a smaller array would make it throw.
                                        bezierGrapics.Points.CopyTo(ziplShape.Points, 0);
                                    }

                                    // PointCount is stored separately from the array. It equals
                                    // the array length here because both are taken from the same
                                    // Points.Count.
                                    ziplShape.PointCount = bezierGrapics.Points.Count;

									// IsMeasurementVisible selects the Meas variant of the
									// subtype. The same plain-or-measured split recurs in most of
									// the later cases.
									if (element.IsMeasurementVisible)
										ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasPolygonSpline;
									else
										ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.PolygonSpline;
                                }
                            }
                            break;

                        case "OpenBezierGraphics":
                            {
                                // Open Bezier curves follow the closed Bezier steps exactly. The
                                // only difference is that they use the polyline spline subtypes
                                // instead of the polygon spline ones.
                                OpenBezierGraphics openBezierGrapics = element as OpenBezierGraphics;

                                if (openBezierGrapics != null)
                                {
                                    ziplShape = new ZiplShape();
                                    ziplShape.ShapeType = ZiplShape.ZiplShapeType.SimpleShape;
                                    // The point array is sized from the open curve's own point
                                    // list, with the same rotate-or-copy choice as the closed
                                    // curve.
                                    ziplShape.Points = new Point[openBezierGrapics.Points.Count];

                                    if (element.Rotation != 0)
                                    {
                                        RotateTransform trans = element.GetRotateTransform();
                                        if (trans != null)
                                        {
                                            int i = 0;
                                            foreach (Point pt in openBezierGrapics.Points)
                                            {
                                                ziplShape.Points[i] = trans.Transform(pt);
                                                ++i;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        openBezierGrapics.Points.CopyTo(ziplShape.Points, 0);
                                    }

                                    ziplShape.PointCount = openBezierGrapics.Points.Count;

									if (element.IsMeasurementVisible)
										ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasPolylineSpline;
									else
										ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.PolylineSpline;
                                }
                            }
                            break;

                        case "EllipseGraphics":
                            {
                                // Ellipses are exported as their axis-aligned bounding box.
                                // Rotation is not applied in this branch.
                                EllipseGraphics ellipse = element as EllipseGraphics;

                                if (ellipse != null)
                                {
                                    ziplShape = new ZiplShape();
                                    ziplShape.ShapeType = ZiplShape.ZiplShapeType.SimpleShape;
                                    if (element.IsMeasurementVisible)
                                        ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasEllipse;
                                    else
                                        ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Ellipse;

                                    // Five points are used: the four box corners (left-top,
                                    // right-top, right-bottom, left-bottom, where top is CenterY
                                    // minus RadiusY), followed by the first corner repeated to
                                    // close the outline. For centre (10, 20) and radii (3, 4) the
                                    // points are (7, 16), (13, 16), (13, 24), (7, 24) and (7, 16).
                                    ziplShape.Points = new Point[5];
                                    ziplShape.Points[0] = new Point(ellipse.CenterX - ellipse.RadiusX, ellipse.CenterY - ellipse.RadiusY);
                                    ziplShape.Points[1] = new Point(ellipse.CenterX + ellipse.RadiusX, ellipse.CenterY - ellipse.RadiusY);
                                    ziplShape.Points[2] = new Point(ellipse.CenterX + ellipse.RadiusX, ellipse.CenterY + ellipse.RadiusY);
                                    ziplShape.Points[3] = new Point(ellipse.CenterX - ellipse.RadiusX, ellipse.CenterY + ellipse.RadiusY);
                                    ziplShape.Points[4] = ziplShape.Points[0];
                                    ziplShape.PointCount = 5;
                                }
                            }
                            break;

                        case "LineGraphics":
                        // Arrow elements share this branch and must cast to LineGraphics. Nothing
                        // in this branch tells an arrow from a line; any difference in the output
                        // comes only from the line-ending markers set after the switch.
                        case "ArrowGraphics":
                            {
                                LineGraphics lineArrow = element as LineGraphics;

                                if (lineArrow != null)
                                {
                                    ziplShape = new ZiplShape();
                                    ziplShape.ShapeType = ZiplShape.ZiplShapeType.SimpleShape;
                                    if (element.IsMeasurementVisible)
                                        ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasLine;
                                    else
                                        ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Line;

                                    // The two endpoints are stored in X1/Y1 then X2/Y2 order,
                                    // without rotation.
                                    ziplShape.Points = new Point[2];
                                    ziplShape.Points[0] = new Point(lineArrow.X1, lineArrow.Y1);
                                    ziplShape.Points[1] = new Point(lineArrow.X2, lineArrow.Y2);
                                    ziplShape.PointCount = 2;
                                }
                            }
                            break;

                        case "PolygonGraphics":
                        // Active polygons map to the same subtypes as ordinary polygons. Their
                        // points are rotated or copied exactly as in the Bezier branches.
                        case "ActivePolygonGraphics":
                            {
                                PolygonGraphics polygon = element as PolygonGraphics;

                                if (polygon != null) 
                                {
                                    ziplShape = new ZiplShape();
                                    ziplShape.ShapeType = ZiplShape.ZiplShapeType.SimpleShape;
                                    if (element.IsMeasurementVisible)
                                        ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasPolygon;
                                    else
                                        ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Polygon;
                                    
                                    // Array size, rotation handling and PointCount all follow the
                                    // polygon's Points collection, so the three always agree.
                                    ziplShape.Points = new Point[polygon.Points.Count];

                                    if (element.Rotation != 0)
                                    {
                                        RotateTransform trans = element.GetRotateTransform();
                                        if (trans != null)
                                        {
                                            int i = 0;
                                            foreach (Point pt in polygon.Points)
                                            {
                                                ziplShape.Points[i] = trans.Transform(pt);
                                                ++i;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        polygon.Points.CopyTo(ziplShape.Points, 0);
                                    }

                                    ziplShape.PointCount = polygon.Points.Count;
                                }
                            }
                            break;

                        case "PolylineGraphics":
                        // Active polylines share this branch and get the same Polyline subtypes as
                        // ordinary polylines.
                        case "ActivePolylineGraphics":
                            {
                                PolygonGraphics polyline = element as PolygonGraphics; // PolylineGraphic is derived from PolygonGraphics ...

                                if (polyline != null) 
                                {
                                    ziplShape = new ZiplShape();
                                    ziplShape.ShapeType = ZiplShape.ZiplShapeType.SimpleShape;
                                    if (element.IsMeasurementVisible)
                                        ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasPolyline;
                                    else
                                        ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Polyline;
                                    
                                    // Points are rotated or copied exactly as in the polygon
                                    // branch above; only the subtype differs.
                                    ziplShape.Points = new Point[polyline.Points.Count];

                                    if (element.Rotation != 0)
                                    {
                                        RotateTransform trans = element.GetRotateTransform();
                                        if (trans != null)
                                        {
                                            int i = 0;
                                            foreach (Point pt in polyline.Points)
                                            {
                                                ziplShape.Points[i] = trans.Transform(pt);
                                                ++i;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        polyline.Points.CopyTo(ziplShape.Points, 0);
                                    }

                                    ziplShape.PointCount = polyline.Points.Count;
                                }
                            }
                            break;

                        case "RectangleGraphics":
                        case "TextGraphics":
                        // Rectangles and both text kinds share the corner-building code below.
                        // Only RectangleGraphics can select a rectangle subtype or be rotated;
                        // both text categories always get the Text subtype.
                        case "TextBoxGraphics":
                            {
                                RectangleGraphics rect = element as RectangleGraphics;

                                if (rect != null)
                                {
									// trans stays null unless a RectangleGraphics has a non-zero
									// rotation. Its value later decides between the four rotated
									// corners and the closed five-point outline.
									RotateTransform trans = null;
									ziplShape = new ZiplShape();
									ziplShape.ShapeType = ZiplShape.ZiplShapeType.SimpleShape;

									// Category is tested again here because the text categories
									// share this case but must not take rectangle subtypes or
									// rotation.
									if (element.Category == "RectangleGraphics")
									{
										// A rotated rectangle uses Rectangle2, or MeasRectangle2
										// when measured, and fetches a rotation transform. An
										// unrotated rectangle uses MeasRectangle2 when measured
										// and plain Rectangle otherwise.
										if (element.Rotation != 0)
										{
											if (element.IsMeasurementVisible)
												ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasRectangle2;
											else
												ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Rectangle2;

											trans = element.GetRotateTransform();
										}
										else if (element.IsMeasurementVisible)
											ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasRectangle2;
										else
											ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Rectangle;
									}
									else
										ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Text;

									// With a transform, the four corners are rotated and stored as
									// an open list of four points. Without one, the corners are
									// stored unrotated and the first is repeated as a fifth point
									// to close the outline.
									if (trans != null)
									{
										ziplShape.Points = new Point[4];
										// Corners are built from Left, Top, Width and Height
										// before rotation. For Left 0, Top 0, Width 4 and Height 2
										// the unrotated corners are (0, 0), (4, 0), (4, 2) and (0,
										// 2).
										ziplShape.Points[0] = trans.Transform(new Point(rect.Left, rect.Top));
										ziplShape.Points[1] = trans.Transform(new Point(rect.Left + rect.Width, rect.Top));
										ziplShape.Points[2] = trans.Transform(new Point(rect.Left + rect.Width, rect.Top + rect.Height));
										ziplShape.Points[3] = trans.Transform(new Point(rect.Left, rect.Top + rect.Height));
										ziplShape.PointCount = 4;
									}
									else
									{
										ziplShape.Points = new Point[5];
										// The unrotated path uses the same corner order as the
										// rotated one. Points[4] repeats Points[0], so the example
										// rectangle ends with (0, 0) again.
										ziplShape.Points[0] = new Point(rect.Left, rect.Top);
										ziplShape.Points[1] = new Point(rect.Left + rect.Width, rect.Top);
										ziplShape.Points[2] = new Point(rect.Left + rect.Width, rect.Top + rect.Height);
										ziplShape.Points[3] = new Point(rect.Left, rect.Top + rect.Height);
										ziplShape.Points[4] = ziplShape.Points[0];
										ziplShape.PointCount = 5;
									}
								}
                            }
                            break;

                        case "FrequentAnnotationsGraphics":
                            {
                                // Frequent annotations never use a measured subtype. Their subtype
                                // comes from DataSource instead of from the measurement flag.
                                FrequentAnnotationsGraphics freqAnn = element as FrequentAnnotationsGraphics;

                                if (freqAnn != null)
                                {
                                    ziplShape = new ZiplShape();
                                    ziplShape.ShapeType = ZiplShape.ZiplShapeType.SimpleShape;

                                    // The numbered ImageRelativeTime and ImageRelFocusPosition
                                    // sources collapse onto single subtypes, so the number in the
                                    // source name is not part of the subtype. The full source name
                                    // can still reach the output through the SourceTagId lookup
                                    // after the switch.
                                    switch (element.DataSource)
                                    {
                                        case "ImageRelativeTime1":
                                        case "ImageRelativeTime2":
                                        case "ImageRelativeTime3":
                                        case "ImageRelativeTime4":
                                            ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.RelativeTime;
                                            break;

                                        case "ImageRelFocusPosition1":
                                        case "ImageRelFocusPosition2":
                                            ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.RelativeFocusPosition;
                                            break;

                                        // FocusPosition and MultiChannelName each map one-to-one
                                        // to a subtype of the same name, and DataSource is left as
                                        // it is.
                                        case "FocusPosition":
                                            ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.AbsoluteFocusPosition;
                                            break;

                                        case "MultiChannelName":
                                            ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MultiChannelName;
                                            break;

                                        case "AcquisitionTime":
                                        case "CameraImageAcquisitionTime":
                                            ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.AcquisitionTime;
                                            // Both spellings are normalized by writing the longer
                                            // key back to element.DataSource. This changes the
                                            // caller's element. Because the SourceTagId lookup
                                            // after the switch reads DataSource, it sees the
                                            // normalized key: an element holding AcquisitionTime
                                            // ends up with CameraImageAcquisitionTime both on the
                                            // element and in the lookup.
                                            element.DataSource = "CameraImageAcquisitionTime";
                                            break;

                                        case "ExposureTime":
                                        case "CameraExposureTimeValue":
                                            ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.ExposureTime;
                                            // ExposureTime is rewritten to CameraExposureTimeValue
                                            // in the same way, also on the caller's element and
                                            // before the tag lookup.
                                            element.DataSource = "CameraExposureTimeValue";
                                            break;

                                        default:
                                            // Any other source, including an empty or null one,
                                            // falls back to the plain Rectangle subtype, so the
                                            // annotation is still exported as its outline.
                                            ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Rectangle;
                                            break;
                                    }

                                    // The annotation's Bounds are written as a closed five-point
                                    // outline, in the same corner order as the unrotated rectangle
                                    // branch and without rotation.
                                    ziplShape.Points = new Point[5];
                                    ziplShape.Points[0] = new Point(freqAnn.Bounds.Left, freqAnn.Bounds.Top);
                                    ziplShape.Points[1] = new Point(freqAnn.Bounds.Left + freqAnn.Bounds.Width, freqAnn.Bounds.Top);
                                    ziplShape.Points[2] = new Point(freqAnn.Bounds.Left + freqAnn.Bounds.Width, freqAnn.Bounds.Top + freqAnn.Bounds.Height);
                                    ziplShape.Points[3] = new Point(freqAnn.Bounds.Left, freqAnn.Bounds.Top + freqAnn.Bounds.Height);
                                    ziplShape.Points[4] = ziplShape.Points[0];
                                    ziplShape.PointCount = 5;
                                }
                            }
                            break;

                        case "ScaleBarGraphics":
                            {
                                ScaleBarGraphics scaleBar = element as ScaleBarGraphics;

                                if (scaleBar != null)
                                {
                                    ziplShape = new ZiplShape();
                                    ziplShape.ShapeType = ZiplShape.ZiplShapeType.SimpleShape;
                                    // Scale bars always take the Scalebar subtype whatever
                                    // IsMeasurementVisible says. They store their two endpoints
                                    // unrotated.
                                    ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Scalebar;

                                    ziplShape.Points = new Point[2];
                                    ziplShape.Points[0] = new Point(scaleBar.X1, scaleBar.Y1);
                                    ziplShape.Points[1] = new Point(scaleBar.X2, scaleBar.Y2);
                                    ziplShape.PointCount = 2;
                                }
                            }
                            break;

                        case "AngleGraphics":
                            {
                                AngleGraphics angle = element as AngleGraphics;

                                if (angle != null)
                                {
                                    ziplShape = new ZiplShape();
                                    // AngleType picks the subtype family: Connected gives the
                                    // three-point Angle3 subtypes, and any other value gives the
                                    // four-point Angle4 subtypes. Both families store the same
                                    // four points.
                                    if (angle.AngleType == ConnectionType.Connected)
                                    {
                                        ziplShape.ShapeType = ZiplShape.ZiplShapeType.SimpleShape;
                                        if (element.IsMeasurementVisible)
                                            ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasAngle3;
                                        else
                                            ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Angle3;
                                    }
                                    else
                                    {
                                        ziplShape.ShapeType = ZiplShape.ZiplShapeType.SimpleShape;
                                        if (element.IsMeasurementVisible)
                                            ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasAngle4;
                                        else
                                            ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Angle4;
                                    }

                                    // Array elements of the struct Point are variables, so setting
                                    // X and Y on them writes into the array directly. The order is
                                    // the first line's start and end, then the second line's start
                                    // and end.
                                    ziplShape.Points = new Point[4];
                                    ziplShape.Points[0].X = angle.FirstLine.X1;
                                    ziplShape.Points[0].Y = angle.FirstLine.Y1;
                                    ziplShape.Points[1].X = angle.FirstLine.X2;
                                    ziplShape.Points[1].Y = angle.FirstLine.Y2;
                                    ziplShape.Points[2].X = angle.SecondLine.X1;
                                    ziplShape.Points[2].Y = angle.SecondLine.Y1;
                                    ziplShape.Points[3].X = angle.SecondLine.X2;
                                    ziplShape.Points[3].Y = angle.SecondLine.Y2;

                                    ziplShape.PointCount = 4;
                                }
                            }
                            break;

                        case "CaliperGraphics":
                            {
                                // Calipers copy their own point list unchanged, with no rotation,
                                // and PointCount follows that list.
                                CaliperGraphics caliper = element as CaliperGraphics;

                                if (caliper != null)
                                {
                                    ziplShape = new ZiplShape();
                                    ziplShape.ShapeType = ZiplShape.ZiplShapeType.SimpleShape;
                                    if (element.IsMeasurementVisible)
                                        ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasCaliper;
                                    else
                                        ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Caliper;

                                    ziplShape.Points = new Point[caliper.Points.Count];
                                    caliper.Points.CopyTo(ziplShape.Points, 0);
                                    ziplShape.PointCount = caliper.Points.Count;
                                }
                            }
                            break;

                        case "CircleGraphics":
                        case "InOutCircleGraphics":
                        case "OutInCircleGraphics":
                        case "PointsCircleGraphics":
                            {
                                // All four circle categories land here and must cast to
                                // CircleGraphics. The category only decides that this branch is
                                // entered; the subtype is chosen from CreationMode.
                                CircleGraphics circle = element as CircleGraphics;

                                if (circle != null)
                                {
                                    ziplShape = new ZiplShape();

                                    // InOut gives Circle, OutIn gives Circle2, Points gives
                                    // Circle3, and any other mode falls back to Circle. Each one
                                    // has a Meas variant chosen by IsMeasurementVisible.
                                    if (circle.CreationMode == CircleGraphics.Creation.InOut)
                                    {
                                        ziplShape.ShapeType = ZiplShape.ZiplShapeType.SimpleShape;
                                        if (element.IsMeasurementVisible)
                                            ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasCircle;
                                        else
                                            ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Circle;
                                    }
                                    else
                                    {
                                        ziplShape.ShapeType = ZiplShape.ZiplShapeType.SimpleShape;
                                        if (circle.CreationMode == CircleGraphics.Creation.OutIn)
                                        {
                                            if (element.IsMeasurementVisible)
                                                ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasCircle2;
                                            else
                                                ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Circle2;
                                        }
                                        else if (circle.CreationMode == CircleGraphics.Creation.Points)
                                        {
                                            if (element.IsMeasurementVisible)
                                                ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasCircle3;
                                            else
                                                ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Circle3;
                                        }
                                        else
                                        {
                                            if (element.IsMeasurementVisible)
                                                ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasCircle;
                                            else
                                                ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Circle;
                                        }
                                    }

                                    // Every circle is stored as its centre followed by the point
                                    // one radius to the right of it. For centre (50, 50) and
                                    // radius 10 the points are (50, 50) and (60, 50). How the
                                    // circle was created is carried only by the subtype.
                                    ziplShape.Points = new Point[2];
                                    ziplShape.Points[0] = new Point(circle.CenterX, circle.CenterY);
                                    ziplShape.Points[1] = new Point(circle.CenterX + circle.Radius, circle.CenterY);
                                    ziplShape.PointCount = 2;
                                }
                            }
                            break;

                        case "DisconnectedAngleGraphics":
                            {
                                // Disconnected angles always use the four-point Angle4 subtypes,
                                // matching an AngleGraphics whose AngleType is not Connected.
                                DisconnectedAngleGraphics angle = element as DisconnectedAngleGraphics;

                                if (angle != null)
                                {
                                    ziplShape = new ZiplShape();
                                    ziplShape.ShapeType = ZiplShape.ZiplShapeType.SimpleShape;
                                    if (element.IsMeasurementVisible)
                                        ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasAngle4;
                                    else
                                        ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Angle4;

                                    // The points are laid out as in the AngleGraphics branch:
                                    // first line start and end, then second line start and end.
                                    ziplShape.Points = new Point[4];
                                    ziplShape.Points[0].X = angle.FirstLine.X1;
                                    ziplShape.Points[0].Y = angle.FirstLine.Y1;
                                    ziplShape.Points[1].X = angle.FirstLine.X2;
                                    ziplShape.Points[1].Y = angle.FirstLine.Y2;
                                    ziplShape.Points[2].X = angle.SecondLine.X1;
                                    ziplShape.Points[2].Y = angle.SecondLine.Y1;
                                    ziplShape.Points[3].X = angle.SecondLine.X2;
                                    ziplShape.Points[3].Y = angle.SecondLine.Y2;

                                    ziplShape.PointCount = 4;
                                }
                            }
                            break;

                        case "DistanceGraphics":
                            {
                                // DistanceGraphics maps to the Caliper2 subtypes. Its points are
                                // copied unrotated.
                                DistanceGraphics caliper = element as DistanceGraphics;

                                if (caliper != null)
                                {
                                    ziplShape = new ZiplShape();
                                    ziplShape.ShapeType = ZiplShape.ZiplShapeType.SimpleShape;
                                    if (element.IsMeasurementVisible)
                                        ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasCaliper2;
                                    else
                                        ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Caliper2;

                                    ziplShape.Points = new Point[caliper.Points.Count];
                                    caliper.Points.CopyTo(ziplShape.Points, 0);
                                    ziplShape.PointCount = caliper.Points.Count;
                                }
                            }
                            break;

                        case "LengthGraphics":
                            {
                                // LengthGraphics maps to the Caliper3 subtypes, again copying its
                                // points unrotated.
                                LengthGraphics caliper = element as LengthGraphics;

                                if (caliper != null)
                                {
                                    ziplShape = new ZiplShape();
                                    ziplShape.ShapeType = ZiplShape.ZiplShapeType.SimpleShape;
                                    if (element.IsMeasurementVisible)
                                        ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasCaliper3;
                                    else
                                        ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Caliper3;

                                    ziplShape.Points = new Point[caliper.Points.Count];
                                    caliper.Points.CopyTo(ziplShape.Points, 0);
                                    ziplShape.PointCount = caliper.Points.Count;
                                }
                            }
                            break;

                        case "MultiCalipersGraphics":
                            {
                                // Multi-caliper elements share the Caliper subtypes with
                                // CaliperGraphics, so the subtype alone does not tell them apart
                                // in the output.
                                MultiCalipersGraphics caliper = element as MultiCalipersGraphics;

                                if (caliper != null)
                                {
                                    ziplShape = new ZiplShape();
                                    ziplShape.ShapeType = ZiplShape.ZiplShapeType.SimpleShape;
                                    if (element.IsMeasurementVisible)
                                        ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasCaliper;
                                    else
                                        ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Caliper;

                                    ziplShape.Points = new Point[caliper.Points.Count];
                                    caliper.Points.CopyTo(ziplShape.Points, 0);
                                    ziplShape.PointCount = caliper.Points.Count;
                                }
                            }
                            break;

                        case "MultiDistanceGraphics":
                            {
                                // Multi-distance elements likewise share the Caliper2 subtypes
                                // with DistanceGraphics.
                                MultiDistanceGraphics caliper = element as MultiDistanceGraphics;

                                if (caliper != null)
                                {
                                    ziplShape = new ZiplShape();
                                    ziplShape.ShapeType = ZiplShape.ZiplShapeType.SimpleShape;
                                    if (element.IsMeasurementVisible)
                                        ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasCaliper2;
                                    else
                                        ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Caliper2;

                                    ziplShape.Points = new Point[caliper.Points.Count];
                                    caliper.Points.CopyTo(ziplShape.Points, 0);
                                    ziplShape.PointCount = caliper.Points.Count;
                                }
                            }
                            break;

                        case "MultiPolygonGraphics":
                            {
                                MultiPolygonGraphics multipolygon = element as MultiPolygonGraphics;

                                if (multipolygon != null)
                                {
                                    // The transform is fetched once from the parent element and
                                    // reused for the outer outline and for every child polygon, so
                                    // all parts rotate by the same transform.
                                    RotateTransform trans = null;
                                    if (element.Rotation != 0)
                                        trans = element.GetRotateTransform();

                                    ziplShape = new ZiplShape();
                                    ziplShape.ShapeType = ZiplShape.ZiplShapeType.SimpleShape;
                                    if (element.IsMeasurementVisible)
                                        ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasPolygon;
                                    else
                                        ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Polygon;

                                    // The parent's own outline is stored as this shape. The
                                    // children become separate shapes in the loop below.
                                    ziplShape.Points = new Point[multipolygon.Points.Count];

                                    int i = 0;
                                    if (trans != null)
                                    {
                                        foreach (Point pt in multipolygon.Points)
                                        {
                                            ziplShape.Points[i] = trans.Transform(pt);
                                            ++i;
                                        }
                                    }
                                    else
                                    {
                                        multipolygon.Points.CopyTo(ziplShape.Points, 0);
                                    }
                                    
                                    ziplShape.PointCount = multipolygon.Points.Count;

                                    // Each child polygon becomes its own shape with the plain
                                    // Polygon subtype, even when the parent shows measurements,
                                    // and is added to the layer immediately. The parent's shape is
                                    // added only after the switch, so the children come before
                                    // their parent in the layer. This block sets no Name, marker,
                                    // text or SourceTagId on the children.
                                    foreach (PolygonGraphics polygon in multipolygon.Children)
                                    {
                                        // foreach performs an explicit cast to PolygonGraphics, so
                                        // each child must be a PolygonGraphics or null; null
                                        // children are skipped by this check, while a child of
                                        // another class would throw an InvalidCastException.
                                        if (polygon != null) 
                                        {
                                            ZiplShape pgon = new ZiplShape();
                                            pgon.ShapeType = ZiplShape.ZiplShapeType.SimpleShape;
                                            pgon.ShapeSubType = ZiplShape.ZiplShapeType.Polygon;
                                            pgon.Points = new Point[polygon.Points.Count];

                                            int j = 0;
                                            // Children use the parent's transform when one exists.
                                            // Otherwise their points are copied unchanged, just
                                            // like the parent outline.
                                            if (trans != null)
                                            {
                                                foreach (Point pt in polygon.Points)
                                                {
                                                    pgon.Points[j] = trans.Transform(pt);
                                                    ++j;
                                                }
                                            }
                                            else
                                            {
                                                polygon.Points.CopyTo(pgon.Points, 0);
                                            }

                                            pgon.PointCount = polygon.Points.Count;
                                            // Styling comes from the child polygon, with the same
                                            // flag and rounding rules as the shared block below.
                                            // The one exception is FillStyle, which is taken from
                                            // the parent element.
                                            pgon.Flags = polygon.Visibility == System.Windows.Visibility.Hidden ? 0 : 2;
                                            pgon.DrawColor = UInt32FromBrush(polygon.Stroke);
                                            pgon.FillColor = UInt32FromBrush(polygon.Fill);
                                            pgon.TextColor = UInt32FromBrush(polygon.Foreground);
                                            pgon.FontSize = (int)(polygon.FontSize + 0.5);
                                            pgon.FontWeight = polygon.FontWeight.ToOpenTypeWeight();
                                            pgon.FontName = polygon.FontFamily.ToString();
                                            pgon.DrawWidth = (int)(polygon.StrokeThickness + 0.5);
                                            pgon.FillStyle = (int)ZiplGraphicsMapper.ZiFillStyleFromFillStyle(element.FillStyle);
                                            pgon.FontItalic = polygon.FontStyle == System.Windows.FontStyles.Italic ? 1 : 0;
                                            pgon.FontStrikeout = polygon.IsFontStrikethrough ? 1 : 0;
                                            pgon.FontUnderline = polygon.IsFontUnderline ? 1 : 0;
                                            pgon.DrawStyle = (int)polygon.LineDrawStyle;

                                            ziplLayer.Shapes.Add(pgon);
                                        }
                                    }
                                }
                            }
                            break;

                        case "TiltRectangleGraphics":
                            {
                                TiltRectangleGraphics rect = element as TiltRectangleGraphics;

                                if (rect != null)
                                {
                                    ziplShape = new ZiplShape();
                                    ziplShape.ShapeType = ZiplShape.ZiplShapeType.SimpleShape;
                                    if (element.IsMeasurementVisible)
                                        ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasRectangle2;
                                    else
                                        ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Rectangle2;

                                    ziplShape.Points = new Point[rect.Points.Count];

                                    RotateTransform trans = null;
                                    if (element.Rotation != 0)
                                    {
                                        trans = element.GetRotateTransform();

                                        int i = 0;
                                        if (trans != null)
                                        {
                                            foreach (Point pt in rect.Points)
                                            {
                                                ziplShape.Points[i] = trans.Transform(pt);
                                                ++i;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        rect.Points.CopyTo(ziplShape.Points, 0);
                                    }

                                    ziplShape.PointCount = rect.Points.Count;
                                }
                            }
                            break;

                        case "ConnectedAngleGraphics":
                            {
                                ConnectedAngleGraphics angle = element as ConnectedAngleGraphics;

                                if (angle != null)
                                {
                                    ziplShape = new ZiplShape();
                                    ziplShape.ShapeType = ZiplShape.ZiplShapeType.SimpleShape;
                                    if (element.IsMeasurementVisible)
                                        ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasAngle3;
                                    else
                                        ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Angle3;

                                    ziplShape.Points = new Point[4];
                                    ziplShape.Points[0].X = angle.FirstLine.X1;
                                    ziplShape.Points[0].Y = angle.FirstLine.Y1;
                                    ziplShape.Points[1].X = angle.FirstLine.X2;
                                    ziplShape.Points[1].Y = angle.FirstLine.Y2;
                                    ziplShape.Points[2].X = angle.SecondLine.X1;
                                    ziplShape.Points[2].Y = angle.SecondLine.Y1;
                                    ziplShape.Points[3].X = angle.SecondLine.X2;
                                    ziplShape.Points[3].Y = angle.SecondLine.Y2;

                                    ziplShape.PointCount = 4;
                                }
                            }
                            break;

                        case "MarkerGraphics":
                            {
                                MarkerGraphics marker = element as MarkerGraphics;

                                if (marker != null)
                                {
                                    ziplShape = new ZiplShape();
                                    ziplShape.ShapeType = ZiplShape.ZiplShapeType.SimpleShape;
                                    ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasPoint;

                                    ziplShape.Points = new Point[1];
                                    ziplShape.Points[0] = new Point(marker.X, marker.Y);
                                    ziplShape.PointCount = 1;
                                }
                            }
                            break;

                        case "EventsGraphics":
                            {
                                EventsGraphics graphics = element as EventsGraphics;

                                if (graphics != null)
                                {
                                    ziplShape = new ZiplShape();
                                    ziplShape.ShapeType = ZiplShape.ZiplShapeType.SimpleShape;
                                    ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasPoints;

                                    ziplShape.Points = new Point[graphics.Points.Count];
                                    graphics.Points.CopyTo(ziplShape.Points, 0);
                                    ziplShape.PointCount = graphics.Points.Count;
                                }
                            }
                            break;

                        case "PointsRelativeGraphics":
                            {
                                PointsRelativeGraphics caliper = element as PointsRelativeGraphics;
                                if (caliper != null)
                                {
                                    ziplShape = new ZiplShape();
                                    ziplShape.ShapeType = ZiplShape.ZiplShapeType.SimpleShape;
                                    ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.MeasCalipers4;

                                    ziplShape.Points = new Point[caliper.Points.Points.Count + 4];
                                    ziplShape.Points[0].X = caliper.LocalCoordinateSystem.BaseLine1.X1;
                                    ziplShape.Points[0].Y = caliper.LocalCoordinateSystem.BaseLine1.Y1;
                                    ziplShape.Points[1].X = caliper.LocalCoordinateSystem.BaseLine1.X2;
                                    ziplShape.Points[1].Y = caliper.LocalCoordinateSystem.BaseLine1.Y2;
                                    ziplShape.Points[2].X = caliper.LocalCoordinateSystem.NormalLine.X1;
                                    ziplShape.Points[2].Y = caliper.LocalCoordinateSystem.NormalLine.Y1;
                                    ziplShape.Points[3].X = caliper.LocalCoordinateSystem.NormalLine.X2;
                                    ziplShape.Points[3].Y = caliper.LocalCoordinateSystem.NormalLine.Y2;

                                    for (int i = 0; i < caliper.Points.Points.Count; ++i) {
                                        ziplShape.Points[i + 4] = caliper.Points.Points[i];
                                    }
                                    ziplShape.PointCount = caliper.Points.Points.Count + 4;
                                }
                            }
                            break;

                        case "ProfileGraphics":
                            {
                                ProfileGraphics scan = element as ProfileGraphics;
                                if (scan != null)
                                {
                                    ziplShape = new ZiplShape();
                                    ziplShape.ShapeType = ZiplShape.ZiplShapeType.SimpleShape;
                                    ziplShape.ShapeSubType = ZiplShape.ZiplShapeType.Line2;

                                    ziplShape.Points = new Point[2];
                                    ziplShape.Points[0].X = scan.Baseline.X1;
                                    ziplShape.Points[0].Y = scan.Baseline.Y1;
                                    ziplShape.Points[1].X = scan.Baseline.X2;
                                    ziplShape.Points[1].Y = scan.Baseline.Y2;
                                    ziplShape.PointCount = 2;
                                }
                            }
                            break;
                    }

                    // Shared finishing block for any shape a case produced: visibility, name,
                    // colours, font, stroke, fill, markers, text and the metadata tag are copied
                    // from the element, and then the shape is appended to the current layer.
                    if (ziplShape != null)
                    {
                        // Hidden elements get flag value 0. Every other Visibility value,
                        // including Collapsed, gets 2.
                        ziplShape.Flags = element.Visibility == System.Windows.Visibility.Hidden ? 0 : 2;
                        ziplShape.Name = element.Name;
                        // All three colours go through UInt32FromBrush, so a null or non-solid
                        // brush is written as that method's default value instead of failing.
                        ziplShape.DrawColor = UInt32FromBrush(element.Stroke);
                        ziplShape.FillColor = UInt32FromBrush(element.Fill);
                        ziplShape.TextColor = UInt32FromBrush(element.Foreground);
                        // Adding 0.5 before the int cast rounds non-negative sizes to the nearest
                        // integer, with halves going up: 11.5 becomes 12 and 11.4 becomes 11.
                        // StrokeThickness is rounded the same way.
                        ziplShape.FontSize = (int)(element.FontSize + 0.5);
                        // ToOpenTypeWeight gives the numeric weight of the WPF FontWeight, for
                        // example 400 for Normal and 700 for Bold.
                        ziplShape.FontWeight = element.FontWeight.ToOpenTypeWeight();
                        ziplShape.FontName = element.FontFamily.ToString();
                        ziplShape.DrawWidth = (int)(element.StrokeThickness + 0.5);
                        // FillStyle is translated through ZiplGraphicsMapper, while LineDrawStyle
                        // is cast straight to int, so its enum numbering passes into DrawStyle
                        // unchanged.
                        ziplShape.FillStyle = (int)ZiplGraphicsMapper.ZiFillStyleFromFillStyle(element.FillStyle);
                        ziplShape.FontItalic = element.FontStyle == System.Windows.FontStyles.Italic ? 1 : 0;
                        ziplShape.FontStrikeout = element.IsFontStrikethrough ? 1 : 0;
                        ziplShape.FontUnderline = element.IsFontUnderline ? 1 : 0;
                        ziplShape.DrawStyle = (int)element.LineDrawStyle;
                        
                        // Begin and end line endings are mapped separately and then folded into
                        // one marker type plus a location, because the shape holds only a single
                        // MarkerType.
                        var beginMarker = ZiplGraphicsMapper.ZiplMarkerTypeFromLineEndingsStyle(element.LineBeginStyle);
                        var endMarker = ZiplGraphicsMapper.ZiplMarkerTypeFromLineEndingsStyle(element.LineEndStyle);
                        // No ending on either side gives None. The same non-zero ending on both
                        // sides gives Two. An ending only at the end gives Second with the end
                        // type. Every remaining case gives First with the begin type; for example
                        // begin 3 and end 0 gives First with type 3, and different non-zero
                        // endings keep only the begin type.
                        if (beginMarker == 0 && endMarker == 0)
                        {
                            ziplShape.MarkerLocation = (int)ZiplShape.ZiplMarkerLocation.None;
                            // beginMarker is 0 on this path, so MarkerType is written as 0.
                            ziplShape.MarkerType = (int)beginMarker;
                        }
                        else if (beginMarker == endMarker)
                        {
                            ziplShape.MarkerLocation = (int)ZiplShape.ZiplMarkerLocation.Two;
                            ziplShape.MarkerType = (int)beginMarker;
                        }
                        else if (beginMarker == 0)
                        {
                            ziplShape.MarkerLocation = (int)ZiplShape.ZiplMarkerLocation.Second;
                            ziplShape.MarkerType = (int)endMarker;
                        }
                        else
                        {
                            ziplShape.MarkerLocation = (int)ZiplShape.ZiplMarkerLocation.First;
                            ziplShape.MarkerType = (int)beginMarker;
                        }
                        
                        // Only the text entry keyed Custom is exported. If it is absent, this
                        // method leaves Text as it is.
                        GraphicElementText textElement = element.TextCollection.GetTextElement("Custom");
                        if (textElement != null)
                        {
                            ziplShape.Text = textElement.TextFormat;
                        }

                        // A null or empty DataSource is stored as tag id -1.
                        if (string.IsNullOrEmpty(element.DataSource))
                        {
                            ziplShape.SourceTagId = -1;
                        }
                        else
                        {
                            // The key is looked up directly first. A result of -1 triggers a
                            // second attempt through the display value that MetadataPathPool gives
                            // for the same key.
                            int tagId = Zenlelio.Micro.Metadata.ZviTagKeys.Instance.IdFromKey(element.DataSource);
                            if (tagId == -1)
                            {
                                string id = Zenlelio.Micro.Metadata.MetadataPathPool.GetDisplayValueWithValue(element.DataSource);
                                // When no display value is found, tagId stays -1. When one is
                                // found, whatever the second lookup returns, -1 included, is
                                // stored.
                                if (!string.IsNullOrEmpty(id))
                                {
                                    tagId = Zenlelio.Micro.Metadata.ZviTagKeys.Instance.IdFromKey(id);
                                }
                            }
                            ziplShape.SourceTagId = tagId;
                        }

                        // Appending happens only here, after all properties are set, so every
                        // shape in the layer has passed through this shared block.
                        ziplLayer.Shapes.Add(ziplShape);
                    }
                }

                ziplLayers.Add(ziplLayer);
            }
        }

        /// <summary>
        /// Unpacks the layout produced by UInt32FromBrush: the low byte is red, the next byte is
        /// green and the third byte is blue. The top byte is ignored and Color.FromRgb yields an
        /// opaque colour. For 0x563412 the result is R 0x12, G 0x34, B 0x56.
        /// </summary>
        internal static Color GetColorFromUInt32(UInt32 color)
        {
            return Color.FromRgb(
                    (byte)((color & 0x000000FF)),
                    (byte)((color & 0x0000FF00) >> 0x08),
                    (byte)((color & 0x00FF0000) >> 0x10));
        }

        /// <summary>
        /// Packs a solid brush's colour as red in bits 0–7, green in 8–15 and blue in 16–23,
        /// dropping alpha. For R 0x12, G 0x34, B 0x56 the result is 0x12 + 0x3400 + 0x560000 =
        /// 0x563412.
        /// </summary>
        internal static UInt32 UInt32FromBrush(Brush brush)
        {
            SolidColorBrush scb = brush as SolidColorBrush;
            // This value is returned unchanged when the brush is null or is not a SolidColorBrush,
            // because as yields null in both cases.
            UInt32 color = 0xffffff;

            if (scb != null)
            {
                Color gray = scb.Color;
                // The byte channels are promoted to int before shifting, so the sum is at most
                // 0xFFFFFF, and the cast to UInt32 keeps the value as it is.
                color = (UInt32)(gray.R + (gray.G << 8) + (gray.B << 16));
            }

            return color;
        }

    }
}
