/*
 * Performs small-neighbourhood morphology on image lines. Grey-level erosion and dilation take a
 * min or a max over cells of a 3x3 neighbourhood chosen by a structuring-element code. The public
 * entry unwraps the embedded line pointers and dispatches to the byte, ushort or float overload by
 * their runtime type. That overload looks up a left-edge, a right-edge and a centre kernel in
 * static delegate tables and walks lines y0..y1, applying them to an above, middle and below line.
 * Binary work uses bit-packed uint lines: a descriptor turns pixel ranges into word and bit
 * indices, and a three-line window keeps shifted copies so a pixel's nine neighbours share one bit
 * position in nine buffers. Structuring elements are sets of indices 0 to 8 in a row-major 3x3
 * grid, which can be trimmed by row or column.
 */
namespace Zenlelio.Micro.Processing.Primitives {
    using System;
    using System.Collections.Generic;
    using Zenlelio.Micro.Processing.Ipp;

    /// <summary>
    ///		Performs morphologic operations of six kinds:
    /// 	clean, spur, remove, staightlines, thicken, shrink
    /// 	on binary images.
    /// </summary>
    internal partial class MorphologyImplementation2d {
        #region Structure Basic
        private partial class StructureBasic {
            /// <summary>
            /// An element with no index list counts as an octagon. The Remove helpers enumerate
            /// pointIndices with foreach, so they need an element that has a list.
            /// </summary>
            public bool IsOctagon {
                get {
                    return (pointIndices == null);
                }
            }

            /// <summary>
            /// Returns the element's own array rather than a copy, so writing into the result
            /// changes this element.
            /// </summary>
            public int[] PointIndices() {
                return pointIndices;
            }

            /// <summary>
            /// Indices are row-major in the 3x3 grid, with index / 3 giving the row and index % 3
            /// the column. Dropping row 0 removes indices 0, 1 and 2.
            /// </summary>
            public StructureBasic RemoveTop() {
                return Remove(false, 0);
            }

            /// <summary>
            /// Drops row 2, that is indices 6, 7 and 8.
            /// </summary>
            public StructureBasic RemoveBottom() {
                return Remove(false, 2);
            }

            /// <summary>
            /// Drops column 0, that is indices 0, 3 and 6. For a cross {1, 3, 4, 5, 7} this leaves
            /// {1, 4, 5, 7}.
            /// </summary>
            public StructureBasic RemoveLeft() {
                return Remove(true, 0);
            }

            /// <summary>
            /// Drops column 2, that is indices 2, 5 and 8. The cross {1, 3, 4, 5, 7} becomes {1, 3,
            /// 4, 7}.
            /// </summary>
            public StructureBasic RemoveRight() {
                return Remove(true, 2);
            }

            /// <summary>
            /// Keeps every index whose row (column false) or column (column true) differs from
            /// which, in its original order. The result is a new element and the receiver is left
            /// unchanged. If the chosen row or column holds no indices, the result has the same
            /// indices.
            /// </summary>
            private StructureBasic Remove(bool column, int which) {
                List<int> points = new List<int>();
                foreach (int index in pointIndices) {
                    if (column) {
                        // Column test: index % 3 is 0 for the left column and 2 for the right one.
                        if (index % 3 != which)
                            points.Add(index);
                    } else {
                        // Row test: index / 3 is 0 for the top row and 2 for the bottom one.
                        if (index / 3 != which)
                            points.Add(index);
                    }
               }
                // The result always carries a non-null array, so IsOctagon is false for it even
                // when every index was removed.
                return new StructureBasic { pointIndices = points.ToArray() };
            }
        }
        #endregion

        #region PackedLineDescriptor
        /// <summary>
        /// Describes one packed binary line of pixelLength pixels in word and bit terms, together
        /// with an inclusive valid pixel range inside it. Pixel p lies in word p / WSIZE at bit p %
        /// WSIZE, all indices zero-based.
        /// </summary>
        private class PackedLineDescriptor {
            int pixelLength;				// nr pf pixels in real mage
            int firstWordIndex;				// index of first valid word in line
            int lastWordIndex;				// index of last valid word in line
            int lastBitIndex;				// index of last valid bit in line
            /// <summary>
            /// x0 and x1 given to SetLeftAndRightMargin are stored here unchanged; the four valid
            /// word and bit fields below are derived from them.
            /// </summary>
            int firstValidPixel;			// first pixel of valid data in real image (not including border, 0 <= ? <= width-1)
            int lastValidPixel;				// last pixel of valid data in real image
            int firstValidWordIndex;		// first word containing valid data in real image
            int firstValidBitIndex;			// first bit in this word
            int lastValidWordIndex;			// last word containing valid data in real image
            int lastValidBitIndex;			// .... and last bit in this word

            /// <summary>
            /// The line's words run from 0 to (pixelLength - 1) / WSIZE. If WSIZE is 32, a line of
            /// 100 pixels spans words 0 to 3, and its last pixel is bit 3 of word 3. The
            /// valid-range fields stay zero until SetLeftAndRightMargin is called.
            /// </summary>
            public PackedLineDescriptor(int pixelLength) {
                this.pixelLength = pixelLength;
                firstWordIndex = 0;
                lastWordIndex = (this.pixelLength - 1) / WSIZE;
                lastBitIndex = (this.pixelLength -1) % WSIZE;
            }

            public int PixelLength {
                get {
                    return pixelLength;
                }
            }
            /// <summary>
            /// x0 and x1 are inclusive pixel positions, converted with the same division and
            /// remainder as in the constructor. If WSIZE is 32, x0 = 1 and x1 = 98 give valid words
            /// 0 to 3, first bit 1 and last bit 2. These valid word indices bound the shift loops
            /// of NeighbouredInput.
            /// </summary>
            public void SetLeftAndRightMargin(int x0, int x1) {
                firstValidPixel = x0;
                lastValidPixel = x1;
                firstValidWordIndex = firstValidPixel / WSIZE;
                firstValidBitIndex = firstValidPixel % WSIZE;
                lastValidWordIndex = lastValidPixel / WSIZE;
                lastValidBitIndex = lastValidPixel % WSIZE;
            }

