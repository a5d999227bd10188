/*
 * Performs the 3D counterpart of the registration step. It builds an overlap mask, optionally
 * computes the gradient volume and Hessian, then evaluates merit, gradient vector, norm and
 * chi-squared over the masked voxels. The forwarded properties keep Merit3d and Hessian3d on the
 * same block, origin and evaluation kind. Images created during Execute are collected and disposed
 * when it ends.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Processing.Numerics;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using CyriTix;
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Primitives
{
    public class Registration3d : ImageProcessingPrimitive3d
    {
        public Registration3d()
        {
            merit3d = new Merit3d();
            bool2d = new DyadicBoolean2d();
            hessian3d = new Hessian3d();
            gradient3d = new Gradient3d();
            // Only the gradient helper needs its dimension set; the mask is built slice by slice
            // with a 2D boolean helper.
            gradient3d.Dimension = ProcessingDimensions.XYZ;
        }

        DyadicBoolean2d bool2d;
        Merit3d merit3d;
        Hessian3d hessian3d;
        Gradient3d gradient3d;

        public bool CreateGradients { get; set; }

        #region Forwarded Properties

        [FunctionProperty]
        [FunctionPropertySortKey(10)]
        public BlockContext BlockContext
        {
            get { return merit3d.BlockContext; }
            // Merit and Hessian must sum over the same block for the norm comparison at the end of
            // Execute to hold.
            set { merit3d.BlockContext = value; hessian3d.BlockContext = value;}
        }

        [FunctionProperty]
        [FunctionPropertySortKey(20)]
        public EvaluationKind MeritKind
        {
            get { return merit3d.MeritKind; }
            // Sets the evaluation kind for both helpers at once.
            set { merit3d.MeritKind = value; hessian3d.HessianKind = value;} }


        [DataOutput("Gradient")]
        public Vector Gradient
        {
            get { return merit3d.Gradient; }
        }


        [DataOutput("Norm")]
        public double Norm
        {
            get { return merit3d.Norm; }
        }


        [DataOutput("ChiSquared")]
        public double ChiSquared
        {
            get { return merit3d.ChiSquared; }
        }


        [DataOutput("Hessian")]
        public Matrix Hessian
        {
            // Not refreshed when a gradient is supplied as the fifth input, because the Hessian
            // helper then does not run.
            get { return hessian3d.Hessian; }
        }

        [FunctionProperty]
        [FunctionPropertySortKey(30)]
        public Vector Origin
        {
            get { return merit3d.Origin; }
            set
            {
                merit3d.Origin = value;
                hessian3d.Origin = value;
            }
        }

        [FunctionProperty]
        [FunctionPropertySortKey(40)]
        public double ExpGamma
        {
            get { return merit3d.ExpGamma; }
            // Affects only the merit evaluation.
            set { merit3d.ExpGamma = value; }
        }



        #endregion

        public override void Execute()
        {
            bool create = CheckImages();

            List<Image3d> temp = new List<Image3d>();

            Image3d source = InputArray[0];
            Image3d destination = InputArray[1];
            Image3d diff = InputArray[2];
            Image3d diff2 = InputArray[3];
            Image3d gradient = create ? OutputArray[0] : InputArray[4];

            try
            {
                Image3d mask = new Image3d();
                // Takes only the layout of the first difference volume; the loop below fills every
                // slice.
                mask.InitializeFrom(diff, Image3dInitializeModes.Extent);
                temp.Add(mask);
                bool2d.Operation = BooleanOperation.And;

                // Each z slice is intersected separately, e.g. a volume of depth 40 needs 40
                // calls; a voxel enters the mask only if it is set in both difference volumes.
                for (int i = 0; i < diff.Depth; ++i)
                {
                    bool2d.ExecuteSite = ExecuteSite;
                    bool2d.Execute(diff[i], diff2[i], mask[i]);
                    bool2d.ExecuteSite = null;
                }


                if (create)
                {
                    gradient3d.ExecuteSite = ExecuteSite;
                    // Computed before the border is dropped, because the gradient reads neighbours
                    // beyond the volume edge.
                    gradient3d.Execute(source, gradient);
                    gradient3d.ExecuteSite = null;

                    // Border-free copies align source and destination with the borderless mask;
                    // both are tracked in temp for disposal.
                    if (source.Border != Image3dBorder.Empty)
                    {
                        Image3d src = new Image3d();
                        src.InitializeFrom(source, Image3dInitializeModes.CopyContent); // empty border
                        temp.Add(src);
                        source = src;

                        Image3d dst = new Image3d();
                        dst.InitializeFrom(destination, Image3dInitializeModes.CopyContent); // empty border
                        temp.Add(dst);
                        destination = dst;
                    }


                    hessian3d.ExecuteSite = ExecuteSite;
                    hessian3d.Execute(new Image3d[] { source, gradient, mask }, null);
                    hessian3d.ExecuteSite = null;
                }

                merit3d.ExecuteSite = ExecuteSite;
                // Input order is source, destination, gradient, mask.
                merit3d.Execute(new Image3d[] { source, destination, gradient, mask }, null);
                merit3d.ExecuteSite = null;

                // Both sums run over the same mask, so differing norms mean the two helpers
                // disagree.
                if (create && merit3d.Norm != hessian3d.Norm)
                    throw new ArgumentException("Algorithmic problem");
            }
            finally
            {
                foreach (Image3d image in temp)
                    image.Dispose();

                temp.Clear();
            }
        }

        public override Image3dBorder GetBorder3d()
        {
            if (!CreateGradients)
                return Image3dBorder.Empty;

            // A one-voxel reflected border serves the gradient step.
            return new Image3dBorder(1, BorderMode.Reflect);
        }


        /// <summary>
        /// Returns true for four inputs and one output, where the gradient is created. Returns
        /// false for five inputs and no output, where the gradient is given. Throws otherwise.
        /// </summary>
        private bool CheckImages()
        {
            if (InputArray.Length == 4 && OutputArray.Length == 1) return true;
            if (InputArray.Length == 5 && OutputArray == null) return false;

            throw new ArgumentException("Wrong number of images");
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return merit3d.SupportsInputPixelType(pixelType); // can also handle GrayComplex32
        }
    }
}
