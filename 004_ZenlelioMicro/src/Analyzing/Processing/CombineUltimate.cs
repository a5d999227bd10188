/*
 * Evaluates a user-written pixel expression over up to four input images and writes up to three
 * output images. ExecuteCore keeps only the images whose slot names appear in the expression text,
 * splits each into 2D planes and pairs the planes by index. For each plane, ExecuteImageAccessor1
 * compiles the expression once and walks the plane in tiles. It copies each tile into scratch
 * Image2d buffers and runs Combine, or CombineParallel when TestExecuteParallel is set. It then
 * copies the output buffers back. VariableLong1 to VariableLong3 return values reported by the
 * processor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using CyriTix.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;

using Expr = Zenlelio.Micro.Analyzing.Expression;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Analyzing.Processing
{
    /// <summary>
    /// Performs an arbitrary calculation on up to four images.
    /// </summary>
    /// <threadsafety />
    /// <seealso cref="Expression"/>
    /// <seealso cref="TestRepeatCount"/>
    /// <seealso cref="VariableLong1"/>
    /// <seealso cref="VariableLong2"/>
    /// <seealso cref="VariableLong3"/>
    /// <seealso cref="TestExecuteParallel"/>
    /// <since>6.1</since>
    [Function("CombineUltimate", "Combines several images via an arbitrary expression.")]
    [ImageProcessing(AffectedImageParts.All, SupportedImageTypes=SupportedImageTypes.IImage, CanProcessMultiBlockImages=false,CanExecuteAsync=false,CanUseDirtyHandling=false,CanProcessInPlace=true,CanProcessRois=false)]
    public sealed class CombineUltimate : ImageProcessingFunction
    {
        /// <summary>
        /// Input documents for the current run, in slot order but only for slots the expression
        /// names. For example, an expression that uses Input2 and Input3 gives the list [Input2,
        /// Input3], so index 0, which later supplies the plane bounds, is Input2 and not Input1.
        /// </summary>
        private List<ImageDocument> inputImages = new List<ImageDocument>();

        /// <summary>
        /// Output documents for the current run, collected from Output1 to Output3 by the same name
        /// test as the inputs.
        /// </summary>
        private List<ImageDocument> outputImages = new List<ImageDocument>();

        /// <summary>
        /// Initializes a new instance of the <see cref="CombineUltimate"/> class.
        /// </summary>
        public CombineUltimate()
            : base()
        {
            // Base-pipeline tiling is off because ExecuteImageAccessor1 tiles each plane itself
            // with TileSize. The value 4096 * 4096 = 16,777,216 is an area, like the width *
            // height / 24 that CombineParallel passes to the same tile collection.
            this.UseTiling = false;
            this.TileMode = Image2dTileMode.Square;
            this.TileSize = 4096 * 4096;
            // Only one pipeline thread is used. Parallel work happens only through
            // TestExecuteParallel.
            this.MaxThreadCount = 1;
            this.UseDirtyHandling = false;
            // In-place runs are allowed; InitializeOutputImageDocumentOverride detects them and
            // leaves the output layout as it is.
            this.CanProcessInplace = true;
            this.AcceptTileSize = true;

            // With 1, each tile is calculated once. With 0, the repeat loops in Combine and
            // CombineParallel never call Calculate.
            this.TestRepeatCount = 1;
        }

        /// <summary>
        /// Gets or sets the first input image.
        /// </summary>
        [FunctionPropertyAttribute(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Input1
        {
            get { return this.InputImages.GetItemSafe(0); }
            set { this.InputImages.SetItemSafe(0, value); }
        }

        /// <summary>
        /// Gets or sets the second input image.
        /// </summary>
        [FunctionPropertyAttribute(FunctionPropertyCategories.InputImage, 1)]
        public IImage Input2
        {
            get { return this.InputImages.GetItemSafe(1); }
            set { this.InputImages.SetItemSafe(1, value); }
        }

        /// <summary>
        /// Gets or sets the third input image.
        /// </summary>
        [FunctionPropertyAttribute(FunctionPropertyCategories.InputImage, 2)]
        public IImage Input3
        {
            get { return this.InputImages.GetItemSafe(2); }
            set { this.InputImages.SetItemSafe(2, value); }
        }

        /// <summary>
        /// Gets or sets the fourth input image.
        /// </summary>
        [FunctionPropertyAttribute(FunctionPropertyCategories.InputImage, 3)]
        public IImage Input4
        {
            get { return this.InputImages.GetItemSafe(3); }
            set { this.InputImages.SetItemSafe(3, value); }
        }

        /// <summary>
        /// Gets or sets the first output image.
        /// </summary>
        [FunctionPropertyAttribute(FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage Output1
        {
            get { return this.OutputImages.GetItemSafe(0); }
            set { this.OutputImages.SetItemSafe(0, value); }
        }

        /// <summary>
        /// Gets or sets the second output image.
        /// </summary>
        [FunctionPropertyAttribute(FunctionPropertyCategories.Parameter, 1)]
        public IImage Output2
        {
            get { return this.OutputImages.GetItemSafe(1); }
            set { this.OutputImages.SetItemSafe(1, value); }
        }

        /// <summary>
        /// Gets or sets the third output image.
        /// </summary>
        [FunctionPropertyAttribute(FunctionPropertyCategories.Parameter, 2)]
        public IImage Output3
        {
            get { return this.OutputImages.GetItemSafe(2); }
            set { this.OutputImages.SetItemSafe(2, value); }
        }

        /// <summary>
        /// Gets or sets expression written in a Lua like syntax. Currently resulting image pixel type is extracted from the first input image.
        /// See documentation of ExpressionIp which also provides the list of supported functions. 
        /// </summary>
        /// <seealso cref="Expr.ExpressionIp"/>
        public string Expression
        {
            // Must be set before execution, because IsImagePresent calls Contains on it and a null
            // string would throw there.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the value of a function to return counter time.
        /// </summary>
        public long VariableLong1
        {
            // Reset to 0 once per plane. Combine overwrites it with the latest tile's value, while
            // CombineParallel adds each flagged worker's value to it.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the value of a function to return counter time.
        /// </summary>
        public long VariableLong2
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the value of a function to return counter time.
        /// </summary>
        public long VariableLong3
        {
            get;
            set;
        }

        /// <summary>
        /// Repeat the calculation multiple times. Small <see cref="Expression"/> and small images can take very little calculation time and so for profiling
        /// we need to repeat the calculation multiple times. Extracting the input images multiple times is not supported at the moment.
        /// </summary>
        public int TestRepeatCount
        {
            get;
            set;
        }

        /// <summary>
        /// Test execution parallel.
        /// </summary>
        public bool TestExecuteParallel
        {
            get;
            set;
        }

        /// <summary>
        /// Checks the pixel type.
        /// </summary>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <returns></returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Every pixel type is accepted here. Colour images are turned away later, when
            // ExecuteCore returns without writing anything.
            return true;
        }

        /// <summary>
        /// Executes the function-specific initialization of the output document which is part of the execution pipeline.
        /// </summary>
        /// <param name="referenceImageDocument">The reference image document.</param>
        /// <param name="outputImageDocument">The output image document.</param>
        protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
        {
            // Without a reference there is no size or type to copy, so the output document is left
            // untouched.
            if (referenceImageDocument == null)
            {
                return;
            }

            // Remove all pyramid data.
            outputImageDocument.RemovePyramidSubblocks(true, true);

            // The reference may wrap another document. Comparing the output with WrappedDocument
            // also detects in-place runs on the underlying document. Pyramid data has already been
            // removed above, so the in-place case loses it too.
            var referenceImageWrapper = referenceImageDocument as ImageDocumentWrapper;
            if (outputImageDocument == referenceImageDocument || (referenceImageWrapper != null && outputImageDocument == referenceImageWrapper.WrappedDocument))
            {
                // In-place access => cool
                return;
            }

            this.SkipChannelsOutsideWrappedRegion(referenceImageWrapper, outputImageDocument);

            // The output pixel type is taken from the reference document and is never derived from
            // the expression.
            var resultPixelType = referenceImageDocument.PixelType;

            // Initialize output image. Pixel data will be initialized separated.
            var intermediateInitializeModes = ImageInitializeModes.Bounds | ImageInitializeModes.SubBlocks | ImageInitializeModes.Metadata;
            // The output takes the reference's sizes and tags with cleared pixels.
            // ExecuteImageAccessor1 fills the pixels tile by tile afterwards.
            outputImageDocument.InitializeFrom(referenceImageDocument, intermediateInitializeModes, resultPixelType);
            // The image-level pixel type and bit count are set explicitly, as is each channel's in
            // the loop below, so every piece of metadata agrees with resultPixelType.
            outputImageDocument.Metadata.Information.Image.PixelType = resultPixelType;
            outputImageDocument.Metadata.Information.Image.ComponentBitCount = PixelHelper.GetComponentBitCount(resultPixelType);

            // Update image metadata.
            foreach (var currentChannel in outputImageDocument.Metadata.Information.Image.Dimensions.Channels)
            {
                currentChannel.PixelType = resultPixelType;
                currentChannel.ComponentBitCount = PixelHelper.GetComponentBitCount(resultPixelType);
            }

            foreach (var currentChannelSetting in outputImageDocument.Metadata.DisplaySetting.Channels)
            {
                // Every output channel gets the Color colour mode, whatever the reference's
                // display settings were.
                currentChannelSetting.ColorMode = ChannelColorModes.Color;
            }
        }

        /// <summary>
        /// Performs additional actions after executing the function. <br />
        /// Applies dirty regions to output images, modifies some image metadata, et cetera.
        /// </summary>
        protected override void PostExecuteOverride()
        {
            base.PostExecuteOverride();
            this.outputImages.ForEach(img =>
            {
                img.RaiseDataChanged();
                img.IsModified = true;
            });
            this.outputImages.Clear();
        }

        /// <summary>
        /// Executes the core.
        /// </summary>
        protected override void ExecuteCore()
        {
            // The lists are emptied first because AreImagePresent only appends to them.
            this.inputImages.Clear();
            this.outputImages.Clear();

            // Fails when the expression names a slot that is out of range or does not hold an
            // ImageDocument. The function then writes nothing.
            bool resultCheck = this.AreImagePresent(this.inputImages, this.outputImages);
            if (!resultCheck)
            {
                return;
            }

            // An expression that names no input still gets Input1 here, so there are bounds and a
            // plane count to work from. If Input1 is not an ImageDocument, the entry is null, the
            // loop below stops at once and the run ends at the accessorsInput check.
            if (this.inputImages.Count < 1)
            {
                this.inputImages.Add(this.Input1 as ImageDocument);
            }

            // Starting the minimum at 1000 means at most 1000 planes are processed, even when
            // every image has more.
            var imageCountInput = 1000;
            List<ImageAccessorCollection> accessorsInput = new List<ImageAccessorCollection>();
            for (int index = 0; index < this.inputImages.Count; ++index)
            {
                var inputImage = this.inputImages[index];
                // A null entry ends the scan, and any images after it are not used.
                if (inputImage == null)
                {
                    break;
                }

                // One colour image makes the whole function return before any plane is processed.
                if (PixelHelper.GetIsColor(inputImage.PixelType))
                {
                    // No color at the moment.
                    return;
                }

                // Split2d gives one accessor per 2D plane. Later, the same index from every
                // collection is processed together, so images are matched purely by plane order.
                var accessorInput = inputImage.CreateAccessor().Split2d();

                accessorsInput.Add(accessorInput);

                imageCountInput = Math.Min(imageCountInput, accessorInput.Count);
            }

            var imageCountOutput = 1000;
            List<ImageAccessorCollection> accessorsOutput = new List<ImageAccessorCollection>();
            for (int index = 0; index < this.outputImages.Count; ++index)
            {
                var outputImage = this.outputImages[index];
                if (outputImage == null)
                {
                    // Same rule as for inputs: a null output ends the scan of outputs.
                    break;
                }

                if (PixelHelper.GetIsColor(outputImage.PixelType))
                {
                    // No color at the moment.
                    return;
                }

                var accessorOutput = outputImage.CreateAccessor().Split2d();

                accessorsOutput.Add(accessorOutput);

                imageCountOutput = Math.Min(imageCountOutput, accessorOutput.Count);
            }

            // No input accessor means there are no bounds to tile, so the run ends here.
            if (accessorsInput.Count < 1)
            {
                this.inputImages.Clear();
                this.outputImages.Clear();
                return;
            }

            // Example: inputs with 5 and 4 planes and one output with 3 planes give 3 processed
            // planes. If the expression names no output, imageCountOutput stays 1000 and the
            // planes are still evaluated, with nothing copied back.
            var imageCount = Math.Min(imageCountOutput, imageCountInput);
            if (imageCount < 1)
            {
                this.inputImages.Clear();
                this.outputImages.Clear();
                return;
            }

            // For each plane index, the matching plane is gathered from every input and every
            // output in list order, and that set is evaluated.
            for (int index = 0; index < imageCount; ++index)
            {
                List<ImageAccessor> inputSubList = new List<ImageAccessor>();
                List<ImageAccessor> outputSubList = new List<ImageAccessor>();

                foreach (var imageAccessorCollection in accessorsInput)
                {
                    inputSubList.Add(imageAccessorCollection[index]);
                }

                foreach (var imageAccessorCollection in accessorsOutput)
                {
                    outputSubList.Add(imageAccessorCollection[index]);
                }

                this.ExecuteImageAccessor1(inputSubList, outputSubList);
            }

            // Only the inputs are released here: the outputs stay listed until PostExecuteOverride
            // has announced their new pixels.
            this.inputImages.Clear();
        }

        /// <summary>
        /// Evaluates the expression over one plane. inputSubList and outputSubList hold the same
        /// plane index from each image, and the first input supplies the bounds used to tile the
        /// plane.
        /// </summary>
        private void ExecuteImageAccessor1(List<ImageAccessor> inputSubList, List<ImageAccessor> outputSubList)
        {
            var subsetBounds = inputSubList[0].Bounds.Clone();

            // Every input and output in this plane is read and written through these same tile
            // rectangles.
            var imageExtractor = new AnalysisImageTileCollection(Image2dTileMode.Square, subsetBounds.GetRoi(), this.TileSize);

            List<Image2d> inputImage2dList = new List<Image2d>();
            List<Image2d> outputImage2dList = new List<Image2d>();

            for (int index = 0; index < inputSubList.Count; index++)
            {
                var pixelType = inputSubList[index].PixelType;
                // GenerateProgram receives these buffers before any tile is loaded, so they carry
                // the pixel types. Their contents are replaced per tile by InitializeFrom below.
                inputImage2dList.Add(new Image2d(10, 10, pixelType));
            }

            for (int index = 0; index < outputSubList.Count; index++)
            {
                var pixelType = outputSubList[index].PixelType;
                outputImage2dList.Add(new Image2d(10, 10, pixelType));
            }

            // The full plane size goes to the processor along with each tile's offset, so the
            // expression sees whole-image coordinates rather than tile-local ones.
            var imageWidth = inputSubList[0].Bounds.SizeX;
            var imageHeight = inputSubList[0].Bounds.SizeY;

            // The expression is compiled once per plane. Combine and every parallel worker fetch
            // their processor through the returned key.
            var key = Expr.ExpressionIp.GenerateProgram(this.Expression, inputImage2dList.ToArray(), outputImage2dList.ToArray(), Expr.GenerateProgramIpMode.ImplizitConversion);
            // The variables are reset once per plane, so when ExecuteCore finishes they describe
            // only the last plane processed.
            this.ResetVariables();

            for (int tileIndex = 0; tileIndex < imageExtractor.Count; ++tileIndex)
            {
                var tile = imageExtractor[tileIndex];

                var initializeMode2d1 = Image2dInitializeModes.CopyContent;

                for (int index = 0; index < inputSubList.Count; index++)
                {
                    // Input buffers are loaded from the source plane over the tile rectangle,
                    // using InitFromReference.
                    inputImage2dList[index].InitializeFrom(inputSubList[index], tile.Rect, Image2dBorder.Empty, initializeMode2d1, inputSubList[index].PixelType);
                }

                var initializeMode2d2 = Image2dInitializeModes.Extent;

                for (int index = 0; index < outputSubList.Count; index++)
                {
                    // Output buffers get only the tile geometry and pixel type. The
                    // InitFromReference flag used for inputs is not passed here.
                    outputImage2dList[index].InitializeFrom(outputSubList[index], tile.Rect, Image2dBorder.Empty, initializeMode2d2, outputSubList[index].PixelType);
                }

                if (!this.TestExecuteParallel)
                {
                    this.Combine(inputImage2dList.ToArray(), outputImage2dList.ToArray(), tile.Rect.X, tile.Rect.Y, imageWidth, imageHeight, key);
                }
                else
                {
                    this.CombineParallel(inputImage2dList.ToArray(), outputImage2dList.ToArray(), tile.Rect.X, tile.Rect.Y, imageWidth, imageHeight, key);
                }

                for (int index = 0; index < outputSubList.Count; index++)
                {
                    // Results exist only in the scratch buffers until this copy writes them into
                    // the output plane at the tile's position.
                    outputImage2dList[index].CopyPixelsTo(outputSubList[index], tile.Rect);
                }

            }

            // The scratch buffers are reused for every tile and disposed only after the last one.
            foreach (var image2d in inputImage2dList)
            {
                image2d.Dispose();
            }

            foreach (var image2d in outputImage2dList)
            {
                image2d.Dispose();
            }
        }

        /// <summary>
        /// Combine the supplied input image.
        /// </summary>
        /// <param name="inputImage2d">The input image2d.</param>
        /// <param name="outputImage2d">The output image2d.</param>
        /// <param name="ofsx">The x offset relative to complete image.</param>
        /// <param name="ofsy">The y offset relative to complete image.</param>
        /// <param name="imageWidth">Width of the image.</param>
        /// <param name="imageHeight">Height of the image.</param>
        /// <param name="key">The key.</param>
        private void Combine(Image2d[] inputImage2d, Image2d[] outputImage2d, int ofsx, int ofsy, int imageWidth, int imageHeight, string key)
        {
            // If no processor is returned or Initialize fails, the method returns without error
            // and leaves the variables unchanged.
            var processor = Expr.ExpressionIp.GetInstance(key);
            if (processor == null)
            {
                return;
            }

            if (!processor.Initialize(inputImage2d, outputImage2d, imageWidth, imageHeight))
            {
                return;
            }

            for (var repeatCount = 0; repeatCount < this.TestRepeatCount; ++repeatCount)
            {
                // The rectangle covers the whole buffer in buffer-local coordinates starting at
                // 0,0, while ofsx and ofsy place it inside the full image.
                processor.Calculate(new Int32Rect(0, 0, inputImage2d[0].Width, inputImage2d[0].Height), ofsx, ofsy);
            }

            // These values are overwritten, not summed. Tiles reporting 5 and then 7 leave
            // VariableLong1 at 7.
            this.VariableLong1 = processor.VariableLong1;
            this.VariableLong2 = processor.VariableLong2;
            this.VariableLong3 = processor.VariableLong3;
        }

        /// <summary>
        /// Combine the supplied input image in parallel mode.
        /// </summary>
        /// <param name="inputImage2d"></param>
        /// <param name="outputImage2d"></param>
        /// <param name="ofsx">The x offset relative to complete image.</param>
        /// <param name="ofsy">The y offset relative to complete image.</param>
        /// <param name="imageWidth">Width of the image.</param>
        /// <param name="imageHeight">Height of the image.</param>
        /// <param name="key">The key.</param>
        private void CombineParallel(Image2d[] inputImage2d, Image2d[] outputImage2d, int ofsx, int ofsy, int imageWidth, int imageHeight, string key)
        {
            // Properties cannot be passed by ref, so locals hold the running values for
            // Interlocked.Add. They start from the current properties, so sums build up across all
            // tiles of a plane until ResetVariables runs.
            var variableLong1 = this.VariableLong1;
            var variableLong2 = this.VariableLong2;
            var variableLong3 = this.VariableLong3;

            for (int index = 0; index < inputImage2d.Length; index++)
            {
                // BeginAccess on every buffer before the workers start, and EndAccess after ForAll
                // returns, bracket all concurrent reads and writes.
                inputImage2d[index].BeginAccess();
            }

            for (int index = 0; index < outputImage2d.Length; index++)
            {
                outputImage2d[index].BeginAccess();
            }

            var templateImage = inputImage2d[0];

            // Aims at about 24 strips per tile. For a 4096 by 4096 tile, the target is 16,777,216
            // / 24 = 699,050 after integer division.
            var optimalTileSize = templateImage.Width * templateImage.Height / 24;

            AnalysisImageTileCollection imageTileCollection = new AnalysisImageTileCollection(Image2dTileMode.Horizontal, new Int32Rect(0, 0, templateImage.Width, templateImage.Height), optimalTileSize);
            // The offset moves each strip's OffsetX and OffsetY into whole-image coordinates,
            // while its Rect stays buffer-local for Calculate.
            imageTileCollection.SetOffset(ofsx, ofsy);

            var parallelImageTileCollection = from x in imageTileCollection.AsParallel()
                                              select x;

            // ForAll runs the body on several threads. Each strip fetches and initializes a
            // processor itself instead of sharing one from a single call.
            parallelImageTileCollection.ForAll(tile =>
            {
                var processor = Expr.ExpressionIp.GetInstance(key);
                if (processor == null)
                {
                    return;
                }

                if (!processor.Initialize(inputImage2d, outputImage2d, imageWidth, imageHeight))
                {
                    return;
                }

                for (var repeatCount = 0; repeatCount < this.TestRepeatCount; ++repeatCount)
                {
                    processor.Calculate(tile.Rect, tile.OffsetX, tile.OffsetY);
                }

                // Only the variables a processor flags are added. Two strips that both flag
                // VariableLong1 with 5 and 7, starting from 0, give 12, where Combine would keep
                // only the last value.
                Expr.ProcessorIpVariableFlags variableFlags = processor.VariableFlags;
                if ((variableFlags & Expr.ProcessorIpVariableFlags.VariableLong1) != 0)
                {
                    Interlocked.Add(ref variableLong1, processor.VariableLong1);
                }

                if ((variableFlags & Expr.ProcessorIpVariableFlags.VariableLong2) != 0)
                {
                    Interlocked.Add(ref variableLong2, processor.VariableLong2);
                }

                if ((variableFlags & Expr.ProcessorIpVariableFlags.VariableLong3) != 0)
                {
                    Interlocked.Add(ref variableLong3, processor.VariableLong3);
                }
            });

            // The totals are written back only after ForAll has returned, so no worker touches the
            // properties.
            this.VariableLong1 = variableLong1;
            this.VariableLong2 = variableLong2;
            this.VariableLong3 = variableLong3;

            for (int index = 0; index < inputImage2d.Length; index++)
            {
                inputImage2d[index].EndAccess();
            }

            for (int index = 0; index < outputImage2d.Length; index++)
            {
                outputImage2d[index].EndAccess();
            }

        }

        private void ResetVariables()
        {
            this.VariableLong1 = 0L;
            this.VariableLong2 = 0L;
            this.VariableLong3 = 0L;
        }

        /// <summary>
        /// Appends the slot to images when the expression mentions its name, and returns false only
        /// for a mentioned slot that is out of range or not an ImageDocument. The test is a plain
        /// substring search, so the name also matches inside a longer identifier.
        /// </summary>
        private bool IsImagePresent(List<ImageDocument> images, ObservableCollection<IImage> imagesI, string baseName, int imageIndex)
        {
            // Names are 1-based: imageIndex 1 with baseName "Input" gives "Input2".
            var name = string.Format("{0}{1}", baseName, imageIndex + 1);
            if (this.Expression.Contains(name))
            {
                if (imageIndex >= imagesI.Count)
                {
                    return false;
                }

                var image = imagesI[imageIndex] as ImageDocument;
                if (image == null)
                {
                    return false;
                }

                images.Add(image);
            }

            return true;
        }

        private bool AreImagePresent(List<ImageDocument> inputs, List<ImageDocument> outputs)
        {
            // Inputs are checked first, then outputs. The first mentioned slot that fails stops
            // the scan, and entries already appended stay in the lists.
            for (int index = 0; index < 4; index++)
            {
                var result = this.IsImagePresent(inputs, this.InputImages, "Input", index);
                if (!result)
                {
                    return false;
                }
            }

            for (int index = 0; index < 3; index++)
            {
                var result = this.IsImagePresent(outputs, this.OutputImages, "Output", index);
                if (!result)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
