/*
 * Everything here reads or rewrites one shared 3×4 affine matrix, whose column 3 holds the
 * translation. TransformTileContext maps the eight half-pixel-widened corners of an output tile
 * through the matrix to find the input box that tile needs. ModifyMatrix then overwrites the
 * matrix so that it is relative to that tile, so every later reader sees the rebased form.
 * DecimationFilter runs separable windowed-sinc passes along each axis whose scale coefficient
 * exceeds one in magnitude, but only when IsOrthometricTransform finds the linear part to be a
 * scaled permutation of the axes. GetMetadata clones a reference image's metadata and maps its Z
 * positions or timestamps through the third matrix row.
 */
using Image3dData =CyriTix.Primitives.Image3dData;
using Image3dBorder=CyriTix.Primitives.Image3dBorder;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using System.Drawing;
using System;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Metadata;
using System.Collections.Generic;

namespace Zenlelio.Micro.Processing.Primitives
{
    public abstract partial class AffineBase3d : FilterBase3d
    {
        #region Fields (3)

        const float DefaultBkg = 0;
        /// <summary>
        /// Read by DecimationFilter, IsOrthometricIntegerTransform and
        /// PresetProgressStepsForDecimation; NearestNeighbour turns the anti-aliasing passes off.
        /// </summary>
        private Interpolation interpolation;
        /// <summary>
        /// Rows 0 to 2 give the x, y and z results for a homogeneous column (x, y, z, 1). Column 3
        /// is the translation, which GetMetadata reads as the offset and
        /// IsOrthometricIntegerTransform tests for whole numbers.
        /// </summary>
        private Matrix matrix = new Matrix(3, 4);

        #endregion Fields

        #region Constructors (2)

        /// <summary>
        /// Starts as the identity, so an unset transform leaves coordinates unchanged.
        /// </summary>
        protected AffineBase3d()
        {
            matrix.SetIdentity();
        }

        protected AffineBase3d(CyriTix.Primitives.Image3d input, CyriTix.Primitives.Image3d output)
        {
            Input = input;
            Output = output;
            matrix.SetIdentity();
        }
        #endregion Constructors

        #region Properties (6)