            /// <summary>
            /// Returns the pixel positions last passed to SetLeftAndRightMargin, or zero for both
            /// before any call.
            /// </summary>
            public void GetFirstAndLastValidPixel(out int first, out int last) {
                first = firstValidPixel;
                last = lastValidPixel;
            }

            /// <summary>
            /// The valid words bound which words the shift loops compute. The line's own word range
            /// bounds from where a neighbouring word's carry bit may still be read.
            /// </summary>
            public void FirstLastAndLineWords(out int firstValidWord,
                                              out int lastValidWord,
                                              out int firstWordInLine,
                                              out int lastWordInLine) {
                firstValidWord = firstValidWordIndex;
                lastValidWord = lastValidWordIndex;
                firstWordInLine = firstWordIndex;
                lastWordInLine = lastWordIndex;
            }

            /// <summary>
            /// Returns only the line's full word range, 0 to (pixelLength - 1) / WSIZE, whatever
            /// the margins are.
            /// </summary>
            public void FirstAndLastLineWords(out int firstWordInLine, out int lastWordInLine) {
                firstWordInLine = firstWordIndex;
                lastWordInLine = lastWordIndex;
            }

            /// <summary>
            /// Returns both ends of the valid range as word and bit pairs, as computed by
            /// SetLeftAndRightMargin.
            /// </summary>
            public void FirstAndLastWordAndBit(out int firstword, out int firstbit, out int lastword, out int lastbit) {
                firstword = firstValidWordIndex;
                firstbit = firstValidBitIndex;
                lastword = lastValidWordIndex;
                lastbit = lastValidBitIndex;
            }

        }
        #endregion

        #region NeighbouredStructure
        /// <summary>
        /// Keeps a sliding window of three packed lines. For each line it also keeps one copy
        /// shifted to give left neighbours and one shifted to give right neighbours, so a pixel and
        /// its eight neighbours lie at one word and bit position across nine buffers. The six
        /// shifted buffers are supplied by the caller and reused. The centre lines are the caller's
        /// own line pointers, not copies.
        /// </summary>
        private class NeighbouredInput {
            /// <summary>
            /// Row-major 3x3 table with entry 3 * row + column. Column 0 is the left-neighbour
            /// copy, 1 the line itself and 2 the right-neighbour copy; rows 0 to 2 are the window's
            /// lines in order.
            /// </summary>
            private unsafe uint*[] neighbourData = new uint*[9]; // put together each time line data are changed 
            /// <summary>
            /// Lets NeighbourData rebuild the table once after any number of SetLine or
            /// RotateLinesUp calls, instead of after each one.
            /// </summary>
            private bool dataWereChanged;					        // set true if line data where changes

            // the data of the lines just above, just below and on the same line
            private unsafe uint*[] leftcol = new uint*[3];		// the left neighbours for three input lines
            private unsafe uint*[] rightcol = new uint*[3];		// the right neighbours for three input lines
            private unsafe uint*[] centercol = new uint*[3];	// the lines themselves

            // it may seem to be more elegant to use three NeighbouredInputLined.
            // but then i need 8 x 3 pointers instead of 18 x 1, AND
            // i shold need three times as much memcpy's on RotateLinesUp.
            // So i prefer what i do
            //
            // changed: no SetLines suffices, slightly more comfortable interface

            public unsafe NeighbouredInput(uint* [] auxlines) {
                // get the pointers to the auxiliary lines
                leftcol[0] = auxlines[0];
                leftcol[1] = auxlines[1];
                leftcol[2] = auxlines[2];

                // auxlines entries 3 to 5 become the right-neighbour buffers and entries 0 to 2
                // the left ones, so at least six are needed. Each must be as long as a packed
                // line. The centre pointers stay null until SetLine fills each row.
                rightcol[0] = auxlines[3];
                rightcol[1] = auxlines[4];
                rightcol[2] = auxlines[5];
                // Table entries stay null until the first read of NeighbourData after a SetLine.
                for (int i = 0; i < 9; ++i)
                    neighbourData[i] = null;
            }

            /// <summary>
            /// Always returns the same array object and overwrites its entries in place when
            /// rebuilding. A caller must read this property again after SetLine or RotateLinesUp to
            /// get the pointers updated.
            /// </summary>
            public unsafe uint* [] NeighbourData {
                get {
                    if (dataWereChanged) {
                        MakeNewNeighbourData();
                        dataWereChanged = false;
                    }
                    return neighbourData;
                }
            }
            
            /// <summary>
            /// lineOfThree picks row 0, 1 or 2. Both shifted copies are computed immediately from
            /// line, so line must already hold its final data. Later writes to it show through the
            /// centre column but not the shifted buffers. Only words in the descriptor's valid
            /// range are written to the buffers.
            /// </summary>
            public unsafe void SetLine(int lineOfThree, uint* line, PackedLineDescriptor descriptor) {
                centercol[lineOfThree] = line;
                LineOfLeftNeighbours(line, leftcol[lineOfThree], descriptor);
                LineOfRightNeighbours(line, rightcol[lineOfThree], descriptor);
                dataWereChanged = true;
            }

            /// <summary>
            /// Moves the window down one image line: rows 1 and 2 become rows 0 and 1. The old row
            /// 0's three pointers go to row 2, so its buffers are reused without allocating. Row 2
            /// still shows the old top line's data until the caller calls SetLine(2, ...).
            /// </summary>
            public unsafe void RotateLinesUp() {
                uint* auxline = centercol[0];
                uint* leftline = leftcol[0];
                uint* rightline = rightcol[0];
                for (int i = 0;  i < 2; ++i) {
                    centercol[i] = centercol[i + 1];
                    leftcol[i] = leftcol[i + 1];
                    rightcol[i] = rightcol[i + 1];
                }
                centercol[2] = auxline;
                leftcol[2] = leftline;
                rightcol[2] = rightline;
                dataWereChanged = true;
           }

