/*
 * Runs one named morphology operation on one image or tile. Morph2dManager holds the parameters a
 * caller sets and builds the work-area geometry; derived managers call its ApplyOperator first,
 * and Dispose frees temporary memory. Gray2dManager wraps 8-bit, 16-bit or float lines in a
 * rewritable buffer, runs erosion and dilation sweeps chosen by Operation, then copies or
 * subtracts the result into Output. Binary2dManager packs the input into bit words, runs basic or
 * hit-or-miss sweeps, and unpacks the result. Sweeps repeat Count times or until a line callback
 * reports convergence, and converged tiles are recorded in State.
 */
#region Using

using System;
using System.Drawing;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;

#endregion

namespace Zenlelio.Micro.Processing.Primitives
{
    internal partial class MorphologyImplementation2d
    {
        /// <summary>
        /// The caller sets the properties, calls ApplyOperator and then Dispose. The same instance
        /// carries both the inputs and the State it updates.
        /// </summary>
        private class Morph2dManager : IDisposable
        {
            public string Operation { get; set; }
            public StructureElement StructureElement { get; set; }

            /// <summary>
            /// Number of passes per sweep call. Ignored in single-image mode when Converge is set,
            /// where only convergence stops the loop. Because the loop is do-while, at least one
            /// pass runs even when Count is 0.
            /// </summary>
            public int Count { get; set; }

            public bool IsLastLeap { get; set; }

            /// <summary>
            /// Has an effect only through a line callback; sweeps without one always run Count
            /// passes.
            /// </summary>
            public bool Converge { get; set; }

            public MorphologyState State { get; set; }

            public TileContext TileContext { get; set; }

            public int TestMode { get; set; }

            public Image2dData Input { get; set; }
            public Image2dData Output { get; set; }
            public Image2dData AuxiliaryInput { get; set; }
            /// <summary>
            /// Passed to the geometry and to the callbacks. Together with Converge it decides
            /// whether Count or convergence ends iteration.
            /// </summary>
            public bool IsSingleImage { get; set; }

            public bool UseBasicStructureElements { get; set; }

            /// <summary>
            /// Created by the derived ApplyOperator and owns the buffers and lines allocated there;
            /// it lives until Dispose.
            /// </summary>
            protected TemporaryMemory TemporaryMemory { get; set; }
            protected PixelType PixelType { get; set; }

            protected WorkArea2dGeometry Geometry
            {
                get
                {
                    return geometry;
                }
            }

            /// <summary>
            /// Null until ApplyOperator runs, so Geometry must not be read before that.
            /// </summary>
            private WorkArea2dGeometry geometry;

            /// <summary>
            /// Derived managers rely on this running first, because it sets the geometry and pixel
            /// type they read.
            /// </summary>
            public virtual void ApplyOperator()
            {
                geometry = new WorkArea2dGeometry(Input, IsSingleImage);
                // Both branches take the input's pixel type, so TestMode does not change
                // PixelType.
                PixelType = TestMode == 0 ? Input.PixelType : Input.PixelType;

                return;
            }

            /// <summary>
            /// Disposes only TemporaryMemory. Before ApplyOperator has run there is nothing to
            /// free.
            /// </summary>
            public void Dispose()
            {
                if (TemporaryMemory != null)
                {
                    TemporaryMemory.Dispose();
                }
            }

            /// <summary>
            /// Maps the six elements to kernel codes 0 to 5 in the order shown. Any other value
            /// gives -1, which the gray sweep treats as a two-shot pass using kernel codes 5 and
            /// then 4.
            /// </summary>
            protected static int StructureElementCode(StructureElement structureElement)
            {
                switch (structureElement)
                {
                    case StructureElement.Horizontal:
                        return (0);

                    case StructureElement.Diagonal45:
                        return (1);

                    case StructureElement.Vertical:
                        return (2);

                    case StructureElement.Diagonal135:
                        return (3);

                    case StructureElement.Cross:
                        return (4);

                    case StructureElement.Square:
                        return (5);
                }

                return (-1);
            }
        }

