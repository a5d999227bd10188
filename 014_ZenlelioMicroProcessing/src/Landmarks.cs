/*
 * Holds landmark points for one view, together with a reference view id, and fits an affine matrix
 * between these points and another set's points. The owning container is held weakly. When it is a
 * live TransformableItems, its Resolution scales both point sets before the fit. Points come from
 * the three-argument constructor or LoadFromXml, and SaveToXml writes them back in order.
 */
#region Using directives

using System;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro;
#endregion

namespace Zenlelio.Micro.Processing
{
    /// <summary>
	/// Provide a collection of 'landmarks' that can be used to calculate a affine matrix.
	/// </summary>
    public class Landmarks : IXPersistable
    {
        /// <summary>
        /// Held weakly so the landmarks do not keep their container alive.
        /// </summary>
        WeakReference container;

        private Vector[] points;
        int referenceView;

        /// <summary>
		/// Constructs a Landmarks instance.
		/// </summary>
		/// <param name="container"></param>
		/// <param name="referenceView"></param>
        public Landmarks(object container, int referenceView)
        {
            // This constructor leaves points null, so GetMatrix and SaveToXml throw
            // NullReferenceException until LoadFromXml fills them.
            this.container = new WeakReference(container);
            this.referenceView = referenceView;
        }

        /// <summary>
		/// Constructs a Landmarks instance.
		/// </summary>
        public Landmarks(object container, int referenceView, Vector[] points)
        {
            this.container = new WeakReference(container);
            this.referenceView = referenceView;
            // The array is stored as given, so later changes to it show through Points.
            this.points = points;
        }

        /// <summary>
		/// Returns the tie points.
		/// </summary>
        public Vector[] Points
        {
            get { return points; }
        }

        /// <summary>
		/// Returns the reference view id.
		/// </summary>
        public int ReferenceView
        {
            get { return referenceView; }
        }

       

        public Resolution Resolution
        {
            get
            {
                // Returns null when the container was collected or is not a TransformableItems;
                // GetMatrix then uses raw coordinates.
                if(container.Target is TransformableItems)
                {
                    return (container.Target as TransformableItems).Resolution;
                }

                return null;
            }
        }
 
        /// <summary>
		/// Calculates the affine transformation from calibration points.
		/// </summary>
		/// <param name="numberOfDimenstions">Required dimension of the result matrix.</param>
        /// <param name="referenceLandmarks"> </param>
		/// <returns>Affine transform matrix.</returns>
        public Matrix GetMatrix(int numberOfDimenstions, Landmarks referenceLandmarks)
        {
            // Points are paired by position, and only the first nl pairs are used. At least
            // dimension + 1 pairs are required, matching the dimension + 1 columns of p. For
            // dimension values other than 2 or 3, no minimum is checked.
            int nl = Math.Min(points.Length, referenceLandmarks.points.Length);
            if ((numberOfDimenstions == 3 && nl < 4) || (numberOfDimenstions == 2 && nl < 3))
                return null;

            Vector[] pos2d = null;
            Vector[] ref2d = null;

            if (this.Resolution != null)
            {
                // This instance's Resolution also scales the reference points.
                pos2d = this.Resolution.ScaleViewPoints(points, false);
                ref2d = this.Resolution.ScaleViewPoints(referenceLandmarks.points, false);
            }
            else
            {
                pos2d = this.points;
                ref2d = referenceLandmarks.points;
            }

            // Each row of p holds one reference point with a trailing 1, so the fit includes an
            // offset column; q holds the matching point of this set. Example: 3D with 4 pairs
            // gives p as 4x4 and q as 4x3.
            Matrix p = new Matrix(nl, numberOfDimenstions + 1);
            Matrix q = new Matrix(nl, numberOfDimenstions);

            for (int i = 0; i < nl; i++)
			{
				for (int k = 0; k < numberOfDimenstions; k++)
                {
                    p[i, k] = ref2d[i][k];
                    q[i, k] = pos2d[i][k];
                }
                p[i, numberOfDimenstions] = 1;
            }

            var xx = p ^ p;
            xx.Inverse();
            var yx = p ^ q;
            var sol = xx * yx;
            sol.Transpose();

            return sol.GetZisAffineMatrix(numberOfDimenstions);
        }

        #region IXPersistable Members

        /// <summary>
        /// LoadFromXml
        /// </summary>
        /// <param name="st"></param>
        public void LoadFromXml(IXStorage st)
        {
            IXStorage[] el = st.GetElements();
            // Replaces any current points with one Vector per child element, in document order;
            // element names are not read.
            points = new Vector[el.Length];
            for (int i = 0; i < el.Length; i++)
            {
                points[i] = new Vector();
                points[i].LoadFromXml(el[i]);
            }
        }

        /// <summary>
        /// SaveToXml
        /// </summary>
        /// <param name="st"></param>
        public void SaveToXml(IXStorage st)
        {
            // Elements are named p1, p2, ..., counting from 1.
            for (int i = 0; i < points.Length; i++)
                points[i].SaveToXml(st.OpenElement("p" + (i + 1)));
        }

        #endregion
    }
}
