/*
 * Runs one registration step for a pair of 2D images by chaining four helpers. A boolean
 * intersection builds a mask of pixels valid in both difference images. An optional gradient and
 * Hessian pass follows, then a merit pass that yields the gradient vector, norm and chi-squared.
 * The forwarded properties keep the merit and Hessian helpers configured alike, since both must
 * read the same tile, origin and evaluation kind. Execute owns every temporary image it creates
 * and disposes them on exit.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing;
using CyriTix.Primitives;
using CyriTix;
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Computes information necessary
    /// for registration and optional
    /// estimation of the hessian 
    /// </summary>
    public class Registration2d : ImageProcessingPrimitive2d
    {
        /// <summary>
        /// Gradient2d is pinned to two-dimensional processing here; the other helpers keep their
        /// defaults until the forwarded properties are set.
        /// </summary>
        public Registration2d()
        {
            merit2d = new Merit2d();
            bool2d = new DyadicBoolean2d();
            hessian2d = new Hessian2d();
            gradient2d = new Gradient2d();
            gradient2d.Dimension = ProcessingDimensions.XY;
        }

        private DyadicBoolean2d bool2d;
        private Merit2d merit2d;
        private Hessian2d hessian2d;
        private Gradient2d gradient2d;

        /// <summary>
        /// Only GetBorder2d reads this flag; Execute decides whether to build gradients from the
        /// image counts, so callers must set both to match.
        /// </summary>
        public bool CreateGradients { get; set; }
        
        #region Forwarded Properties
        
        [FunctionProperty]
        [FunctionPropertySortKey(10)]
        public TileContext TileContext
        {
            get { return merit2d.TileContext; }
            // Merit and Hessian get the same tile so their sums cover identical pixels; the Norm
            // comparison at the end of Execute relies on this.
            set{ merit2d.TileContext = value; hessian2d.TileContext = value;}
        }

        [FunctionProperty]
        [FunctionPropertySortKey(20)]
        public EvaluationKind MeritKind
        {
            get{ return merit2d.MeritKind; }
            // One setting drives both evaluators, so the Hessian is always built for the same kind
            // of merit that is being scored.
            set{ merit2d.MeritKind = value; hessian2d.HessianKind = value;}
        } 
        

        [DataOutput("Gradient")]
        public Vector Gradient
        {
            get { return merit2d.Gradient; }
        }


        [DataOutput("Norm")]
        public double Norm
        {
            get { return merit2d.Norm; }
        }


        [DataOutput("ChiSquared")]
        public double ChiSquared
        {
            get { return merit2d.ChiSquared; }
        }


        [DataOutput("Hessian")]
        public Matrix Hessian
        {
            // Comes from the Hessian helper, which runs only when gradients are created; after a
            // run with a supplied gradient this still holds the previous result.
            get { return hessian2d.Hessian; }
        }


        [FunctionProperty]
        [FunctionPropertySortKey(30)]
        public Vector Origin
        {
            get { return merit2d.Origin; }
            set 
            { 
                merit2d.Origin = value;
                hessian2d.Origin = value;
            }
        }

        [FunctionProperty]
        [FunctionPropertySortKey(40)]
        public double ExpGamma
        {
            get{ return merit2d.ExpGamma; }
            // Only the merit evaluator uses this value; the Hessian is unaffected.
            set{ merit2d.ExpGamma = value; } 
        }

        #endregion

        /// <summary>
        /// Four inputs with one output returns true: the gradient is written to the output and the
        /// Hessian is computed. Five inputs with no output returns false: the fifth input is a
        /// ready gradient. Any other combination throws.
        /// </summary>
        private bool CheckImages()
        {
            if(InputArray.Length == 4 && OutputArray.Length == 1) return true;
            if(InputArray.Length == 5 && OutputArray == null) return false;

            throw new ArgumentException("Wrong number of images");
        } 

        public override void Execute()
        {
            bool create = CheckImages();

            List<Image2d> temp = new List<Image2d>();

            Image2d source = InputArray[0];
            Image2d destination = InputArray[1];
            Image2d diff  = InputArray[2];
            Image2d diff2 = InputArray[3];
            Image2d gradient = create ? OutputArray[0] : InputArray[4];

            try
            {
                Image2d mask = new Image2d();
                // Only the layout of the first difference image is taken; the intersection below
                // fills its pixels.
                mask.InitializeFrom(diff, Image2dInitializeModes.Extent);  // empty border!
                temp.Add(mask);

                IFunctionExecuteSite saveSite = ExecuteSite;
                // Helpers receive a wrapper that hides their own progress; overall progress goes
                // only through saveSite, one tick per stage.
                ExecuteSite = new NoProgressExecuteSite(ExecuteSite);

                // Two stages always run (mask and merit); creation adds gradient, border removal
                // and Hessian, e.g. 2 + 3 = 5 ticks.
                int totalProgress = 2;
                int currentProgress = 0;

                if(create)
                    totalProgress+=3;

                saveSite.SetProgress(currentProgress, totalProgress, "Registration ...");

                bool2d.Operation = BooleanOperation.And;
                bool2d.ExecuteSite = ExecuteSite;
                // A pixel enters the mask only where it is set in both difference images, so later
                // sums use just the overlap.
                bool2d.Execute(diff, diff2, mask);
                bool2d.ExecuteSite = null;
                saveSite.SetProgress(++currentProgress, totalProgress, null);

                if (create)
                {
                    gradient2d.ExecuteSite = ExecuteSite;
                    // Runs while source still carries its border, since the gradient needs
                    // neighbours beyond the edge (see GetBorder2d).
                    gradient2d.Execute(source, gradient);
                    gradient2d.ExecuteSite = null;
                    saveSite.SetProgress(++currentProgress, totalProgress, null);

                    // Source and destination are swapped for border-free copies so they line up
                    // with the borderless mask in the Hessian and merit passes; the copies go into
                    // temp for disposal.
                    if (source.Border != Image2dBorder.Empty)
                    {
                        Image2d src = new Image2d();
                        src.InitializeFrom(source, Image2dInitializeModes.CopyContent); // empty border
                        temp.Add(src);
                        source = src;

                        Image2d dst = new Image2d();
                        dst.InitializeFrom(destination, Image2dInitializeModes.CopyContent); // empty border
                        temp.Add(dst);
                        destination = dst;
                    }
                    saveSite.SetProgress(++currentProgress, totalProgress, null);


                    hessian2d.ExecuteSite = ExecuteSite;
                    hessian2d.Execute(new Image2d[] {source, gradient, mask}, null);
                    hessian2d.ExecuteSite = null;
                    saveSite.SetProgress(++currentProgress, totalProgress, null);
                }

                merit2d.ExecuteSite = ExecuteSite;
                // Input order is fixed: source, destination, gradient, mask.
                merit2d.Execute(new Image2d[] {source, destination, gradient, mask}, null);
                merit2d.ExecuteSite = null;
                saveSite.SetProgress(++currentProgress, totalProgress, null);


                // Only checked when the Hessian ran in this call; both helpers sum over the same
                // mask, so their norms must agree exactly.
                if (create && merit2d.Norm != hessian2d.Norm)       // should never happen
                    throw new ArgumentException("Algorithmic problem");
            }
            finally
            {
                // Runs even on exceptions; temp holds only images created here, never the
                // caller's.
                foreach (Image2d image in temp)
                    image.Dispose();

                temp.Clear();
            }
        }

        public override Image2dBorder GetBorder2d()
        {
            if(!CreateGradients)
                return Image2dBorder.Empty;

            // One reflected pixel on each side gives the gradient step its neighbours at the image
            // edge.
            return new Image2dBorder(1, BorderMode.Reflect);
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return merit2d.SupportsInputPixelType(pixelType); // can also handle GrayComplex32
        }
    }
}