        private partial class Gray2dManager : Morph2dManager
        {
            /// <summary>
            /// Wraps the input in a rewritable buffer and typed line pointers. It then runs each
            /// phase of the chosen operation as a full iterated sweep of Count passes in that
            /// buffer, and finally writes the result to Output.
            /// </summary>
            public override unsafe void ApplyOperator()
            {
                base.ApplyOperator();
                var structElementCode = StructureElementCode(StructureElement);
                this.TemporaryMemory = new TemporaryMemory();

                // process Size maybe zero (Morphology)
                int width, height, border;
                var geometry = Geometry;
                geometry.GetSize(out width, out height, out border);
                // Padded line length of the two constant lines. Example: width 100 with border 2
                // gives 100 + 2 * 2 = 104.
                var xlp = width + 2 * border;

                var lineCallBack = (GrayLineCallBack)null;
                var rewritable2dBuffer = (ReWritable2dBuffer)null;
                var inputEmbdPtr = (EmbdPtr)null;
                var outputEmbdPtr = (EmbdPtr)null;
                var localEmbdPtr0 = (EmbdPtr)null;
                var localEmbdPtr255 = (EmbdPtr)null;
                var auxEmbdPtr = (EmbdPtr)null;
                // The buffer is built over the input lines. MakeEmptyLines fills two constant
                // lines: localEmbdPtr255 is passed to every erosion sweep and localEmbdPtr0 to
                // every dilation sweep. A pixel type other than these three leaves every pointer
                // null.
                switch (PixelType)
                {
                    case PixelType.Gray8:
                        rewritable2dBuffer = new ReWritable2dBuffer(TemporaryMemory, PixelTypeInt.Gray8Int, height, width, border, (void**)Input.dataLines);
                        inputEmbdPtr = new EmbdPPtr8((byte**)Input.dataLines);
                        outputEmbdPtr = new EmbdPPtr8((byte**)Output.dataLines);
                        localEmbdPtr0 = new EmbdPtr8();
                        localEmbdPtr255 = new EmbdPtr8();
                        MakeEmptyLines(xlp, ref localEmbdPtr255, ref localEmbdPtr0);
                        break;

                    case PixelType.Gray16:
                        rewritable2dBuffer = new ReWritable2dBuffer(TemporaryMemory, PixelTypeInt.Gray16Int, height, width, border, (void**)Input.dataLines);
                        inputEmbdPtr = new EmbdPPtr16((ushort**)Input.dataLines);
                        outputEmbdPtr = new EmbdPPtr16((ushort**)Output.dataLines);
                        localEmbdPtr0 = new EmbdPtr16();
                        localEmbdPtr255 = new EmbdPtr16();
                        MakeEmptyLines(xlp, ref localEmbdPtr255, ref localEmbdPtr0);
                        break;

                    case PixelType.Gray32:
                        rewritable2dBuffer = new ReWritable2dBuffer(TemporaryMemory, PixelTypeInt.Float32Int, height, width, border, (void**)Input.dataLines);
                        inputEmbdPtr = new EmbdPPtrFloat((float**)Input.dataLines);
                        outputEmbdPtr = new EmbdPPtrFloat((float**)Output.dataLines);
                        localEmbdPtr0 = new EmbdPtrFloat();
                        localEmbdPtr255 = new EmbdPtrFloat();
                        MakeEmptyLines(xlp, ref localEmbdPtr255, ref localEmbdPtr0);
                        break;
                }

                // Every case works on the same buffer, so a second sweep starts from the first
                // sweep's result, and each phase uses the full Count.
                switch (Operation)
                {
                    case "Erode":
                        IterateOneStructureElementSweep(Count, false, structElementCode, geometry, rewritable2dBuffer, localEmbdPtr255, lineCallBack);
                        rewritable2dBuffer.CopyOutputLines(outputEmbdPtr);
                        break;

                    case "Dilate":
                        IterateOneStructureElementSweep(Count, true, structElementCode, geometry, rewritable2dBuffer, localEmbdPtr0, lineCallBack);
                        rewritable2dBuffer.CopyOutputLines(outputEmbdPtr);
                        break;

                    // Erosion followed by dilation; Close below runs the same two sweeps in the
                    // reverse order.
                    case "Open":
                        IterateOneStructureElementSweep(Count, false, structElementCode, geometry, rewritable2dBuffer, localEmbdPtr255, lineCallBack);
                        IterateOneStructureElementSweep(Count, true, structElementCode, geometry, rewritable2dBuffer, localEmbdPtr0, lineCallBack);

                        rewritable2dBuffer.CopyOutputLines(outputEmbdPtr);

                        break;

                    case "Close":
                        IterateOneStructureElementSweep(Count, true, structElementCode, geometry, rewritable2dBuffer, localEmbdPtr0, lineCallBack);
                        IterateOneStructureElementSweep(Count, false, structElementCode, geometry, rewritable2dBuffer, localEmbdPtr255, lineCallBack);
                        rewritable2dBuffer.CopyOutputLines(outputEmbdPtr);

                        break;

                    // The input is copied into Output first because the final step reads Output as
                    // its argument and writes back into it; the buffer holds the opening by then.
                    case "TopHatWhite":
                        {
                            CopyLines(inputEmbdPtr, outputEmbdPtr, width, height);
                            IterateOneStructureElementSweep(Count, false, structElementCode, geometry, rewritable2dBuffer, localEmbdPtr255, lineCallBack);
                            IterateOneStructureElementSweep(Count, true, structElementCode, geometry, rewritable2dBuffer, localEmbdPtr0, lineCallBack);

                            rewritable2dBuffer.SubtractResultFromArgument(outputEmbdPtr, outputEmbdPtr);
                        }
                        break;

                    // Same pattern as TopHatWhite with the closing, combined in the opposite
                    // direction by SubtractArgumentFromResult.
                    case "TopHatBlack":
                        CopyLines(inputEmbdPtr, outputEmbdPtr, width, height);
                        IterateOneStructureElementSweep(Count, true, structElementCode, geometry, rewritable2dBuffer, localEmbdPtr0, lineCallBack);
                        IterateOneStructureElementSweep(Count, false, structElementCode, geometry, rewritable2dBuffer, localEmbdPtr255, lineCallBack);
                        rewritable2dBuffer.SubtractArgumentFromResult(outputEmbdPtr, outputEmbdPtr);

                        break;

                    // The copy is taken before dilation, so the erosion starts from the original
                    // image and not from the dilated one. Reset is called between the two sweep
                    // series so the erosion of the copy also starts from the geometry's initial
                    // state.
                    case "Gradient":
                        var localReWritable2dBuffer1 = rewritable2dBuffer.CopyWithContent();
                        IterateOneStructureElementSweep(Count, true, structElementCode, geometry, rewritable2dBuffer, localEmbdPtr0, lineCallBack);
                        geometry.Reset();
                        IterateOneStructureElementSweep(Count, false, structElementCode, geometry, localReWritable2dBuffer1, localEmbdPtr255, lineCallBack);
                        rewritable2dBuffer.SubtractBuffer(localReWritable2dBuffer1, outputEmbdPtr);

                        break;

                    // The auxiliary input is wrapped with the same pixel type as the input. It is
                    // the only gray operation with a non-null callback, so it is the only one that
                    // can stop on convergence. It runs dilation sweeps.
                    case "GrayReconstruction":
                        switch (PixelType)
                        {
                            case PixelType.Gray8:
                                auxEmbdPtr = new EmbdPPtr8((byte**)AuxiliaryInput.dataLines);
                                break;

                            case PixelType.Gray16:
                                auxEmbdPtr = new EmbdPPtr16((ushort**)AuxiliaryInput.dataLines);
                                break;

                            case PixelType.Gray32:
                                auxEmbdPtr = new EmbdPPtrFloat((float**)AuxiliaryInput.dataLines);
                                break;
                        }

                        lineCallBack = new GrayLineCallBack(auxEmbdPtr, border);
                        lineCallBack.IsSingleImage = IsSingleImage;
                        lineCallBack.Converge = Converge;

                        IterateOneStructureElementSweep(Count, true, structElementCode, geometry, rewritable2dBuffer, localEmbdPtr0, lineCallBack);
                        rewritable2dBuffer.CopyOutputLines(outputEmbdPtr);
                        break;

                    // An unknown name leaves Output unwritten by this method.
                    default:
                        MorphologyError("Unknown Gray Morphology Operation: " + Operation);
                        break;
                }

                State.SuccessfulSingleImage = IsSingleImage;
                return;
            }

