/*
 * Shape features of one segmented object are computed here from its Region's pixel bounds, outline
 * polygon and inner coordinates, each exposed as a Feature-tagged method. Methods ending in 1
 * return pixels. Unsuffixed methods multiply by ScaleX or ScaleY into geometric units. P versions
 * work on polygon vertices, and W versions add ImageOffsetW. Costly results such as the polygon
 * bounding box, the least-squares circle and the Feret values are cached in fields. Each Update
 * method recomputes its fields only while its SaveBits flag is marked invalid, then sets the flag
 * valid, so getters call their Update method before reading a field.
 */
using System;
using System.Linq;
using System.Windows;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Analyzing.Regions;
using Point = System.Windows.Point;
using FeatureGroup = Zenlelio.Micro.Graphics.FeatureGroup;
using TileNeighborCodes = CyriTix.Primitives.TileNeighborCodes;

namespace Zenlelio.Micro.Analyzing.Measurement
{
  public partial class Measure2dGeometric : Measure2dBase
  {
    /// <summary>
    /// Stores the value in externalParentID; SetID below does the same for externalID. Both are
    /// internal, so only code in this assembly can assign them.
    /// </summary>
    internal void SetParentID(int value) { externalParentID = value; }
    internal void SetID(int value) { externalID = value; }

    #region bounding rectangle

    //
    // some features for the bounding rectangle of an object

    // old convention: bounding rectangle is defined by 4 pixel centres
    // of its corners; bounding width and height then defined region width and height
    // new convention: actual pixel rectangle area, top-left corner of rectangle
    // is also position of top left pixel in region mask. Bounding width and height
    // include all pixels, therefore these are one pixel more as the old convention
    // resulted in.

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Position, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
    public double BoundRight()
    {
       // Converts the pixel right edge to geometric units with ScaleX alone; no offset is added
       // here, unlike BoundRightW.
       return ScaleX * BoundRight1();
    }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Position, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
    public double BoundRightW()
    {
       // The offset is added after scaling, so ImageOffsetW.X has to be in the same geometric
       // units as BoundRight.
       return BoundRight() + ImageOffsetW.X;
    }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Polygon, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
    public double BoundRightP()
    {
      // Same scaling as BoundRight, but applied to the polygon-based edge BoundRightP1.
      return ScaleX * BoundRightP1();
    }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Position1, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
    public int BoundBottom1()
    {
      // Under the pixel-rectangle convention the bottom is one row past the last object row. With
      // BoundTop 10 and BoundHeight 5 the object covers rows 10 to 14, and this returns 15 plus
      // ImageOffset1Int.Y.
      return Region.BoundTop + Region.BoundHeight + ImageOffset1Int.Y;
    }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Position1, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
    public int BoundBottomW1()
    {
       // BoundBottom1 already contains ImageOffset1Int.Y, so both integer offsets end up in this
       // result.
       return BoundBottom1() + ImageOffsetW1Int.Y;
    }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Polygon, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
    public double BoundBottomP1()
    {
      // Polygon top plus polygon height; BoundHeightP1 refreshes the cached polygon rectangle
      // first if it is stale.
      return BoundTopP1() + BoundHeightP1();
    }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Position, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
    public double BoundBottom()
    {
       // Vertical values use ScaleY and horizontal ones use ScaleX, so the two directions may have
       // different pixel sizes.
       return ScaleY * BoundBottom1();
    }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Position, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
    public double BoundBottomW()
    {
       // As with BoundRightW, the world offset is added in geometric units after scaling.
       return BoundBottom() + ImageOffsetW.Y;
    }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Polygon, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
    public double BoundBottomP()
    {
      return ScaleY * BoundBottomP1();
    }
   
