/*
 * Turns a parsed ZiplLayers list into a new GraphicLayerCollection. DoConvert walks each layer's
 * shapes and picks a graphics class from the shape's ShapeType and, for many types, its
 * ShapeSubType. It copies point coordinates into that class, then applies the shared stroke, fill,
 * font, marker and data-source settings. Shapes with an unhandled type, too few points or a
 * subtype a case does not accept produce no element and are skipped silently, and layers left
 * empty are dropped. The result is read through Layers, which is null until DoConvert has run.
 */
using System;
using System.Windows;

using Zenlelio.Micro;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Metadata;
using System.Windows.Media;
using System.Windows.Controls;

namespace CyriTix.Codecs
{
   /// <summary>
   /// Converts a set of embedded ZIPL layers to their corresponding Zenlelio.Micro.Graphics.GraphicLayers. 
   /// </summary>
   internal class ZiplLayersToLayersConverter
   {
      /// <summary>
      /// Set only by DoConvert, which replaces it on every call; it stays null before the first
      /// call.
      /// </summary>
      private GraphicLayerCollection layers;

      #region Properties (1) 

      /// <summary>
      /// Gets the layers.
      /// </summary>
      /// <value>The layers.</value>
      public GraphicLayerCollection Layers
      {
         // Returns the converter's own collection instance, so changes a caller makes to it are
         // changes to the converter's result.
         get { return layers; }
      }

      #endregion Properties

      #region Methods (3) 

      // Public Methods (1) 

