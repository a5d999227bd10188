/*
 * Small numeric helpers for the analysis code. They cover growing a list by index, range and
 * interval tests on coordinates, clipping a segment to bounds, rounding doubles to ints, array
 * sums and fills, histogram minimum and maximum, and projecting a point onto a line. The methods
 * share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Zenlelio.Micro.Analyzing
{
    static internal partial class Common
    {
        /// <summary>
        /// Pads with new T() until the index exists. For example, Count 2 and index 4 adds three
        /// items, then the last one is replaced by val.
        /// </summary>
        public static void SetAtGrow<T>(List<T> list, int index, T val) where T : new()
        {
            while (index >= list.Count)
                list.Add(new T());

            list[index] = val;
        }

        public static void Swap<T>(ref T lhs, ref T rhs)
        {
            T tmp = lhs;
            lhs = rhs;
            rhs = tmp;
        }
        public static void Swap<T>(T lhs, T rhs)
        {
            T tmp = lhs;
            lhs = rhs;
            rhs = tmp;
        }

        /// <summary>
        /// Returns the magnitude of x with the sign of y, and y = 0 counts as positive: Sign(3,-1)
        /// = -3 and Sign(-3,0) = 3.
        /// </summary>
        public static double Sign(double x, double y)
        {
            if (y < 0)
                return -Math.Abs(x);

            return Math.Abs(x);
        }

        /// <summary>
        /// There is no bounds check here; a start plus length past the array's end throws from the
        /// array access.
        /// </summary>
        public static void SetRange<T>(T[] array, int start, int length, T value)
        {
            for (int i = start; i < start + length; ++i)
                array[i] = value;
        }

        /// <summary>
        /// Half-open interval: start 10 with length 5 accepts 10 to 14 but not 15.
        /// </summary>
        public static bool IsInsideRange(int x, int start, int length)
        {
            if (start <= x && x < start + length)
                return true;

            return false;
        }
        /// <summary>
        /// Same test with the end given directly; end is excluded.
        /// </summary>
        public static bool IsInsideRange1(int x, int start, int end)
        {
            if (start <= x && x < end)
                return true;

            return false;
        }
        /// <summary>
        /// Open interval; both endpoints are excluded.
        /// </summary>
        public static bool IsInside1(int x, int left, int right)
        {
            if (left < x && x < right)
                return true;

            return false;
        }
        /// <summary>
        /// Closed interval; both endpoints are included.
        /// </summary>
        public static bool IsInsideOn1(int x, int left, int right)
        {
            if (left <= x && x <= right)
                return true;

            return false;
        }
        /// <summary>
        /// Exact complement of the three-argument IsInsideOn1.
        /// </summary>
        public static bool IsOutside1(int x, int left, int right)
        {
            if (left <= x && x <= right)
                return false;

            return true;
        }

        /// <summary>
        /// Tests xs against left and xe against right only, so xs must be the lower end of the
        /// segment.
        /// </summary>
        public static bool IsInsideBorder1(int xs, int xe, int left, int right)
        {
            if (left <= xs && xe <= right)
                return true;

            return false;
        }
        /// <summary>
        /// Strictly inside; a segment touching either bound fails.
        /// </summary>
        public static bool IsInside1(int xs, int xe, int left, int right)
        {
            if (left < xs && xe < right)
                return true;

            return false;
        }
        /// <summary>
        /// Overlap test on closed intervals, false only when both ends lie left of left or both
        /// right of right. For example, 2..5 against 5..9 overlaps because 5 touches.
        /// </summary>
        public static bool IsInsideOn1(int xs, int xe, int left, int right)
        {
            if (xs < left && xe < left)
                return false;
            if (right < xs && right < xe)
                return false;

            return true;
        }
        /// <summary>
        /// Complement of the four-argument IsInsideOn1.
        /// </summary>
        public static bool IsOutside1(int xs, int xe, int left, int right)
        {
            if (xs < left && xe < left)
                return true;
            if (right < xs && right < xe)
                return true;

            return false;
        }
        /// <summary>
        /// Same test as the int overload, for doubles.
        /// </summary>
        public static bool IsOutside1(double xs, double xe, double left, double right)
        {
            if (xs < left && xe < left)
                return true;
            if (right < xs && right < xe)
                return true;

            return false;
        }

        /// <summary>
        /// Clips xs..xe to left..right in place; it returns false and leaves both untouched when
        /// they do not overlap. Touching a bound counts as no overlap here, so 0..5 against 5..9
        /// returns false, while -3..6 against 0..4 becomes 0..4.
        /// </summary>
        public static bool Intersect(ref int xs, ref int xe, int left, int right)
        {
            if (xs < left && xe <= left)
                return false;
            if (right <= xs && right < xe)
                return false;

            if (xs < left)
                xs = left;
            if (right < xe)
                xe = right;

            return true;
        }
        /// <summary>
        /// Same overlap rule as Intersect, without changing the values.
        /// </summary>
        public static bool IsIntersect(int xs, int xe, int left, int right)
        {
            if (xs < left && xe <= left)
                return false;
            if (right <= xs && right < xe)
                return false;

            return true;
        }

        /// <summary>
        /// Rounds half away from zero: 2.5 gives 3, -2.5 gives -3 and -2.4 gives -2.
        /// </summary>
        public static int D2I(double val)
        {
            if (val >= 0)
                return (int)(val + 0.5);
            else
                return -(int)(-val + 0.5);
        }

        /// <summary>
        /// Rounds down, which for positive values is truncation: 2.7 gives 2 and -2.3 gives -3.
        /// </summary>
        public static int D2Ifloor(double val)
        {
            return (int)Math.Floor(val);
        }

        /// <summary>
        /// Sums left to right; an empty array gives 0.
        /// </summary>
        public static double Sum(double[] array)
        {
            double total = 0.0;

            int length = array.Length;

            for (int i = 0; i < length; ++i)
                total += array[i];

            return total;
        }

        /// <summary>
        /// Zero bins are ignored. If every bin is zero, minHisto stays uint.MaxValue and maxHisto
        /// 0. For example, {0,4,0,9} gives 4 and 9.
        /// </summary>
        public static void GetMinMaxNonZero(uint[] histo, out uint minHisto, out uint maxHisto)
        {
            uint minTemp = uint.MaxValue;
            uint maxTemp = 0;

            int length = histo.Length;

            for (int i = 0; i < length; ++i)
            {
                uint v = histo[i];

                if (v == 0)
                    continue;

                if (v < minTemp)
                    minTemp = v;

                if (maxTemp < v)
                    maxTemp = v;
            }

            minHisto = minTemp;
            maxHisto = maxTemp;
        }

   
        /// <summary>
        /// Berechnen von p3 auf Normale die auf p0-p1 geht
        /// </summary>
        public static void NormalPoint(Point p0, Point p1, Point p3, out Point np)
        {
            //Zu p3 die nächste Entsprechung im Linie
            double bx = p1.X - p0.X;
            // (bx, by) is the line's direction from p0 to p1.
            double by = p1.Y - p0.Y;

            // Squared length of that direction; at or below 1e-5 the points are treated as one and
            // p3 is returned unchanged.
            double bd = by * by + bx * bx;
            if (1e-5 < bd)
            {
                // Every point (x, y) on the line satisfies bx*y - by*x = d.
                double d = p0.Y * bx - p0.X * by;

                // The foot np must satisfy np·b = p3·b, with f as that value.
                double f = p3.Y * by + p3.X * bx;

                // Solving both equations gives the foot of the perpendicular. For example, p0
                // (0,0), p1 (2,0) and p3 (1,3) give d 0, f 2, bd 4 and np (1,0).
                double nx = (bx * f - by * d) / bd;
                double ny = (d * bx + f * by) / bd;

                np = new Point(nx, ny);
            }
            else
                np = new Point(p3.X, p3.Y);
        }
	}
}
