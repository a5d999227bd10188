/*
 * Runs the affine transform on a pair of 2D images. It uses the managed AffineTransform or, when
 * UseCPP is set, a fresh native instance loaded from the CppAffine2d assembly that takes this
 * object's interpolation, matrix, background and execution site. The same switch decides the
 * supported pixel types and the border; the native path asks the native instance and uses no
 * border. GetBounds and GetScaling derive output size and calibration from the matrix, and
 * SetReference stores the reference bounds that choose the border mode.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    using System;
    using System.Linq;
    using Zenlelio.Micro;
    using Zenlelio.Micro.Document;
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing.Numerics;
    using Zenlelio.Micro.Utilities;
    using Zenlelio.Micro.Processing;

    /// <summary>
    /// Summary description for Affine2d.
    /// </summary>
    public class Affine2d : AffineBase2d
    {
        #region Fields

        /// <summary>
        /// Null until SetReference receives an image; only GetBorder2d reads it.
        /// </summary>
        private SubsetBounds referenceBounds = null;

        #endregion

        #region Constructors

        public Affine2d()
            : base()
        {
            this.UseCPP = false;
        }

        public Affine2d(bool useCPP)
            : base()
        {
            this.UseCPP = useCPP;
        }

        public Affine2d(Image2d input, Image2d output)
            : base(input, output)
        {
            this.UseCPP = false;
        }

        #endregion

        #region Properties

        public bool UseCPP { get; set; }

        #endregion

        #region IPrimitive methods

        public void SetReference(IImage image)
        {
            this.referenceBounds = (image == null) ? null : image.Bounds;
        }

        public override void Execute()
        {
            // The lock covers both images for the whole run and is released by the using block
            // even if the transform throws.
            using (var l = new ImageDataLock(this.Input, this.Output))
            {
                this.ExecuteOnData(this.Input.Data, this.Output.Data);
            }
        }

        #endregion

        #region FilterBase2d Methods

        /// <summary>
        /// Evaluate the Affine2d primitive. 
        /// </summary>
        public virtual void ExecuteOnData(Image2dData inputData, Image2dData outputData)
        {
            if (this.UseCPP)
            {
                var obj = this.GetCPPPrimitive();
                obj.ExecuteOnData(inputData, outputData);
                // A new native instance is created on every call; afterwards its ExecuteSite is
                // cleared so it no longer holds this primitive's site.
                obj.ExecuteSite = null;
            }
            else
            {
                this.AffineTransform(inputData, outputData);
            }
        }

        /// <summary>
        /// Checks if given pixel type is supported.
        /// </summary>
        /// <param name="pixelType">The pixel type</param>
        /// <returns>'True' if pixel type is supported otherwise 'false'.</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            if (this.UseCPP)
            {
                return this.GetCPPPrimitive().SupportsInputPixelType(pixelType);
            }
            else
            {
                return pixelType == PixelType.Gray32Float ||
                    pixelType == PixelType.Gray8 ||
                    pixelType == PixelType.Bgr24 ||
                    pixelType == PixelType.Gray16 ||
                    pixelType == PixelType.Bgr48;
            }
        }

        public override Image2dBorder GetBorder2d()
        {
            if (!this.UseCPP)
            {
                // The managed path pads by 5 pixels with mirroring. It switches to copying when
                // the reference image is 5 pixels or fewer along either axis.
                if (this.referenceBounds != null && (this.referenceBounds.SizeX <= 5 || this.referenceBounds.SizeY <= 5))
                {
                    return new Image2dBorder(5, BorderMode.Repeat);
                }
                return new Image2dBorder(5, BorderMode.Reflect);
            }

            return Image2dBorder.Empty;
        }

        #endregion

        #region PrimitiveExtensionBase Methods
        public override SubsetBounds GetBounds(SubsetBounds referenceBounds)
        {
            SubsetBounds bounds = referenceBounds.Clone();
            int outputWidth, outputHeight;
            // Only the sizes change; position and the other fields come from the clone. Example: a
            // swap matrix turns 640×480 into 480×640.
            this.GetSpan(referenceBounds.SizeX, referenceBounds.SizeY, out outputWidth, out outputHeight);
            bounds.SizeX = outputWidth;
            bounds.SizeY = outputHeight;
            return bounds;
        }

        public override Scaling GetScaling(Scaling referenceScaling)
        {
            //No modification if there are no items defined.
            Scaling scaling = referenceScaling.Clone();
            if (referenceScaling.Items == null)
            {
                return scaling;
            }

            var nrOfItems = referenceScaling.Items.Count;
            // Missing X and Y items, or items that are not distance items, count as 1.0 in the
            // products below.
            var scalingX = referenceScaling.Items.Contains("X") &&
                referenceScaling.Items["X"] is DistanceUnitItem
                    ? (referenceScaling.Items["X"] as DistanceUnitItem).Value
                    : 1.0;
            var scalingY = referenceScaling.Items.Contains("Y") &&
                (referenceScaling.Items["Y"] is DistanceUnitItem)
                    ? (referenceScaling.Items["Y"] as DistanceUnitItem).Value
                    : 1.0;
            
            for (int i = 0; i < nrOfItems; ++i)
            {
                var id = referenceScaling.Items[i].Id;
                if (string.IsNullOrEmpty(id))
                {
                    continue;
                }
                if (scaling.Items.Contains(id) && scaling.Items[id] is DistanceUnitItem && id != "Z")
                {
                    var item = scaling.Items[id] as DistanceUnitItem;
                    // Each distance item other than Z is recomputed from one matrix row: row 0 for
                    // X and row 1 for any other id. Example: the swap [[0,1],[1,0]] with X 0.2 and
                    // Y 0.3 gives X 0.3 and Y 0.2, and matrix[0,0] = 2 with X 0.2 gives X 0.4.
                    var val = (id == "X" ? 0 : 1); // 0..X, 1..Y
                    var valX = this.Matrix[val, 0] * scalingX;
                    var valY = this.Matrix[val, 1] * scalingY;
                    item.Value = Math.Sqrt(valX * valX + valY * valY);
                }
            }

            return scaling;
        }

        #endregion

        #region Local Methods

        private Affine2d GetCPPPrimitive()
        {
            // The cast throws InvalidCastException if the loaded instance is not an Affine2d.
            var obj = (Affine2d)new InvokeAssembly("CppAffine2d", false).GetInstance();
            obj.Interpolation = this.Interpolation;
            obj.Matrix = this.Matrix;
            obj.BackgroundPixel = BackgroundPixel;
            obj.ExecuteSite = this.ExecuteSite;
            return obj;
        }

        #endregion
    }
}