            /// <summary>
            /// Copies the current per-row pointers into the 3x3 table. NeighbourData calls it only
            /// when the change flag is set.
            /// </summary>
            private unsafe void MakeNewNeighbourData() {
                for (int line = 0; line < 3; ++line) {
                    neighbourData[3 * line]     = leftcol[line];
                    neighbourData[3 * line + 1] = centercol[line];
                    neighbourData[3 * line + 2] = rightcol[line];
                }
                dataWereChanged = false;
            }


            /// <summary>
            /// Shifts the line right by one bit across word boundaries. Each dest word is its
            /// source word shifted right, with the lowest bit of the preceding word entering as the
            /// top bit. For example, source 0x80000001 after a word ending in 1 gives 0xC0000000.
            /// The carry bit arrives from the preceding word at the top, so pixels run from the top
            /// bit down and each position ends up holding its left neighbour.
            /// </summary>
            private static unsafe void LineOfLeftNeighbours(uint* source,
                                                            uint* dest,
                                                            PackedLineDescriptor descriptor) {
                int firstValidWord, lastValidWord, firstWordInLine, lastWordInLine;
                // get the index of first and last valid word (is this the right terminology?)
                // of source and dest lines
                descriptor.FirstLastAndLineWords(out firstValidWord,
                    out lastValidWord,
                    out firstWordInLine,
                    out lastWordInLine);
                for (int wordindex = firstValidWord; wordindex <= lastValidWord; ++wordindex) {
                    uint a = source[wordindex] >> 1;
                    // The carry is read from any word inside the line, even one before the valid
                    // range. The line's first word gets a zero carried in, as for a pixel outside
                    // the image.
                    if (wordindex > firstWordInLine)
                        a = a | (source[wordindex - 1] << 31);
                    dest[wordindex] = a;
                }
            }

            /// <summary>
            /// Mirror of LineOfLeftNeighbours: shifts left by one bit, with the top bit of the
            /// following word entering as the lowest bit. Source 0x80000001 before a word whose top
            /// bit is set gives 0x00000003. Each position then holds its right neighbour's value,
            /// and the line's last word gets a zero carried in.
            /// </summary>
            private static unsafe void LineOfRightNeighbours(uint* source, uint* dest, PackedLineDescriptor descriptor) {
                int firstValidWord, lastValidWord, firstWordInLine, lastWordInLine;
                // get the index of first and last valid word (is this the right terminology?)
                // of source and dest lines
                descriptor.FirstLastAndLineWords(out firstValidWord,
                    out lastValidWord,
                    out firstWordInLine,
                    out lastWordInLine);
                for (int wordindex = firstValidWord; wordindex <= lastValidWord; ++wordindex) {
                    uint a = source[wordindex] << 1;
                    if (wordindex < lastWordInLine)
                        a = a | (source[wordindex + 1] >> 31);
                    dest[wordindex] = a;
                }
            }
        }
        #endregion

        #region Gray2dKernel
        private static partial class Gray2dKernel {

            /// <summary>
            /// Delegate tables indexed first by structuring-element code, then 0 for erosion or 1
            /// for dilation. The edge tables have a third index: 0 for the left-edge kernel and 1
            /// for the right-edge one. The Select functions read them.
            /// </summary>
            private static KernLeftRightByte[,,] leftRightBytes;
            private static KernCenterByte[,] centerBytes;
            private static KernLeftRightWord[,,] leftRightWords;
            private static KernCenterWord[,] centerWords;
            private static KernLeftRightFloat[,,] leftRightFloats;
            private static KernCenterFloat[,] centerFloats;
            
            /// <summary>
            /// inplines, outlines and empty must all be of one kind, 8-bit, 16-bit or float; any
            /// other mix throws ArgumentException. Each embedded array is copied into a fresh
            /// raw-pointer array on every call before the typed overload runs.
            /// </summary>
            public static unsafe void KernelOperatorGray2d(bool dilate, int structElementCode,
                                                           EmbdPtr[] inplines, EmbdPtr[] outlines,
                                                           EmbdPtr empty,
                                                           int x0, int x1, int y0, int y1,
                                                           bool[] fixedEdges,
                                                           GrayLineCallBack callBack) {

                if (inplines is EmbdPtr8[] && outlines is EmbdPtr8[] && empty is EmbdPtr8) {
                    byte*[] inPtrs = DecodePtrArray(inplines as EmbdPtr8[]);
                    byte*[] outPtrs = DecodePtrArray(outlines as EmbdPtr8[]);
                    byte* empPtr = (empty as EmbdPtr8).Get();
                    KernelOperatorGray2d(dilate, structElementCode, inPtrs, outPtrs, empPtr,
                                         x0, x1, y0, y1, fixedEdges, callBack);
                }
                else if (inplines is EmbdPtr16[] && outlines is EmbdPtr16[] && empty is EmbdPtr16) {
                    ushort*[] inPtrs = DecodePtrArray(inplines as EmbdPtr16[]);
                    ushort*[] outPtrs = DecodePtrArray(outlines as EmbdPtr16[]);
                    ushort* empPtr = (empty as EmbdPtr16).Get();
                    KernelOperatorGray2d(dilate, structElementCode, inPtrs, outPtrs, empPtr,
                                         x0, x1, y0, y1, fixedEdges, callBack);
                }
                else if (inplines is EmbdPtrFloat[] && outlines is EmbdPtrFloat[] && empty is EmbdPtrFloat) {
                    float*[] inPtrs = DecodePtrArray(inplines as EmbdPtrFloat[]);
                    float*[] outPtrs = DecodePtrArray(outlines as EmbdPtrFloat[]);
                    float* empPtr = (empty as EmbdPtrFloat).Get();
                    KernelOperatorGray2d(dilate, structElementCode, inPtrs, outPtrs, empPtr,
                                         x0, x1, y0, y1, fixedEdges, callBack);
                }
                else
                    throw new ArgumentException();
            }

