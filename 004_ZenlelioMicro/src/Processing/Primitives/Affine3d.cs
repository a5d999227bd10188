/*
 * Applies a 3D affine matrix to image data, either in managed code or through a separately loaded
 * instance that is given this object's interpolation, matrix, background pixel and execute site.
 * The same matrix also produces the output metadata. GetBounds resizes X, Y and the chosen third
 * dimension through GetSpan. GetScaling recomputes each axis's physical step from the matrix rows,
 * and GetDisplaySetting remaps the channel settings when the third dimension is C. SetReference
 * has to be called before GetBorder3d if the border choice should account for small images;
 * without a reference the mirrored border is returned.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using CyriTix.View;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Affin image transformation in 3d
    /// </summary>
    public class Affine3d : AffineBase3d
    {
        /// <summary>
        /// Bounds captured by SetReference. GetBorder3d uses them to switch to clamping for small
        /// images, and null means no reference was set.
        /// </summary>
        private SubsetBounds referenceBounds;

        /// <summary>
        /// Every constructor defaults to the managed path and to Z as the third axis. Mirror sets
        /// ThirdDimension afterwards to the axis it processes.
        /// </summary>
        public Affine3d()
        {
            UseCPP = false;
            ThirdDimension = ImageDimension.Z;
        }

        public Affine3d(bool useCPP)
        {
            UseCPP = useCPP;
            ThirdDimension = ImageDimension.Z;
        }

        public Affine3d(Image3d input, Image3d output)
            : base(input, output)
        {
            UseCPP = false;
            ThirdDimension = ImageDimension.Z;
        }

        public bool UseCPP { get; set; }

        public ImageDimension ThirdDimension { get; set; }

        /// <summary>
        /// When set, GetDisplaySetting compares the channel count from GetBounds with the input's
        /// count and moves the channel-axis origin if the two differ.
        /// </summary>
        public bool ForceSizes { get; set; }

        public void SetReference(IImage image)
        {
            referenceBounds = image != null ? image.Bounds : null;
        }

        public override void Execute()
        {
            // The lock covers both images for the whole transform, and the using block releases it
            // even if the transform throws.
            using (ImageDataLock imageDataLock = new ImageDataLock(Input, Output))
            {
                ExecuteOnData(Input.Data, Output.Data);
            }
        }

        /// <summary>
        /// Execute the function.
        /// </summary>
        public virtual void ExecuteOnData(Image3dData inputData, Image3dData outputData)
        {
            if (UseCPP)
            {
                Affine3d affine3d = GetCPPPrimitive();
                affine3d.ExecuteOnData(inputData, outputData);
                // The execute site is cleared on the temporary instance after the run, so it no
                // longer refers to this object's site.
                affine3d.ExecuteSite = null;
            }
            else
            {
                AffineTransform(inputData, outputData);
            }
        }

        /// <summary>
        /// Returns the result bounds.
        /// </summary>
        public override SubsetBounds GetBounds(SubsetBounds referenceBounds)
        {
            // Only X, Y and ThirdDimension are replaced, so every other dimension of the clone
            // keeps the reference size.
            SubsetBounds subsetBounds = referenceBounds.Clone();

            int size, outputSizeX, outputSizeY;
            GetSpan(
                referenceBounds.SizeX, referenceBounds.SizeY, referenceBounds.GetSize(ThirdDimension),
                out outputSizeX, out outputSizeY, out size);
            subsetBounds.SizeX = outputSizeX;
            subsetBounds.SizeY = outputSizeY;
            subsetBounds.SetSize(ThirdDimension, size);

            return subsetBounds;
        }

        /// <summary>
        /// Returns the scaling of the result image.
        /// </summary>
        public override Document.Scaling GetScaling(Document.Scaling referenceScaling)
        {
            Document.Scaling scaling = referenceScaling.Clone();
            if (referenceScaling.Items == null)
                return scaling;

            // First pass: collect the physical step of X, Y and the active third axis. Pixel-unit
            // items are skipped, and any axis that is not found keeps a step of 1.
            int n = referenceScaling.Items.Count;
            double scaleX = 1.0, scaleY = 1.0, scaleAxis = 1.0;
            for (int i = 0; i < n; ++i)
            {
                if (referenceScaling.Items[i] is PixelUnitItem)
                    continue;

                // take into account the scaling of the target image
                DistanceUnitItem uiDistance = referenceScaling.Items[i] as DistanceUnitItem;
                TimeSpanUnitItem uiTime = referenceScaling.Items[i] as TimeSpanUnitItem;
                if (uiDistance != null)
                {
                    if (uiDistance.Id == "X")
                        scaleX = uiDistance.Value;
                    if (uiDistance.Id == "Y")
                        scaleY = uiDistance.Value;
                    if (uiDistance.Id == "C" && ThirdDimension == ImageDimension.C)
                        scaleAxis = uiDistance.Value;
                    if (uiDistance.Id == "Z" && ThirdDimension == ImageDimension.Z)
                        scaleAxis = uiDistance.Value;
                    if (uiDistance.Id == "T" && ThirdDimension == ImageDimension.T)
                        scaleAxis = uiDistance.Value;
                }
                else if (uiTime != null)
                {
                    if (uiTime.Id == "C" && ThirdDimension == ImageDimension.C)
                        scaleAxis = uiTime.Value;
                    if (uiTime.Id == "Z" && ThirdDimension == ImageDimension.Z)
                        scaleAxis = uiTime.Value;
                    if (uiTime.Id == "T" && ThirdDimension == ImageDimension.T)
                        scaleAxis = uiTime.Value;
                }
            }

            // Second pass: the new step of each non-pixel item is the length of the matrix row for
            // its axis, with each column weighted by the input step. For a horizontal flip, row 0
            // is (-1, 0, 0), so an X step of 0.2 becomes sqrt(0.04) = 0.2; the magnitude is kept
            // and the sign is dropped.
            for (int i = 0; i < n; ++i)
            {
                string id = referenceScaling.Items[i].Id;
                if (!String.IsNullOrEmpty(id) && scaling.Items.Contains(id))
                {
                    if (scaling[id] is PixelUnitItem)
                        continue;

                    DistanceUnitItem uiDistance = scaling[id] as DistanceUnitItem;
                    TimeSpanUnitItem uiTime = scaling[id] as TimeSpanUnitItem;
                    // Every id other than X and Y maps to row 2, including a third-axis id that
                    // differs from ThirdDimension.
                    int index = id == "X" ? 0 : (id == "Y" ? 1 : 2);
                    double v0 = Matrix[index, 0] * scaleX, v1 = Matrix[index, 1] * scaleY, v2 = Matrix[index, 2] * scaleAxis;
                    if (uiDistance != null)
                        uiDistance.Value = Math.Sqrt(v0 * v0 + v1 * v1 + v2 * v2);
                    else if (uiTime != null)
                        uiTime.Value = Math.Sqrt(v0 * v0 + v1 * v1 + v2 * v2);
                }
            }

            return scaling;
        }

        /// <summary>
        /// Returns the display setting of the result image.
        /// </summary>
        public override DisplaySetting GetDisplaySetting(ImageDocument referenceImage)
        {
            // Only a transform along the channel axis changes which channel settings apply; other
            // axes keep the base behaviour.
            if (ThirdDimension != ImageDimension.C)
                return base.GetDisplaySetting(referenceImage);

            // allow e.g. mirrored targets (z spacing < 0)
            Matrix matrix = new Matrix(Matrix);
            DisplaySetting displaySetting = referenceImage.Metadata.DisplaySetting;
            int sizeCOrg = referenceImage.Bounds.GetSize(ThirdDimension);
            int sizeCDes = sizeCOrg;
            if (ForceSizes)
            {
                SubsetBounds boundsNew = GetBounds(referenceImage);
                sizeCDes = boundsNew.GetSize(ThirdDimension);
                // Moves the matrix origin from the middle of the input channel range to the middle
                // of the output range.
                if (sizeCDes != sizeCOrg)
                    matrix = matrix.GetOriginTransform(
                         new Matrix(new double[,] { { 0.0 }, { 0.0 }, { 0.5 * sizeCOrg } }),
                         new Matrix(new double[,] { { 0.0 }, { 0.0 }, { 0.5 * sizeCDes } }));
            }

            // Each output channel copies the nearest input channel, starting from the third-row
            // offset and advancing by the third-row scale. Mirroring 3 channels gives an offset of
            // 2 and a step of -1, so the channels come out as 2, 1, 0. Weights are multiplied by
            // the input count over the output count, which is 1 here.
            double axisInc = matrix[2, 2];
            double axisPos = matrix[2, 3];
            double weightFac = (double)sizeCOrg / sizeCDes;
            DisplaySetting ret = displaySetting.Clone();
            ret.Channels.Clear();
            for (int i = 0; i < sizeCDes; ++i)
            {
                // Positions outside the input range clamp to the first or last channel, which
                // keeps the index in range.
                int index = Math.Min(sizeCOrg - 1, Math.Max(0, IpMath.Nint(axisPos)));
                ret.Channels.Add(displaySetting.Channels[index].Clone());
                ret.Channels[i].Weight *= weightFac;
                axisPos += axisInc;
            }

            return ret;
        }

        /// <summary>
        /// Check if a pixel type is supported for the input image.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // The loaded implementation decides pixel support when it is used; the managed path
            // accepts only the listed gray types.
            if (UseCPP)
                return GetCPPPrimitive().SupportsInputPixelType(pixelType);

            return pixelType == PixelType.Gray8 ||
                   pixelType == PixelType.Gray16 ||
                   pixelType == PixelType.Gray32 ||
                   pixelType == PixelType.Gray32Float ||
                   pixelType == PixelType.Gray64Float;
        }

        /// <summary>
        /// Returns a border for 3D processing.
        /// </summary>
        public override Image3dBorder GetBorder3d()
        {
            // don't use the speed consuming Affine3d with a border when the CPP version is available
            // see #82961
            if (UseCPP)
                return Image3dBorder.Empty;

            // see #87720, #85861
            if (referenceBounds != null &&
                (referenceBounds.SizeX <= 5 || referenceBounds.SizeY <= 5 ||
                 (ThirdDimension != default(ImageDimension) && ThirdDimension != ImageDimension.B &&
                  ThirdDimension != ImageDimension.M && ThirdDimension != ImageDimension.S &&
                  referenceBounds.GetSize(ThirdDimension) <= 5)))
                return new Image3dBorder(5, BorderMode.Repeat);

            // Inputs larger than five pixels along X, Y and a checked third axis get a five-pixel
            // mirrored border. Smaller inputs get clamping instead, and the third axis is not
            // checked for B, M, S or the default value. The loaded implementation gets no border
            // at all.
            return new Image3dBorder(5, BorderMode.Reflect);
        }

        private Affine3d GetCPPPrimitive()
        {
            // A new instance is loaded on every call. Only interpolation, matrix, background pixel
            // and execute site are assigned, so UseCPP, ThirdDimension, ForceSizes and the
            // reference bounds are not passed on.
            Affine3d affine3d = (Affine3d)new InvokeAssembly("CppAffine3d", false).GetInstance();
            affine3d.Interpolation = Interpolation;
            affine3d.Matrix = Matrix;
            affine3d.BackgroundPixel = BackgroundPixel;
            affine3d.ExecuteSite = ExecuteSite;
            return affine3d;
        }
    }
}
