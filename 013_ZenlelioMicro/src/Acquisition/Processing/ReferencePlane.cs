/*
 * Records where an image lies in an experiment as a list of dimension/position pairs, each of
 * which can carry a stitching hint. ReferencePlane is an ordinary List of
 * DimensionPositionCombination values, so it accepts several entries for the same dimension.
 * Lookups return the first match, RemoveDimension removes all matches, and a dimension that is
 * absent makes the position lookups throw ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriTix;




namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// Represents a dimension of the image and the position in that dimension.
    /// </summary>
    public struct DimensionPositionCombination
    {
        /// <summary>
        /// Fields of a mutable struct. The List indexer of ReferencePlane returns a copy, so
        /// plane[i].Position = x does not compile; to change an entry, assign a whole new value to
        /// plane[i].
        /// </summary>
        private ImageDimension imageDimension;
        private Int32 position;
        /// <summary>
        /// The two-argument constructor sets this to StitchingMethodHint.NoInformation.
        /// </summary>
        private StitchingMethodHint stitchingMethodHint;
        /// <summary>
        /// Initializes a new instance of the DimensionPositionCombination-structure.
        /// </summary>
        public DimensionPositionCombination(ImageDimension imageDimension, Int32 position)
            : this(imageDimension, position, StitchingMethodHint.NoInformation)
        {
        }
        /// <summary>
        /// Initializes a new instance of the DimensionPositionCombination-structure.
        /// </summary>
        public DimensionPositionCombination(ImageDimension imageDimension, Int32 position, StitchingMethodHint stitchingMethodHint)
        {
            this.imageDimension = imageDimension;
            this.position = position;
            this.stitchingMethodHint = stitchingMethodHint;
        }
        /// <summary>
        /// Get/set the position in the image dimension.
        /// </summary>
        public Int32 Position
        {
            get { return position; }
            set { position = value; }
        }
        /// <summary>
        /// Get/set the image dimension.
        /// </summary>
        public ImageDimension ImageDimension
        {
            get { return imageDimension; }
            set { imageDimension = value; }
        }
        /// <summary>
        /// Specifies whether a dimension is stitched or not..
        /// </summary>
        public StitchingMethodHint StitchingMethodHint
        {
            get { return stitchingMethodHint; }
            set { stitchingMethodHint = value; }
        }
    }

    /// <summary>
    /// Represents an image dimension and a position. Describes the reference-coordinates of an image, i.e. the location within the experiment.
    /// </summary>
    public class ReferencePlane : List<DimensionPositionCombination>
    {
        public ReferencePlane() {}

        public override string ToString()
        {
            // List does not override ToString, so the text starts with the type name and then adds
            // ",Dimension: position" per entry; a plane holding ZPosition 3 ends in ",ZPosition:
            // 3".
            string result = base.ToString();
            foreach (DimensionPositionCombination dimPos in this)
            {
                result = result + "," +
                    dimPos.ImageDimension.ToString() + ": " +dimPos.Position.ToString();
            }
            return result;
        }

        /// <summary>
        /// Determines if the specified dimension (like 'ImageDimension.ZPosition') is contained in the reference plane.
        /// </summary>
        /// <param name="imageDimension"></param>
        /// <returns></returns>
        public Boolean HasDimension(ImageDimension imageDimension)
        {
            // True if at least one entry has the dimension; duplicates make no difference.
            return this.Any( dimPos => dimPos.ImageDimension == imageDimension );
        }

        /// <summary>
        /// Gets the position of the specified image-dimension or throws an exception if the specified dimension is not found.
        /// </summary>
        public Int32 GetPositionForDimension(ImageDimension imageDimension)
        {
            // Throws ArgumentException, raised by the called method, when the dimension is absent;
            // when there are duplicates, the first entry's position is returned.
            Tuple<Int32, StitchingMethodHint> res = GetPositionAndStitchingHintForDimension( imageDimension );
            return res.Item1;
        }

        public Tuple<Int32, StitchingMethodHint> GetPositionAndStitchingHintForDimension(ImageDimension imageDimension)
        {
            // Linear scan in list order that returns the first matching entry; an empty plane
            // always throws.
            foreach (DimensionPositionCombination dimPos in this)
            {
                if (dimPos.ImageDimension == imageDimension)
                {
                    return new Tuple<int,StitchingMethodHint>( dimPos.Position, dimPos.StitchingMethodHint );
                }
            }
            throw new ArgumentException("The specified image-dimension is not found");
        }

        /// <summary>
        /// Removes the specified image dimension from this reference plane. Returns true if the dimension was contained in this plane.
        /// </summary>
        public bool RemoveDimension(ImageDimension dim)
        {
            bool Found = false;

            // Restarting at index 0 after each removal removes every entry for the dimension, at
            // quadratic cost when many entries match. Found reports whether at least one entry was
            // removed.
            for (int i = 0; i < Count; i++)
            {
                if (this[i].ImageDimension == dim)
                {
                    RemoveAt(i);

                    //Get around the fact that removing a the item might change the index of any subsequent item,
                    //we simply check the hole list all over when we have removed an Element
                    i = -1;

                    Found = true;
                }
            }

            return Found;
        }
    }
}