            //
            // now the different implementations:
            //
            public static unsafe void KernelOperatorGray2d(bool dilate, int structElementCode,
                                                           byte*[] inplines, byte*[] outlines,
                                                           byte* empty,
                                                           int x0, int x1, int y0, int y1,
                                                           bool[] fixedEdges,
                                                           GrayLineCallBack callBack) {

                KernLeftRightByte left, right;
                KernCenterByte center;
                // Selects the min (erosion) or max (dilation) kernels for the element. A code
                // outside the tables throws IndexOutOfRangeException.
                SelectKernelFunctions(dilate, structElementCode, out left, out right, out center);
                byte* aboveLine = null;
                byte* middleLine = null;
                byte* belowLine = null;
                byte* outLine = null;
                // Each output row is written while inplines[line] is still to be read as the above
                // line of the next row. So outlines must be separate buffers for every row to see
                // unmodified input.
                for (int line = y0; line <= y1; ++line) {
                    // fixedEdges[1] fixes the top edge: the first row uses the empty line in place
                    // of a row above y0, and its values enter the min or max like any other row.
                    // Without it, inplines[y0 - 1] is read and must exist. fixedEdges[3] does the
                    // same at the bottom, replacing inplines[y1 + 1].
                    if (line == y0 && fixedEdges[1]) {
                        aboveLine = empty;
                        middleLine = inplines[y0];
                        belowLine = (y0 == y1 && fixedEdges[3]) ? empty : inplines[y0 + 1];
                    } else if (line == y1 && fixedEdges[3]) {
                        aboveLine = inplines[y1 - 1];
                        middleLine = inplines[y1];
                        belowLine = empty;
                    } else {
                        aboveLine = inplines[line - 1];
                        middleLine = inplines[line];
                        belowLine = inplines[line + 1];
                    }
                    // Output rows are indexed the same as input rows, so outlines must cover y0 to
                    // y1.
                    outLine = outlines[line];
                    // get the value for the left-most (x0) and right-most (x1) pixel
                    // if these pixels are subject to some kind of special treatement.
                    int x = x0;
                    int xx = x1;
                    // fixedEdges[2] fixes the left edge: pixel x0 goes to the left kernel, which
                    // reads no column x0 - 1, and the centre run starts one later. fixedEdges[0]
                    // fixes the right edge at x1 in the same way. Example: x0 = 0, x1 = 9 with
                    // both fixed gives left at 0, right at 9 and centre over 1 to 8. Without fixed
                    // sides, the centre kernel reads columns x0 - 1 and x1 + 1.
                    if (fixedEdges[2]) {
                        left(x, aboveLine, middleLine, belowLine, outLine);
                        ++x;
                    }
                    if (fixedEdges[0]) {
                        right(xx, aboveLine, middleLine, belowLine, outLine);
                        --xx;
                    }
                    // Take x0 = x1 = 5 with both sides fixed: both edge kernels write pixel 5, the
                    // right one last, and the centre range 6 to 4 is empty.
                    center(x, xx, aboveLine, middleLine, belowLine, outLine);
                    // Called once per finished row with the full x0..x1 range, whatever the edge
                    // trimming, the row index, and that row's input and output lines.
                    if (callBack!= null)
                        callBack.DoInOutPair(x0, x1, line, middleLine, outLine);
                }
            }

            //
            // Words:
            //
            public static unsafe void KernelOperatorGray2d(bool dilate, int structElementCode,
                                                           ushort*[] inplines, ushort*[] outlines,
                                                           ushort* empty,
                                                           int x0, int x1, int y0, int y1,
                                                           bool[] fixedEdges,
                                                           GrayLineCallBack callBack) {

                KernLeftRightWord left, right;
                KernCenterWord center;
                // Same row selection, edge trimming and callback as the byte overload, on 16-bit
                // lines.
                SelectKernelFunctions(dilate, structElementCode, out left, out right, out center);
                ushort* aboveLine = null;
                ushort* middleLine = null;
                ushort* belowLine = null;
                ushort* outLine = null;
                for (int line = y0; line <= y1; ++line) {
                    // As for bytes, a top edge that is not fixed makes this read inplines[y0 - 1],
                    // and a bottom edge that is not fixed makes it read inplines[y1 + 1].
                    if (line == y0 && fixedEdges[1]) {
                        aboveLine = empty;
                        middleLine = inplines[y0];
                        belowLine = (y0 == y1 && fixedEdges[3]) ? empty : inplines[y0 + 1];
                    } else if (line == y1 && fixedEdges[3]) {
                        aboveLine = inplines[y1 - 1];
                        middleLine = inplines[y1];
                        belowLine = empty;
                    } else {
                        aboveLine = inplines[line - 1];
                        middleLine = inplines[line];
                        belowLine = inplines[line + 1];
                    }
                    outLine = outlines[line];
                    // get the value for the left-most (x0) and right-most (x1) pixel
                    // if these pixels are subject to some kind of special treatement.
                    int x = x0;
                    int xx = x1;
                    // Left side at x0 is fixed by fixedEdges[2] and right side at x1 by
                    // fixedEdges[0]; the centre covers the rest.
                    if (fixedEdges[2]) {
                        left(x, aboveLine, middleLine, belowLine, outLine);
                        ++x;
                    }
                    if (fixedEdges[0]) {
                        right(xx, aboveLine, middleLine, belowLine, outLine);
                        --xx;
                    }
                    center(x, xx, aboveLine, middleLine, belowLine, outLine);
                    if (callBack != null)
                        callBack.DoInOutPair(x0, x1, line, middleLine, outLine);
                }
            }

