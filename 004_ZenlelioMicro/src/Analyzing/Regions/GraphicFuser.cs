/*
 * Fuses drawn shapes into one WPF geometry and back: GetGeometry turns each element's point list
 * into an even-odd polygon path, Add unions it into the running geometry and Subtract excludes it,
 * and GetGraphicElementCollection converts the resulting figures back into closed PolygonGraphics.
 * Every Add or Subtract replaces the running geometry with the result of Geometry.Combine, so
 * elements fold in the order given, and a Subtract on an empty start has nothing to remove from.
 * The constructor taking an element seeds the geometry with it; the other starts empty.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using Zenlelio.Micro;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Regions
{
  public class GraphicFuser
  {
    Geometry pathGeometry;
    CombinedGeometry combinedGeometry;
    Geometry pathGeometryClipRect;
    GraphicElementCollection graphicElementCollection;
    GraphicElement lastGraphicElement;
    /// <summary>
    /// Number of elements fed in through the constructor, Add or Subtract; it grows on subtractions
    /// as well as unions.
    /// </summary>
    int count;

    public GraphicFuser(Rect clipRect)
    {
      graphicElementCollection = new GraphicElementCollection();
      pathGeometry = Geometry.Empty;
      combinedGeometry = new CombinedGeometry();
      pathGeometryClipRect = new RectangleGeometry(clipRect);
      count = 0;
    }

    /// <summary>
    /// Seeds the running geometry with ge's polygon, so the first Add unions with it.
    /// </summary>
    public GraphicFuser(GraphicElement ge, Rect clipRect)
    {
      graphicElementCollection = new GraphicElementCollection();
      pathGeometry = GetGeometry(ge);
      combinedGeometry = new CombinedGeometry();
      pathGeometryClipRect = new RectangleGeometry(clipRect);
      lastGraphicElement = ge;
      count = 1;
    }

    /// <summary>
    /// Walks every figure of the running geometry and turns the points of its first segment into a
    /// PolygonGraphics; a figure with no segments, an empty polyline, or a first segment that isn't
    /// a PolyLineSegment yields nothing. The same collection instance is cleared and returned on
    /// each call, so earlier results are overwritten.
    /// </summary>
    public GraphicElementCollection GetGraphicElementCollection()
    {
      graphicElementCollection.Clear();
      // The as-cast yields a PathGeometry when Geometry.Combine has run (Add or Subtract) or
      // GetGeometry was given an element with points; otherwise the collection comes back empty.
      PathGeometry pathGeometry1 = pathGeometry as PathGeometry;
      var pathFigureCollection1 = pathGeometry1?.Figures;
      if (pathFigureCollection1 == null || pathFigureCollection1.Count < 1)
        return graphicElementCollection;
      foreach (PathFigure pathFigure in pathFigureCollection1)
      {
        PathSegmentCollection psc1 = pathFigure.Segments;
        if (psc1.Count < 1)
          continue;

        var ps = psc1[0];
        PolyLineSegment pls = ps as PolyLineSegment;
        if (pls != null)
        {
          var pc = pls.Points;
          int pcCount = pc.Count;
          if (pcCount <= 0)
            continue;
          ObservablePointCollection opc = new ObservablePointCollection();
          foreach (var p in pc)
          {
            opc.Add(new System.Windows.Point() { X = p.X, Y = p.Y });
          }
          // Closes the outline: if the last point differs from the first, the first is appended,
          // so a square given as 4 distinct points comes out with 5.
          if (!((pc[0].X == pc[pcCount - 1].X) && (pc[0].Y == pc[pcCount - 1].Y)))
            opc.Add(pc[0]);
          PolygonGraphics pg = new PolygonGraphics();
          pg.Points = opc;
          graphicElementCollection.Add(pg);
        }
      }
      return graphicElementCollection; 
    }

    /// <summary>
    /// Unions ge's polygon into the running geometry and sets even-odd fill on the result, matching
    /// the rule GetGeometry uses for each element.
    /// </summary>
    public void Add(GraphicElement ge)
    {
      Geometry geometry = GetGeometry(ge);
      PathGeometry pg = Geometry.Combine(pathGeometry, geometry, GeometryCombineMode.Union, null);
      pg.FillRule = FillRule.EvenOdd;
      pathGeometry = pg;
      PathGeometry pathGeometry1 = geometry as PathGeometry;
      var pathFigureCollection1 = pathGeometry1?.Figures;
      var pathFigure = pathFigureCollection1?[0];
      lastGraphicElement = ge;
      count ++;
    }

    /// <summary>
    /// Removes ge's area from the running geometry with Exclude mode; the element still counts
    /// toward count and becomes lastGraphicElement.
    /// </summary>
    public void Subtract(GraphicElement ge)
    {
      Geometry geometry = GetGeometry(ge);
      PathGeometry pg = Geometry.Combine(pathGeometry, geometry, GeometryCombineMode.Exclude, null);
      pg.FillRule = FillRule.EvenOdd;
      pathGeometry = pg;
      lastGraphicElement = ge;
      count ++;
    }

    /// <summary>
    /// Exercises region merging and fusing with fixed circles: four circles of radius 30000 at the
    /// corners of a 25000..75000 square, plus a small one at the origin, become regions and are
    /// merged; then four circles of radius 3000 spaced 5000 apart, which overlap since 5000 &lt;
    /// 6000, are fused and compared with a chained CombinedGeometry and its flattened path.
    /// </summary>
    public void Test()
    {
      int ri = 30000;
      int xi1 = 25000;
      int yi1 = 25000;
      int xi2 = 75000;
      int yi2 = 75000;

      GraphicElementCollection gec = new GraphicElementCollection();
      CircleGraphics cg1 = new CircleGraphics();
      cg1.SetCircle(xi1, yi1, ri);
      CircleGraphics cg2 = new CircleGraphics();
      cg2.SetCircle(xi2, yi1, ri);
      CircleGraphics cg3 = new CircleGraphics();
      cg3.SetCircle(xi1, yi2, ri);
      CircleGraphics cg4 = new CircleGraphics();
      cg4.SetCircle(xi2, yi2, ri);
      CircleGraphics cg5 = new CircleGraphics();
      cg5.SetCircle(0, 0, 1000);
      gec.Add(cg1);
      gec.Add(cg2);
      gec.Add(cg3);
      gec.Add(cg4);
      gec.Add(cg5);
      Regions2d rs = new Regions2d();
      foreach (var g in gec)
      {
        Region2d r = new Region2d();
        Regions2dOperations.InitializeRegionFromGraphics(r, g);
        rs.Add(r);
      }
      Regions2dOperations.Merger.MergeHarpSortBased(rs);

      cg1 = new CircleGraphics();
      cg1.SetCircle(2500, 2500, 3000);
      cg2 = new CircleGraphics();
      cg2.SetCircle(7500, 2500, 3000);
      cg3 = new CircleGraphics();
      cg3.SetCircle(7500, 7500, 3000);
      cg4 = new CircleGraphics();
      cg4.SetCircle(2500, 7500, 3000);
      Rect rect1 = new Rect(0, 0, 10000, 10000);
      GraphicFuser gp1 = new GraphicFuser(rect1);
      gp1.Add(cg1);
      gp1.Add(cg2);
      gp1.Add(cg3);
      gp1.Add(cg4);
      GraphicElementCollection gec2 = gp1.GetGraphicElementCollection();

      Geometry geometry1 = GetGeometry(cg1);
      Geometry geometry2 = GetGeometry(cg2);
      Geometry geometry3 = GetGeometry(cg3);
      Geometry geometry4 = GetGeometry(cg4);
      GeometryGroup geometryGroup1 = new GeometryGroup();
      geometryGroup1.Children.Add(geometry1);
      geometryGroup1.Children.Add(geometry2);
      geometryGroup1.Children.Add(geometry3);
      geometryGroup1.Children.Add(geometry4);
      CombinedGeometry combinedGeometry1 = new CombinedGeometry(GeometryCombineMode.Union, geometry1, geometry2, null);
      combinedGeometry1 = new CombinedGeometry(GeometryCombineMode.Union, combinedGeometry1, geometry3, null);
      combinedGeometry1 = new CombinedGeometry(GeometryCombineMode.Union, combinedGeometry1, geometry4, null);

      // The two ellipses are centred 400000 apart with radius 30000, so they don't touch and their
      // union is expected to hold two separate figures.
      EllipseGeometry eg1 = new EllipseGeometry(new Point(ri - 200000, ri), ri, ri);
      EllipseGeometry eg2 = new EllipseGeometry(new Point(ri + 200000, ri), ri, ri);
      PathGeometry pg1 = Geometry.Combine(eg1, eg2, GeometryCombineMode.Union, null);
      Rect rect = pg1.GetRenderBounds(new Pen());
      var pathFigureCollection1 = pg1.Figures;
      int count1 = pathFigureCollection1.Count;

      PathGeometry pg2 = combinedGeometry1.GetFlattenedPathGeometry();
      var pathFigureCollection2 = pg2.Figures;
      int count2 = pathFigureCollection2.Count;
    }

    /// <summary>
    /// Builds an even-odd PathGeometry from the element's points: one figure starting at the first
    /// point, with a polyline through all points, so the start point appears twice. Returns
    /// Geometry.Empty when the element has no point array. The figure isn't marked closed, but
    /// filling treats it as closed.
    /// </summary>
    Geometry GetGeometry(GraphicElement ge)
    {
      var points = ge.GetPoints();
      if (points == null)
        return Geometry.Empty;
      var pf1 = new PathFigure();
      pf1.StartPoint = new System.Windows.Point(points[0].X, points[0].Y);
      PolyLineSegment pls1 = new PolyLineSegment();
      PointCollection pc1 = new PointCollection(points);
      pls1.Points = pc1;
      pf1.Segments.Add(pls1);
      return new PathGeometry() { FillRule = FillRule.EvenOdd, Figures = { pf1 } };
    }
  }
}
