/*
 * Runs grey-level and binary morphology by splitting the requested operation into an optional
 * preamble, a first pass, an optional second pass and a final combining step, each made of one or
 * more tiled runs of TmMorphologyBasics2d. ExecuteImageAccessor2dArray builds an IterationState
 * and drives the base class. Every border request goes through GetBorder2d and
 * HandleStatesAndBorders, which advance that state and choose how many structure-element steps the
 * next run may do within the border the tile size allows. Execute2d configures each tile from the
 * shared iterationState and morphologyState. Runs alternate between the caller's output and a
 * scratch image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Reflection;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using System.Drawing;


namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Two inputs and one output. iterationState and morphologyState are replaced on every call of
    /// ExecuteImageAccessor2dArray and are read by GetBorder2d and Execute2d, so those overrides
    /// depend on that call being in progress.
    /// </summary>
    public class MorphologyBasics : ImageProcessingFunction2In1Out
    {
        public MorphologyBasics()
        {
            // About one million pixels per tile. MaximalBorderSize turns this into a border limit
            // of 208 pixels. The border actually used for each run comes from GetBorder2d.
            this.TileSize = 1000000;
            this.TileMode = Image2dTileMode.NoBorder;

            // IterationState accepts Erode, Dilate, Open, Close, TopHatWhite, TopHatBlack,
            // Gradient, UltimateErode, GrayReconstruction, or a space-separated string whose first
            // word is Thin or Skiz. Anything else throws ArgumentException at the start of
            // execution.
            this.Operation = "Erode";
            this.StructureElement = StructureElement.Cross;
            MetadataListItemCollection items = MetadataListItemCollection.ForEnum( typeof( StructureElement ), "MorphologyElements" );
            Metadata.Add( new FunctionPropertyMetadata( "StructureElement", items, this.StructureElement ) );
            // Count is the number of structure-element steps in each pass, offered as 1 to 256.
            this.Count = 1;
            Metadata.Add( new FunctionPropertyMetadata( "Count", new RangeMetadata( 1, 256, 1 ), 1 ) );
            this.Binary = false;
            Metadata.Add( new FunctionPropertyMetadata( "Binary", null, false, ShowAllMode.ShowNever ) );
            // Converge changes the schedule only for UltimateErode, GrayReconstruction and Thin or
            // Skiz strings. There, passes repeat until every tile reports convergence instead of
            // running Count steps.
            this.Converge = false;
            Metadata.Add( new FunctionPropertyMetadata( "Converge", null, false, ShowAllMode.ShowNever ) );

            this.TestMode = 0;
            // 0 is production; any other value reshapes tiling and threading through
            // ApplyTestMode.
            Metadata.Add( new FunctionPropertyMetadata( "TestMode", new RangeMetadata( 0, 0x10000, 1 ), 0 ) );
            Metadata[ "TestMode" ].ShowAll = ShowAllMode.ShowNever;

            // The second input is passed unchanged to every run of the loop in
            // ExecuteImageAccessor2dArray.
            Metadata[ "Input2" ] = new FunctionPropertyMetadata( "Input2" )
            { ShowAll = ShowAllMode.ShowNever };

            // With TestMode 0 this leaves TileSize and MaxThreadCount as they are.
            ApplyTestMode( this.TestMode );
        }



        /// <summary>
        /// Not a FunctionProperty. A non-null BuildHMTOperatorString result overwrites it at the
        /// start of each execution, and it keeps that value afterwards.
        /// </summary>
        public string Operation
        {
            get;
            set;
        }

        [FunctionProperty]
        public StructureElement StructureElement
        {
            get;
            set;
        }

        [FunctionProperty]
        public int Count
        {
            get;
            set;
        }

        [FunctionProperty]
        public bool Binary
        {
            get;
            set;
        }

        [FunctionProperty]
        public bool Converge
        {
            get;
            set;
        }
        /// <summary>
        /// Backing field, so that a real change can trigger ApplyTestMode. Assigning the current
        /// value again does nothing.
        /// </summary>
        int testMode;
        [FunctionProperty]
        public int TestMode
        {
            get
            {
                return testMode;
            }
            set
            {
                if ( testMode != value )
                {
                    // Assigned before the call because ApplyTestMode tests the TestMode property,
                    // which reads this field, rather than its argument.
                    testMode = value;
                    ApplyTestMode( testMode );
                }
            }
        }






        /// <summary>
        /// Support is decided by a fresh TmMorphologyBasics2d, the same class Execute2d runs for
        /// each tile.
        /// </summary>
        public override bool SupportsInputPixelType( PixelType pixelType )
        {
            TmMorphologyBasics2d dummy = new TmMorphologyBasics2d();
            return dummy.SupportsInputPixelType( pixelType );
        }





        /// <summary>
        /// Its result is read once per execution, before IterationState is built. Null keeps
        /// Operation as set; any other string replaces it.
        /// </summary>
        public virtual string BuildHMTOperatorString()
        {
            // Replaced by derived class
            return null;
        }





        /// <summary>
        /// The first base call tries to finish everything in one run. If HandleStatesAndBorders
        /// could not fit the operation into one border, the loop keeps calling the base class,
        /// reading the newest result and writing into the other buffer, until ThirdPass. The
        /// combining step then writes the caller's output. Only a colour pixel type on input 0 is
        /// rejected.
        /// </summary>
        protected override void ExecuteImageAccessor2dArray( 
            ImageAccessor[] inputImageAccessorArray,
            ImageAccessor[] outputImageAccessorArray ) 
        {
            // Sanity Check
            if ( (inputImageAccessorArray[ 0 ] != null) && (PixelHelper.GetIsColor( inputImageAccessorArray[ 0 ].PixelType ) == true) )
            {
                throw ProcessingExceptionHelper.CannotProcessColorImages( this.Name, 0 );
            }

            ImageAccessor[] tmpImageAccessor = new ImageAccessor[ 2 ];
            // Fresh on every call, so tile convergence flags and ultimate-erode points never carry
            // over from an earlier execution.
            morphologyState = new Primitives.MorphologyImplementation2d.MorphologyState();

            var operatorString = this.BuildHMTOperatorString();
            if (operatorString != null)
            {
                this.Operation = operatorString;
            }

            // Must exist before the base call, because GetBorder2d and Execute2d read it.
            // TrySingleOrCompletedImage makes the first border request choose between a one-shot
            // run and the multi-run schedule.
            IterationState iter = iterationState = new IterationState( this.Operation, this.StructureElement, this.Count, this.Converge );
            iter.CurrentState = IterationState.CurrentStates.TrySingleOrCompletedImage;
            base.ExecuteImageAccessor2dArray( inputImageAccessorArray, outputImageAccessorArray );
            // Either the tile code reported that a single image did the whole operation, or the
            // whole operation fitted in one border and the state became Completed. In both cases
            // the caller's output already holds the final result.
            if ( morphologyState.SuccessfulSingleImage )
            {
                return;
            }
            else if ( iter.CurrentState == IterationState.CurrentStates.Completed )
            {
                return;
            }
            else if ( (iter.CurrentState != IterationState.CurrentStates.Preamble) && (iter.CurrentState != IterationState.CurrentStates.FirstPass) )
            {
                throw new ArgumentException( "IterationState" );
            }

            // Scratch image with the size and pixel type of input 0. output pairs the caller's
            // output with it, and outputIndex marks which one holds the newest result. It starts
            // at 0 because the first run wrote into the caller's output.
            ImageAccessor p = tmpImageAccessor[ 0 ] = ImageAccessor.CreateStandaloneInstance( inputImageAccessorArray[ 0 ].Bounds, inputImageAccessorArray[ 0 ].PixelType );
            ImageAccessor pp = null;
            ImageAccessor[] output = new ImageAccessor[]{ outputImageAccessorArray[ 0 ], tmpImageAccessor[ 0 ] };
            int outputIndex = 0;
            // Set for exactly one run when the next run must read the original input instead of
            // the newest result.
            bool swapTop = false;

            ImageAccessor[] loopInput = new ImageAccessor[ 2 ];
            ImageAccessor[] loopTmpOutput = new ImageAccessor[ 1 ];
            bool notDone = true;
            // The second input is passed unchanged to every run of the loop.
            loopInput[1] = inputImageAccessorArray[ 1 ];
            while ( notDone )
            {
                // Update Iteration State
                if ( iter.CurrentState == IterationState.CurrentStates.Preamble )
                {
                    // The preamble already ran in the first base call, so the first pass starts
                    // here with the full count.
                    iter.CurrentState = IterationState.CurrentStates.FirstPass;
                    iter.CurrentOperation = iter.FirstPassOperation;
                    iter.RemainingCount = iter.MasterCount;
                }
                if ( iter.CurrentState == IterationState.CurrentStates.FirstPass )
                {
                    // The first pass ends when a counted pass has used up RemainingCount, or, when
                    // iterating to convergence, when every tile reports converged. Entering the
                    // second pass refills the count and clears the flags, so the second pass is
                    // judged on its own.
                    if ( ( !iter.IterateToConvergence && iter.RemainingCount == 0 ) ||
                         ( iter.IterateToConvergence && morphologyState.AreAllTilesConverged() ) )
                    {
                        iter.CurrentState = IterationState.CurrentStates.SecondPass;
                        iter.CurrentOperation = iter.SecondPassOperation;
                        iter.RemainingCount = iter.MasterCount;
                        morphologyState.ClearConvergedForAllTiles();
                    }
                }
                // Only Gradient sets this flag. The dilation result is parked in pp, and a second
                // scratch image takes its slot. swapTop makes the next run erode the original
                // input, not the dilation, so the final step can subtract the erosion from the
                // dilation.
                if ( (iter.CurrentState == IterationState.CurrentStates.SecondPass) && (iter.StartSecondPathWithOriginal == true) )
                {
                    iter.StartSecondPathWithOriginal = false;
                    pp = output[ outputIndex ];
                    output[ outputIndex ] = tmpImageAccessor[ 1 ] = ImageAccessor.CreateStandaloneInstance( inputImageAccessorArray[ 0 ].Bounds, inputImageAccessorArray[ 0 ].PixelType );
                    swapTop = true;
                }
                if ( iter.CurrentState == IterationState.CurrentStates.SecondPass )
                {
                    // With no second operation, or once the second pass has spent its count or
                    // converged, the loop moves to the combining step. Erode and Dilate have no
                    // second operation, so they reach ThirdPass straight after the first pass.
                    if ( (String.IsNullOrEmpty( iter.SecondPassOperation) == true ) ||
                         ( ( !iter.IterateToConvergence && iter.RemainingCount == 0 ) ||
                           ( iter.IterateToConvergence && morphologyState.AreAllTilesConverged() ) ) )
                    {
                        iter.CurrentState = IterationState.CurrentStates.ThirdPass;
                    }
                }
                if ( iter.CurrentState == IterationState.CurrentStates.ThirdPass )
                {
                    // ThirdPass always ends the loop; the switch below is the last work done.
                    notDone = false;
                    switch ( iter.ThirdPassOperation )
                    {
                        case IterationState.ThirdPassOperations.OptionalCopy:
                            // Runs alternate buffers. After an odd number of loop runs the result
                            // sits in the scratch image and must be copied out; after an even
                            // number it is already in the caller's output.
                            if ( output[ outputIndex ].Equals( outputImageAccessorArray[ 0 ] ) == false )
                            {
                                CopyImageAccessor( output[ outputIndex ], outputImageAccessorArray[ 0 ] );
                            }
                            break;
                        case IterationState.ThirdPassOperations.OriginalMinusSecond:
                            // TopHatWhite: the input minus its opening.
                            SubtractImageAccessors( inputImageAccessorArray[ 0 ], output[ outputIndex ], outputImageAccessorArray[ 0 ] );
                            break;
                        case IterationState.ThirdPassOperations.SecondMinusOriginal:
                            // TopHatBlack: the closing minus the input.
                            SubtractImageAccessors( output[ outputIndex ], inputImageAccessorArray[ 0 ], outputImageAccessorArray[ 0 ] );
                            break;
                        case IterationState.ThirdPassOperations.FirstMinusSecond:
                            // Gradient: pp holds the dilation and output[outputIndex] the erosion
                            // of the original input.
                            SubtractImageAccessors( pp, output[ outputIndex ], outputImageAccessorArray[ 0 ] );
                            break;
                        case IterationState.ThirdPassOperations.UltimateErodeComputeMaxima:
                            // Points are first exchanged between neighbouring tiles until none are
                            // marked. Then the maxima are written from the last eroded image into
                            // the caller's output.
                            UltimateErodeFinalTileInterchange( morphologyState );
                            UltimateErodeEnterMaxima( output[ outputIndex ], outputImageAccessorArray[ 0 ] );
                            break;
                    }
                }

                // Do Loop Iteratioin if necessary
                if ( notDone == true )
                {
                    // Reads the newest result, or the original input once after the Gradient
                    // switch, and writes into the other buffer. outputIndex then flips so it again
                    // names the newest result. The border for this run comes from GetBorder2d,
                    // where HandleStatesAndBorders takes the next leap off RemainingCount.
                    loopInput[ 0 ] = swapTop ? inputImageAccessorArray[ 0 ] : output[ outputIndex ];
                    loopTmpOutput[ 0 ] = output[ 1 - outputIndex ];
                    swapTop = false;
                    base.ExecuteImageAccessor2dArray( loopInput, loopTmpOutput );
                    outputIndex = 1 - outputIndex;
                }
            }

            // Cleanup 
            foreach ( var item in tmpImageAccessor )
            {
                // Only the scratch images are disposed. pp and the output entries refer to these
                // or to the caller's output, which is left alone.
                if ( item != null )
                {
                    item.Dispose();
                }
            }
        }





        /// <summary>
        /// Asks HandleStatesAndBorders for the border of the coming run, using a limit from
        /// MaximalBorderSize with an area ratio of 2, and uses Reflect border mode. Each call
        /// advances iterationState.
        /// </summary>
        protected override Image2dBorder GetBorder2d()
        {
            double ratio = 2.0;
            int maximalBorderSize = MaximalBorderSize( TileSize, ratio );
            int requiredBorderSize = HandleStatesAndBorders( maximalBorderSize );
            return new Image2dBorder( requiredBorderSize, BorderMode.Reflect );
        }





        /// <summary>
        /// Runs one tile. When a pass is split over several tiles, each tile uses the current leap
        /// from iterationState. A single tile is given the master operation and count, so it is
        /// asked for the whole operation at once.
        /// </summary>
        protected override void Execute2d( Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext )
        {
            outputs2d[ 0 ].InitializeFrom( inputs2d[ 0 ] );
            TmMorphologyBasics2d tm = new TmMorphologyBasics2d();
            tm.Inputs2d = inputs2d;
            tm.Outputs2d = outputs2d;
            tm.StructureElement = this.StructureElement;
            tm.Binary = this.Binary;
            tm.Converge = this.Converge;

            // True only on a one-shot run or on the final counted leap of a pass; it stays false
            // while iterating to convergence.
            tm.IsLastLeap = iterationState.IsLastLeap;
            if ( (tileContext != null) && ((tileContext.CountX > 1) || (tileContext.CountY > 1)) )
            {
                // Multiple tiles, use current values
                tm.Operation = iterationState.CurrentOperation;
                // The operation and leap size that HandleStatesAndBorders chose for this run, or
                // Subtract, Copy or UltimateErodeEnterMaxima during the combining step.
                tm.Count = iterationState.CurrentCount;
            }
            else
            {
                // Single tileds, go with master values on the first run
                tm.Operation = iterationState.MasterOperation;
                tm.Count = iterationState.MasterCount;
            }

            tm.TileContext = tileContext;
            // Every tile shares this one object, which carries convergence flags and
            // ultimate-erode point lists between runs.
            tm.MorphologyState = morphologyState;

            // Perform a copy of potential test mode
            tm.TestMode = this.TestMode;

            // Execute and cleanup
            tm.ExecuteSite = ExecuteSite;
            // ExecuteSite is cleared after the run, so the tile object holds no reference to it.
            tm.Execute();
            tm.ExecuteSite = null;
        }





        /// <summary>
        /// Picks the next step and returns its border, which equals the number of kernel iterations
        /// the run will perform. Example with Open, Cross and Count 5: (1 + 1) * 5 = 10 kernel
        /// iterations against a limit of 208, so the state becomes Completed with a border of 10.
        /// In Preamble or ThirdPass nothing changes and the result is 0.
        /// </summary>
        int HandleStatesAndBorders( int maximalBorderSize )
        {
            int borderSizeRequired = 0;
            IterationState iter = iterationState;
            // Reset on every call; only a one-shot completion or the final counted leap sets it
            // again.
            iter.IsLastLeap = false;

            // First Step, determine if this could be done in one
            if ( ( iter.CurrentState == IterationState.CurrentStates.TrySingleOrCompletedImage ) )
            {
                // A one-shot run is possible only if the operation allows it and its total kernel
                // iterations fit within the limit.
                if ( (iter.CanComplete == true) &&
                     (iter.NumberOfKernelIterationsForCompletedOperation <= maximalBorderSize) )
                {
                    // Complete
                    iter.CurrentState = IterationState.CurrentStates.Completed;
                    iter.CurrentCount = iter.MasterCount;
                    iter.IsLastLeap = true;
                    iter.CurrentOperation = iter.MasterOperation;
                    borderSizeRequired = iter.NumberOfKernelIterationsForCompletedOperation;
                }
                else if ( iter.PreambleOperation != null )
                {
                    // Regular Entry Into Multi
                    iter.CurrentState = IterationState.CurrentStates.Preamble;
                    // Border is KernelIterationsInPreamble, which is 4 for Skiz. The main loop
                    // refills RemainingCount from MasterCount when it leaves the preamble.
                    iter.CurrentOperation = iter.PreambleOperation;
                    iter.CurrentCount = 1; // Preamble Always One
                    iter.RemainingCount = 0; // Not needed, but set to zero for testing

                    // Compute how many in preamble
                    borderSizeRequired = iter.CurrentCount * iter.KernelIterationsInPreamble;
                }
                else
                {
                    // Regular Entry Into Multi
                    iter.CurrentState = IterationState.CurrentStates.FirstPass;
                    iter.CurrentOperation = iter.FirstPassOperation;
                    // No border is set here; the general block below computes the first leap in
                    // this same call.
                    iter.RemainingCount = iter.MasterCount; // Save aside for next step
                }
            }

            // General Case loop through first and second states
            if ( (iter.CurrentState == IterationState.CurrentStates.FirstPass) ||
                 (iter.CurrentState == IterationState.CurrentStates.SecondPass) )
            {
                // Example: Octagon erosion with Count 256 costs 2 kernel iterations per step. A
                // limit of 208 allows 104 steps per leap, so the leaps are 104, 104 and 48, with
                // borders 208, 208 and 96, and IsLastLeap is true on the last one.
                int numberOfKernelItersPerElement = (iter.CurrentState == IterationState.CurrentStates.FirstPass) ?
                    iter.KernelIterationsPerStructureElementFirst : iter.KernelIterationsPerStructureElementSecond;

                // Determine how many iterations we can do in this state
                int divoo = maximalBorderSize / numberOfKernelItersPerElement;
                // With a limit smaller than one step, the border returned exceeds the limit. For
                // example, a Skiz step costs 13, so a limit of 10 still gives a border of 13.
                int maximalCurrentCount = (divoo < 1) ? 1 : divoo; // Don't allow it to go below one and stall every thing
                if ( iter.IterateToConvergence == true )
                {
                    // Converging passes always take the largest leap and never count down; the
                    // main loop ends them through AreAllTilesConverged.
                    iter.CurrentCount = maximalCurrentCount;
                }
                else
                {
                    // Counted passes take the smaller of what is left and what fits.
                    iter.CurrentCount = Math.Min( iter.RemainingCount, maximalCurrentCount );
                    iter.RemainingCount -= iter.CurrentCount;
                    iter.IsLastLeap = (iter.RemainingCount == 0);
                }
                borderSizeRequired = iter.CurrentCount * numberOfKernelItersPerElement;
            }

            return borderSizeRequired;
        }





        /// <summary>
        /// Largest border b such that a square core of tileSize pixels, grown by b on every side,
        /// has at most ratio times the core area. Solving (s + 2b)^2 = ratio * s^2 gives b =
        /// s(sqrt(ratio) - 1)/2. For 1000000 and 2: s = 1000 and b = 207.1, which rounds up to 208.
        /// </summary>
        int MaximalBorderSize( int tileSize, double ratio )
        {
            double bigSide = Math.Sqrt( tileSize );
            double diff = bigSide * (Math.Sqrt( ratio ) - 1.0) / 2.0;
            return (int)Math.Ceiling( diff ); // Round up so we get at least the amount needed
        }





        /// <summary>
        /// Value 1 restores the default tile size with one thread. Any other non-zero value drops
        /// bit 0 and then reads the next four bits as e and the two above them as t. TileSize
        /// becomes 10000 shifted left by e - 1, and MaxThreadCount becomes 2 to the power t.
        /// Example: 0x24 shifts to 0x12, so e = 2 and t = 1, giving TileSize 20000 and 2 threads.
        /// </summary>
        void ApplyTestMode( int testMode )
        {
            if ( TestMode == 0 )
            {
                // Production, Do Nothing
            }
            else if ( TestMode == 1 )
            {
                // Reset
                TileSize  = 1000000;
                MaxThreadCount = 1;
            }
            else
            {
                // Compute
                // Bits  1-4   : Tile Size
                // Bits  5-6   : Number of threads to use
                int triple = (testMode >> 1);
                TileSize = 10000 << ( (triple & 0x000f) - 1);
                MaxThreadCount = 1 << ( (triple & 0x0030) >> 4 );
            }
        }





        /// <summary>
        /// One more base run asking the tile code for Subtract on inp1 and inp2 into out1. The
        /// state is ThirdPass here, so HandleStatesAndBorders requests no border.
        /// </summary>
        void SubtractImageAccessors( ImageAccessor inp1, ImageAccessor inp2, ImageAccessor out1 )
        {
            ImageAccessor[] inp = new ImageAccessor[]{ inp1, inp2 };
            ImageAccessor[] _out = new ImageAccessor[]{ out1 };
            // Execute2d takes the operation from CurrentOperation when the image is split over
            // several tiles, so it is set before the run.
            iterationState.CurrentOperation = "Subtract";
            base.ExecuteImageAccessor2dArray( inp, _out );
        }





        /// <summary>
        /// Same pattern as SubtractImageAccessors, with the Copy operation and a zero border.
        /// </summary>
        void CopyImageAccessor( ImageAccessor inpImageAccessor, ImageAccessor outImageAccessor )
        {
            ImageAccessor[] inp = new ImageAccessor[]{ inpImageAccessor };
            ImageAccessor[] _out = new ImageAccessor[]{ outImageAccessor };
            iterationState.CurrentOperation = "Copy";
            base.ExecuteImageAccessor2dArray( inp, _out );
        }





        /// <summary>
        /// Same pattern with UltimateErodeEnterMaxima, run after UltimateErodeFinalTileInterchange
        /// has updated morphologyState.
        /// </summary>
        void UltimateErodeEnterMaxima( ImageAccessor inpImageAccessor, ImageAccessor outImageAccessor )
        {
            ImageAccessor[] inp = new ImageAccessor[]{ inpImageAccessor };
            ImageAccessor[] _out = new ImageAccessor[]{ outImageAccessor };
            iterationState.CurrentOperation = "UltimateErodeEnterMaxima";
            base.ExecuteImageAccessor2dArray( inp, _out );
        }






        /// <summary>
        /// Plan and progress of one execution. The constructor maps the requested operation onto
        /// preamble, first-pass, second-pass and combining operations with their kernel-iteration
        /// costs. HandleStatesAndBorders and the main loop then move CurrentState forward through
        /// Preamble, FirstPass, SecondPass and ThirdPass, or straight to Completed.
        /// </summary>
        private class IterationState
        {
            public enum CurrentStates
            {
                /// <summary>
                /// Only the constructor's value; ExecuteImageAccessor2dArray replaces it before the
                /// first run.
                /// </summary>
                JustStarted,
                TrySingleOrCompletedImage, // Assume the simple (nonmulti) entry, and determine if single image or completed
                Completed,                 // Everything was done in one image
                Preamble,
                FirstPass,
                SecondPass,
                ThirdPass
            }

            /// <summary>
            /// How the final result is formed from the input, the newest result and pp.
            /// </summary>
            public enum ThirdPassOperations
            {
                OptionalCopy,
                OriginalMinusSecond,
                SecondMinusOriginal,
                FirstMinusSecond,
                UltimateErodeComputeMaxima
            }

            public IterationState( string operation, StructureElement structureElement, int count, bool converge )
            {
                this.MasterOperation   = operation;
                this.MasterCount       = count;
                this.RemainingCount    = this.MasterCount ; 
                this.CanComplete       = false;
                this.IterateToConvergence  = false;
                this.CurrentState      = CurrentStates.JustStarted;
                this.KernelIterationsInPreamble = 0;
                // A step with an Octagon costs two kernel iterations and any other element costs
                // one. Both passes cost the same unless a case below changes them.
                this.KernelIterationsPerStructureElementFirst = (structureElement == StructureElement.Octagon) ? 2 : 1;
                this.KernelIterationsPerStructureElementSecond = this.KernelIterationsPerStructureElementFirst;
                this.ThirdPassOperation = ThirdPassOperations.OptionalCopy;
                switch ( operation )
                {
                    // Compound Combos
                    case "Erode":               // Fallthrough
                    // Single-pass operations with no second pass; they may finish in one shot.
                    case "Dilate":
                        this.FirstPassOperation = operation;
                        this.SecondPassOperation = null;
                        this.CanComplete = true;
                        break;

                    case "Open":
                        this.FirstPassOperation = "Erode";
                        this.SecondPassOperation = "Dilate";
                        this.CanComplete = true;
                        break;

                    case "Close":
                        this.FirstPassOperation = "Dilate";
                        this.SecondPassOperation = "Erode";
                        this.CanComplete = true;
                        break;

                    // From here on, the top-hats and Gradient leave CanComplete false, so they
                    // always run through the loop and end with a subtraction run.
                    case "TopHatWhite":
                        this.FirstPassOperation = "Erode";
                        this.SecondPassOperation = "Dilate";
                        this.ThirdPassOperation = ThirdPassOperations.OriginalMinusSecond;
                        break;

                    case "TopHatBlack":
                        this.FirstPassOperation = "Dilate";
                        this.SecondPassOperation = "Erode";
                        this.ThirdPassOperation = ThirdPassOperations.SecondMinusOriginal;
                        break;

                    // Gradient's combining step needs the dilation kept aside, so its flag below
                    // lets the second pass start again from the input.
                    case "Gradient":
                        this.FirstPassOperation = "Dilate";
                        this.SecondPassOperation = "Erode";
                        this.StartSecondPathWithOriginal = true;
                        this.ThirdPassOperation = ThirdPassOperations.FirstMinusSecond;
                        break;

                    case "UltimateErode":
                        // With Converge set, passes repeat until all tiles converge; otherwise
                        // Count steps run. Neither UltimateErode nor GrayReconstruction can finish
                        // in one shot.
                        this.IterateToConvergence = converge;
                        this.FirstPassOperation = "UltimateErode";
                        this.SecondPassOperation = null;
                        this.ThirdPassOperation = ThirdPassOperations.UltimateErodeComputeMaxima;
                        break;

                    case "GrayReconstruction":
                        this.IterateToConvergence = converge;
                        this.FirstPassOperation = "GrayReconstruction";
                        this.SecondPassOperation = null;
                        break;

                    default:
                        // Preroll since this determines behavior throughout the rest of the state machine
                        this.IterateToConvergence = converge;
                        // For Thin and Skiz strings, one-shot runs are allowed only when no
                        // convergence is requested.
                        this.CanComplete = (this.IterateToConvergence == false); // Can complete if no converge, else no
                        // A Thin string needs at least three space-separated words, because the
                        // third decides whether a second pass runs. Example: with Pru as the third
                        // word, Count 3 and no convergence, the cost is (8 + 8) * 3 = 48 kernel
                        // iterations, which fits in one 208-pixel border.
                        var args = operation.Split( ' ' );
                        if ( args[ 0 ] == "Thin" )
                        {
                            // ThinFirst and PerfectThinSecond need to be invoked
                            this.FirstPassOperation = operation + " First";
                            this.SecondPassOperation = (args[ 2] == "Pru") ? operation + " Second" : null;
                            // These are not group operations
                            this.KernelIterationsPerStructureElementFirst = 8;
                            this.KernelIterationsPerStructureElementSecond = 8;
                        }
                        else if ( args[ 0 ] == "Skiz" )
                        {
                            // SkHomotopicSkiz has a Preamble, then the Skiz iterations
                            this.PreambleOperation = operation + " Preamble";
                            this.KernelIterationsInPreamble = 4;
                            this.FirstPassOperation = operation + " First";
                            this.KernelIterationsPerStructureElementFirst = 13;
                            this.SecondPassOperation = null;
                        }
                        else
                        {
                            // Bad Operator
                            throw new ArgumentException();
                        }
                        break;
                }

                // Compute Altogether
                ComputeNumberOfKernelIterationsForCompletedOperation();
            }

            public string MasterOperation
            {
                get;
                set;
            }

            public int MasterCount
            {
                get;
                set;
            }

            public int KernelIterationsInPreamble
            {
                get;
                set;
            }

            public int KernelIterationsPerStructureElementFirst
            {
                get;
                set;
            }

            public int KernelIterationsPerStructureElementSecond
            {
                get;
                set;
            }

            public string PreambleOperation
            {
                get;
                set;
            }

            public string FirstPassOperation
            {
                get;
                set;
            }

            public string SecondPassOperation
            {
                get;
                set;
            }

            /// <summary>
            /// Makes the second pass read the original input instead of the first-pass result.
            /// </summary>
            public bool StartSecondPathWithOriginal
            {
                get;
                set;
            }

            public ThirdPassOperations ThirdPassOperation
            {
                get;
                set;
            }

            public string CurrentOperation
            {
                get;
                set;
            }

            /// <summary>
            /// Steps in the coming leap; the preamble always uses 1.
            /// </summary>
            public int CurrentCount
            {
                get;
                set;
            }

            /// <summary>
            /// Steps still to do in the current counted pass; unused while iterating to
            /// convergence.
            /// </summary>
            public int RemainingCount
            {
                get;
                set;
            }

            public bool IsLastLeap
            {
                get;
                set;
            }

            public bool IterateToConvergence
            {
                get;
                set;
            }

            /// <summary>
            /// Whether the whole operation may run as one image with one border.
            /// </summary>
            public bool CanComplete
            {
                get;
                set;
            }

            public CurrentStates CurrentState
            {
                get;
                set;
            }

            // Convenience Interog
            public int NumberOfKernelIterationsForCompletedOperation
            {
                get;
                set;
            }

            /// <summary>
            /// Total cost of a one-shot run, computed at the end of the constructor from the values
            /// set there: the preamble once, plus both passes for every step. Example: Erode with
            /// Octagon and Count 3 gives 0 + (2 + 0) * 3 = 6.
            /// </summary>
            public void ComputeNumberOfKernelIterationsForCompletedOperation()
            {
                int pi = (this.PreambleOperation == null ) ? 0 : this.KernelIterationsInPreamble;
                int f1 = (this.FirstPassOperation == null ) ? 0 : this.KernelIterationsPerStructureElementFirst;
                int f2 = (this.SecondPassOperation == null ) ? 0 : this.KernelIterationsPerStructureElementSecond;
                this.NumberOfKernelIterationsForCompletedOperation = pi + (f1 + f2) * this.MasterCount;
            }
        }

        private IterationState iterationState;

        #region Convergence Methods
        /// <summary>
        /// Shared with every tile run. It holds per-tile convergence flags and, for UltimateErode,
        /// per-tile maximum, plateau and bigside point lists.
        /// </summary>
        Primitives.MorphologyImplementation2d.MorphologyState morphologyState;

        /// <summary>
        /// Sweeps all tiles in row order and repeats until no tile has marked points. The do-while
        /// guarantees one sweep. The sweep number lets the first sweep alone pull in bigside
        /// points.
        /// </summary>
        void UltimateErodeFinalTileInterchange( Primitives.MorphologyImplementation2d.MorphologyState state )
        {
            int iteration = 0;
            int tileCountX,tileCountY;
            state.GetTileCount( out tileCountX, out tileCountY );
            do
            {
                for ( int tileIndexY = 0; tileIndexY < tileCountY; ++tileIndexY )
                {
                    for ( int tileIndexX = 0; tileIndexX < tileCountX; ++tileIndexX )
                    {
                        UpdateTileFromNeighbourTiles( tileIndexX, tileIndexY, tileCountX, tileCountY, state, iteration );
                    } // End for TileIndexX
                } // End for TileIndexY
                ++iteration;
            } while ( state.AreThereStillMarkedPointsInAnyTile() );
        }
            #endregion

        /// <summary>
        /// Updates one tile's ultimate-erode points from up to eight neighbouring tiles, then
        /// stores the new lists and a marked flag.
        /// </summary>
        void UpdateTileFromNeighbourTilesOld1( int tileIndexX, int tileIndexY, int tileCountX, int tileCountY, Primitives.MorphologyImplementation2d.MorphologyState state, int iteration )
        {
            // Get Tile Topology
            bool[] activeTileNeighbours;
            int[] tileOffsetsX, tileOffsetsY, tileFiltersX, tileFiltersY;
            const int numberOfNeighbourTiles = 8;
            PrepareTileNeighbours( tileIndexX, tileIndexY, tileCountX, tileCountY, numberOfNeighbourTiles, out activeTileNeighbours, out tileOffsetsX, out tileOffsetsY, out tileFiltersX, out tileFiltersY );

            int tileSizeX, tileSizeY;
            state.GetTileSize( tileIndexX, tileIndexY, out tileSizeX, out tileSizeY );

            var neighSizesX = new int[ numberOfNeighbourTiles ];
            var neighSizesY = new int[ numberOfNeighbourTiles ];

            // Grab Local Points from State
            List<ushort[]> maxPointsR = state.GetMaximumPoints( tileIndexX, tileIndexY );
            // Both lists are indexed by the same code; each entry is raw data for a
            // TmSparseImagePoints.
            List<ushort[]> plPointsR = state.GetPlateauPoints( tileIndexX, tileIndexY );

            // Grab Surrounding Points from State
            var localPlateauPointsSparseR = new List<ushort[]>[ 8 ];
            var importantToBeNearbyR = new List<ushort[]>[ 8 ];
            for ( int i = 0; i < numberOfNeighbourTiles; ++i )
            {
                if ( activeTileNeighbours[ i ] == true )
                {
                    state.GetTileSize( tileIndexX + tileOffsetsX[ i ], tileIndexY + tileOffsetsY[ i ], out neighSizesX[ i ], out neighSizesY[ i ] );
                    localPlateauPointsSparseR[ i ] = state.GetPlateauPoints( tileIndexX + tileOffsetsX[ i ], tileIndexY + tileOffsetsY[ i ] );
                    importantToBeNearbyR[ i ] = state.GetBigsidePoints( tileIndexX + tileOffsetsX[ i ], tileIndexY + tileOffsetsY[ i ] );
                }
            }

            // Write back to Result
            List<ushort[]> newMaxPointsR = new List<ushort[]>( maxPointsR );
            List<ushort[]> newPlPointsR = new List<ushort[]>( plPointsR );

            // Allocate! Yes, I know these are here to support the hacked version of plateaus returned from 3.6
            var neighbourPlateauPoints = new List<Point>();
            var importantToBeNearbyPoints = new List<Point>();

            bool anySince = false;
            // Entries of length one or less are copied through unchanged.
            for ( int code = 0; code < maxPointsR.Count; ++code )
            {
                if ( maxPointsR[ code ].Length > 1 )
                {
                    // Assemble Neighbour Set
                    neighbourPlateauPoints.Clear();
                    importantToBeNearbyPoints.Clear();
                    for ( int i = 0; i < 8; ++i )
                    {
                        if ( activeTileNeighbours[ i ] == true )
                        {
                            var localPlateauES = localPlateauPointsSparseR[ i ];
                            // A neighbour with no entry at this code contributes nothing for it.
                            var maxPointsES = (code < localPlateauES.Count) ? localPlateauES[ code ] : null;
                            if ( (maxPointsES != null) && (maxPointsES.Length > 1) )
                            {
                                var localPlateauPointsSparse = new TmSparseImagePoints( maxPointsES );
                                var localPlateauPoints = localPlateauPointsSparse.GetPointList();
                                FilterNeighbourPlateaus( tileFiltersX[ i ], tileFiltersY[ i ], tileSizeX, tileSizeY, neighSizesX[ i ], neighSizesY[ i ], localPlateauPoints, ref neighbourPlateauPoints );
                            }
                            // Bigside points of neighbours count only on the first sweep.
                            if ( iteration == 0 )
                            {
                                var importantToBeNearbyES = importantToBeNearbyR[ i ];
                                var importantToBeNearbyESS = (code < importantToBeNearbyES.Count) ? importantToBeNearbyES[ code ] : null;
                                if ( (importantToBeNearbyESS != null) && (importantToBeNearbyESS.Length > 1) )
                                {
                                    var importantSpecials = new TmSparseImagePoints( importantToBeNearbyESS );
                                    var importantToBeNearbyListP = importantSpecials.GetPointList();
                                    FilterNeighbourPlateaus( tileFiltersX[ i ], tileFiltersY[ i ], tileSizeX, tileSizeY, neighSizesX[ i ], neighSizesY[ i ], importantToBeNearbyListP, ref importantToBeNearbyPoints );
                                }
                            }
                        }
                    }

                    // Remove Duplicates from Neighbour Set
                    var notDupPlateau = RemoveDuplicates( neighbourPlateauPoints );
                    var notDupImportant = RemoveDuplicates( importantToBeNearbyPoints );
                    var restrictedPointsList = PointUnion( notDupPlateau, notDupImportant );

                    // Run Ultimate Erode
                    if ( restrictedPointsList.Count > 0 )
                    {
                        // The maxima for this code are recomputed with the gathered edge points,
                        // and the plateau points reported as arriving are merged into the tile's
                        // plateau list.
                        bool anythingNewlyConverged;
                        var localMaximumPointsSparse = new TmSparseImagePoints( maxPointsR[ code ] );
                        TmSparseImagePoints arrivingPlateausP;
                        TmSparseImagePoints newMaximumsES = localMaximumPointsSparse.ComputeMaximumPointsAndSidePlateauPoints( restrictedPointsList, tileSizeX, tileSizeY, out arrivingPlateausP, out anythingNewlyConverged );
                        newMaxPointsR[ code ] = newMaximumsES.GetRawData(); // Won't be any new plateaus

                        var localPlateauPointsSparse0 = new TmSparseImagePoints( plPointsR[ code ] );
                        TmSparseImagePoints mergedPoints = localPlateauPointsSparse0.Merge( arrivingPlateausP );
                        newPlPointsR[ code ] = mergedPoints.GetRawData();
                        // Once any code reports new convergence, the flag stays true for the rest
                        // of the tile.
                        if ( anySince == false )
                        {
                            anySince = anythingNewlyConverged;
                        }
                        else
                        {
                            anySince = true;
                        }
                    }
                }
            }

            // Update State
            state.ReplaceMaximumAndPlateuPointsOfTile( tileIndexX, tileIndexY, newMaxPointsR, newPlPointsR );
            // A false flag on every tile ends UltimateErodeFinalTileInterchange.
            state.SetAreThereAnyMarkedPoints( tileIndexX, tileIndexY, anySince );
        }


        /// <summary>
        /// For each code with data, points of neighbouring plateaus that lie on a shared edge are
        /// mapped onto this tile's facing edge. On the first sweep the neighbours' bigside points
        /// are added. The combined set is used to recompute this tile's maxima, and plateau points
        /// reported as arriving are merged in. The tile stays marked if any code newly converged.
        /// </summary>
        void UpdateTileFromNeighbourTiles( int tileIndexX, int tileIndexY, int tileCountX, int tileCountY, Primitives.MorphologyImplementation2d.MorphologyState state, int iteration )
        {
            // Get Tile Topology
            bool[] activeTileNeighbours;
            int[] tileOffsetsX, tileOffsetsY, tileFiltersX, tileFiltersY;
            const int numberOfNeighbourTiles = 8;
            // Neighbours beyond the image edge are inactive; their slots in the arrays below stay
            // null or zero and are never read.
            PrepareTileNeighbours( tileIndexX, tileIndexY, tileCountX, tileCountY, numberOfNeighbourTiles, out activeTileNeighbours, out tileOffsetsX, out tileOffsetsY, out tileFiltersX, out tileFiltersY );

            int tileSizeX, tileSizeY;
            state.GetTileSize( tileIndexX, tileIndexY, out tileSizeX, out tileSizeY );

            var neighSizesX = new int[ numberOfNeighbourTiles ];
            var neighSizesY = new int[ numberOfNeighbourTiles ];

            // Grab Local Points from State
            List<ushort[]> maxPointsR = state.GetMaximumPoints( tileIndexX, tileIndexY );
            List<ushort[]> plPointsR = state.GetPlateauPoints( tileIndexX, tileIndexY );

            // Grab Surrounding Points from State
            var localPlateauPointsSparseR = new List<ushort[]>[ 8 ];
            var importantToBeNearbyR = new List<ushort[]>[ 8 ];
            for ( int i = 0; i < numberOfNeighbourTiles; ++i )
            {
                if ( activeTileNeighbours[ i ] == true )
                {
                    state.GetTileSize( tileIndexX + tileOffsetsX[ i ], tileIndexY + tileOffsetsY[ i ], out neighSizesX[ i ], out neighSizesY[ i ] );
                    localPlateauPointsSparseR[ i ] = state.GetPlateauPoints( tileIndexX + tileOffsetsX[ i ], tileIndexY + tileOffsetsY[ i ] );
                    importantToBeNearbyR[ i ] = state.GetBigsidePoints( tileIndexX + tileOffsetsX[ i ], tileIndexY + tileOffsetsY[ i ] );
                }
            }

            // Write back to Result
            List<ushort[]> newMaxPointsR = new List<ushort[]>( maxPointsR );
            List<ushort[]> newPlPointsR = new List<ushort[]>( plPointsR );

            // Allocate! Yes, I know these are here to support the hacked version of plateaus returned from 3.6
            var neighbourPlateauPoints = new List<Point>();
            var importantToBeNearbyPoints = new List<Point>();

            bool anySince = false;
            for ( int code = 0; code < maxPointsR.Count; ++code )
            {
                // Entries of length one or less are skipped and keep their old data.
                if ( maxPointsR[ code ].Length > 1 )
                {
                    // Assemble Neighbour Set
                    neighbourPlateauPoints.Clear();
                    importantToBeNearbyPoints.Clear();
                    for ( int i = 0; i < 8; ++i )
                    {
                        if ( activeTileNeighbours[ i ] == true )
                        {
                            var localPlateauES = localPlateauPointsSparseR[ i ];
                            // A neighbour with fewer entries than code contributes no plateau for
                            // this code.
                            var maxPointsES = (code < localPlateauES.Count) ? localPlateauES[ code ] : null;
                            if ( (maxPointsES != null) && (maxPointsES.Length > 1) )
                            {
                                var localPlateauPointsSparse = new TmSparseImagePoints( maxPointsES );
                                var localPlateauPoints = localPlateauPointsSparse.GetPointList();
                                FilterNeighbourPlateaus( tileFiltersX[ i ], tileFiltersY[ i ], tileSizeX, tileSizeY, neighSizesX[ i ], neighSizesY[ i ], localPlateauPoints, ref neighbourPlateauPoints );
                            }
                            // Bigside points of neighbours are gathered only on the first sweep,
                            // iteration 0.
                            if ( iteration == 0 )
                            {
                                var importantToBeNearbyES = importantToBeNearbyR[ i ];
                                var importantToBeNearbyESS = (code < importantToBeNearbyES.Count) ? importantToBeNearbyES[ code ] : null;
                                if ( (importantToBeNearbyESS != null) && (importantToBeNearbyESS.Length > 1) )
                                {
                                    var importantSpecials = new TmSparseImagePoints( importantToBeNearbyESS );
                                    var importantToBeNearbyListP = importantSpecials.GetPointList();
                                    FilterNeighbourPlateaus( tileFiltersX[ i ], tileFiltersY[ i ], tileSizeX, tileSizeY, neighSizesX[ i ], neighSizesY[ i ], importantToBeNearbyListP, ref importantToBeNearbyPoints );
                                }
                            }
                        }
                    }

                    // Remove Duplicates from Neighbour Set
                    var notDupPlateau = RemoveDuplicates( neighbourPlateauPoints );
                    var notDupImportant = RemoveDuplicates( importantToBeNearbyPoints );
                    // Each neighbour's points are first deduplicated within their kind, and the
                    // union then drops points present in both.
                    var restrictedPointsList = PointUnion( notDupPlateau, notDupImportant );

                    // Run Ultimate Erode
                    if ( restrictedPointsList.Count > 0 )
                    {
                        // With no edge points, nothing is recomputed for this code and it does not
                        // affect the marked flag.
                        bool anythingNewlyConverged;
                        var localMaximumPointsSparse = new TmSparseImagePoints( maxPointsR[ code ] );
                        TmSparseImagePoints arrivingPlateausP;
                        TmSparseImagePoints newMaximumsES = localMaximumPointsSparse.ComputeMaximumPointsAndSidePlateauPoints( restrictedPointsList, tileSizeX, tileSizeY, out arrivingPlateausP, out anythingNewlyConverged );
                        newMaxPointsR[ code ] = newMaximumsES.GetRawData(); // Won't be any new plateaus

                        var localPlateauPointsSparse0 = new TmSparseImagePoints( plPointsR[ code ] );
                        TmSparseImagePoints mergedPoints = localPlateauPointsSparse0.Merge( arrivingPlateausP );
                        newPlPointsR[ code ] = mergedPoints.GetRawData();
                        // The marked flag becomes true at the first code reporting new convergence
                        // and then stays true.
                        if ( anySince == false )
                        {
                            anySince = anythingNewlyConverged;
                        }
                        else
                        {
                            anySince = true;
                        }
                    }
                }
            }

            // Update State
            state.ReplaceMaximumAndPlateuPointsOfTile( tileIndexX, tileIndexY, newMaxPointsR, newPlPointsR );
            // Stored per tile, so tiles later in the sweep read this tile's replaced lists.
            state.SetAreThereAnyMarkedPoints( tileIndexX, tileIndexY, anySince );
        }


        /// <summary>
        /// Keeps the first occurrence of each coordinate, in input order. Each check scans the
        /// result built so far, so the cost grows with the square of the list length. An empty list
        /// gives an empty list.
        /// </summary>
        List<Point> RemoveDuplicates( List<Point> list )
        {
            var ret = new List<Point>();
            foreach (var eachPoint in list )
            {
                if ( PointListMember( eachPoint, ret ) == false )
                {
                    ret.Add( eachPoint );
                }
            }
            return ret;
        }


        /// <summary>
        /// Compares X and Y only.
        /// </summary>
        bool PointListMember( Point p, List<Point> list )
        {
            foreach ( var eachPoint in list )
            {
                if ( (p.X == eachPoint.X) && (p.Y == eachPoint.Y) )
                {
                    return true;
                }
            }
            return false;
        }



        /// <summary>
        /// Everything in listA followed by everything in listB, with repeats removed; the order
        /// follows first appearance.
        /// </summary>
        List<Point> PointUnion( List<Point> listA, List<Point> listB )
        {
            // By Testing Dup Membership can be optimized
            var listC = new List<Point>();
            foreach ( var item in listA )
            {
                listC.Add( item );
            }
            foreach ( var item in listB )
            {
                listC.Add( item );
            }
            return RemoveDuplicates( listC );
        }


        /// <summary>
        /// Slots run TL, TC, TR, LC, RC, BL, BC, BR. The offsets give each neighbour's tile index
        /// relative to this tile. A filter of 1 means the neighbour lies before this tile on that
        /// axis, so its last row or column touches this tile. A filter of 0 means it lies after, so
        /// its first row or column touches. A filter of -1 means the same row or column, with no
        /// edge test on that axis.
        /// </summary>
        void PrepareTileNeighbours( int tileIndexX, int tileIndexY, int tileCountX, int tileCountY, int numberOfNeighbourTiles, out bool[] activeTileNeighbours, out int[] tileOffsetsX, out int[] tileOffsetsY, out int[] tileFiltersX, out int[] tileFiltersY )
        {
            // A tile on the image edge has no neighbour on that side, and a corner neighbour needs
            // both sides. Example: tile (0, 0) of a 3 by 2 grid has only RC, BC and BR active.
            bool neighLeft = tileIndexX > 0;
            bool neighRight = tileIndexX < tileCountX - 1;
            bool neighUp = tileIndexY > 0;
            bool neighDown = tileIndexY < tileCountY - 1;

            // Core/Original part, computed per tile
            activeTileNeighbours = new [] 
            {
                (neighLeft == false) ? false : neighUp,     // 0bool:TL
                neighUp,                                    // 1bool:TC
                (neighRight == false) ? false : neighUp,    // 2bool:TR
                neighLeft,                                  // 3bool:LC
                neighRight,                                 // 4bool:RC
                (neighLeft == false) ? false : neighDown,   // 5bool:BL
                neighDown,                                  // 6bool:BC
                (neighRight == false) ? false : neighDown } ; // 7bool:BR

            // Static part, known by the masks
            tileOffsetsX = new int[]{ -1,  0,  1, -1,  1, -1, 0, 1 };
            // TL (-1, -1) has filters (1, 1): its last column and last row touch this tile's
            // corner (0, 0).
            tileOffsetsY = new int[]{ -1, -1, -1,  0,  0,  1, 1, 1 };
            tileFiltersX = new int[]{  1, -1,  0,  1,  0,  1,-1, 0 };
            tileFiltersY = new int[]{  1,  1,  1, -1, -1,  0, 0, 0 };
       }


        /// <summary>
        /// Maps neighbour points that lie on the edge facing this tile onto this tile's own edge,
        /// appending them to outList.
        /// </summary>
        void FilterNeighbourPlateausOld1( int tileFilterX, int tileFilterY, int sizeX, int sizeY, int neighSizeX, int neighSizeY, List<Point> pointList, ref List<Point> outList )
        {
            int xMax = sizeX - 1;
            int yMax = sizeY - 1;
            int cMaxX = neighSizeX - 1;
            int cMaxY = neighSizeY - 1;
            int count = pointList.Count;
            for ( int i = 0; i < count; ++i )
            {
                Point p = pointList[ i ];
                int px = p.X, py = p.Y;
                int rx = px, ry = py;
                // A point counts on an axis only if it lies on the neighbour's row or column that
                // faces this tile.
                bool oX = ((tileFilterX == 0) && (px == 0)) || ((tileFilterX == 1) && (px == cMaxX));
                bool oY = ((tileFilterY == 0) && (py == 0)) || ((tileFilterY == 1) && (py == cMaxY));
                if ( (tileFilterX != -1) && (tileFilterY != -1) )
                {
                    if ( oX == true )
                    {
                        if ( oY == true )
                        {
                            // A diagonal neighbour touches at one pixel, so only this tile's
                            // facing corner is added.
                            rx = (tileFilterX == 0) ? xMax : 0;
                            ry = (tileFilterY == 0) ? yMax : 0;
                            outList.Add( new Point( rx, ry ) );
                        }
                    }
                }
                else
                {
                    if ( (tileFilterX != -1) && (oX == true) )
                    {
                        // A left or right neighbour: the facing column gets the point's row and
                        // the rows on either side, kept within 0 to sizeY - 1.
                        rx = (tileFilterX == 0) ? xMax : 0;
                        for ( int j = -1; j <= 1; ++j )
                        {
                            ry = py + j;
                            if ( (ry >= 0) && (ry < sizeY) )
                            {
                                outList.Add( new Point( rx, ry ) );
                            }
                        }
                    }
                    else
                    {
                        if ( tileFilterY != -1 )
                        {
                            if ( oY == true )
                            {
                                // A top or bottom neighbour: the facing row gets the point's
                                // column and the columns on either side, kept within 0 to sizeX -
                                // 1.
                                ry = (tileFilterY == 0) ? yMax : 0;
                                for ( int j = -1; j <= 1; ++j )
                                {
                                    rx = px + j;
                                    if ( (rx >= 0) && (rx < sizeX) )
                                    {
                                        outList.Add( new Point( rx, ry ) );
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Do nothing, center so nothing
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Maps each neighbour point on the edge shared with this tile into this tile's coordinates
        /// and appends it to outList, which is never cleared here. A corner neighbour contributes
        /// this tile's touching corner only when its point sits on its own facing corner. A side
        /// neighbour's edge point yields up to three points on this tile's facing edge, which
        /// covers diagonal contact across the seam.
        /// </summary>
        void FilterNeighbourPlateaus( int tileFilterX, int tileFilterY, int sizeX, int sizeY, int neighSizeX, int neighSizeY, List<Point> pointList, ref List<Point> outList )
        {
            int xMax = sizeX - 1;
            int yMax = sizeY - 1;
            int cMaxX = neighSizeX - 1;
            int cMaxY = neighSizeY - 1;
            int count = pointList.Count;
            for ( int i = 0; i < count; ++i )
            {
                Point p = pointList[ i ];
                int px = p.X, py = p.Y;
                int rx = px, ry = py;
                // oX is true when the point is on the neighbour's column that faces this tile:
                // column 0 for a neighbour to the right (filter 0), or its last column for one to
                // the left (filter 1). oY works the same way for rows. The neighbour sizes only
                // set those last indexes.
                bool oX = ((tileFilterX == 0) && (px == 0)) || ((tileFilterX == 1) && (px == cMaxX));
                bool oY = ((tileFilterY == 0) && (py == 0)) || ((tileFilterY == 1) && (py == cMaxY));
                if ( (tileFilterX != -1) && (tileFilterY != -1) )
                {
                    if ( oX == true )
                    {
                        if ( oY == true )
                        {
                            rx = (tileFilterX == 0) ? xMax : 0;
                            ry = (tileFilterY == 0) ? yMax : 0;
                            outList.Add( new Point( rx, ry ) );
                        }
                    }
                }
                else
                {
                    // Example: right neighbour (filter X 0), tile 100 by 80, point (0, 5) becomes
                    // (99, 4), (99, 5) and (99, 6). At row 0 only rows 0 and 1 remain.
                    if ( (tileFilterX != -1) && (oX == true) )
                    {
                        rx = (tileFilterX == 0) ? xMax : 0;
                        for ( int j = -1; j <= 1; ++j )
                        {
                            ry = py + j;
                            if ( (ry >= 0) && (ry < sizeY) )
                            {
                                outList.Add( new Point( rx, ry ) );
                            }
                        }
                    }
                    else
                    {
                        if ( tileFilterY != -1 )
                        {
                            if ( oY == true )
                            {
                                // The point's X is reused unchanged for this tile, spread to px -
                                // 1 through px + 1 and clipped to this tile's width.
                                ry = (tileFilterY == 0) ? yMax : 0;
                                for ( int j = -1; j <= 1; ++j )
                                {
                                    rx = px + j;
                                    if ( (rx >= 0) && (rx < sizeX) )
                                    {
                                        outList.Add( new Point( rx, ry ) );
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Do nothing, center so nothing
                        }
                    }
                }
            }
        }
    }
}