            public static unsafe void KernelOperatorGray2d(bool dilate, int structElementCode,
                                                           float*[] inplines, float*[] outlines,
                                                           float* empty,
                                                           int x0, int x1, int y0, int y1,
                                                           bool[] fixedEdges,
                                                           GrayLineCallBack callBack) {

                KernLeftRightFloat left, right;
                KernCenterFloat center;
                // Same row selection, edge trimming and callback as the byte overload, on float
                // lines.
                SelectKernelFunctions(dilate, structElementCode, out left, out right, out center);
                float* aboveLine = null;
                float* middleLine = null;
                float* belowLine = null;
                float* outLine = null;
                for (int line = y0; line <= y1; ++line) {
                    if (line == y0 && fixedEdges[1]) {
                        aboveLine = empty;
                        middleLine = inplines[y0];
                        belowLine = (y0 == y1 && fixedEdges[3]) ? empty : inplines[y0 + 1];
                    } else if (line == y1 && fixedEdges[3]) {
                        aboveLine = inplines[y1 - 1];
                        middleLine = inplines[y1];
                        belowLine = empty;
                    } else {
                        aboveLine = inplines[line - 1];
                        middleLine = inplines[line];
                        belowLine = inplines[line + 1];
                    }
                    outLine = outlines[line];
                    // get the value for the left-most (x0) and right-most (x1) pixel
                    // if these pixels are subject to some kind of special treatement.
                    int x = x0;
                    int xx = x1;
                    // Edge handling matches the other overloads: index 2 is the left side and
                    // index 0 the right side.
                    if (fixedEdges[2]) {
                        left(x, aboveLine, middleLine, belowLine, outLine);
                        ++x;
                    }
                    if (fixedEdges[0]) {
                        right(xx, aboveLine, middleLine, belowLine, outLine);
                        --xx;
                    }
                    center(x, xx, aboveLine, middleLine, belowLine, outLine);
                    if (callBack != null)
                        callBack.DoInOutPair(x0, x1, line, middleLine, outLine);
                }
            }

            /// <summary>
            /// Copies each embedded pointer out into a raw pointer array of equal length; an empty
            /// input gives an empty array.
            /// </summary>
            private static unsafe byte*[] DecodePtrArray(EmbdPtr8[] ptrArray){
                int sz = ptrArray.Length;
                byte*[] resultArray = new byte*[sz];
                for (int i = 0; i < sz; i++) {
                    resultArray[i] = ptrArray[i].Get();
                }
                return resultArray;
            }

            /// <summary>
            /// 16-bit counterpart of the byte decoder.
            /// </summary>
            private static unsafe ushort*[] DecodePtrArray(EmbdPtr16[] ptrArray) {
                int sz = ptrArray.Length;
                ushort*[] resultArray = new ushort*[sz];
                for (int i = 0; i < sz; i++) {
                    resultArray[i] = ptrArray[i].Get();
                }
                return resultArray;
            }

            /// <summary>
            /// Float counterpart of the byte decoder.
            /// </summary>
            private static unsafe float*[] DecodePtrArray(EmbdPtrFloat[] ptrArray) {
                int sz = ptrArray.Length;
                float*[] resultArray = new float*[sz];
                for (int i = 0; i < sz; i++) {
                    resultArray[i] = ptrArray[i].Get();
                }
                return resultArray;
            }

            //
            // This simply chooses the correct kernel row for the requested operations
            //
            private static void SelectKernelFunctions(bool dilate, int structElementCode,
                                                      out KernLeftRightByte left, out KernLeftRightByte right,
                                                      out KernCenterByte center) {
                // Maps the flag to the middle table index: 1 selects dilation (max) kernels and 0
                // erosion (min).
                int erosion_dilation = dilate ? 1 : 0;
                left = leftRightBytes[structElementCode, erosion_dilation, 0];
                right = leftRightBytes[structElementCode, erosion_dilation, 1];
                center = centerBytes[structElementCode, erosion_dilation];
            }

            private static void SelectKernelFunctions(bool dilate, int structElementCode,
                                                      out KernLeftRightWord left, out KernLeftRightWord right,
                                                      out KernCenterWord center) {
                int erosion_dilation = dilate ? 1 : 0;
                    // Same lookup as for bytes, in the ushort tables.
                    left = leftRightWords[structElementCode, erosion_dilation, 0];
                    right = leftRightWords[structElementCode, erosion_dilation, 1];
                    center = centerWords[structElementCode, erosion_dilation];
            }

            static void SelectKernelFunctions(bool dilate, int structElementCode,
                                              out KernLeftRightFloat left, out KernLeftRightFloat right,
                                              out KernCenterFloat center) {
                int erosion_dilation = dilate ? 1 : 0;
                    // Same lookup as for bytes, in the float tables.
                    left = leftRightFloats[structElementCode, erosion_dilation, 0];
                    right = leftRightFloats[structElementCode, erosion_dilation, 1];
                    center = centerFloats[structElementCode, erosion_dilation];
            }