    #region Bounding width (and height) 

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric1, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayHorizontalRange", true)]
    public int BoundWidth1()
    {
      // Counts pixel columns of the mask, so under the new convention a one-pixel object has width
      // 1.
      return Region.BoundWidth;
    }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Polygon, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayHorizontalRange", true)]
    public double BoundWidthP1()
    {
      // Must run first, because boundWidth is only assigned inside UpdateBoundingRectangleP.
      UpdateBoundingRectangleP();
      return boundWidth;
    }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayHorizontalRange", true)]
    public double BoundWidth()
    {
      // This counts pixel columns, while BoundWidthP uses the vertex span max minus min, so the
      // two need not agree.
      return ScaleX * Region.BoundWidth;
    }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Polygon, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayHorizontalRange", true)]
    public double BoundWidthP()
    {
      return ScaleX * BoundWidthP1();
    }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric1, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayVerticalRange", true)]
    public int BoundHeight1()
    {
      return Region.BoundHeight;
    }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Polygon, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayVerticalRange", true)]
    public double BoundHeightP1()
    {
      // Shares the cache with the width: one scan of the polygon fills left, top, width and height
      // together.
      UpdateBoundingRectangleP();
      return boundHeight;
    }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayVerticalRange", true)]
    public double BoundHeight()
    {
      return ScaleY * Region.BoundHeight;
    }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Polygon, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayVerticalRange", true)]
    public double BoundHeightP()
    {
      return ScaleY * BoundHeightP1();
    }

    #endregion

    #region Diameter

    /// <summary>
    /// Diameter in pixel.
    /// </summary>
    /// <returns>
    /// Diameter expressed in pixel.
    /// </returns>
    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric1, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayCircle", true)]
    public double Diameter1()
    {
      // Diameter of the circle with the same area. From A = pi d^2 / 4 it follows that d =
      // sqrt(4A/pi), so an area of 100 pixels gives about 11.28.
      return Math.Sqrt(4.0 / Math.PI * Area1());
    }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric1, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayCircle", true)]
    public double DiameterF1()
    {
      // Same formula applied to AreaF1 instead of Area1, so the two diameters differ exactly as
      // those areas do.
      return Math.Sqrt(4.0 / Math.PI * AreaF1());
    }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayCircle", true)]
    public double Diameter()
    {
      // Uses the scaled Area, so the result is already in geometric units and needs no further
      // ScaleX or ScaleY.
      return Math.Sqrt(4.0 / Math.PI * Area());
    }

    /// <summary>
    /// Diameter in geom unit.
    /// </summary>
    /// <returns>
    /// The calculated diameter.
    /// </returns>
    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayCircle", true)]
    public double DiameterF()
    {
      return Math.Sqrt(4.0 / Math.PI * AreaF());
    }

    #endregion

    #region Radius result in GeomUnit and in Pixel
    /// <summary>
    /// The Radius to the diameter in the Measure2dGeometric object
    /// </summary>
    /// <returns>
    /// A double value containing the result.
    /// </returns>
    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric1, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayCircle", true)]
    public double Radius1()
    {
      // Half the equivalent diameter, so an area of 100 pixels gives about 5.64.
      return Diameter1() / 2;
    }

    /// <summary>
    /// The Radius to the diameter in the Measure2dGeometric object
    /// </summary>
    /// <returns>
    /// A double value containing the result.
    /// </returns>
    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayCircle", true)]
    public double Radius()
    {
      return Diameter() / 2;
    }
    #endregion

    #endregion

    #region Form, fibre length, distance

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayCircle", true)]
    public double FormCircle()
    {
      // The Crofton perimeter is the reference here, whereas Compactness uses the convex
      // perimeter.
      double perim = PerimeterCrofton();

      double formCircle;
      // A zero or negative perimeter yields 0 instead of a division by zero.
      if (perim <= 0)
        formCircle = 0.0;
      else
      {
        // 4 pi A / P^2 is 1 for a perfect circle and smaller for other shapes. A 10 by 10 square
        // gives 4 pi 100 / 1600, about 0.785.
        formCircle = 4d * Math.PI * Area() / (perim * perim);
      }
      // Caps the ratio at 1, so together with the zero branch the result always lies between 0 and
      // 1, whatever the perimeter estimate returns.
      if (formCircle > 1) formCircle = 1.0;

      return formCircle;
    }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric1, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayOpenBezier", true)]
    public double FibreLength1()
    {
      // Models the object as a rectangle with the same perimeter s and area A. Length plus width
      // is then s/2 and length times width is A, and the larger root is 0.25 (s + sqrt(s^2 -
      // 16A)).
      double s = Perimeter1();
      // For a 10 by 2 rectangle s is 24 and A is 20, so x = 576 - 320 = 256 and the result is 0.25
      // (24 + 16) = 10, the long side.
      double x = (s * s - 16 * Area1());
      // x is negative when the object is more compact than a square of the same perimeter, for
      // example a circle. No real rectangle fits then, and s/2 is returned instead.
      if (x < 0)
        return s / 2;
      else
        return 0.25 * (s + Math.Sqrt(x));
    }

