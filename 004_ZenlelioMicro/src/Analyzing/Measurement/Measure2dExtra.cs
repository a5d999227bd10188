/*
 * Each public method reads the current region's polygon through Region.GetPolygon and turns its
 * vertices into one measurement, keeping no state between calls. Methods ending in 1 work in raw
 * pixels, while their counterparts multiply each x and y difference or coordinate by ScaleX and
 * ScaleY to give calibrated units. Most methods first drop a last vertex that repeats the first,
 * so that a closed outline is not counted twice. A null polygon always yields zero or an empty
 * list.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    /// <summary>
    /// The Feature attributes tag each method with its group and unit type (Pixel, GeomUnit, Angle
    /// or Count), and the unit type matches whether the value is scaled.
    /// </summary>
    [MeasurementModule(false)]
    public class Measure2dExtra : Measure2dBase
    {
		[Feature(FeatureGroup.Distancefeature, FeatureHierarchy.Other, MeasureUnitType.Pixel, @"Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayDistance", true)]
        public double Distance1()
        {
            double length = .0;

            Point[] points = this.Region.GetPolygon();
			if (points != null)
			{
				int count = points.Length;
				// A last point equal to the first marks a closed outline, and dropping it also
				// leaves out the closing segment, so a triangle stored as A, B, C, A sums only AB
				// and BC.
				if (count > 1 && points[0] == points[count - 1])
					count--;

				// Adds the lengths of consecutive segments, so fewer than two points give 0.
				for (int i = 0; i < count - 1; i++)
				{
					Vector v = Point.Subtract(points[i + 1], points[i]);
					length += v.Length;
				}
			}

            return length;
        }

		[Feature(FeatureGroup.Distancefeature, FeatureHierarchy.Other, MeasureUnitType.GeomUnit, @"Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayDistance", true)]
		public double Distance()
		{
			double length = .0;

			Point[] points = this.Region.GetPolygon();
			if (points != null)
			{
				int count = points.Length;
				if (count > 1 && points[0] == points[count - 1])
					count--;

				for (int i = 0; i < count - 1; i++)
				{
					Vector v = Point.Subtract(points[i + 1], points[i]);
					// Scaling each component before taking the length allows different x and y
					// calibrations: a (3,4) pixel step with ScaleX 2 and ScaleY 1 becomes (6,4),
					// about 7.21.
					v.X *= this.ScaleX;
					v.Y *= this.ScaleY;
					length += v.Length;
				}
			}

			return length;
		}

		[Feature(FeatureGroup.Distancesfeature, FeatureHierarchy.Other, MeasureUnitType.Pixel, @"Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayDistance", true)]
		public List<double> Distances1()
		{
			List<double> lengths = new List<double>();

			Point[] points = this.Region.GetPolygon();
			if (points != null)
			{
				int count = points.Length;
				if (count > 1 && points[0] == points[count - 1])
					count--;

				// Steps by two so the points are read as separate line pairs (0,1), (2,3) and so
				// on; with five points, the fifth has no partner and is skipped.
				for (int i = 0; i < count - 1; i += 2)
				{
					Vector v = Point.Subtract(points[i + 1], points[i]);
					lengths.Add(v.Length);
				}
			}

			return lengths;
		}

		[Feature(FeatureGroup.Distancesfeature, FeatureHierarchy.Other, MeasureUnitType.GeomUnit, @"Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayDistance", true)]
		public List<double> Distances()
		{
			List<double> lengths = new List<double>();

			Point[] points = this.Region.GetPolygon();
			if (points != null)
			{
				int count = points.Length;
				if (count > 1 && points[0] == points[count - 1])
					count--;

				for (int i = 0; i < count - 1; i += 2)
				{
					Vector v = Point.Subtract(points[i + 1], points[i]);
					// Uses the same per-axis scaling as Distance, applied to each pair on its own.
					v.X *= this.ScaleX;
					v.Y *= this.ScaleY;
					lengths.Add(v.Length);
				}
			}

			return lengths;
		}

		[Feature(FeatureGroup.Anglefeature, FeatureHierarchy.Other, MeasureUnitType.Angle, @"Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayAngle", true)]
		public double Angle()
        {
            Point[] points = this.Region.GetPolygon();
            if (points != null && points.Length >= 4)
            {
                Vector v1 = new Vector(points[1].X - points[0].X, points[1].Y - points[0].Y);
                Vector v2 = new Vector(points[3].X - points[2].X, points[3].Y - points[2].Y);
                return Math.Abs(Vector.AngleBetween(v1, v2));
            }
            else if (points != null && points.Length >= 2)
            {
                // With two or three points, the first line is compared with a horizontal vector in
                // the same x direction, so the result lies between 0 and 90; a (1,1) step gives
                // 45. Both branches use pixel coordinates without ScaleX or ScaleY.
                Vector v = new Vector(points[1].X - points[0].X, points[1].Y - points[0].Y);
                Vector vp = new Vector(points[1].X != points[0].X ? points[1].X - points[0].X : 1.0, 0.0);
                return Math.Abs(Vector.AngleBetween(v, vp));
            }
            return 0.0;
        }

		[Feature(FeatureGroup.Coorfeature, FeatureHierarchy.Other, MeasureUnitType.GeomUnit, @"Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayMarker", true)]
        public List<double> CoordinatesX()
        {
            List<double> coords = new List<double>();
            Point[] points = this.Region.GetPolygon();
            if (points != null)
            {
                int count = points.Length;
                if (count > 1 && points[0] == points[count - 1])
                    count--;
                // Adds one scaled value per distinct vertex in polygon order, so the list lines up
                // index by index with CoordinatesY.
                for (int i = 0; i < count; i++)
                {
                    coords.Add(points[i].X*this.ScaleX);
                }
            }

            return coords;
        }

		[Feature(FeatureGroup.Coorfeature,FeatureHierarchy.Other, MeasureUnitType.GeomUnit, @"Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayMarker", true)]
        public List<double> CoordinatesY()
        {
            List<double> coords = new List<double>();
            Point[] points = this.Region.GetPolygon();
            if (points != null)
            {
                int count = points.Length;
                if (count > 1 && points[0] == points[count - 1])
                    count--;

                for (int i = 0; i < count; i++)
                {
                    coords.Add(points[i].Y*this.ScaleY);
                }
            }

            return coords;
        }

		[Feature(FeatureGroup.Coorfeature, FeatureHierarchy.Other, MeasureUnitType.Count, @"Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayMarker", true)]
		public int Number()
		{
			Point[] points = this.Region.GetPolygon();
			if (points != null)
			{
				int count = points.Length;
				if (count > 1 && points[0] == points[count - 1])
					count--;
				// Counts the marker points the same way the coordinate lists see them: a closing
				// duplicate is not counted, a single point counts as 1, and null gives 0.
				return count;
			}
			return 0;
		}

        [Feature(FeatureGroup.Coordinatefeature, FeatureHierarchy.Other, MeasureUnitType.GeomUnit, @"Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayMarker", true)]
        public double CoordinateX()
        {
            Point[] points = this.Region.GetPolygon();
            // Uses only the first vertex; an empty or null polygon returns 0.0, which cannot be
            // told apart from a point at x = 0.
            if (points != null && points.Length > 0)
            {
                return points[0].X * this.ScaleX;
            }

            return 0.0;
        }

		[Feature(FeatureGroup.Coordinatefeature, FeatureHierarchy.Other, MeasureUnitType.GeomUnit, @"Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayMarker", true)]
        public double CoordinateY()
        {
            Point[] points = this.Region.GetPolygon();
            if (points != null && points.Length > 0)
            {
                // Uses the same first-vertex rule as CoordinateX, scaled by ScaleY.
                return points[0].Y * this.ScaleY;
            }

            return 0.0;
        }

    }
}