            //
            //	This is now the set of kernel functions.
            //
            private static unsafe void HorizMinLeftByte(int index, byte* top, byte* mid, byte* bot, byte* result) {
                // The horizontal element is the row mid[at - 1] to mid[at + 1]. The left-edge
                // variant leaves out column at - 1, so pixel x0 takes the minimum of itself and
                // its right neighbour: 7 and 4 give 4.
                int at = index;
                result[at] = Math.Min(mid[at], mid[at + 1]);
            }
            private static unsafe void HorizMinCenterByte(int start, int stop, byte* top, byte* mid, byte* bot, byte* result) {
                // Erosion with the 1x3 horizontal element: each result is the minimum of the pixel
                // and its two row neighbours, so 9, 2, 5 gives 2. top and bot are not read.
                for (int at = start; at <= stop; ++at) {
                    byte c = Math.Min(mid[at - 1], mid[at]);
                    result[at] = Math.Min(c, mid[at + 1]);
                }
            }
            private static unsafe void HorizMinRightByte(int index, byte* top, byte* mid, byte* bot, byte* result) {
                // The right-edge variant leaves out column at + 1.
                int at = index;
                result[at] = Math.Min(mid[at - 1], mid[at]);
            }
            private static unsafe void Diag1MinLeftByte(int index, byte* top, byte* mid, byte* bot, byte* result) {
                // Diag1 covers the top-right, centre and bottom-left cells. At the left edge, the
                // bottom-left cell in column at - 1 is left out.
                int at = index;
                result[at] = Math.Min(top[at + 1], mid[at]);
            }
            private static unsafe void Diag1MinCenterByte(int start, int stop, byte* top, byte* mid, byte* bot, byte* result) {
                // Minimum along the diagonal from top[at + 1] through mid[at] to bot[at - 1]: 6,
                // 8, 2 gives 2.
                for (int at = start; at <= stop; ++at) {
                    byte c = Math.Min(top[at + 1], mid[at]);
                    result[at] = Math.Min(c, bot[at - 1]);
                }
            }
            private static unsafe void Diag1MinRightByte(int index, byte* top, byte* mid, byte* bot, byte* result) {
                // At the right edge, the top-right cell in column at + 1 is left out.
                int at = index;
                result[at] = Math.Min(bot[at - 1], mid[at]);
            }
            private static unsafe void VertiMinLeftByte(int index, byte* top, byte* mid, byte* bot, byte* result) {
                // The vertical element reads only column at, so its left and right variants
                // compute the same value as the centre kernel.
                int at = index;
                byte c = Math.Min(top[at], mid[at]);
                result[at] = Math.Min(c, bot[at]);
            }
            private static unsafe void VertiMinCenterByte(int start, int stop, byte* top, byte* mid, byte* bot, byte* result) {
                // Minimum of the column of three: 8 above, 3 at the pixel and 6 below give 3.
                for (int at = start; at <= stop; ++at) {
                    byte c = Math.Min(top[at], mid[at]);
                    result[at] = Math.Min(c, bot[at]);
                }
            }
            private static unsafe void VertiMinRightByte(int index, byte* top, byte* mid, byte* bot, byte* result) {
                int at = index;
                byte c = Math.Min(top[at], mid[at]);
                result[at] = Math.Min(c, bot[at]);
            }
            private static unsafe void Diag2MinLeftByte(int index, byte* top, byte* mid, byte* bot, byte* result) {
                int at = index;
                // Diag2 runs from top-left to bottom-right. At the left edge, top[at - 1] is left
                // out.
                result[at] = Math.Min(bot[at + 1], mid[at]);
            }
            private static unsafe void Diag2MinCenterByte(int start, int stop, byte* top, byte* mid, byte* bot, byte* result) {
                // Minimum of top[at - 1], mid[at] and bot[at + 1].
                for (int at = start; at <= stop; ++at) {
                    byte c = Math.Min(top[at - 1], mid[at]);
                    result[at] = Math.Min(c, bot[at + 1]);
                }
            }
            private static unsafe void Diag2MinRightByte(int index, byte* top, byte* mid, byte* bot, byte* result) {
                int at = index;
                // At the right edge, bot[at + 1] is left out.
                result[at] = Math.Min(top[at - 1], mid[at]);
            }
            private static unsafe void CrossMinLeftByte(int index, byte* top, byte* mid, byte* bot, byte* result) {
                // The cross has five cells: the full column plus the two row neighbours. The left
                // variant drops mid[at - 1], leaving four.
                int at = index;
                byte c = Math.Min(top[at], bot[at]);
                c = Math.Min(c, mid[at]);
                result[at] = Math.Min(c, mid[at + 1]);
            }
            private static unsafe void CrossMinCenterByte(int start, int stop, byte* top, byte* mid, byte* bot, byte* result) {
                // Example: top 6, bot 9 and row 4, 7, 5 give 4.
                for (int at = start; at <= stop; ++at) {
                    byte c = Math.Min(top[at], bot[at]);
                    c = Math.Min(c, mid[at - 1]);
                    c = Math.Min(c, mid[at]);
                    result[at] = Math.Min(c, mid[at + 1]);
                }
            }
            private static unsafe void CrossMinRightByte(int index, byte* top, byte* mid, byte* bot, byte* result) {
                // The right variant drops mid[at + 1].
                int at = index;
                byte c = Math.Min(top[at], bot[at]);
                c = Math.Min(c, mid[at - 1]);
                result[at] = Math.Min(c, mid[at]);
            }
            private static unsafe void SquarMinLeftByte(int index, byte* top, byte* mid, byte* bot, byte* result) {
                // The square element at the left edge reads columns at and at + 1, six cells in
                // all.
                int at = index;
                byte c = Math.Min(top[at], bot[at]);
                c = Math.Min(c, mid[at]);
                c = Math.Min(c, top[at + 1]);
                c = Math.Min(c, bot[at + 1]);
                result[at] = Math.Min(c, mid[at + 1]);
            }
            private static unsafe void SquarMinCenterByte(int start, int stop, byte* top, byte* mid, byte* bot, byte* result) {
                // Uses sliding column minima: c holds the minimum of column at - 1 and c2 that of
                // column at. Each step computes only column at + 1 as c3, combines the three, then
                // moves c2 into c and c3 into c2, costing four comparisons per pixel instead of
                // eight. Column minima 5, 3, 7, 2 from start - 1 give result[start] = 3 and
                // result[start + 1] = 2. Columns start - 1 and start are read even when stop <
                // start.
                int at = start;
                byte middleValue;
                byte c = Math.Min(top[at - 1], bot[at - 1]);
                c = Math.Min(c, mid[at - 1]);
                byte c2 = Math.Min(top[at], bot[at]);
                c2 = Math.Min(c2, mid[at]);
                // at already equals start here; the loop continues from it.
                at = start;
                for (; at <= stop; ++at) {
                    middleValue = Math.Min(c, c2);
                    byte c3 = Math.Min(top[at + 1], bot[at + 1]);
                    c3 = Math.Min(c3, mid[at + 1]);
                    result[at] = Math.Min(middleValue, c3);
                    c = c2;
                    c2 = c3;
                }
            }
            private static unsafe void SquarMinRightByte(int index, byte* top, byte* mid, byte* bot, byte* result) {
                // The square element at the right edge reads columns at - 1 and at.
                int at = index;
                byte c = Math.Min(top[at - 1], bot[at - 1]);
                c = Math.Min(c, mid[at - 1]);
                c = Math.Min(c, top[at]);
                c = Math.Min(c, bot[at]);
                result[at] = Math.Min(c, mid[at]);
            }

