/*
 * Turns one grouped set of processing items into an image document, checks it, runs the image
 * analysis on it and returns measurements read back from that document. Process builds the
 * document with the shared static factory and the channel names. Run then calls CheckImage,
 * confirms that the document splits into at least one 2D image, and runs a processing analyzer
 * synchronously on a clone of the setting. The returned AnalyzerResult reads values from the
 * analyzed document by region class and feature name. Cancellation is checked before and during
 * the run and surfaces as OperationCanceledException.
 */
namespace Zenlelio.Micro.Acquisition.Processing.Analysis
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Threading;

    using Zenlelio.Micro.Analyzing;
    using Zenlelio.Micro.Analyzing.Processing;
    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Diagnostics;
    using CyriTix;
    using Zenlelio.Micro.Metadata;
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.Reflection;

    using ProcessingAnalyzer = Zenlelio.Micro.Analyzing.Processing.Analyzer;

    /// <summary>
    /// Provides two dimensional image analysis processings.
    /// </summary>
    internal sealed class Analyzer : IAnalyzer
    {
        /// <summary>
        /// Passed unchanged as the processing analyzer's TileSize.
        /// </summary>
        private const int TileSize = 268435456;

        /// <summary>
        /// Upper limit in pixels for the larger of the image's width and height, checked in
        /// CheckImage.
        /// </summary>
        private const int MaxImageSize = 22000;

        private static readonly ILog2 defaultLogger = Log4NetWrapper.GetLogger(typeof(Analyzer));

        /// <summary>
        /// A single static factory is used by all instances; it aligns X, Y and T of
        /// the documents it builds to zero.
        /// </summary>
        private static readonly ImageDocumentFactory ImageDocumentFactory = new ImageDocumentFactory(new[]
                                                                                                         {
                                                                                                             ImageDimension.X,
                                                                                                             ImageDimension.Y,
                                                                                                             ImageDimension.T
                                                                                                         });

        [NotNull]
        private readonly string[] channelNames;

        [NotNull]
        private readonly ILog2 logger;

        [NotNull]
        private readonly ImageAnalysisSetting setting;

        /// <summary>
        /// Initializes a new instance of the <see cref="Analyzer" /> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="setting">The setting.</param>
        /// <param name="channelNames">The channel names.</param>
        /// <exception cref="System.ArgumentNullException">setting
        /// or
        /// channelNames</exception>
        public Analyzer([CanBeNull] ILog2 logger, [NotNull] ImageAnalysisSetting setting, [NotNull] string[] channelNames)
        {
            if (setting == null)
            {
                throw new ArgumentNullException("setting");
            }

            if (channelNames == null)
            {
                throw new ArgumentNullException("channelNames");
            }

            this.setting = setting;
            // A null logger is allowed and is replaced by the type's static logger; the setting
            // and channel names are required.
            this.logger = logger ?? defaultLogger;
            this.channelNames = channelNames;
        }

        /// <summary>
        /// Processes the analysis.
        /// </summary>
        /// <param name="items">The image subsets that form an image stack that represents an image of multiple dimensions.</param>
        /// <param name="token">The token.</param>
        /// <returns>
        /// The simple result.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">items</exception>
        public IAnalyzerResult Process(IProcessingItem[] items, CancellationToken token)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            this.logger.DebugFormat("Processing {0} item(s), first item is {1}.", items.Length, items.FirstOrDefault());
            
            var imageDocument = ImageDocumentFactory.CreateImageDocument(items, this.channelNames);
            
            this.logger.DebugFormat("Processing image {0} with bounds {1}.", imageDocument, imageDocument.Bounds);

            // Checked after the document is built and before any analysis, so a cancelled run
            // throws OperationCanceledException, which the filter logs at Info.
            token.ThrowIfCancellationRequested();

            return Run(this.setting, imageDocument, token);
        }

        /// <summary>
        /// Checks the image.
        /// </summary>
        /// <param name="ias">The analysis setting.</param>
        /// <param name="imageDocument">The image.</param>
        /// <exception cref="ImageProcessingInputException">Checks.</exception>
        private static void CheckImage([NotNull] ImageAnalysisSetting ias, [NotNull] ImageDocument imageDocument)
        {
            // Image size check
            int max = Math.Max(imageDocument.Bounds.SizeX, imageDocument.Bounds.SizeY);
            // Example: a 22000 x 500 image passes and a 22001 x 10 image throws, since only the
            // larger side is compared.
            if (max > MaxImageSize)
            {
                var itemText = Localizer.Instance.GetString("ImageAnalysisWizard_RunImageSizeCheck", "Size");
                // The localized text receives MaxImageSize as its format argument.
                var message = string.Format(CultureInfo.CurrentCulture, itemText, MaxImageSize);
                throw new ImageProcessingInputException(typeof(Analyzer).Name, message);
            }

            // Channel / Phase Check #25496
            var phaseCheck = ImageAnalysisSettingHelper.PhaseChannelCheck(
                    ias, imageDocument.Metadata.DisplaySetting.Channels, null);
            // When the setting's channels do not match the image's display channels, the message
            // lists the channel names the setting expects.
            if (!phaseCheck)
            {
                // this is unlikely to happen
                string analysisChannelNames;
                ImageAnalysisSettingHelper.GetChannelNames(ias, out analysisChannelNames);
                string message = Localizer.Instance.GetStringFormat(
                    "ImageAnalysisWizard_RunImageChannelsCheck", "CheckChannels {0}", analysisChannelNames);
                throw new ImageProcessingInputException(typeof(Analyzer).Name, message);
            }
        }

        /// <summary>
        /// Runs the specified image analysis.
        /// </summary>
        /// <param name="rch">The analysis.</param>
        /// <param name="imageDocument">The image document.</param>
        /// <param name="token">The token.</param>
        /// <returns>The results.</returns>
        private static IAnalyzerResult Run([NotNull] ImageAnalysisSetting rch, [NotNull] ImageDocument imageDocument, CancellationToken token)
        {
            CheckImage(rch, imageDocument);

            var imageAccessorCollection = imageDocument.CreateAccessor().Split2d();
            // The split result is only used to reject a document that has no 2D image, which
            // throws ImageProcessingException.
            if (imageAccessorCollection.Count < 1)
            {
                throw new ImageProcessingException(typeof(Analyzer).Name, "No data.");
            }

            // The analyzer gets a clone of the setting, so each run works on its own copy rather
            // than on the instance the filter uses for every image. Parallel execution and the job
            // manager are turned off.
            var analyzer = new ProcessingAnalyzer
            {
                Input = imageDocument,
                ImageAnalysisSetting = (ImageAnalysisSetting)rch.Clone(),
                AnalyzerMode = AnalyzerModes.AnalyzeByNameResults, 
                TileSize = TileSize,
                ExecuteParallel = false,
                IsJobmanagerVisible = false
            };

            var a = analyzer;

            token.ThrowIfCancellationRequested();

            // The run is started asynchronously but waited on at once, so Run returns only after
            // the analysis ends; WaitForCompletion receives the token.
            a.ExecuteAsync();
            ProcessingFunctionTransformBase.WaitForCompletion(a, token);

            // Results are not taken from the analyzer; AnalyzerResult reads them from the analyzed
            // document.
            return new AnalyzerResult(imageDocument);
        }

        /// <summary>
        /// Represents the analyzer result.
        /// </summary>
        private sealed class AnalyzerResult : IAnalyzerResult
        {
            [NotNull]
            private readonly Analyzer2dResultAccessor resultAccessor;

            public AnalyzerResult([NotNull] ImageDocument analyzedDocument)
            {
                if (analyzedDocument == null)
                {
                    throw new ArgumentNullException("analyzedDocument");
                }

                // The accessor reads over the document's full bounds.
                this.resultAccessor = new Analyzer2dResultAccessor(analyzedDocument, analyzedDocument.Bounds);
            }

            public double GetMeasurement(RegionClass regionClass, MeasurementFeatureInfo feature)
            {
                // Values are looked up by the region class name and the feature's localized name.
                return this.resultAccessor.GetValue(regionClass.Name, feature.NameLocalized);
            }

            public override string ToString()
            {
                return string.Format(
                    "Results for document {0} with bounds {1}: {2}",
                    this.resultAccessor.ImageDocument,
                    this.resultAccessor.ImageDocument.Bounds,
                    this.resultAccessor);
            }
        }
    }
}
