/*
 * Fuses several 3D views into one volume that covers the output box of BlockContext. Inputs,
 * Matrices and Blenders are paired by index. For each non-null input, a shared Affine3d gets a
 * copy of its matrix and transforms a cloned block context, and the view is then resampled into
 * the output with a cloned blender. Average mode accumulates values and an integer weight volume,
 * then applies the weights slice by slice. Maximum mode only accumulates into the output. Each
 * input is disposed after it has been fused.
 */
using System;
using Zenlelio.Micro.Processing.Numerics;
using CyriTix.Primitives;
using CyriTix;

namespace Zenlelio.Micro.Processing.Primitives
{
    public class AffineFusion3d : ImageProcessingPrimitive3d
    {
        /// <summary>
        /// A single Affine3d is reused for every view. Its Matrix and ExecuteSite are overwritten
        /// per view, and Interpolation is forwarded to it.
        /// </summary>
        Affine3d affinePrimitive = new Affine3d();
      public AffineFusion3d()
        {
            // Average is the default fusion. Execute throws for any method other than Average and
            // Maximum.
            FusionMethod = ProjectionMethod.Average;
        }

        /// <summary>
        /// Each entry is indexed like InputArray and cloned per view, so the stored blender's
        /// BlockContext is never changed.
        /// </summary>
        public Blender[] Blenders { get; set; }

        public Interpolation Interpolation { get { return affinePrimitive.Interpolation; } set { affinePrimitive.Interpolation = value; } }

        /// <summary>
        /// This needs one matrix per input, null inputs included, otherwise Execute throws.
        /// </summary>
        public Matrix[] Matrices { get; set; }

        /// <summary>
        /// OutputBox sets the size of the output and weight volumes, and the context is cloned per
        /// view before being transformed.
        /// </summary>
        public BlockContext BlockContext { get; set; }

        public ProjectionMethod FusionMethod { get; set; }
        
        /// <summary>
        /// Applies the 2D weighting to each depth slice in turn. weightsData must have at least as
        /// many slices as fusedData.
        /// </summary>
        public static void WeightFusedData(Image3dData fusedData, Image3dData weightsData)
        {
            for(int d = 0; d < fusedData.depth; d++)
            {
                AffineFusion2d.WeightFusedData(fusedData.GetImage2dDataSlice(d), weightsData.GetImage2dDataSlice(d), null);
            }
        }

        /// <summary>
        /// Unlike Execute, this neither clones the matrix nor the context, so the passed
        /// blockContext is transformed in place.
        /// </summary>
        public void TransformTileContext(BlockContext blockContext, int viewIndex)
        {
            affinePrimitive.Matrix = (double[,])Matrices[viewIndex];
            affinePrimitive.TransformTileContext(blockContext);
        }
        