            // functions for Max
            private static unsafe void HorizMaxLeftByte(int index, byte* top, byte* mid, byte* bot, byte* result) {
                // The dilation kernels have the same shapes and edge variants as the erosion ones,
                // with Math.Max in place of Math.Min, so a brighter neighbour spreads into the
                // pixel: 7 and 4 give 7.
                int at = index;
                result[at] = Math.Max(mid[at], mid[at + 1]);
            }
            private static unsafe void HorizMaxCenterByte(int start, int stop, byte* top, byte* mid, byte* bot, byte* result) {
                for (int at = start; at <= stop; ++at) {
                    // Maximum of the pixel and its two row neighbours: 9, 2, 5 gives 9.
                    byte c = Math.Max(mid[at - 1], mid[at]);
                    result[at] = Math.Max(c, mid[at + 1]);
                }
            }
            private static unsafe void HorizMaxRightByte(int index, byte* top, byte* mid, byte* bot, byte* result) {
                int at = index;
                result[at] = Math.Max(mid[at - 1], mid[at]);
            }
            private static unsafe void Diag1MaxLeftByte(int index, byte* top, byte* mid, byte* bot, byte* result) {
                int at = index;
                // Left-edge diagonal without bot[at - 1].
                result[at] = Math.Max(top[at + 1], mid[at]);
            }
            private static unsafe void Diag1MaxCenterByte(int start, int stop, byte* top, byte* mid, byte* bot, byte* result) {
                for (int at = start; at <= stop; ++at) {
                    // Maximum along top[at + 1], mid[at] and bot[at - 1].
                    byte c = Math.Max(top[at + 1], mid[at]);
                    result[at] = Math.Max(c, bot[at - 1]);
                }
            }
            private static unsafe void Diag1MaxRightByte(int index, byte* top, byte* mid, byte* bot, byte* result) {
                int at = index;
                result[at] = Math.Max(bot[at - 1], mid[at]);
            }
            private static unsafe void VertiMaxLeftByte(int index, byte* top, byte* mid, byte* bot, byte* result) {
                int at = index;
                // As with the minimum, the vertical element reads no horizontal neighbours, so
                // edge and centre kernels agree.
                byte c = Math.Max(top[at], mid[at]);
                result[at] = Math.Max(c, bot[at]);
            }
            private static unsafe void VertiMaxCenterByte(int start, int stop, byte* top, byte* mid, byte* bot, byte* result) {
                for (int at = start; at <= stop; ++at) {
                    byte c = Math.Max(top[at], mid[at]);
                    result[at] = Math.Max(c, bot[at]);
                }
            }
            private static unsafe void VertiMaxRightByte(int index, byte* top, byte* mid, byte* bot, byte* result) {
                int at = index;
                byte c = Math.Max(top[at], mid[at]);
                result[at] = Math.Max(c, bot[at]);
            }
            private static unsafe void Diag2MaxLeftByte(int index, byte* top, byte* mid, byte* bot, byte* result) {
                int at = index;
                result[at] = Math.Max(bot[at + 1], mid[at]);
            }
            private static unsafe void Diag2MaxCenterByte(int start, int stop, byte* top, byte* mid, byte* bot, byte* result) {
                for (int at = start; at <= stop; ++at) {
                    // Maximum of top[at - 1], mid[at] and bot[at + 1].
                    byte c = Math.Max(top[at - 1], mid[at]);
                    result[at] = Math.Max(c, bot[at + 1]);
                }
            }
            private static unsafe void Diag2MaxRightByte(int index, byte* top, byte* mid, byte* bot, byte* result) {
                int at = index;
                result[at] = Math.Max(top[at - 1], mid[at]);
            }
            private static unsafe void CrossMaxLeftByte(int index, byte* top, byte* mid, byte* bot, byte* result) {
                int at = index;
                // Four-cell cross at the left edge, without mid[at - 1].
                byte c = Math.Max(top[at], bot[at]);
                c = Math.Max(c, mid[at]);
                result[at] = Math.Max(c, mid[at + 1]);
            }
            private static unsafe void CrossMaxCenterByte(int start, int stop, byte* top, byte* mid, byte* bot, byte* result) {
                for (int at = start; at <= stop; ++at) {
                    // Five-cell cross maximum: top 6, bot 9 and row 4, 7, 5 give 9.
                    byte c = Math.Max(top[at], bot[at]);
                    c = Math.Max(c, mid[at - 1]);
                    c = Math.Max(c, mid[at]);
                    result[at] = Math.Max(c, mid[at + 1]);
                }
            }
            private static unsafe void CrossMaxRightByte(int index, byte* top, byte* mid, byte* bot, byte* result) {
                int at = index;
                byte c = Math.Max(top[at], bot[at]);
                c = Math.Max(c, mid[at - 1]);
                result[at] = Math.Max(c, mid[at]);
            }
            private static unsafe void SquarMaxLeftByte(int index, byte* top, byte* mid, byte* bot, byte* result) {
                int at = index;
                // Six cells from columns at and at + 1.
                byte c = Math.Max(top[at], bot[at]);
                c = Math.Max(c, mid[at]);
                c = Math.Max(c, top[at + 1]);
                c = Math.Max(c, bot[at + 1]);
                result[at] = Math.Max(c, mid[at + 1]);
            }
            private static unsafe void SquarMaxCenterByte(int start, int stop, byte* top, byte* mid, byte* bot, byte* result) {
                int at = start;
                byte middleValue;
                // Same sliding scheme with column maxima. With maxima 5, 3, 7, 2 from start - 1,
                // both result[start] and result[start + 1] are 7.
                byte c = Math.Max(top[at - 1], bot[at - 1]);
                c = Math.Max(c, mid[at - 1]);
                byte c2 = Math.Max(top[at], bot[at]);
                c2 = Math.Max(c2, mid[at]);
                at = start;
                for (; at <= stop; ++at) {
                    middleValue = Math.Max(c, c2);
                    byte c3 = Math.Max(top[at + 1], bot[at + 1]);
                    c3 = Math.Max(c3, mid[at + 1]);
                    result[at] = Math.Max(middleValue, c3);
                    c = c2;
                    c2 = c3;
                }
            }
            private static unsafe void SquarMaxRightByte(int index, byte* top, byte* mid, byte* bot, byte* result) {
                int at = index;
                // Six cells from columns at - 1 and at.
                byte c = Math.Max(top[at - 1], bot[at - 1]);
                c = Math.Max(c, mid[at - 1]);
                c = Math.Max(c, top[at]);
                c = Math.Max(c, bot[at]);
                result[at] = Math.Max(c, mid[at]);
            }
            //
            //	The word-based functions
            //
            private static unsafe void HorizMinLeftWord(int index, ushort* top, ushort* mid, ushort* bot, ushort* result) {
                // The 16-bit kernels repeat the byte ones on ushort. Math.Min has a ushort
                // overload, so the result needs no cast back.
                int at = index;
                result[at] = Math.Min(mid[at], mid[at + 1]);
            }
            private static unsafe void HorizMinCenterWord(int start, int stop, ushort* top, ushort* mid, ushort* bot, ushort* result) {
                // Minimum over mid[at - 1], mid[at] and mid[at + 1] for each pixel from start to
                // stop inclusive.
                for (int at = start; at <= stop; ++at) {
                    ushort c = Math.Min(mid[at - 1], mid[at]);
                    result[at] = Math.Min(c, mid[at + 1]);
                }
            }
            private static unsafe void HorizMinRightWord(int index, ushort* top, ushort* mid, ushort* bot, ushort* result) {
                // Right-edge row minimum without mid[at + 1].
                int at = index;
                result[at] = Math.Min(mid[at - 1], mid[at]);
            }
            private static unsafe void Diag1MinLeftWord(int index, ushort* top, ushort* mid, ushort* bot, ushort* result) {
                // Left-edge diagonal without bot[at - 1].
                int at = index;
                result[at] = Math.Min(top[at + 1], mid[at]);
            }
            private static unsafe void Diag1MinCenterWord(int start, int stop, ushort* top, ushort* mid, ushort* bot, ushort* result) {
                for (int at = start; at <= stop; ++at) {
                    // Minimum along top[at + 1], mid[at] and bot[at - 1].
                    ushort c = Math.Min(top[at + 1], mid[at]);
                    result[at] = Math.Min(c, bot[at - 1]);
                }
            }
            private static unsafe void Diag1MinRightWord(int index, ushort* top, ushort* mid, ushort* bot, ushort* result) {
                int at = index;
                // Right-edge diagonal without top[at + 1].
                result[at] = Math.Min(bot[at - 1], mid[at]);
            }
            private static unsafe void VertiMinLeftWord(int index, ushort* top, ushort* mid, ushort* bot, ushort* result) {
                int at = index;
                // Column minimum, identical in the left, centre and right variants.
                ushort c = Math.Min(top[at], mid[at]);
                result[at] = Math.Min(c, bot[at]);
            }
            private static unsafe void VertiMinCenterWord(int start, int stop, ushort* top, ushort* mid, ushort* bot, ushort* result) {
                for (int at = start; at <= stop; ++at) {
                    ushort c = Math.Min(top[at], mid[at]);
                    result[at] = Math.Min(c, bot[at]);
                }
            }
            private static unsafe void VertiMinRightWord(int index, ushort* top, ushort* mid, ushort* bot, ushort* result) {
                int at = index;
                ushort c = Math.Min(top[at], mid[at]);
                result[at] = Math.Min(c, bot[at]);
            }
            private static unsafe void Diag2MinLeftWord(int index, ushort* top, ushort* mid, ushort* bot, ushort* result) {
                int at = index;
                // Left-edge Diag2 without top[at - 1].
                result[at] = Math.Min(bot[at + 1], mid[at]);
            }
            private static unsafe void Diag2MinCenterWord(int start, int stop, ushort* top, ushort* mid, ushort* bot, ushort* result) {
                for (int at = start; at <= stop; ++at) {
                    // Minimum of top[at - 1], mid[at] and bot[at + 1].
                    ushort c = Math.Min(top[at - 1], mid[at]);
                    result[at] = Math.Min(c, bot[at + 1]);
                }
            }
            private static unsafe void Diag2MinRightWord(int index, ushort* top, ushort* mid, ushort* bot, ushort* result) {
                int at = index;
                // Right-edge Diag2 without bot[at + 1].
                result[at] = Math.Min(top[at - 1], mid[at]);
            }
            private static unsafe void CrossMinLeftWord(int index, ushort* top, ushort* mid, ushort* bot, ushort* result) {
                int at = index;
                // Four-cell cross at the left edge, without mid[at - 1].
                ushort c = Math.Min(top[at], bot[at]);
                c = Math.Min(c, mid[at]);
                result[at] = Math.Min(c, mid[at + 1]);
            }
            private static unsafe void CrossMinCenterWord(int start, int stop, ushort* top, ushort* mid, ushort* bot, ushort* result) {
                for (int at = start; at <= stop; ++at) {
                    // Five-cell cross minimum over the column and both row neighbours.
                    ushort c = Math.Min(top[at], bot[at]);
                    c = Math.Min(c, mid[at - 1]);
                    c = Math.Min(c, mid[at]);
                    result[at] = Math.Min(c, mid[at + 1]);
                }
            }
            private static unsafe void CrossMinRightWord(int index, ushort* top, ushort* mid, ushort* bot, ushort* result) {
                int at = index;
                // Four-cell cross at the right edge, without mid[at + 1].
                ushort c = Math.Min(top[at], bot[at]);
                c = Math.Min(c, mid[at - 1]);
                result[at] = Math.Min(c, mid[at]);
            }
            private static unsafe void SquarMinLeftWord(int index, ushort* top, ushort* mid, ushort* bot, ushort* result) {
                int at = index;
                // Six-cell square at the left edge from columns at and at + 1, matching
                // SquarMinLeftByte.
                ushort c = Math.Min(top[at], bot[at]);
                c = Math.Min(c, mid[at]);
                c = Math.Min(c, top[at + 1]);
                c = Math.Min(c, bot[at + 1]);
                result[at] = Math.Min(c, mid[at + 1]);
            }
        }
        #endregion
    }
}