        /// <summary>
        /// Converts to and from the Matrix field through its implicit conversions, so callers work
        /// with plain 3×4 arrays.
        /// </summary>
        public double[,] Matrix
        {
            get { return matrix; }
            set { matrix = value; }
        }
        public Interpolation Interpolation
        {
            get { return interpolation; }
            set { interpolation = value; }
        }
        /// <summary>
        /// Don't apply decimation for the result
        /// </summary>
        public bool IgnoreDecimationFilter { get; set; }
        /// <summary>
        /// Estimates how much input a tile needs compared with its output. A 100³ tile sits far
        /// from the origin, and both bounding boxes are set equal so that no re-centring takes
        /// place. With an identity matrix the input box comes out 103 wide on each axis, giving
        /// 1.03³ × 1.0³ ≈ 1.09. The result is never below 1.
        /// </summary>
        public override float MemoryOverhead
        {
            get
            {
                var context = new BlockContext(new Int32Box(100000, 100000, 100000, 100, 100, 100));

                context.InputBoundingBox =new Int32Box(0, 0, 0, int.MaxValue, int.MaxValue, int.MaxValue);
                context.OutputBoundingBox =new Int32Box(0, 0, 0, int.MaxValue, int.MaxValue, int.MaxValue);
               
                TransformTileContext(context);
                float overhead = context.InputBox.Height / 100.0f * context.InputBox.Width / 100.0f * context.InputBox.Depth / 100.0f
                                 * context.OutputBox.Height / 100.0f * context.OutputBox.Width / 100.0f * context.OutputBox.Depth / 100.0f;
                return Math.Max(overhead, 1.0f);
            }
        }
        public object BackgroundPixel { get; set; }
        /// <summary>
        /// Turns BackgroundPixel into per-channel floats, always at least three long. Gray values
        /// fill all three slots, BGR pixels give Blue, Green, Red in that order, and null or any
        /// unmatched type gives zeros.
        /// </summary>
        protected float[] Bv
        {
            get
            {

                object bkgPixel = BackgroundPixel;
                if (bkgPixel == null)
                    return new float[3];
                string name = bkgPixel.GetType().Name;
                // Matches the runtime type's short Name string, not the type itself, so a
                // same-named type from another namespace would also match here.
                switch (name)
                {
                    case "Gray8Pixel":
                        return new float[3]
                            	                 {
                            	                     ((Gray8Pixel) bkgPixel).Value,
                            	                     ((Gray8Pixel) bkgPixel).Value,
                            	                     ((Gray8Pixel) bkgPixel).Value
                            	                 };
                    case "Gray16Pixel":
                        return new float[3]
                            	                 {
                            	                     ((Gray16Pixel) bkgPixel).Value,
                            	                     ((Gray16Pixel) bkgPixel).Value,
                            	                     ((Gray16Pixel) bkgPixel).Value
                            	                 };
                    case "Gray32FloatPixel":
                        return new float[3]
                            	                 {
                            	                     ((Gray32FloatPixel) bkgPixel).Value,
                            	                     ((Gray32FloatPixel) bkgPixel).Value,
                            	                     ((Gray32FloatPixel) bkgPixel).Value
                            	                 };
                    case "Bgr24Pixel":
                        return new float[3]
                            	                 {
                                                    ((Bgr24Pixel)bkgPixel).Blue,
                                                    ((Bgr24Pixel)bkgPixel).Green,
                                                    ((Bgr24Pixel)bkgPixel).Red
                            	                 };
                    case "Bgr48Pixel":
                        return new float[3]
                            	                 {
                            	                     ((Bgr48Pixel) bkgPixel).Blue,
                                                    ((Bgr48Pixel)bkgPixel).Green,
                                                    ((Bgr48Pixel)bkgPixel).Red
                            	                 };
                    case "Bgr96FloatPixel":
                        return new float[3]
                            	                 {
                                                    ((Bgr96FloatPixel)bkgPixel).Blue,
                                                    ((Bgr96FloatPixel)bkgPixel).Green,
                                                    ((Bgr96FloatPixel)bkgPixel).Red
                            	                 };
                    case "Byte":
                    case "UInt16":
                    case "Single":
                    case "Double":
                        return new float[3]
                            	                 {
                            	                     Convert.ToSingle(bkgPixel),
                            	                     Convert.ToSingle(bkgPixel),
                            	                     Convert.ToSingle(bkgPixel)
                            	                 };
                    // Arrays keep their own length when it is longer than three. Shorter arrays
                    // are padded with zeros, so a one-element array gives {v, 0, 0}.
                    case "Byte[]":
                    case "UInt16[]":
                    case "Single[]":
                    case "Double[]":
                        {
                            int count = 0;
                            float[] values = null;
                            values = new float[Math.Max(3, ((Array) bkgPixel).Length)];
                            foreach (object val in (Array) bkgPixel)
                                values[count++] = Convert.ToSingle(val);
                            return values;
                        }
                    default:
                        return new float[3];
                }
            }
        }

        #endregion Properties

        #region Methods (29)

        /// <summary>
        /// true means a full tile of overlap (weight 1.0); false means none.
        /// </summary>
        public void TransformTileContext(BlockContext blockContext, bool useOverlap)
        {
            TransformTileContext(blockContext, useOverlap ? 1.0 : 0.0);
        }