        public override void Execute()
        {
            // check
            if (Matrices.Length != InputArray.Length)
                throw new ArgumentException("Number of input images does not match number of transform matrices!");
            
            // get first input (valid) for output image creation
            Image3d input = null;
            // The first non-null input acts as the template for the output pixel type, and later
            // inputs are not checked against it.
            for (int i = 0; i < InputArray.Length; ++i)
            {
                if (InputArray[i] != null)
                {
                    input = InputArray[i];
                    break;
                }
            }
            // When every input is null, the method returns without initializing the output.
            if (input == null)  // no valid inputs found
                return;
            
            // create output
            PixelType targetPixelType = FusionMethod == ProjectionMethod.Average ? (!PixelHelper.GetIsInteger(input.PixelType) ? input.PixelType : (PixelHelper.GetIsColor(input.PixelType) ? PixelType.Bgr96Float : PixelType.Gray32Float)) :
                (input.PixelType == PixelType.Gray16 ? PixelType.Gray16 : (PixelHelper.GetIsColor(input.PixelType) ? PixelType.Char : PixelType.Integer));

            // Average keeps a float input type and maps integer types to Bgr96Float or
            // Gray32Float, because WeightFusedData normalizes the sums as floats. Maximum keeps
            // Word, maps color types to Char and maps all others to Integer, so a Float input
            // fused by maximum gives an Integer output.
            OutputArray[0].Initialize(BlockContext.OutputBox.Width, BlockContext.OutputBox.Height, BlockContext.OutputBox.Depth,
                targetPixelType, Image3dBorder.Empty);

            switch (FusionMethod)
            {
                case ProjectionMethod.Average:
                  // The weight volume holds one float per voxel (the weight sum the average
                  // kernel reads and writes) and matches the output box, and it is disposed when
                  // averaging ends.
                  using (Image3d weights = new Image3d(BlockContext.OutputBox.Width, BlockContext.OutputBox.Height, BlockContext.OutputBox.Depth,
                                                       PixelType.Gray32Float, Image3dBorder.Empty))
                  using (new ImageDataLock(OutputArray))
                  using (new ImageDataLock(weights))
                  {
                    // Both volumes are cleared so that accumulation from the first view starts at
                    // zero.
                    weights.Clear(0);
                    OutputArray[0].Clear(0);

                    Image3dData weightsData = weights.Data;
                    Image3dData fusedData = OutputArray[0].Data;

                    for (int i = 0; i < InputArray.Length; ++i)
                    {
                       if (InputArray[i] != null)
                       {
                          // iterate over all images
                          affinePrimitive.Matrix = (double[,])Matrices[i].Clone();
                          // The context is cloned, so each view is transformed from the same
                          // untouched BlockContext.
                          BlockContext bc = BlockContext.Clone();
                          Blender blender = Blenders[i].Clone() as Blender;

                          // The context is transformed before ModifyMatrix is called with it, and
                          // the blender gets that same transformed context.
                          affinePrimitive.TransformTileContext(bc);
                          affinePrimitive.ModifyMatrix(bc);
                          blender.BlockContext = bc;

                          // The using block disposes the input after fusion, while InputArray
                          // still holds a reference to it.
                          using (Image3d image = InputArray[i])
                          using (new ImageDataLock(image))
                          {
                              // ExecuteSite is attached only for the duration of the call and
                              // cleared afterwards.
                              affinePrimitive.ExecuteSite = ExecuteSite;
                              affinePrimitive.FusionTransformAverage(image.Data, weightsData, fusedData, blender);
                              affinePrimitive.ExecuteSite = null;
                          }
                       }
                    }
                    // The weighting is applied once, after all views have been accumulated.
                    WeightFusedData(fusedData, weightsData);
                  }
                  break;

                case ProjectionMethod.Maximum:
                    {
                      using (new ImageDataLock(OutputArray))
                      {
                        // Only the output is cleared here, because maximum fusion uses no weight
                        // volume.
                        OutputArray[0].Clear(0);
                        Image3dData fusedData = OutputArray[0].Data;

                        for (int i = 0; i < InputArray.Length; ++i)
                        {
                            if (InputArray[i] != null)
                            {
                                // iterate over all images
                                affinePrimitive.Matrix = (double[,])Matrices[i].Clone();
                                BlockContext bc = BlockContext.Clone();
                                affinePrimitive.TransformTileContext(bc);
                                affinePrimitive.ModifyMatrix(bc);
                                Blender blender = Blenders[i].Clone() as Blender;
                                blender.BlockContext = bc;

                                using (Image3d image = InputArray[i])
                                using (new ImageDataLock(image))
                                {
                                    affinePrimitive.ExecuteSite = ExecuteSite;
                                    affinePrimitive.FusionTransformMax(image.Data, fusedData, blender);
                                    affinePrimitive.ExecuteSite = null;
                                }
                            }
                        }
                    }
                    break;
                }
                // These cases throw after the output has already been initialized.
                case ProjectionMethod.Minimum:
                default:
                    throw new NotImplementedException("Fusion mode not implemented.");
            }
        }

        /// <summary>
        /// Pixel type support and the border are both taken from the inner Affine3d.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return affinePrimitive.SupportsInputPixelType(pixelType);
        }

        public override Image3dBorder GetBorder3d()
        {
            return affinePrimitive.GetBorder3d();
        }
    }
}
