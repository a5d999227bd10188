using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    public sealed class DualSideFusion : FusionTransform
    {
        private Zenlelio.Micro.Processing.Primitives.ProjectionMethod fusionMethod;

        public DualSideFusion()
        {
            Fusion = true;
            RoiThreshold = -1f;
            BlendingOverlap = 10;
            RegisterDimension = CyriTix.ImageDimension.I;
            Interpolation = Zenlelio.Micro.Processing.Numerics.Interpolation.Linear;
            FusionMethod = Zenlelio.Micro.Processing.Primitives.ProjectionMethod.Average;
        }

        [FunctionProperty]
        public override Zenlelio.Micro.Processing.Primitives.ProjectionMethod FusionMethod
        {
            get => fusionMethod;
            // The value is always kept here, but only Average and Maximum reach the base class.
            // For another method, such as WeightedDftAverage, the base keeps its previous method
            // and UseFusionTransform is false, so the projection path runs.
            set
            {
                fusionMethod = value;
                if (value == Zenlelio.Micro.Processing.Primitives.ProjectionMethod.Average ||
                    value == Zenlelio.Micro.Processing.Primitives.ProjectionMethod.Maximum)
                {
                    base.FusionMethod = value;
                }
            }
        }

        private bool UseFusionTransform => !FusionMatchesTotalBounds() &&
            (fusionMethod == Zenlelio.Micro.Processing.Primitives.ProjectionMethod.Average ||
             fusionMethod == Zenlelio.Micro.Processing.Primitives.ProjectionMethod.Maximum);

        protected override void PreExecuteOverride()
        {
            if (UseFusionTransform)
            {
                // Each registration is built from a new 3×4 Matrix and the shared two-element zero
                // vector, giving the base transform one entry per side. Base setup runs only on
                // this path.
                Vector vector = new Vector(new double[2]);
                TransformableItems items = new TransformableItems(null);
                items.AppendRegistration(new Matrix(3, 4, true), vector, vector, vector, 0);
                items.AppendRegistration(new Matrix(3, 4, true), vector, vector, vector, 0);
                TransformableItemsCollection = new TransformableItemsCollection { items };
                base.PreExecuteOverride();
            }
        }

        protected override void ExecuteCore()
        {
            if (!UseFusionTransform)
            {
                var frontalView = new OrthoView
                {
                    Input = Input,
                    Output = Output,
                    FrontalDimension = CyriTix.ImageDimension.I,
                    ViewDirection = Zenlelio.Micro.Processing.Primitives.ViewDirection.Frontal,
                    Method = fusionMethod,
                    Size = Input.Bounds.SizeI,
                    Start = 0
                };
                RunSubFunction(frontalView);
            }
            else
            {
                base.ExecuteCore();
            }
        }

        /// <summary>
        /// Returns true when there are no ROI bounds, no input or an empty list, or when every
        /// ROI's XY box Matches the input's; the first mismatch ends the loop. For a 512×512 input
        /// at the origin, one ROI of 0,0,512,512 gives true and one of 0,0,256,512 gives false.
        /// </summary>
        private bool FusionMatchesTotalBounds()
        {
            bool matches = true;
            if (FusionRoiBounds != null && Input != null)
            {
                var inputBounds = new CyriTix.SubsetBounds(Input.Bounds.StartX, Input.Bounds.StartY, Input.Bounds.SizeX, Input.Bounds.SizeY);
                foreach (var subsetBounds in FusionRoiBounds)
                {
                    var fusionBounds = new CyriTix.SubsetBounds(subsetBounds.StartX, subsetBounds.StartY, subsetBounds.SizeX, subsetBounds.SizeY);
                    if (!fusionBounds.Matches(inputBounds))
                    {
                        matches = false;
                        break;
                    }
                }
            }
            return matches;
        }
    }
}