        /// <summary>
        /// Grows the output box by the overlap on both sides. For example, width 100 with weight
        /// 0.25 moves X back by 25 and makes the width 150. The result is clipped to
        /// OutputBoundingBox before the input box is worked out.
        /// </summary>
        public void TransformTileContext(BlockContext blockContext, double overlapWeight)
        {
            if (overlapWeight != 0)
            {
                int overlapX = (int)(blockContext.OutputBox.Width * overlapWeight + 0.5);
                int overlapY = (int)(blockContext.OutputBox.Height * overlapWeight + 0.5);
                int overlapZ = (int)(blockContext.OutputBox.Depth * overlapWeight + 0.5);

                Int32Box outputBox = blockContext.OutputBox;
                outputBox.X -= overlapX;
                outputBox.Width += 2 * overlapX;
                outputBox.Y -= overlapY;
                outputBox.Height += 2 * overlapY;
                outputBox.Z -= overlapZ;
                outputBox.Depth += 2 * overlapZ;
                blockContext.OutputBox = outputBox.Intersect(blockContext.OutputBoundingBox);
            }
            TransformTileContext(blockContext);
        }

        /// <summary>
        /// Fills blockContext.InputBox with the input region that the current OutputBox maps from.
        /// It leaves OutputBox unchanged, so ModifyMatrix can be called afterwards using both
        /// boxes.
        /// </summary>
        public void TransformTileContext(BlockContext blockContext)
        {
            // Widening each edge by half a pixel covers the full extent of the boundary voxels,
            // not just their centres.
            double sX = blockContext.OutputBox.X - 0.5;
            double sY = blockContext.OutputBox.Y - 0.5;
            double sZ = blockContext.OutputBox.Z - 0.5;
            double eX = blockContext.OutputBox.X + blockContext.OutputBox.Width + 0.5;
            double eY = blockContext.OutputBox.Y + blockContext.OutputBox.Height + 0.5;
            double eZ = blockContext.OutputBox.Z + blockContext.OutputBox.Depth + 0.5;
            double[][,] validOut = new double[8][,];
            validOut[0] = new double[,] { { sX }, { sY }, { sZ }, { 1 } };
            validOut[1] = new double[,] { { eX }, { sY }, { sZ }, { 1 } };
            validOut[2] = new double[,] { { eX }, { eY }, { sZ }, { 1 } };
            validOut[3] = new double[,] { { sX }, { eY }, { sZ }, { 1 } };
            validOut[4] = new double[,] { { sX }, { sY }, { eZ }, { 1 } };
            validOut[5] = new double[,] { { eX }, { sY }, { eZ }, { 1 } };
            validOut[6] = new double[,] { { eX }, { eY }, { eZ }, { 1 } };
            validOut[7] = new double[,] { { sX }, { eY }, { eZ }, { 1 } };
			
			Matrix m = new Matrix();

			m.SetZisAffineMatrix(matrix, 3);

			// When the input and output volumes differ, the half-sizes (the volume centres) go to
			// GetOriginTransform as origins. ModifyMatrix and GetMetadata apply the same
			// re-centring, so their results stay consistent with this box.
			if (blockContext.InputBoundingBox != blockContext.OutputBoundingBox)
            {
				double[,] a = {{0.5*blockContext.InputBoundingBox.Width},
			                   {0.5*blockContext.InputBoundingBox.Height},
							   {0.5*blockContext.InputBoundingBox.Depth}};
				double[,] b = {{0.5*blockContext.OutputBoundingBox.Width},
			                   {0.5*blockContext.OutputBoundingBox.Height},
							   {0.5*blockContext.OutputBoundingBox.Depth}};
                m = m.GetOriginTransform(a, b);
            }
            Matrix[] checkVec = new Matrix[8];

            for (int i = 0; i < 8; i++)
                checkVec[i] = m*validOut[i];
            // The | and & of the eight mapped corners are used as the upper and lower per-axis
            // bounds of the search box.
            Matrix searchBoxMax = checkVec[0] | checkVec[1] | checkVec[2] | checkVec[3] | checkVec[4] | checkVec[5] | checkVec[6] | checkVec[7];
            Matrix searchBoxMin = checkVec[0] & checkVec[1] & checkVec[2] & checkVec[3] & checkVec[4] & checkVec[5] & checkVec[6] & checkVec[7];

            // Each axis is widened by another half pixel, truncated, and made inclusive with +1,
            // then clipped to InputBoundingBox. Identity trace: the corners 99999.5 and 100100.5
            // give X = 99999 and width 100101 − 99999 + 1 = 103.
            blockContext.InputBox = blockContext.InputBoundingBox.Intersect(new Int32Box((int) (searchBoxMin[0, 0] - 0.5), (int) (searchBoxMin[1, 0] - 0.5), (int) (searchBoxMin[2, 0] - 0.5), (int) ((searchBoxMax[0, 0] + 0.5)) - (int) (searchBoxMin[0, 0] - 0.5) + 1, (int) ((searchBoxMax[1, 0] + 0.5)) - (int) (searchBoxMin[1, 0] - 0.5) + 1, (int) (((searchBoxMax[2, 0] + 0.5)) - (int) (searchBoxMin[2, 0] - 0.5)) + 1));
        }