            /// <summary>
            /// A null callback stops after count passes. In single-image mode with Converge set,
            /// only convergence stops the loop, whatever the count. Tiled with Converge set,
            /// whichever comes first stops it: count 3 and convergence after pass 2 ends at 2.
            /// Without Converge, the count alone decides.
            /// </summary>
            static bool TerminateIterateOneStructureElementSweep(int count, int counter, GrayLineCallBack lineCallBack)
            {
                var terminate = false;

                if (lineCallBack == null)
                {
                    terminate = counter >= count;
                }
                else if (lineCallBack.IsSingleImage)
                {
                    if (lineCallBack.Converge)
                    {
                        terminate = lineCallBack.IsConverged();
                    }
                    else
                    {
                        terminate = counter >= count;
                    }
                }
                else if (lineCallBack.Converge)
                {
                    terminate = counter >= count || lineCallBack.IsConverged();
                }
                else
                {
                    terminate = counter >= count;
                }

                return terminate;
            }
            /// <summary>
            /// Each pass takes a fresh input and result buffer pair and a new sweep geometry, sets
            /// the callback trigger, runs the kernel and finishes the iteration. A code of 0 or
            /// more gives one kernel run per pass. A negative code gives a two-shot pass that runs
            /// kernel code 5 and then code 4.
            /// </summary>
            void IterateOneStructureElementSweep(int count, bool dilate, int structElementCode, WorkArea2dGeometry geometry, ReWritable2dBuffer rewritable2dBuffer, EmbdPtr emptyLine, GrayLineCallBack lineCallBack)
            {
                var counter = 0;
                do
                {
                    if (structElementCode >= 0)
                    {
                        EmbdPtr[] input;
                        EmbdPtr[] result;

                        rewritable2dBuffer.GetNewSweepBuffers(out input, out result);

                        int termLeftOffset;
                        int termRightOffset;
                        int termLowerOffset;
                        int termUpperOffset;
                        bool[] sweepConfigurationOptions;

                        geometry.GetNewSweepGeometry(out termLeftOffset, out termRightOffset
                             , out termLowerOffset, out termUpperOffset, out sweepConfigurationOptions);

                        SetTrigger(lineCallBack, BinaryLineCallBack.Trigger.OneShot);

                        Gray2dKernel.KernelOperatorGray2d(dilate, structElementCode,
                                                          input, result,
                                                          emptyLine,
                            // term geometry
                                                          termLeftOffset, termRightOffset, termLowerOffset, termUpperOffset,
                                                          sweepConfigurationOptions,
                                                          lineCallBack);
                        FinishIteration(lineCallBack);
                    }
                    else
                    {
                        // two shot mode structure element code: StructDirection.Octagon = 5 or StructDirection.Binomial = 4
                        EmbdPtr[] input;
                        EmbdPtr[] result;

                        rewritable2dBuffer.GetNewSweepBuffers(out input, out result);

                        int termLeftOffset;
                        int termRightOffset;
                        int termLowerOffset;
                        int termUpperOffset;
                        bool[] sweepConfigurationOptions;

                        geometry.GetNewSweepGeometry(out termLeftOffset, out termRightOffset
                                                    , out termLowerOffset, out termUpperOffset, out sweepConfigurationOptions);

                        // The callback learns the comparison geometry before the first shot
                        // starts.
                        if (lineCallBack != null)
                        {
                            lineCallBack.SetGeometryForOctagonInputCompareSum(geometry);
                        }
                        SetTrigger(lineCallBack, BinaryLineCallBack.Trigger.TwoShotFirst);

                        Gray2dKernel.KernelOperatorGray2d(dilate, 5,
                                                          input, result,
                                                          emptyLine,
                            // term geometry
                                                          termLeftOffset, termRightOffset, termLowerOffset, termUpperOffset,
                                                          sweepConfigurationOptions,
                                                          lineCallBack);
                        FinishIteration(lineCallBack);

                        // The second shot takes its own buffer pair and sweep geometry, the same
                        // way the first one did.
                        rewritable2dBuffer.GetNewSweepBuffers(out input, out result);

                        geometry.GetNewSweepGeometry(out termLeftOffset, out termRightOffset, out termLowerOffset, out termUpperOffset, out sweepConfigurationOptions);

                        SetTrigger(lineCallBack, BinaryLineCallBack.Trigger.TwoShotSecond);

                        Gray2dKernel.KernelOperatorGray2d(dilate, 4,
                                                          input, result,
                                                          emptyLine,
                            // term geometry
                                                          termLeftOffset, termRightOffset, termLowerOffset, termUpperOffset,
                                                          sweepConfigurationOptions,
                                                          lineCallBack);
                        FinishIteration(lineCallBack);
                    }

                    // A two-shot pass counts as one pass.
                    ++counter;
                } while (!(TerminateIterateOneStructureElementSweep(count, counter, lineCallBack)));

                // Records the tile as converged only when convergence was requested and the
                // callback confirms it after the last pass.
                if (Converge && lineCallBack != null && lineCallBack.IsConverged())
                {
                    State.SetTileAsConverged(TileContext);
                }
            }