      public void DoConvert(ZiplLayers ziplLayers)
      {
         // A new collection is made on each call, so a collection obtained from Layers before this
         // call is left as it was.
         layers = new GraphicLayerCollection();
         foreach (ZiplLayer ziplLayer in ziplLayers)
         {
            // One GraphicLayer is built per ZiplLayer, but it is added to the result only if at
            // least one of its shapes converted.
            GraphicLayer layer = new GraphicLayer();
            GraphicElement element;
            foreach (ZiplShape ziplShape in ziplLayer.Shapes)
            {
               // Reset for every shape so that a shape matching no case, or failing its point or
               // subtype check, leaves null and is passed over by the styling block below.
               element = null;
               switch (ziplShape.ShapeType)
               {
                  // Needs four or more points; points 0 and 1 become the first line and points 2
                  // and 3 the second, and any further points are ignored. Only the MeasAngle3
                  // subtype turns measurement display on, otherwise it keeps the class default.
                  case ZiplShape.ZiplShapeType.Angle3:
                     if (ziplShape.Points.Length > 3)
                     {
                         ConnectedAngleGraphics connectedAngle = new ConnectedAngleGraphics();
                         if (ziplShape.ShapeSubType == ZiplShape.ZiplShapeType.MeasAngle3)
                         {
                             connectedAngle.IsMeasurementVisible = true;
                         }
                         connectedAngle.FirstLine.X1 = ziplShape.Points[0].X;
                         connectedAngle.FirstLine.Y1 = ziplShape.Points[0].Y;
                         connectedAngle.FirstLine.X2 = ziplShape.Points[1].X;
                         connectedAngle.FirstLine.Y2 = ziplShape.Points[1].Y;
                         connectedAngle.SecondLine.X1 = ziplShape.Points[2].X;
                         connectedAngle.SecondLine.Y1 = ziplShape.Points[2].Y;
                         connectedAngle.SecondLine.X2 = ziplShape.Points[3].X;
                         connectedAngle.SecondLine.Y2 = ziplShape.Points[3].Y;
                         element = connectedAngle;
                     }
                     break;
                  // Same four-point layout as Angle3, filled into a DisconnectedAngleGraphics;
                  // here the MeasAngle4 subtype is the one that turns measurement display on.
                  case ZiplShape.ZiplShapeType.Angle4:
                     if (ziplShape.Points.Length > 3)
                     {
                         DisconnectedAngleGraphics disconnectedAngle = new DisconnectedAngleGraphics();
                         if (ziplShape.ShapeSubType == ZiplShape.ZiplShapeType.MeasAngle4)
                         {
                             disconnectedAngle.IsMeasurementVisible = true;
                         }
                         disconnectedAngle.FirstLine.X1 = ziplShape.Points[0].X;
                         disconnectedAngle.FirstLine.Y1 = ziplShape.Points[0].Y;
                         disconnectedAngle.FirstLine.X2 = ziplShape.Points[1].X;
                         disconnectedAngle.FirstLine.Y2 = ziplShape.Points[1].Y;
                         disconnectedAngle.SecondLine.X1 = ziplShape.Points[2].X;
                         disconnectedAngle.SecondLine.Y1 = ziplShape.Points[2].Y;
                         disconnectedAngle.SecondLine.X2 = ziplShape.Points[3].X;
                         disconnectedAngle.SecondLine.Y2 = ziplShape.Points[3].Y;
                         element = disconnectedAngle;
                     }
                     break;
                  // Needs three or more points, but only points 0 and 2 are used, as opposite
                  // corners. Min and Abs accept the corners in either order, e.g. (10,40) and
                  // (30,20) give Left 10, Top 20, Width 20, Height 20.
                  case ZiplShape.ZiplShapeType.Rectangle:
                     if (ziplShape.Points.Length > 2)
                     {
                         element = new RectangleGraphics()
                         {
                             Left = Math.Min(ziplShape.Points[0].X, ziplShape.Points[2].X),
                             Top = Math.Min(ziplShape.Points[0].Y, ziplShape.Points[2].Y),
                             Width = Math.Abs(ziplShape.Points[2].X - ziplShape.Points[0].X),
                             Height = Math.Abs(ziplShape.Points[2].Y - ziplShape.Points[0].Y)
                         };
                         if (ziplShape.ShapeSubType == ZiplShape.ZiplShapeType.MeasRectangle)
                         {
                             element.IsMeasurementVisible = true;
                         }
                     }
                     break;
                  // Needs three or more points; point 0 sets Left and Top, and width and height
                  // are point 2 minus point 0 with no Min or Abs step, e.g. (5,5) and (105,25)
                  // give Width 100 and Height 20.
                  case ZiplShape.ZiplShapeType.Text:
                     if (ziplShape.Points.Length > 2)
                     {
                         TextBoxGraphics textBox = new TextBoxGraphics();
                         textBox.Left = ziplShape.Points[0].X;
                         textBox.Top = ziplShape.Points[0].Y;
                         if (ziplShape.ShapeType == ZiplShape.ZiplShapeType.Text)
                         {
                             textBox.Text = ziplShape.Text;
                         }
                         else
                         {
                             textBox.Text = string.Empty;
                             textBox.Text = ziplShape.Text;
                         }
                         textBox.Width = ziplShape.Points[2].X - textBox.Left;
                         textBox.Height = ziplShape.Points[2].Y - textBox.Top;
                         element = textBox;
                     }
                     break;
                  // All six of these types share one mapping that builds a box from points 0 and 2
                  // as in the Text case. Which of the six it was is not stored on the element; any
                  // data source is attached from SourceTagId in the common block below.
                  case ZiplShape.ZiplShapeType.AcquisitionTime:
                  case ZiplShape.ZiplShapeType.ExposureTime:
                  case ZiplShape.ZiplShapeType.MultiChannelName:
                  case ZiplShape.ZiplShapeType.RelativeTime:
                  case ZiplShape.ZiplShapeType.AbsoluteFocusPosition:
                  case ZiplShape.ZiplShapeType.RelativeFocusPosition:

                     if (ziplShape.Points.Length > 2)
                     {
                         FrequentAnnotationsGraphics frequentAnnotationsGraphics = new FrequentAnnotationsGraphics();

                         frequentAnnotationsGraphics.Left = ziplShape.Points[0].X;
                         frequentAnnotationsGraphics.Top = ziplShape.Points[0].Y;
                         frequentAnnotationsGraphics.IsRelativePositionSet = false;
                         frequentAnnotationsGraphics.Width = ziplShape.Points[2].X - frequentAnnotationsGraphics.Left;
                         frequentAnnotationsGraphics.Height = ziplShape.Points[2].Y - frequentAnnotationsGraphics.Top;
                         element = frequentAnnotationsGraphics;
                     }
                     break;
                  // Both types map to a LineGraphics from points 0 and 1. Measurement display
                  // depends only on the subtype, so a MeasLine shape type with some other subtype
                  // gets a plain line.
                  case ZiplShape.ZiplShapeType.Line:
                  case ZiplShape.ZiplShapeType.MeasLine:
                      if (ziplShape.Points.Length > 1)
                      {
                         element = new LineGraphics()
                         {
                             X1 = ziplShape.Points[0].X,
                             Y1 = ziplShape.Points[0].Y,
                             X2 = ziplShape.Points[1].X,
                             Y2 = ziplShape.Points[1].Y
                         };
                         
                         if (ziplShape.ShapeSubType == ZiplShape.ZiplShapeType.MeasLine)
                         {
                             element.IsMeasurementVisible = true;
                         }
                      }
                     break;
                  // Builds a ProfileGraphics whose Baseline is a separate LineGraphics from points
                  // 0 and 1. No subtype is checked, so measurement display stays at the class
                  // default.
                  case ZiplShape.ZiplShapeType.Line2:
                     if (ziplShape.Points.Length > 1)
                     {
                         ProfileGraphics profile = new ProfileGraphics();
                         LineGraphics line = new LineGraphics();
                         line.X1 = ziplShape.Points[0].X;
                         line.Y1 = ziplShape.Points[0].Y;
                         line.X2 = ziplShape.Points[1].X;
                         line.Y2 = ziplShape.Points[1].Y;
                         profile.Baseline = line;
                         element = profile;
                     }
                     break;
                  // No point-count check here. The element is created for any number of points,
                  // including none, and the whole point array is handed to
                  // ObservablePointCollection.
                  case ZiplShape.ZiplShapeType.Polyline:
                  case ZiplShape.ZiplShapeType.MeasPolyline:
                      element = new PolylineGraphics()
                      {
                          Points = new ObservablePointCollection(ziplShape.Points)
                      };
                      
                      if (ziplShape.ShapeSubType == ZiplShape.ZiplShapeType.MeasPolyline)
                      {
                          element.IsMeasurementVisible = true;
                      }
                      break;
                  // Mapped to an OpenBezierGraphics with Closed set to false. As with Polyline,
                  // every point is passed on and no minimum count is checked.
                  case ZiplShape.ZiplShapeType.PolylineSpline:
                      OpenBezierGraphics polyline = new OpenBezierGraphics();
                      polyline.Closed = false;
                      polyline.Points = new ObservablePointCollection(ziplShape.Points);
                      element = polyline;
                      if (ziplShape.ShapeSubType == ZiplShape.ZiplShapeType.MeasPolylineSpline)
                      {
                          element.IsMeasurementVisible = true;
                      }
                      break;
                  // The tilted rectangle takes the raw point list. Unlike the Rectangle case, no
                  // Left, Top, Width or Height are derived here.
                  case ZiplShape.ZiplShapeType.Rectangle2:
                      TiltRectangleGraphics rectangle = new TiltRectangleGraphics()
                      {
                          Points = new ObservablePointCollection(ziplShape.Points)
                      };
                      
                      if (ziplShape.ShapeSubType == ZiplShape.ZiplShapeType.MeasRectangle2)
                      {
                          rectangle.IsMeasurementVisible = true;
                      }
                      element = rectangle;
                      break;
                  // Both polygon types land here with Closed set to true. Only the MeasPolygon
                  // subtype, not the shape type, decides whether measurement is shown.
                  case ZiplShape.ZiplShapeType.Polygon:
                  case ZiplShape.ZiplShapeType.MeasPolygon:
                      PolygonGraphics polygonGraphics =
                          new PolygonGraphics()
                          {
                              Points = new ObservablePointCollection(ziplShape.Points),
                              Closed = true
                          };
                      
                      if (ziplShape.ShapeSubType == ZiplShape.ZiplShapeType.MeasPolygon)
                      {
                          polygonGraphics.IsMeasurementVisible = true;
                      }
                      element = polygonGraphics;
                      break;
                  // A closed BezierGraphics with the whole point list, shown as a measurement only
                  // for the MeasPolygonSpline subtype.
                  case ZiplShape.ZiplShapeType.PolygonSpline:
                      BezierGraphics bezierPolygon = new BezierGraphics()
                      {
                          Points = new ObservablePointCollection(ziplShape.Points),
                          Closed = true
                      };
                      
                      if (ziplShape.ShapeSubType == ZiplShape.ZiplShapeType.MeasPolygonSpline)
                      {
                          bezierPolygon.IsMeasurementVisible = true;
                      }
                      element = bezierPolygon;
                      break;
                  // Point 0 is the centre and point 1 lies on the rim, so the radius is their
                  // distance, e.g. (0,0) and (3,4) give 5. MeasCircle, MeasCircle2 and MeasCircle3
                  // switch to InOutCircleGraphics, OutInCircleGraphics or PointsCircleGraphics,
                  // copy both points into ReferenceLine and show the measurement. Any other
                  // subtype keeps the plain CircleGraphics.
                  case ZiplShape.ZiplShapeType.Circle:
                  case ZiplShape.ZiplShapeType.Circle2:
                  case ZiplShape.ZiplShapeType.Circle3:
                      if (ziplShape.Points.Length > 1)
                      {
                          CircleGraphics circle = new CircleGraphics();

                          if (ziplShape.ShapeSubType == ZiplShape.ZiplShapeType.MeasCircle)
                          {
                              circle = new InOutCircleGraphics();
                              circle.ReferenceLine.X1 = ziplShape.Points[0].X;
                              circle.ReferenceLine.Y1 = ziplShape.Points[0].Y;
                              circle.ReferenceLine.X2 = ziplShape.Points[1].X;
                              circle.ReferenceLine.Y2 = ziplShape.Points[1].Y;
                              circle.IsMeasurementVisible = true;
                          }
                          else if (ziplShape.ShapeSubType == ZiplShape.ZiplShapeType.MeasCircle2)
                          {
                              circle = new OutInCircleGraphics();
                              circle.ReferenceLine.X1 = ziplShape.Points[0].X;
                              circle.ReferenceLine.Y1 = ziplShape.Points[0].Y;
                              circle.ReferenceLine.X2 = ziplShape.Points[1].X;
                              circle.ReferenceLine.Y2 = ziplShape.Points[1].Y;
                              circle.IsMeasurementVisible = true;
                          }
                          else if (ziplShape.ShapeSubType == ZiplShape.ZiplShapeType.MeasCircle3)
                          {

                              circle = new PointsCircleGraphics();
                              // Only the points variant sets CreationMode to Points; the other two
                              // keep the mode their class starts with.
                              circle.CreationMode = CircleGraphics.Creation.Points;
                              circle.ReferenceLine.X1 = ziplShape.Points[0].X;
                              circle.ReferenceLine.Y1 = ziplShape.Points[0].Y;
                              circle.ReferenceLine.X2 = ziplShape.Points[1].X;
                              circle.ReferenceLine.Y2 = ziplShape.Points[1].Y;
                              circle.IsMeasurementVisible = true;
                          }
                          
                          // Set after the subtype branch so that centre and radius reach whichever
                          // circle class was chosen.
                          circle.CenterX = ziplShape.Points[0].X;
                          circle.CenterY = ziplShape.Points[0].Y;
                          circle.Radius = Math.Sqrt(Math.Pow(ziplShape.Points[1].X - ziplShape.Points[0].X, 2) + Math.Pow(ziplShape.Points[1].Y - ziplShape.Points[0].Y, 2));
                          element = circle;
                      }
                      break;
                  // Points 0 and 2 are opposite corners of the bounding box. Half of each signed
                  // extent is a radius, and the centre is point 0 plus those halves, e.g. (10,10)
                  // and (30,50) give centre (20,30), RadiusX 10 and RadiusY 20.
                  case ZiplShape.ZiplShapeType.Ellipse:
                      if (ziplShape.Points.Length > 2)
                      {
                          EllipseGraphics ellipseGraphics = new EllipseGraphics();
                          double width = (ziplShape.Points[2].X - ziplShape.Points[0].X) / 2;
                          double height = (ziplShape.Points[2].Y - ziplShape.Points[0].Y) / 2;
                          ellipseGraphics.CenterX = ziplShape.Points[0].X + width;
                          ellipseGraphics.CenterY = ziplShape.Points[0].Y + height;
                          ellipseGraphics.RadiusX = width;
                          ellipseGraphics.RadiusY = height;
                          element = ellipseGraphics;
                      }
                      break;
                  // Endpoints come from points 0 and 1. The larger of the horizontal and vertical
                  // extents sets both the bar length and the orientation, e.g. (0,0) to (100,20)
                  // gives length 100 and Horizontal. Equal extents give Vertical, because the test
                  // is strictly greater.
                  case ZiplShape.ZiplShapeType.Scalebar:
                      if (ziplShape.Points.Length > 1)
                      {
                          ScaleBarGraphics scale = new ScaleBarGraphics();
                          scale.X1 = ziplShape.Points[0].X;
                          scale.Y1 = ziplShape.Points[0].Y;
                          scale.X2 = ziplShape.Points[1].X;
                          scale.Y2 = ziplShape.Points[1].Y;

                          double xLen = Math.Abs(ziplShape.Points[1].X - ziplShape.Points[0].X);
                          double yLen = Math.Abs(ziplShape.Points[1].Y - ziplShape.Points[0].Y);
                          scale.ComputeScaleBarLength(Math.Max(xLen, yLen));
                          
                          scale.Orientation = (xLen > yLen) ? Orientation.Horizontal : Orientation.Vertical;

                          element = scale;
                      }
                      break;
                  // Takes every point as given, with no subtype or point-count check; measurement
                  // display is left at the class default.
                  case ZiplShape.ZiplShapeType.Caliper:
                      element = new CaliperGraphics()
                      {
                          Points = new ObservablePointCollection(ziplShape.Points)
                      };
                      break;
                  // Only the MeasCaliper2 subtype yields an element, and any other subtype drops
                  // the shape. Unlike the next three cases, measurement display is not turned on
                  // here.
                  case ZiplShape.ZiplShapeType.Caliper2:
                      if (ziplShape.ShapeSubType == ZiplShape.ZiplShapeType.MeasCaliper2)
                      {
                          element = new DistanceGraphics()
                          {
                              Points = new ObservablePointCollection(ziplShape.Points)
                          };
                      }
                      break;
                  // Caliper3, Calipers and Calipers2 share one pattern: the matching Meas subtype
                  // is required, the whole point array is passed on, and measurement is always
                  // shown.
                  case ZiplShape.ZiplShapeType.Caliper3:
                      if (ziplShape.ShapeSubType == ZiplShape.ZiplShapeType.MeasCaliper3)
                      {
                          element = new LengthGraphics()
                          {
                              Points = new ObservablePointCollection(ziplShape.Points)
                          };
                          element.IsMeasurementVisible = true;
                      }
                      break;
                  case ZiplShape.ZiplShapeType.Calipers:
                      if (ziplShape.ShapeSubType == ZiplShape.ZiplShapeType.MeasCalipers)
                      {
                          element = new MultiCalipersGraphics()
                          {
                              Points = new ObservablePointCollection(ziplShape.Points)
                          };
                          element.IsMeasurementVisible = true;
                      }
                      break;
                  case ZiplShape.ZiplShapeType.Calipers2:
                      if (ziplShape.ShapeSubType == ZiplShape.ZiplShapeType.MeasCalipers2)
                      {
                          element = new MultiDistanceGraphics()
                          {
                              Points = new ObservablePointCollection(ziplShape.Points)
                          };
                          element.IsMeasurementVisible = true;
                      }
                      break;
                  // Needs four or more points. Points 0 and 1 form the base line and points 2 and
                  // 3 the normal line of a local coordinate system, and points from index 4 on
                  // become the element's events. Either Meas subtype is accepted for either of the
                  // two shape types.
                  case ZiplShape.ZiplShapeType.Caliper4:
                  case ZiplShape.ZiplShapeType.Calipers4:
                      if (ziplShape.Points.Length > 3)
                      {
                          if (ziplShape.ShapeSubType == ZiplShape.ZiplShapeType.MeasCalipers4
                          ||
                          ziplShape.ShapeSubType == ZiplShape.ZiplShapeType.MeasCaliper4)
                          {
                              PointsRelativeGraphics dynamicPoints = new PointsRelativeGraphics();

                              LineGraphics baseLine1 = new LineGraphics();
                              LineGraphics normalLine = new LineGraphics();
                              baseLine1.X1 = ziplShape.Points[0].X;
                              baseLine1.Y1 = ziplShape.Points[0].Y;
                              baseLine1.X2 = ziplShape.Points[1].X;
                              baseLine1.Y2 = ziplShape.Points[1].Y;
                              normalLine.X1 = ziplShape.Points[2].X;
                              normalLine.Y1 = ziplShape.Points[2].Y;
                              normalLine.X2 = ziplShape.Points[3].X;
                              normalLine.Y2 = ziplShape.Points[3].Y;

                              CoordinateSystemGraphics coordLine = new CoordinateSystemGraphics();
                              coordLine.BaseLine1 = baseLine1;
                              coordLine.NormalLine = normalLine;
                              coordLine.RaisePropertyChanged("Geometry");

                              dynamicPoints.LocalCoordinateSystem = coordLine;

                              EventsGraphics events = new EventsGraphics();
                              // Starts at index 4 because the first four points went into the
                              // coordinate-system lines; with exactly four points the events
                              // collection stays empty.
                              for (int i = 4; i < ziplShape.Points.Length; ++i)
                              {
                                  events.Points.Add(ziplShape.Points[i]);
                              }
                              dynamicPoints.Points = events;


                              element = dynamicPoints;
                              element.IsMeasurementVisible = true;
                          }
                      }
                      break;
                  // Needs one point and a subtype of either MeasPoint or Point. Both subtypes show
                  // the measurement, so a plain Point subtype is also marked as measured.
                  case ZiplShape.ZiplShapeType.Point:
                      if (ziplShape.Points.Length > 0)
                      {
                          if (ziplShape.ShapeSubType == ZiplShape.ZiplShapeType.MeasPoint
                          || ziplShape.ShapeSubType == ZiplShape.ZiplShapeType.Point)
                          {
                              element = new MarkerGraphics()
                              {
                                  X = ziplShape.Points[0].X,
                                  Y = ziplShape.Points[0].Y
                              };
                              element.IsMeasurementVisible = true;
                          }
                      }
                      break;
                  // Only the MeasPoints subtype converts; the whole point array becomes an
                  // EventsGraphics with measurement shown.
                  case ZiplShape.ZiplShapeType.Points:
                      if (ziplShape.ShapeSubType == ZiplShape.ZiplShapeType.MeasPoints)
                      {
                          element = new EventsGraphics()
                          {
                              Points = new ObservablePointCollection(ziplShape.Points)
                          };
                          element.IsMeasurementVisible = true;
                      }
                      break;
               }


               // Styling shared by every element type runs only for shapes that converted. Colours
               // go through GetColorFromUInt32, DrawStyle is cast straight to LineDrawStyle, and
               // the fill and marker codes are mapped through ZiplGraphicsMapper.
               if (element != null)
               {
                  element.Name = ziplShape.Name;
                  element.Stroke = new SolidColorBrush(GetColorFromUInt32(ziplShape.DrawColor));
                  element.StrokeThickness = ziplShape.DrawWidth;
                  element.LineDrawStyle = (LineDrawStyle)ziplShape.DrawStyle;
                  element.FillStyle = ZiplGraphicsMapper.FillStyleFromZiplFillStyle((ZiplGraphicsMapper.ZiplFillStyle)ziplShape.FillStyle);
                  element.Fill = new SolidColorBrush(GetColorFromUInt32(ziplShape.FillColor));
                  element.FontFamily = new FontFamily(ziplShape.FontName);
                  element.FontSize = ziplShape.FontSize;
                  // A weight of zero or less falls back to Normal; a positive value is read as an
                  // OpenType weight, which WPF accepts from 1 to 999, e.g. 700 gives Bold.
                  element.FontWeight = (ziplShape.FontWeight > 0) ? FontWeight.FromOpenTypeWeight(ziplShape.FontWeight) : FontWeights.Normal;
                  element.FontStyle = FontStyles.Normal;
                  if (ziplShape.FontItalic > 0)
                  {
                      element.FontStyle = FontStyles.Italic;
                  }
                  // MarkerLocation picks the ends that get a marker: 1 the start, 2 the end and 3
                  // both. Any other value leaves both ending styles at their defaults, and the
                  // same MarkerType is used at each end.
                  if (ziplShape.MarkerLocation == 1 || ziplShape.MarkerLocation == 3)
                  {
                      element.LineBeginStyle = ZiplGraphicsMapper.LineEndingsStyleFromZiplMarkerType((ZiplGraphicsMapper.ZiplMarkerType)ziplShape.MarkerType);
                  }
                  if (ziplShape.MarkerLocation == 2 || ziplShape.MarkerLocation == 3)
                  {
                      element.LineEndStyle = ZiplGraphicsMapper.LineEndingsStyleFromZiplMarkerType((ZiplGraphicsMapper.ZiplMarkerType)ziplShape.MarkerType);
                  }
                  // Only an exact value of 1 sets strikethrough or underline, while for italics
                  // above any positive value counts.
                  element.IsFontStrikethrough = (ziplShape.FontStrikeout == 1) ? true : false;
                  element.IsFontUnderline = (ziplShape.FontUnderline == 1) ? true : false;
                  element.Foreground = new SolidColorBrush(GetColorFromUInt32(ziplShape.TextColor));
                  // A positive SourceTagId links the element to a metadata source. The id is
                  // turned into a key, and if the metadata pool has an item with a value for that
                  // key, the value's string replaces the key. If the id maps to no key, DataSource
                  // gets that null or empty result, and DataSourceText always gets the shape's
                  // Text.
                  if (ziplShape.SourceTagId > 0)
                  {
                      string key = ZviTagKeys.Instance.KeyFromId(ziplShape.SourceTagId);
                      if (!string.IsNullOrEmpty(key))
                      {
                          MetadataListItem item = MetadataPathPool.GetMetadataListItemWithDisplayValue(key);
                          if (item != null)
                          {
                              if (item.Value != null)
                              {
                                  key = item.Value.ToString();
                              }
                          }
                      }
                      element.DataSource = key;
                      element.DataSourceText = ziplShape.Text;
                  }
                  layer.Elements.Add(element);
               }
            }

            // Layers whose shapes all failed to convert are left out, so the result can hold fewer
            // layers than the input and later layers move up in position.
            if (layer.Elements.Count > 0)
            {
               layers.Add(layer);
            }

         }
      }
      #endregion Methods

      #region Methods (1) 

      // Internal Static Methods (1) 

      internal static Color GetColorFromUInt32(uint color)
      {
         // The low byte is red, the next green and the third blue, the byte order of a Win32
         // COLORREF; the top byte is ignored and FromRgb always gives full alpha. E.g. 0x00FF8000
         // gives R 0x00, G 0x80 and B 0xFF.
         return Color.FromRgb((byte)(color & 0xff), (byte)((color & 0xff00) >> 8), (byte)((color & 0xff0000) >> 16));
      }
      #endregion Methods

   }
}