        /// <summary>
        /// Rebases the stored matrix onto the current tile, using the same centre shift as
        /// TransformTileContext and then the negated InputBox and OutputBox corners as origins.
        /// This assigns the matrix field itself, so it should follow TransformTileContext for the
        /// same context. Running it twice would stack two tile offsets.
        /// </summary>
        public virtual void ModifyMatrix(BlockContext blockContext)
        {
            Matrix modifiedMatrix = new Matrix((double[,])matrix);
            if (blockContext.InputBoundingBox != blockContext.OutputBoundingBox)
            {
                double[,] a ={{0.5*blockContext.InputBoundingBox.Width},
			        	    {0.5*blockContext.InputBoundingBox.Height},
				            {0.5*blockContext.InputBoundingBox.Depth}};
                double[,] b ={{0.5*blockContext.OutputBoundingBox.Width},
		                 	{0.5*blockContext.OutputBoundingBox.Height},
				         {0.5*blockContext.OutputBoundingBox.Depth}};
                modifiedMatrix = modifiedMatrix.GetOriginTransform(a, b);
            }
            double[,] a2 ={{-blockContext.InputBox.X},
			        	{-blockContext.InputBox.Y},
				        {-blockContext.InputBox.Z}};
            double[,] b2 ={{-blockContext.OutputBox.X},
		                 {-blockContext.OutputBox.Y},
				         {-blockContext.OutputBox.Z}};
            matrix = modifiedMatrix.GetOriginTransform(a2, b2);
        }

        /// <summary>
        /// Works out the output extent of an input extent from the inverse of the linear 3×3 part
        /// only, ignoring translation. Each output size is the sum of absolute products, rounded.
        /// For example, matrix[0,0] = 2 gives an inverse of 0.5, so inputX 100 becomes outputX 50.
        /// Returns true when any extent changes.
        /// </summary>
        public bool GetSpan(int inputX, int inputY, int inputZ, out int outputX, out int outputY, out int outputZ)
        {
            Matrix tmpMatrix = new Matrix(new[,] { { matrix[0, 0], matrix[0, 1], matrix[0, 2] }, { matrix[1, 0], matrix[1, 1], matrix[1, 2] }, { matrix[2, 0], matrix[2, 1], matrix[2, 2] } });
            tmpMatrix.Inverse();
            outputX = (int)(System.Math.Abs(tmpMatrix[0, 0] * inputX) + System.Math.Abs(tmpMatrix[0, 1] * inputY) + System.Math.Abs(tmpMatrix[0, 2] * inputZ) + 0.5);
            outputY = (int)(System.Math.Abs(tmpMatrix[1, 0] * inputX) + System.Math.Abs(tmpMatrix[1, 1] * inputY) + System.Math.Abs(tmpMatrix[1, 2] * inputZ) + 0.5);
            outputZ = (int)(System.Math.Abs(tmpMatrix[2, 0] * inputX) + System.Math.Abs(tmpMatrix[2, 1] * inputY) + System.Math.Abs(tmpMatrix[2, 2] * inputZ) + 0.5);
            return !((inputX == outputX) & (inputY == outputY) & (inputZ == outputZ));
        }