            /// <summary>
            /// The three overloads fill size elements with value; a size of 0 writes nothing.
            /// </summary>
            private unsafe static void PresetEmptyLine(byte* line, int size, byte value)
            {
                for (var i = 0; i < size; i++)
                {
                    line[i] = value;
                }
            }

            private unsafe static void PresetEmptyLine(ushort* line, int size, ushort value)
            {
                for (var i = 0; i < size; i++)
                {
                    line[i] = value;
                }
            }

            private unsafe static void PresetEmptyLine(float* line, int size, float value)
            {
                for (var i = 0; i < size; i++)
                {
                    line[i] = value;
                }
            }

            /// <summary>
            /// Copies width pixels of each of height lines, reading both lines through ReadGet.
            /// Both pointers must be the same wrapper type; any mix, or a null pointer, throws
            /// ArgumentException.
            /// </summary>
            private unsafe static void CopyLines(EmbdPtr source, EmbdPtr destination, int width, int height)
            {
                if (source is EmbdPPtr8 && destination is EmbdPPtr8)
                {
                    for (var i = 0; i < height; i++)
                    {
                        var sourceLine = (source as EmbdPPtr8).ReadGet(i);
                        var destinationLine = (destination as EmbdPPtr8).ReadGet(i);
                        for (var j = 0; j < width; j++)
                        {
                            destinationLine[j] = sourceLine[j];
                        }
                    }
                }
                else if (source is EmbdPPtr16 && destination is EmbdPPtr16)
                {
                    for (var i = 0; i < height; i++)
                    {
                        var sourceLine = (source as EmbdPPtr16).ReadGet(i);
                        var destinationLine = (destination as EmbdPPtr16).ReadGet(i);
                        for (var j = 0; j < width; j++)
                        {
                            destinationLine[j] = sourceLine[j];
                        }
                    }
                }
                else if (source is EmbdPPtrFloat && destination is EmbdPPtrFloat)
                {
                    for (var i = 0; i < height; i++)
                    {
                        var sourceLine = (source as EmbdPPtrFloat).ReadGet(i);
                        var destinationLine = (destination as EmbdPPtrFloat).ReadGet(i);
                        for (var j = 0; j < width; j++)
                        {
                            destinationLine[j] = sourceLine[j];
                        }
                    }
                }
                else
                {
                    throw new ArgumentException();
                }
            }
        }

