/*
 * Describes one corner found by the Harris detector: its eigenvalue, which ranks its strength, and
 * its position, plus fields for a transformed position, an orientation and a descriptor.
 */
using System;
using System.Windows;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Processing
{
    public class HarrisCorner : IComparable<HarrisCorner>
    {
        #region Properties

        /// <summary>
        /// Gets or sets the value of the Eigen of this corner
        /// </summary>
        public double EigenValue
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the orgial position of this corner
        /// </summary>
        public Point Position
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the position after transformed
        /// </summary>
        public Point TransformedPosition
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the orientation of this corner
        /// </summary>
        public float Orientation
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the descriptor of this corner
        /// </summary>
        public PointDescriptor Descriptor
        {
            get;
            set;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Orders corners by EigenValue ascending, so List.Sort puts the strongest corners last. A
        /// null other counts as smaller, so nulls sort first.
        /// </summary>
        public int CompareTo(HarrisCorner other)
        {
            if (other == null)
            {
                return 1;
            }
            // Equal eigenvalues compare as 0, so their relative order after the unstable List.Sort
            // is not fixed.
            return this.EigenValue.CompareTo(other.EigenValue);

        }

        #endregion


    }
}