        /// <summary>
        /// Only Average, which also takes the weights volume, and Maximum are handled. Minimum and
        /// any other method throw NotImplementedException.
        /// </summary>
        public void FusionTransform(Image3dData imageIn, Image3dData weights, Image3dData imageOut, Blender blender, ProjectionMethod fusionMethod)
        {
            switch (fusionMethod)
            {
                case ProjectionMethod.Average:
                    FusionTransformAverage(imageIn, weights, imageOut, blender);
                    break;
                case ProjectionMethod.Maximum:
                    FusionTransformMax(imageIn, imageOut, blender);
                    break;
                case ProjectionMethod.Minimum:
                default:
                    throw new NotImplementedException("Method is not implemented.");
            }
        }

        public override ImageMetadataStore GetMetadata(object referenceImage)
        {
            ImageMetadataStore metadataStore = FFTHelpers.GetMetaData(referenceImage);

            if (metadataStore != null)
            {
                // Works on a clone, so the reference image's metadata is left as it was.
                metadataStore = metadataStore.Clone(false);

                var owner = this as Affine3d;

                // Only an Affine3d instance supplies ThirdDimension; any other subclass keeps the
                // default value.
                ImageDimension effectiveDimension = default(ImageDimension);

                if (owner != null)
                {
                    effectiveDimension = owner.ThirdDimension;
                }

                if (effectiveDimension == ImageDimension.Z || effectiveDimension == ImageDimension.T)
                {
                    var positionBounds = referenceImage is ImageDocument
                                      ? ((ImageDocument)referenceImage).Bounds
                                      : referenceImage is ImageAccessor
                                      ? ((ImageAccessor)referenceImage).Bounds
                                      : null;

                    // With ForceSizes, the target size comes from GetBounds applied to the
                    // reference bounds; otherwise the reference size is kept.
                    var destinationPositionBounds = owner != null && owner.ForceSizes ? GetBounds(positionBounds) : positionBounds;

                    int currentSize = effectiveDimension == ImageDimension.Z
                                   ? metadataStore.Information.Image.SizeZ : metadataStore.Information.Image.SizeT;
                    int destinationSize = destinationPositionBounds.GetSize(effectiveDimension);

                    var locMatrix = matrix.Clone();

                    // When the slice count changes, the third axis is re-centred about half of
                    // each size, matching the tile re-centring in TransformTileContext.
                    if (destinationSize != currentSize)
                    {
                        var inputBox = new[,] { { 0 }, { 0 }, { 0.5 * currentSize } };
                        var outputBox = new[,] { { 0 }, { 0 }, { 0.5 * destinationSize } };
                        locMatrix = locMatrix.GetOriginTransform(inputBox, outputBox);
                    }

                    var dims = metadataStore.Information.Image.Dimensions;
                    // The z scale and z offset are in source slice units. Output slice i maps to
                    // source position offset + i × scale.
                    double scale = locMatrix[2, 2];
                    double offset = locMatrix[2, 3];

                    if (effectiveDimension == ImageDimension.Z && dims.HasZ)
                    {
                        var zDims = dims.Z;
                        if (!zDims.HasValidData)
                            zDims.SynchronizeFrom(referenceImage as ImageDocument);

                        if (zDims.HasValidData)
                        {
                            var posDef = zDims.Positions;

                            // Evenly spaced positions are adjusted in closed form. For example,
                            // start 0, increment 2, offset 10 and scale 0.5 give start 20 and
                            // increment 1.
                            if (posDef.HasInterval && !posDef.HasList && !posDef.HasBinaryList)
                            {
                                var interval = posDef.Interval;
                                interval.Start += offset * interval.Increment;
                                interval.Increment *= scale;
                                return metadataStore;
                            }

                            double endAbsolutePosition = zDims.GetAbsolutePosition(currentSize - 1);
                            double startAbsolutePosition = zDims.GetAbsolutePosition(0);

                            // Non-monotonic or NaN end positions cannot be resampled, so the
                            // position data is cleared rather than left wrong.
                            if (!posDef.CheckMonotonicity() || double.IsNaN(startAbsolutePosition) || double.IsNaN(endAbsolutePosition))
                            {
                                posDef.Clear();
                                zDims.Clear();
                                return metadataStore;
                            }

                            // When the first and last positions are equal, the positions are left
                            // unchanged.
                            if (startAbsolutePosition != endAbsolutePosition)
                            {
                                var locList = new List<double>();

                                // Each output slice takes the position of the nearest source
                                // slice, not an interpolated value. Out-of-range indices give NaN.
                                // For example, offset 0.4, scale 0.5 and current size 4 give
                                // indices 0, 1, 1, 2, 2, 3, 3, then NaN for 3.9, which rounds to
                                // 4.
                                for (int i = 0; i < destinationSize; i++)
                                {
                                    int idx = IpMath.Nint(offset);
                                    if (idx < 0 || idx >= currentSize)
                                        locList.Add(double.NaN);
                                    else
                                    {
                                        locList.Add(zDims.GetAbsolutePosition(idx));
                                    }
                                    offset += scale;
                                }
                                posDef.Clear();
                                posDef.List.SetValues(locList);
                            }
                        }
                    }
                    else if (effectiveDimension == ImageDimension.T && dims.HasT)
                    {
                        var tDims = dims.T;

                        if (!tDims.HasValidData)
                            tDims.SynchronizeFrom(referenceImage as ImageDocument);
                        if (tDims.HasValidData)
                        {
                            var posDef = tDims.Positions;

                            if (posDef.HasInterval && !posDef.HasList && !posDef.HasBinaryList)
                            {
                                var interval = posDef.Interval;
                                interval.Start += offset * interval.Increment;
                                interval.Increment *= scale;
                                return metadataStore;
                            }

                            // The first and last timestamps decide the checks that follow, just as
                            // in the Z branch.
                            double endTimestamp = tDims.GetTimestamp(currentSize - 1);
                            double startTimestamp = tDims.GetTimestamp(0);

                            if (!posDef.CheckMonotonicity() || double.IsNaN(startTimestamp) || double.IsNaN(endTimestamp))
                            {
                                posDef.Clear();
                                tDims.Clear();
                                return metadataStore;
                            }

                            if (startTimestamp != endTimestamp)
                            {
                                var locList = new List<double>();

                                // Nearest source frame by rounding offset; frames outside 0 to
                                // currentSize − 1 get NaN.
                                for (int i = 0; i < destinationSize; i++)
                                {
                                    int idx = IpMath.Nint(offset);
                                    if (idx < 0 || idx >= currentSize)
                                        locList.Add(double.NaN);
                                    else
                                    {
                                        locList.Add(tDims.GetTimestamp(idx));
                                    }
                                    offset += scale;
                                }
                                posDef.Clear();
                                posDef.List.SetValues(locList);
                            }
                        }
                    }
                }
            }
            return metadataStore;
        }