        private partial class Binary2dManager : Morph2dManager
        {
            /// <summary>
            /// Packs the input into uint words. The packed lines are allocated as Gray32 lines of
            /// widthInWords words over packedHeight rows. All sweeps run in place on the packed
            /// buffer, and only the final state is unpacked into Output.
            /// </summary>
            public override unsafe void ApplyOperator()
            {
                base.ApplyOperator();

                int widthInWords, width, height, packedHeight, border;
                var geometry = Geometry;
                geometry.GetPackingParameters(out widthInWords, out width, out height, out packedHeight);
                border = geometry.GetBorderSize();

                this.TemporaryMemory = new TemporaryMemory();
                var packedLines = this.TemporaryMemory.AdditionalLines(widthInWords, packedHeight, PixelType.Gray32);

                // process Size maybe zero (Morphology)
                PackImage(width, height, packedHeight, PixelType, (void**)Input.dataLines, border, (uint**)packedLines);

                var rewritable2dBuffer = new ReWritable2dBuffer(TemporaryMemory, PixelTypeInt.PackedBinInt, packedHeight, widthInWords, packedLines);
                // Six auxiliary packed lines of the packed width, handed to every sweep.
                var auxiliaryLines = AllocateAuxiliaryLines(TemporaryMemory, widthInWords, 6);
                var unpackedImage = (EmbdPtr)null;
                // Output is wrapped with the input's pixel type. Any other type leaves
                // unpackedImage null.
                switch (PixelType)
                {
                    case PixelType.Gray8:
                        unpackedImage = new EmbdPPtr8((byte**)Output.dataLines);
                        break;

                    case PixelType.Gray16:
                        unpackedImage = new EmbdPPtr16((ushort**)Output.dataLines);
                        break;

                    case PixelType.Gray32:
                        unpackedImage = new EmbdPPtrFloat((float**)Output.dataLines);
                        break;
                }

                // Basic structure elements go through StructureBasic, with Operation naming a
                // fixed sequence of erosion and dilation sweeps. The other path hands Operation to
                // the hit-or-miss sequence sweep.
                if (UseBasicStructureElements)
                {
                    var structureElementCode = StructureElementCode(StructureElement);
                    var structureBasic = new StructureBasic(structureElementCode);
                    // A null callback makes the basic operations stop only on Count.
                    var lineCallBack = (UltErodeLineCallBack)null;

                    switch (Operation)
                    {
                        case "Erode":
                            IterateOneStructureElementSweep(Count, false, structureBasic, geometry
                                                          , rewritable2dBuffer
                                                          , auxiliaryLines
                                                          , lineCallBack);
                            UnpackImage(rewritable2dBuffer, geometry, unpackedImage);
                            break;

                        case "Dilate":
                            IterateOneStructureElementSweep(Count, true, structureBasic, geometry
                                                          , rewritable2dBuffer
                                                          , auxiliaryLines
                                                          , lineCallBack);
                            UnpackImage(rewritable2dBuffer, geometry, unpackedImage);
                            break;

                        case "Open":
                            IterateOneStructureElementSweep(Count, false, structureBasic, geometry
                                                                        , rewritable2dBuffer
                                                                        , auxiliaryLines
                                                                        , lineCallBack);

                            IterateOneStructureElementSweep(Count, true, structureBasic, geometry
                                                                       , rewritable2dBuffer
                                                                       , auxiliaryLines
                                                                       , lineCallBack);

                            UnpackImage(rewritable2dBuffer, geometry, unpackedImage);
                            break;

                        case "Close":
                            IterateOneStructureElementSweep(Count, true, structureBasic, geometry
                                                                       , rewritable2dBuffer
                                                                       , auxiliaryLines
                                                                       , lineCallBack);

                            IterateOneStructureElementSweep(Count, false, structureBasic, geometry
                                                                        , rewritable2dBuffer
                                                                        , auxiliaryLines
                                                                        , lineCallBack);
                            UnpackImage(rewritable2dBuffer, geometry, unpackedImage);
                            break;

                        // The callback gets the target rectangle and the top points saved in State
                        // for this tile by the previous leap. Erosion passes are then run, and
                        // SaveUltimateErosionState uses the buffer, the callback's recorded points
                        // and the output wrapper.
                        case "UltimateErode":
                            {
                                var lineCallBackUE = new UltErodeLineCallBack();
                                lineCallBackUE.IsSingleImage = IsSingleImage;
                                lineCallBackUE.Converge = Converge;
                                lineCallBackUE.SetTargetRectangle(geometry);

                                // must be set from outside in tiled mode
                                var topPointsOfPreviousLeap = State.GetTopPointsOfPreviousLeap(TileContext);
                                lineCallBackUE.SetTopPointsOfPreviousLeap(topPointsOfPreviousLeap);

                                IterateOneStructureElementSweep(Count, false,
                                                                structureBasic, geometry,
                                                                rewritable2dBuffer,
                                                                auxiliaryLines,
                                                                lineCallBackUE);
                                      SaveUltimateErosionState(rewritable2dBuffer, geometry, lineCallBackUE, unpackedImage);
                            }
                            // A basic-path operation name not listed here runs no sweep and
                            // unpacks nothing into Output.
                            break;
                    }
                }
                else
                {
                    // The callback counts set pixels so that a sequence pass can be judged
                    // converged when the count stops changing.
                    var hitOrMissLineCallBack = new HitOrMissLineCallBack();
                    hitOrMissLineCallBack.IsSingleImage = IsSingleImage;
                    hitOrMissLineCallBack.Converge = Converge;
                    hitOrMissLineCallBack.SetTargetRectangle(geometry);


                    IterateStructureHitMissSequenceSweep(Count, this.Operation, geometry,
                                                              rewritable2dBuffer,
                                                              auxiliaryLines,
                                                              hitOrMissLineCallBack);

                    // In tiled mode the tile's convergence is stored in State. IsConverged throws
                    // unless the callback's last trigger was TwoShotSecond, so the sequence sweep
                    // must end on a second shot.
                    if (!IsSingleImage && Converge)
                    {
                        var isConverged = hitOrMissLineCallBack.IsConverged();
                        State.PutTileConvergedFlag(isConverged, TileContext);
                    }

                   // The geometry is set for the target before unpacking, so the unpacked lines
                   // follow the target geometry rather than the one left by the last sweep.
                   geometry.SetPackedGeometryForTarget();
                    UnpackImage(rewritable2dBuffer, geometry, unpackedImage);
                }

                State.SuccessfulSingleImage = IsSingleImage;
                return;
            }

