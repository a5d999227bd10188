/*
 * Aligns an input image to a reference image from three pairs of matching points by running an
 * affine transform sub-function. PreExecuteOverride checks the images and that neither point
 * triple has duplicates. It pads the input to the reference size when the input is smaller in both
 * X and Y, and hands the transform a TransformableItems built from the points as landmarks.
 * ExecuteCore runs the transform and, when the input is larger in both X and Y, crops its
 * temporary result to the reference size into Output. The nested transform shrinks its tile size
 * by how much input each output tile reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Reflection;

using Vector = Zenlelio.Micro.Processing.Numerics.Vector;


namespace Zenlelio.Micro.Processing
{

    /// <summary>
    /// Aligns a 2D image to another.
    /// </summary>
    [FunctionAttribute("Align",
        "This function aligns a 2D image to a reference using 3 fiducial points.")]
    [ImageProcessing(2, 1, AffectedImageParts.Pixels,
        CanProcessMultiBlockImages = false)]
    public sealed class Align : FunctionBase, IXPersistable
    {
        /// <summary>
        /// A SafeAffineTransform that does the resampling and also supplies progress.
        /// </summary>
        private readonly AffineTransform affineTransform;
        private readonly IGetProgressInfo getProgressInfo;
        /// <summary>
        /// Input and reference points paired by position; the six Point properties read and write
        /// these slots.
        /// </summary>
        private readonly Point[] inputPoints;
        private readonly Point[] referencePoints;
        /// <summary>
        /// Reused to pad an input that is too small; kept hidden from the job manager.
        /// </summary>
        private readonly FuseSubset fuseSubset;

        /// <summary>
        /// Constructor.
        /// </summary>
        public Align()
        {
            affineTransform = new SafeAffineTransform();
            inputPoints = new Point[3];
            referencePoints = new Point[3];
            fuseSubset = new FuseSubset { IsJobmanagerVisible = false };
            affineTransform.ForceSizes = false;
            // GetProgressInfo forwards to the transform through this field.
            getProgressInfo = affineTransform;
        }

        #region Properties...
        /// <summary>
        /// Gets or sets the input.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.InputImage)]
        public IImage Input
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the reference.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public IImage Reference
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the output.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage Output
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the interpolation method for transformation.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter, 7)]
        public Interpolation Interpolation
        {
            // Stored on the transform itself, so it needs no field here and persists through the
            // enum branch of the XML methods.
            get { return affineTransform.Interpolation; }
            set { affineTransform.Interpolation = value; }
        }

        /// <summary>
        /// Gets the point (1) in the input.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter, 1)]
        public Point Point1Input
        {
            get { return inputPoints[0]; }
            set { inputPoints[0] = value; }
        }

        /// <summary>
        /// Gets the point (1) in the reference.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter, 4)]
        public Point Point1Reference
        {
            get { return referencePoints[0]; }
            set { referencePoints[0] = value; }
        }

        /// <summary>
        /// Gets the point (2) in the input.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter, 2)]
        public Point Point2Input
        {
            get { return inputPoints[1]; }
            set { inputPoints[1] = value; }
        }

        /// <summary>
        /// Gets the point (2) in the reference.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter, 5)]
        public Point Point2Reference
        {
            get { return referencePoints[1]; }
            set { referencePoints[1] = value; }
        }

        /// <summary>
        /// Gets the point (3) in the input.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter, 3)]
        public Point Point3Input
        {
            get { return inputPoints[2]; }
            set { inputPoints[2] = value; }
        }

        /// <summary>
        /// Gets the point (3) in the reference.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter, 6)]
        public Point Point3Reference
        {
            get { return referencePoints[2]; }
            set { referencePoints[2] = value; }
        }
        #endregion


        /// <summary>
        /// Gets the progress info.
        /// </summary>
        /// <returns></returns>
        public override ProgressInfo GetProgressInfo()
        {
            // The field is set in the constructor and never reassigned, so after construction this
            // branch is always taken.
            if (getProgressInfo != null)
            {
                return getProgressInfo.GetProgressInfo();
            }

            return null;
        }

        #region IXPersistable...
        /// <summary>
        /// Reads only parameter properties: points from X and Y attributes, each defaulting to 0
        /// when absent, and enums such as Interpolation parsed by name from element text. An
        /// unknown name makes Enum.Parse throw, and a missing element leaves the current value.
        /// </summary>
        void IXPersistable.LoadFromXml(IXStorage storage)
        {
            if (storage == null)
            {
                throw new ArgumentNullException("storage");
            }

            IList<IFunctionProperty> funProperties = new GeneralizedFunction(this).FunctionProperties;

            foreach (var funProperty in funProperties.Where(p => p.IsParameter()))
            {
                if (funProperty.PropertyType == typeof(Point))
                {
                    var point = storage.GetElement(funProperty.Name);
                    if (point != null)
                    {
                        double x = point.GetAttributeValue("X", 0.0);
                        double y = point.GetAttributeValue("Y", 0.0);

                        funProperty.Value = new Point(x, y);
                    }
                }
                else if (funProperty.PropertyType.IsEnum)
                {
                    var value = storage.GetElementValue(funProperty.Name, null);
                    if (value != null)
                    {
                        funProperty.Value = Enum.Parse(funProperty.PropertyType, value);
                    }
                }
            }
        }

        /// <summary>
        /// Points become an element with X and Y attributes; every other parameter is written as an
        /// element value.
        /// </summary>
        void IXPersistable.SaveToXml(IXStorage storage)
        {
            if (storage == null)
            {
                throw new ArgumentNullException("storage");
            }

            IList<IFunctionProperty> funProperties = new GeneralizedFunction(this).FunctionProperties;

            foreach (var funProperty in funProperties.Where(p => p.IsParameter()))
            {
                if (funProperty.PropertyType == typeof(Point))
                {
                    var point = storage.OpenElement(funProperty.Name);
                    Point p = (Point)funProperty.Value;
                    point.SetAttributeValue("X", p.X);
                    point.SetAttributeValue("Y", p.Y);
                }
                else
                {
                    storage.SetElementValue(funProperty.Name, funProperty.Value);
                }
            }
        }

        #endregion

        #region Main

        /// <summary>
        /// The main logic.
        /// </summary>
        protected override void ExecuteCore()
        {
            // Any failure in the transform is rethrown as a subroutine error naming both
            // functions.
            RunSubFunction(affineTransform, exception => { throw ProcessingExceptionHelper.SubroutineError(Name, affineTransform.Name, exception); });

            // Runs after the transform because, for a larger input, the transform wrote to a
            // temporary document.
            AdjustOutput(affineTransform.Output);
        }

        /// <summary>
        /// The logic before executing.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            // Input and Reference are checked as inputs and Output as output before any point
            // check.
            ImageProcessingFunction.DataCheck.GetClassChecks(this).CheckData(this, new[] { Input, Reference }, new[] { Output });

            // Duplicate points in either triple stop the run before any image work.
            CheckPoints(inputPoints, "Input");
            CheckPoints(referencePoints, "Reference");

            var subFunction = affineTransform;
            // AdjustInput may already run the padding sub-function here, during pre-execution.
            subFunction.Input = AdjustInput();
            subFunction.Dimension3rd = ThirdProcessingDimension.None;
            // For an input larger in both X and Y, the transform writes to a fresh document that
            // AdjustOutput later crops into Output; otherwise it writes to Output directly.
            subFunction.Output = IsInputLargerThanReference() ? new ImageDocument() : Output;
            subFunction.RegisterDimension = ImageDimension.None;
            // The collection holds a single TransformableItems built from the six points.
            subFunction.TransformableItemsCollection = new TransformableItemsCollection { GetTransformation() };
        }

        private static Vector AsVector(Point p)
        {
            return new Vector(p.X, p.Y);
        }

        /// <summary>
        /// Compares every pair once (i before j) with exact equality and throws for the later
        /// point. Example: Point1Input equal to Point3Input reports Point3Input as the offending
        /// parameter, with a localized message naming both.
        /// </summary>
        private void CheckPoints(IList<Point> points, string suffix)
        {
            for (int i = 0; i < points.Count - 1; ++i)
            {
                for (int j = i + 1; j < points.Count; ++j)
                {
                    if (points[j] == points[i])
                    {
                        string property2 = "Point" + (j + 1) + suffix;
                        string property1 = "Point" + (i + 1) + suffix;
                        string localizedName2 = Localizer.Instance.GetString("FunctionProperty_" + property2, property2);
                        string localizedName1 = Localizer.Instance.GetString("FunctionProperty_" + property1, property1);

                        string message = Localizer.Instance.GetStringFormat(
                            "ImageProcessingException_PointsMustBeDistinct",
                            "{0} ({1}) must not be the same as {2} ({3}).",
                            localizedName2,
                            property2,
                            localizedName1,
                            property1);

                        throw new ImageProcessingParameterException(property2, Name, message);
                    }
                }
            }
        }

        /// <summary>
        /// The items get a null container; the input points are appended as landmarks with 1 and
        /// the reference points with 2, then SetLandmarks is called for slot 0 with 2 and the input
        /// vectors. AsVector keeps only X and Y.
        /// </summary>
        private TransformableItems GetTransformation()
        {
            var transformationCollection = new TransformableItems(null);

            Vector[] inVectors = inputPoints.Select(AsVector).ToArray();
            Vector[] referenceVectors = referencePoints.Select(AsVector).ToArray();

            transformationCollection.AppendLandmarks(1, inVectors);
            transformationCollection.AppendLandmarks(2, referenceVectors);

            transformationCollection.SetLandmarks(0, 2, inVectors);

            return transformationCollection;
        }

        /// <summary>
        /// Pads only when the input is strictly smaller in both X and Y: the cloned bounds take the
        /// reference's X and Y sizes, and FuseSubset fills that document using a subset over the
        /// reference's X, Y and Z sizes. Example: a 300 by 200 input and a 512 by 512 reference
        /// give a 512 by 512 intermediate and X(1-512)|Y(1-512)|Z(1-n), with n the reference depth.
        /// If only one side is smaller, the input passes through unchanged.
        /// </summary>
        private IImage AdjustInput()
        {
            if (Input.Bounds.SizeX < Reference.Bounds.SizeX && Input.Bounds.SizeY < Reference.Bounds.SizeY)
            {
                var bounds = Input.Bounds.Clone();
                bounds.SetSize(ImageDimension.X, Reference.Bounds.SizeX);
                bounds.SetSize(ImageDimension.Y, Reference.Bounds.SizeY);

                var intermediate = new ImageDocument(Input.PixelType, bounds);
                fuseSubset.Input = Input;
                fuseSubset.Output = intermediate;
                fuseSubset.SubsetString = "X(1-" + Reference.Bounds.SizeX + ")|Y(1-" + Reference.Bounds.SizeY + ")" +
                    "|Z(1-" + Reference.Bounds.SizeZ + ")";
                
                RunSubFunction(fuseSubset, exception =>
                {
                    throw ProcessingExceptionHelper.SubroutineError(Name, fuseSubset.Name, exception);
                });

                return fuseSubset.Output;
            }

            return Input;
        }

        /// <summary>
        /// Crops only in the case that made PreExecuteOverride use a temporary document, so Input
        /// and Reference must not change between the two calls. Example: a 1024 by 768 input and a
        /// 512 by 512 reference are cut with X(1-512)|Y(1-512) into Output.
        /// </summary>
        private void AdjustOutput(IImage alignedOutput)
        {
            if (IsInputLargerThanReference())
            {
                var createSubset = new CreateSubset { Input = alignedOutput, Output = Output, SubsetString = "X(1-" + Reference.Bounds.SizeX + ")|Y(1-" + Reference.Bounds.SizeY + ")" };

                RunSubFunction(createSubset, exception =>
                {
                    throw ProcessingExceptionHelper.SubroutineError(Name, createSubset.Name, exception);
                });
            }
        }

        /// <summary>
        /// Strictly larger in both X and Y; equal sizes or only one larger side count as not
        /// larger.
        /// </summary>
        private bool IsInputLargerThanReference()
        {
            return Input.Bounds.SizeX > Reference.Bounds.SizeX && Input.Bounds.SizeY > Reference.Bounds.SizeY;
        }

        #endregion

        #region ...

        /// <summary>
        /// Affine transform that reduces its tile size according to the volume the transformation reads per tile.
        /// </summary>
        private sealed class SafeAffineTransform : AffineTransform
        {
            /// <summary>
            /// Taken once from the base tile size, so every run scales from the starting value
            /// rather than from a size reduced by an earlier run.
            /// </summary>
            private readonly int defaultTileSize;

            public SafeAffineTransform()
            {
                defaultTileSize = TileSize;
            }

            protected override void PreExecuteOverride()
            {
                base.PreExecuteOverride();

                AdjustTileSize();
            }

            /// <summary>
            /// Builds a 2D primitive from the current interpolation and the origin transform of
            /// CurrentView under the current InputBounds and OutputBounds, so its result depends on
            /// what those hold when called.
            /// </summary>
            private Affine2d Get2dPrimitive()
            {
                return new Affine2d(UseCPP)
                {
                    Interpolation = Interpolation,
                    Matrix = (double[,])GetOriginTransform(CurrentView, InputBounds, OutputBounds)
                };
            }

            /// <summary>
            /// 3D counterpart that also passes the third dimension and the ForceSizes flag.
            /// </summary>
            private Affine3d Get3dPrimitive()
            {
                return new Affine3d(UseCPP)
                {
                    Interpolation = Interpolation,
                    ThirdDimension = UsedImageDimension,
                    ForceSizes = ForceSizes,
                    Matrix = (double[,])GetOriginTransform(CurrentView, InputBounds, OutputBounds)
                };
            }

            private void AdjustTileSize()
            {
                // The bounds are replaced by the full image bounds while measuring, because both
                // primitives read them through GetOriginTransform, and are restored afterwards.
                var inputBounds = InputBounds;
                var outputBounds = OutputBounds;

                InputBounds = Input.Bounds.Clone();
                OutputBounds = Output.Bounds.Clone();
                var views = TransformableItemsCollection.SelectMany(item => item).ToArray();
                if (views.Any())
                {
                    // The worst view decides: the default tile size is divided by the largest
                    // factor and never drops below 100. Example: with a default of 512, factor 4
                    // gives 128 and factor 10 gives 51, raised to 100. A factor of 1 or less
                    // leaves TileSize unchanged.
                    double factor = views.Select(CalculateVolumeFactor).Max();
                    if (factor > 1)
                    {
                        TileSize = Math.Max((int)(defaultTileSize / factor), 100);
                    }
                }
                InputBounds = inputBounds;
                OutputBounds = outputBounds;
            }

            /// <summary>
            /// Sends a 100-pixel test tile, or a 100 cube for multidimensional data, through the
            /// primitive to find the input region it needs, and returns that region's size over the
            /// test size. Example: a 2D input rect of 200 by 150 gives 2 times 1.5, so 3.
            /// CurrentView is switched to the measured view and restored at the end.
            /// </summary>
            private double CalculateVolumeFactor(View view)
            {
                View prev = CurrentView;
                CurrentView = view;
                double result;
                if (IsMultiDimensional)
                {
                    const int testWidth = 100;
                    const int testHeight = 100;
                    const int testDepth = 100;
                    var blockContext = new BlockContext(new Int32Box(0, 0, 0, testWidth, testHeight, testDepth));
                    // The bounding boxes span a very large range so they do not limit the measured
                    // input region.
                    blockContext.InputBoundingBox = new Int32Box(-1073741823, -1073741823, -1073741823, int.MaxValue, int.MaxValue, int.MaxValue);
                    blockContext.OutputBoundingBox = blockContext.InputBoundingBox;
                    Get3dPrimitive().TransformTileContext(blockContext);
                    var rect = blockContext.InputBox;
                    result = (double)rect.Width / testWidth * blockContext.InputBox.Height / testHeight * blockContext.InputBox.Depth / testDepth;
                }
                else
                {
                    const int testWidth = 100;
                    const int testHeight = 100;
                    var tileContext = new TileContext(new Int32Rect(0, 0, testWidth, testHeight));
                    tileContext.InputBoundingRect = new Int32Rect(-1073741823, -1073741823, int.MaxValue, int.MaxValue);
                    tileContext.OutputBoundingRect = tileContext.InputBoundingRect;
                    Get2dPrimitive().TransformTileContext(tileContext);
                    var rect = tileContext.InputRect;
                    result = (double)rect.Width / testWidth * tileContext.InputRect.Height / testHeight;
                }
                CurrentView = prev;

                return result;
            }
        }
        #endregion
    }
}