        private static int NINT(float x)
        {
            return (x >= 0) ? (int)(x + 0.5) : (int)(x - 0.5);
        }

        /// <summary>
        /// Builds a Hamming-windowed sinc low-pass kernel with cutoff scale. r runs from
        /// kernelSize/2 down through 0, and the centre tap uses the limit value scale. The taps are
        /// normalised to sum to 1. Example: size 5 and scale 0.5 give raw taps 0, 0.172, 0.5,
        /// 0.172, 0, which become about 0.204, 0.592, 0.204 in the middle.
        /// </summary>
        float[] MakeDecimationKernel(double scale, int kernelSize)
        {
            float[] pKern = new float[kernelSize];
            float sum = 0;

            int counter = 0;
            int r = kernelSize / 2;
            while (counter < kernelSize)
            {
                double rectHelp = 0.54 - 0.46 * System.Math.Cos(2 * System.Math.PI * counter / (kernelSize - 1));
                double x = System.Math.PI * r;
                sum += pKern[counter] = x == 0 ? (float)scale : (float)(rectHelp * System.Math.Sin(scale * x) / x);
                ++counter;
                --r;
            }

            for (long i = 0; i < kernelSize; ++i)
                pKern[i] /= sum;
            return pKern;
        }

        /// <summary>
        /// Low-pass filters the image along each axis the transform shrinks, before resampling, so
        /// that dropped samples do not alias. Magnitude is the only test: a coefficient of 4 gives
        /// a cutoff of 0.25, while 1 or less skips that axis.
        /// </summary>
        unsafe void DecimationFilter(Image3dData image)
        {
            if (IgnoreDecimationFilter || interpolation == Interpolation.NearestNeighbour)
                return;
            int[] axisVector;
            if (!IsOrthometricTransform(out axisVector)) return;
            double decimX = System.Math.Abs(1 / matrix[0, axisVector[0]]);
            double decimY = System.Math.Abs(1 / matrix[1, axisVector[1]]);
            double decimZ = System.Math.Abs(1 / matrix[2, axisVector[2]]);

            // The kernel length is the border extent plus one, so each pass reads exactly the
            // border the image carries.
            Image3dBorder brd = CheckBorders(image, GetBorder3d());

            if (decimX < 1)
            {
                SiteHelper.Message = "Decimation filter, rows ...";
                // Only this X pass uses the BGR-specific kernels for colour images; the Y and Z
                // passes below use DecKernel for every pixel type.
                float[] fkerX = MakeDecimationKernel(decimX, brd.TotalWidth + 1);

                switch (image.PixelType)
                {
                    case PixelType.Gray8:
                        RunKernelX(image, new KernelByteSeparable(DecKernel), fkerX);
                        break;
                    case PixelType.Bgr24:
                        RunKernelX(image, new KernelByteSeparable(DecKernelBGR), fkerX);
                        break;

                    case PixelType.Gray16:
                        RunKernelX(image, new KernelWordSeparable(DecKernel), fkerX);
                        break;
                    case PixelType.Bgr48:
                        RunKernelX(image, new KernelWordSeparable(DecKernelBGR), fkerX);
                        break;
                    case PixelType.Gray32Float:
                        RunKernelX(image, new KernelFloatSeparable(DecKernel), fkerX);
                        break;
                    default:
                        throw new ArgumentException("Pixel type is not supported");
                }
            }
            if (decimY < 1)
            {
                SiteHelper.Message = "Decimation filter, columns ...";
                float[] fkerY = MakeDecimationKernel(decimY, brd.TotalHeight + 1);
                switch (image.PixelType)
                {
                    case PixelType.Gray8:
                    case PixelType.Bgr24:
                        RunKernelY(image, new KernelByteSeparable(DecKernel), fkerY);
                        break;
                    case PixelType.Gray16:
                    case PixelType.Bgr48:
                        RunKernelY(image, new KernelWordSeparable(DecKernel), fkerY);
                        break;
                    case PixelType.Gray32Float:
                        RunKernelY(image, new KernelFloatSeparable(DecKernel), fkerY);
                        break;
                    default:
                        throw new ArgumentException("Pixel type is not supported");
                }
            }

            // The Z pass also needs the image to be at least half the total Z border deep.
            if (decimZ < 1 && image.depth >= brd.TotalDepth / 2)
            {
                SiteHelper.Message = "Decimation filter, depth ...";
                float[] fkerZ = MakeDecimationKernel(decimZ, brd.TotalDepth + 1);

                switch (image.PixelType)
                {
                    case PixelType.Gray8:
                    case PixelType.Bgr24:
                        RunKernelZ(image, new KernelByteSeparable(DecKernel), fkerZ);
                        break;
                    case PixelType.Gray16:
                    case PixelType.Bgr48:
                        RunKernelZ(image, new KernelWordSeparable(DecKernel), fkerZ);
                        break;
                    case PixelType.Gray32Float:
                        RunKernelZ(image, new KernelFloatSeparable(DecKernel), fkerZ);
                        break;
                    default:
                        throw new ArgumentException("Pixel type is not supported");
                }
            }
        }