            /// <summary>
            /// Both wrappers apply the same stopping rule to the basic and the hit-or-miss loops.
            /// </summary>
            private bool TerminateIterateOneStructureElementSweep(int count,
                                                                  int counter,
                                                                  BinaryLineCallBack lineCallBack)
            {
                return TerminateIterateSweep(count, counter, lineCallBack);
            }

            private bool TerminateIterateStructureHitMissSequenceSweep(int count,
                                                                       int counter,
                                                                       BinaryLineCallBack lineCallBack)
            {
                return TerminateIterateSweep(count, counter, lineCallBack);
            }

            /// <summary>
            /// Same rule as the gray sweep. With the hit-or-miss callback, IsConverged throws in
            /// OneShot and TwoShotFirst, so the rule may only be evaluated after a second shot.
            /// </summary>
            static bool TerminateIterateSweep(int count, int counter, BinaryLineCallBack lineCallBack)
            {
                var terminate = false;

                if( lineCallBack == null )
                {
                    terminate = counter >= count;
                }
                else if( lineCallBack.IsSingleImage )
                {
                    if( lineCallBack.Converge )
                    {
                        terminate = lineCallBack.IsConverged();
                    }
                    else
                    {
                        terminate = counter >= count;
                    }
                }
                else if( lineCallBack.Converge )
                {
                    terminate = counter >= count || lineCallBack.IsConverged();
                }
                else
                {
                    terminate = counter >= count;
                }

                return terminate;
            }
        }
    }
}
