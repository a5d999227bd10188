/*
 * Derives shape measurements of a region from its boundary, held as a packed chain of unit crack
 * steps, or from polygon and inner-pixel coordinates. Sine and cosine tables drive projections of
 * the boundary onto evenly spaced directions over a half turn. The smallest and largest projection
 * for each direction give the feret widths, the oriented rectangle, the convex perimeter and the
 * convex area. Results are cached: each Update method works only while its SaveBits flag is
 * invalid, and it first updates what it depends on, in the order tables, rectangles, ferets, then
 * derived values. Separate routines build a monotone-chain convex hull and elliptic Fourier
 * descriptors with their normalizations.
 */
using System;
using System.Linq;
using Zenlelio.Micro.Analyzing.Regions;
using System.Windows;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Measurement
{
  /// <summary>
  /// Measurements
  /// </summary>
  public partial class Measure2dGeometric : Measure2dBase
  {
    #region Feret

    /// <summary>
    /// Convex Perimeter
    /// </summary>
    [FeatureAttribute( FeatureGroup.Feret, FeatureHierarchy.Geometric, MeasureUnitType.Pixel, true )]
    public double PerimeterConvex1()
    {
      // Refreshes the value through the unscaled-table chain (ferets1, rectangles1, FeretTable1)
      // before reading the field. The first call does the work, and later calls read the cache
      // until the flag is invalidated.
      UpdatePerimConvex1();
      return perimconvex1;
    }

    /// <summary>
    /// Line coordinates of maximum feret.
    /// </summary>
    public Point[] GetFeretMax()
    {
      // Builds a segment as long as the maximum feret, parallel to it and centred on Center1.
      // Corners 0 and 1 of the oriented rectangle span it along the maximum-feret direction, so
      // their edge already has the right length and direction and only needs moving.
      Point[] orientedRectangle1 = GetOrientedRectangle1();
      Point rec1 = orientedRectangle1[0];
      Point rec2 = orientedRectangle1[1];

      Point p10 = PointOperations.Middle(rec1, rec2);

      Point c1 = Center1();

      // This offset moves the edge midpoint onto the centre, and adding it to both corners
      // translates the edge without turning it.
      Point diff1 = PointOperations.Difference(c1, p10);

      Point p20 = PointOperations.Sum(rec1, diff1);
      Point p21 = PointOperations.Sum(rec2, diff1);
      return new[] { p20, p21 };
    }

    /// <summary>
    /// Line coordinates of minimum feret.
    /// </summary>
    public Point[] GetFeretMin()
    {
      // Same construction as GetFeretMax, but with the edge from corner 1 to corner 2. That edge
      // runs across the maximum-feret direction, so the segment is as long as the rectangle's
      // width there.
      Point[] orientedRectangle1 = GetOrientedRectangle1();
      Point rec2 = orientedRectangle1[1];
      Point rec3 = orientedRectangle1[2];

      Point p11 = PointOperations.Middle(rec2, rec3);

      Point c1 = Center1();

      Point diff2 = PointOperations.Difference(c1, p11);

      Point p30 = PointOperations.Sum(rec2, diff2);
      Point p31 = PointOperations.Sum(rec3, diff2);
      return new[] { p30, p31 };
    }

    /// <summary>
    /// Returns an oriented rectangle enclosing the region, aligned to the maximum feret.
    /// The rectangle is given by (p[0],p[1]), (p[1],p[2]), (p[2],p[3]), (p[3],p[0]); p[4] equals p[0].
    /// The values are given in pixel.
    /// </summary>
    [FeatureAttribute( FeatureGroup.Feret, FeatureHierarchy.Geometric, MeasureUnitType.Pixel, true )]
    public Point[] GetOrientedRectangle1()
    {
      // The rectangle reads rectangles1 and FeretTable1, so UpdateFeretMinMax1 must run first: it
      // fills both through the cache chain and sets feretMaxIndex1. Extents are relative to the
      // region start, which is added back here.
      UpdateFeretMinMax1();
      int startX = GetRegionStartX();
      int startY = GetRegionStartY();
      var box = new Point[5];
      OrientedRectangle( box, rectangles1, FeretCount, feretMaxIndex1, FeretTable1, startX, startY );
      return box;
    }

    /// <summary>
    /// Returns the Octangle of the region.
    /// </summary>
    /// <remarks>
    /// An octangle is a polygon with up to 8 vertices passing by the pixel corners of the region.
    /// The values are given in pixel.
    /// </remarks>
    [FeatureAttribute( FeatureGroup.Feret, FeatureHierarchy.Geometric, MeasureUnitType.Pixel, true )]
    public Point[] GetOctangle()
    {
      // One slot per vertex plus a ninth that repeats the first, closing the outline.
      var bound = new Point[1 + 4 + 4];
      Octangle( bound, Region.GetCracksPacked(), Region.CrackCount, GetRegionStartX(), GetRegionStartY() );
      return bound;
    }

    /// <summary>
    /// Turns the extents of one direction pair back into image coordinates. For direction index i,
    /// rects holds the minimum projection at rects[i] and the maximum at rects[feretCount + i];
    /// table holds sines from index 0 and cosines from index feretCount. The corners are (min,
    /// max), (max, max), (max, min), (min, min) in (max-direction, perpendicular) extents. They are
    /// rotated back by the inverse of u = x·cos − y·sin, v = x·sin + y·cos and shifted by the start
    /// point.
    /// </summary>
    private static void OrientedRectangle( Point[] dminmaxbox, double[] rects, int feretCount, int iangledmax, double[] table, double startX, double startY )
    {
      int sintable = 0;
      int costable = feretCount;
      // The perpendicular lies half the table further round, wrapped into range: with feretCount
      // 180 and iangledmax 120, iangledmin is 30.
      int iangledmin = iangledmax + ( feretCount >> 1 );
      if ( iangledmin >= feretCount )
      {
        iangledmin -= feretCount;
      }

      double dmax_min = rects[iangledmax];
      double dmax_max = rects[feretCount + iangledmax];
      double dmin_min, dmin_max;
      // Without a wrap the perpendicular is the max angle plus 90 degrees. Its projection x·(−sin)
      // − y·cos is the negative of the v used for the box, so min and max swap and change sign.
      // After a wrap it is the max angle minus 90 degrees, whose projection already equals v.
      if ( iangledmin >= feretCount >> 1 )
      {
        dmin_min = -rects[feretCount + iangledmin];
        dmin_max = -rects[iangledmin];
      }
      else
      {
        dmin_min = rects[iangledmin];
        dmin_max = rects[feretCount + iangledmin];
      }
      // Only the maximum-feret angle's sine and cosine are needed, since the perpendicular axis is
      // expressed through the same pair.
      double cosdmax = table[costable + iangledmax];
      double sindmax = table[sintable + iangledmax];

      double cosmaxmin = cosdmax * dmax_min;
      double sinmaxmin = sindmax * dmax_min;
      double cosminmin = cosdmax * dmin_min;
      double sinminmin = sindmax * dmin_min;
      double cosmaxmax = cosdmax * dmax_max;
      double sinmaxmax = sindmax * dmax_max;
      double cosminmax = cosdmax * dmin_max;
      double sinminmax = sindmax * dmin_max;

      // Element 4 repeats element 0, so the five points form a closed outline.
      dminmaxbox[4].X = dminmaxbox[0].X = cosmaxmin + sinminmax + startX;
      dminmaxbox[4].Y = dminmaxbox[0].Y = -sinmaxmin + cosminmax + startY;
      dminmaxbox[1].X = cosmaxmax + sinminmax + startX;
      dminmaxbox[1].Y = -sinmaxmax + cosminmax + startY;
      dminmaxbox[2].X = cosmaxmax + sinminmin + startX;
      dminmaxbox[2].Y = -sinmaxmax + cosminmin + startY;
      dminmaxbox[3].X = cosmaxmin + sinminmin + startX;
      dminmaxbox[3].Y = -sinmaxmin + cosminmin + startY;
    }

    /// <summary>
    /// Computes the convex area from the extents alone. Read in order, rects gives the minimum
    /// projections over the half turn, then the maximum projections, forming a run of values round
    /// the full circle. Each term pairs a value with its predecessor, and the sum is halved and
    /// divided by the angular step.
    /// </summary>
    private static void AreaConvex( out double areac, double[] rects, int feretCount )
    {
      double fourpisquare = Math.PI / feretCount;
      double plus_one = 1.0 + fourpisquare;
      double minus_one = fourpisquare - 1.0;

      int firstcycle = 0;
      // The first minimum's predecessor is the last maximum. At this seam, and at the one between
      // the halves, the predecessor enters with reversed sign, because a minimum projection is the
      // negated maximum of the opposite direction.
      double dmin = rects[firstcycle++];
      double dmax = rects[2 * feretCount - 1];
      double prodiff = ( plus_one * dmin + dmax ) * ( minus_one * dmin - dmax );
      dmax = dmin;

      // Inner terms of the minimum half, where neighbours share sign.
      for ( int i = 1; i < feretCount; i++ )
      {
        dmin = rects[firstcycle++];
        prodiff += ( plus_one * dmin - dmax ) * ( minus_one * dmin + dmax );
        dmax = dmin;
      }

      // Second seam: the first maximum is paired with the last minimum, again with the
      // predecessor's sign reversed.
      dmin = rects[firstcycle++];
      prodiff += ( plus_one * dmin + dmax ) * ( minus_one * dmin - dmax );
      dmax = dmin;

      for ( int i = 1; i < feretCount; i++ )
      {
        dmin = rects[firstcycle++];
        prodiff += ( plus_one * dmin - dmax ) * ( minus_one * dmin + dmax );
        dmax = dmin;
      }

      // fourpisquare holds the angular step pi / feretCount; for example, feretCount 180 makes it
      // pi/180.
      areac = 0.5 * prodiff / fourpisquare;
    }

    /// <summary>
    /// Convex perimeter as pi times the mean feret width: a disc of diameter 10 has every feret
    /// equal to 10 and gives 10·pi. An empty table yields 0 instead of dividing by zero.
    /// </summary>
    private static void PerimeterConvex( out double perimc, double[] ferets, int feretCount )
    {
      if ( feretCount == 0 )
      {
        perimc = 0;
        return;
      }

      double sumx = 0.0;

      for ( int i = 0; i < feretCount; i++ )
      {
        sumx += ferets[i];
      }

      // average, then multiply
      perimc = Math.PI * sumx / feretCount;
    }

    /// <summary>
    /// Walks the boundary once and records the extremes of x, y, u = x + y and v = x − y. The four
    /// axis lines and four diagonal lines bound the region, and adjacent pairs meet in the
    /// vertices. Neighbouring vertices coincide when a diagonal cuts no corner, hence up to eight
    /// distinct ones. Each ushort in cracks holds eight two-bit steps, lowest first.
    /// </summary>
    private static void Octangle( Point[] bound8, ushort[] cracks, int ncracks, int startX, int startY )
    {
      // A closed crack outline needs at least four steps (one pixel). Below that, or with no data,
      // all nine outputs are zeroed.
      if ( cracks == null || ncracks < 4 )
      {
        Array.Clear( bound8, 0, 8 + 1 );
        return;
      }

      int x = startX;
      int y = startY;
      // Every extreme starts at the start point, which lies on the boundary.
      int minx = x;
      int minv = x - y;
      int maxy = y;
      int maxu = x + y;
      int maxx = x;
      int maxv = x - y;
      int miny = y;
      int minu = x + y;

      // Splits the step count into full words and a tail. 19 steps give npackend1 2 and npackend2
      // 3, so words 0 and 1 are read whole and word 2 for three steps. 16 steps give 1 and 8, so
      // the last word is read whole rather than as a word of zero steps.
      int npackend1 = ncracks / 8;
      int npackend2 = ncracks % 8;
      if ( npackend2 == 0 )
      {
        npackend1--;
        npackend2 = 8;
      }

      for ( int i = 0; i <= npackend1; i++ )
      {
        ushort val = cracks[i];
        // k counts the steps left in the word, and val shifts two bits after each, so the next
        // code is always in the low bits.
        for ( int k = ( i < npackend1 ) ? 8 : npackend2; k != 0; k--, val >>= 2 )
        {
          // A step can only push some extremes outwards; a +x step, for instance, can only raise
          // maxx, maxu and maxv, so only those are checked. The three cases end with continue,
          // skipping the code below the switch.
          switch ( val & 3 )
          {
            case 0:
              x++;
              if ( maxx < x )
              {
                maxx = x;
              }
              if ( maxu < x + y )
              {
                maxu = x + y;
              }
              if ( maxv >= x - y )
              {
                continue;
              }
              maxv = x - y;
              continue;

            case 1:
              y--;
              if ( miny > y )
              {
                miny = y;
              }
              if ( minu > x + y )
              {
                minu = x + y;
              }
              if ( maxv >= x - y )
              {
                continue;
              }
              maxv = x - y;
              continue;

            case 2:
              x--;
              if ( minx > x )
              {
                minx = x;
              }
              if ( minu > x + y )
              {
                minu = x + y;
              }
              if ( minv <= x - y )
              {
                continue;
              }
              minv = x - y;
              continue;
          }
          // The +y step (code 3) is the only one that falls out of the switch to here.
          y++;

          if ( maxy < y )
          {
            maxy = y;
          }

          if ( maxu < x + y )
          {
            maxu = x + y;
          }
          if ( minv > x - y )
          {
            minv = x - y;
          }
        }
      }

      // Vertices run in order round the outline, and each lies on two adjacent bounding lines. For
      // example, vertex 0 lies on x = minx and x − y = minv, which gives y = minx − minv.
      bound8[0].X = minx;
      bound8[0].Y = minx - minv;

      bound8[1].X = maxy + minv;
      bound8[1].Y = maxy;

      bound8[2].X = maxu - maxy;
      bound8[2].Y = maxy;

      bound8[3].X = maxx;
      bound8[3].Y = maxu - maxx;

      bound8[4].X = maxx;
      bound8[4].Y = maxx - maxv;

      bound8[5].X = maxv + miny;
      bound8[5].Y = miny;

      bound8[6].X = minu - miny;
      bound8[6].Y = miny;

      bound8[7].X = minx;
      bound8[7].Y = minu - minx;

      bound8[8] = bound8[0];
    }


    /// <summary>
    /// Fills rects with the minimum and maximum projection of the crack outline for feretCount
    /// directions over a half turn, relative to the start point. Each pass yields two directions:
    /// idmax tracks x·cos − y·sin for angle i, and idmin tracks x·sin + y·cos, the negated
    /// projection for angle i plus 90 degrees. With no cracks, rects is left unchanged.
    /// </summary>
    private static void Rectangles( double[] rects, ushort[] cracks, int ncracks, int feretCount, double[] tab )
    {
      if ( cracks == null || ncracks < 1 )
      {
        return;
      }

      // rects is laid out in four quarters of feretCount2: minima below 90 degrees, minima above,
      // maxima below, maxima above. Thus rects[i] is the minimum and rects[feretCount + i] the
      // maximum for any index i.
      int feretCount2 = feretCount / 2;
      int dminofs = 0;
      int indextop = dminofs + feretCount2;
      int dmaxofs = indextop + feretCount2;
      int indexbtm = dmaxofs + feretCount2;
      // Offsets into tab: four blocks of feretCount for x (sin, cos, doubled sin, doubled cos),
      // then the same four for y, as InitFeret lays them out.
      int sintableX = 0;
      int costableX = sintableX + feretCount;
      int sin2tableX = costableX + feretCount;
      int cos2tableX = sin2tableX + feretCount;
      int sintableY = cos2tableX + feretCount;
      int costableY = sintableY + feretCount;
      int sin2tableY = costableY + feretCount;
      int cos2tableY = sin2tableY + feretCount;

      // Same split into full words and tail as in Octangle, but the steps are read in pairs below.
      int npackend1 = ncracks / 8;
      int npackend2 = ncracks % 8;
      if ( npackend2 == 0 )
      {
        npackend1--;
        npackend2 = 8;
      }

      for ( int i = 0; i < feretCount2; i++ )
      {
        double cosX = tab[costableX++];
        double cosY = tab[costableY++];
        double sinX = tab[sintableX++];
        double sinY = tab[sintableY++];
        double cos2X = tab[cos2tableX++];
        double cos2Y = tab[cos2tableY++];
        double sin2X = tab[sin2tableX++];
        double sin2Y = tab[sin2tableY++];

        // The start point projects to 0 on both axes, so all extremes start at 0 and include it.
        double dmin = 0, dmatbtm0 = 0, dmax = 0, dmattop1 = 0, idmax = 0, idmin = 0;
        int k = 0;

        for ( int j = 0; j <= npackend1; j++ )
        {
          ushort val = cracks[k++];
          // Steps are read two at a time as four-bit codes, four pairs per word; the last word
          // gives npackend2 / 2 pairs.
          for ( int i1 = ( j < npackend1 ) ? 4 : npackend2 / 2; i1 != 0; i1--, val >>= 4 )
          {
            // The low two bits are the first step and the high two the second, with 0 = +x, 1 =
            // −y, 2 = −x, 3 = +y; code 0, for instance, is two +x steps and adds the doubled
            // cosine at once. Codes 2, 7, 8 and 13 pair a step with its reverse, leave both sums
            // unchanged and have no case.
            switch ( val & 15 )
            {
              case 0:
                idmax += cos2X;
                if ( idmax > dmax )
                {
                  dmax = idmax;
                }
                idmin += sin2X;
                if ( idmin > dmattop1 )
                {
                  dmattop1 = idmin;
                }
                break;

              case 1:
                idmax += ( sinY + cosX );
                if ( idmax > dmax )
                {
                  dmax = idmax;
                }
                idmin += ( sinX - cosY );
                if ( idmin > dmattop1 )
                {
                  dmattop1 = idmin;
                }
                break;

              // In mixed pairs the projection may go down and then up (here +y, then +x). The
              // intermediate point is therefore checked against the minimum before the second step
              // is checked against the maximum.
              case 3:
                idmax -= sinY;
                if ( idmax < dmin )
                {
                  dmin = idmax;
                }
                idmax += cosX;
                if ( idmax > dmax )
                {
                  dmax = idmax;
                }
                idmin += ( cosY + sinX );
                if ( idmin > dmattop1 )
                {
                  dmattop1 = idmin;
                }
                break;

              case 4:
                idmax += ( cosX + sinY );
                if ( idmax > dmax )
                {
                  dmax = idmax;
                }
                idmin += sinX;
                if ( idmin > dmattop1 )
                {
                  dmattop1 = idmin;
                }
                idmin -= cosY;
                if ( idmin < dmatbtm0 )
                {
                  dmatbtm0 = idmin;
                }
                break;

              case 5:
                idmax += sin2Y;
                if ( idmax > dmax )
                {
                  dmax = idmax;
                }
                idmin -= cos2Y;
                if ( idmin < dmatbtm0 )
                {
                  dmatbtm0 = idmin;
                }
                break;

              case 6:
                idmax += ( sinY - cosX );
                if ( idmax > dmax )
                {
                  dmax = idmax;
                }
                idmin -= ( sinX + cosY );
                if ( idmin < dmatbtm0 )
                {
                  dmatbtm0 = idmin;
                }
                break;

              case 9:
                idmax += sinY;
                if ( idmax > dmax )
                {
                  dmax = idmax;
                }
                idmax -= cosX;
                if ( idmax < dmin )
                {
                  dmin = idmax;
                }
                idmin -= ( cosY + sinX );
                if ( idmin < dmatbtm0 )
                {
                  dmatbtm0 = idmin;
                }
                break;

              case 10:
                idmax -= cos2X;
                if ( idmax < dmin )
                {
                  dmin = idmax;
                }
                idmin -= sin2X;
                if ( idmin < dmatbtm0 )
                {
                  dmatbtm0 = idmin;
                }
                break;

              case 11:
                idmax -= ( sinY + cosX );
                if ( idmax < dmin )
                {
                  dmin = idmax;
                }
                idmin -= ( sinX - cosY );
                if ( idmin < dmatbtm0 )
                {
                  dmatbtm0 = idmin;
                }
                break;

              case 12:
                idmax -= ( sinY - cosX );
                if ( idmax < dmin )
                {
                  dmin = idmax;
                }
                idmin += ( sinX + cosY );
                if ( idmin > dmattop1 )
                {
                  dmattop1 = idmin;
                }
                break;

              case 14:
                idmax -= ( cosX + sinY );
                if ( idmax < dmin )
                {
                  dmin = idmax;
                }
                idmin -= sinX;
                if ( idmin < dmatbtm0 )
                {
                  dmatbtm0 = idmin;
                }
                idmin += cosY;
                if ( idmin > dmattop1 )
                {
                  dmattop1 = idmin;
                }
                break;

              case 15:
                idmax -= sin2Y;
                if ( idmax < dmin )
                {
                  dmin = idmax;
                }
                idmin += cos2Y;
                if ( idmin > dmattop1 )
                {
                  dmattop1 = idmin;
                }
                break;
            }
          }
        }

        // The negated extremes of idmin are stored as the minimum and maximum of the angle 90
        // degrees further on.
        rects[dminofs++] = dmin;
        rects[dmaxofs++] = dmax;
        rects[indextop++] = -dmattop1;
        rects[indexbtm++] = -dmatbtm0;
      }
    }

    /// <summary>
    /// Polygon variant of Rectangles: it projects every vertex relative to the first, scanning all
    /// points for each direction pair, and gives the same rects layout. Fewer than three points
    /// leave rects unchanged.
    /// </summary>
    private static void Rectangles( double[] rects, Point32[] poly, int npoly, int feretCount, double[] tab )
    {
      if ( poly == null || npoly <= 2 )
      {
        return;
      }

      int x = poly[0].X;
      int y = poly[0].Y;

      int feretCount2 = feretCount / 2;
      int dminofs = 0;
      int indextop = dminofs + feretCount2;
      int dmaxofs = indextop + feretCount2;
      int indexbtm = dmaxofs + feretCount2;
      Point32[] pt = poly;
      // Extremes start at the opposite ends of the double range, so the first vertex sets them.
      double dmin = double.MaxValue;
      double dmax = double.MinValue;
      double indtop = double.MaxValue;
      double indbtm = double.MinValue;

      // Angle 0 needs no table, because its projections are dx and dy themselves.
      for ( int i = 0; i < npoly; i++ )
      {
        int dx = pt[i].X - x;
        int dy = pt[i].Y - y;
        if ( dx < dmin )
        {
          dmin = dx;
        }
        if ( dx > dmax )
        {
          dmax = dx;
        }
        if ( dy < indtop )
        {
          indtop = dy;
        }
        if ( dy > indbtm )
        {
          indbtm = dy;
        }
      }

      // rects[feretCount2] gets angle 90 degrees. Its projection is −dy, so its minimum is −indbtm
      // and its maximum −indtop.
      rects[dminofs++] = dmin;
      rects[dmaxofs++] = dmax;
      rects[indextop++] = -indbtm;
      rects[indexbtm++] = -indtop;

      // The table offsets skip index 0, since angle 0 is already done. sinbtm and cosbtm point
      // into the y-scaled block starting at 4 * feretCount.
      int sintable = 0 + 1;
      int costable = sintable + feretCount;
      int sinbtm = 4 * feretCount + 1;
      int cosbtm = sinbtm + feretCount;

      for ( int i = 1; i < feretCount2; i++ )
      {
        double ddmax1 = tab[costable++];
        double ddmin1 = tab[cosbtm++];
        double sindmax1 = tab[sintable++];
        double sindmin1 = tab[sinbtm++];
        dmin = double.MaxValue;
        dmax = double.MinValue;
        indtop = double.MaxValue;
        indbtm = double.MinValue;
        for ( int j = 0; j < npoly; j++ )
        {
          int dx = pt[j].X - x;
          int dy = pt[j].Y - y;
          // Same projections as the crack version: x·cosX − y·sinY for angle i, and x·sinX +
          // y·cosY, whose negation belongs to angle i plus 90 degrees.
          double rdx = ddmax1 * dx - sindmin1 * dy;
          double rdy = sindmax1 * dx + ddmin1 * dy;

          if ( rdx < dmin )
          {
            dmin = rdx;
          }
          if ( rdx > dmax )
          {
            dmax = rdx;
          }
          if ( rdy < indtop )
          {
            indtop = rdy;
          }
          if ( rdy > indbtm )
          {
            indbtm = rdy;
          }
        }

        rects[dminofs++] = dmin;
        rects[dmaxofs++] = dmax;
        rects[indextop++] = -indbtm;
        rects[indexbtm++] = -indtop;
      }
    }

    /// <summary>
    /// The width for each direction is its maximum minus its minimum projection; ferets needs
    /// feretCount entries.
    /// </summary>
    private static void Ferets( double[] ferets, double[] rects, int feretCount )
    {
      for ( int i = 0; i < feretCount; i++ )
      {
        ferets[i] = rects[i + feretCount] - rects[i];
      }
    }

    /// <summary>
    /// Finds the indices of the smallest and largest width in one pass; on ties the first index
    /// wins. Note the out order: maximum first.
    /// </summary>
    private static void FeretMaxMinIndex( out int feretMaxIndex, out int feretMinIndex, double[] ferets, int feretCount )
    {
      double[] f = ferets;
      double fmin, fmax;

      int fminindex = 0;
      int fmaxindex = 0;

      int p = 0;
      // Both extremes start from element 0, so feretCount must be at least 1.
      fmin = fmax = f[p++];

      for ( int i = 1; i < feretCount; i++ )
      {
        double x = f[p++];

        if ( x < fmin )
        {
          fmin = x;
          fminindex = i;
        }
        else if ( x > fmax )
        {
          fmax = x;
          fmaxindex = i;
        }
      }
      feretMinIndex = fminindex;
      feretMaxIndex = fmaxindex;
    }

    /// <summary>
    /// Converts indices to degrees as index × 180 / feretCount, so index 45 of 180 gives 45
    /// degrees. feret90 is the width perpendicular to the maximum feret.
    /// </summary>
    private static void FeretPhi( out double feretMin, out double feretMax, out double feretMinAngle
      , out double feretMaxAngle, out int feretMinIndex, out int feretMaxIndex, out double feret90
      , double[] ferets, int feretCount )
    {
      int fminindex;
      int fmaxindex;

      FeretMaxMinIndex( out fmaxindex, out fminindex, ferets, feretCount );
      double fmin = ferets[fminindex];
      double fmax = ferets[fmaxindex];
      feretMin = fmin;
      feretMax = fmax;
      feretMinAngle = fminindex * 180.0 / feretCount;
      feretMaxAngle = fmaxindex * 180.0 / feretCount;
      feretMinIndex = fminindex;
      feretMaxIndex = fmaxindex;
      // The perpendicular index is half the table further round, wrapped: with feretCount 180 and
      // fmaxindex 100, i90 is 10.
      int i90 = fmaxindex + ( feretCount >> 1 );
      if ( i90 >= feretCount )
      {
        i90 -= feretCount;
      }
      feret90 = ferets[i90];
    }

    /// <summary>
    /// Fills table1 with unscaled values, and table with the same values scaled by scaleX in its
    /// first half and by scaleY in its second. Each half holds four blocks of feretCount: sin, cos,
    /// 2·sin and 2·cos at angles i·pi/feretCount. With feretCount 4 the angles are 0, 45, 90 and
    /// 135 degrees, with sin 0, 0.707, 1, 0.707 and cos 1, 0.707, 0, −0.707.
    /// </summary>
    private static void InitFeret( double[] table1, double[] table, int feretCount, double scaleX, double scaleY )
    {
      int feretCount2 = feretCount / 2;

      int sin_table1 = 0;
      int cos_table1 = feretCount;
      double phi = 0.0;
      // A quarter turn divided by feretCount2, which is pi / feretCount for even counts.
      double dphi = Math.PI * 0.5 / feretCount2;

      for ( int i = 0; i <= feretCount2; i++ )
      {
        table1[sin_table1++] = Math.Sin( phi );
        table1[cos_table1++] = Math.Cos( phi );
        phi += dphi;
      }

      // Angles from 90 to 180 degrees are mirrored using sin(pi − phi) = sin phi and cos(pi − phi)
      // = −cos phi. Reading starts at the entry just below 90 degrees.
      int sin_table2 = sin_table1 - 2;
      int cos_table2 = cos_table1 - 2;

      for ( int i = 1; i < feretCount2; i++ )
      {
        table1[sin_table1++] = table1[sin_table2--];
        table1[cos_table1++] = -table1[cos_table2--];
      }

      // The doubled values serve the crack walk, which reads two equal steps at once.
      int src = 0;
      int dst = 2 * feretCount;
      for ( int i = 0; i < 2 * feretCount; i++ )
      {
        table1[dst++] = 2.0 * table1[src++];
      }

      // Copies the unscaled first half into the second, so table1 has the same x/y layout as table
      // and Rectangles can take either.
      dst = 4 * feretCount;
      for ( int i = 0; i < 4 * feretCount; i++ )
      {
        table1[dst++] = table1[i];
      }

      int tableX = 0;
      int tableY = 4 * feretCount;
      for ( int i = 0; i < 4 * feretCount; i++ )
      {
        table[tableX++] = scaleX * table1[i];
        table[tableY++] = scaleY * table1[i];
      }
    }

    #endregion

    #region Update methods

    /// <summary>
    /// All Update methods share this pattern: work only while the flag is invalid, bring
    /// dependencies up to date first, then mark the value valid. AreaConvex uses the scaled
    /// rectangles and AreaConvex1 the unscaled ones.
    /// </summary>
    private void UpdateAreaConvex()
    {
      if ( IsValueUnvalid( SaveBits.AreaConvex ) )
      {
        UpdateRectangles();
        AreaConvex( out areaconvex, rectangles, FeretCount );
        SetValueValid( SaveBits.AreaConvex );
      }
    }

    private void UpdateAreaConvex1()
    {
      if ( IsValueUnvalid( SaveBits.AreaConvex1 ) )
      {
        UpdateRectangles1();
        AreaConvex( out areaconvex1, rectangles1, FeretCount );
        SetValueValid( SaveBits.AreaConvex1 );
      }
    }

    private void UpdatePerimConvex()
    {
      if ( IsValueUnvalid( SaveBits.PerimConvex ) )
      {
        UpdateFerets();
        PerimeterConvex( out perimconvex, ferets, FeretCount );
        SetValueValid( SaveBits.PerimConvex );
      }
    }

    private void UpdatePerimConvex1()
    {
      if ( IsValueUnvalid( SaveBits.PerimConvex1 ) )
      {
        UpdateFerets1();
        PerimeterConvex( out perimconvex1, ferets1, FeretCount );
        SetValueValid( SaveBits.PerimConvex1 );
      }
    }

    /// <summary>
    /// feretMinV receives the width perpendicular to the maximum feret.
    /// </summary>
    private void UpdateFeretMinMax()
    {
      if ( IsValueUnvalid( SaveBits.FeretMinMax ) )
      {
        UpdateFerets();
        FeretPhi( out feretMin, out feretMax, out feretMinAngle, out feretMaxAngle, out feretMinIndex, out feretMaxIndex, out feretMinV, ferets, FeretCount );
        SetValueValid( SaveBits.FeretMinMax );
      }
    }

    private void UpdateFeretMinMax1()
    {
      if ( IsValueUnvalid( SaveBits.FeretMinMax1 ) )
      {
        UpdateFerets1();
        FeretPhi( out feretMin1, out feretMax1, out feretMinAngle1, out feretMaxAngle1, out feretMinIndex1, out feretMaxIndex1, out feretMinV1, ferets1, FeretCount );
        SetValueValid( SaveBits.FeretMinMax1 );
      }
    }

    private void UpdateFeretMinMaxP()
    {
      if ( IsValueUnvalid( SaveBits.FeretMinMaxP ) )
      {
        UpdateFeretsP();
        FeretPhi( out feretMinP, out feretMaxP, out feretMinAngleP, out feretMaxAngleP, out feretMinIndexP, out feretMaxIndexP, out feretMinVP, feretsP, FeretCount );
        SetValueValid( SaveBits.FeretMinMaxP );
      }
    }

    /// <summary>
    /// The tables are built once, and while FeretTable1 is non-null later calls return at once.
    /// FeretTable is kept if it already exists.
    /// </summary>
    private void UpdateFeretTable()
    {
      if ( FeretTable1 != null )
      {
        // valid
        return;
      }

      FeretTable1 = new double[8 * FeretCountMax];
      if ( FeretTable == null )
      {
        FeretTable = new double[8 * FeretCountMax];
      }

      InitFeret( FeretTable1, FeretTable, FeretCount, ScaleX, ScaleY );
    }

    /// <summary>
    /// The buffer is sized from FeretCountMax, allocated on first use, and then reused.
    /// </summary>
    private void UpdateRectangles()
    {
      if ( IsValueUnvalid( SaveBits.Rectangles ) )
      {
        if ( rectangles == null )
        {
          rectangles = new double[2 * 2 * FeretCountMax];
        }

        UpdateFeretTable();

        Rectangles( rectangles, Region.GetCracksPacked(), Region.CrackCount, FeretCount, FeretTable );

        SetValueValid( SaveBits.Rectangles );
      }
    }

    private int GetRegionStartX()
    {
      return Region.StartX;
    }

    private int GetRegionStartY()
    {
      return Region.StartY;
    }

    private void UpdateRectangles1()
    {
      if ( IsValueUnvalid( SaveBits.Rectangles1 ) )
      {
        if ( rectangles1 == null )
        {
          rectangles1 = new double[2 * 2 * FeretCountMax];
        }

        UpdateFeretTable();

        Rectangles( rectangles1, Region.GetCracksPacked(), Region.CrackCount, FeretCount, FeretTable1 );

        SetValueValid( SaveBits.Rectangles1 );
      }
    }

    /// <summary>
    /// Polygon chain: it uses the points from Region.GetPolygonPoint32 with the scaled table and
    /// stores the result in rectanglesP.
    /// </summary>
    private void UpdateRectanglesP()
    {
      if ( IsValueUnvalid( SaveBits.RectanglesP ) )
      {
        if ( rectanglesP == null )
        {
          rectanglesP = new double[2 * 2 * FeretCountMax];
        }
        UpdateFeretTable();

        Point32[] polyCoords = Region.GetPolygonPoint32();
        Rectangles( rectanglesP, polyCoords, polyCoords.Length, FeretCount, FeretTable );
        SetValueValid( SaveBits.RectanglesP );
      }
    }

    private void UpdateFerets()
    {
      if ( IsValueUnvalid( SaveBits.Ferets ) )
      {
        UpdateRectangles();
        if ( ferets == null )
        {
          ferets = new double[FeretCountMax];
        }

        Ferets( ferets, rectangles, FeretCount );
        SetValueValid( SaveBits.Ferets );
      }
    }

    private void UpdateFerets1()
    {
      if ( IsValueUnvalid( SaveBits.Ferets1 ) )
      {
        UpdateRectangles1();

        if ( ferets1 == null )
        {
          ferets1 = new double[FeretCountMax];
        }

        Ferets( ferets1, rectangles1, FeretCount );
        SetValueValid( SaveBits.Ferets1 );
      }
    }

    private void UpdateFeretsP()
    {
      if ( IsValueUnvalid( SaveBits.FeretsP ) )
      {
        UpdateRectanglesP();
        if ( feretsP == null )
        {
          feretsP = new double[FeretCountMax];
        }
        Ferets( feretsP, rectanglesP, FeretCount );
        SetValueValid( SaveBits.FeretsP );
      }
    }

    /// <summary>
    /// Twice the signed area of the triangle p0, p1, p2. Its sign tells on which side of the line
    /// p0→p1 the point p2 lies, and zero means collinear. Products are taken in long so that large
    /// coordinate differences do not overflow.
    /// </summary>
    private static long IsLeft( Point32 p0, Point32 p1, Point32 p2 )
    {
      return (long)( p1.X - p0.X ) * (long)( p2.Y - p0.Y ) - (long)( p2.X - p0.X ) * (long)( p1.Y - p0.Y );
    }

    // Polyline : only with lowermost and uppermost points.
    private static int ChainHull2D( Point32[] points, int n, Point32[] hull )
    {
      // Monotone-chain hull of points ordered by X, with equal-X points in one run. It writes a
      // closed outline to hull, with the first point repeated, and returns its count; hull must
      // hold up to n + 1 points. One chain runs from points[0] to the first point of the max-X
      // run, the other from the last point back to the end of the min-X run.
      int bot, top = -1;

      int istart = 0;
      int dxmin = points[0].X;
      int i;
      for ( i = 1; i < n; i++ )
      {
        if ( points[i].X != dxmin )
        {
          break;
        }
      }
      // lastmin is the end of the run sharing the minimum X.
      int lastmin = i - 1;
      // If all points share one X, the hull is the segment from the first point to the last,
      // closed by repeating the first. That gives 3 points, or 2 when both ends have the same Y.
      if ( lastmin == n - 1 )
      {
        hull[++top] = points[istart];
        if ( points[lastmin].Y != points[istart].Y )
        {
          hull[++top] = points[lastmin];
        }
        hull[++top] = points[istart];

        return top + 1;
      }
      int istop = n - 1;

      int dxmax = points[n - 1].X;
      for ( i = n - 2; i >= 0; i-- )
      {
        if ( points[i].X != dxmax )
        {
          break;
        }
      }

      // firstmax is the start of the run sharing the maximum X.
      int firstmax = i + 1;
      hull[++top] = points[istart];
      for ( i = lastmin + 1; i <= firstmax; i++ )
      {
        // Points on or left of the line from points[0] to points[firstmax] cannot lie on this
        // chain and are skipped; firstmax itself is always taken.
        if ( IsLeft( points[istart], points[firstmax], points[i] ) >= 0 && i < firstmax )
        {
          continue;
        }

        // Drops earlier hull points while the new point makes no strict turn, so collinear points
        // are removed.
        while ( top > 0 && IsLeft( hull[top - 1], hull[top], points[i] ) <= 0 )
        {
          top--;
        }

        hull[++top] = points[i];
      }

      // Adds the last point when the max-X run holds more than one point, keeping that vertical
      // edge on the hull.
      if ( istop != firstmax )
      {
        hull[++top] = points[istop];
      }

      // bot marks where the second chain starts, so popping never removes the first chain.
      bot = top;
      for ( i = firstmax - 1; i >= lastmin; i-- )
      {
        if ( IsLeft( points[istop], points[lastmin], points[i] ) >= 0 && i > lastmin )
        {
          continue;
        }

        while ( top > bot && IsLeft( hull[top - 1], hull[top], points[i] ) <= 0 )
        {
          top--;
        }

        hull[++top] = points[i];
      }

      // Closes the outline with the first point; when lastmin equals istart, the second chain
      // already ended on it.
      if ( lastmin != istart )
      {
        hull[++top] = points[istart];
      }

      return top + 1;
    }

    /// <summary>
    /// Sorts points by their packed key with a heap sort and writes the sorted coordinates back
    /// into points, so the caller's array is reordered. ChainHull2D relies on that order. The
    /// return value counts the hull points, including the closing repeat.
    /// </summary>
    internal static int ConvexHull( Point32[] convexHull, Point32[] points )
    {
      // first sort points by their packed key
      int npoints = points.Length;
      var ppt = new PointPacked32[npoints];
      for ( int i = 0; i < npoints; i++ )
      {
        ppt[i] = new PointPacked32( points[i] );
      }

      HeapsortKey32<PointPacked32>.Sort( ppt, npoints );

      for ( int i = 0; i < npoints; i++ )
      {
        points[i].X = ppt[i].X;
        points[i].Y = ppt[i].Y;
      }

      if ( convexHull.Length < npoints + 1 )
      {
        convexHull = new Point32[2 * npoints];
      }

      return ChainHull2D( points, npoints, convexHull );
    }

    /// <summary>
    /// Builds the hull of the region's inner coordinates, then projects its vertices into
    /// rectangles1 with the unscaled table.
    /// </summary>
    internal void UpdateConvexHull()
    {
      if ( IsValueUnvalid( SaveBits.ConvexHull ) )
      {
        // When Region.IsSmall is false, the method returns at once and leaves the flag invalid.
        if ( !Region.IsSmall )
        {
          return;
        }


        Point32[] polyCoords = Region.GetInnerCoordinates();
        if ( convexHull == null || convexHull.Length < polyCoords.Length + 1 )
        {
          convexHull = new Point32[polyCoords.Length + 1];
        }
        UpdateFeretTable();
        if ( rectangles1 == null )
        {
          rectangles1 = new double[2 * 2 * FeretCountMax];
        }
        convexHullCount = ConvexHull( convexHull, polyCoords );
        Rectangles( rectangles1, convexHull, convexHullCount, FeretCount, FeretTable1 );
        SetValueValid( SaveBits.ConvexHull );
      }
    }

    #endregion

    #region Fourier

    /// <summary>
    /// Return or set the fourier normalization.
    /// </summary>
    public FourierNormalize FourierNormalizeType
    {
      get
      {
        return fourierNormalizeType;
      }
      set
      {
        // The cached descriptors depend on the normalization, so they are dropped when it changes
        // and rebuilt on next use.
        if ( fourierNormalizeType != value )
        {
          fourier = null;
          fourierP = null;
        }
        fourierNormalizeType = value;
      }
    }

    /// <summary>
    /// Return or set the number of fourier descriptors.
    /// </summary>
    public int FourierCount
    {
      get
      {
        return fourierCount;
      }
      set
      {
        this.fourierCount = value;
        // fourierP is dropped only when its length no longer matches the count.
        if ( fourierP != null && fourierP.Length != fourierCount )
        {
          fourierP = null;
        }
      }
    }

    /// <summary>
    /// To estimate deformation of a slightly deformated ellipse.
    /// </summary>
    public double BendingEnergy( FourierNormalize type )
    {
      // The descriptors are normalized in place, with each call given the same array as source and
      // target; any other type leaves them unchanged. The outline of the same type supplies the
      // length passed to FourierBendingEnergy.
      FourierDescriptor[] fd = GetFourierP();

      switch ( type )
      {
        case FourierNormalize.Angle:
          FourierR( fd, fd, FourierCount );
          break;

        case FourierNormalize.Scale:
          FourierS( fd, fd, FourierCount );
          break;

        case FourierNormalize.AngleAndScale:
          FourierRS( fd, fd, FourierCount );
          break;
      }

      Point[] poly = GetFourierPolygon( type );
      double len;

      PolygonLength( out len, poly, poly.Length );
      double energy;

      FourierBendingEnergy( out energy, fd, FourierCount, len );

      return energy;
    }

    /// <summary>
    /// Polygon line coordinates of Fourier.
    /// </summary>
    [FeatureAttribute( FeatureGroup.Feret, FeatureHierarchy.Geometric, MeasureUnitType.Pixel, true )]
    public Point[] GetFourierPolygon( FourierNormalize type )
    {
      // GetCracksPacked is called before CrackCount is read, and its result is discarded.
      Region.GetCracksPacked();

      // The polygon gets one point more than the crack count.
      int np = Region.CrackCount + 1;
      Point[] poly = GetFourierPolygon( np );
      FourierDescriptor[] fd = FeatFourier( type );

      FourierPolygon( poly, np, fd, FourierCount, GetFourierTable() );
      return poly;
    }

    /// <summary>
    /// Removes the start-point dependence of the descriptors. The first harmonic gives a phase
    /// theta1, and harmonic i is rotated by i·theta1 in both its (A, B) and (C, D) pairs. Harmonic
    /// 0 is untouched, and with one or no descriptors there is nothing to do. Example: with b = d =
    /// 0, A is 0 and B is positive, so theta1 is 0 and nothing changes.
    /// </summary>
    private static void FourierNormalize1( FourierDescriptor[] fd, int nfd )
    {
      if ( nfd <= 1 )
      {
        return;
      }

      double a = fd[1].A;
      double b = fd[1].B;
      double c = fd[1].C;
      double d = fd[1].D;

      double A = 2.0 * ( a * b + c * d );
      double B = a * a + c * c - b * b - d * d;

      // A and B act as sine and cosine of twice the phase, hence the factor 0.5.
      double theta1 = 0.5 * Math.Atan2( A, B );

      for ( int i = 1; i < nfd; i++ )
      {
        double ct = Math.Cos( i * theta1 );
        double st = Math.Sin( i * theta1 );

        a = fd[i].A;
        b = fd[i].B;
        fd[i].A = a * ct + b * st;
        fd[i].B = -a * st + b * ct;

        c = fd[i].C;
        d = fd[i].D;

        fd[i].C = c * ct + d * st;
        fd[i].D = -c * st + d * ct;
      }
    }

    /// <summary>
    /// Copies fd1 into fd with A and B scaled by sx and C and D by sy; fd and fd1 may be the same
    /// array.
    /// </summary>
    private static void FourierScale( FourierDescriptor[] fd, FourierDescriptor[] fd1, int nfd, double sx, double sy )
    {
      for ( int i = 0; i < nfd; i++ )
      {
        fd[i].A = sx * fd1[i].A;
        fd[i].B = sx * fd1[i].B;
        fd[i].C = sy * fd1[i].C;
        fd[i].D = sy * fd1[i].D;
      }
    }

    /// <summary>
    /// For harmonics 1 to nfd − 1, writes two magnitudes into ellfd at 2·(i − 1) and 2·(i − 1) + 1,
    /// the larger first; ellfd needs 2·(nfd − 1) entries. e1 is the length of (a, c), and e2 is the
    /// part of (b, d) at right angles to it. Example: a = 3, c = 4 gives cos 0.6, sin 0.8 and e1 =
    /// 5; with b = 4, d = −3, e2 = |−3.2 − 1.8| = 5.
    /// </summary>
    internal static void FourierEllipse( double[] ellfd, FourierDescriptor[] fd, int nfd )
    {
      int ie = 0;

      for ( int i = 1; i < nfd; i++ )
      {
        double a = fd[i].A;
        double b = fd[i].B;
        double c = fd[i].C;
        double d = fd[i].D;

        double theta = Math.Atan2( c, a );
        double ct = Math.Cos( theta );
        double st = Math.Sin( theta );

        double e1 = Math.Abs( a * ct + c * st );
        double e2 = Math.Abs( -b * st + d * ct );

        // Swaps so the first value is never the smaller.
        if ( e1 < e2 )
        {
          double sw1 = e1;
          e1 = e2;
          e2 = sw1;
        }

        ellfd[ie++] = e1;
        ellfd[ie++] = e2;
      }
    }

    /// <summary>
    /// Harmonic 0: averages the boundary points reached after each step, walking from the start
    /// point with the same two-bit coding as Octangle. B and D are 0 for this term.
    /// </summary>
    private static void Fourier0( FourierDescriptor[] fd, ushort[] cracks, int ncracks, int startX, int startY )
    {
      int x = startX;
      int y = startY;
      int A = 0, C = 0;

      int npackend1 = ncracks / 8;
      int npackend2 = ncracks % 8;
      if ( npackend2 == 0 )
      {
        npackend1--;
        npackend2 = 8;
      }

      for ( int i = 0; i <= npackend1; i++ )
      {
        ushort val = cracks[i];

        for ( int k = ( i < npackend1 ) ? 8 : npackend2; k != 0; k--, val >>= 2 )
        {
          switch ( val & 3 )
          {
            case 0:
              A += ++x;
              C += y;
              break;

            case 1:
              A += x;
              C += --y;

              break;

            case 2:
              A += --x;
              C += y;

              break;

            case 3:
              A += x;
              C += ++y;

              break;
            default:
              continue;
          }
        }
      }

      fd[0].A = (double)A / ncracks;
      fd[0].B = 0.0;
      fd[0].C = (double)C / ncracks;
      fd[0].D = 0.0;
    }

    /// <summary>
    /// Computes harmonic ifd from the crack chain; harmonic 0 is left to Fourier0. Each step adds a
    /// table value sampled at the middle of its parameter interval: x steps feed A and B, y steps
    /// feed C and D, signed by direction. kfloat starts at fscale and advances by 2·fscale, so step
    /// m samples (2m + 1)·fscale. With ifd 1 and 4 steps, fscale is FourierTableMax / 8, giving
    /// samples at 1/8, 3/8, 5/8 and 7/8 of the table.
    /// </summary>
    private static void Fourieri( FourierDescriptor[] fd, int ifd, ushort[] cracks, int ncracks, double[] table )
    {
      if ( ifd == 0 )
      {
        return;
      }

      int fctm1 = FeretCountDefault;

      double scale = 1.0 / ( Math.PI * Math.PI ) * ncracks;
      double fscale = ifd * FourierTableMax / ( 2.0 * ncracks );
      double twofscale = 2.0 * fscale;
      double kfloat = fscale;

      int k = (int)kfloat;
      // Values between table entries are interpolated linearly, with theta the fraction past k,
      // and positions wrap modulo FourierTableMax. The table must reach index FeretCountDefault +
      // FourierTableMax, since k + 1 and j + 1 are read.
      double theta = kfloat - k;
      k %= FourierTableMax;
      // The second set of values lies FeretCountDefault entries after the first.
      int j = k + fctm1;

      // The common factor uses the sample at the first position and falls with the square of the
      // harmonic number.
      double common_factor = scale / ( ifd * ifd ) * ( table[k] + theta * ( table[k + 1] - table[k] ) );

      double A = 0.0;
      double B = 0.0;
      double C = 0.0;
      double D = 0.0;

      int npackend1 = ncracks / 8;
      int npackend2 = ncracks % 8;
      if ( npackend2 == 0 )
      {
        npackend1--;
        npackend2 = 8;
      }

      for ( int i = 0; i <= npackend1; i++ )
      {
        ushort val = cracks[i];

        for ( int k1 = ( i < npackend1 ) ? 8 : npackend2; k1 != 0; k1--, val >>= 2 )
        {
          switch ( val & 3 )
          {
            case 0: // 1
              A += table[k] + theta * ( table[k + 1] - table[k] );
              B += table[j] + theta * ( table[j + 1] - table[j] );
              break;

            case 1: // 0
              C -= table[k] + theta * ( table[k + 1] - table[k] );
              D -= table[j] + theta * ( table[j + 1] - table[j] );

              break;

            case 2: // -1
              A -= table[k] + theta * ( table[k + 1] - table[k] );
              B -= table[j] + theta * ( table[j + 1] - table[j] );

              break;

            case 3: // 0
              C += table[k] + theta * ( table[k + 1] - table[k] );
              D += table[j] + theta * ( table[j + 1] - table[j] );
              break;
          }

          // Moves to the next step's midpoint.
          k = (int)( kfloat += twofscale );
          theta = kfloat - k;
          k %= FourierTableMax;
          j = k + fctm1;
        }
      }

      // A and C are stored negated; B and D are not.
      fd[ifd].A = -common_factor * A;
      fd[ifd].B = common_factor * B;
      fd[ifd].C = -common_factor * C;
      fd[ifd].D = common_factor * D;
    }
    #endregion
  }
}