        /// <summary>
        /// flipOrder names, for each output row, the input axis it reads; for example, axisVector
        /// {1, 0, 2} gives "yxz". Returns true for a scaled permutation when sampling is
        /// nearest-neighbour, or when all translations are whole numbers within 1e-4 and the tested
        /// coefficients are ±1.
        /// </summary>
        private bool IsOrthometricIntegerTransform(out string flipOrder)
        {
            flipOrder = string.Empty;
            int[] axisVector;
            if (!IsOrthometricTransform(out axisVector))
                return false;
            for (int i = 0; i < axisVector.Length; i++)
                flipOrder += axisVector[i] == 0 ? "x" : axisVector[i] == 1 ? "y" : axisVector[i] == 2 ? "z" : string.Empty;
            if (interpolation == Interpolation.NearestNeighbour 
				    || ( IpMath.IsInteger(matrix[0, 3], 1.0E-4) 
				       && IpMath.IsInteger(matrix[1, 3], 1.0E-4) 
				       && IpMath.IsInteger(matrix[2, 3], 1.0E-4) 
					   && IpMath.Abs(matrix[0, axisVector[0]]) == 1 
					   && IpMath.Abs(matrix[1, axisVector[1]]) == 1 
					   && IpMath.Abs(matrix[2, axisVector[2]]) == 1)) 
                return true;
            return false;
        }
        /// <summary>
        /// Each row of the linear 3×3 part must have exactly one coefficient above tol, and the
        /// chosen columns must be distinct. For example, rows [0,2,0], [3,0,0], [0,0,1] give
        /// axisVector {1, 0, 2} and true. Rows whose nonzero entries share a column return false.
        /// </summary>
        private bool IsOrthometricTransform(out int[] axisVector)
        {
            const double tol = 0.0000000001f;
            axisVector = new int[3];
            for (int i = 0; i < 3; i++)
            {
                int zeroCount = 0, ratherZeroCount = 0;
                for (int j = 0; j < axisVector.Length; j++)
                    if (Math.Abs(matrix[i, j]) > tol)
                    {
                        axisVector[i] = j;
                        ratherZeroCount++;
                    }
                    else
                        zeroCount++;
                if (ratherZeroCount != 1 || zeroCount != 2)
                    return false;
            }
            if (axisVector[0] != axisVector[1] && axisVector[1] != axisVector[2] && axisVector[0] != axisVector[2])
                return true;
            else
                return false;
        }

