/*
 * Ranks peak locations whose last component holds the peak strength, keeps the strongest few, and
 * turns them into shifts measured from the centre of the given bounds. The constructor sorts and
 * trims the locations once. The indexer strips the strength component and Origin derives the
 * centre from Bounds. Translations combines the two lazily and caches the result.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Collections.Generic;

    using CyriTix;
    using Zenlelio.Micro.Processing.Numerics;
    using Zenlelio.Micro.Processing.Primitives;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;

    public class Peaks : IComparer<Vector>
    {
        private const int MaxPeaks = 10;

        private Vector[] translations;

        public Peaks(Vector[] locations, SubsetBounds bounds, int numPeaks = MaxPeaks)
        {
            var max = Math.Min(numPeaks, locations.Length);
            // Sorts the caller's array in place, strongest first, by way of Compare below. With 25
            // locations and the default limit, only the top 10 are kept.
            Array.Sort(locations, this);
            Locations = new Vector[max];
            Array.Copy(locations, Locations, max);
            Bounds = bounds.Clone();
        }

        public Vector[] Locations { get; private set; }

        public Vector Origin
        {
            get
            {
                // Three components give a 2D centre and four or more give a 3D one. With SizeX and
                // SizeY of 64 the centre is (31.5, 31.5).
                int dimension = HasValidData ? Locations[0].Length : 0;
                if (dimension > 0 && Bounds != null)
                {
                    return dimension <= 3
                        ? new Vector((Bounds.SizeX - 1) * 0.5, (Bounds.SizeY - 1) * 0.5)
                        : new Vector((Bounds.SizeX - 1) * 0.5, (Bounds.SizeY - 1) * 0.5, (Bounds.SizeZ - 1) * 0.5);
                }

                return null;
            }
        }

        public Vector[] Translations
        {
            get
            {
                // Built once and then cached. Stays null when there is no valid data.
                if (translations != null || !HasValidData)
                {
                    return this.translations;
                }

                translations = new Vector[Locations.Length];
                for (var i = 0; i < Locations.Length; i++)
                {
                    // For example, a peak at (10, 20) within 64 by 64 bounds gives the shift
                    // (21.5, 11.5).
                    translations[i] = Origin - this[i];
                }

                return this.translations;
            }
        }

        public SubsetBounds Bounds { get; private set; }
        
        public bool HasValidData
        {
            get
            {
                return Locations.Length > 0 && Locations[0].Length > 2;
            }
        }

        public Vector this[int index]
        {
            get
            {
                if (Locations.Length <= index || index < 0)
                {
                    return null;
                }

                var location = Locations[index];
                // Drops the trailing strength component. An index outside the array gives null.
                return location.Length <= 3
                    ? new Vector(location[0], location[1])
                    : new Vector(location[0], location[1], location[2]);
            }
        }

        int IComparer<Vector>.Compare(Vector x, Vector y)
        {
            var dimension = x.Length;
            // Vectors too short to hold a strength, or of unequal length, compare as equal.
            if (dimension < 3 || dimension != y.Length)
            {
                return 0;
            }

            var zValueX = x[dimension - 1];
            var zValueY = y[dimension - 1];
            // Reversing the comparison puts the larger last component first, so the sort is
            // descending.
            return zValueX > zValueY ? -1 : zValueX < zValueY ? 1 : 0;
        }
    }
}
