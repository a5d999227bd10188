/*
 * Builds a six-value descriptor of the local neighbourhood of each point in a view and matches
 * descriptors between two views to get point pairs. A seeded random-sample consensus filters the
 * pairs, and a least-squares affine matrix is fitted to the ones that remain. If the owning
 * TransformableItems has a Resolution, points are scaled through it on the way in, and Values
 * scales them back on the way out. GetPairs links the steps: each reference descriptor is looked
 * up in a KD-tree of this view's descriptors, then GetRansacPairs prunes the result.
 * EstimateScalingError searches for the axial scale that gives the most distinct matches. Parallel
 * loops split the work into processor-count stripes and stop early when cancellation is pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// A point together with the six descriptor values that GetPointDescriptorArray computes from
    /// its neighbourhood.
    /// </summary>
    public struct PointDescriptor
    {
        public Zenlelio.Micro.Processing.Numerics.Vector Descriptor;
        public Zenlelio.Micro.Processing.Numerics.Vector Point;
        public PointDescriptor(Zenlelio.Micro.Processing.Numerics.Vector point, Zenlelio.Micro.Processing.Numerics.Vector descriptor)
        {
            Point = point;
            Descriptor = descriptor;
        }
    }
    public class Points : Zenlelio.Micro.IXPersistable
    {
        /// <summary>
        /// Weak, so this object does not keep its container alive; Resolution returns null once the
        /// container is gone or is not a TransformableItems.
        /// </summary>
        System.WeakReference container;

        /// <summary>
        /// Ratio-test factor for GetPairs: a match is kept only when the second-best descriptor is
        /// more than this many times farther away than the best.
        /// </summary>
        double threshold = 10.0;
        double inlierRatio = 0.8; // perentage of correct pairs after ransac elimination
        double tolerance = 0.025; // radius eliminating outliers in ransac
        int numIterations = 100; // number of random iterations to determine best ransac set

        /// <summary>
        /// Stored points converted back through Resolution, built lazily by Values.
        /// </summary>
        Zenlelio.Micro.Processing.Numerics.Vector[] pointsCache;
        PointDescriptor[] pointDescriptors;
        /// <summary>
        /// Taken from the container when it is a TransformableItems. Every parallel loop polls
        /// CancellationPending on it; null means no cancellation.
        /// </summary>
        Zenlelio.Micro.IFunctionExecuteSite site;

        public Points(object container)
        {
            this.container = new WeakReference(container);
            if (container is TransformableItems)
                site = (container as TransformableItems).ExecuteSite;
        }

        public Points(object container, Zenlelio.Micro.Processing.Numerics.Vector[] points)
        {
            this.container = new WeakReference(container);
            if (container is TransformableItems)
                site = (container as TransformableItems).ExecuteSite;


            // Points are scaled through Resolution before descriptors are built, so stored points
            // and descriptors are in that scaled space. Fewer than four points, or points that are
            // not 2-D or 3-D, leave the descriptor array null.
            if (Resolution != null)
            {
                var temp = Resolution.ScaleViewPoints(points, false);
                pointDescriptors = GetPointDescriptorArray(temp, site);
            }
            else
                pointDescriptors = GetPointDescriptorArray(points, site);
        }

        #region Properties
        /// <summary>
        /// Returns the stored points scaled back through Resolution with the reverse flag. The
        /// cache is rebuilt when it is empty or its length differs from the descriptor count.
        /// Points that got no descriptor are not included, so the result can be shorter than the
        /// input.
        /// </summary>
        public Zenlelio.Micro.Processing.Numerics.Vector[] Values
        {
            get
            {
                if (pointDescriptors == null || pointDescriptors.Length == 0)
                    return null;

                if (Resolution == null && pointsCache != null)
                    return pointsCache;

                if (pointsCache == null || pointsCache.Length != pointDescriptors.Length)
                {
                    pointsCache = new Zenlelio.Micro.Processing.Numerics.Vector[pointDescriptors.Length];
                    for (int i = 0; i < pointDescriptors.Length; i++)
                        pointsCache[i] = pointDescriptors[i].Point;
                    if (Resolution != null)
                        pointsCache = Resolution.ScaleViewPoints(pointsCache, true);
                }
                return pointsCache;
            }
        }
        public PointDescriptor[] PointDescriptorValues { get { return pointDescriptors; } }
        public double Threshold
        {
            set
            {
                this.threshold = value;
            }
            get
            {
                return this.threshold;
            }
        }
        public int NIterations { get { return numIterations; } set { numIterations = value; } }
        public int NPairs { get; private set; }

        public double InlierRatio { get { return inlierRatio; } set { inlierRatio = value; } }
        public double Tolerance { get { return tolerance; } set { tolerance = value; } }

        public Resolution Resolution 
        {
            get 
            {
                if(this.container.Target is TransformableItems){
                    TransformableItems items = this.container.Target as TransformableItems;
                    return items.Resolution;
                }
                else
                    return null;
            } 
        }
        #endregion

        // returns all point descriptors in a view in a single list
        public static PointDescriptor[] GetPointDescriptorArray(Zenlelio.Micro.Processing.Numerics.Vector[] viewPoints, Zenlelio.Micro.IFunctionExecuteSite site)
        {
            // Every descriptor needs four neighbours, so fewer than four points, or a dimension
            // other than 2 or 3, gives null.
            if (viewPoints.Length < 4)
                return null;

            if (viewPoints[0].Length < 2 || viewPoints[0].Length > 3)
                return null;

            if (viewPoints.Length < 3 || (viewPoints.Length == 3 && viewPoints[0].Length != 2))
                return null;


            List<PointDescriptor> res = new List<PointDescriptor>();
            int numDim = viewPoints[0].Length;

            // A point the tree rejects on insert is left out of the tree, but it can still get its
            // own descriptor below.
            Zenlelio.Micro.Processing.DataStructures.KDTree kd = new Zenlelio.Micro.Processing.DataStructures.KDTree(numDim);
            foreach (Zenlelio.Micro.Processing.Numerics.Vector point in viewPoints)
            {
                try
                {
                    kd.Insert((double[])point, point);
                }
                catch
                { }
            }

            // Each processor gets an equal stripe, and the last stripe also takes the remainder.
            // With 10 points on 4 processors the stripes are 0-1, 2-3, 4-5 and 6-9. With fewer
            // points than processors, the last stripe takes all of them.
            int stratumSize = viewPoints.Length / Environment.ProcessorCount;

            System.Threading.Tasks.Parallel.For(0, Environment.ProcessorCount, (i, loopState) =>
            {
                int start = i * stratumSize;
                int end = start + stratumSize;
                if (i == Environment.ProcessorCount - 1)
                    end = viewPoints.Length;

                for (int p = start; p < end; p++)
                {
                    if ((site != null) && site.CancellationPending)
                    {
                        loopState.Break();
                        return;
                    }

                    object[] nearest = kd.Nearest((double[])viewPoints[p], 4);

                    // The first returned neighbour becomes the origin and the other three become
                    // offsets from it. A point with fewer than four neighbours gets no descriptor.
                    // 2-D offsets are padded with a zero z so that the cross products work.
                    if (nearest.Length == 4)
                    {
                        Zenlelio.Micro.Processing.Numerics.Vector[] neighbourhood = new Zenlelio.Micro.Processing.Numerics.Vector[nearest.Length];
                        neighbourhood[0] = nearest[0] as Zenlelio.Micro.Processing.Numerics.Vector;
                        for (int j = 1; j < 4; j++)
                        {
                            neighbourhood[j] = (nearest[j] as Zenlelio.Micro.Processing.Numerics.Vector) - neighbourhood[0];
							
							if(numDim == 2){
								neighbourhood[j] = new Zenlelio.Micro.Processing.Numerics.Vector(new double[]{neighbourhood[j][0], neighbourhood[j][1], 0});
							}
						}
						
                        // Builds a local frame: v1 points towards the fourth neighbour, v2 is
                        // normal to v1 and the first offset and is flipped to the side of the
                        // second offset, and v3 completes the frame. Because the frame follows the
                        // neighbours, coordinates taken in it do not change when the whole view is
                        // rotated.
                        Zenlelio.Micro.Processing.Numerics.Vector v1 = neighbourhood[3] /neighbourhood[3].Norm();
                        Zenlelio.Micro.Processing.Numerics.Vector v2 = neighbourhood[1].CrossProduct(v1);
                        v2 = v2 / v2.Norm();

                        if (v2.DotProduct(neighbourhood[2]) < 0)
                            v2 = v2 * -1.0;

                        Zenlelio.Micro.Processing.Numerics.Vector v3 = v2.CrossProduct(v1);
                        v3 = v3 / v3.Norm();

                        // Length of the fourth offset, which becomes the first descriptor value.
                        double norm = neighbourhood[3].Norm();

                        double[,] m = {{v1[0],v3[0], v2[0]},
                                            {v1[1],v3[1], v2[1]},
                                            {v1[2],v3[2], v2[2]}};
                        Zenlelio.Micro.Processing.Numerics.Matrix mtemp = new Zenlelio.Micro.Processing.Numerics.Matrix(m);
                        // Inverse works in place; if the frame cannot be inverted, the point is
                        // skipped and gets no descriptor.
                        try
                        {
                            mtemp.Inverse();
                        }
                        catch {
                            continue;
                        }
                        // Offsets of the first and second neighbours expressed in the frame. The
                        // first offset is perpendicular to v2 by construction, so its third
                        // coordinate is zero and only a2 and b2 are kept.
                        Zenlelio.Micro.Processing.Numerics.Matrix w2 = mtemp * (Zenlelio.Micro.Processing.Numerics.Matrix)neighbourhood[1];
                        Zenlelio.Micro.Processing.Numerics.Matrix w3 = mtemp * (Zenlelio.Micro.Processing.Numerics.Matrix)neighbourhood[2];

                        double a2 = w2[0, 0];
                        double b2 = w2[1, 0];
                        double a3 = w3[0, 0];
                        double b3 = w3[1, 0];
                        double c3 = w3[2, 0];                        

                        // Several threads append to the list, so it is locked, and the order of
                        // the result varies from run to run.
                        lock (res)
                        {
							res.Add(new PointDescriptor(viewPoints[p], new Zenlelio.Micro.Processing.Numerics.Vector(new double[] { norm, a2, b2, a3, b3, c3 })));
                       }
                    }
                }
            });
            return res.ToArray();
        }

        /// <summary>
        /// Outputs copies of the matched points after consensus filtering: a holds this view's
        /// points and b the reference's. Both stay null when either view has no descriptors.
        /// </summary>
        public void GetPointPairs(Points referencePoints, out Zenlelio.Micro.Processing.Numerics.Vector[] a, out Zenlelio.Micro.Processing.Numerics.Vector[] b)
        {
            a = null;
            b = null;

            List<Pairs> pairs = GetPairs(referencePoints);
            if (pairs != null)
            {
                a = new Zenlelio.Micro.Processing.Numerics.Vector[pairs.Count];
                b = new Zenlelio.Micro.Processing.Numerics.Vector[pairs.Count];

                for (int i = 0; i < pairs.Count; i++)
                {
                    a[i] = new Zenlelio.Micro.Processing.Numerics.Vector((double[])pairs[i].A.Point);
                    b[i] = new Zenlelio.Micro.Processing.Numerics.Vector((double[])pairs[i].B.Point);
                }
            }          
        }

        /// <summary>
        /// The returned matrix maps reference points onto this view's points. It is null when
        /// either view lacks descriptors or too few pairs remain.
        /// </summary>
        public Zenlelio.Micro.Processing.Numerics.Matrix GetMatrix(Points referencePoints)
        {
            List<Pairs> pairs = GetPairs(referencePoints);
            if (pairs != null)
                return GetMatrix(pairs);

            return null;
        }

        public Zenlelio.Micro.Processing.Numerics.Matrix[] GetMatrix()
        {
            TransformableItems ti = container.Target as TransformableItems;
            List<Pairs> allpairs = new List<Pairs>();
            foreach (View view in ti)
            {
                if (this != view.Points)
                {
                    List<Pairs> pairs = GetPairs(view.Points);
                    foreach (Pairs pair in pairs)
                        if (!allpairs.Contains(pair))
                            allpairs.Add(pair);
                }
            }
            return null;
        }

        /// <summary>
        /// A holds this view's descriptor and B the reference's; Contains uses the default struct
        /// equality on these fields.
        /// </summary>
        private struct Pairs
        {
            public PointDescriptor A;
            public PointDescriptor B;

            public Pairs(PointDescriptor a, PointDescriptor b)
            {
                A = a;
                B = b;
            }
        }

        /// <summary>
        /// Least-squares affine fit: each row of X is a reference point followed by 1, and each row
        /// of Y is the matching point of this view. X ^ X and X ^ Y are used as the normal-equation
        /// products, and the result is transposed. At least numDim + 1 pairs are needed: three in
        /// 2-D, four in 3-D.
        /// </summary>
        Zenlelio.Micro.Processing.Numerics.Matrix GetMatrix(List<Pairs> pairs)
        {
            int numPairs = pairs.Count;
            if (numPairs <= 0)
                return null;

            if ((pairs[0].A.Point.Length == 3 && numPairs < 4) || (pairs[0].A.Point.Length == 2 && numPairs < 3))
                return null;

            int numDim = pairs[0].A.Point.Length;

            Zenlelio.Micro.Processing.Numerics.Matrix X = new Zenlelio.Micro.Processing.Numerics.Matrix(numPairs, numDim + 1);
            Zenlelio.Micro.Processing.Numerics.Matrix Y = new Zenlelio.Micro.Processing.Numerics.Matrix(numPairs, numDim);

            for (int i = 0; i < numPairs; i++)
            {
                for (int j = 0; j < numDim; j++)
                {
                    X[i, j] = pairs[i].B.Point[j];
                    Y[i, j] = pairs[i].A.Point[j];
                }
                X[i, numDim] = 1.0;
            }

            Zenlelio.Micro.Processing.Numerics.Matrix m = X ^ X;
            m.Inverse();
            Zenlelio.Micro.Processing.Numerics.Matrix modelMatrix = m * (X ^ Y);
            modelMatrix.Transpose();

            return modelMatrix.GetZisAffineMatrix(numDim);
        }

        private List<Pairs> GetRansacPairs(List<Pairs> pairs, int numIterations, double tolerance, double inlierRatio)
        {
            // Returns the input unchanged when it is empty, when no iterations are requested, or
            // when it holds no more pairs than one minimal sample of numDim + 1.
            if (pairs.Count == 0 || numIterations == 0)
                return pairs;

            int numDim = pairs[0].A.Point.Length;
            if (pairs.Count <= numDim + 1)
                return pairs;

            // GetPairs collects pairs in thread order. Sorting by A's first coordinate fixes their
            // order before the seeded draws, so repeated runs pick the same samples, apart from
            // ties.
            pairs.Sort((Pairs x, Pairs y) =>
            {
                double f1 = x.A.Point[0];
                double f2 = y.A.Point[0];
                if (f1 < f2)
                    return -1;
                else if (f1 > f2)
                    return 1;
                return 0;
            });


            List<Pairs> maxDataset = new List<Pairs>();
            Random rnd = new Random(0);
            // Squared once here, the form in which diff is compared; 0.025 becomes 0.000625.
            tolerance *= tolerance;
            for (int i = 0; i < numIterations; i++)
            {
                List<Pairs> data = new List<Pairs>();
                // Draws numDim + 1 distinct pairs, the fewest that fix an affine matrix, and fits
                // a matrix to them.
                while (data.Count < numDim + 1)
                {
                    int index = rnd.Next(0, pairs.Count);
                    if (!data.Contains(pairs[index]))
                    {
                        data.Add(pairs[index]);
                    }
                }

                Zenlelio.Micro.Processing.Numerics.Matrix matrix = GetMatrix(data);
                List<Pairs> dataset = new List<Pairs>();

                foreach (Pairs pair in pairs)
                {
                    Pairs p = pair;
                    Zenlelio.Micro.Processing.Numerics.Vector a = p.A.Point.Clone();
                    Zenlelio.Micro.Processing.Numerics.Vector b = p.B.Point.Clone();
                    // 2-D points are padded with a zero z and b gets a trailing 1, so b is in
                    // homogeneous form before the fitted matrix is applied and the result is
                    // compared with a.
                    if (b.Length == 2)
                    {
                        a.Append(new Zenlelio.Micro.Processing.Numerics.Vector(new double[]{0.0}));
                        b.Append(new Zenlelio.Micro.Processing.Numerics.Vector(new double[] { 0.0 }));
                    }
                    b.Append(new Zenlelio.Micro.Processing.Numerics.Vector(new double[] { 1.0 }));
                    double diff = ((matrix * ((Zenlelio.Micro.Processing.Numerics.Matrix)b)).GetVector(true) - a).DotProduct();
                    if (diff < tolerance)
                    {
                        if (!dataset.Contains(p))
                            dataset.Add(p);
                    }
                }

                // A larger consensus set replaces maxDataset, so maxDataset holds the largest
                // single set found.
                if (dataset.Count > maxDataset.Count)
                {
                    maxDataset.Clear();
                    foreach (Pairs dt in dataset)
                    {
                        if (!maxDataset.Contains(dt))
                            maxDataset.Add(dt);
                    }
                }
            }
            // The consensus set is used only if it holds at least inlierRatio of all pairs and
            // more than numDim of them; otherwise every pair is kept. Example: with 50 pairs and
            // ratio 0.8, 42 inliers (0.84) are returned, while 38 (0.76) gives back all 50.
            if (((double)maxDataset.Count / pairs.Count) >= inlierRatio)
            {
                if (maxDataset.Count > numDim)
                    return maxDataset;
                else
                    return pairs;
            }
            else
                return pairs;
        }


        /// <summary>
        /// Returns null when either view lacks descriptors. Each reference descriptor is compared
        /// with its two nearest descriptors in this view using L1 distance. With Threshold 10,
        /// distances 0.1 and 1.5 pass because 1.5 &gt; 1.0, while 0.1 and 0.8 do not.
        /// </summary>
        private List<Pairs> GetPairs(Points referencePoints)
        {
            List<Pairs> pairs = new List<Pairs>();

            Zenlelio.Micro.Processing.DataStructures.KDTree kd = GetPointDescriptorKDTree();
            if (kd == null || referencePoints == null || referencePoints.pointDescriptors == null)
                return null;
            
            PointDescriptor[] refs = referencePoints.pointDescriptors;

            int stratumSize = refs.Length / Environment.ProcessorCount;

            System.Threading.Tasks.Parallel.For(0, Environment.ProcessorCount, (i, loopState) =>
            {
                int start = i * stratumSize;
                int end = start + stratumSize;
                if (i == Environment.ProcessorCount - 1)
                    end = refs.Length;

                for (int p = start; p < end; p++)
                {
                    if ((site != null) && site.CancellationPending)
                    {
                        loopState.Break();
                        return;
                    }
                    PointDescriptor pd = refs[p];
                    object[] temp = kd.Nearest((double[])pd.Descriptor, 2);
                    PointDescriptor first = (PointDescriptor)temp[0];
                    PointDescriptor second = (PointDescriptor)temp[1];

                    double dist0 = (pd.Descriptor - first.Descriptor).Absolute().Sum();
                    double dist1 = (pd.Descriptor - second.Descriptor).Absolute().Sum();
                    if (dist1 > Threshold * dist0)
                    {
                        lock (pairs)
                        {
                            pairs.Add(new Pairs(first, pd));
                        }
                    }
                }
            });
            // NPairs records the count after filtering, the number that GetPointPairs and
            // GetMatrix then work with.
            List<Pairs> maxSet = GetRansacPairs(pairs, numIterations, tolerance, inlierRatio);
            NPairs = maxSet.Count;
            return maxSet;
        }


        /// <summary>
        /// Keys the tree on the six descriptor values; a descriptor the tree rejects on insert is
        /// left out.
        /// </summary>
        public Zenlelio.Micro.Processing.DataStructures.KDTree GetPointDescriptorKDTree()
        {
            if (pointDescriptors == null || pointDescriptors.Length == 0)
                return null;

            Zenlelio.Micro.Processing.DataStructures.KDTree res = new Zenlelio.Micro.Processing.DataStructures.KDTree(6);
            foreach (PointDescriptor pointDescriptor in pointDescriptors)
            {
                try
                {
                    res.Insert((double[])pointDescriptor.Descriptor, pointDescriptor);
                }
                catch
                { }
            }
            return res;
        }

        /// <summary>
        /// Multiplies every stored point by scaleVector in parallel and builds fresh descriptors
        /// from the scaled points, so neighbourhoods are recomputed rather than old descriptors
        /// being rescaled.
        /// </summary>
        static PointDescriptor[] ScalePointDescriptorArray(PointDescriptor[] pointDescriptors, Zenlelio.Micro.Processing.Numerics.Vector scaleVector, Zenlelio.Micro.IFunctionExecuteSite site)
        {
            Zenlelio.Micro.Processing.Numerics.Vector[] scaledPoints = new Zenlelio.Micro.Processing.Numerics.Vector[pointDescriptors.Length];
            int stratumSize = pointDescriptors.Length / Environment.ProcessorCount;

            System.Threading.Tasks.Parallel.For(0, Environment.ProcessorCount, (i, loopState) =>
            {
                int start = i * stratumSize;
                int end = start + stratumSize;
                if (i == Environment.ProcessorCount - 1)
                    end = pointDescriptors.Length;

                for (int p = start; p < end; p++)
                {
                    if ((site != null) && site.CancellationPending)
                    {
                        loopState.Break();
                        return;
                    }
                    scaledPoints[p] = (pointDescriptors[p].Point * scaleVector);
                }
            });

            if (scaledPoints.Any(v => (object)v == null))
                return new PointDescriptor[0];
                        
            return GetPointDescriptorArray(scaledPoints, site);
        }


        /// <summary>
        /// Searches the axial scale between scaleMin and scaleMax by simulated annealing,
        /// maximising Functional's match count. Returns (1, 1, best scale), leaving x and y
        /// unscaled. This view and the reference are passed in the order in which Functional reads
        /// list[0] and list[1].
        /// </summary>
        public Zenlelio.Micro.Processing.Numerics.Vector EstimateScalingError(Points referencePoints, double scaleMin, double scaleMax, int globalSteps = 25)
        {
            Zenlelio.Micro.Processing.Numerics.Optimizer optimizer = new Zenlelio.Micro.Processing.Numerics.Optimizer(Functional);

            optimizer.Tolerance = 0.5;
            optimizer.GlobalSteps = globalSteps;
            optimizer.Method = Zenlelio.Micro.Processing.Numerics.Optimization.SimulatedAnnealing;

            double[] max = optimizer.FindGlobalMaximum(scaleMin, scaleMax, this, referencePoints);
            double[] res = { 1, 1, max[0] };

            return new Zenlelio.Micro.Processing.Numerics.Vector(res);
        }


        /// <summary>
        /// Scores a candidate z scale x. Both views' points are scaled by (1, 1, x) and their
        /// descriptors rebuilt. Each reference descriptor adds 1 when its second-nearest match in
        /// the current view is more than twice as far as its nearest; this uses a fixed factor 2,
        /// not Threshold. Returns 0 when cancelled or when either view has no descriptors.
        /// </summary>
        private static double Functional(double x, params object[] list)
        {
            Points currentView = list[0] as Points;
            Points referenceView = list[1] as Points;

            if (referenceView == null || currentView == null)
                return 0;

            Zenlelio.Micro.IFunctionExecuteSite site = currentView.site;
            PointDescriptor[] refs = referenceView.pointDescriptors;
            PointDescriptor[] currs = currentView.pointDescriptors;

            if (((site != null) && site.CancellationPending) || (refs == null) || (currs == null))
                return 0;

            object lockObj = new object();

            double scaleik = (double)x;
            double[] vector = {
								 1.0,
								 1.0,
								 scaleik};

            Zenlelio.Micro.Processing.Numerics.Vector scaleVector = new Zenlelio.Micro.Processing.Numerics.Vector(vector);

            PointDescriptor[] scaledCurrentPointDescriptors = ScalePointDescriptorArray(currs, scaleVector, site);
            PointDescriptor[] scaledReferencePointDescriptors = ScalePointDescriptorArray(refs, scaleVector, site);

            Zenlelio.Micro.Processing.DataStructures.KDTree kd = new Zenlelio.Micro.Processing.DataStructures.KDTree(6);

            foreach (PointDescriptor pd in scaledCurrentPointDescriptors)
            {
                try
                {
                    kd.Insert((double[])pd.Descriptor, pd);
                }
                catch
                {
                }
            }


            double res = 0;
            int stratumSize = scaledReferencePointDescriptors.Length / Environment.ProcessorCount;

            System.Threading.Tasks.Parallel.For(0, Environment.ProcessorCount, (i, loopState) =>
            {
                int start = i * stratumSize;
                int end = start + stratumSize;
                if (i == Environment.ProcessorCount - 1)
                    end = scaledReferencePointDescriptors.Length;

                for (int j = start; j < end; j++)
                {
                    if ((site != null) && site.CancellationPending)
                    {
                        loopState.Break();
                        return;
                    }
                    PointDescriptor pd = scaledReferencePointDescriptors[j];
                    object[] temp = kd.Nearest((double[])pd.Descriptor, 2);
                    PointDescriptor first = (PointDescriptor)temp[0];
                    PointDescriptor second = (PointDescriptor)temp[1];

                    double dist0 = (pd.Descriptor - first.Descriptor).Absolute().Sum();
                    double dist1 = (pd.Descriptor - second.Descriptor).Absolute().Sum();
                    if (dist1 > 2 * dist0)
                    {
                        lock (lockObj)
                        {
                            res += 1.0;
                        }
                    }
                }
            });
            return res;
        }


        #region XML
        /// <summary>
        /// Reads every child element as a point, in storage order and whatever its name, then
        /// rebuilds descriptors as the constructor does; only the points are stored.
        /// </summary>
        public void LoadFromXml(Zenlelio.Micro.IXStorage st)
        {
            Zenlelio.Micro.IXStorage[] elems = st.GetElements(null);
            this.pointDescriptors = new PointDescriptor[elems.Length];
            this.pointsCache = null;
            Zenlelio.Micro.Processing.Numerics.Vector[] viewPoints = new Zenlelio.Micro.Processing.Numerics.Vector[elems.Length];

            for (int z = 0; z < elems.Length; z++)
            {
                viewPoints[z] = new Zenlelio.Micro.Processing.Numerics.Vector();
                viewPoints[z].LoadFromXml(elems[z]);
            }

            if (Resolution != null)
            {
                var tmp = Resolution.ScaleViewPoints(viewPoints, false);
                pointDescriptors = GetPointDescriptorArray(tmp, site);
            }
            else
                pointDescriptors = GetPointDescriptorArray(viewPoints, site);
        }

        /// <summary>
        /// Writes the points, scaled back through Values, as elements p1, p2 and so on. Only points
        /// that got a descriptor are written, so a save can hold fewer points than were first
        /// given.
        /// </summary>
        public void SaveToXml(Zenlelio.Micro.IXStorage st)
        {
            if (pointDescriptors == null)
                return;
            for (int i = 0; i < pointDescriptors.Length; i++)
            {
                Values[i].SaveToXml(st.OpenElement("p" + (i + 1).ToString()));
            }
        }
        #endregion
    }

}