    /// <returns>
    /// The calculated fibre length.
    /// </returns>
    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayOpenBezier", true)]
    public double FibreLength()
    {
      // Same rectangle model as FibreLength1, applied to the scaled Perimeter and Area.
      double s = Perimeter();
      double x = (s * s - 16 * Area());
      if (x < 0)
        return s / 2;
      else
        return 0.25 * (s + Math.Sqrt(x));
    }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric, true)]
    public double FeretRatio()
    {
      // Returns 0 instead of dividing by zero when the largest Feret diameter is 0.
      if (FeretMax() == 0)
        return 0;
      return FeretMin() / FeretMax();
    }

    /// <returns>
    /// A double value containing the result.
    /// </returns>
    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayCircle", true)]
    public double Roundness()
    {
      double feretmax = FeretMax();
      // Compares the area with that of a circle whose diameter is the largest Feret diameter. A
      // circle gives 1; a 10 by 10 square, with diagonal 14.14, gives 400 / (pi 200), about 0.637.
      return feretmax <= 0 ? 0.0 : (4 * Area() / (Math.PI * feretmax * feretmax));
    }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Polygon, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayCircle", true)]
    public double RoundnessP()
    {
      double feretmaxP = FeretMaxP();
      // Both the area and the Feret maximum come from the P methods, so the polygon units match
      // each other.
      return feretmaxP <= 0 ? 0.0 : (4 * AreaP() / (Math.PI * feretmaxP * feretmaxP));
    }

    /// <returns>
    /// A double value containing the result.
    /// </returns>
    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayCircle", true)]
    public double Circularity()
    {
      // Square root of Roundness; the zero guard there keeps the argument non-negative as long as
      // the area is non-negative.
      return Math.Sqrt(Roundness());
    }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Polygon, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayCircle", true)]
    public double CircularityP()
    {
      return Math.Sqrt(RoundnessP());
    }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric, true)]
    public double Compactness()
    {
      // Same 4 pi A / P^2 form as FormCircle, but with the convex perimeter in place of the
      // Crofton perimeter and without the cap at 1.
      double convexPerim = PerimeterConvex();
      convexPerim *= convexPerim;    // perim  -> perim^2
      // A zero convex perimeter, even after squaring, returns 0 instead of dividing.
      return convexPerim == 0 ? 0.0 : 4 * Math.PI * Area() / convexPerim;
    }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric, true)]
    public double Convexity()
    {
      double perimcrofton = PerimeterCrofton();
      // A zero Crofton perimeter returns 0 before the convex perimeter is computed at all.
      if (perimcrofton == 0)
        return 0;

      // Now: perimcrofton> 0

      double perimconvex = PerimeterConvex();      // > 0
      // Squares the perimeter ratio. Equal perimeters give 1, and a Crofton perimeter 20 percent
      // longer than the convex one gives (1/1.2)^2, about 0.69.
      double ratio = perimconvex / perimcrofton;
      return ratio * ratio;
    }

    /// <returns>
    /// Result.
    /// </returns>
    [Feature(FeatureGroup.Measure, FeatureHierarchy.Position1, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
    public int DistanceBorder1()
    {
      // Smallest gap to any of the four image borders. Left and top distances are the bound
      // positions themselves, and right and bottom come from the image size; with 3, 40, 12 and 7
      // the result is 3.
      int dist = Math.Min(BoundLeft1(), BoundTop1());
      dist = Math.Min(dist, DistanceRight1());
      dist = Math.Min(dist, DistanceBottom1());
      return dist;
    }

    /// <returns>
    /// Result.
    /// </returns>
    [Feature(FeatureGroup.Measure, FeatureHierarchy.Position, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
    public double DistanceBorder()
    {
      // The minimum is taken after scaling because ScaleX and ScaleY can differ, so the nearest
      // border in pixels need not be the nearest in units.
      double dist = Math.Min(BoundLeft(), BoundTop());
      dist = Math.Min(dist, DistanceRight());
      dist = Math.Min(dist, DistanceBottom());
      return dist;
    }

    /// <returns>
    /// Result.
    /// </returns>
    [Feature(FeatureGroup.Measure, FeatureHierarchy.Position1, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
    public int DistanceLeft1()
    {
      return BoundLeft1();
    }

    /// <returns>
    /// Result.
    /// </returns>
    [Feature(FeatureGroup.Measure, FeatureHierarchy.Position, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
    public double DistanceLeft()
    {
      return BoundLeft();
    }

    /// <returns>
    /// Result.
    /// </returns>
    [Feature(FeatureGroup.Measure, FeatureHierarchy.Position1, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
    public int DistanceTop1()
    {
      return BoundTop1();
    }

    /// <returns>
    /// Result.
    /// </returns>
    [Feature(FeatureGroup.Measure, FeatureHierarchy.Position, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
    public double DistanceTop()
    {
      return BoundTop();
    }

    /// <returns>
    /// Result.
    /// </returns>
    [Feature(FeatureGroup.Measure, FeatureHierarchy.Position1, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
    public int DistanceRight1()
    {
      // Image width minus right bound: in a 512-pixel-wide image with BoundRight1 of 500 this
      // gives 12.
      return ImageSizeX1() - BoundRight1();
    }

    /// <returns>
    /// Result.
    /// </returns>
    [Feature(FeatureGroup.Measure, FeatureHierarchy.Position, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
    public double DistanceRight()
    {
      // Both terms are already in geometric units, so the subtraction happens after scaling.
      return ImageSizeX() - BoundRight();
    }

    /// <returns>
    /// Result.
    /// </returns>
    [Feature(FeatureGroup.Measure, FeatureHierarchy.Position1, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
    public int DistanceBottom1()
    {
      // In a 480-row image with BoundBottom1 of 470 this gives 10.
      return ImageSizeY1() - BoundBottom1();
    }

    /// <returns>
    /// Result.
    /// </returns>
    [Feature(FeatureGroup.Measure, FeatureHierarchy.Position, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
    public double DistanceBottom()
    {
      return ImageSizeY() - BoundBottom();
    }

    /// <returns>
    /// Result.
    /// </returns>
    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric, MeasureUnitType.Pixel, true)]
    public Point[] GetPolygon()
    {
       // Delegates to the Region; UpdateBoundingRectangleP reads the same polygon through
       // Region.GetPolygon.
       return Region.GetPolygon();
    }

    /// <returns>
    /// System.Windows.Point[] containing the result.
    /// </returns>
    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric, MeasureUnitType.Pixel, true)]
    public Point[] GetBoundingPolygon()
    {
       // Delegates straight to the Region with no caching on this side.
       return Region.GetBoundingPolygon();
    }

    /// <returns>
    /// System.Windows.Point[] containing the result.
    /// </returns>
    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric, MeasureUnitType.Pixel, true)]
    public Point[] GetOuterBoundingPolygon()
    {
       return Region.GetOuterBoundingPolygon();
    }
    
    /// <param name="code">
    /// A value containing the code.
    /// </param>
    /// <returns>
    /// The calculated distance border1.
    /// </returns>
    internal int GetDistanceBorder1(TileNeighborCodes code)
    {
      // Starting at int.MaxValue means that a code with none of the four direction bits set
      // returns int.MaxValue rather than a real distance.
      int dist = int.MaxValue;
      // Only sides flagged in code are considered: for E plus S the result is the smaller of the
      // right and bottom gaps, and the left and top gaps are ignored. The plain assignment here
      // equals a minimum, because dist still holds int.MaxValue at this point.
      if ((code & TileNeighborCodes.E) != 0)  // east: right border
        dist = DistanceRight1();
      if ((code & TileNeighborCodes.N) != 0)  // north: top border
        dist = Math.Min(dist, BoundTop1());
      if ((code & TileNeighborCodes.W) != 0)  // west: left border
        dist = Math.Min(dist, BoundLeft1());
      if ((code & TileNeighborCodes.S) != 0)  // south: bottom border
        dist = Math.Min(dist, DistanceBottom1());

      return dist;
    }

    private void UpdateBoundingRectangleP()
    {
      // The polygon is scanned only while the cached rectangle is marked invalid; later calls
      // reuse boundLeft, boundTop, boundWidth and boundHeight.
      if (IsValueUnvalid(SaveBits.BoundingRectangleP))
      {
        Point[] coords = Region.GetPolygon();
        int npoints = coords.Length;

        // An empty polygon returns without writing the fields or the valid flag, so the fields
        // keep their previous values and the next call scans again.
        if (npoints < 1)
          return;

        double minx, miny, maxx, maxy;
        // Seeding min and max with the first vertex avoids sentinel values and lets the loop start
        // at index 1.
        minx = maxx = coords[0].X;
        miny = maxy = coords[0].Y;
        for (int i = 1; i < npoints; ++i)
        {
          double cx = coords[i].X;
          double cy = coords[i].Y;
          if (miny > cy)
            miny = cy;
          if (maxy < cy)
            maxy = cy;
          if (minx > cx)
            minx = cx;
          if (maxx < cx)
            maxx = cx;
        }
        boundLeft = minx;
        boundTop = miny;
        // Width and height are plain vertex spans with no extra pixel added, so vertices at x 2
        // and 7 give width 5.
        boundWidth = (maxx - minx);
        boundHeight = (maxy - miny);
        // The flag is set only after all four fields have been written.
        SetValueValid(SaveBits.BoundingRectangleP);
      }
    }

    #endregion

    #region circle_approx() and Feret diameters

    #region Geometric calculations

    /// <param name="npoints">
    /// A value containing the number of points.
    /// </param>
    /// <param name="xc">
    /// A double value containing the center x coordinate of the circle.
    /// </param>
    /// <param name="yc">
    /// Gets the vertical component of the center.
    /// </param>
    /// <param name="radius">
    /// The radius of the calculated circle.
    /// </param>
    /// <summary>
    /// Given a set of points, circle_approx calculates the best (least squared error) approximation
    /// by a circle (i.e. center and radius).
    /// </summary>
    public static void CircleApprox( Point32[] coords, int npoints, out double xc, out double yc, out double radius)
    {
      // Degenerate inputs are handled before the fit; with no points the centre and radius are all
      // zero.
      if (npoints < 1)
      {
        xc = yc = radius = 0;
        return;
      }
      // With one point the centre sits on that point and the radius is 0.
      if (npoints < 2)
      {
        xc = coords[0].X;
        yc = coords[0].Y;
        radius = 0;
        return;
      }
      double dx, dy;
      // With two points the centre is the first point and the radius is the full distance to the
      // second, not half of it: (0,0) and (3,4) give centre (0,0) and radius 5.
      if (npoints < 3)
      {
        xc = coords[0].X;
        yc = coords[0].Y;
        dx = coords[1].X - coords[0].X;
        dy = coords[1].Y - coords[0].Y;
        radius = Math.Sqrt(dx * dx + dy * dy);
        return;
      }

      #region http://lib.csdn.net/article/computervision/33546

      // Given a set of points, CircleApprox calculates the best (least squared
      // error) approximation by a circle (i.e. center and radius).

      double sumx = 0, sumy = 0, sumx2 = 0, sumxy = 0, sumy2 = 0;
      // Power sums up to third order are all the fit needs, so each point is read once.
      double sumx3 = 0, sumx2y = 0, sumxy2 = 0, sumy3 = 0;
      long i;
      // Only the first npoints entries are read, so npoints must not exceed coords.Length.
      for (i = 0; i < npoints; i++)
      {
        double x = coords[i].X; double y = coords[i].Y;
        sumx += x;
        sumy += y;
        sumx2 += x * x;
        sumxy += x * y;
        sumy2 += y * y;
        sumx3 += x * x * x;
        sumx2y += x * x * y;
        sumxy2 += x * y * y;
        sumy3 += y * y * y;
      }
      // c1 to c4 and g1, g2 form the 2 by 2 linear system c1 x0 + c2 y0 = g1 and c3 x0 + c4 y0 =
      // g2 for the centre. c3 equals c2 because the matrix is symmetric.
      double c1 = 2 * (sumx * sumx - npoints * sumx2);
      double c2 = 2 * (sumx * sumy - npoints * sumxy);
      double c3 = c2;
      double c4 = 2 * (sumy * sumy - npoints * sumy2);
      double g1 = sumx2 * sumx - npoints * sumx3
          + sumx * sumy2 - npoints * sumxy2;
      double g2 = sumx2 * sumy - npoints * sumx2y
          + sumy * sumy2 - npoints * sumy3;

      // d is the determinant, and it is 0 for collinear points. (0,0), (1,0), (2,0) make c2 and c4
      // exactly zero, and the method then returns all zeros instead of dividing.
      double d = c1 * c4 - c3 * c2;
      if (d == 0)
      {
        xc = yc = radius = 0;
        return;
      }

      // Solves the system for the centre by Cramer's rule.
      double x0 = (g1 * c4 - g2 * c2) / d;
      double y0 = (c1 * g2 - c3 * g1) / d;
      // The radius is the root mean square distance from the centre, expanded as sum x^2 - 2 x0
      // sum x + n x0^2 plus the same terms in y, divided by n. For (1,0), (0,1), (-1,0), (0,-1)
      // the centre is (0,0) and the radius sqrt(4/4) = 1.
      radius = Math.Sqrt((sumx2 - 2 * sumx * x0 + npoints * x0 * x0
          + sumy2 - 2 * sumy * y0 + npoints * y0 * y0) / npoints);
      xc = x0;
      yc = y0;

      #endregion
    }
    /// <param name="coords">
    /// A Point[] value.
    /// </param>
    /// <summary>
    /// Given a set of points, circle_approx calculates the best (least squared error) approximation
    /// by a circle (i.e. center and radius).
    /// </summary>
    public static void CircleApprox(System.Windows.Point[] coords, out double xc, out double yc, out double radius)
    {
      // Here the point count is always the full array length, not a count supplied by the caller.
      long npoints = coords.Length;
      if (npoints < 1)
      {
        xc = yc = radius = 0;
        return;
      }
      if (npoints < 2)
      {
        xc = coords[0].X;
        yc = coords[0].Y;
        radius = 0;
        return;
      }
      double dx, dy;
      // The two-point case behaves as in the Point32 overload: the radius is the full distance
      // between the points.
      if (npoints < 3)
      {
        xc = coords[0].X;
        yc = coords[0].Y;
        dx = coords[1].X - coords[0].X;
        dy = coords[1].Y - coords[0].Y;
        radius = Math.Sqrt(dx * dx + dy * dy);
        return;
      }

      #region http://lib.csdn.net/article/computervision/33546

      // Given a set of points, CircleApprox calculates the best (least squared
      // error) approximation by a circle (i.e. center and radius).

      double sumx = 0, sumy = 0, sumx2 = 0, sumxy = 0, sumy2 = 0;
      double sumx3 = 0, sumx2y = 0, sumxy2 = 0, sumy3 = 0;
      long i;
      for (i = 0; i < npoints; i++)
      {
        double x = coords[i].X; double y = coords[i].Y;
        sumx += x;
        sumy += y;
        sumx2 += x * x;
        sumxy += x * y;
        sumy2 += y * y;
        sumx3 += x * x * x;
        sumx2y += x * x * y;
        sumxy2 += x * y * y;
        sumy3 += y * y * y;
      }
      // Same equations as the Point32 overload; a change to either fit has to be copied to the
      // other for the two to keep agreeing.
      double c1 = 2 * (sumx * sumx - npoints * sumx2);
      double c2 = 2 * (sumx * sumy - npoints * sumxy);
      double c3 = c2;
      double c4 = 2 * (sumy * sumy - npoints * sumy2);
      double g1 = sumx2 * sumx - npoints * sumx3
          + sumx * sumy2 - npoints * sumxy2;
      double g2 = sumx2 * sumy - npoints * sumx2y
          + sumy * sumy2 - npoints * sumy3;

      double d = c1 * c4 - c3 * c2;
      if (d == 0)
      {
        xc = yc = radius = 0;
        return;
      }

      double x0 = (g1 * c4 - g2 * c2) / d;
      double y0 = (c1 * g2 - c3 * g1) / d;
      radius = Math.Sqrt((sumx2 - 2 * sumx * x0 + npoints * x0 * x0
          + sumy2 - 2 * sumy * y0 + npoints * y0 * y0) / npoints);
      xc = x0;
      yc = y0;

      #endregion
    }

    #endregion

    private void UpdateCircleApprox()
    {
      if (IsValueUnvalid(SaveBits.CircleApprox))
      {
        Point32[] coords = Region.GetInnerCoordinates();
        // Passing Length - 1 leaves the last inner coordinate out of the fit. An empty array gives
        // -1, which the npoints < 1 branch turns into a zero centre and radius.
        CircleApprox(coords, coords.Length - 1, out circleCenterX, out circleCenterY, out circleRadius);
        SetValueValid(SaveBits.CircleApprox);
      }
    }

    #region least square circle fit

    public int FeretCount
    {
      get { return feretCount; }
      set
      {
        // Assigning the current count does nothing, so cached Feret values survive. A new count
        // invalidates the Feret cache group and resets the tables before the field changes.
        if (feretCount != value)
        {
          ClearValuesReady(SaveBits.FeretGroup);
          ResetFeretTables();
          feretCount = value;
        }
      }
    }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric, MeasureUnitType.GeomUnit, true)]
    public double FeretMin()
    { UpdateFeretMinMax(); return feretMin; }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric, MeasureUnitType.Pixel, true)]
    public double FeretMin1()
    { UpdateFeretMinMax1(); return feretMin1; }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Polygon, MeasureUnitType.GeomUnit, true)]
    public double FeretMinP()
    { UpdateFeretMinMaxP(); return feretMinP; }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric, MeasureUnitType.GeomUnit, true)]
    public double FeretMax()
    { UpdateFeretMinMax(); return feretMax; }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric, MeasureUnitType.Pixel, true)]
    public double FeretMax1()
    { UpdateFeretMinMax1(); return feretMax1; }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Polygon, MeasureUnitType.GeomUnit, true)]
    public double FeretMaxP()
    { UpdateFeretMinMaxP(); return feretMaxP; }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric, MeasureUnitType.Angle, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayAngle", true)]
    public double FeretMinAngle()
    { UpdateFeretMinMax(); return feretMinAngle; }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric, MeasureUnitType.Angle, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayAngle", true)]
    public double FeretMinAngle1()
    { UpdateFeretMinMax1(); return feretMinAngle1; }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Polygon, MeasureUnitType.Angle, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayAngle", true)]
    public double FeretMinAngleP()
    { UpdateFeretMinMaxP(); return feretMinAngleP; }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric, MeasureUnitType.Angle, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayAngle", true)]
    public double FeretMaxAngle()
    { UpdateFeretMinMax(); return feretMaxAngle; }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric, MeasureUnitType.Angle, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayAngle", true)]
    public double FeretMaxAngle1()
    { UpdateFeretMinMax1(); return feretMaxAngle1; }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Polygon, MeasureUnitType.Angle, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayAngle", true)]
    public double FeretMaxAngleP()
    { UpdateFeretMinMaxP(); return feretMaxAngleP; }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric, MeasureUnitType.GeomUnit, true)]
    public double FeretMinV()
    { UpdateFeretMinMax(); return feretMinV; }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric, MeasureUnitType.Pixel, true)]
    public double FeretMinV1()
    { UpdateFeretMinMax1(); return feretMinV1; }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Polygon, MeasureUnitType.GeomUnit, true)]
    public double FeretMinVP()
    { UpdateFeretMinMaxP(); return feretMinVP; }

    #endregion

    #endregion

    /// <returns>
    /// Result.
    /// </returns>
    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric, MeasureUnitType.GeomUnit2, true)]
    public double AreaConvex()
    { UpdateAreaConvex(); return areaconvex; }

    /// <summary>
    /// Convex area in pixels goes through its own Update method and field, separate from AreaConvex
    /// in geometric units.
    /// </summary>
    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric, MeasureUnitType.Pixel2, true)]
    public double AreaConvex1()
    { UpdateAreaConvex1(); return areaconvex1; }

    /// <summary>
    /// Compactness and Convexity both read this convex perimeter.
    /// </summary>
    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric, MeasureUnitType.GeomUnit, true)]
    public double PerimeterConvex()
    { UpdatePerimConvex(); return perimconvex; }
    #region Coords members

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Position1, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayCross", true)]
    public double CenterLscX1()
    {
      // One fit fills circleCenterX, circleCenterY and circleRadius together, so the centre and
      // diameter getters share it.
      UpdateCircleApprox();
      return circleCenterX;
    }

    [Feature(FeatureGroup.Measure, FeatureHierarchy.Position1, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayCross", true)]
    public double CenterLscY1()
    {
      UpdateCircleApprox();
      return circleCenterY;
    }

    /// <returns>
    /// Result.
    /// </returns>
    [Feature(FeatureGroup.Measure, FeatureHierarchy.Geometric1, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayCircle", true)]
    public double DiameterLsc1()
    {
      UpdateCircleApprox();
      // Doubles the fitted radius; like the centre it stays in pixels, matching the Pixel unit on
      // the attribute.
      return 2 * circleRadius;
    }

    #endregion
  }
}