        /// <summary>
        /// Sizes progress at one step per output slice, plus input depth for each X or Y decimation
        /// pass and input height for a Z pass, using the same ratio tests as DecimationFilter. It
        /// wraps ExecuteSite in a fixed maximum and hands it to SiteHelper.
        /// </summary>
        private void PresetProgressStepsForDecimation(Image3dData imageIn, Image3dData imageOut)
        {
            int maxCount = imageOut.Depth;
            int[] axisVector;
            if (interpolation != Interpolation.NearestNeighbour && IsOrthometricTransform(out axisVector))
            {
                double decimX = System.Math.Abs(1 / matrix[0, axisVector[0]]);
                if (decimX < 1)
                    maxCount += imageIn.Depth;
                double decimY = System.Math.Abs(1 / matrix[1, axisVector[1]]);
                if (decimY < 1)
                    maxCount += imageIn.Depth;
                double decimZ = System.Math.Abs(1 / matrix[2, axisVector[2]]);
                if (decimZ < 1)
                    maxCount += imageIn.Height;
            }
            ExecuteSite = new ExecuteSiteFixedMax(ExecuteSite, maxCount);
            SiteHelper.Site = ExecuteSite;
        }

        /// <summary>
        /// Returns the shared SiteHelper instance, reset and given this site, maximum and message,
        /// not a new helper. Later calls therefore overwrite earlier settings.
        /// </summary>
        private ExecutionSiteHelper GetSiteHelper(string msg, int max)
        {
            var siteHelper = SiteHelper;
            siteHelper.Site = ExecuteSite;
            siteHelper.Reset();
            siteHelper.Site = ExecuteSite;
            siteHelper.Maximum = max;
            siteHelper.Message = msg;
            return siteHelper;
        }

        #endregion Methods
    }
}
