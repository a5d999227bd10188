/*
 * Equalizes the contrast of an integer-typed image by remapping its gray values through a lookup
 * table built from the cumulative histogram, clipped at lower and upper fractions of the pixel
 * count. PreExecuteOverride checks the inputs and initializes the output document from the input.
 * ExecuteCore then splits the input into image groups, and for each group runs a histogram
 * sub-function followed by the nested Equalizer, which turns that histogram into a table and
 * applies it to 2D subblocks in parallel. Progress flows through a ProgressHelper that exists only
 * during a run, and after success PostExecuteOverride rebuilds the output's channel display
 * settings.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using CyriTix;
using CyriTix.Primitives;
using CyriTix.View;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using System.Linq;

#endregion Using Directives

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Adapts the image contrast by using the cumulative image histogram.
    /// </summary>
    [ImageProcessing( 1, 1, AffectedImageParts.Pixels, SupportedImageTypes = SupportedImageTypes.All )]
    public partial class HistogramEqualization
        : FunctionBase
        , IDynamicMetadata
    {
        /// <summary>
        /// The input image.
        /// </summary>
        private IImage input;
        /// <summary>
        /// The output image.
        /// </summary>
        private IImage output;
        /// <summary>
        /// While z mode.
        /// </summary>
        private bool allZ;
        /// <summary>
        /// While t mode.
        /// </summary>
        private bool allT;
        /// <summary>
        /// The relative (to the maximal intensity in output) threshold through.
        /// </summary>
        private double highThreshold;
        /// <summary>
        /// The relative (to the maximal intensity in output) threshold through.
        /// </summary>
        private double lowThreshold;
        /// <summary>
        /// The progress helper.
        /// </summary>
        private ProgressHelper progressHelper;

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public HistogramEqualization()
        {
            // The defaults leave the top 0.5 % and the bottom 0.5 % of pixels out of the stretch.
            // Both lie inside the ValueRange limits and inside the [0.5, 1] and [0, 0.5] bounds
            // that the table builder enforces.
            this.HighThreshold = 0.995;
            this.LowThreshold = 0.005;
        }

        /// <summary>
        /// Gets or sets the input image.
        /// </summary>
        [FunctionProperty( FunctionPropertyCategories.PrimaryInputImage )]
        public IImage Input
        {
            get
            {
                return this.input;
            }
            set
            {
                // Every setter calls VerifyAccess, so no parameter can change while ExecuteCore is
                // reading it.
                VerifyAccess();
                this.input = value;
            }
        }

        /// <summary>
        /// Gets or sets the output image.
        /// </summary>
        [FunctionProperty( FunctionPropertyCategories.PrimaryOutputImage )]
        public IImage Output
        {
            get
            {
                return this.output;
            }
            set
            {
                VerifyAccess();
                this.output = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if this function should run on all z planes.
        /// </summary>
        [FunctionProperty( FunctionPropertyCategories.Parameter, 1 )]
        public bool AllZ
        {
            get
            {
                return this.allZ;
            }
            set
            {
                VerifyAccess();
                this.allZ = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if this function should run on all time points.
        /// </summary>
        [FunctionProperty( FunctionPropertyCategories.Parameter, 2 )]
        public bool AllT
        {
            get
            {
                return this.allT;
            }
            set
            {
                VerifyAccess();
                this.allT = value;
            }
        }

        /// <summary>
        /// Gets or sets the relative (to the maximal intensity in input) threshold through.
        /// </summary>
        [FunctionProperty( FunctionPropertyCategories.Parameter, 3, ShowAll = ShowAllMode.ShowAlways )]
        [ValueRange( false, MinInclusive = 0.9, MaxInclusive = 1.0, SmallStep = 0.001, LargeStep = 0.010 )]
        public double HighThreshold
        {
            get
            {
                return this.highThreshold;
            }
            set
            {
                VerifyAccess();
                this.highThreshold = value;
            }
        }

        /// <summary>
        /// Gets or sets the relative (to the maximal intensity in input) threshold through.
        /// </summary>
        [FunctionProperty( FunctionPropertyCategories.Parameter, 4, ShowAll = ShowAllMode.ShowAlways )]
        [ValueRange( false, MinInclusive = 0.0, MaxInclusive = 0.1, SmallStep = 0.001, LargeStep = 0.010 )]
        public double LowThreshold
        {
            get
            {
                return this.lowThreshold;
            }
            set
            {
                VerifyAccess();
                this.lowThreshold = value;
            }
        }

        /// <inheritdoc />
        public override ProgressInfo GetProgressInfo()
        {
            // The helper is copied to a local because PostExecuteOverride sets the field to null,
            // and that can happen between the null check and the calls below.
            var helper = this.progressHelper;

            if ( helper != null )
            {
                // The helper's combined progress is stored in ProgressPercentage before the base
                // info is built, so the returned info carries it.
                this.ProgressPercentage = helper.GetProgress();
                return helper.GetProgressInfo( base.GetProgressInfo() );
            }

            return base.GetProgressInfo();
        }

        void IDynamicMetadata.UpdateMetadata()
        {
            IImage srcImage = this.Input;
            // With no input the dimensions are unknown, so both options stay visible.
            if ( srcImage == null )
            {
                this.Metadata[nameof( this.AllT )].Visibility = Visibility.Visible;
                this.Metadata[nameof( this.AllZ )].Visibility = Visibility.Visible;
                return;
            }

            var srcBounds = srcImage.Bounds;
            // AllT is offered only when the input has a valid T dimension with more than one time
            // point; for example, SizeT 1 collapses it. AllZ follows the same rule for z planes.
            bool propertyIsVisible = srcBounds.ValidT && srcBounds.SizeT > 1;
            this.Metadata[nameof( this.AllT )].Visibility = propertyIsVisible ? Visibility.Visible : Visibility.Collapsed;
            propertyIsVisible = srcBounds.ValidZ && srcBounds.SizeZ > 1;
            this.Metadata[nameof( this.AllZ )].Visibility = propertyIsVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <inheritdoc />
        protected override void ExecuteCore()
        {
            // A new helper is created for each run, and RunSubFunction and GetProgressInfo use it
            // until PostExecuteOverride clears it.
            this.progressHelper = new ProgressHelper( this.RunSubFunction );

            // Initialize the bounds transform.
            var clone = new BoundsTransform( b => b.Clone(), ThirdProcessingDimension.None ); // By default the transform is set to identity.
            // The offset between clones of the input and output bounds is stored in the transform,
            // which the equalizer receives below.
            clone.SetGlobalOffset( this.Input.Bounds.Clone(), this.Output.Bounds.Clone() );

            // Both sub-functions are created once and reused for every image group. Leaving the
            // using blocks disposes them, which for the equalizer also clears its image factory
            // and closes its cancellation adapter.
            using ( var imageHistogram = new ImageHistogram() )
            using ( var equalizer = new Equalizer( this.Output.CreateAccessor() ) )
            {
                // Prepare histogram.
                imageHistogram.Maximum2dDataSize = int.MaxValue; // Ensure full resolution, otherwise the histogram would not match because bounds transform.

                imageHistogram.ScaleHistogram = true;
                imageHistogram.EvaluationMode = StatisticsEvaluationMode.ConsiderAllCoordinates;
                imageHistogram.Name = Localizer.Instance.GetString( "HistogramEqualization_CalculatingHistogram", "Calculating Histogram..." );
                imageHistogram.UseDirtyHandling = false;
                
                // Prepare equalize.
                equalizer.BoundsTransform = clone;
                equalizer.ImageFactory = new Image2dFactory();
                // The adapter's token is the one the lookup table builder checks while it works.
                equalizer.CancellationAdapter = CancellationAdapter.Create( this );
                equalizer.Name = Localizer.Instance.GetString( "HistogramEqualization_Equalizing", "Equalizing..." );
                // The thresholds pass on as fractions. The table builder throws if the lower one
                // is above 0.5 or the upper one is below 0.5.
                equalizer.LowerThreshold = this.LowThreshold;
                equalizer.UpperThreshold = this.HighThreshold;

                // Split into single images and cycle them...
                var images = this.SplitIntoHistogramImages( this.input.CreateAccessor() );
                // Each image runs two weighted steps, histogram then equalization, each with
                // weight 0.5 / n, so all steps add up to 1. For example, 4 images give a weight of
                // 0.125 to each of 8 steps.
                var numberOfFunctionCalls = (double)images.Length;
                var progressWeight = 0.5 / numberOfFunctionCalls;
                foreach ( var image in images )
                {
                    // Cancellation is checked before each step, so a cancelled run stops between
                    // images or between an image's histogram and its equalization.
                    this.CheckCancel();
                    imageHistogram.Input = image;
                    var histogram = this.CreateHistogram( imageHistogram, progressWeight );
                    this.CheckCancel();
                    equalizer.Input = image;
                    // The equalizer always gets the histogram of the same image it processes, so
                    // each group gets its own table.
                    equalizer.Histogram = histogram;
                    this.RunSubFunction( equalizer, progressWeight );
                }
            }
        }

        /// <inheritdoc />
        protected override void PostExecuteOverride()
        {
            // With the helper cleared first, GetProgressInfo falls back to the base info from here
            // on.
            this.progressHelper = null;

            if ( this.LastError == null )
            {
                AdjustDataMappings();
            }
        }

        /// <inheritdoc />
        protected override void PreExecuteOverride()
        {
            if ( this.Input == null )
            {
                throw ProcessingExceptionHelper.MissingInput( this.Name );
            }

            if ( this.Output == null )
            {
                throw ProcessingExceptionHelper.MissingOutput( this.Name );
            }

            // Floating-point input is rejected here, before anything is written to the output.
            if ( !PixelHelper.GetIsInteger( this.Input.PixelType ) )
            {
                throw ProcessingExceptionHelper.UnsupportedInputPixelType( this.Name, this.Input.PixelType );
            }

            var inputDocument  = this.Input as ImageDocument;
            var outputDocument = this.Output as ImageDocument;
            // The output is sized and described from the input only when both are ImageDocuments;
            // other IImage implementations are used as given.
            if ( inputDocument != null && outputDocument != null )
            {
                // Initialize the output from the input...
                outputDocument.InitializeFrom( inputDocument );

                // Clone the input metadata into the output image.
                outputDocument.SetMetadata( inputDocument.Metadata.Clone() );
            }
        }

        /// <summary>
        /// Verifies that this function is currently not running.
        /// </summary>
        private void VerifyAccess()
        {
            if ( this.IsRunning )
            {
                throw new InvalidOperationException( "You may not change this property when the function is running." );
            }
        }

        /// <summary>
        /// Splits the image into images that don't touch the T, Z and Channel dimension.
        /// </summary>
        /// <param name="inputAccessor"> The input accessor. </param>
        /// <returns>
        /// An array of <see cref="ImageAccessor"/>.
        /// </returns>
        [NotNull]
        private ImageAccessor[] SplitIntoHistogramImages( ImageAccessor inputAccessor )
        {
            // X, Y and M are always listed. T and Z are added only when AllT or AllZ is set, and
            // Channel is never added, so these two settings alone decide how the input is cut into
            // the images that each get one histogram and one table.
            var dimensionsToSplit = new List<ImageDimension>
            {
                ImageDimension.X,
                ImageDimension.Y,
                ImageDimension.M
            };

            if ( this.allT )
            {
                dimensionsToSplit.Add( ImageDimension.T );
            }

            if ( this.allZ )
            {
                dimensionsToSplit.Add( ImageDimension.Z );
            }

            var splitter = SplittingStrategyFactory.Default.GetClusterSplittingStrategy( dimensionsToSplit )
                                                                                         .WithIgnoreScaledBlocks()
                                                                                         .WithAutoCropping();
            // The result is turned into an array so ExecuteCore can count it for the progress
            // weights before iterating.
            return splitter.Split( inputAccessor ).ToArray();
        }

        /// <summary>
        /// Executes the function and updates the progress.
        /// </summary>
        /// <param name="func"> The function to execute. </param>
        /// <param name="progressWeight"> The progress weight. </param>
        private void RunSubFunction( FunctionBase func, double progressWeight )
        {
            // The helper must exist, so this may be called only while ExecuteCore runs.
            this.progressHelper.ExecuteSubFunction( func, progressWeight );
        }

        /// <summary>
        /// Runs the sub function and throws a <see cref="ImageProcessingFunctionException" /> if an
        /// exception occurs.
        /// </summary>
        /// <param name="func"> The function to execute. </param>
        private void RunSubFunction( FunctionBase func )
        {
            this.RunSubFunction( func, ex => { throw ProcessingExceptionHelper.SubroutineError(this.Name, func.Name, ex); } );
        }

        /// <summary>
        /// Renumbers the output's channels to start at zero and gives each one a refreshed display
        /// channel. Example: an output covering channels 2 and 3 keeps the available settings 2 and
        /// 3 as new entries 0 and 1. It then shifts each subblock's StartC down by 2 and finally
        /// points channels 0 and 1 at accessors on those planes.
        /// </summary>
        private void AdjustDataMappings()
        {
            // Only applicable on image documents.
            var document = this.Output as ImageDocument;
            if ( document == null )
            {
                return;
            }

            var currentChannelSettings = document.Metadata.DisplaySetting.Channels;
            // A clone is taken before Clear because the loop below picks settings from it by
            // original channel index. The clone must therefore hold at least Start + Size entries.
            var availableChannelSettings = document.Metadata.DisplaySetting.Channels.Clone();

            var channelRange = document.Bounds.GetRange( ImageDimension.C );

            // Fix up the channel settings
            currentChannelSettings.Clear();
            for ( var c = channelRange.Start; c < channelRange.Size + channelRange.Start; ++c )
            {
                var channel = availableChannelSettings[c];
                channel.IsAvailable = true;
                channel.IsSelected = true;
                currentChannelSettings.Add( channel );
            }

            // Fix subblock bounds
            foreach ( var subblock in document.SubBlocks )
            {
                // Shifting by the range start moves the lowest output channel to index 0, matching
                // the positions just added to the channel settings.
                subblock.Bounds.StartC -= channelRange.Start;
            }

            // Bounds are recalculated after the shift so the accessors created below see the
            // renumbered channel range.
            document.RecalculateBounds();

            // Reevaluate DataMapping...
            for ( var c = 0; c < currentChannelSettings.Count; ++c)
            {
                var channel = currentChannelSettings[c];
                // Each display channel is pointed at the plane with its new index, and its factor,
                // offset and min/max are recomputed from that data.
                var accessor = document.CreateAccessor( new SubsetBounds { StartC = c } );
                channel.SetCurrentImageAccessor( accessor );
                var tmp = channel.Histogram;
                channel.UpdateFactorAndOffset();
                channel.SetMinMax();
            }

            document.Metadata.DisplaySetting = document.Metadata.DisplaySetting.Clone(); // To flush the GUI..
        }
        /// <summary>
        /// Calculates the histogram equalization look up table.
        /// </summary>
        /// <seealso cref="http://en.wikipedia.org/wiki/Histogram_equalization"/>
        private static class HistogramEqualizationLookupTable
        {
            /// <summary>
            /// Creates the look up table from an unscaled histogram...
            /// </summary>
            /// <param name="histogram"> The histogram. </param>
            /// <param name="pixelType"> Type of the pixel. </param>
            /// <param name="lowerThresholdFraction">Between 0 and 0.5.</param>
            /// <param name="upperThresholdFraction">Between 0.5 and 1.</param>
            /// <param name="token"> The cancellation token. </param>
            /// <returns></returns>
            public static ulong[] Create(ulong[] histogram, PixelType pixelType, double lowerThresholdFraction, double upperThresholdFraction, CancellationToken token )
            {
                if ( lowerThresholdFraction < 0 || lowerThresholdFraction > 0.5 )
                    throw new ArgumentOutOfRangeException( nameof( lowerThresholdFraction ) );
                if ( upperThresholdFraction < 0.5 || upperThresholdFraction > 1 )
                    throw new ArgumentOutOfRangeException( nameof( upperThresholdFraction ) );
                token.ThrowIfCancellationRequested();
                var cumulativeHistogram = CalculateCumulativeHistogram( histogram, token );
                token.ThrowIfCancellationRequested();
                // The last cumulative entry is the total pixel count, and each threshold is that
                // fraction of it, truncated. Example: histogram {2, 3, 0, 5} gives cumulative {2,
                // 5, 5, 10}. With 0.1 and 0.9 the thresholds are 1 and 9, which give a lower index
                // of 0 and an upper index of 3.
                int last = cumulativeHistogram.Length - 1;
                var maxValue = cumulativeHistogram[last];
                
                // Get lowerbound and study lower index value (in cuHis)
                var lowerThreshold = (ulong)(lowerThresholdFraction * maxValue);
                var lowerThresholdIndex = GetLowerIndex( cumulativeHistogram, lowerThreshold );

                // Get upperbound and study upper index value (in cuHis)
                var upperThreshold = (ulong)(upperThresholdFraction * maxValue);
                var upperThresholdIndex = GetUpperIndex(cumulativeHistogram, upperThreshold);

                token.ThrowIfCancellationRequested();

                // The table is written over the cumulative array in place, so the returned array
                // is that same buffer, with one entry per histogram bin.
                ToLookupTable(cumulativeHistogram, lowerThresholdIndex, upperThresholdIndex, pixelType);

                return cumulativeHistogram;
            }
            /// <summary>
            /// Calculates the cumulative histogram.
            /// </summary>
            /// <param name="histogram">The histogram.</param>
            /// <param name="token"> The cancellation token. </param>
            /// <returns></returns>
            private static ulong[] CalculateCumulativeHistogram(IList<ulong> histogram, CancellationToken token )
            {
                // The running sum makes the result non-decreasing, which the binary searches rely
                // on; entry i counts the pixels in bins 0 through i.
                var result = new ulong[histogram.Count];
                ulong lastValue = 0;
                for ( var i = 0; i < histogram.Count; ++i )
                {
                    lastValue += histogram[i];
                    result[i] = lastValue;
                    // Cancellation is checked once per bin.
                    token.ThrowIfCancellationRequested();
                }

                return result;
            }
            /// <summary>
            /// Converts the cumulativeHistogram to a LUT.
            /// </summary>
            /// <param name="cumulativeHistogram">The cumulative histogram.</param>
            /// <param name="lowerThreshold">The lower threshold.</param>
            /// <param name="upperThreshold">The upper threshold.</param>
            /// <param name="pixelType">Type of the pixel.</param>
            private static void ToLookupTable(ulong[] cumulativeHistogram, int lowerThreshold, int upperThreshold, PixelType pixelType)
            {
                // Bins up to the lower index map to 0, bins from the upper index on map to the
                // pixel type's maximum M, and bins in between map to (c[i] - c[lower]) * M /
                // (c[upper] - c[lower]). Continuing the example with M = 255, bins 1 and 2 become
                // (5 - 2) * 255 / (10 - 2) = 95.625, truncated to 95, and bin 3 becomes 255.
                var valueLowerT = (double)cumulativeHistogram[lowerThreshold];
                var valueMax = (double)PixelHelper.GetMaxValue(pixelType);
                double factor = valueMax;
                var valueUpperT = cumulativeHistogram[upperThreshold];
                // Equal counts at the lower and upper index, possible only when no pixel lies
                // between them, leave the factor at M instead of dividing by zero.
                if (valueUpperT != valueLowerT)
                    factor /= (valueUpperT - valueLowerT);
                for (int i = 0; i < cumulativeHistogram.Length; ++i )
                {
                    if ( i <= lowerThreshold )
                        cumulativeHistogram[i] = 0;
                    else if (i >= upperThreshold)
                        cumulativeHistogram[i] = (ulong)valueMax;
                    else
                        cumulativeHistogram[i] = (ulong)((cumulativeHistogram[i] - valueLowerT) * factor);
                }
            }

            private static int GetUpperIndex( ulong[] cumulativeHistogram, ulong value)
            {
                // An exact match returns its index, though with repeated equal entries it may be
                // any one of them. Otherwise the complement is the first entry larger than the
                // value. The value never exceeds the last entry, so the index stays inside the
                // array; for example, 9 in {2, 5, 5, 10} gives 3.
                var valIndex = Array.BinarySearch(cumulativeHistogram, value);
                if (valIndex < 0)
                    valIndex = ~valIndex; // take left value

                return valIndex;
            }
            private static int GetLowerIndex(ulong[] cumulativeHistogram, ulong value )
            {
                // An exact match returns its index. Otherwise the entry just before the insertion
                // point is used, which is the last entry smaller than the value, or 0 when every
                // entry is larger. Example: 1 in {2, 5, 5, 10} has insertion point 0 and stays 0,
                // while 4 has insertion point 1 and gives 0.
                var valIndex = Array.BinarySearch(cumulativeHistogram, value);
                if (valIndex < 0)
                {
                    valIndex = ~valIndex;
                    if (valIndex > 0)
                        valIndex -= 1;
                }
                return valIndex;
            }
        }
        /// <summary>
        /// This class handles single images over time points ("T"), z planes ("Z") and channels ("C").
        /// Since it operates only on 2D images, timepoints, z planes and channels must be singular.
        /// </summary>
        private sealed partial class Equalizer : FunctionBase
        {
            private readonly ISplittingStrategy splitter;
            private readonly CopyPixelsOutputAssembler outputAssembler;
            /// <summary>
            /// completedTiles counts finished subblocks and is incremented atomically from the
            /// parallel loop. numberOfTiles holds the subblock count as a double for the
            /// percentage.
            /// </summary>
            private int completedTiles;
            private double numberOfTiles;
            private PixelType pixelType;
            public Equalizer(ImageAccessor output)
            {
                // The output assembler and the 2D subblock splitter are created once per equalizer
                // and serve every image it processes.
                outputAssembler = CopyPixelsOutputAssembler.GetOutputAssembler(output, true);
                splitter = SplittingStrategyFactory.Default.GetSubblockSplittingStrategy2d();
            }
            /// <summary>
            /// Gets or sets the image factory.
            /// </summary>
            /// <value>The image factory.</value>
            public Image2dFactory ImageFactory { get; set; }
            /// <summary>
            /// Gets or sets the bounds transform.
            /// </summary>
            /// <value>The bounds transform.</value>
            public BoundsTransform BoundsTransform { get; set; }
            /// <summary>
            /// Gets or sets the lower threshold.
            /// </summary>
            /// <value>The lower threshold.</value>
            public double LowerThreshold { get; set; }
            /// <summary>
            /// Gets or sets the upper threshold.
            /// </summary>
            /// <value>The upper threshold.</value>
            public double UpperThreshold { get; set; }
            /// <summary>
            /// Gets or sets the input.
            /// </summary>
            /// <value>The input.</value>
            public ImageAccessor Input { get; set; }
            /// <summary>
            /// Gets or sets the histogram.
            /// </summary>
            /// <value>The histogram.</value>
            public UInt64[] Histogram { get; set; }
            /// <summary>
            /// Gets or sets the cancellation adapter.
            /// </summary>
            /// <value>The cancellation adapter.</value>
            public CancellationAdapter CancellationAdapter { get; set; }
            public override ProgressInfo GetProgressInfo()
            {
                // The finished share is truncated to a whole percent before the base info is
                // built.
                ProgressPercentage = (int)GetProgressPercentage();
                return base.GetProgressInfo();
            }
            protected override void ExecuteCore()
            {
                // The table is built once per input from the histogram, before any subblock is
                // touched.
                this.pixelType = this.Input.PixelType;
                var ic = HistogramEqualizationLookupTable.Create(this.Histogram, pixelType, LowerThreshold, UpperThreshold, CancellationAdapter.Token);
                
                // Get all subblock by 2d splitter.
                var subblocks = splitter.Split(this.Input).ToArray();
                this.completedTiles = 0;
                numberOfTiles = subblocks.Length;

                // Parallelize processing of subblocks
                Parallel.For( 0, subblocks.Length, new ParallelOptions {MaxDegreeOfParallelism = 2}, i => this.ProcessSubblock(subblocks[i], ic));
            }

            /// <inheritdoc />
            protected override void Dispose( bool disposing )
            {
                base.Dispose( disposing );
                if ( disposing )
                {
                    // Both members are set by property and may be null, so they are null-checked
                    // before the factory is cleared and the adapter closed.
                    this.ImageFactory?.Clear();
                    this.CancellationAdapter?.Close();
                }
            }

            private void ProcessSubblock(ImageAccessor inputImage2D, ulong[] histogramEqualizationLookupTable )
            {
                this.CheckCancel();

                // Tiles within a subblock are processed one after another; parallelism comes only
                // from the subblock loop.
                var tilingStrategy = TilingStrategyFactory.Default
                    .GetFixedSizeTilingStrategy(10000, 10000);
                tilingStrategy.Configure(inputImage2D);

                // Crop tiles out of image 
                var bounds = inputImage2D.GetBounds().ToRect();
                var tiles = tilingStrategy.CreateTiles(bounds);
                this.CheckCancel();

                // Iterate over all tiles and apply the lut...
                foreach ( var tile in tiles )
                {
                    this.ProcessTile(inputImage2D, inputImage2D.GetBounds(), tile, histogramEqualizationLookupTable);
                }

                // The counter advances once per subblock, not per tile, so progress moves in
                // subblock steps.
                Interlocked.Increment(ref this.completedTiles);
            }
            private double GetProgressPercentage()
            {
                var progress = 0.0;
                // With no subblocks the percentage stays 0. Otherwise, for example, 3 of 8 done
                // gives 37.5, which GetProgressInfo truncates to 37.
                if ( this.numberOfTiles > 0)
                    progress = 100*this.completedTiles/this.numberOfTiles;
                return progress;
            }
        }
    }
}
