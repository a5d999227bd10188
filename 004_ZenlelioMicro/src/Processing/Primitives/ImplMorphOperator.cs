/*
 * Runs morphological sweeps over 2D or 3D gray images that are held as tables of line pointers.
 * Each entry point wraps its image data in MorUnified2d3dData and builds a MorBrick typed for the
 * pixel format; binary and hit-or-miss work wraps that in a MorBrickPack, which packs pixels into
 * 32-bit words in the same buffers. StructureElementSequence or StructureSequencesHitOrMiss turn
 * structure elements into offset lists, clip them for every border case and compile them into
 * MorProg line programs. MorphBasicOperate repeats MorBrick.MorphSweep with those programs until
 * the count is reached or LineUpdateState reports no change. Each sweep writes into a TwoBuf ring
 * of lines that trails the lines it reads, and afterwards shrinks the active volume on every side
 * whose neighbour data is valid. SingleImageFinal or SingleImageMove then takes the last result
 * from the ring into the output.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Ipp;
using System;
using System.Collections.Generic;



namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Implementation class for morphology operations
    /// </summary>
    internal partial class ImplMorphOperator
    {
        /// <summary>
        /// Optional. The single-image entry points report to it only when it is set, while the tile
        /// entry points call it whenever converged is true.
        /// </summary>
        public MorphologyReturnState ReturnState { get; set; }

        /// <summary>
        /// Bits per packed word. MakePackedBinMask and ParametersForUnpacking number the pixels of
        /// a word from the top bit down, so pixel b of a word sits in bit 31 - b.
        /// </summary>
        const int WSIZE = 32; //  == MPNT, s. ipproiM.h
        /// <summary>
        /// Serves two purposes: it is the number of dimensions in each half of a six-entry volume
        /// array, and it is the number of line sections (first, inner, last) in a program.
        /// </summary>
        const int numberOfSections = 3;

        /// <summary>
        /// Scratch image used by Gradient and UltimateErode on 2D input. It is created and disposed
        /// within one MorphBasicOperationSingleImage call.
        /// </summary>
        Image2d tempImage2d;
        Image3d tempImage3d;

        /// <summary>
        /// Holds the testmode argument of the most recent entry-point call.
        /// </summary>
        int testmode;

        /// <summary>
        /// Set to true by MorphBasicOperate when a sweep round leaves every tracked pixel
        /// unchanged. The tile entry points read it afterwards to report convergence.
        /// </summary>
        bool converged;

        #region class TwoBuf implement a multi buffer RAM mechanism

        /// <summary>
        /// TwoBuf implement a multi buffer RAM mechanism, in consequence
        /// of IPP morphology buffer requirements
        /// </summary>
        sealed partial class TwoBuf: IDisposable
        {
            /// <summary>
            /// The number of spare lines and slices added to the ring. The write window trails the
            /// read window by this count, so each result overwrites only input lines that the sweep
            /// no longer reads.
            /// </summary>
            int extra;
            int numberOfSlices;
            int numberOfLines;
            int startReadSlice;
            int startWriteSlice;
            int startReadLine;
            int startWriteLine;

            /// <summary>
            /// Ring table of line pointers indexed by [slice, line]. GetReadLine and GetWriteLine
            /// index it relative to their window starts.
            /// </summary>
            unsafe void*[,] lines;

            Image2d extraImage;

            /// <summary>
            /// The image's own line table, total sizes, pads and pixel type, which the constructor
            /// uses to fill the ring.
            /// </summary>
            unsafe void*** data;
            int[] size;
            int[] offset;
            PixelType pixtype;


            /// <summary>
            /// Ring buffer over the image lines. The number of slices is depth + extra for 3D and
            /// exactly one for 2D; the number of lines is total height + extra. After filling the
            /// table and adding the spare lines, both windows start at zero. Example: a 2D tile 10
            /// lines high with extra 2 gets a 1×12 table.
            /// </summary>
            public unsafe TwoBuf(void*** imageData,
                                 int[] imageSize,
                                 int[] imageOffset,
                                 PixelType pixelType,
                                 int extra)
            {
                data = imageData;
                size = imageSize;
                offset = imageOffset;
                pixtype = pixelType;
                this.extra = extra;

                // A depth of 1 means a 2D run, which needs no spare slices because sweeps never
                // step in z.
                numberOfSlices = (size[2] > 1) ? size[2] + extra : 1;
                numberOfLines = size[1] + extra;

                lines = new void*[numberOfSlices, numberOfLines];

                SetLinePointersInField();

                // Spare storage depends on the case: 3D needs extra lines in every slice plus
                // extra slices, while 2D needs extra lines only.
                if(size[2] > 1)
                {
                    AllocateExtraLinesForManySlices();
                }
                else
                {
                    AllocateExtraLinesForOneSliceOnly();
                }

                // Both windows start together, so before the first NextIteration, reading and
                // writing address the same lines.
                ResetBufferIndices();
            }


            /// <summary>
            /// Correct only for number &gt;= -modul. MoveBufferIndices passes at least -extra,
            /// which stays in that range because the ring is larger than extra.
            /// </summary>
            int ModPositive(int number,
                            int modul)
            {
                return (number + modul) % modul;
            }


            public void MoveBufferIndices()
            {
                startReadSlice = startWriteSlice;
                startWriteSlice = ModPositive(startReadSlice - extra, numberOfSlices);
                startReadLine = startWriteLine;
                startWriteLine = ModPositive(startReadLine - extra, numberOfLines);
            }


            /// <summary>
            /// Puts both windows back on slot 0 for both slices and lines.
            /// </summary>
            public void ResetBufferIndices()
            {
                startReadSlice = 0;
                startWriteSlice = 0;
                startReadLine = 0;
                startWriteLine = 0;
            }


            public unsafe void* GetReadLine(int slice, int line)
            {
                int actSlice = (startReadSlice + slice) % numberOfSlices;
                int actLine = (startReadLine + line) % numberOfLines;

                void* linePointer = lines[actSlice, actLine];

                return linePointer;
            }

            /// <summary>
            /// Same mapping for the write window. A write line and read line with the same relative
            /// index reach different slots as soon as the windows have separated.
            /// </summary>
            public unsafe void* GetWriteLine(int slice, int line)
            {
                int actSlice = (startWriteSlice + slice) % numberOfSlices;
                int actLine = (startWriteLine + line) % numberOfLines;

                return lines[actSlice, actLine];
            }


            int PixelSize(PixelType pixeltype)
            {
                return PixelHelper.GetBytesPerPixel(pixeltype);
            }


            /// <summary>
            /// Replaces any earlier spare image with a new one holding nLines lines of nPixels
            /// pixels each, in the buffer's pixel type and with no border. The image stays locked
            /// with BeginAccess until DisposeExtraLines, and the method returns its line pointer
            /// table.
            /// </summary>
            private unsafe void** FetchLineArray(int nPixels,
                                                 int nLines        )
            {
                // Any earlier spare image is released first, so repeated calls never hold more
                // than one.
                DisposeExtraLines();

                extraImage = new Image2d(nPixels,
                                         nLines,
                                         pixtype,
                                         new Image2dBorder(0)); 

                // The lock must be held as long as the returned pointers are used, because they
                // point into the image's data.
                extraImage.BeginAccess();

                return (void**)(void*)(extraImage.Data.dataLines);
            }

            /// <summary>
            /// Pairs the BeginAccess from FetchLineArray with EndAccess before disposing the image.
            /// Does nothing while no spare image exists.
            /// </summary>
            private void DisposeExtraLines()
            {
                Image2d tmp = extraImage;
                extraImage = null;
                if(tmp != null)
                {
                    tmp.EndAccess();
                    tmp.Dispose();
                }
            }


            /// <summary>
            /// Frees only the spare lines. The image lines that data points to belong to the
            /// caller.
            /// </summary>
            public void Dispose()
            {
                DisposeExtraLines();
            }

        }//  eoc TwoBuf

        #endregion

        /// <summary>
        /// State of one morphology run over one image or tile: the four image views, the TwoBuf
        /// ring that sweeps read from and write to, which sides are image edges, and the start and
        /// active volumes that bound the work of the programs. Typed subclasses add pixel access
        /// and per-line update hooks; the base versions of those hooks throw through MorError.
        /// </summary>
        private class MorBrick: IDisposable
        {
            /// <summary>
            /// input1 supplies sizes, pads, edge flags and the line table. input2 is the mask or
            /// second input and may be null. output2 carries the temp image or a second output and
            /// may also be null.
            /// </summary>
            public MorUnified2d3dData input1;
            public MorUnified2d3dData input2;
            public MorUnified2d3dData output1;
            public MorUnified2d3dData output2;

            /// <summary>
            /// Built by MakeTwoBuf during construction. MorBrickPack replaces it with the buffer of
            /// the brick it wraps.
            /// </summary>
            public TwoBuf twoBuf;
            public LineUpdateState UseLineUpdateState;

            /// <summary>
            /// Derived from input1.valids. A side counts as a border when there is no valid
            /// neighbour data beyond it.
            /// </summary>
            public MorBorders borders;

            /// <summary>
            /// Counts NextIteration calls. GrayMaskCompoundAndSum uses its parity to tell the two
            /// sweeps of a compound pair apart.
            /// </summary>
            int iteration;

            /// <summary>
            /// Layout: x, y, z origin in [0..2] and width, height, depth in [3..5]. MakeVolumes
            /// sets it once and no code here contracts it, so PackTwoBuf always walks the same
            /// region.
            /// </summary>
            public int[] StartVolume = new int[numberOfSections*2];
            /// <summary>
            /// Same layout. It starts as a copy of StartVolume and loses one pixel on each
            /// non-border side after every sweep, because the lines and pixels next to the unswept
            /// region were not rewritten and hold stale values.
            /// </summary>
            public int[] ActiveVolume = new int[numberOfSections*2];
            /// <summary>
            /// Pad widths at the near sides (left, top, front), copied from input1.borders.
            /// </summary>
            public int[] DataLineOffsets = new int[numberOfSections];

            // auxiliary volumes 2
            public int[] ActiveVolume1 = new int[numberOfSections*2];
            /// <summary>
            /// Copies of ActiveVolume shrunk one more step (ActiveVolume1) or two more steps
            /// (ActiveVolume2). The gray-mask update modes make them before a sweep and use them to
            /// bound their comparisons and sums.
            /// </summary>
            public int[] ActiveVolume2 = new int[numberOfSections*2];


            /// <summary>
            /// Cleared by bit 64 of UltimateErodeSingleImage's mode.
            /// </summary>
            public bool showLevelImage = true;
            /// <summary>
            /// Buffer that GetActSizes returns. It is reused, so callers see it change on the next
            /// call.
            /// </summary>
            private int[] actVolSz = new int[numberOfSections];


            /// <summary>
            /// borders must exist before MakeVolumes reads them. MakeTwoBuf is virtual so that
            /// MorBrickPack can skip allocating a ring that it replaces with the wrapped one.
            /// </summary>
            public MorBrick(MorUnified2d3dData input1,
                            MorUnified2d3dData input2,
                            MorUnified2d3dData output1,
                            MorUnified2d3dData output2)
            {
                this.input1 = input1;
                this.input2 = input2;
                this.output1 = output1;
                this.output2 = output2;

                // The edge flags are taken from the first input only, so every view of this brick
                // is assumed to share its tiling.
                borders = new MorBorders(input1.valids);

                MakeVolumes();

                twoBuf = MakeTwoBuf();
                UseLineUpdateState = new LineUpdateState();
            }


            /// <summary>
            /// Starts from the whole buffer (origin 0, total sizes including pads) and drops the
            /// pad on every side that is an image edge, since such a pad holds no valid neighbour
            /// data. Example: total width 108 with 4-pixel pads gives x 4 and width 100 when both
            /// sides are edges, and x 0 and width 108 when both sides have valid neighbours.
            /// </summary>
            void MakeVolumes()
            {
                int[] totalVolume = new int[numberOfSections*2];
                for(int i=0; i<numberOfSections; i++)
                {
                    totalVolume[i] = 0;
                    totalVolume[i+numberOfSections] = input1.totsizes[i];
                }
                // Copies the full-buffer volume into StartVolume before the edge pads are removed
                // from it.
                totalVolume.CopyTo(StartVolume, 0);

                // This local array of pad widths hides the MorBorders field of the same name;
                // this.borders below still refers to the edge flags.
                int[] borders = input1.borders;

                for(int i=0; i<numberOfSections; i++)
                {
                    DataLineOffsets[i] = borders[i];
                }

                // A near side (left, top, front) moves the origin and shortens the extent.
                if(this.borders.IsLeftBorder)
                {
                    StartVolume[0] += borders[0];
                    StartVolume[3] -= borders[0];
                }
                if(this.borders.IsTopBorder)
                {
                    StartVolume[1] += borders[1];
                    StartVolume[4] -= borders[1];
                }
                if(this.borders.IsFrontBorder)
                {
                    StartVolume[2] += borders[2];
                    StartVolume[5] -= borders[2];
                }
                // A far side (right, bottom, back) only shortens the extent.
                if(this.borders.IsRightBorder)
                {
                    StartVolume[3] -= borders[3];
                }
                if(this.borders.IsBottomBorder)
                {
                    StartVolume[4] -= borders[4];
                }
                if(this.borders.IsBackBorder)
                {
                    StartVolume[5] -= borders[5];
                }

                // The active volume starts equal to the start volume; only the active volume
                // shrinks later.
                StartVolume.CopyTo(ActiveVolume, 0);
            }

            #region IDisposable Member

            /// <summary>
            /// Releases the ring's spare lines. MorBrickPack shares this ring with the typed brick
            /// it wraps.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
            }

            /// <summary>
            /// Standard dispose pattern with no finalizer: managed resources are released only when
            /// isDisposing is true.
            /// </summary>
            protected virtual void Dispose(bool isDisposing)
            {
                if(isDisposing)
                {
                    if(twoBuf != null)
                    {
                        twoBuf.Dispose();
                    }
                }
            }

            #endregion


            // auxiliary volumes 2 
            public void MakeActiveVolume1()
            {
                // ActiveVolume1 is one step inside the current active volume. It is refreshed
                // before every sweep in GrayMaskAndPixelDiff mode.
                ActiveVolume.CopyTo(ActiveVolume1, 0);
                ContractBorders(1, ActiveVolume1);
            }

            public void MakeActiveVolume2()
            {
                // ActiveVolume2 is two steps inside the current active volume, as needed by
                // GrayMaskCompoundAndSum, where each iteration runs two sweeps.
                ActiveVolume.CopyTo(ActiveVolume2, 0);
                ContractBorders(2, ActiveVolume2);
            }


            /// <summary>
            /// Chooses the change tracking for later sweeps and points the state back at this
            /// brick. InitNextStep and LineUpdate reach the brick through that back-reference, so
            /// this must be called before the first sweep of a tracked run.
            /// </summary>
            public void SetLineUpdateStateFunction(LineUpdateState.UpdateFunction updateFunction)
            {
                UseLineUpdateState.updateFunction = updateFunction;
                UseLineUpdateState.Brick = this;
            }


            /// <summary>
            /// Asked by MorphBasicOperate and the hit-or-miss loop after a sweep to decide whether
            /// to continue.
            /// </summary>
            public bool WasUpdated
            {
                get
                {
                    return UseLineUpdateState.WasUpdated();
                }
            }


            /// <summary>
            /// Builds the ring over input1 with two spare lines and slices. Two is enough only for
            /// elements that reach at most one line or slice away, which holds for every element
            /// built here.
            /// </summary>
            unsafe protected virtual TwoBuf MakeTwoBuf()
            {
                return new TwoBuf(input1.datalines,
                                  input1.totsizes,
                                  input1.borders,
                                  input1.PixelType,
                                  2);
            }


            /// <summary>
            /// Returns the current width, height and depth of the active volume in a shared array
            /// that the next call overwrites.
            /// </summary>
            public int[] GetActSizes()
            {
                for(int i=0; i<numberOfSections; i++)
                {
                    actVolSz[i] = ActiveVolume[i + numberOfSections];
                }
 
                return actVolSz;
            }



            /// <summary>
            /// Passes straight through to the ring; callers add any x offset themselves.
            /// </summary>
            public unsafe void* GetReadLine(int slice, int line)
            {
                return twoBuf.GetReadLine(slice, line);
            }


            /// <summary>
            /// Passes straight through to the ring's write window.
            /// </summary>
            public unsafe void* GetWriteLine(int slice, int line)
            {
                return twoBuf.GetWriteLine(slice, line);
            }


        #region Iteration control

            /// <summary>
            /// Must run before every sweep. Moving the ring makes the last result the new input,
            /// the counter moves on, and the update state re-initialises with the active volume as
            /// it stands before this sweep's contraction.
            /// </summary>
            public void NextIteration()
            {
                twoBuf.MoveBufferIndices();
                iteration++;

                // Runs after the counter has advanced, because GrayMaskCompoundAndSum reads the
                // new iteration number.
                UseLineUpdateState.InitNextStep();
            }


            /// <summary>
            /// Returns the number of NextIteration calls since construction or the last
            /// ResetIteration.
            /// </summary>
            public int GetIteration()
            {
                return iteration;
            }


            /// <summary>
            /// Called between the two halves of Gradient so that the second half counts from zero
            /// again.
            /// </summary>
            public void ResetIteration()
            {
                iteration = 0;
            }

        #endregion

            public bool NotInVol(int slice, int line, int[] volume)
            {
                return slice < volume[2] || 
                    slice >= volume[2] + volume[5] ||
                    line < volume[1] || 
                    !(line < volume[1] + volume[4]);
            }

            // Update the state of a given line, WITHOUT overwriting the
            // output image. Supports stop criteria for processes that update
            // their product line by line
            // Base of all 
            public virtual void LineUpdate(int slice, 
                                              int line)
            {
                // The base brick has no per-line tracking; the typed and packed bricks override
                // this.
                MorError(999);
            }


            /// <summary>
            /// Overridden by bricks that can unpack; calling it on a brick that does not override
            /// it throws.
            /// </summary>
            public virtual void TwoBufUnpackToOutput()
            {
                MorError(102);
            }


            public virtual void SingleImageMove(string specifier)
            {
                MorError(770);
            }


            public virtual void MakePackedCountsAndMasksForLines(int[] actVol, 
                                                                 int[] resultWordIndex, 
                                                                 int[] resultCounts, 
                                                                 uint[] resultMasks)
            {
                MorError(999);
            }


            public virtual void UltimateErodeSingleImage(string operation,
                                                         int testmode,
                                                         bool compound,
                                                         bool useCount)
            {
                MorError(110);
            }


            public virtual void InitLevelImage()
            {
                MorError(133);
            }


            /// <summary>
            /// The base does nothing; typed bricks override it to pack their lines into bit words.
            /// </summary>
            public virtual void PackTwoBuf()
            {}


			/// <summary>
			/// Advances the ring once more so that the last written lines become the read window,
			/// then lets SingleImageMove take them with the TwoBufToOut specifier.
			/// </summary>
			public virtual void SingleImageFinal()
			{
				NextIteration();
				SingleImageMove("TwoBufToOut");
            }


            /// <summary>
            /// Shrinks the active volume by several steps at once, as one sweep would per step. The
            /// tile gray reconstruction uses it to account for skipped iterations.
            /// </summary>
            public void ContractActiveVolume(int steps)
            {
                ContractBorders(steps, ActiveVolume);
            }


            /// <summary>
            /// Runs at the end of every sweep.
            /// </summary>
            protected void Update()
            {
                UpdateBorders();
            }


            /// <summary>
            /// Shrinks the given volume by steps on every side that is not an image edge. A near
            /// side moves the origin and shortens the extent; a far side only shortens it. Example:
            /// x 0, width 108 and steps 1 give x 1, width 106 when both sides are valid, and x 1,
            /// width 107 when only the left side is valid.
            /// </summary>
            void ContractBorders(int steps,
                                 int[] volumeToBeModified)
            {
                if(!borders.IsFrontBorder) 
                {
                    volumeToBeModified[2] += steps;
                    volumeToBeModified[5] -= steps;
                }
                if(!borders.IsBackBorder) 
                {
                    volumeToBeModified[5] -= steps;
                }
                if(!borders.IsTopBorder) 
                {
                    volumeToBeModified[1] += steps;
                    volumeToBeModified[4] -= steps;
                }
                if(!borders.IsBottomBorder) 
                {
                    volumeToBeModified[4] -= steps;
                }
                if(!borders.IsLeftBorder)
                {
                    volumeToBeModified[0] += steps;
                    volumeToBeModified[3] -= steps;
                }
                if(!borders.IsRightBorder)
                {
                    volumeToBeModified[3] -= steps;
                }
            }


            /// <summary>
            /// Removes the one pixel per valid side that the sweep just left unwritten.
            /// </summary>
            protected void UpdateBorders()
            {
                ContractBorders(1, ActiveVolume);
            }


            /// <summary>
            /// Lets every program size its inner loop from the volumes before a sweep, since the
            /// active width changes from sweep to sweep.
            /// </summary>
            void SetLineLengths(MorProg[] programs)
            {
                foreach(MorProg prog in programs)
                {
                    prog.SetLineLength(StartVolume, ActiveVolume);
                }

                return;
            }


            /// <summary>
            /// One pass of a program set. It sizes the loops, moves the ring, runs every line, then
            /// contracts the active volume by one step. The contraction comes last so that both the
            /// programs and InitNextStep see the volume the sweep actually covers.
            /// </summary>
            public void MorphSweep(MorProg[] programs,
                                   int firstOrSecond)
            {
                // Loop lengths are set before NextIteration, but both read volumes that only
                // Update changes, so the relative order of these two calls does not matter.
                SetLineLengths(programs);

                NextIteration();

                // Depth 1 means a 2D run with three programs. Otherwise nine programs cover every
                // combination of front, middle or back slice with top, middle or bottom line.
                if(ActiveVolume[5] == 1)
                {
                    MorphSweep2d(programs);
                }
                else
                {
                    MorphSweep3d(programs);
                }

                // Shrinks the volume after the sweep for the next one.
                Update();
            }



            /// <summary>
            /// The programs here are indexed as OffsetList.Clip numbers its sides: 0 for interior
            /// lines, 1 for the top line and 2 for the bottom line.
            /// </summary>
            void MorphSweep2d(MorProg[] morprogs)
            {
                int top = ActiveVolume[1];
                int bottom = ActiveVolume[4];

                // At least two active lines are needed, so that the first and last lines are
                // distinct.
                MorAssert(bottom >= 2, 0);

                // The first active line is computed only at an image edge, with a program that has
                // no offsets into the line above.
                if(borders.IsTopBorder)
                {
                    morprogs[1].Compute(0, top);
                }
                for(int line = top+1; line < top + (bottom - 1); line++)
                {
                    morprogs[0].Compute(0, line);
                }
                // The last active line is treated like the first: it is computed only at an image
                // edge.
                if(borders.IsBottomBorder)
                {
                    morprogs[2].Compute(0, top + bottom - 1);
                }
            }

            /// <summary>
            /// Program slots follow OffsetList.Clip's side numbers: 0 inner, 1 top, 2 bottom, 3
            /// front, 4 front-top, 5 front-bottom, 6 back, 7 back-top, 8 back-bottom. Slices and
            /// lines are counted from 0 relative to the ring windows.
            /// </summary>
            public void MorphSweep3d(MorProg[] morprogs)
            {
                int heigt = ActiveVolume[4];
                int depth = ActiveVolume[5];

                // Both the height and the depth must be at least 2, so that first and last differ
                // in each direction.
                MorAssert(heigt >= 2, 0);
                MorAssert(depth >= 2, 0);

                // The first slice is computed only at a front image edge, using the front programs
                // 3 to 5.
                if(borders.IsFrontBorder)
                {
                    if(borders.IsTopBorder)
                    {
                        morprogs[4].Compute(0, 0);
                    }
                    for(int line = 1; line < heigt-1; line++)
                    {
                        morprogs[3].Compute(0, line);
                    }
                    if(borders.IsBottomBorder)
                    {
                        morprogs[5].Compute(0, heigt-1);
                    }
                }
                // Interior slices use the same three programs as the 2D sweep.
                for(int slice = 1; slice < depth-1; slice++)
                {
                    if(borders.IsTopBorder)
                    {
                        morprogs[1].Compute(slice, 0);
                    }
                    for(int line = 1; line < heigt-1; line++)
                    {
                        morprogs[0].Compute(slice, line);
                    }
                    if(borders.IsBottomBorder)
                    {
                        morprogs[2].Compute(slice, heigt-1);
                    }
                }
                // The last slice is computed only at a back image edge, using the back programs 6
                // to 8.
                if(borders.IsBackBorder)
                {
                    if(borders.IsTopBorder)
                    {
                        morprogs[7].Compute(depth-1, 0);
                    }
                    for(int line = 1; line < heigt-1; line++)
                    {
                        morprogs[6].Compute(depth-1, line);
                    }
                    if(borders.IsBottomBorder)
                    {
                        morprogs[8].Compute(depth-1, heigt-1);
                    }
                }
            }


            /// <summary>
            /// Per-sweep change tracking. InitNextStep prepares each sweep, every program's Compute
            /// calls the brick's LineUpdate once per written line to add to this state, and
            /// WasUpdated tells the loops whether to continue.
            /// </summary>
            public class LineUpdateState
            {
                /// <summary>
                /// None tracks nothing. The two packed modes compare bits. GrayMaskAndPixelDiff
                /// masks each line and compares pixels. GrayMaskCompoundAndSum compares total gray
                /// values across a sweep pair.
                /// </summary>
                public enum UpdateFunction
                {
                    None,
                    LevelImageAndDiff,
                    PackedPixelDiff,

                    GrayMaskAndPixelDiff,
                    GrayMaskCompoundAndSum
                }

                /// <summary>
                /// Set by SetLineUpdateStateFunction. It must be set before InitNextStep runs in
                /// any mode other than None.
                /// </summary>
                public MorBrick Brick;
                public UpdateFunction updateFunction;

                /// <summary>
                /// OR of the per-line difference flags or bits. It is non-zero once any tracked
                /// pixel changed during the current sweep.
                /// </summary>
                public uint DifferencesOred;

                /// <summary>
                /// Gray-value totals taken before and after the masked sweep of a compound pair.
                /// long keeps large regions from overflowing a 32-bit sum.
                /// </summary>
                public long SumBefore;
                public long SumAfter;

                /// <summary>
                /// True on the sweep that only sums, false on the sweep that masks and sums.
                /// </summary>
                public bool DoSumBefore = true;

                /// <summary>
                /// Packed-line comparison data filled by MakePackedCountsAndMasksForLines: the
                /// first word index, then per section (first partial word, full middle words, last
                /// partial word) a word count and a bit mask.
                /// </summary>
                public int[] PackedLineUpdateStart = new int[1];
                public int[] PackedLineUpdateCount = new int[3];
                public uint[] PackedLineUpdateMask = new uint[3];

                /// <summary>
                /// Runs once per sweep from NextIteration, after the ring has moved and before any
                /// line is computed.
                /// </summary>
                public void InitNextStep()
                {
                    switch(updateFunction)
                    {
                        case UpdateFunction.None:
                            /* Do not update */
                            break;

                        // Both packed modes use the same bit masks; they differ only in what the
                        // packed brick's LineUpdate does per line.
                        case UpdateFunction.LevelImageAndDiff:
                        case UpdateFunction.PackedPixelDiff:
                            DifferencesOred = 0;
                            // Clears the flag and works out which bits of each packed line lie
                            // inside the active volume, so that later comparisons ignore pad and
                            // unused bits.
                            Brick.MakePackedCountsAndMasksForLines(Brick.ActiveVolume, 
                                                                   PackedLineUpdateStart, 
                                                                   PackedLineUpdateCount, 
                                                                   PackedLineUpdateMask  );
                            break;

                        // Non-compound gray reconstruction compares each line after masking.
                        case UpdateFunction.GrayMaskAndPixelDiff:
                            // The byte brick passes ActiveVolume1 to its pixel comparison, so it
                            // is rebuilt from the current volume before each sweep.
                            Brick.MakeActiveVolume1();
                            DifferencesOred = 0;
                            break;

                        // Compound elements run two sweeps per iteration, and NextIteration
                        // numbers them 1, 2, 3, 4 and so on.
                        case UpdateFunction.GrayMaskCompoundAndSum:
                            // Example: sweep 1 is odd, so it sets DoSumBefore, rebuilds
                            // ActiveVolume2 and zeroes both sums. Sweep 2 is even, so it keeps
                            // SumBefore and adds to SumAfter, after which MorphBasicOperate calls
                            // WasUpdated.
                            int iteration = Brick.GetIteration();
                            DoSumBefore = ((iteration % 2) == 1);
                            if(DoSumBefore)
                            {
                                Brick.MakeActiveVolume2();
                                SumBefore = SumAfter = 0;
                            }
                            break;
                    }
                }


                /// <summary>
                /// None and any unlisted mode always report a change, so only the count ends those
                /// loops. The pixel-difference modes report whether any difference was recorded.
                /// The compound mode reports whether the two sums differ.
                /// </summary>
                public bool WasUpdated()
                {
                    switch(updateFunction)
                    {
                        default:
                            return true;

                        case UpdateFunction.None:
                            return true;

                        case UpdateFunction.LevelImageAndDiff:
                        case UpdateFunction.PackedPixelDiff:
                        case UpdateFunction.GrayMaskAndPixelDiff:
                            return DifferencesOred != 0;

                        case UpdateFunction.GrayMaskCompoundAndSum:
                            return SumAfter != SumBefore;
                    }
                }
            }


        }//  eoc MorBrick


        private partial class MorBrickFloat: MorBrick
        {
            /// <summary>
            /// Float brick; all setup happens in the base constructor.
            /// </summary>
            public MorBrickFloat(MorUnified2d3dData input,
                                 MorUnified2d3dData maskinp,
                                 MorUnified2d3dData output,
                                 MorUnified2d3dData temp)
                : base(input, maskinp, output, temp)
            {}


            /// <summary>
            /// Steps ActiveVolume[0] elements through an int pointer, whose four-byte stride equals
            /// that of float, so the result points at the first active pixel of the line.
            /// </summary>
            unsafe float* GetWriteLinePointer(int slice,
                                                  int line)
            {
                return (float*)((int*)GetWriteLine(slice, line) + ActiveVolume[0]);
            }


            unsafe float* GetReadLinePointer(int slice,
                                             int line)
            {
                return (float*)((int*)GetReadLine(slice, line) + ActiveVolume[0]);
            }


            // Update the state of a given line, WITHOUT overwriting the
            // output image. Supports stop criteria for processes that update
            // their product line by line
            // Base of all 
            public override void LineUpdate(int slice,
                                            int line)
            {
                // Uses the state shared with the programs. In the plain mask mode the line gets
                // GrayMaskLineMinimum and is then compared. In the compound mode, odd sweeps only
                // add up values, while even sweeps mask first and then add up.
                LineUpdateState state = UseLineUpdateState;

                if(state.updateFunction == LineUpdateState.UpdateFunction.GrayMaskAndPixelDiff)
                {
                    GrayMaskLineMinimum(slice, line, state.Brick.ActiveVolume);
                    // A float difference becomes a single flag bit, because DifferencesOred is an
                    // unsigned integer.
                    state.DifferencesOred |= (PixelDiffLine(slice, line, 
                                              state.Brick.ActiveVolume) != 0.0f) ? 1U : 0U;
                }
                else if(state.updateFunction == LineUpdateState.UpdateFunction.GrayMaskCompoundAndSum)
                {
                    if(state.DoSumBefore)
                    {
                        // The first argument of SumGrayValsOfLine is false on the summing sweep
                        // and true on the masking sweep.
                        state.SumBefore += SumGrayValsOfLine(false, slice, line, 
                                                             state.Brick.ActiveVolume);
                    }
                    else
                    {
                        // The mask is applied before summing, so SumAfter measures the masked
                        // line.
                        GrayMaskLineMinimum(slice, line, state.Brick.ActiveVolume);
                        state.SumAfter += SumGrayValsOfLine(true, slice, line, 
                                                            state.Brick.ActiveVolume);
                    }
                }
            }




            /// <summary>
            /// Packs every line of the start volume in place: packed words are written from the
            /// address of the line's first active pixel.
            /// </summary>
            override unsafe public void PackTwoBuf()
            {
                // Pack float values
                MorAssert(StartVolume[3] * 8 >= WSIZE, 345);

                // The assert above requires at least 4 pixels per line. Example: width 70 gives 2
                // full words and 6 remaining pixels.
                int wordspacked = StartVolume[3] / WSIZE;  // packed words (almost always 1)
                int restpacked = StartVolume[3] % WSIZE;
                for(int j = StartVolume[2]; j < StartVolume[2] + StartVolume[5]; j++)
                {
                    for(int i = StartVolume[1]; i < StartVolume[1] + StartVolume[4]; i++)
                    {
                        float* pFloat = GetReadLinePointer(j, i);

                        // write the to be processed byte image
                        //    into the last line of the TwoBuf, but at MPNT-adress in each line
                        uint* pPacked = (uint*)pFloat;

                        // The source and destination share the start of the line.
                        PackLine(pFloat, 
                                  pPacked, 
                                  wordspacked,
                                  restpacked);
                    }
                }
            }


            // Analysis of line to get additioinal lines
            void ParametersForUnpacking(int lineStart,
                                        int lineLength,
                                        out int prefixStartExponent,
                                        out int prefixLength,
                                        out int fullWordsPacked,
                                        out int postfixLength)
            {
                // Splits a run of lineLength pixels starting at pixel lineStart into a partial
                // first word, full words and a partial last word. Example: start 5, length 40 ends
                // at pixel 44, so it spans words 0 and 1 with bitStart 5 and bitEnd 12. That gives
                // prefixStartExponent 26, prefixLength 27, no full words and postfixLength 13.
                int wordStart = lineStart / WSIZE;
                int bitStart = lineStart % WSIZE;
                int wordEnd = (lineStart + lineLength - 1) / WSIZE;
                int bitEnd = (lineStart + lineLength - 1) % WSIZE;

                prefixStartExponent = 0;
                prefixLength = 0;
                postfixLength = 0;
                fullWordsPacked = 0;

                // Pixel 0 of a word sits in bit 31, so the first pixel of the run sits in bit 31 -
                // bitStart.
                prefixStartExponent = 31 - bitStart;

                int actWords = wordEnd - wordStart + 1;

                // A run that fits in one word has only a prefix. Example: start 5 and length 10
                // give prefixLength 10 and no postfix.
                if(actWords == 1)
                {
                    prefixLength = bitEnd - bitStart + 1;
                }
                else
                {
                    // The first word holds the pixels from bitStart up to the word's end, the last
                    // word holds bits 0 to bitEnd, and every word between them is full.
                    prefixLength = WSIZE - bitStart;
                    postfixLength = bitEnd + 1;
                    fullWordsPacked = actWords - 2;
                }
            }

        }//  eoc MorBrickFloat


        #region class MorBrickWord

        private partial class MorBrickWord: MorBrick
        {
            /// <summary>
            /// 16-bit brick; all setup happens in the base constructor.
            /// </summary>
            public MorBrickWord(MorUnified2d3dData input,
                                MorUnified2d3dData maskinp,
                                MorUnified2d3dData output,
                                MorUnified2d3dData temp)
                : base(input, maskinp, output, temp)
            {}


            /// <summary>
            /// Int16 pointer arithmetic steps two bytes per pixel to reach the first active pixel.
            /// </summary>
            private unsafe UInt16* GetWriteLinePointer(int slice, int line)
            {
                return (UInt16*)((Int16*)GetWriteLine(slice, line) + ActiveVolume[0]);
            }


            private unsafe UInt16* GetReadLinePointer(int slice, int line)
            {
                return (UInt16*)((Int16*)GetReadLine(slice, line) + ActiveVolume[0]);
            }


            // Update the state of a given line, WITHOUT overwriting the
            // output image. Supports stop criteria for processes that update
            // their product line by line
            // Base of all 
            public override void LineUpdate(int slice,
                                            int line)
            {
                // Same flow as the float brick, but the integer result of PixelDiffLine is OR-ed
                // in directly.
                LineUpdateState state = UseLineUpdateState;

                if(state.updateFunction == LineUpdateState.UpdateFunction.GrayMaskAndPixelDiff)
                {
                    GrayMaskLineMinimum(slice, line, state.Brick.ActiveVolume);
                    state.DifferencesOred |= PixelDiffLine(slice, line, 
                                              state.Brick.ActiveVolume);
                }
                else if(state.updateFunction == LineUpdateState.UpdateFunction.GrayMaskCompoundAndSum)
                {
                    if(state.DoSumBefore)
                    {
                        state.SumBefore += SumGrayValsOfLine(false, slice, line, 
                                                             state.Brick.ActiveVolume);
                    }
                    else
                    {
                        GrayMaskLineMinimum(slice, line, state.Brick.ActiveVolume);
                        state.SumAfter += SumGrayValsOfLine(true, slice, line, 
                                                            state.Brick.ActiveVolume);
                    }
                }
            }


            /// <summary>
            /// Same in-place packing as the float brick, run over 16-bit lines.
            /// </summary>
            override unsafe public void PackTwoBuf()
            {
                // pack UInt16 values
                MorAssert(StartVolume[3] * 8 >= WSIZE, 345);

                int wordspacked = StartVolume[3] / WSIZE;  // packed words (almost always 1)
                int restpacked = StartVolume[3] % WSIZE;
                for(int j = StartVolume[2]; j < StartVolume[2] + StartVolume[5]; j++)
                {
                    for(int i = StartVolume[1]; i < StartVolume[1] + StartVolume[4]; i++)
                    {                          
                        UInt16* pUInt16 = GetReadLinePointer(j, i);

                        // write the to be processed byte image
                        //    into the last line of the TwoBuf, but at MPNT-adress in each line
                        uint* pPacked = (uint*)pUInt16;

                        PackLine(pUInt16, 
                                  pPacked, 
                                  wordspacked,
                                  restpacked);
                    }
                }
            }


            // Analysis of line to get additional lines
            void ParametersForUnpacking(int lineStart,
                                        int lineLength,
                                        out int prefixStartExponent,
                                        out int prefixLength,
                                        out int fullWordsPacked,
                                        out int postfixLength)
            {
                // Identical word and bit split to MorBrickFloat.ParametersForUnpacking.
                int wordStart = lineStart / WSIZE;
                int bitStart = lineStart % WSIZE;
                int wordEnd = (lineStart + lineLength - 1) / WSIZE;
                int bitEnd = (lineStart + lineLength - 1) % WSIZE;

                prefixStartExponent = 0;
                prefixLength = 0;
                postfixLength = 0;
                fullWordsPacked = 0;

                prefixStartExponent = 31 - bitStart;

                int actWords = wordEnd - wordStart + 1;

                if(actWords == 1)
                {
                    prefixLength = bitEnd - bitStart + 1;
                }
                else
                {
                    prefixLength = WSIZE - bitStart;
                    postfixLength = bitEnd + 1;
                    fullWordsPacked = actWords - 2;
                }
            }

        }//  eoc MorBrickWord

        #endregion


        #region class MorProg

        /// <summary>
        /// Line program: a flat list of neighbour offsets (and, for packed programs, op codes) in
        /// three sections covering the first pixel or word, the repeated inner part and the last
        /// one. Compute turns the offsets into read pointers for one output line and runs the
        /// kernel.
        /// </summary>
        private class MorProg
        {
            /// <summary>
            /// Op codes for packed programs. The builders' tables index them by X + 1, giving the
            /// l, c or r form for X offsets -1, 0 and +1. The i forms appear where a neighbouring
            /// word exists; the 0 and 1 forms appear at the first or last word of a line. nul, hitc
            /// and hits are placed only by the hit-or-miss builders.
            /// </summary>
            protected enum opcod
            {
                aci,
                nci,
                oci,
                ali,
                nli,
                oli,
                ari,
                nri,
                ori,
                al0,
                nl0,
                ol0,
                ar0,
                nr0,
                or0,
                al1,
                nl1,
                ol1,
                ar1,
                nr1,
                or1,
                nul,
                tru,
                hitc,
                hits
            }

            /// <summary>
            /// pair is set by MakeBasicProg and twin by MakeHitOrMissProg. A packed program built
            /// for hit-or-miss keeps a null pair, and SetAuxValues tells the two kinds apart by
            /// twin.
            /// </summary>
            protected OffsetListPair pair;
            protected OffsetListTwin twin;
            protected MorBrick brick;
            /// <summary>
            /// True for the minimum kernel. CreateMorProgs passes the negation of maxOperator, so
            /// Erode produces minimum programs.
            /// </summary>
            protected bool opMin;
            /// <summary>
            /// True when the element has a separated list, which changes both the inner section and
            /// the kernel choice.
            /// </summary>
            protected bool opSep;
            /// <summary>
            /// Parallel to ptOffsets; filled only by packed programs.
            /// </summary>
            protected opcod[] opCodes;
            /// <summary>
            /// Offsets of all three sections stored one after another, starting at opCounts[0] and
            /// opCounts[0] + opCounts[1].
            /// </summary>
            protected Offset[] ptOffsets;

            /// <summary>
            /// For each section, loopCounts says how often its ops repeat along the line and
            /// opCounts how many ops it holds. Sections 0 and 2 run once; section 1 repeats once
            /// per inner pixel or word.
            /// </summary>
            protected int[] loopCounts = new int[3];
            protected int[] opCounts = new int[3];


            /// <summary>
            /// Total op count, which sizes the offset and pointer arrays.
            /// </summary>
            protected int ProgLength
            {
                get { return opCounts[0] + opCounts[1] + opCounts[2]; }
            }


            /// <summary>
            /// Builds the three sections of a gray program. The first and last sections use the
            /// full element minus offsets that would leave the image; the inner section uses the
            /// separated list when there is one. Example: a cross at a left image edge keeps four
            /// offsets in the left section and all five in the inner and right sections.
            /// </summary>
            public virtual void MakeBasicProg(OffsetListPair pair,
                                              bool opMin,
                                              MorBrick brick)
            {
                OffsetList lefts = new OffsetList();
                OffsetList inners = new OffsetList();
                OffsetList rights = new OffsetList();

                this.pair = pair;
                this.opMin = opMin;
                opSep = pair.IsSeparated;
                this.brick = brick;

                MorBorders borders = brick.borders;

                foreach(Offset p in pair.Unseparated)
                {
                    // The first pixel of a line has no left neighbour at an image edge. Where
                    // valid neighbour data lies to the left, the offset stays.
                    if(p.X != -1 || !borders.IsLeftBorder)
                    {
                        lefts.Add(p);
                    }
                }
                opCounts[0] = lefts.Count;
                loopCounts[0] = 1;

                // A square element has a separated list of three points in the middle column, so
                // its inner section needs three offsets instead of nine.
                OffsetList inner = pair.IsSeparated
                                       ? pair.Separated
                                       : pair.Unseparated;
                foreach(Offset p in inner)
                {
                    inners.Add(p);
                }
                opCounts[1] = inners.Count;

                // Mirror of the left case: offsets with X = +1 are dropped only at a right image
                // edge.
                foreach(Offset p in pair.Unseparated)
                {
                    if(p.X != 1 || !borders.IsRightBorder)
                    {
                        rights.Add(p);
                    }
                }
                opCounts[2] = rights.Count;
                loopCounts[2] = 1;

                // The sections are stored back to back: left at 0, inner at opCounts[0], right
                // after both.
                ptOffsets = new Offset[ProgLength];
                lefts.CopyTo(ptOffsets);
                inners.CopyTo(ptOffsets, opCounts[0]);
                rights.CopyTo(ptOffsets, opCounts[0] + opCounts[1]);
            }


            /// <summary>
            /// The inner section covers every active pixel except the first and last. Example:
            /// width 100 gives 98 inner pixels.
            /// </summary>
            public virtual void SetLineLength(int[] startVolume,
                                              int[] activeVolume)
            {
                int lineLength = activeVolume[3];
                // A width below 2 leaves no inner pixels.
                loopCounts[1] = (lineLength >= 2) ? lineLength - 2 : 0;
            }


            /// <summary>
            /// The base class cannot compute; the typed subclasses override this.
            /// </summary>
            public virtual void Compute(int slice, int line)
            {
                MorError(999);
            }
        }

        #endregion


        #region class MorProgFloat

        private partial class MorProgFloat : MorProg
        {
            /// <summary>
            /// outPointer is the write position of the current line, and inpPointers holds one read
            /// pointer per program offset. Compute refreshes both.
            /// </summary>
            unsafe float* outPointer;
            unsafe float*[] inpPointers;

            unsafe float*[] inplineptrs = new float*[9];


            /// <summary>
            /// The int pointer gives a four-byte stride to the first active pixel, the same as
            /// float.
            /// </summary>
            private unsafe float* GetReadLinePointer(int slice, int line)
            {
                return (float*)((int*)brick.GetReadLine(slice, line) + brick.ActiveVolume[0]);
            }


            private unsafe float* GetWriteLinePointer(int slice, int line)
            {
                return (float*)((int*)brick.GetWriteLine(slice, line) + brick.ActiveVolume[0]);
            }


            /// <summary>
            /// Computes one output line. The centre offset carries only line and slice because x
            /// enters through each pointer. The kernel is then picked by separated versus
            /// unseparated element and by minimum versus maximum, and finally the brick's
            /// LineUpdate sees the finished line.
            /// </summary>
            public override unsafe void Compute(int slice, int line)
            {
                // x is 0 here; the x offsets are applied per pointer.
                Offset opCenter = new Offset(0, line, slice);

                outPointer = GetWriteLinePointer(slice, line);

                InsertPointers(opCenter, opSep);

                if(!opSep && opMin)
                {
                    MorphGreyLinesOpMin();
                }
                else if(!opSep && !opMin)
                {
                    MorphGreyLinesOpMax();
                }
                else if(opSep && opMin)
                {
                    MorphGreyLinesSepMin();
                }
                else
                {
                    MorphGreyLinesSepMax();
                }

                // Must come after the kernel, because the update modes mask or compare the line
                // just written.
                brick.LineUpdate(slice, line);
            }
        }

        #endregion


        #region class MorProgWord

        private partial class MorProgWord : MorProg
        {
            /// <summary>
            /// 16-bit counterparts of the float program's pointers.
            /// </summary>
            unsafe UInt16* outPointer;
            unsafe UInt16*[] inpPointers;

            unsafe UInt16*[] inplineptrs = new UInt16*[9];


            private unsafe UInt16* GetReadLinePointer(int slice, int line)
            {
                return (UInt16*)((Int16*)brick.GetReadLine(slice, line) + brick.ActiveVolume[0]);
            }


            private unsafe UInt16* GetWriteLinePointer(int slice, int line)
            {
                return (UInt16*)((Int16*)brick.GetWriteLine(slice, line) + brick.ActiveVolume[0]);
            }


            /// <summary>
            /// Same dispatch as MorProgFloat.Compute, over 16-bit lines.
            /// </summary>
            public override unsafe void Compute(int slice, int line)
            {
                Offset opCenter = new Offset(0, line, slice);

                outPointer = GetWriteLinePointer(slice, line);

                InsertPointers(opCenter, opSep);

                if(!opSep && opMin)
                {
                    MorphGreyLinesOpMin();
                }
                else if(!opSep && !opMin)
                {
                    MorphGreyLinesOpMax();
                }
                else if(opSep && opMin)
                {
                    MorphGreyLinesSepMin();
                }
                else
                {
                    MorphGreyLinesSepMax();
                }

                brick.LineUpdate(slice, line);
            }
        }

        #endregion


        #region class MorProgByte

        private partial class MorProgByte : MorProg
        {
            /// <summary>
            /// Byte counterparts of the float program's pointers.
            /// </summary>
            unsafe byte* outPointer;
            unsafe byte*[] inpPointers;

            unsafe byte*[] inplineptrs = new byte*[9];


            private unsafe byte* GetReadLinePointer(int slice, int line)
            {
                return (byte*)brick.GetReadLine(slice, line) + brick.ActiveVolume[0];
            }


            private unsafe byte* GetWriteLinePointer(int slice, int line)
            {
                return (byte*)brick.GetWriteLine(slice, line) + brick.ActiveVolume[0];
            }


            /// <summary>
            /// Same dispatch as MorProgFloat.Compute, over 8-bit lines.
            /// </summary>
            public override unsafe void Compute(int slice, int line)
            {
                Offset opCenter = new Offset(0, line, slice);

                outPointer = GetWriteLinePointer(slice, line);

                InsertPointers(opCenter, opSep);

                if(!opSep && opMin)
                {
                    MorphGreyLinesOpMin();
                }
                else if(!opSep && !opMin)
                {
                    MorphGreyLinesOpMax();
                }
                else if(opSep && opMin)
                {
                    MorphGreyLinesSepMin();
                }
                else
                {
                    MorphGreyLinesSepMax();
                }

                brick.LineUpdate(slice, line);
            }


            /// <summary>
            /// Turns each offset into a read pointer into the ring. Slice and line come from the
            /// centre plus the offset; x comes from the first active pixel plus the offset's X plus
            /// a section shift. Example: active width 10 gives innerShift 1 and rightShift 9, so an
            /// X = -1 offset points at pixel -1 in the left section, pixel 0 for the first of 8
            /// inner steps, and pixel 8 in the right section.
            /// </summary>
            private unsafe void InsertPointers(Offset opCenter, bool opSep)
            {
                // Allocated once. The program length is fixed by MakeBasicProg, so later lines
                // reuse the array.
                if(inpPointers == null)
                {
                    inpPointers = new byte*[ProgLength];
                }

                int index = 0;
                // The inner section starts one pixel in, and the right section starts after all
                // inner pixels.
                int innerShift = loopCounts[0];
                int rightShift = innerShift + loopCounts[1];

                for(int section = 0; section < numberOfSections; section++)
                {
                    for(int k = 0; k < opCounts[section]; k++)
                    {
                        Offset offset = ptOffsets[index];
                        // Reads come from the read window; the output pointer uses the write
                        // window, so in- and output lines never share a slot within a sweep.
                        byte* pointer = GetReadLinePointer(opCenter.Z + offset.Z, opCenter.Y + offset.Y);
                        pointer += offset.X;

                        // Unseparated inner offsets are moved to the first inner pixel; separated
                        // inner offsets get no shift.
                        if(section == 1 && !opSep)
                        {
                            pointer += innerShift;
                        }
                        else if(section == 2)
                        {
                            pointer += rightShift;
                        }

                        inpPointers[index++] = pointer;
                    }
                }
            }
        }

        #endregion



        #region MorphBasicOperate: core procedure

        /// <summary>
        /// Repeats sweeps of one structure element and returns the number of iterations that ran. A
        /// count of zero or less means run until a sweep changes nothing. Compound elements run
        /// their second element's sweep inside each iteration. Example: Octagon with count 3 runs
        /// square, cross, square, cross, square, cross, six sweeps in all, and the active volume
        /// shrinks by six on every valid side.
        /// </summary>
        int MorphBasicOperate(MorBrick brick, bool maxOperator,
                            StructureElement structureElement, int count)
        {
            int iter;
            // A count of zero or less becomes int.MaxValue, so only convergence ends the loop.
            int maxIter = (count <= 0) ? int.MaxValue : count;

            // seqSecond supplies the programs for later iterations and for the compound second
            // step, so the first-iteration programs stay separate from them.
            StructureElementSequence seqFirst = new StructureElementSequence(structureElement, false);
            StructureElementSequence seqSecond = new StructureElementSequence(structureElement, false);

            MorProg[] morprogsFirst;
            MorProg[] morprogsFurther = null;
            MorProg[] morprogsSecond = null;

            // first = true selects the first element of the pair. Inside the programs maxOperator
            // becomes opMin = !maxOperator.
            morprogsFirst = seqFirst.CreateMorProgs(true, maxOperator, brick);

            // Only compound elements have a second element to sweep.
            if(seqFirst.IsCompound)
            {
                morprogsSecond = seqSecond.CreateMorProgs(false, maxOperator, brick);
            }


            // A program set for later iterations is needed only when more than one iteration can
            // run.
            if(maxIter > 1)
            {
                morprogsFurther = seqSecond.CreateMorProgs(true, maxOperator, brick);
            }

            for(iter = 0; iter < maxIter; iter++)
            {
                // The first iteration uses morprogsFirst and every later one morprogsFurther; both
                // are built from the same element.
                MorProg[] morprogs = (iter == 0) ? morprogsFirst : morprogsFurther;

                brick.MorphSweep(morprogs, 1);

                if(seqFirst.IsCompound)
                {
                    brick.MorphSweep(morprogsSecond, 2);
                }

                // Checked once per iteration, after the second sweep for compound elements. With
                // UpdateFunction.None the brick always reports a change, so exactly maxIter
                // iterations run.
                if(!brick.WasUpdated)
                {
                    converged = true;
                    return iter + 1;
                }
            }

            return maxIter;
        }

        #endregion


        /// <summary>
        /// Throws an ArgumentException that carries the numeric code, so statements after a
        /// MorError call are never reached.
        /// </summary>
        static void MorError(int code)
        {
            throw new ArgumentException("Morphology: MorError # " + code.ToString());
        }


        /// <summary>
        /// Throws the same kind of exception when the condition is false, with the code in the
        /// message.
        /// </summary>
        static void MorAssert(bool condition, int code)
        {
            if(!condition)
            {
                throw new ArgumentException("Morphology: MorAssert Failed # " + code.ToString());
            }
        }


        void CurrentlyNotAvailable(int yes)
        {
            int not = (0);

            if(not != 0)
            {
                if(yes != 0)
                {
                    throw new InvalidProgramException("Morphology functions are revised, currently not available");
                }
            }
        }

        #region funcs SingleImage

        /// <summary>
        /// Morphologic operations for single images
        /// </summary>
        /// <param name="morphop">Operation identifier</param>
        /// <param name="input">Input image data</param>
        /// <param name="maskinp">Additional mask image data ((Value.Empty for operations that do not need it))</param>
        /// <param name="output">Output image data</param>
        /// <param name="tileContext">Tile context of image</param>
        /// <param name="structureElement">Structure element to be used for operation</param>
        /// <param name="count">Iteration count. If 0 or less, morphologic process is looped until no
		/// further changes take place.</param>
		/// <param name="testmode">Used for internal work only despite for GrayReconstruction image operator.
		/// 
		/// It is a composition of 
		/// Value		Meaning
		/// 1			Calculates RASTER distance transform
		/// 2			Calculates FIFO distance transform
		/// 4			Calculates DOUBLEFIFO distance transform
		/// 
		/// </param>
		public unsafe void MorphBasicOperationSingleImage(string morphop,
														  Image2dData input,
														  Image2dData maskinp,
														  Image2dData output,
														  TileContext tileContext,
														  bool binary,
														  StructureElement structureElement,
														  int count,
														  int testmode)
        {
            CurrentlyNotAvailable(1); //only for image2d revision

            // Kept on the instance; UltimateErode also receives it as an argument.
            this.testmode = testmode;

            // These take the address of dataLines inside this method's own copy of each image
            // struct. The pointers, and the MorUnified2d3dData views built on them, are valid only
            // until this call returns.
            void*** inDatalines  = (void***)(&input.dataLines);
            // A mask equal to Image2dData.Empty means there is no mask: both its pointer and its
            // view become null.
            void*** mkDatalines =      (maskinp.Equals(Image2dData.Empty)) ? (void***)null 
                                    : (void***)(&maskinp.dataLines);
            void*** outDatalines = (void***)(&output.dataLines);

            // new: 2D-3D merging
            MorUnified2d3dData inmo1 = new MorUnified2d3dData(input, inDatalines, tileContext);

            MorUnified2d3dData inmo2 = 
                (maskinp.Equals(Image2dData.Empty)) ? null 
                                                    : new MorUnified2d3dData(maskinp, mkDatalines, tileContext);

            MorUnified2d3dData outmo1 = new MorUnified2d3dData(output, outDatalines, tileContext);

            // new 2D-3D merging
            MorUnified2d3dData temp = null;
            // Gradient saves the input here with SaveTwoBufToTemp. UltimateErode always gets a
            // float temp, whatever the input type.
            if(morphop == "Gradient" ||
               morphop == "UltimateErode")
            {
                PixelType pixType = (morphop == "UltimateErode") 
                                        ? PixelType.Gray32Float
                                        : inmo1.PixelType;

                // The temp image takes the total size of the input, pads included, and is locked
                // with BeginAccess so that its line table can be read.
                tempImage2d = new Image2d(inmo1.totsizes[0],
                                           inmo1.totsizes[1],
                                           pixType);

                tempImage2d.BeginAccess();

                // Address of a local variable, valid only inside this call, like the other
                // line-table pointers.
                void** tempDatalinesPtr = (void**)(void*)tempImage2d.Data.dataLines;

                temp = new MorUnified2d3dData(tempImage2d.Data,
                                               &tempDatalinesPtr,
                                               tileContext);

            }

            // Both 2D and 3D continue through the same dimension-free dispatcher.
            try
            {
            MorphBasicOperationAllDimsSingleImage(morphop,
                                                  inmo1,
                                                  inmo2,
                                                  outmo1,
                                                  temp,
                                                  binary,
                                                  structureElement,
                                                  count,
                                                  testmode);

            // Reports only when a caller has attached a ReturnState.
            if(ReturnState !=null)
            {
                ReturnState.SetState(0, 1);
            }

            }
            finally
            {
            // The temp image lives for this call only. The field is cleared so that a later call
            // without a temp does not find a disposed image.
            if(tempImage2d != null)
            {
                tempImage2d.EndAccess();
                tempImage2d.Dispose();
                tempImage2d = null;
            }
            
            }
        } // MorphBasicOperationSingleImage(Image2d)


		/// <summary>
		/// 3D counterpart. The views take their slice tables from the image data itself, so no
		/// addresses are taken here.
		/// </summary>
		public void MorphBasicOperationSingleImage(string morphop,
												   Image3dData input,
												   Image3dData maskinp,
												   Image3dData output,
												   BlockContext blockContext,
												   bool binary,
												   StructureElement structureElement,
												   int count,
												   int testmode)
        {
            CurrentlyNotAvailable(1); //only for image2d revision

            this.testmode = testmode;

            // new: 2D-3D merging
            MorUnified2d3dData inmo1 = new MorUnified2d3dData(input, blockContext);

            MorUnified2d3dData inmo2 = (maskinp.Equals(Image3dData.Empty)) ? null
                                                                            : new MorUnified2d3dData(maskinp, blockContext);

            MorUnified2d3dData outmo1 = new MorUnified2d3dData(output, blockContext);

            MorUnified2d3dData temp = null;
            // Same temp rule as in 2D: float pixels for UltimateErode, the input type for
            // Gradient.
            if(morphop == "Gradient" ||
               morphop == "UltimateErode")
            {
                PixelType pixType = (morphop == "UltimateErode")
                                        ? PixelType.Gray32Float
                                        : inmo1.PixelType;

                tempImage3d = new Image3d(
                                       inmo1.totsizes[0],
                                       inmo1.totsizes[1],
                                       inmo1.totsizes[2],
                                       pixType,
                                       new Image3dBorder(0),
                                       null);

                // The temp view is built while the new image is locked, reading its Data.
                using(new ImageDataLock(tempImage3d))
                {
                    temp = new MorUnified2d3dData(tempImage3d.Data,
                                                    blockContext);
                }

            }

            MorphBasicOperationAllDimsSingleImage(morphop,
                                                  inmo1,
                                                  inmo2,
                                                  outmo1,
                                                  temp,
                                                  binary,
                                                  structureElement,
                                                  count,
                                                  testmode);

            if(ReturnState != null)
            {
                ReturnState.SetState(0, 1);
            }

            if(tempImage3d != null)
            {
                tempImage3d.Dispose();
                tempImage3d = null;
            }

        }

        #endregion


        /// <summary>
        /// Shared by the 2D and 3D single-image entry points. It builds the typed brick, wraps it
        /// in a packed brick where the operation works on bits, then runs that operation's sweeps
        /// and final moves.
        /// </summary>
        void MorphBasicOperationAllDimsSingleImage(string morphop,
            MorUnified2d3dData input,
            MorUnified2d3dData maskinp,
            MorUnified2d3dData output,
            MorUnified2d3dData temp,
            bool binary,
            StructureElement structureElement,
            int count,
            int testmode)
        {
            MorBrick ptrMultipleBrick = null;

            // The brick class follows the input's pixel type; the mask and temp views only ride
            // along.
            MorBrick brick = MakeTypedBrick(input,
                                            maskinp,
                                            output,
                                            temp);

            try
            {

                // Starts as the typed brick. Binary basic operations, and UltimateErode always,
                // replace it with a MorBrickPack, which shares the typed brick's ring and volume
                // arrays.
                ptrMultipleBrick = brick;

                switch(morphop)
                {
                    case "Erode":
                    case "Dilate":
                    case "Open":
                    case "Close":
                        if(binary)
                        {
                            ptrMultipleBrick = new MorBrickPack(brick);
                        }
                        break;

                    case "UltimateErode":
                        {
                            // Runs before packing, while the buffer still holds gray values,
                            // because the MorBrickPack constructor packs the lines.
                            brick.InitLevelImage();

                            ptrMultipleBrick = new MorBrickPack(brick);
                        }
                        break;
                }


                switch(morphop)
                {
                    // Each basic case runs its sweeps in the ring and ends with SingleImageFinal,
                    // which advances the ring once more so the last result can be read and moved
                    // to the output.
                    case "Erode":
                        MorphBasicOperate(ptrMultipleBrick, false, structureElement, count);
                        ptrMultipleBrick.SingleImageFinal();
                        break;

                    case "Dilate":
                        MorphBasicOperate(ptrMultipleBrick, true, structureElement, count);
                        ptrMultipleBrick.SingleImageFinal();
                        break;

                    // Opening is count erosions followed by count dilations in the same ring;
                    // closing reverses the order.
                    case "Open":
                        MorphBasicOperate(ptrMultipleBrick, false, structureElement, count);
                        MorphBasicOperate(ptrMultipleBrick, true, structureElement, count);
                        ptrMultipleBrick.SingleImageFinal();
                        break;

                    case "Close":
                        MorphBasicOperate(ptrMultipleBrick, true, structureElement, count);
                        MorphBasicOperate(ptrMultipleBrick, false, structureElement, count);
                        ptrMultipleBrick.SingleImageFinal();
                        break;


                    // The input is moved out first with TwoBufToOut, then opened. The
                    // NextIteration before the final move makes the opened result the read window
                    // that OutMinusTwoBufToOut takes from.
                    case "TopHatWhite":
                        ptrMultipleBrick.SingleImageMove("TwoBufToOut");
                        MorphBasicOperate(ptrMultipleBrick, false, structureElement, count);
                        MorphBasicOperate(ptrMultipleBrick, true, structureElement, count);
                        ptrMultipleBrick.NextIteration();
                        ptrMultipleBrick.SingleImageMove("OutMinusTwoBufToOut");
                        break;

                    // Same pattern with closing and the TwoBufMinusOutToOut move.
                    case "TopHatBlack":
                        ptrMultipleBrick.SingleImageMove("TwoBufToOut");
                        MorphBasicOperate(ptrMultipleBrick, true, structureElement, count);
                        MorphBasicOperate(ptrMultipleBrick, false, structureElement, count);
                        ptrMultipleBrick.NextIteration();
                        ptrMultipleBrick.SingleImageMove("TwoBufMinusOutToOut");
                        break;

                    // The input is saved to temp, dilated and finalised to the output. The counter
                    // is then reset, the input is restored from temp and eroded, and
                    // OutMinusTwoBufToOut combines the output with the eroded result after one
                    // more ring advance.
                    case "Gradient":
                        ptrMultipleBrick.SingleImageMove("SaveTwoBufToTemp");
                        MorphBasicOperate(ptrMultipleBrick, true, structureElement, count);
                        ptrMultipleBrick.SingleImageFinal();
                        ptrMultipleBrick.ResetIteration();
                        ptrMultipleBrick.SingleImageMove("GetTwoBufFromTemp");
                        MorphBasicOperate(ptrMultipleBrick, false, structureElement, count);
                        ptrMultipleBrick.NextIteration();
                        ptrMultipleBrick.SingleImageMove("OutMinusTwoBufToOut");
                        break;

                    // Erosion tracks levels and differences per line. FindMaxima then
                    // post-processes the packed result, given whether the element is compound and
                    // whether a positive count limited the erosion.
                    case "UltimateErode":
                        ptrMultipleBrick.SetLineUpdateStateFunction(
                            MorBrick.LineUpdateState.UpdateFunction.LevelImageAndDiff);
                        MorphBasicOperate(ptrMultipleBrick, false, structureElement, count);

                        ptrMultipleBrick.UltimateErodeSingleImage("FindMaxima",
                            testmode,
                            IsCompoundStructureElement(structureElement),
                            (count > 0));

                        break;


                    // Gray reconstruction dilates under the mask. The octagon needs the sum-based
                    // test because only the second sweep of each pair applies the mask.
                    case "GrayReconstruction":
                        if(IsCompoundStructureElement(structureElement))
                        {
                            ptrMultipleBrick.SetLineUpdateStateFunction(
                                MorBrick.LineUpdateState.UpdateFunction.GrayMaskCompoundAndSum);
                        }
                        else
                        {
                            ptrMultipleBrick.SetLineUpdateStateFunction(
                                MorBrick.LineUpdateState.UpdateFunction.GrayMaskAndPixelDiff);
                        }
                        MorphBasicOperate(ptrMultipleBrick, true, structureElement, count);
                        ptrMultipleBrick.SingleImageFinal();
                        break;

                    // Unknown operation names throw through MorError.
                    default:
                        MorError(106);
                        break;
                }
            }
            finally
            {
                // Both bricks are disposed whichever case ran or threw.
                if(ptrMultipleBrick != null)
                {
                    ptrMultipleBrick.Dispose();
                }
                if(brick != null)
                {
                    brick.Dispose();
                }
            }
            return;
        } // MorphBasicOperationAllDimsSingleImage

        #region funcs TileLeap

        /// <summary>
        /// 2D tile entry. Wraps up to two inputs and two outputs the same way as the single-image
        /// path, runs the tile dispatcher, then reports convergence for this tile.
        /// </summary>
        public unsafe void MorphBasicOperationTileLeap(string morphop,
                                                       Image2dData input1,
                                                       Image2dData input2,
                                                       Image2dData output1,
                                                       Image2dData output2,
                                                       TileContext tileContext,
                                                       bool binary,
                                                       StructureElement structureElement,
                                                       int count,
                                                       int testmode)
        {
            CurrentlyNotAvailable(0);

            this.testmode = testmode;

            // As in the single-image entry, these addresses live in this method's copies of the
            // structs and are valid only during the call.
            void*** in1Datalines  = (void***)(&input1.dataLines);
            void*** in2Datalines  = (input2.Equals(Image2dData.Empty)) ? (void***)null
                                    : (void***)(&input2.dataLines);
            void*** out1Datalines = (void***)(&output1.dataLines);
            void*** out2Datalines = (output2.Equals(Image2dData.Empty)) ? (void***)null
                                    : (void***)(&output2.dataLines);

            MorUnified2d3dData inmo1 = new MorUnified2d3dData(input1, in1Datalines, tileContext);

            MorUnified2d3dData inmo2 =
                (input2.Equals(Image2dData.Empty)) ? null
                                                   : new MorUnified2d3dData(input2, in2Datalines, tileContext);

            MorUnified2d3dData outmo1 = new MorUnified2d3dData(output1, out1Datalines, tileContext);

            MorUnified2d3dData outmo2 =
                (output2.Equals(Image2dData.Empty)) ? null
                                                    : new MorUnified2d3dData(output2, out2Datalines, tileContext);

            MorphBasicOperationAllDimsTileLeap(morphop,
                                               inmo1,
                                               inmo2,
                                               outmo1,
                                               outmo2,
                                               binary,
                                               structureElement,
                                               count);

            // converged is set by MorphBasicOperate; the tile context identifies which tile
            // converged.
            if(converged)
            {
                ReturnState.CollectConvergence(tileContext, 1);
            }
        }


        public void MorphBasicOperationTileLeap(string morphop,
                                                Image3dData input1,
                                                Image3dData input2,
                                                Image3dData output1,
                                                Image3dData output2,
                                                BlockContext blockContext,
                                                bool binary,
                                                StructureElement structureElement,
                                                int count,
                                                int testmode)
        {
            CurrentlyNotAvailable(0);

            this.testmode = testmode;

            MorUnified2d3dData inmo1 = new MorUnified2d3dData(input1, blockContext);

            MorUnified2d3dData inmo2 = (input2.Equals(Image3dData.Empty)) ? null
                                                                           : new MorUnified2d3dData(input2, blockContext);

            MorUnified2d3dData outmo1 = new MorUnified2d3dData(output1, blockContext);

            MorUnified2d3dData outmo2 = (output2.Equals(Image3dData.Empty)) ? null
                                                                             : new MorUnified2d3dData(output2, blockContext);

            MorphBasicOperationAllDimsTileLeap(morphop,
                                               inmo1,
                                               inmo2,
                                               outmo1,
                                               outmo2,
                                               binary,
                                               structureElement,
                                               count);

            if(converged)
            {
                ReturnState.CollectConvergence(blockContext, 1);
            }
        }


        /// <summary>
        /// Tile counterpart of the single-image dispatcher. The top-hat, gradient and
        /// ultimate-erosion cases here run only their sweep sequence and SingleImageFinal, without
        /// the extra moves of the single-image version.
        /// </summary>
        void MorphBasicOperationAllDimsTileLeap(string morphop,
            MorUnified2d3dData input1,
            MorUnified2d3dData input2,
            MorUnified2d3dData output1,
            MorUnified2d3dData output2,
            bool binary,
            StructureElement structureElement,
            int count)
        {
            MorBrick ptrMultipleBrick = null;

            converged = false;

            MorBrick brick = MakeTypedBrick(input1,
                                            input2,
                                            output1,
                                            output2);

            try
            {
                ptrMultipleBrick = brick;

                switch(morphop)
                {
                    case "Erode":
                    case "Dilate":
                    case "Open":
                    case "Close":
                        if(binary)
                        {
                            ptrMultipleBrick = new MorBrickPack(brick);
                        }
                        break;

                    case "UltimateErode":
                        ptrMultipleBrick = new MorBrickPack(brick);
                        break;
                }


                switch(morphop)
                {
                    case "Erode":
                        MorphBasicOperate(ptrMultipleBrick, false, structureElement, count);
                        ptrMultipleBrick.SingleImageFinal();
                        break;

                    case "Dilate":
                        MorphBasicOperate(ptrMultipleBrick, true, structureElement, count);
                        ptrMultipleBrick.SingleImageFinal();
                        break;

                    case "Open":
                        MorphBasicOperate(ptrMultipleBrick, false, structureElement, count);
                        MorphBasicOperate(ptrMultipleBrick, true, structureElement, count);
                        ptrMultipleBrick.SingleImageFinal();
                        break;

                    case "Close":
                        MorphBasicOperate(ptrMultipleBrick, true, structureElement, count);
                        MorphBasicOperate(ptrMultipleBrick, false, structureElement, count);
                        ptrMultipleBrick.SingleImageFinal();
                        break;

                    // Only the opening is computed here.
                    case "TopHatWhite":
                        MorphBasicOperate(ptrMultipleBrick, false, structureElement, count);
                        MorphBasicOperate(ptrMultipleBrick, true, structureElement, count);
                        ptrMultipleBrick.SingleImageFinal();
                        break;

                    case "TopHatBlack":
                        MorphBasicOperate(ptrMultipleBrick, true, structureElement, count);
                        MorphBasicOperate(ptrMultipleBrick, false, structureElement, count);
                        ptrMultipleBrick.SingleImageFinal();
                        break;

                    case "Gradient":
                        MorphBasicOperate(ptrMultipleBrick, true, structureElement, count);
                        ptrMultipleBrick.SingleImageFinal();
                        break;

                    case "UltimateErode":
                        MorphBasicOperate(ptrMultipleBrick, false, structureElement, count);
                        ptrMultipleBrick.SingleImageFinal();
                        break;

                    case "GrayReconstruction":
                        if(IsCompoundStructureElement(structureElement))
                        {
                            ptrMultipleBrick.SetLineUpdateStateFunction(
                                MorBrick.LineUpdateState.UpdateFunction.GrayMaskCompoundAndSum);
                        }
                        else
                        {
                            ptrMultipleBrick.SetLineUpdateStateFunction(
                                MorBrick.LineUpdateState.UpdateFunction.GrayMaskAndPixelDiff);
                        }
                        // A run that converges early still contracts the active volume by one step
                        // per skipped iteration, so the region left matches what the full count
                        // would leave. Example: count 5 converging after 3 contracts by 2 more.
                        // With count zero or less the returned number always exceeds count and
                        // nothing extra happens.
                        int iterations = MorphBasicOperate(ptrMultipleBrick, true, structureElement, count);
                        if(iterations < count)
                        {
                            ptrMultipleBrick.ContractActiveVolume(count - iterations);
                        }
                        ptrMultipleBrick.SingleImageFinal();
                        break;

                    default:
                        MorError(106);
                        break;
                }
            }
            finally
            {
                if(ptrMultipleBrick != null)
                {
                    ptrMultipleBrick.Dispose();
                }
                if(brick != null)
                {
                    brick.Dispose();
                }
            }
        } // MorphBasicOperationAllDimsTileLeap

        #endregion

        #region funcs HitOrMiss

        /// <summary>
        /// 2D hit-or-miss entry: wraps the line tables like the other entry points and runs the
        /// operator on the whole image.
        /// </summary>
        public unsafe void MorphHitOrMissOperationSingleImage(Image2dData input,
                                                              Image2dData output,
                                                              TileContext tileContext,
                                                              string hitOrMissOperator,
                                                              int count,
                                                              int pass)
        {
            CurrentlyNotAvailable(1);

            void*** inDatalines  = (void***)(&input.dataLines);
            void*** outDatalines = (void***)(&output.dataLines);

            MorUnified2d3dData inmo = new MorUnified2d3dData(input, inDatalines, tileContext);
            MorUnified2d3dData outmo = new MorUnified2d3dData(output, outDatalines, tileContext);

            MorphHitOrMissOperationAllDimsSingleImage(inmo, outmo, hitOrMissOperator, count, pass);
        }


        public void MorphHitOrMissOperationSingleImage(Image3dData input,
                                                       Image3dData output,
                                                       BlockContext blockContext,
                                                       string hitOrMissOperator,
                                                       int count,
                                                       int pass)
        {
            CurrentlyNotAvailable(1);

            MorUnified2d3dData inmo = new MorUnified2d3dData(input, blockContext);
            MorUnified2d3dData outmo = new MorUnified2d3dData(output, blockContext);

            MorphHitOrMissOperationAllDimsSingleImage(inmo, outmo, hitOrMissOperator, count, pass);
        }


        /// <summary>
        /// Hit-or-miss process on a single image.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        /// <param name="hitOrMissOperator"></param>
        /// <param name="count">Maximum number of iterations. Zero or negative value if there is no restriction on this.</param>
        /// <param name="pass_notused">Not used; both passes are computed.</param>
        void MorphHitOrMissOperationAllDimsSingleImage(MorUnified2d3dData input,
                                                       MorUnified2d3dData output,
                                                       string hitOrMissOperator,
                                                       int count,
                                                       int pass_notused)
        {
            // A count of zero or less repeats every pass until a full round of program sets
            // changes nothing.
            bool untilConvergence = (count <= 0);

            // Hit-or-miss always works on bits, so the typed brick is packed at once.
            MorBrick brick = MakeTypedBrick(input, null, output, null);
            MorBrickPack packedBrick = new MorBrickPack(brick);

            try
            {
                // pass_notused is ignored; the sequences are always built for pass 0, which fills
                // both passes.
                StructureSequencesHitOrMiss sequences = new StructureSequencesHitOrMiss(packedBrick,
                                                                                        hitOrMissOperator,
                                                                                        0);

                // Each sweep now records whether any active bit of any line changed.
                packedBrick.SetLineUpdateStateFunction(
                    MorBrick.LineUpdateState.UpdateFunction.PackedPixelDiff);

                List<MorProgPack[]> passSequence = null;

                // Pass 1 runs the preamble and the first sequence; pass 2 runs the second
                // sequence.
                for(int pass = 1; pass <= 2; pass++)
                {
                    switch(pass)
                    {
                        case 1:
                            // Each preamble program set runs once. Only the SKIZ operators fill
                            // the preamble; for others it stays empty.
                            foreach(MorProgPack[] progs in sequences.Preamble)
                            {
                                packedBrick.MorphSweep(progs, 0);
                            }
                            passSequence = sequences.PassFirst;
                            break;

                        case 2:
                            passSequence = sequences.PassSecond;
                            break;
                    }

                    // An empty sequence, such as the second pass of an operator that has none,
                    // skips the pass.
                    if(passSequence.Count > 0 && untilConvergence)
                    {
                        bool updated;
                        do
                        {
                            updated = false;
                            foreach(MorProgPack[] progs in passSequence)
                            {
                                packedBrick.MorphSweep(progs, 0);
                                // WasUpdated covers only the latest sweep, because each sweep's
                                // InitNextStep clears the flag. OR-ing over the round keeps the
                                // loop going while any orientation still changes pixels.
                                updated |= packedBrick.WasUpdated;
                            }
                        }
                        while(updated);
                    }
                    else if(passSequence.Count > 0)
                    {
                        // With a positive count the whole round of program sets runs count times,
                        // without checking for change.
                        for(int iter = 0; iter < count; iter++)
                        {
                            foreach(MorProgPack[] progs in passSequence)
                            {
                                packedBrick.MorphSweep(progs, 0);
                            }
                        }
                    }
                }

                // Lets the typed brick unpack the final bits into the output.
                packedBrick.SingleImageFinal();
            }
            finally
            {
                if(packedBrick != null)
                {
                    packedBrick.Dispose();
                }
                if(brick != null)
                {
                    brick.Dispose();
                }
            }
        }


        public unsafe void MorphHitOrMissOperationTiledImage(Image2dData input,
                                                             Image2dData output,
                                                             TileContext tileContext,
                                                             string hitOrMissOperator,
                                                             int count,
                                                             int pass)
        {
            CurrentlyNotAvailable(0);

            void*** inDatalines  = (void***)(&input.dataLines);
            void*** outDatalines = (void***)(&output.dataLines);

            MorUnified2d3dData inmo = new MorUnified2d3dData(input, inDatalines, tileContext);
            MorUnified2d3dData outmo = new MorUnified2d3dData(output, outDatalines, tileContext);

            MorphHitOrMissOperationAllDimsTiledImage(inmo, outmo, hitOrMissOperator, count, pass);
        }


        public void MorphHitOrMissOperationTiledImage(Image3dData input,
                                                      Image3dData output,
                                                      BlockContext blockContext,
                                                      string hitOrMissOperator,
                                                      int count,
                                                      int pass)
        {
            CurrentlyNotAvailable(0);

            MorUnified2d3dData inmo = new MorUnified2d3dData(input, blockContext);
            MorUnified2d3dData outmo = new MorUnified2d3dData(output, blockContext);

            MorphHitOrMissOperationAllDimsTiledImage(inmo, outmo, hitOrMissOperator, count, pass);
        }


        void MorphHitOrMissOperationAllDimsTiledImage(MorUnified2d3dData input,
                                                      MorUnified2d3dData output,
                                                      string hitOrMissOperator,
                                                      int count,
                                                      int pass_notused)
        {
            throw new NotImplementedException("HitOrMiss Tiled Image");
        }

        #endregion

        #region bool IsSingleImage()


        /// <summary>
        /// Returns true if there is no tile context or it has at most one tile in x- and y-dimension.
        /// </summary>
        /// <param name="tileContext"></param>
        /// <returns></returns>
        public static bool IsSingleImage(TileContext tileContext)
        {
            // A missing context means one whole image.
            if(tileContext == null)
            {
                return true;
            }

            // Single only when there is at most one tile in each direction; a 1×3 tiling is not
            // single.
            return (tileContext.CountX <= 1 && tileContext.CountY <= 1);
        }

        /// <summary>
        /// Not supported for block contexts; raises a morphology error.
        /// </summary>
        /// <param name="blockContext"></param>
        /// <returns></returns>
        public static bool IsSingleImage(BlockContext blockContext)
        {
            MorError(987);

            return false;
        }


        /// <summary>
        /// Returns true if the structure element corresponds to a compound operation.
        /// </summary>
        /// <param name="structureElement"></param>
        /// <returns></returns>
        private bool IsCompoundStructureElement(StructureElement structureElement)
        {
            // Only Octagon pairs two elements, matching StructureElementSequence, where only
            // Octagon fills the second slot.
            return (structureElement == StructureElement.Octagon);
        }

        #endregion


        /// <summary>
        /// Chooses the brick class by the input's pixel type.
        /// </summary>
        MorBrick MakeTypedBrick(MorUnified2d3dData input,
                                MorUnified2d3dData maskinp,
                                MorUnified2d3dData output,
                                MorUnified2d3dData temp)
        {
            MorBrick brick;

            // Gray16 and Gray32Float get their own bricks; Gray8 and any other type fall through
            // to the byte brick.
            switch(input.PixelType)
            {
                case PixelType.Gray16:
                    brick = new MorBrickWord(input, maskinp, output, temp);
                    break;

                case PixelType.Gray32Float:
                    brick = new MorBrickFloat(input, maskinp, output, temp);
                    break;

                case PixelType.Gray8:
                default:
                    brick = new MorBrickByte(input, maskinp, output, temp);
                    break;
            }

            return brick;
        }

        #region test functions

        /// <summary>
        /// Horizontal element: the centre, its left neighbour and its right neighbour.
        /// </summary>
        public void GrayReconstructionHorizontalTest(Image2dData input,
                                                     Image2dData maskinp,
                                                     Image2dData output,
                                                     int count)
        {
            int[] xOffsets = { 0, -1, 1 };
            int[] yOffsets = { 0, 0, 0 };

            GrayReconstructionTest(xOffsets, yOffsets, input, maskinp, output, count);
        }


        /// <summary>
        /// Cross element: the centre and its four direct neighbours.
        /// </summary>
        public void GrayReconstructionCrossTest(Image2dData input,
                                                Image2dData maskinp,
                                                Image2dData output,
                                                int count)
        {
            int[] xOffsets = { 0, -1, 1, 0, 0 };
            int[] yOffsets = { 0, 0, 0, -1, 1 };

            GrayReconstructionTest(xOffsets, yOffsets, input, maskinp, output, count);
        }


        public void GrayReconstructionOctagonTest(Image2dData input,
                                                  Image2dData maskinp,
                                                  Image2dData output,
                                                  int count)
        {
            // The 21 offsets form a 5×5 square without its four corners: 3, 5, 5, 5 and 3 points
            // in rows y -2 to 2.
            int[] xOffsets = { -1, 0, 1, -2, -1, 0, 1, 2, -2, -1, 0, 1, 2, -2, -1, 0, 1, 2, -1, 0, 1 };
            int[] yOffsets = { -2, -2, -2, -1, -1, -1, -1, -1, 0, 0, 0, 0, 0, 1, 1, 1, 1, 1, 2, 2, 2 };

            GrayReconstructionTest(xOffsets, yOffsets, input, maskinp, output, count);
        }


        public void GrayDilateOctagonTest(Image2dData input,
                                          Image2dData output,
                                          int count)
        {
            int[] xOffsets = { -1, 0, 1, -2, -1, 0, 1, 2, -2, -1, 0, 1, 2, -2, -1, 0, 1, 2, -1, 0, 1 };
            int[] yOffsets = { -2, -2, -2, -1, -1, -1, -1, -1, 0, 0, 0, 0, 0, 1, 1, 1, 1, 1, 2, 2, 2 };

            GrayDilateTest(xOffsets, yOffsets, input, output, count);
        }

        #endregion

        #region class StructureElementSequence

        /// <summary>
        /// Turns a StructureElement into one or two OffsetListPair entries and compiles MorProg
        /// sets from them. Each pair holds an unseparated list for the line ends and, for squares,
        /// a separated list for the inner section.
        /// </summary>
        class StructureElementSequence
        {
            bool isThreeDimensional;
            public bool IsThreeDimensional
            {
                get { return isThreeDimensional; }
            }


            /// <summary>
            /// Slot 0 holds the first element. Slot 1 holds the second element of a compound and
            /// stays null otherwise.
            /// </summary>
            OffsetListPair[] compoundSequence = new OffsetListPair[2]; // [AI], [AID]

            /// <summary>
            /// True only when a second element exists, which in this constructor happens only for
            /// Octagon.
            /// </summary>
            public bool IsCompound
            {
                get { return compoundSequence[1] != null; }
            }


            /// <summary>
            /// corner = true would leave out the centre (and, for the square, the edge midpoints).
            /// Every construction here passes false.
            /// </summary>
            public StructureElementSequence(StructureElement structure, bool corner)
            {
                compoundSequence[0] = compoundSequence[1] = null;

                switch(structure)
                {
                    case StructureElement.Horizontal:
                        compoundSequence[0] = new OffsetListPair(
                        StructureElementsBasic.Se2dHorizontal(corner), null);
                        break;

                    case StructureElement.Vertical:
                        compoundSequence[0] = new OffsetListPair(
                        StructureElementsBasic.Se2dVertical(corner), null);
                        break;

                    case StructureElement.Cross:
                        compoundSequence[0] = new OffsetListPair(
                        StructureElementsBasic.Se2dCross(corner), null);
                        break;

                    case StructureElement.Diagonal45:
                        compoundSequence[0] = new OffsetListPair(
                        StructureElementsBasic.Se2dDiagonal45(corner), null);
                        break;
                    case StructureElement.Diagonal135:
                        compoundSequence[0] = new OffsetListPair(
                        StructureElementsBasic.Se2dDiagonal135(corner), null);
                        break;

                    // The unseparated list is the whole 3×3 block; the separated list is just the
                    // middle column, (0,-1), (0,1) and the centre.
                    case StructureElement.Square:
                        compoundSequence[0] = new OffsetListPair(
                        StructureElementsBasic.Se2dUnseparatedSquare(corner),
                        StructureElementsBasic.Se2dSeparatedSquare(corner));
                        break;

                    // An octagon is a square sweep followed by a cross sweep.
                    case StructureElement.Octagon:
                        compoundSequence[0] = new OffsetListPair(
                        StructureElementsBasic.Se2dUnseparatedSquare(corner),
                        StructureElementsBasic.Se2dSeparatedSquare(corner));
                        compoundSequence[1] = new OffsetListPair(
                        StructureElementsBasic.Se2dCross(corner), null);
                        break;

                    // Any other element becomes a cross.
                    default:
                        compoundSequence[0] = new OffsetListPair(
                        StructureElementsBasic.Se2dCross(corner), null);
                        break;
                }

            }


            /// <summary>
            /// Builds one program per border case, each from the pair clipped for that case, with a
            /// program class that matches the brick's pixel layout.
            /// </summary>
            public MorProg[] CreateMorProgs(bool first,
                                            bool maxOperator,
                                            MorBrick brick)
            {
                // Nine programs for 3D, matching MorphSweep3d's slots; three for 2D, matching
                // MorphSweep2d's.
                int numberOfSlices = this.IsThreeDimensional ? 9 : 3;

                MorProg[] morProgSequence = new MorProg[numberOfSlices];

                OffsetListPair compound = first ? compoundSequence[0] : compoundSequence[1];

                for(int i = 0; i < numberOfSlices; i++)
                {
                    MorProg morprog = null;

                    if(brick is MorBrickPack)
                    {
                        morprog = new MorProgPack();
                    }
                    else if(brick is MorBrickByte)
                    {
                        morprog = new MorProgByte();
                    }
                    else if(brick is MorBrickWord)
                    {
                        morprog = new MorProgWord();
                    }
                    else if(brick is MorBrickFloat)
                    {
                        morprog = new MorProgFloat();
                    }

                    // Clip case i removes offsets that leave the image on the sides that case
                    // stands for, and index i is the slot the sweep calls for that case.
                    morprog.MakeBasicProg(compound.Clip(i, brick.borders), !maxOperator, brick);
                    morProgSequence[i] = morprog;
                }

                return morProgSequence;
            }
        }//  eoc StructureElementSequence

        #endregion

        #region class MorBrickPack

        private partial class MorBrickPack: MorBrick
        {
            /// <summary>
            /// The low two bits of each level-image word are flags (Candidate, Plateau); Level
            /// masks the remaining 30 bits.
            /// </summary>
            static class UEMasks
            {
                public const uint Candidate = 1;
                public const uint Plateau   = 2;
                public const uint Mask      = 3;
                public const uint Level     = unchecked(~(uint)3);
            }

            /// <summary>
            /// The typed brick whose buffers are packed. It packs at construction and unpacks at
            /// the end.
            /// </summary>
            MorBrick unpacked;
            List<Offset> PlateauPointsAtMargin = new List<Offset>();


            /// <summary>
            /// The base constructor computes fresh volumes, but they are replaced by the typed
            /// brick's arrays, so contractions through either brick affect both. twoBuf is shared
            /// the same way.
            /// </summary>
            public MorBrickPack(MorBrick unpacked)
                : base(unpacked.input1, 
                       unpacked.input2, 
                       unpacked.output1, 
                       unpacked.output2  )
            {
                this.unpacked = unpacked;
                // 2BufToBin
                twoBuf = unpacked.twoBuf;
                // These are the same array objects, not copies.
                StartVolume = unpacked.StartVolume;
                ActiveVolume = unpacked.ActiveVolume;

                // Packing runs last, once the shared ring and volumes are in place; from here on
                // the buffer holds bits.
                unpacked.PackTwoBuf();
            }

            /// <summary>
            /// Returning null keeps the base constructor from allocating a ring that would be
            /// replaced.
            /// </summary>
            protected override TwoBuf MakeTwoBuf()
            {
                return null;
            }

            /// <summary>
            /// Example: active width 70 gives 2 full words, 6 leftover bits and 3 words per line.
            /// </summary>
            void PackedParameters(out int wordspacked, 
                                  out int restpacked, 
                                  out int wordcount)
            {
                wordspacked = ActiveVolume[3] / WSIZE;  // packed words (almost always 1)
                restpacked = ActiveVolume[3] % WSIZE;
                wordcount = (restpacked == 0) ? wordspacked : wordspacked + 1;
            }

            /// <summary>
            /// Advances the ring so the last packed result becomes the read window, then lets the
            /// typed brick unpack it into the output.
            /// </summary>
            public override void SingleImageFinal()
            {
                NextIteration();
                unpacked.TwoBufUnpackToOutput();
            }


            /// <summary>
            /// Returns the start of the packed line with no x offset; word indices from
            /// MakePackedCountsAndMasksForLines count from there.
            /// </summary>
            unsafe public uint *GetWriteLinePointer(int slice,
                                                    int line)
            {
                return (uint*)twoBuf.GetWriteLine(slice, line);
            }


            unsafe public uint *GetReadLinePointer(int slice,
                                                   int line)
            {
                return (uint*)twoBuf.GetReadLine(slice, line);
            }


            // Update the state of a given line, WITHOUT overwriting the
            // output image. Supports stop criteria for processes that update
            // their product line by line
            // Base of all 
            public override void LineUpdate(int slice,
                                            int line)
            {
                // Only the two packed modes do work here; the gray-mask modes do nothing on packed
                // lines.
                LineUpdateState state = UseLineUpdateState;

                switch(state.updateFunction)
                {
                    default:
                        break;

                    case LineUpdateState.UpdateFunction.LevelImageAndDiff:
                        state.DifferencesOred |= UpdateLevelImageLine(slice, line, state);
                        break;

                    case LineUpdateState.UpdateFunction.PackedPixelDiff:
                        state.DifferencesOred |= AllPixelDifferencesInLine(slice, line, state);
                        break;
                }
            }


            /// <summary>
            /// Returns a mask with bits lowBitIndex to highBitIndex set, counting bit indices from
            /// the top of the word. Example: low 3 and high 5 set bits 28, 27 and 26, which is
            /// 0x1C000000.
            /// </summary>
            uint MakePackedBinMask(int lowBitIndex,
                                   int highBitIndex)
            {
                uint rslt = 0;

                // Converts top-down indices into shift counts; the high index gives the lower
                // shift.
                int higherbit = WSIZE - highBitIndex - 1;
                int lowerbit = WSIZE - lowBitIndex - 1;

                // make a mask for WSIZE bits
                // with (highbit - lowbit + 1) bits set
                // and remaining bits cleared

                for(int k = higherbit; k <= lowerbit; k++)
                {
                    rslt |= (1U << k);
                }

                return rslt;
            }




            /// <summary>
            /// Splits the active span of a packed line into a first partial word, full middle words
            /// and a last partial word, with masks for the active bits. Example: start 2 and length
            /// 70 end at bit 71, so words 0 to 2 give counts 1, 1, 1 and masks 0x3FFFFFFF,
            /// 0xFFFFFFFF, 0xFF000000.
            /// </summary>
            public override void MakePackedCountsAndMasksForLines(int[] actVol,
                                                                  int[] resultWordIndex,
                                                                  int[] resultCounts,
                                                                  uint[] resultMasks)
            {
                int lineStart = actVol[0];
                int lineLength = actVol[3];

                int wordStart = lineStart / WSIZE;
                int bitStart = lineStart % WSIZE;
                int wordEnd = (lineStart + lineLength - 1) / WSIZE;
                int bitEnd = (lineStart + lineLength - 1) % WSIZE;

                // Comparisons start at this word and walk through the sections in order.
                resultWordIndex[0] = wordStart; //  IMPORTANT TO REMEMBER

                resultCounts.Initialize();

                resultMasks.Initialize();

                // A span inside one word uses only the middle section, masked to the span.
                if(wordEnd - wordStart == 0)
                {
                    resultCounts[1] = 1;
                    resultMasks[1] = MakePackedBinMask(bitStart, bitEnd);
                }
                else if(wordEnd - wordStart == 1)
                {
                    // Two words form a first and a last partial word with no middle words.
                    resultCounts[0] = 1;
                    resultCounts[2] = 1;
                    resultMasks[0] = MakePackedBinMask(bitStart, WSIZE - 1);
                    resultMasks[2] = MakePackedBinMask(0, bitEnd);
                }
                else
                {
                    resultCounts[0] = 1;
                    resultCounts[1] = wordEnd - wordStart - 1;
                    resultCounts[2] = 1;

                    resultMasks[0] = MakePackedBinMask(bitStart, WSIZE - 1);
                    resultMasks[1] = uint.MaxValue;
                    resultMasks[2] = MakePackedBinMask(0, bitEnd);
                }

            }


            /// <summary>
            /// Runs the FindMaxima stages on the eroded level image in a fixed order, each stage
            /// behind one bit of testmode. The merge applies only to compound elements, and the
            /// surviving-pixel markers only when a count limited the erosion.
            /// </summary>
            public override void UltimateErodeSingleImage(string operation,
															int testmode,
															bool compound,
															bool useCount)
            {
				// The local value replaces the argument, so every bit tested below is set and all
				// stages run in order.
				testmode = (255);
				switch(operation)
				{
						case "FindMaxima":
						{
							//--------------------------------------------------
							if((testmode & 1) != 0)
							{
								// With a compound element the erosion alternated between two
								// elements, so two levels are merged.
								if(compound)
								{
									MergeTwoLevelsInLevelImage();
								}
							}
							//--------------------------------------------------
							if((testmode & 2) != 0)
							{
								MarkMaximumCandidatesInLevelImage();
							}
							//--------------------------------------------------
							if((testmode & 4) != 0)
							{
								MarkPlateauPointsInLevelImage();
							}
							//--------------------------------------------------
							if((testmode & 8) != 0)
							{
								RemovePlateausInLevelImage();
							}
							//--------------------------------------------------
							if((testmode & 16) != 0)
							{
								// Markers are added only when the erosion was limited by a count;
								// a run that converged fully skips them.
								if(useCount)
								{
									AddSurvivingPixelsAsMaximumMarkers();
								}
							}

							//---------------------------------------------------------------
							// for further manipulations on input image
							if((testmode & 64) != 0)
							{
								showLevelImage = false;
							}

							//---------------------------------------------------------------
							// for exposing output image
							if((testmode & 128) != 0)
							{
								CopyLevelToOutput();
							}

							break;
						}
				}
            }


            /// <summary>
            /// Returns the OR of read-versus-write differences over the active bits of one packed
            /// line, using the word index, counts and masks from InitNextStep. A non-zero result
            /// means some pixel in the span changed in this sweep.
            /// </summary>
            unsafe uint AllPixelDifferencesInLine(int slice,
                                              int line,
                                              LineUpdateState update)
            {
                uint rslt = 0;

                // The line must lie inside the active volume, or MorError throws.
                if(NotInVol(slice, line, update.Brick.ActiveVolume))
                {
                    MorError(999);
                    return 0;
                }

                uint *ptrRead = GetReadLinePointer(slice, line);
                uint *ptrWrite = GetWriteLinePointer(slice, line);

                // offset carries on across sections, so the three sections cover consecutive
                // words.
                int offset = update.PackedLineUpdateStart[0];

                for(int i = 0; i < 3; i++)
                {
                    int wordcount = update.PackedLineUpdateCount[i];
                    uint mask = update.PackedLineUpdateMask[i];
                    while(wordcount-- > 0)
                    {
                        // The read window holds the sweep's input and the write window its output
                        // for the same line; masking leaves out pad and unused bits.
                        uint differences = (ptrWrite[offset] ^ ptrRead[offset]) & mask;
                        rslt |= differences;
                        offset++;
                    }
                }

                return rslt;
            }


            /// <summary>
            /// True when the point lies on the first or last column or row of the active sizes;
            /// only x and y are checked.
            /// </summary>
            bool IsAtMargin(Offset point)
            {
				int[] actVol = GetActSizes();

                return (point.X == 0 || point.X == actVol[0] - 1 ||
                        point.Y == 0 || point.Y == actVol[1] - 1);
            }
        }

        #endregion

        #region class MorBorders

        /// <summary>
        /// Six edge flags in volume order: left, top, front at 0 to 2 and right, bottom, back at 3
        /// to 5. A flag is true where the input has no valid data beyond that side.
        /// </summary>
        class MorBorders
        {
            bool[] notvalids = new bool[6];

            /// <summary>
            /// valids must hold at least six entries; each flag is its negation.
            /// </summary>
            public MorBorders(bool[] valids)
            {
                for(int i = 0; i < 6; i++)
                {
                    notvalids[i] = !valids[i];
                }
            }
            public bool IsLeftBorder
            {
                get { return notvalids[0]; }
                set { notvalids[0] = value; }
            }

            public bool IsRightBorder
            {
                get { return notvalids[3]; }
                set { notvalids[3] = value; }
            }

            public bool IsTopBorder
            {
                get { return notvalids[1]; }
                set { notvalids[1] = value; }
            }

            public bool IsBottomBorder
            {
                get { return notvalids[4]; }
                set { notvalids[4] = value; }
            }

            public bool IsFrontBorder
            {
                get { return notvalids[2]; }
                set { notvalids[2] = value; }
            }

            public bool IsBackBorder
            {
                get { return notvalids[5]; }
                set { notvalids[5] = value; }
            }
        }

        #endregion

        #region class MorUnified2d3dData

        /// <summary>
        /// Gives 2D and 3D image data one shape: six-entry arrays for sizes, pads, original
        /// placement and side validity, plus a line table that 2D callers pass in and 3D data
        /// supplies from its slice table.
        /// </summary>
        class MorUnified2d3dData
        {
            /// <summary>
            /// Pointer to the table of line pointers that TwoBuf reads.
            /// </summary>
            unsafe public void*** datalines;
            public Image2dData image2dData;
            public Image3dData image3dData;

            public TileContext tileContext;
            public BlockContext blockContext;

            /// <summary>
            /// totsizes[6], borders[6] and original[6] is of the form
            ///     [0]-[2]: xyz for 2D and 3D, respectively.
            ///     [3]-[5]: whd for 2D and 3D, respectively.
            /// </summary>
            public bool IsThreeDim { get; set; }
            public PixelType PixelType { get; set; }
            /// <summary>
            /// The image's TotalWidth, TotalHeight and TotalDepth at 0 to 2, and its Width, Height
            /// and Depth at 3 to 5.
            /// </summary>
            public int[] totsizes = new int[6];
            /// <summary>
            /// Pad widths in the order left, top, front, right, bottom, back.
            /// </summary>
            public int[] borders = new int[6];
            /// <summary>
            /// Original placement of the image, in the same six-entry layout.
            /// </summary>
            int[] original = new int[6];
            /// <summary>
            /// Whether valid neighbour data lies beyond each side; MorBorders inverts these.
            /// </summary>
            public bool[] valids = new bool[6];

            // positive border valids
            /// <summary>
            /// for 2D (D=1)
            /// </summary>
            /// <param name="imageData"></param>
            /// <param name="datalines3d"></param>
            /// <param name="tileContext"></param>
            unsafe public MorUnified2d3dData(Image2dData imageData,
                                 void*** datalines3d,
                                 TileContext tileContext)
            {
                // 2D data gets depth 1, zero z pads and invalid front and back, so MorBorders
                // treats front and back as edges and the 2D sweep is used.
                IsThreeDim = false;
                image2dData = imageData;
                this.tileContext = tileContext;
                FillInData(imageData, datalines3d);

                // A single image has no neighbours, so it is forced to its plain size with every
                // side an edge.
                if(IsSingleImage(tileContext))
                {
                    ForceSingleImage();
                }
            }

            /// <summary>
            /// for 3D (D>=2)
            /// </summary>
            /// <param name="imageData"></param>
            /// <param name="blockContext"></param>
            public MorUnified2d3dData(Image3dData imageData,
                                 BlockContext blockContext)
            {
                IsThreeDim = true;
                image3dData = imageData;
                this.blockContext = blockContext;

                FillInData(imageData);

                if(IsThreeDim && IsSingleImage(blockContext))
                {
                    ForceSingleImage();
                }
            }


            unsafe void FillInData(Image2dData imageData,
                                   void*** datalines3d)
            {
                PixelType = imageData.PixelType;

                totsizes[0] = imageData.TotalWidth;
                totsizes[1] = imageData.TotalHeight;
                totsizes[2] = 1;
                totsizes[3] = imageData.Width;
                totsizes[4] = imageData.Height;
                totsizes[5] = 1;

                // Keeps the pointer the caller built from its struct copy, with the same lifetime
                // limits.
                datalines = datalines3d;

                borders[0] = imageData.border.Left;
                borders[1] = imageData.border.Top;
                borders[2] = 0;
                borders[3] = imageData.border.Right;
                borders[4] = imageData.border.Bottom;
                borders[5] = 0;

                original[0] = imageData.leftOrg;
                original[1] = imageData.topOrg;
                original[2] = 0;
                original[3] = imageData.widthOrg;
                original[4] = imageData.heightOrg;
                original[5] = 1;

                valids[0] = imageData.LeftValid;
                valids[1] = imageData.TopValid;
                valids[2] = false;
                valids[3] = imageData.RightValid;
                valids[4] = imageData.BottomValid;
                valids[5] = false;
            }


            unsafe void FillInData(Image3dData imageData)
            {
                PixelType = imageData.PixelType;

                totsizes[0] = imageData.TotalWidth;
                totsizes[1] = imageData.TotalHeight;
                totsizes[2] = imageData.TotalDepth;
                totsizes[3] = imageData.Width;
                totsizes[4] = imageData.Height;
                totsizes[5] = imageData.Depth;

                // 3D data takes its slice table directly from the image data.
                datalines = (void***)(void*)imageData.dataSlices;

                borders[0] = imageData.border.Left;
                borders[1] = imageData.border.Top;
                borders[2] = imageData.border.Front;
                borders[3] = imageData.border.Right;
                borders[4] = imageData.border.Bottom;
                borders[5] = imageData.border.Back;

                original[0] = imageData.leftOrg;
                original[1] = imageData.topOrg;
                original[2] = imageData.frontOrg;
                original[3] = imageData.widthOrg;
                original[4] = imageData.heightOrg;
                original[5] = imageData.depthOrg;

                valids[0] = imageData.LeftValid;
                valids[1] = imageData.TopValid;
                valids[2] = imageData.FrontValid;
                valids[3] = imageData.RightValid;
                valids[4] = imageData.BottomValid;
                valids[5] = imageData.BackValid;
            }

            /// <summary>
            /// Drops the pads and all neighbour validity: totals become the image sizes and every
            /// side becomes an edge, so MakeVolumes covers exactly the image from origin 0.
            /// </summary>
            public void ForceSingleImage()
            {
                totsizes[0] = totsizes[3];
                totsizes[1] = totsizes[4];
                totsizes[2] = totsizes[5];

                borders[0] = 0;
                borders[1] = 0;
                borders[2] = 0;
                borders[3] = 0;
                borders[4] = 0;
                borders[5] = 0;

                valids[0] = false;
                valids[1] = false;
                valids[2] = false;
                valids[3] = false;
                valids[4] = false;
                valids[5] = false;
            }
        }


        #endregion

        #region class MorBrickByte

        private partial class MorBrickByte: MorBrick
        {
            public MorBrickByte(MorUnified2d3dData input1,
                                MorUnified2d3dData input2,
                                MorUnified2d3dData output1,
                                MorUnified2d3dData output2)
                : base(input1, input2, output1, output2)
            {}


            /// <summary>
            /// Byte pointers step one byte per pixel, so no cast is needed for the x offset.
            /// </summary>
            unsafe private byte* GetWriteLinePointer(int slice, int line)
            {
                return (byte*)GetWriteLine(slice, line) + ActiveVolume[0];
            }


            unsafe private byte* GetReadLinePointer(int slice, int line)
            {
                return (byte*)GetReadLine(slice, line) + ActiveVolume[0];
            }


            // Update the state of a given line, WITHOUT overwriting the
            // output image. Supports stop criteria for processes that update
            // their product line by line
            // Base of all 
            public override void LineUpdate(int slice, int line)
            {
                // Unlike the float and word bricks, the byte brick also passes ActiveVolume1 to
                // the difference check and ActiveVolume2 to the sums, which is why InitNextStep
                // rebuilds those volumes.
                LineUpdateState state = UseLineUpdateState;

                if(state.updateFunction == LineUpdateState.UpdateFunction.GrayMaskAndPixelDiff)
                {
                    GrayMaskLineMinimum(slice, line, state.Brick.ActiveVolume);
                    state.DifferencesOred |= PixelDiffLine(slice, line,
                                                           state.Brick.ActiveVolume,
                                                           state.Brick.ActiveVolume1);
                }
                else if(state.updateFunction == LineUpdateState.UpdateFunction.GrayMaskCompoundAndSum)
                {
                    if(state.DoSumBefore)
                    {
                        state.SumBefore += SumGrayValsOfLine(false, slice, line,
                                                             state.Brick.ActiveVolume,
                                                             state.Brick.ActiveVolume2);
                    }
                    else
                    {
                        GrayMaskLineMinimum(slice, line, state.Brick.ActiveVolume);
                        state.SumAfter += SumGrayValsOfLine(true, slice, line,
                                                            state.Brick.ActiveVolume,
                                                            state.Brick.ActiveVolume2);
                    }
                }
            }


            /// <summary>
            /// Same in-place packing as the other typed bricks, over byte lines.
            /// </summary>
            override unsafe public void PackTwoBuf()
            {
                // Pack Byte values
                MorAssert(StartVolume[3] * 8 >= WSIZE, 345);

                int wordspacked = StartVolume[3] / WSIZE;  // packed words (almost always 1)
                int restpacked = StartVolume[3] % WSIZE;

                for(int j = StartVolume[2]; j < StartVolume[2] + StartVolume[5]; j++)
                {
                    for(int i = StartVolume[1]; i < StartVolume[1] + StartVolume[4]; i++)
                    {
                        byte* pByte = GetReadLinePointer(j, i);

                        // write the to be processed byte image
                        //     into the last line of the TwoBuf, but at MPNT-adress in each line
                        uint* pPacked = (uint*)pByte;

                        PackLine(pByte,
                                      pPacked,
                                      wordspacked,
                                      restpacked);
                    }
                }
            }


            // Analysis of line to get additioinal lines
            void ParametersForUnpacking(int lineStart,
                                        int lineLength,
                                        out int prefixStartExponent,
                                        out int prefixLength,
                                        out int fullWordsPacked,
                                        out int postfixLength)
            {
                // Identical word and bit split to MorBrickFloat.ParametersForUnpacking.
                int wordStart = lineStart / WSIZE;
                int bitStart = lineStart % WSIZE;
                int wordEnd = (lineStart + lineLength - 1) / WSIZE;
                int bitEnd = (lineStart + lineLength - 1) % WSIZE;

                prefixStartExponent = 0;
                prefixLength = 0;
                postfixLength = 0;
                fullWordsPacked = 0;

                prefixStartExponent = 31 - bitStart;

                int actWords = wordEnd - wordStart + 1;

                if(actWords == 1)
                {
                    prefixLength = bitEnd - bitStart + 1;
                }
                else
                {
                    prefixLength = WSIZE - bitStart;
                    postfixLength = bitEnd + 1;
                    fullWordsPacked = actWords - 2;
                }
            }

        }


        #endregion

        #region class Offset and offset lists

        /// <summary>
        /// Mutable x, y, z triple handled by reference. Lists share the same Offset objects, and
        /// equality is reference equality, which FetchRemoved relies on.
        /// </summary>
        sealed class Offset
        {
            int x;
            int y;
            int z;

            public Offset(int x, int y, int z)
            {
                this.x = x;
                this.y = y;
                this.z = z;
            }

            public Offset(Offset offset)
            {
                x = offset.x;
                y = offset.y;
                z = offset.z;
            }

            public void SetCoord(int x, int y, int z)
            {
                this.x = x;
                this.y = y;
                this.z = z;
            }

            public int X
            {
                get { return x; }
                set { x = value; }
            }

            public int Y
            {
                get { return y; }
                set { y = value; }
            }

            public int Z
            {
                get { return z; }
                set { z = value; }
            }
        }


        /// <summary>
        /// List of offsets with border clipping and rotation. The clip helpers keep the original
        /// Offset objects instead of copying them.
        /// </summary>
        class OffsetList : List<Offset>
        {
            /// <summary>
            /// Drops offsets one line up (Y = -1); the other helpers drop one line down, one slice
            /// forward or one slice back.
            /// </summary>
            static OffsetList ClipYLow(OffsetList toclip)
            {
                OffsetList clipped = new OffsetList();
                foreach(Offset p in toclip)
                {
                    if(p.Y != -1)
                    {
                        clipped.Add(p);
                    }
                }
                return clipped;
            }

            static OffsetList ClipYHigh(OffsetList toclip)
            {
                OffsetList clipped = new OffsetList();
                foreach(Offset p in toclip)
                {
                    if(p.Y != 1)
                    {
                        clipped.Add(p);
                    }
                }
                return clipped;
            }

            static OffsetList ClipZLow(OffsetList toclip)
            {
                OffsetList clipped = new OffsetList();
                foreach(Offset p in toclip)
                {
                    if(p.Z != -1)
                    {
                        clipped.Add(p);
                    }
                }
                return clipped;
            }

            static OffsetList ClipZHigh(OffsetList toclip)
            {
                OffsetList clipped = new OffsetList();
                foreach(Offset p in toclip)
                {
                    if(p.Z != 1)
                    {
                        clipped.Add(p);
                    }
                }
                return clipped;
            }


            /// <summary>
            /// Side numbers 0 to 8 are the sweep's border cases. Each removes offsets reaching past
            /// a side only when that side is an image edge.
            /// </summary>
            public OffsetList Clip(int side, MorBorders borders)
            {
                // Case 0, and any case without an edge, returns this same list rather than a copy,
                // so results must not be modified.
                OffsetList clipped = this;

                switch(side)
                {
                    case 0:
                        break;

                    case 1:
                        if(borders.IsTopBorder)
                        {
                            clipped = ClipYLow(clipped);
                        }
                        break;

                    case 2:
                        if(borders.IsBottomBorder)
                        {
                            clipped = ClipYHigh(clipped);
                        }
                        break;

                    case 3:
                        if(borders.IsFrontBorder)
                        {
                            clipped = ClipZLow(clipped);
                        }
                        break;

                    case 4:
                        if(borders.IsTopBorder)
                        {
                            clipped = ClipYLow(clipped);
                        }
                        if(borders.IsFrontBorder)
                        {
                            clipped = ClipZLow(clipped);
                        }
                        break;

                    case 5:
                        if(borders.IsBottomBorder)
                        {
                            clipped = ClipYHigh(clipped);
                        }
                        if(borders.IsFrontBorder)
                        {
                            clipped = ClipZLow(clipped);
                        }
                        break;

                    case 6:
                        if(borders.IsBackBorder)
                        {
                            clipped = ClipZHigh(clipped);
                        }
                        break;

                    case 7:
                        if(borders.IsTopBorder)
                        {
                            clipped = ClipYLow(clipped);
                        }
                        if(borders.IsBackBorder)
                        {
                            clipped = ClipZHigh(clipped);
                        }
                        break;

                    case 8:
                        if(borders.IsBottomBorder)
                        {
                            clipped = ClipYHigh(clipped);
                        }
                        if(borders.IsBackBorder)
                        {
                            clipped = ClipZHigh(clipped);
                        }
                        break;
                }

                return clipped;
            }


            /// <summary>
            /// Rotates each offset a quarter turn in the xy plane, (x, y) to (y, -x), leaving z
            /// unchanged. Example: (1, 0) becomes (0, -1), then (-1, 0), then (0, 1), and after
            /// four turns (1, 0) again.
            /// </summary>
            public OffsetList RotateNormalToZ()
            {
                OffsetList rotated = new OffsetList();
                foreach(Offset p in this)
                {
                    rotated.Add(new Offset(p.Y, -p.X, p.Z));
                }
                return rotated;
            }
        }


        /// <summary>
        /// Unseparated list for the line ends and an optional separated list for the inner section.
        /// </summary>
        class OffsetListPair
        {
            OffsetList unseparated;
            OffsetList separated;

            public OffsetListPair(OffsetList unseparated, OffsetList separated)
            {
                this.unseparated = unseparated;
                this.separated = separated;
            }

            public bool IsSeparated
            {
                get { return separated != null; }
            }

            public OffsetList Unseparated
            {
                get { return unseparated; }
            }

            public OffsetList Separated
            {
                get { return separated; }
            }

            /// <summary>
            /// Clips both lists for the same side; a missing separated list stays null.
            /// </summary>
            public OffsetListPair Clip(int side, MorBorders borders)
            {
                OffsetList clippedUnseparated = (unseparated == null) ? null : unseparated.Clip(side, borders);
                OffsetList clippedSeparated = (separated == null) ? null : separated.Clip(side, borders);

                return new OffsetListPair(clippedUnseparated, clippedSeparated);
            }
        }


        /// <summary>
        /// Zeros and Ones lists of a hit-or-miss element. The builders give Zeros the n-prefixed op
        /// codes and Ones the a-prefixed ones.
        /// </summary>
        class OffsetListTwin
        {
            OffsetList zeros;
            OffsetList ones;

            public OffsetList Zeros
            {
                get { return zeros; }
            }

            public OffsetList Ones
            {
                get { return ones; }
            }

            public OffsetListTwin(OffsetList zeros, OffsetList ones)
            {
                this.zeros = zeros;
                this.ones = ones;
            }

            public OffsetListTwin RotateNormalToZ()
            {
                return new OffsetListTwin(zeros.RotateNormalToZ(), ones.RotateNormalToZ());
            }

            public OffsetListTwin Clip(int side, MorBorders borders)
            {
                return new OffsetListTwin(zeros.Clip(side, borders), ones.Clip(side, borders));
            }

            /// <summary>
            /// Also returns the offsets that clipping dropped, which LineMarginMiss inspects.
            /// </summary>
            public OffsetListTwin Clip(int side, MorBorders borders, out OffsetListTwin removed)
            {
                OffsetList clippedZeros = zeros.Clip(side, borders);
                OffsetList clippedOnes = ones.Clip(side, borders);

                OffsetList removedZeros = FetchRemoved(zeros, clippedZeros);
                OffsetList removedOnes = FetchRemoved(ones, clippedOnes);

                removed = new OffsetListTwin(removedZeros, removedOnes);

                return new OffsetListTwin(clippedZeros, clippedOnes);
            }

            /// <summary>
            /// Collects the entries of original that clipping removed.
            /// </summary>
            OffsetList FetchRemoved(OffsetList original, OffsetList clipped)
            {
                OffsetList removed = new OffsetList();
                foreach(Offset p in original)
                {
                    // Works by reference: clipped holds the same objects as original, so Contains
                    // finds exactly the kept ones.
                    if(!clipped.Contains(p))
                    {
                        removed.Add(p);
                    }
                }
                return removed;
            }
        }

        #endregion

        #region class MorProgPack


        private sealed partial class MorProgPack : MorProg
        {
            /// <summary>
            /// Chooses the op-code tables and which dropped offsets turn a section into a nul
            /// program: ThinZIS checks dropped Zeros, the AV4 modes check dropped Ones, and SkizZIS
            /// checks nothing.
            /// </summary>
            public enum HMTMargMode
            {
                ThinZIS,
                ThinAV4,
                SkizZIS,
                SkizAV4
            }


            /// <summary>
            /// Output word pointer and one input pointer per op, refreshed per line by Compute.
            /// </summary>
            unsafe uint* outPointer;
            unsafe uint*[] inpPointers;


            /// <summary>
            /// Builds a packed program from the word count of the full start width. A single word
            /// needs one section whose codes handle both line ends; more words give left, optional
            /// inner and right sections. Example: width 100 is 4 words, so left, inner repeated
            /// twice (per SetLineLength) and right.
            /// </summary>
            public override void MakeBasicProg(OffsetListPair pair,
                                                bool opMin,
                                                MorBrick brick)
            {
                OffsetList unsepc = new OffsetList();
                OffsetList sep = new OffsetList();
                OffsetList afters = new OffsetList();

                List<opcod> vs = new List<opcod>();
                List<opcod> cs = new List<opcod>();
                List<opcod> as_ = new List<opcod>();

                this.pair = pair;
                this.opMin = opMin;
                opSep = pair.IsSeparated;
                this.brick = brick;

                // Uses StartVolume rather than ActiveVolume, because packing covered the full
                // start width.
                int actVolx = this.brick.StartVolume[3]; 
                int wordCount = (actVolx + WSIZE - 1) / WSIZE;

                // One word: section 0 is the whole line, and the other sections are empty.
                if(wordCount == 1)
                {
                    // a single word
                    MakeBasicProgLeftRight(pair.Unseparated, unsepc, vs);

                    opCounts[0] = vs.Count;
                    opCounts[1] = 0;
                    opCounts[2] = 0;

                    loopCounts[0] = 1;
                    loopCounts[2] = 0;
                }
                else
                {
                    // many words
                    MakeBasicProgLeft(pair.Unseparated, unsepc, vs);
                    opCounts[0] = vs.Count;
                    loopCounts[0] = 1;

                    // Two words leave no inner words. Three or more use the separated list for the
                    // inner section when there is one.
                    if(wordCount > 2)
                    {
                        OffsetList ia = pair.IsSeparated
                                            ? pair.Separated
                                            : pair.Unseparated;

                        MakeBasicProgInner(ia, sep, cs);
                        opCounts[1] = cs.Count;
                    }
                    else
                    {
                        opCounts[1] = 0;
                    }

                    MakeBasicProgRight(pair.Unseparated, afters, as_);

                    opCounts[2] = as_.Count;
                    loopCounts[2] = 1;
                }

                // Op codes and offsets are stored section by section at the same indices.
                opCodes = new opcod[ProgLength];
                ptOffsets = new Offset[ProgLength];
                vs.CopyTo(opCodes);
                unsepc.CopyTo(ptOffsets);
                if(opCounts[1] > 0)
                {
                    cs.CopyTo(opCodes, opCounts[0]);
                    sep.CopyTo(ptOffsets, opCounts[0]);
                }
                if(opCounts[2] > 0)
                {
                    as_.CopyTo(opCodes, opCounts[0] + opCounts[1]);
                    afters.CopyTo(ptOffsets, opCounts[0] + opCounts[1]);
                }
            }




            /// <summary>
            /// Single-word tables: the code is picked by X + 1, so X = -1, 0 and +1 use the first,
            /// second and third entry. Minimum and maximum programs use different tables.
            /// </summary>
            void MakeBasicProgLeftRight(OffsetList offList,
                                        OffsetList ptrcodes,
                                        List<opcod> opcodes)
            {
                opcod[] valsMin = { opcod.al1, opcod.aci, opcod.ar1 };
                opcod[] valsMax = { opcod.ol0, opcod.oci, opcod.or0 };

                foreach(Offset p in offList)
                {
                    ptrcodes.Add(p);
                    if(opMin)
                    {
                        opcodes.Add(valsMin[p.X + 1]);
                    }
                    else
                    {
                        opcodes.Add(valsMax[p.X + 1]);
                    }
                }
                return;
            }



            /// <summary>
            /// Same lookup for the first word of a multi-word line; the right-hand entry uses the i
            /// form, as the inner table does on both sides.
            /// </summary>
            void MakeBasicProgLeft(OffsetList offList,
                                   OffsetList ptrcodes,
                                   List<opcod> opcodes)
            {
                opcod[] valsMin = { opcod.al1, opcod.aci, opcod.ari };
                opcod[] valsMax = { opcod.ol0, opcod.oci, opcod.ori };

                foreach(Offset p in offList)
                {
                    ptrcodes.Add(p);
                    if(opMin)
                    {
                        opcodes.Add(valsMin[p.X + 1]);
                    }
                    else
                    {
                        opcodes.Add(valsMax[p.X + 1]);
                    }
                }
                return;
            }

            /// <summary>
            /// Inner words use i forms on both sides.
            /// </summary>
            void MakeBasicProgInner(OffsetList offList,
                                    OffsetList ptrcodes,
                                    List<opcod> opcodes)
            {
                opcod[] valsMin = { opcod.ali, opcod.aci, opcod.ari };
                opcod[] valsMax = { opcod.oli, opcod.oci, opcod.ori };

                foreach(Offset p in offList)
                {
                    ptrcodes.Add(p);
                    if(opMin)
                    {
                        opcodes.Add(valsMin[p.X + 1]);
                    }
                    else
                    {
                        opcodes.Add(valsMax[p.X + 1]);
                    }
                }
                return;
            }


            /// <summary>
            /// Last word of a multi-word line: i form on the left and the end form on the right.
            /// </summary>
            void MakeBasicProgRight(OffsetList offList,
                                    OffsetList ptrcodes,
                                    List<opcod> opcodes)
            {
                opcod[] valsMin = { opcod.ali, opcod.aci, opcod.ar1 };
                opcod[] valsMax = { opcod.oli, opcod.oci, opcod.or0 };

                foreach(Offset p in offList)
                {
                    ptrcodes.Add(p);
                    if(opMin)
                    {
                        opcodes.Add(valsMin[p.X + 1]);
                    }
                    else
                    {
                        opcodes.Add(valsMax[p.X + 1]);
                    }
                }
                return;
            }





            /// <summary>
            /// Builds a packed hit-or-miss program per section from the element's Zeros and Ones,
            /// then appends one end code per section: hitc when opMin is true, hits otherwise,
            /// paired with offset (0,0,0). Sections follow the same word-count rules as
            /// MakeBasicProg.
            /// </summary>
            public void MakeHitOrMissProg(OffsetListTwin twin,
                                          HMTMargMode margMode,
                                          OffsetListTwin removed,
                                          bool opMin,
                                          MorBrick brick)
            {
                OffsetList unsep = new OffsetList();
                OffsetList sep = new OffsetList();
                OffsetList afters = new OffsetList();

                List<opcod> unc = new List<opcod>();
                List<opcod> inners = new List<opcod>();
                List<opcod> afts = new List<opcod>();

                this.twin = twin;
                this.opMin = opMin;

                this.brick = brick;

                // The full start width decides the number of words, as in MakeBasicProg.
                int actVolx = this.brick.StartVolume[3]; 
                int wordCount = (actVolx + WSIZE - 1) / WSIZE;

                // opMin receives the thin flag from MakeTwinSections, so thinning programs end
                // with hitc and SKIZ programs with hits.
                opcod endcode = (opMin) ? opcod.hitc
                                        : opcod.hits;

                if(wordCount == 1)
                {
                    // a single word
                    MakeHitOrMissProgLeftRight(twin, 
                                               margMode, 
                                               opMin,
                                               removed, 
                                               unsep, 
                                               unc);
                    // Every section ends with the end code, and opCounts include it.
                    unc.Add(endcode);
                    unsep.Add(new Offset(0, 0, 0));

                    opCounts[0] = unc.Count;
                    opCounts[1] = 0;
                    opCounts[2] = 0;
                    loopCounts[0] = 1;
                    loopCounts[2] = 0;
                }
                else
                {
                    // many words
                    MakeHitOrMissProgLeft(twin, 
                                          margMode, 
                                          opMin, 
                                          removed, 
                                          unsep, 
                                          unc);
                    unc.Add(endcode);
                    unsep.Add(new Offset(0, 0, 0));
                    opCounts[0] = unc.Count;
                    loopCounts[0] = 1;

                    // Only three or more words have an inner section.
                    if(wordCount > 2)
                    {
                        MakeHitOrMissProgInner(twin, 
                                               margMode, 
                                               opMin, 
                                               removed, 
                                               sep, 
                                               inners);
                        inners.Add(endcode);
                        sep.Add(new Offset(0, 0, 0));
                        opCounts[1] = inners.Count;
                    }
                    else
                    {
                        opCounts[1] = 0;
                    }

                    MakeHitOrMissProgRight(twin, 
                                           margMode, 
                                           opMin, 
                                           removed, 
                                           afters, 
                                           afts);
                    afts.Add(endcode);
                    afters.Add(new Offset(0, 0, 0));
                    opCounts[2] = afts.Count;
                    loopCounts[2] = 1;
                }


                // Sections are laid out in order as in MakeBasicProg; empty sections copy nothing.
                opCodes = new opcod[ProgLength];
                ptOffsets = new Offset[ProgLength];
                unc.CopyTo(opCodes);
                unsep.CopyTo(ptOffsets);

                if(opCounts[1] > 0)
                {
                    inners.CopyTo(opCodes, opCounts[0]);
                    sep.CopyTo(ptOffsets, opCounts[0]);
                }

                if(opCounts[2] > 0)
                {
                    afts.CopyTo(opCodes, opCounts[0] + opCounts[1]);
                    afters.CopyTo(ptOffsets, opCounts[0] + opCounts[1]);
                }

                return;
            }



            /// <summary>
            /// When clipping dropped any offset with non-zero Y, the section becomes a single nul
            /// op at (0,0,0) and the caller returns at once, so only the end code follows it.
            /// </summary>
            bool LineMarginMiss(OffsetList removed,
                                OffsetList ptrcodes,
                                List<opcod> opcodes)
            {
                foreach(Offset p in removed)
                {
                    // In the 2D sections only y clipping happens, so any dropped offset triggers
                    // this.
                    if(p.Y != 0)
                    {
                        ptrcodes.Add(new Offset(0, 0, 0));
                        opcodes.Add(opcod.nul);
                        return true;
                    }
                }
                return false;
            }





            /// <summary>
            /// Emits the Zeros first, then the Ones, each looked up by X + 1 in its table.
            /// </summary>
            void MakeProgramElement(opcod[] codesZero,
                                    opcod[] codesOnes,
                                    OffsetListTwin twin,
                                    OffsetList ptrcodes,
                                    List<opcod> opcodes)

            {
                foreach(Offset p in twin.Zeros)
                {
                    ptrcodes.Add(p);
                    opcodes.Add(codesZero[p.X + 1]);
                }

                foreach(Offset p in twin.Ones)
                {
                    ptrcodes.Add(p);
                    opcodes.Add(codesOnes[p.X + 1]);
                }

                return;
            }





            /// <summary>
            /// Chooses tables by mode. SkizZIS never reads the dropped list, which is why
            /// MakeTwinSections can pass a null removed for that mode.
            /// </summary>
            void MakeHitOrMissProgLeftRight(OffsetListTwin twin,
                                            HMTMargMode margMode,
                                            bool thin,
                                            OffsetListTwin removed,
                                            OffsetList ptrcodes,
                                            List<opcod> opcodes)
            {
                opcod[] codesWhatZIS = { opcod.nl1, opcod.nci, opcod.nr1 };
                opcod[] codesWhatAV4 = { opcod.nl0, opcod.nci, opcod.nr0 };
                opcod[] codesMinZIS = { opcod.al1, opcod.aci, opcod.ar1 };
                opcod[] codesMinAV4 = { opcod.al0, opcod.aci, opcod.ar0 };

                opcod[] z;
                opcod[] o;

                // The thinning ZIS mode checks dropped Zeros; the AV4 modes check dropped Ones.
                switch(margMode)
                {
                    case HMTMargMode.ThinZIS:
                        if(LineMarginMiss(removed.Zeros, ptrcodes, opcodes))
                        {
                            return;
                        }
                        z = codesWhatZIS;
                        o = codesMinZIS;
                        break;

                    // SkizZIS combines the AV4 table for Zeros with the ZIS table for Ones.
                    case HMTMargMode.SkizZIS:
                        z = codesWhatAV4;
                        o = codesMinZIS;
                        break;

                    case HMTMargMode.ThinAV4:
                    case HMTMargMode.SkizAV4:
                    default:
                        if(LineMarginMiss(removed.Ones, ptrcodes, opcodes))
                        {
                            return;
                        }
                        z = codesWhatAV4;
                        o = codesMinAV4;
                        break;
                }


                MakeProgramElement(z, o, twin, ptrcodes, opcodes);
                return;
            }


            /// <summary>
            /// Same mode selection for the first word, with i forms on the right.
            /// </summary>
            void MakeHitOrMissProgLeft(OffsetListTwin twin,
                                       HMTMargMode margMode,
                                       bool thin,
                                       OffsetListTwin removed,
                                       OffsetList ptrcodes,
                                       List<opcod> opcodes)
            {
                opcod[] codesWhatZIS = { opcod.nl1, opcod.nci, opcod.nri };
                opcod[] codesWhatAV4 = { opcod.nl0, opcod.nci, opcod.nri };
                opcod[] codesMinZIS = { opcod.al1, opcod.aci, opcod.ari };
                opcod[] codesMinAV4 = { opcod.al0, opcod.aci, opcod.ari };

                opcod[] z;
                opcod[] o;

                switch(margMode)
                {
                    case HMTMargMode.ThinZIS:
                        if(LineMarginMiss(removed.Zeros, ptrcodes, opcodes))
                        {
                            return;
                        }
                        z = codesWhatZIS;
                        o = codesMinZIS;
                        break;

                    case HMTMargMode.SkizZIS:
                        z = codesWhatAV4;
                        o = codesMinZIS;
                        break;

                    case HMTMargMode.ThinAV4:
                    case HMTMargMode.SkizAV4:
                    default:
                        if(LineMarginMiss(removed.Ones, ptrcodes, opcodes))
                        {
                            return;
                        }
                        z = codesWhatAV4;
                        o = codesMinAV4;
                        break;
                }

                MakeProgramElement(z, o, twin, ptrcodes, opcodes);
                return;
            }


            /// <summary>
            /// Same mode selection for inner words.
            /// </summary>
            void MakeHitOrMissProgInner(OffsetListTwin twin,
                                        HMTMargMode margMode,
                                        bool thin,
                                        OffsetListTwin removed,
                                        OffsetList ptrcodes,
                                        List<opcod> opcodes)
            {
                opcod[] codesWhatZIS = { opcod.nli, opcod.nci, opcod.nri };
                // Inner words have neighbours on both sides, so ZIS and AV4 share one table here.
                opcod[] codesWhatAV4 = codesWhatZIS;
                opcod[] codesMin = { opcod.ali, opcod.aci, opcod.ari };

                opcod[] z;
                opcod[] o;

                switch(margMode)
                {
                    case HMTMargMode.ThinZIS:
                        if(LineMarginMiss(removed.Zeros, ptrcodes, opcodes))
                        {
                            return;
                        }
                        z = codesWhatZIS;
                        o = codesMin;
                        break;

                    case HMTMargMode.SkizZIS:
                        z = codesWhatAV4;
                        o = codesMin;
                        break;

                    case HMTMargMode.ThinAV4:
                    case HMTMargMode.SkizAV4:
                    default:
                        if(LineMarginMiss(removed.Ones, ptrcodes, opcodes))
                        {
                            return;
                        }
                        z = codesWhatAV4;
                        o = codesMin;
                        break;
                }

                MakeProgramElement(z, o, twin, ptrcodes, opcodes);
                return;
            }


            /// <summary>
            /// Same mode selection for the last word, with i forms on the left.
            /// </summary>
            void MakeHitOrMissProgRight(OffsetListTwin twin,
                                        HMTMargMode margMode,
                                        bool thin,
                                        OffsetListTwin removed,
                                        OffsetList ptrcodes,
                                        List<opcod> opcodes)
            {
                opcod[] codesWhatZIS = { opcod.nli, opcod.nci, opcod.nr1 };
                opcod[] codesWhatAV4 = { opcod.nli, opcod.nci, opcod.nr0 };
                opcod[] codesMinZIS = { opcod.ali, opcod.aci, opcod.ar1 };
                opcod[] codesMinAV4 = { opcod.ali, opcod.aci, opcod.ar0 };

                opcod[] z;
                opcod[] o;

                switch(margMode)
                {
                    case HMTMargMode.ThinZIS:
                        if(LineMarginMiss(removed.Zeros, ptrcodes, opcodes))
                        {
                            return;
                        }
                        z = codesWhatZIS;
                        o = codesMinZIS;
                        break;

                    case HMTMargMode.SkizZIS:
                        z = codesWhatAV4;
                        o = codesMinZIS;
                        break;

                    case HMTMargMode.ThinAV4:
                    case HMTMargMode.SkizAV4:
                    default:
                        if(LineMarginMiss(removed.Ones, ptrcodes, opcodes))
                        {
                            return;
                        }
                        z = codesWhatAV4;
                        o = codesMinAV4;
                        break;
                }

                MakeProgramElement(z, o, twin, ptrcodes, opcodes);
                return;
            }



            /// <summary>
            /// The inner repeat count is the word count of the full start width minus the first and
            /// last words. A single word leaves no inner repeats. Example: width 100 is 4
            /// words, so 2 inner repeats.
            /// </summary>
            public override void SetLineLength(int[] startVolume,
                                               int[] activeVolume)
            {
                // Active-width changes do not alter the packed word count, so the start width is
                // used.
                int lineLength = startVolume[3];
                int numberOfWords = (lineLength + WSIZE - 1) / WSIZE;
                if(numberOfWords >= 2)
                {
                    loopCounts[1] = numberOfWords - 2;
                }
                else
                {
                    loopCounts[1] = 0;
                }
            }


            /// <summary>
            /// Offsets the line start by StartVolume[0] bytes.
            /// </summary>
            private unsafe uint* GetReadLinePointer(int slice, int line)
            {
                return (uint*)((byte*)brick.GetReadLine(slice, line) + brick.StartVolume[0]);
            }


            private unsafe uint* GetWriteLinePointer(int slice, int line)
            {
                return (uint*)((byte*)brick.GetWriteLine(slice, line) + brick.StartVolume[0]);
            }


            /// <summary>
            /// Same flow as the gray programs, with SetAuxValues refreshed before the kernel runs.
            /// </summary>
            public override unsafe void Compute(int slice, int line)
            {
                Offset opCenter = new Offset(0, line, slice);

                outPointer = GetWriteLinePointer(slice, line);

                InsertPointers(opCenter, opSep);

                // Refreshed per line, although its inputs change only with the start width and the
                // program kind.
                SetAuxValues();

                if(opSep)
                {
                    MorphPackedLinesSep();
                }
                else
                {
                    MorphPackedLinesOp();
                }

                brick.LineUpdate(slice, line);
            }


            /// <summary>
            /// Three words the packed kernels can read, refreshed by SetAuxValues.
            /// </summary>
            uint[] auxValues = new uint[3];



            /// <summary>
            /// Fills auxValues from the start width and the program kind.
            /// </summary>
            void SetAuxValues()
            {
                // rest is the count of unused bits in the last word. Example: width 70 gives 70 %
                // 32 = 6, so rest is 26.
                int rest = WSIZE - brick.StartVolume[3] % WSIZE;

                // All ones for minimum or hit-or-miss programs, zero for maximum programs.
                auxValues[0] = (opMin || twin != null) ? unchecked((uint)(-1))
                                                       : 0;

                // Only the top bit set, 0x80000000, the bit that holds pixel 0 of a word.
                auxValues[1] = unchecked((uint)(-1 << (WSIZE - 1)));

                // Example: rest 26 gives 1 << 26.
                auxValues[2] = (uint)(1 << rest);
            }


        }

        #endregion

        #region class StructureElementsBasic

        /// <summary>
        /// Offset lists of the basic elements as (x, y, z). corner = true leaves out the centre
        /// and, for squares and cubes, the non-corner points.
        /// </summary>
        static class StructureElementsBasic
        {
            /// <summary>
            /// Centre only; corner has no effect.
            /// </summary>
            public static OffsetList Se2dIdent(bool corner)
            {
                return new OffsetList() { new Offset(0, 0, 0) };
            }


            /// <summary>
            /// Left and right neighbours, plus the centre unless corner is true.
            /// </summary>
            public static OffsetList Se2dHorizontal(bool corner)
            {
                OffsetList offlist = new OffsetList();

                offlist.Add(new Offset(-1, 0, 0));
                offlist.Add(new Offset(+1, 0, 0));

                if(!corner)
                {
                    offlist.Add(new Offset(0, 0, 0));
                }

                return offlist;
            }


            public static OffsetList Se2dVertical(bool corner)
            {
                OffsetList offlist = new OffsetList();

                offlist.Add(new Offset(0, -1, 0));
                offlist.Add(new Offset(0, +1, 0));

                if(!corner)
                {
                    offlist.Add(new Offset(0, 0, 0));
                }

                return offlist;
            }


            public static OffsetList Se2dCross(bool corner)
            {
                OffsetList offlist = new OffsetList();

                offlist.Add(new Offset(-1, 0, 0));
                offlist.Add(new Offset(+1, 0, 0));
                offlist.Add(new Offset(0, -1, 0));
                offlist.Add(new Offset(0, +1, 0));

                if(!corner)
                {
                    offlist.Add(new Offset(0, 0, 0));
                }
                return offlist;
            }


            public static OffsetList Se2dDiagonal45(bool corner)
            {
                OffsetList offlist = new OffsetList();

                offlist.Add(new Offset(-1, +1, 0));
                offlist.Add(new Offset(+1, -1, 0));

                if(!corner)
                {
                    offlist.Add(new Offset(0, 0, 0));
                }

                return offlist;
            }


            public static OffsetList Se2dDiagonal135(bool corner)
            {
                OffsetList offlist = new OffsetList();

                offlist.Add(new Offset(-1, -1, 0));
                offlist.Add(new Offset(+1, +1, 0));

                if(!corner)
                {
                    offlist.Add(new Offset(0, 0, 0));
                }

                return offlist;
            }


            /// <summary>
            /// With corner false, all nine points of the 3×3 block, corners first.
            /// </summary>
            public static OffsetList Se2dUnseparatedSquare(bool corner)
            {
                OffsetList offlist = new OffsetList();

                offlist.Add(new Offset(-1, -1, 0));
                offlist.Add(new Offset(-1, +1, 0));
                offlist.Add(new Offset(+1, -1, 0));
                offlist.Add(new Offset(+1, +1, 0));


                if(!corner)
                {
                    offlist.Add(new Offset(-1, 0, 0));
                    offlist.Add(new Offset(+1, 0, 0));
                    offlist.Add(new Offset(0, -1, 0));
                    offlist.Add(new Offset(0, +1, 0));
                    offlist.Add(new Offset(0, 0, 0));
                }

                return offlist;
            }


            /// <summary>
            /// The middle column (x = 0) only, for the inner section of a square.
            /// </summary>
            public static OffsetList Se2dSeparatedSquare(bool corner)
            {
                OffsetList offlist = new OffsetList();

                int x = 0;

                offlist.Add(new Offset(x, -1, 0));
                offlist.Add(new Offset(x, +1, 0));

                if(!corner)
                {
                    offlist.Add(new Offset(x, 0, 0));
                }

                return offlist;
            }


            /// <summary>
            /// The six face neighbours, plus the centre unless corner is true.
            /// </summary>
            public static OffsetList Se3dCross(bool corner)
            {
                OffsetList offlist = new OffsetList();

                offlist.Add(new Offset(-1, 0, 0));
                offlist.Add(new Offset(+1, 0, 0));
                offlist.Add(new Offset(0, -1, 0));
                offlist.Add(new Offset(0, +1, 0));
                offlist.Add(new Offset(0, 0, -1));
                offlist.Add(new Offset(0, 0, +1));

                if(!corner)
                {
                    offlist.Add(new Offset(0, 0, 0));
                }

                return offlist;
            }


            /// <summary>
            /// With corner false, all 27 points of the 3×3×3 block: 8 corners, 4 edge points at x
            /// 0, then 5 points for each x.
            /// </summary>
            public static OffsetList Se3dUnseparatedCube(bool corner)
            {
                OffsetList offlist = new OffsetList();


                offlist.Add(new Offset(-1, -1, -1));
                offlist.Add(new Offset(-1, -1, +1));
                offlist.Add(new Offset(-1, +1, -1));
                offlist.Add(new Offset(-1, +1, +1));
                offlist.Add(new Offset(+1, -1, -1));
                offlist.Add(new Offset(+1, -1, +1));
                offlist.Add(new Offset(+1, +1, -1));
                offlist.Add(new Offset(+1, +1, +1));

                if(!corner)
                {
                    offlist.Add(new Offset(0, -1, -1));
                    offlist.Add(new Offset(0, -1, +1));
                    offlist.Add(new Offset(0, +1, -1));
                    offlist.Add(new Offset(0, +1, +1));

                    for(int x = -1; x <= +1; x++)
                    {
                        offlist.Add(new Offset(x, 0, -1));
                        offlist.Add(new Offset(x, -1, 0));
                        offlist.Add(new Offset(x, 0, +1));
                        offlist.Add(new Offset(x, +1, 0));
                        offlist.Add(new Offset(x, 0, 0));
                    }
                }

                return offlist;
            }



            /// <summary>
            /// Points on the x = -1 plane only: its 4 corners and, with corner false, the 4
            /// midpoints of its edges.
            /// </summary>
            public static OffsetList Se3dSeparatedCube(bool corner)
            {
                OffsetList offlist = new OffsetList();

                int x = (-1);

                offlist.Add(new Offset(x, -1, -1));
                offlist.Add(new Offset(x, -1, +1));
                offlist.Add(new Offset(x, +1, -1));
                offlist.Add(new Offset(x, +1, +1));

                if(!corner)
                {
                    offlist.Add(new Offset(x, 0, -1));
                    offlist.Add(new Offset(x, -1, 0));
                    offlist.Add(new Offset(x, 0, +1));
                    offlist.Add(new Offset(x, +1, 0));
                }

                return offlist;
            }
        }


        #endregion

        #region class StructureSequencesHitOrMiss

        /// <summary>
        /// Builds the hit-or-miss program sets for one operator. Each twin, in each of the
        /// orientations its sequence asks for, becomes three MorProgPack programs for the 2D inner,
        /// top and bottom line cases.
        /// </summary>
        class StructureSequencesHitOrMiss
        {
            /// <summary>
            /// Supplies the edge flags and start volume used by every program.
            /// </summary>
            MorBrickPack brick;
            string hmtOperator;
            /// <summary>
            /// Selects which passes ComputeSequences fills.
            /// </summary>
            int pass; // 0, 1 or 2

            /// <summary>
            /// Keeps its default, ThinZIS, for operators that do not call SetMargMode.
            /// </summary>
            MorProgPack.HMTMargMode margMode;

            /// <summary>
            /// True for thinning operators, false for SKIZ; passed on as the programs' opMin.
            /// </summary>
            bool thin;

            List<MorProgPack[]> preamble = new List<MorProgPack[]>();
            List<MorProgPack[]> passFirst = new List<MorProgPack[]>();
            List<MorProgPack[]> passSecond = new List<MorProgPack[]>();

            public StructureSequencesHitOrMiss(MorBrickPack brick,
                                               string hmtOperator,
                                               int pass)
            {
                this.brick = brick;
                this.hmtOperator = hmtOperator;
                this.pass = pass;

                ComputeSequences();
            }


            /// <summary>
            /// Combines the AV4 choice and thin into one of the four margin modes.
            /// </summary>
            void SetMargMode(bool compatibleAV4, 
                             bool thin)
            {
                if(compatibleAV4)
                {
                    margMode = thin ? MorProgPack.HMTMargMode.ThinAV4
                                    : MorProgPack.HMTMargMode.SkizAV4;
                }
                else
                {
                    margMode = thin ? MorProgPack.HMTMargMode.ThinZIS
                                    : MorProgPack.HMTMargMode.SkizZIS;
                }

            }

            public List<MorProgPack[]> Preamble
            {
                get { return preamble; }
            }

            public List<MorProgPack[]> PassFirst
            {
                get { return passFirst; }
            }

            public List<MorProgPack[]> PassSecond
            {
                get { return passSecond; }
            }

            /// <summary>
            /// pass 0 builds both passes, pass 1 only the first, and any other value only the
            /// second.
            /// </summary>
            void ComputeSequences()
            {
                bool form1;  // generate Sequence for first pass
                             //     if pass = { 0, 1 } or second pass if pass = 2
                bool form2;  // generate Sequence for second pass if pass = { 0, 1 },
                             //     if pass = 2 there is no second pass of 2

                switch(pass)
                {
                    case 0:
                        form1 = true;
                        form2 = true;
                        break;
                    case 1:
                        form1 = true;
                        form2 = false;
                        break;
                    default:
                    case 2:
                        form1 = false;
                        form2 = true;
                        break;
                }


                // The first switch sets thin and the margin mode; the second builds the program
                // sets.
                switch(hmtOperator)
                {
                    case "Arcelli":
                    case "ArcelliPruned":
                    case "Levialdi":
                    case "LevialdiPruned":
                    default:
                        // ZIS versions of Arcelli and Levialdi
                        // and all other operator specifications
                        // are covered by thinning ZIS mode
                        thin = true;
                        break;

                    // Plain SKIZ switches to its own ZIS margin mode.
                    case "SKIZ":
                        thin = false;
                        SetMargMode(false, thin);
                        break;

                    case "Arcelli_AV4":
                    case "Arcelli_AV4Pruned":
                    case "Levialdi_AV4":
                    case "Levialdi_AV4Pruned":
                        // AV4 variants of Arcelli and Levialdi
                        thin = true;
                        SetMargMode(true, thin);
                        break;

                    case "SKIZ_AV4":
                        thin = false;
                        SetMargMode(true, thin);
                        break;
                }

                // Sequences built with active false are null; with pass 0 every sequence is built.
                // An operator not listed keeps the empty lists it started with, so no pass runs.
                switch(hmtOperator)
                {
                    // Same sequence as Arcelli.
                    case "MBuTest_1":
                        passFirst = MakeSimpleSequence(form1,
                                            HitOrMissElements.Arcelli1());
                        break;


                    case "Arcelli":
                        passFirst = MakeSimpleSequence(form1,
                                            HitOrMissElements.Arcelli1());
                        break;


                    // The thinning elements in the first pass, then the pruning elements in the
                    // second.
                    case "ArcelliPruned":
                        passFirst = MakeDoubleSequence(form1,
                                            HitOrMissElements.Arcelli1(),
                                            HitOrMissElements.Arcelli2());
                        passSecond = MakeDoubleSequence(form2,
                                            HitOrMissElements.Pruning1(),
                                            HitOrMissElements.Pruning2());
                        break;



                    case "Levialdi":
                        passFirst = MakeDoubleSequence(form1,
                                            HitOrMissElements.Levialdi1(),
                                            HitOrMissElements.Levialdi2());
                        break;


                    case "LevialdiPruned":
                        passFirst = MakeDoubleSequence(form1,
                                            HitOrMissElements.Levialdi1(),
                                            HitOrMissElements.Levialdi2());
                        passSecond = MakeDoubleSequence(form2,
                                            HitOrMissElements.Pruning1(),
                                            HitOrMissElements.Pruning2());
                        break;


                    // Runs SkizS in four orientations once as a preamble, then repeats
                    // isolated-point removal, the two D elements in four orientations each and
                    // pruning in four orientations: 13 program sets per round.
                    case "SKIZ":
                        preamble = MakeSimpleSequence(form1,
                                            HitOrMissElements.SkizS());
                        passFirst = MakeComplicatedSequence(form1,
                                            HitOrMissElements.SkizIsolated(),
                                            HitOrMissElements.SkizD1(),
                                            HitOrMissElements.SkizD2(),
                                            HitOrMissElements.SkizPruning());
                        break;



                    case "Arcelli_AV4":
                        passFirst = MakeDoubleSequence(form1,
                                            HitOrMissElements.Arcelli1(),
                                            HitOrMissElements.Arcelli2());
                        break;


                    case "Arcelli_AV4Pruned":
                        passFirst = MakeDoubleSequence(form1,
                                            HitOrMissElements.Arcelli1(),
                                            HitOrMissElements.Arcelli2());
                        passSecond = MakeDoubleSequence(form2,
                                            HitOrMissElements.Pruning1(),
                                            HitOrMissElements.Pruning2());
                        break;



                    case "Levialdi_AV4":
                        passFirst = MakeDoubleSequence(form1,
                                            HitOrMissElements.Levialdi1(),
                                            HitOrMissElements.Levialdi2());
                        break;


                    case "Levialdi_AV4Pruned":
                        passFirst = MakeDoubleSequence(form1,
                                            HitOrMissElements.Levialdi1(),
                                            HitOrMissElements.Levialdi2());
                        passSecond = MakeDoubleSequence(form2,
                                            HitOrMissElements.Pruning1(),
                                            HitOrMissElements.Pruning2());
                        break;


                    case "SKIZ_AV4":
                        preamble = MakeSimpleSequence(form1,
                                            HitOrMissElements.SkizS());
                        passFirst = MakeComplicatedSequence(form1,
                                            HitOrMissElements.SkizIsolated(),
                                            HitOrMissElements.SkizD1(),
                                            HitOrMissElements.SkizD2(),
                                            HitOrMissElements.SkizPruning());
                        break;

                    default:
                        break;
                }
            }




            /// <summary>
            /// One orientation only; returns null when inactive.
            /// </summary>
            List<MorProgPack[]> MakeSimpleElement(bool active,
                                                  OffsetListTwin proto)
            {
                if(active)
                {
                    List<OffsetListTwin> twins = new List<OffsetListTwin>();
                    twins.Add(proto);
                    return MakeTwinSections(twins);
                }
                else
                {
                    return null;
                }
            }


            /// <summary>
            /// The element in all four quarter-turn orientations; null when inactive.
            /// </summary>
            List<MorProgPack[]> MakeSimpleSequence(bool active,
                                                   OffsetListTwin proto)
            {
                if(active)
                {
                    List<OffsetListTwin> twins = new List<OffsetListTwin>();
                    TwinStar(proto, twins);

                    return MakeTwinSections(twins);
                }
                else
                {
                    return null;
                }
            }


            /// <summary>
            /// Interleaves the two elements: first, second, then each turned once, twice and three
            /// times, 8 twins in all.
            /// </summary>
            List<MorProgPack[]> MakeDoubleSequence(bool active,
                                                   OffsetListTwin first,
                                                   OffsetListTwin second)
            {
                if(active)
                {
                    List<OffsetListTwin> twins = new List<OffsetListTwin>();
                    TwinDoubleStar(first, second, twins);

                    return MakeTwinSections(twins);
                }
                else
                {
                    return null;
                }
            }


            /// <summary>
            /// One twin, then a double star, then a star: 1 + 8 + 4 = 13 twins.
            /// </summary>
            List<MorProgPack[]> MakeComplicatedSequence(bool active,
                                                        OffsetListTwin first,
                                                        OffsetListTwin secondPart1,
                                                        OffsetListTwin secondPart2,
                                                        OffsetListTwin third)
            {
                if(active)
                {
                    List<OffsetListTwin> twins = new List<OffsetListTwin>();
                    twins.Add(first);
                    TwinDoubleStar(secondPart1, secondPart2, twins);
                    TwinStar(third, twins);

                    return MakeTwinSections(twins);
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// Adds the prototype and its three further quarter turns.
            /// </summary>
            void TwinStar(OffsetListTwin proto,
                          List<OffsetListTwin> twins)
            {
                OffsetListTwin move = proto;
                twins.Add(move);

                for(int i = 0; i < 3; i++)
                {
                    move = move.RotateNormalToZ();
                    twins.Add(move);
                }
            }


            /// <summary>
            /// Adds both prototypes, then both turned by each further quarter turn, in alternating
            /// order.
            /// </summary>
            void TwinDoubleStar(OffsetListTwin proto1,
                                OffsetListTwin proto2,
                                List<OffsetListTwin> twins)
            {
                OffsetListTwin move1 = proto1;
                OffsetListTwin move2 = proto2;
                twins.Add(move1);
                twins.Add(move2);

                for(int i = 0; i < 3; i++)
                {
                    move1 = move1.RotateNormalToZ();
                    twins.Add(move1);
                    move2 = move2.RotateNormalToZ();
                    twins.Add(move2);
                }
            }


            /// <summary>
            /// For each twin, three programs from Clip cases 0, 1 and 2, matching MorphSweep2d's
            /// slots.
            /// </summary>
            List<MorProgPack[]> MakeTwinSections(List<OffsetListTwin> twins)
            {
                List<MorProgPack[]> mpps = new List<MorProgPack[]>();

                foreach(OffsetListTwin twin in twins)
                {
                    MorProgPack[] structurePack = new MorProgPack[numberOfSections];

                    for(int j = 0; j < numberOfSections; j++)
                    {
                        MorProgPack p = new MorProgPack();

                        // SkizZIS needs no dropped offsets. Every other mode keeps them so that
                        // edge lines can become nul programs.
                        switch(margMode)
                        {
                            case MorProgPack.HMTMargMode.SkizZIS:
                                p.MakeHitOrMissProg(twin.Clip(j, brick.borders), margMode, null, thin, brick);
                                break;

                            case MorProgPack.HMTMargMode.ThinZIS:
                            case MorProgPack.HMTMargMode.ThinAV4:
                            case MorProgPack.HMTMargMode.SkizAV4:
                            default:
                                OffsetListTwin removed;
                                OffsetListTwin inner = twin.Clip(j, brick.borders, out removed);
                                p.MakeHitOrMissProg(inner, margMode, removed, thin, brick);
                                break;
                        }
                        structurePack[j] = p;
                    }

                    mpps.Add(structurePack);
                }

                return mpps;
            }


            #region Sequences by HMTMask elements

            /// <summary>
            /// Hit-or-miss elements as (x, y) offsets, with y = -1 the previous line. Each pair
            /// joins a Zeros list and a Ones list.
            /// </summary>
            public static class HitOrMissElements
            {
                //  zeros, ones;
                public static OffsetListTwin Arcelli1()
                {
                    return new OffsetListTwin(Arcelli1Zeros(), Arcelli1Ones());
                }

                public static OffsetListTwin Arcelli2()
                {
                    return new OffsetListTwin(Arcelli2Zeros(), Arcelli2Ones());
                }

                public static OffsetListTwin Levialdi1()
                {
                    return new OffsetListTwin(Levialdi1Zeros(), Levialdi1Ones());
                }

                public static OffsetListTwin Levialdi2()
                {
                    return new OffsetListTwin(Levialdi2Zeros(), Levialdi2Ones());
                }

                public static OffsetListTwin Pruning1()
                {
                    return new OffsetListTwin(Pruning1Zeros(), Pruning1Ones());
                }

                public static OffsetListTwin Pruning2()
                {
                    return new OffsetListTwin(Pruning2Zeros(), Pruning2Ones());
                }

                public static OffsetListTwin SkizS()
                {
                    return new OffsetListTwin(SkizSZeros(), SkizSOnes());
                }

                public static OffsetListTwin SkizD1()
                {
                    return new OffsetListTwin(SkizD1Zeros(), SkizD1Ones());
                }

                public static OffsetListTwin SkizD2()
                {
                    return new OffsetListTwin(SkizD2Zeros(), SkizD2Ones());
                }

                public static OffsetListTwin SkizPruning()
                {
                    return new OffsetListTwin(SkizPruningZeros(), SkizPruningOnes());
                }

                public static OffsetListTwin SkizIsolated()
                {
                    return new OffsetListTwin(SkizIsolatedZeros(), SkizIsolatedOnes());
                }

                public static OffsetListTwin TestInner()
                {
                    return new OffsetListTwin(TestInnerPointZeros(), TestInnerPointOnes());
                }


                /// <summary>
                /// Arcelli1: Zeros above, above-right and right; Ones left and below.
                /// </summary>
                public static OffsetList Arcelli1Zeros()
                {
                    OffsetList offlist;

                    offlist = new OffsetList() { new Offset(0, -1, 0),
                                                 new Offset(1, -1, 0),
                                                 new Offset(1, 0, 0) };

                    return offlist;
                }


                public static OffsetList Arcelli1Ones()
                {
                    OffsetList offlist;

                    offlist = new OffsetList() { new Offset(-1, 0, 0),
                                                 new Offset(0, 1, 0) };

                    return offlist;
                }


                /// <summary>
                /// Arcelli2: Zeros in the whole right column; Ones left and upper-left.
                /// </summary>
                public static OffsetList Arcelli2Zeros()
                {
                    OffsetList offlist;

                    offlist = new OffsetList() { new Offset(1, -1, 0),
                                                 new Offset(1, 0, 0),
                                                 new Offset(1, 1, 0) };
                    return offlist;
                }


                public static OffsetList Arcelli2Ones()
                {
                    OffsetList offlist = new OffsetList() 
                                                { new Offset(-1, -1, 0),
                                                  new Offset(-1, 0, 0) };
                    return offlist;
                }


                /// <summary>
                /// Levialdi1 shares Arcelli2's Zeros and takes the whole left column as Ones. Each
                /// call builds new lists.
                /// </summary>
                public static OffsetList Levialdi1Zeros()
                {
                    return Arcelli2Zeros();
                }


                public static OffsetList Levialdi1Ones()
                {
                    OffsetList offlist;

                    offlist = new OffsetList() { new Offset(-1, -1, 0),
                                                 new Offset(-1, 0, 0),
                                                 new Offset(-1, 1, 0) };
                    return offlist;
                }


                /// <summary>
                /// Levialdi2 is identical to Arcelli1.
                /// </summary>
                public static OffsetList Levialdi2Zeros()
                {
                    return Arcelli1Zeros();
                    
                }


                public static OffsetList Levialdi2Ones()
                {
                    return Arcelli1Ones();
                }


                /// <summary>
                /// Pruning1: five Zeros in the upper row and at both sides; one One below.
                /// </summary>
                public static OffsetList Pruning1Zeros()
                {
                    OffsetList offlist;

                    offlist = new OffsetList() { new Offset(-1, -1, 0),
                                                 new Offset(-1, 0, 0),
                                                 new Offset(0, -1, 0),
                                                 new Offset(1, -1, 0),
                                                 new Offset(1, 0, 0) };
                    return offlist;
                }


                public static OffsetList Pruning1Ones()
                {
                    OffsetList offlist;

                    offlist = new OffsetList() { new Offset(0, 1, 0) };

                    return offlist;
                }


                /// <summary>
                /// Pruning2: five Zeros in the upper row and the right column; one One at the lower
                /// left.
                /// </summary>
                public static OffsetList Pruning2Zeros()
                {
                    OffsetList offlist;

                    offlist = new OffsetList() { new Offset(-1, -1, 0),
                                                 new Offset(0, -1, 0),
                                                 new Offset(1, -1, 0),
                                                 new Offset(1, 0, 0),
                                                 new Offset(1, 1, 0) };

                    return offlist;
                }


                public static OffsetList Pruning2Ones()
                {
                    OffsetList offlist;

                    offlist = new OffsetList() { new Offset(-1, 1, 0) };

                    return offlist;
                }


                /// <summary>
                /// SkizS: Zeros at the centre and the three points below; one One above.
                /// </summary>
                public static OffsetList SkizSZeros()
                {
                    OffsetList offlist;

                    offlist = new OffsetList() { new Offset(0, 0, 0),
                                                 new Offset(-1, 1, 0),
                                                 new Offset(0, 1, 0),
                                                 new Offset(1, 1, 0) };

                    return offlist;
                }


                public static OffsetList SkizSOnes()
                {
                    OffsetList offlist;

                    offlist = new OffsetList() { new Offset(0,  -1, 0) };

                    return offlist;
                }


                /// <summary>
                /// SkizD1 shares SkizS's Zeros and has the whole upper row as Ones.
                /// </summary>
                public static OffsetList SkizD1Zeros()
                {
                    return SkizSZeros();
                }


                public static OffsetList SkizD1Ones()
                {
                    OffsetList offlist;

                    offlist = new OffsetList() { new Offset(-1, -1, 0),
                                                 new Offset(0, -1, 0),
                                                 new Offset(1, -1, 0) };

                    return offlist;
                }


                /// <summary>
                /// SkizD2: Zeros at the centre, right, above and above-right; Ones as in Arcelli1.
                /// </summary>
                public static OffsetList SkizD2Zeros()
                {
                    OffsetList offlist;

                    offlist = new OffsetList() { new Offset(0, -1, 0),
                                                 new Offset(1, -1, 0),
                                                 new Offset(0, 0, 0),
                                                 new Offset(1, 0, 0) };

                    return offlist;
                }


                public static OffsetList SkizD2Ones()
                {
                    return Arcelli1Ones();
                }


                /// <summary>
                /// SkizPruning: Zeros at the centre and below; Ones above, left and right.
                /// </summary>
                public static OffsetList SkizPruningZeros()
                {
                    OffsetList offlist;

                    offlist = new OffsetList() { new Offset(0, 0, 0),
                                                 new Offset(0, 1, 0) };

                    return offlist;
                }


                public static OffsetList SkizPruningOnes()
                {
                    OffsetList offlist;

                    offlist = new OffsetList() { new Offset(0,  -1, 0),
                                                 new Offset(-1,  0, 0),
                                                 new Offset(1,  0, 0) };

                    return offlist;
                }


                /// <summary>
                /// SkizIsolated: a Zero at the centre and Ones at all four direct neighbours.
                /// </summary>
                public static OffsetList SkizIsolatedZeros()
                {
                    OffsetList offlist;

                    offlist = new OffsetList() { new Offset(0, 0, 0) };

                    return offlist;
                }


                public static OffsetList SkizIsolatedOnes()
                {
                    OffsetList offlist;

                    offlist = new OffsetList() { new Offset(0, -1, 0),
                                                 new Offset(-1,  0, 0),
                                                 new Offset(1,  0, 0),
                                                 new Offset(0, 1, 0) };

                    return offlist;
                }


                /// <summary>
                /// TestInner: no Zeros and a single One at the centre.
                /// </summary>
                public static OffsetList TestInnerPointZeros()
                {
                    OffsetList offlist = new OffsetList();

                    return offlist;
                }


                public static OffsetList TestInnerPointOnes()
                {
                    OffsetList offlist = new OffsetList() { new Offset(0, 0, 0) };

                    return offlist;
                }
            }

            #endregion
        }


        #endregion
    }
}
