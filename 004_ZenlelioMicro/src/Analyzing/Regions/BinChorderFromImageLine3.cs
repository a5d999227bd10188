/*
 * Splits image rows into chords, which are runs of columns where three aligned grayscale images
 * (8-bit, 16-bit or float) all pass their threshold tests. Initialize stores the images and
 * thresholds and brings every threshold pair into low-then-high order. It also records in a
 * three-bit code which pairs arrived reversed; a reversed pair means that image's pixel must fall
 * outside its range instead of inside it. Each Line2Chords overload reads this shared state and
 * scans either the whole row or only the frame's runs for that row. It writes alternating start
 * and end columns into a caller-supplied ChordBin array that ends with an int.MaxValue sentinel,
 * so Initialize must succeed before any scan.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
    using System.Collections.Generic;
    using CyriTix;
    using CyriTix.Primitives;

    /// <summary>
    /// 使用三图像三阈值方式进行二值化.
    /// </summary>
    internal class BinChorderFromImageLine3 : BinChorderFromImageLineBase, IBinChorderBase
    {
        /// <summary>
        /// Set only by Initialize; image1 alone is handed to the base Initialize and checked for
        /// its pixel type.
        /// </summary>
        private Image2d image1, image2, image3;
        /// <summary>
        /// Lower bounds, kept as doubles and truncated to int by the integer scans. After Initialize each
        /// one is no greater than its matching upper bound, unless a NaN was passed in.
        /// </summary>
        private double fthresholdLow1, fthresholdLow2, fthresholdLow3;
        /// <summary>
        /// Upper bounds, paired by index with the lower bounds; in every scan a pixel equal to
        /// either bound of a pair counts as inside that pair's range.
        /// </summary>
        private double fthresholdHigh1, fthresholdHigh2, fthresholdHigh3;
        /// <summary>
        /// Bits 0, 1 and 2 record whether pair 1, 2 or 3 arrived with its high below its low. A set
        /// bit makes that image's test select pixels outside the stored range. Every Line2Chords
        /// overload switches on this once per scanned run, not once per pixel.
        /// </summary>
        private InsideRangeCode insideRangeCode;

        /// <summary>
        /// Reports the row width held by the base class plus two. Line2Chords writes at most one boundary
        /// per scanned column, then a closing end for a stretch reaching the run's end, then the
        /// sentinel.
        /// </summary>
        public int ChordBufferLength
        {
            get
            {
                return this.Width + 2;
            }
        }

        #region 实现 IBinChorder 成员

        /// <summary>
        /// True only once Cury has moved past Height; a Cury equal to Height still counts as not
        /// ended.
        /// </summary>
        public bool IsEnd
        {
            get
            {
                return Cury > Height;
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="image1">image1.</param>
        /// <param name="image2">image2.</param>
        /// <param name="image3">image3.</param>
        /// <param name="thresholdLow1">thresholdLow1.</param>
        /// <param name="thresholdLow2">thresholdLow2.</param>
        /// <param name="thresholdLow3">thresholdLow3.</param>
        /// <param name="thresholdHigh1">thresholdHigh1.</param>
        /// <param name="thresholdHigh2">thresholdHigh2.</param>
        /// <param name="thresholdHigh3">thresholdHigh3.</param>
        /// <param name="frame">The frame.</param>
        /// <returns>是否成功.</returns>
        public bool Initialize(Image2d image1, Image2d image2, Image2d image3,
            double thresholdLow1, double thresholdLow2, double thresholdLow3,
            double thresholdHigh1, double thresholdHigh2, double thresholdHigh3,
            MeasureFrame frame)
        {
            // The base class is set up from image1 and the frame before the pixel type is checked.
            // An unsupported type therefore returns false after that setup, but before any field
            // of this class changes.
            Initialize(image1, frame);

            // Only image1's pixel type decides support. Gray8, Gray16 and Gray32f correspond to
            // the byte, ushort and float overloads of Line2Chords.
            switch (image1.PixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                case PixelType.Gray32Float:
                    break;
                // On this return the images, thresholds and code from any earlier successful call
                // stay in place.
                default:
                    return false;
            }

            // The images are stored as given; only the threshold pairs are adjusted below.
            this.image1 = image1;
            this.image2 = image2;
            this.image3 = image3;
            // The raw thresholds are stored first, because the reversal bits are computed from
            // them before any pair is reordered.
            this.fthresholdLow1 = thresholdLow1;
            this.fthresholdLow2 = thresholdLow2;
            this.fthresholdLow3 = thresholdLow3;
            this.fthresholdHigh1 = thresholdHigh1;
            this.fthresholdHigh2 = thresholdHigh2;
            this.fthresholdHigh3 = thresholdHigh3;

            // Builds the reversal code: each pair whose high lies strictly below its low sets its
            // bit. Example: low1 = 200 and high1 = 50, with pairs 2 and 3 in order, gives code 1,
            // which is c001. Equal bounds are not reversed, so low = high = 80 selects exactly the
            // value 80.
            int code = 0;
            // Pair 3 takes bit 2, the leftmost digit in the member names, so a name such as c110
            // reads pair 3, pair 2, pair 1 from left to right.
            code |= this.fthresholdHigh3 < this.fthresholdLow3 ? 1 << 2 : 0;
            code |= this.fthresholdHigh2 < this.fthresholdLow2 ? 1 << 1 : 0;
            code |= this.fthresholdHigh1 < this.fthresholdLow1 ? 1 << 0 : 0;
            // The cast always lands on a named member, since three bits can only give 0 to 7.
            this.insideRangeCode = (InsideRangeCode)code;
            // The scans expect low to be at most high in every pair, so each reversed pair is
            // passed to Common.Swap while the code keeps the fact of the reversal. Continuing the
            // example, c001 turns pair 1 into low1 = 50 and high1 = 200. The scans then select
            // image1 values below 50 or above 200, so the endpoints 50 and 200 themselves are not
            // selected. c000 has no case because nothing needs reordering.
            switch (this.insideRangeCode)
            {
                case InsideRangeCode.c001:
                    Common.Swap(ref this.fthresholdLow1, ref this.fthresholdHigh1);
                    break;
                case InsideRangeCode.c010:
                    Common.Swap(ref this.fthresholdLow2, ref this.fthresholdHigh2);
                    break;
                // Pairs 1 and 2 are both reversed. The two swaps touch separate fields, so their
                // order does not matter.
                case InsideRangeCode.c011:
                    Common.Swap(ref this.fthresholdLow1, ref this.fthresholdHigh1);
                    Common.Swap(ref this.fthresholdLow2, ref this.fthresholdHigh2);
                    break;
                // Only pair 3 reversed: for example, low3 = 900 and high3 = 100 becomes 100 to 900
                // and then selects image3 values below 100 or above 900.
                case InsideRangeCode.c100:
                    Common.Swap(ref this.fthresholdLow3, ref this.fthresholdHigh3);
                    break;
                case InsideRangeCode.c101:
                    Common.Swap(ref this.fthresholdLow1, ref this.fthresholdHigh1);
                    Common.Swap(ref this.fthresholdLow3, ref this.fthresholdHigh3);
                    break;
                case InsideRangeCode.c110:
                    Common.Swap(ref this.fthresholdLow2, ref this.fthresholdHigh2);
                    Common.Swap(ref this.fthresholdLow3, ref this.fthresholdHigh3);
                    break;
                // All three are reversed, so after reordering, a pixel counts only when every
                // image misses its range.
                case InsideRangeCode.c111:
                    Common.Swap(ref this.fthresholdLow1, ref this.fthresholdHigh1);
                    Common.Swap(ref this.fthresholdLow2, ref this.fthresholdHigh2);
                    Common.Swap(ref this.fthresholdLow3, ref this.fthresholdHigh3);
                    break;
            }

            // True means the thresholds and insideRangeCode read by every Line2Chords overload are
            // now set.
            return true;
        }

        #endregion

        /// <summary>
        /// Scans row Cury of the three images into chords with the Line2Chords overload of the
        /// first image's pixel type, hands the row index out through cury and moves on to the next
        /// row. A row at or past Height gives only the int.MaxValue marker.
        /// </summary>
        public unsafe int NextChords(ChordBin[] chords, out int cury)
        {
            cury = Cury;
            int count = 0;
            if (cury < Height)
            {
                image1.BeginAccess();
                image2.BeginAccess();
                image3.BeginAccess();
                try
                {
                    byte* line1 = (byte*)image1.GetDataBufferAtOffset() + (long)cury * image1.Stride;
                    byte* line2 = (byte*)image2.GetDataBufferAtOffset() + (long)cury * image2.Stride;
                    byte* line3 = (byte*)image3.GetDataBufferAtOffset() + (long)cury * image3.Stride;
                    switch (image1.PixelType)
                    {
                        case PixelType.Gray8:
                            count = Line2Chords(line1, line2, line3, cury, Width, Height, chords);
                            break;
                        case PixelType.Gray16:
                            count = Line2Chords((ushort*)line1, (ushort*)line2, (ushort*)line3, cury, Width, Height, chords);
                            break;
                        case PixelType.Gray32Float:
                            count = Line2Chords((float*)line1, (float*)line2, (float*)line3, cury, Width, Height, chords);
                            break;
                        default:
                            chords[0].X = int.MaxValue;
                            break;
                    }
                }
                finally
                {
                    image3.EndAccess();
                    image2.EndAccess();
                    image1.EndAccess();
                }
            }
            else
            {
                chords[0].X = int.MaxValue;
            }

            Cury = cury + 1;
            return count;
        }

        /// <summary>
        /// <para>cury处于整个图像中该处理的行号 </para>
        /// </summary>
        private unsafe int Line2Chords(byte* line1, byte* line2, byte* line3, int cury1, int width, int height, ChordBin[] chords)
        {
            // Thresholds are truncated toward zero for integer comparison; for example, 99.9
            // becomes 99 and -0.5 becomes 0. Byte pixels widen to int, so a bound outside 0 to 255
            // passes or fails every pixel on its side: a low of -5 lets every value through at the
            // bottom.
            int threshold = (int)this.fthresholdLow1;
            int threshold2 = (int)this.fthresholdLow2;
            int threshold3 = (int)this.fthresholdLow3;
            int thresholdhigh = (int)this.fthresholdHigh1;
            int thresholdhigh2 = (int)this.fthresholdHigh2;
            int thresholdhigh3 = (int)this.fthresholdHigh3;

            // chordnum counts the boundaries written so far and is also the next free slot. first
            // and last bound the half-open column range [first, last) being scanned: the whole row
            // [0, width), unless the frame supplies narrower runs.
            int chordnum = 0;
            int first = 0;
            int last = width;
            // pixel holds the previous column's state and inside holds the current one. Both start
            // false, so the first selected column is always written as a start and the entries
            // alternate start, end, start, end.
            bool pixel = false;
            bool inside = false;

            // With a measurement frame, only the runs the frame holds for this row are scanned.
            // The frame is indexed by cury1 before the height check below.
            if (this.FrameChordHarp != null)
            {
                List<Chord1d> runs = this.FrameChordHarp[cury1];
                // A row the frame does not cover produces no chords: just the sentinel in slot 0,
                // with 0 returned.
                if (runs == null)
                {
                    chords[chordnum].X = int.MaxValue;
                    return chordnum;
                }

                // Each run's boundaries are appended after those of the previous run in the same
                // array, so when the runs are in ascending order, the output stays sorted too.
                int countRunS = runs.Count;
                for (int run = 0; run < countRunS; run++)
                {
                    // Start and End give the half-open run [Start, End). Columns index the row
                    // pointers directly, so all three pointers must share the column origin that
                    // the frame's runs use.
                    Chord1d rect = runs[run];
                    first = rect.Start;
                    last = runs[run].End;

                    //行内容范围[first1，last1),里面有这样若干chord[first1,chordlast1)[chordfirst1,chordlast1).....

                    if (cury1 < height)
                    {
                        // The height check sits inside the run loop, so a row at or past height
                        // still walks its run list but scans nothing. The state resets for every
                        // run, so a stretch reaching the end of one run is closed there and never
                        // merged with the next. Example: runs [0,4) and [4,8), fully selected,
                        // give 0, 4, 4, 8 rather than 0, 8.
                        pixel = false;
                        inside = false;
                        // The switch sits outside the column loop, so the reversal choice is made
                        // once per run instead of once per pixel.
                        switch (this.insideRangeCode)
                        {
                            // #0 0 0
                            case InsideRangeCode.c000:
                                // No pair reversed: a pixel counts only when each of the three
                                // images lies within its inclusive range.
                                while (first < last)
                                {
                                    // Example with 50 to 200 for all three pairs: pixel values
                                    // 120, 90 and 210 fail on image3, so inside is false; the &&
                                    // chain stops at the first failing comparison.
                                    inside = threshold <= line1[first] && line1[first] <= thresholdhigh
                                        && threshold2 <= line2[first] && line2[first] <= thresholdhigh2
                                        && threshold3 <= line3[first] && line3[first] <= thresholdhigh3;
                                    // Only changes of state are written. A change from false to
                                    // true records a start; a change from true to false records
                                    // the end, one past the last selected column. Example over
                                    // columns 0 to 5 with inside 0 1 1 0 1 1: writes 1, 3 and 4.
                                    if (inside != pixel)
                                    {
                                        chords[chordnum++].X = first;
                                        pixel = inside;
                                    }

                                    first++;
                                }
                                break;

                            // #0 0 1
                            case InsideRangeCode.c001:
                                // Image1 reversed: its pixel must lie below low1 or above high1,
                                // while images 2 and 3 stay inside their ranges.
                                while (first < last)
                                {
                                    // The two strict comparisons are the exact negation of the
                                    // inclusive test for integer values. Example with low1 = 50
                                    // and high1 = 200: image1 values 49 and 201 pass, while 50 and
                                    // 200 fail.
                                    inside = (threshold > line1[first] || line1[first] > thresholdhigh)
                                        && (threshold2 <= line2[first] && line2[first] <= thresholdhigh2)
                                        && (threshold3 <= line3[first] && line3[first] <= thresholdhigh3);
                                    if (inside != pixel)
                                    {
                                        chords[chordnum++].X = first;
                                        pixel = inside;
                                    }

                                    first++;
                                }
                                break;

                            // #0 1 0
                            case InsideRangeCode.c010:
                                // Image2 reversed: images 1 and 3 inside, image2 below low2 or
                                // above high2.
                                while (first < last)
                                {
                                    inside = (threshold <= line1[first] && line1[first] <= thresholdhigh)
                                        && (threshold2 > line2[first] || line2[first] > thresholdhigh2)
                                        && (threshold3 <= line3[first] && line3[first] <= thresholdhigh3);
                                    if (inside != pixel)
                                    {
                                        chords[chordnum++].X = first;
                                        pixel = inside;
                                    }

                                    first++;
                                }
                                break;

                            // #0 1 1
                            case InsideRangeCode.c011:
                                // Images 1 and 2 must both fall outside their ranges while image3
                                // lies inside.
                                while (first < last)
                                {
                                    inside = (threshold > line1[first] || line1[first] > thresholdhigh)
                                        && (threshold2 > line2[first] || line2[first] > thresholdhigh2)
                                        && (threshold3 <= line3[first] && line3[first] <= thresholdhigh3);
                                    if (inside != pixel)
                                    {
                                        chords[chordnum++].X = first;
                                        pixel = inside;
                                    }

                                    first++;
                                }
                                break;

                            // #1 0 0
                            case InsideRangeCode.c100:
                                // Only image3 reversed; images 1 and 2 must still lie inside their
                                // ranges.
                                while (first < last)
                                {
                                    inside = (threshold <= line1[first] && line1[first] <= thresholdhigh)
                                        && (threshold2 <= line2[first] && line2[first] <= thresholdhigh2)
                                        && (threshold3 > line3[first] || line3[first] > thresholdhigh3);
                                    if (inside != pixel)
                                    {
                                        chords[chordnum++].X = first;
                                        pixel = inside;
                                    }

                                    first++;
                                }
                                break;

                            // #1 0 1
                            case InsideRangeCode.c101:
                                // Images 1 and 3 must fall outside their ranges while image2 lies
                                // inside.
                                while (first < last)
                                {
                                    inside = (threshold > line1[first] || line1[first] > thresholdhigh)
                                        && (threshold2 <= line2[first] && line2[first] <= thresholdhigh2)
                                        && (threshold3 > line3[first] || line3[first] > thresholdhigh3);
                                    if (inside != pixel)
                                    {
                                        chords[chordnum++].X = first;
                                        pixel = inside;
                                    }

                                    first++;
                                }
                                break;

                            // #1 1 0
                            case InsideRangeCode.c110:
                                // Image1 inside its range, images 2 and 3 outside theirs.
                                while (first < last)
                                {
                                    inside = (threshold <= line1[first] && line1[first] <= thresholdhigh)
                                        && (threshold2 > line2[first] || line2[first] > thresholdhigh2)
                                        && (threshold3 > line3[first] || line3[first] > thresholdhigh3);
                                    if (inside != pixel)
                                    {
                                        chords[chordnum++].X = first;
                                        pixel = inside;
                                    }

                                    first++;
                                }
                                break;

                            // #1 1 1
                            case InsideRangeCode.c111:
                                // All reversed: a pixel counts only if it misses all three ranges,
                                // so lying inside any one range excludes it.
                                while (first < last)
                                {
                                    inside = (threshold > line1[first] || line1[first] > thresholdhigh)
                                        && (threshold2 > line2[first] || line2[first] > thresholdhigh2)
                                        && (threshold3 > line3[first] || line3[first] > thresholdhigh3);
                                    if (inside != pixel)
                                    {
                                        chords[chordnum++].X = first;
                                        pixel = inside;
                                    }

                                    first++;
                                }
                                break;
                        }

                        // inside still holds the last column's state, and first now equals last.
                        // If inside is true, the stretch ran to the run's end and last is written
                        // as its end. Continuing the earlier example, the trailing 1 at column 5
                        // adds 6, giving 1, 3, 4, 6, that is chords [1,3) and [4,6). An empty run
                        // leaves inside false and writes nothing.
                        if (inside)
                        {
                            chords[chordnum++].X = first;  //最后一个“游程”单外写                                 
                        }
                    }
                }

                // One sentinel per row, after all runs. It is not counted in the returned value,
                // which is always even, since every start written gets a matching end.
                chords[chordnum].X = int.MaxValue;      //后导        一行只有一个哨兵       
                // The boundary count: pairs (chords[2k].X, chords[2k+1].X) for k from 0 up to half
                // the count are the selected chords, each half-open.
                return chordnum;
            }

            // Without a frame, the whole row [0, width) is scanned as one run.
            pixel = false;
            inside = false;
            // Rows at or past height are not scanned; they yield only the sentinel, with 0
            // returned.
            if (cury1 < height)
            {
                switch (this.insideRangeCode)
                {
                    // #0 0 0
                    case InsideRangeCode.c000:
                        // Same tests as the frame path, written as a for loop; on exit, first
                        // equals width, which the closing step below relies on.
                        for (; first < last; first++)
                        {
                            // Example with 10 to 60 for every pair: values 10, 60 and 35 all pass,
                            // because both bounds are inclusive.
                            inside = threshold <= line1[first] && line1[first] <= thresholdhigh
                                && threshold2 <= line2[first] && line2[first] <= thresholdhigh2
                                && threshold3 <= line3[first] && line3[first] <= thresholdhigh3;
                            // Example across a row of width 5 with inside 1 1 0 0 1: writes 0 at
                            // column 0, 2 at column 2 and 4 at column 4.
                            if (inside != pixel)
                            {
                                chords[chordnum++].X = first;
                                pixel = inside;
                            }
                        }
                        break;

                    // #0 0 1
                    case InsideRangeCode.c001:
                        for (; first < last; first++)
                        {
                            // With pair 1 reordered from 60 and 10 to 10 and 60, image1 values 9
                            // or 61 pass, while 10 through 60 fail.
                            inside = (threshold > line1[first] || line1[first] > thresholdhigh)
                                && (threshold2 <= line2[first] && line2[first] <= thresholdhigh2)
                                && (threshold3 <= line3[first] && line3[first] <= thresholdhigh3);
                            if (inside != pixel)
                            {
                                chords[chordnum++].X = first;
                                pixel = inside;
                            }
                        }
                        break;

                    // #0 1 0
                    case InsideRangeCode.c010:
                        for (; first < last; first++)
                        {
                            inside = (threshold <= line1[first] && line1[first] <= thresholdhigh)
                                && (threshold2 > line2[first] || line2[first] > thresholdhigh2)
                                && (threshold3 <= line3[first] && line3[first] <= thresholdhigh3);
                            if (inside != pixel)
                            {
                                chords[chordnum++].X = first;
                                pixel = inside;
                            }
                        }
                        break;

                    // #0 1 1
                    case InsideRangeCode.c011:
                        for (; first < last; first++)
                        {
                            // Pairs 1 and 2 reversed: both images must miss their ranges, and
                            // image3 must hit its own.
                            inside = (threshold > line1[first] || line1[first] > thresholdhigh)
                                && (threshold2 > line2[first] || line2[first] > thresholdhigh2)
                                && (threshold3 <= line3[first] && line3[first] <= thresholdhigh3);
                            if (inside != pixel)
                            {
                                chords[chordnum++].X = first;
                                pixel = inside;
                            }
                        }
                        break;

                    // #1 0 0
                    case InsideRangeCode.c100:
                        for (; first < last; first++)
                        {
                            inside = (threshold <= line1[first] && line1[first] <= thresholdhigh)
                                && (threshold2 <= line2[first] && line2[first] <= thresholdhigh2)
                                && (threshold3 > line3[first] || line3[first] > thresholdhigh3);
                            if (inside != pixel)
                            {
                                chords[chordnum++].X = first;
                                pixel = inside;
                            }
                        }
                        break;

                    // #1 0 1
                    case InsideRangeCode.c101:
                        for (; first < last; first++)
                        {
                            // Images 1 and 3 must lie outside their ranges, image2 inside.
                            inside = (threshold > line1[first] || line1[first] > thresholdhigh)
                                && (threshold2 <= line2[first] && line2[first] <= thresholdhigh2)
                                && (threshold3 > line3[first] || line3[first] > thresholdhigh3);
                            if (inside != pixel)
                            {
                                chords[chordnum++].X = first;
                                pixel = inside;
                            }
                        }
                        break;

                    // #1 1 0
                    case InsideRangeCode.c110:
                        for (; first < last; first++)
                        {
                            inside = (threshold <= line1[first] && line1[first] <= thresholdhigh)
                                && (threshold2 > line2[first] || line2[first] > thresholdhigh2)
                                && (threshold3 > line3[first] || line3[first] > thresholdhigh3);
                            if (inside != pixel)
                            {
                                chords[chordnum++].X = first;
                                pixel = inside;
                            }
                        }
                        break;

                    // #1 1 1
                    case InsideRangeCode.c111:
                        for (; first < last; first++)
                        {
                            // Every image must miss its range, which is the complement of case
                            // c000 image by image, not the complement of its whole result.
                            inside = (threshold > line1[first] || line1[first] > thresholdhigh)
                                && (threshold2 > line2[first] || line2[first] > thresholdhigh2)
                                && (threshold3 > line3[first] || line3[first] > thresholdhigh3);
                            if (inside != pixel)
                            {
                                chords[chordnum++].X = first;
                                pixel = inside;
                            }
                        }
                        break;
                }

                // A selected stretch touching the right edge ends at width. Continuing the width-5
                // example, the final 1 adds 5, giving 0, 2, 4, 5, that is chords [0,2) and [4,5).
                if (inside)
                {
                    chords[chordnum++].X = first;  //最后一个“游程”单外写                                 
                }
            }

            // Sentinel for the whole-row path. With width 0 or a skipped row, this is the only
            // entry, in slot 0.
            chords[chordnum].X = int.MaxValue;      //后导        一行只有一个哨兵       

            // Always even here as well, since each start is closed either by a state change or by
            // the closing step above.
            return chordnum;
        }

        /// <summary>
        /// <para>cury处于整个图像中该处理的行号 </para>
        /// </summary>
        private unsafe int Line2Chords(ushort* line1, ushort* line2, ushort* line3, int cury1, int width, int height, ChordBin[] chords)
        {
            // Same truncation as the byte overload. ushort pixels widen to int over 0 to 65535, so
            // a low of 1000.8 becomes 1000 and a 16-bit value of 1000 passes.
            int threshold = (int)this.fthresholdLow1;
            int threshold2 = (int)this.fthresholdLow2;
            int threshold3 = (int)this.fthresholdLow3;
            int thresholdhigh = (int)this.fthresholdHigh1;
            int thresholdhigh2 = (int)this.fthresholdHigh2;
            int thresholdhigh3 = (int)this.fthresholdHigh3;

            // Same layout as the byte overload: chordnum is the count and next slot, and [first,
            // last) is the column range being scanned.
            int chordnum = 0;
            int first = 0;
            int last = width;
            bool pixel = false;
            bool inside = false;

            // Frame path for 16-bit rows: only the columns inside the frame's runs for row cury1
            // are read.
            if (this.FrameChordHarp != null)
            {
                List<Chord1d> runs = this.FrameChordHarp[cury1];
                // Outside the frame, the row gives just the sentinel, and 0 is returned.
                if (runs == null)
                {
                    chords[chordnum].X = int.MaxValue;
                    return chordnum;
                }

                int countRunS = runs.Count;
                // Runs are scanned in list order, each appending its own pairs to the shared
                // array.
                for (int run = 0; run < countRunS; run++)
                {
                    Chord1d rect = runs[run];
                    // End is exclusive, so a run with Start equal to End scans nothing.
                    first = rect.Start;
                    last = runs[run].End;

                    //行内容范围[first1，last1),里面有这样若干chord[first1,chordlast1)[chordfirst1,chordlast1).....

                    if (cury1 < height)
                    {
                        // The reset keeps every run's chords self-contained, so the previous run's
                        // final state never carries over.
                        pixel = false;
                        inside = false;
                        switch (this.insideRangeCode)
                        {
                            // #0 0 0
                            case InsideRangeCode.c000:
                                while (first < last)
                                {
                                    // Example with 1000 to 4000 for all three pairs: values 1500,
                                    // 3999 and 4000 pass, while 4001 in any image would fail.
                                    inside = threshold <= line1[first] && line1[first] <= thresholdhigh
                                        && threshold2 <= line2[first] && line2[first] <= thresholdhigh2
                                        && threshold3 <= line3[first] && line3[first] <= thresholdhigh3;
                                    // A write happens only at a state change, so a run of 3000
                                    // columns that all pass adds just two entries: its start and,
                                    // below, its end.
                                    if (inside != pixel)
                                    {
                                        chords[chordnum++].X = first;
                                        pixel = inside;
                                    }

                                    first++;
                                }
                                break;

                            // #0 0 1
                            case InsideRangeCode.c001:
                                while (first < last)
                                {
                                    // With pair 1 reordered to 1000 to 4000, an image1 value of
                                    // 999 or 4001 counts, provided images 2 and 3 lie within their
                                    // ranges.
                                    inside = (threshold > line1[first] || line1[first] > thresholdhigh)
                                        && (threshold2 <= line2[first] && line2[first] <= thresholdhigh2)
                                        && (threshold3 <= line3[first] && line3[first] <= thresholdhigh3);
                                    if (inside != pixel)
                                    {
                                        chords[chordnum++].X = first;
                                        pixel = inside;
                                    }

                                    first++;
                                }
                                break;

                            // #0 1 0
                            case InsideRangeCode.c010:
                                while (first < last)
                                {
                                    // Image2 must miss its range; images 1 and 3 must hit theirs.
                                    inside = (threshold <= line1[first] && line1[first] <= thresholdhigh)
                                        && (threshold2 > line2[first] || line2[first] > thresholdhigh2)
                                        && (threshold3 <= line3[first] && line3[first] <= thresholdhigh3);
                                    if (inside != pixel)
                                    {
                                        chords[chordnum++].X = first;
                                        pixel = inside;
                                    }

                                    first++;
                                }
                                break;

                            // #0 1 1
                            case InsideRangeCode.c011:
                                while (first < last)
                                {
                                    // Images 1 and 2 must miss their ranges; image3 must hit its
                                    // own.
                                    inside = (threshold > line1[first] || line1[first] > thresholdhigh)
                                        && (threshold2 > line2[first] || line2[first] > thresholdhigh2)
                                        && (threshold3 <= line3[first] && line3[first] <= thresholdhigh3);
                                    if (inside != pixel)
                                    {
                                        chords[chordnum++].X = first;
                                        pixel = inside;
                                    }

                                    first++;
                                }
                                break;

                            // #1 0 0
                            case InsideRangeCode.c100:
                                while (first < last)
                                {
                                    // Only image3 must miss its range.
                                    inside = (threshold <= line1[first] && line1[first] <= thresholdhigh)
                                        && (threshold2 <= line2[first] && line2[first] <= thresholdhigh2)
                                        && (threshold3 > line3[first] || line3[first] > thresholdhigh3);
                                    if (inside != pixel)
                                    {
                                        chords[chordnum++].X = first;
                                        pixel = inside;
                                    }

                                    first++;
                                }
                                break;

                            // #1 0 1
                            case InsideRangeCode.c101:
                                while (first < last)
                                {
                                    // Images 1 and 3 must miss their ranges, image2 must hit its
                                    // own.
                                    inside = (threshold > line1[first] || line1[first] > thresholdhigh)
                                        && (threshold2 <= line2[first] && line2[first] <= thresholdhigh2)
                                        && (threshold3 > line3[first] || line3[first] > thresholdhigh3);
                                    if (inside != pixel)
                                    {
                                        chords[chordnum++].X = first;
                                        pixel = inside;
                                    }

                                    first++;
                                }
                                break;

                            // #1 1 0
                            case InsideRangeCode.c110:
                                while (first < last)
                                {
                                    // Image1 must hit its range, images 2 and 3 must miss theirs.
                                    inside = (threshold <= line1[first] && line1[first] <= thresholdhigh)
                                        && (threshold2 > line2[first] || line2[first] > thresholdhigh2)
                                        && (threshold3 > line3[first] || line3[first] > thresholdhigh3);
                                    if (inside != pixel)
                                    {
                                        chords[chordnum++].X = first;
                                        pixel = inside;
                                    }

                                    first++;
                                }
                                break;

                            // #1 1 1
                            case InsideRangeCode.c111:
                                while (first < last)
                                {
                                    // All three must miss: for example, with every pair reordered
                                    // to 1000 to 4000, values 500, 5000 and 999 count, while a
                                    // single 2000 in any image excludes the pixel.
                                    inside = (threshold > line1[first] || line1[first] > thresholdhigh)
                                        && (threshold2 > line2[first] || line2[first] > thresholdhigh2)
                                        && (threshold3 > line3[first] || line3[first] > thresholdhigh3);
                                    if (inside != pixel)
                                    {
                                        chords[chordnum++].X = first;
                                        pixel = inside;
                                    }

                                    first++;
                                }
                                break;
                        }

                        // Closes a stretch that reaches the run's end; for a run [10,20) selected
                        // from column 15 on, this writes 20 after 15.
                        if (inside)
                        {
                            chords[chordnum++].X = first;  //最后一个“游程”单外写                                 
                        }
                    }
                }

                // Single sentinel after all runs of the row, outside the count.
                chords[chordnum].X = int.MaxValue;      //后导        一行只有一个哨兵       
                // Returns the even boundary count for this row's runs.
                return chordnum;
            }

            // Whole-row path for 16-bit rows, over columns [0, width).
            pixel = false;
            inside = false;
            // Rows at or past height give only the sentinel.
            if (cury1 < height)
            {
                switch (this.insideRangeCode)
                {
                    // #0 0 0
                    case InsideRangeCode.c000:
                        // Full-row scan, testing every column from 0 to width - 1.
                        for (; first < last; first++)
                        {
                            // All three images must lie within their inclusive ranges.
                            inside = threshold <= line1[first] && line1[first] <= thresholdhigh
                                && threshold2 <= line2[first] && line2[first] <= thresholdhigh2
                                && threshold3 <= line3[first] && line3[first] <= thresholdhigh3;
                            // Example across a row of width 3 with inside 0 0 1: writes only 2
                            // here, and the closing step adds 3.
                            if (inside != pixel)
                            {
                                chords[chordnum++].X = first;
                                pixel = inside;
                            }
                        }
                        break;

                    // #0 0 1
                    case InsideRangeCode.c001:
                        for (; first < last; first++)
                        {
                            // Image1 must lie outside its range, images 2 and 3 inside.
                            inside = (threshold > line1[first] || line1[first] > thresholdhigh)
                                && (threshold2 <= line2[first] && line2[first] <= thresholdhigh2)
                                && (threshold3 <= line3[first] && line3[first] <= thresholdhigh3);
                            if (inside != pixel)
                            {
                                chords[chordnum++].X = first;
                                pixel = inside;
                            }
                        }
                        break;

                    // #0 1 0
                    case InsideRangeCode.c010:
                        for (; first < last; first++)
                        {
                            inside = (threshold <= line1[first] && line1[first] <= thresholdhigh)
                                && (threshold2 > line2[first] || line2[first] > thresholdhigh2)
                                && (threshold3 <= line3[first] && line3[first] <= thresholdhigh3);
                            if (inside != pixel)
                            {
                                chords[chordnum++].X = first;
                                pixel = inside;
                            }
                        }
                        break;

                    // #0 1 1
                    case InsideRangeCode.c011:
                        for (; first < last; first++)
                        {
                            // Images 1 and 2 outside, image3 inside.
                            inside = (threshold > line1[first] || line1[first] > thresholdhigh)
                                && (threshold2 > line2[first] || line2[first] > thresholdhigh2)
                                && (threshold3 <= line3[first] && line3[first] <= thresholdhigh3);
                            if (inside != pixel)
                            {
                                chords[chordnum++].X = first;
                                pixel = inside;
                            }
                        }
                        break;

                    // #1 0 0
                    case InsideRangeCode.c100:
                        for (; first < last; first++)
                        {
                            inside = (threshold <= line1[first] && line1[first] <= thresholdhigh)
                                && (threshold2 <= line2[first] && line2[first] <= thresholdhigh2)
                                && (threshold3 > line3[first] || line3[first] > thresholdhigh3);
                            if (inside != pixel)
                            {
                                chords[chordnum++].X = first;
                                pixel = inside;
                            }
                        }
                        break;

                    // #1 0 1
                    case InsideRangeCode.c101:
                        for (; first < last; first++)
                        {
                            // Images 1 and 3 outside, image2 inside.
                            inside = (threshold > line1[first] || line1[first] > thresholdhigh)
                                && (threshold2 <= line2[first] && line2[first] <= thresholdhigh2)
                                && (threshold3 > line3[first] || line3[first] > thresholdhigh3);
                            if (inside != pixel)
                            {
                                chords[chordnum++].X = first;
                                pixel = inside;
                            }
                        }
                        break;

                    // #1 1 0
                    case InsideRangeCode.c110:
                        for (; first < last; first++)
                        {
                            inside = (threshold <= line1[first] && line1[first] <= thresholdhigh)
                                && (threshold2 > line2[first] || line2[first] > thresholdhigh2)
                                && (threshold3 > line3[first] || line3[first] > thresholdhigh3);
                            if (inside != pixel)
                            {
                                chords[chordnum++].X = first;
                                pixel = inside;
                            }
                        }
                        break;

                    // #1 1 1
                    case InsideRangeCode.c111:
                        for (; first < last; first++)
                        {
                            // All three images must lie outside their ranges.
                            inside = (threshold > line1[first] || line1[first] > thresholdhigh)
                                && (threshold2 > line2[first] || line2[first] > thresholdhigh2)
                                && (threshold3 > line3[first] || line3[first] > thresholdhigh3);
                            if (inside != pixel)
                            {
                                chords[chordnum++].X = first;
                                pixel = inside;
                            }
                        }
                        break;
                }

                // first equals width after the loop, so the row's last chord ends at the right
                // edge when still open.
                if (inside)
                {
                    chords[chordnum++].X = first;  //最后一个“游程”单外写                                 
                }
            }

            // Sentinel for the whole-row path of the 16-bit overload.
            chords[chordnum].X = int.MaxValue;      //后导        一行只有一个哨兵       

            // Returns the boundary count, excluding the sentinel.
            return chordnum;
        }

        /// <summary>
        /// <para>cury处于整个图像中该处理的行号 </para>
        /// </summary>
        private unsafe int Line2Chords(float* line1, float* line2, float* line3, int cury1, int width, int height, ChordBin[] chords)
        {
            // The thresholds are kept as doubles for float pixels. For example, 12.7
            // stays 12.7, so fractional bounds are compared as given.
            double threshold = this.fthresholdLow1;
            double threshold2 = this.fthresholdLow2;
            double threshold3 = this.fthresholdLow3;
            double thresholdhigh = this.fthresholdHigh1;
            double thresholdhigh2 = this.fthresholdHigh2;
            double thresholdhigh3 = this.fthresholdHigh3;

            // Same bookkeeping as the integer overloads: chordnum is the count and next slot, and
            // [first, last) is the scanned range.
            int chordnum = 0;
            int first = 0;
            int last = width;
            bool pixel = false;
            bool inside = false;

            // Frame path for float rows, limited to the frame's runs for row cury1.
            if (this.FrameChordHarp != null)
            {
                List<Chord1d> runs = this.FrameChordHarp[cury1];
                // Outside the frame, the row gives only the sentinel and a count of 0.
                if (runs == null)
                {
                    chords[chordnum].X = int.MaxValue;
                    return chordnum;
                }

                int countRunS = runs.Count;
                // Runs are visited in list order, and their pairs are appended one after another.
                for (int run = 0; run < countRunS; run++)
                {
                    Chord1d rect = runs[run];
                    // Half-open run; columns index the float row pointers directly.
                    first = rect.Start;
                    last = runs[run].End;

                    //行内容范围[first1，last1),里面有这样若干chord[first1,chordlast1)[chordfirst1,chordlast1).....

                    if (cury1 < height)
                    {
                        // Per-run reset, as in the other overloads, so no stretch spans two runs.
                        pixel = false;
                        inside = false;
                        // One dispatch per run on the reversal code.
                        switch (this.insideRangeCode)
                        {
                            // #0 0 0
                            case InsideRangeCode.c000:
                                while (first < last)
                                {
                                    // A NaN in any image fails both of its inclusive comparisons,
                                    // so the pixel is never inside here.
                                    inside = threshold <= line1[first] && line1[first] <= thresholdhigh
                                        && threshold2 <= line2[first] && line2[first] <= thresholdhigh2
                                        && threshold3 <= line3[first] && line3[first] <= thresholdhigh3;
                                    // Boundaries are written at state changes only; with inside 1
                                    // 0 1 over columns 0 to 2 this writes 0, 1 and 2, and the
                                    // closing step adds 3.
                                    if (inside != pixel)
                                    {
                                        chords[chordnum++].X = first;
                                        pixel = inside;
                                    }

                                    first++;
                                }
                                break;

                            // #0 0 1
                            case InsideRangeCode.c001:
                                while (first < last)
                                {
                                    // Reversed tests are written here as a negated inclusive
                                    // check. A NaN image1 value fails both comparisons, so the
                                    // negation makes it count as outside; a NaN pixel therefore
                                    // satisfies any reversed pair.
                                    inside = !(threshold <= line1[first] && line1[first] <= thresholdhigh)
                                        && (threshold2 <= line2[first] && line2[first] <= thresholdhigh2)
                                        && (threshold3 <= line3[first] && line3[first] <= thresholdhigh3);
                                    if (inside != pixel)
                                    {
                                        chords[chordnum++].X = first;
                                        pixel = inside;
                                    }

                                    first++;
                                }
                                break;

                            // #0 1 0
                            case InsideRangeCode.c010:
                                while (first < last)
                                {
                                    // Image2 must miss its range (NaN counts as a miss); images 1
                                    // and 3 must hit theirs.
                                    inside = (threshold <= line1[first] && line1[first] <= thresholdhigh)
                                        && !(threshold2 <= line2[first] && line2[first] <= thresholdhigh2)
                                        && (threshold3 <= line3[first] && line3[first] <= thresholdhigh3);
                                    if (inside != pixel)
                                    {
                                        chords[chordnum++].X = first;
                                        pixel = inside;
                                    }

                                    first++;
                                }
                                break;

                            // #0 1 1
                            case InsideRangeCode.c011:
                                while (first < last)
                                {
                                    // Images 1 and 2 must miss their ranges, image3 must hit its
                                    // own.
                                    inside = !(threshold <= line1[first] && line1[first] <= thresholdhigh)
                                        && !(threshold2 <= line2[first] && line2[first] <= thresholdhigh2)
                                        && (threshold3 <= line3[first] && line3[first] <= thresholdhigh3);
                                    if (inside != pixel)
                                    {
                                        chords[chordnum++].X = first;
                                        pixel = inside;
                                    }

                                    first++;
                                }
                                break;

                            // #1 0 0
                            case InsideRangeCode.c100:
                                while (first < last)
                                {
                                    // Only image3 must miss its range.
                                    inside = (threshold <= line1[first] && line1[first] <= thresholdhigh)
                                        && (threshold2 <= line2[first] && line2[first] <= thresholdhigh2)
                                        && !(threshold3 <= line3[first] && line3[first] <= thresholdhigh3);
                                    if (inside != pixel)
                                    {
                                        chords[chordnum++].X = first;
                                        pixel = inside;
                                    }

                                    first++;
                                }
                                break;

                            // #1 0 1
                            case InsideRangeCode.c101:
                                while (first < last)
                                {
                                    // Images 1 and 3 must miss their ranges, image2 must hit its
                                    // own.
                                    inside = !(threshold <= line1[first] && line1[first] <= thresholdhigh)
                                        && (threshold2 <= line2[first] && line2[first] <= thresholdhigh2)
                                        && !(threshold3 <= line3[first] && line3[first] <= thresholdhigh3);
                                    if (inside != pixel)
                                    {
                                        chords[chordnum++].X = first;
                                        pixel = inside;
                                    }

                                    first++;
                                }
                                break;

                            // #1 1 0
                            case InsideRangeCode.c110:
                                while (first < last)
                                {
                                    // Image1 must hit its range, images 2 and 3 must miss theirs.
                                    inside = (threshold <= line1[first] && line1[first] <= thresholdhigh)
                                        && !(threshold2 <= line2[first] && line2[first] <= thresholdhigh2)
                                        && !(threshold3 <= line3[first] && line3[first] <= thresholdhigh3);
                                    if (inside != pixel)
                                    {
                                        chords[chordnum++].X = first;
                                        pixel = inside;
                                    }

                                    first++;
                                }
                                break;

                            // #1 1 1
                            case InsideRangeCode.c111:
                                while (first < last)
                                {
                                    // All three must miss. A pixel whose three values are all NaN
                                    // therefore counts, since each negated check is true.
                                    inside = !(threshold <= line1[first] && line1[first] <= thresholdhigh)
                                        && !(threshold2 <= line2[first] && line2[first] <= thresholdhigh2)
                                        && !(threshold3 <= line3[first] && line3[first] <= thresholdhigh3);
                                    if (inside != pixel)
                                    {
                                        chords[chordnum++].X = first;
                                        pixel = inside;
                                    }

                                    first++;
                                }
                                break;
                        }

                        // A stretch still open at the run's end is closed at last.
                        if (inside)
                        {
                            chords[chordnum++].X = first;  //最后一个“游程”单外写                                 
                        }
                    }
                }

                // Single sentinel for the row, written after all runs.
                chords[chordnum].X = int.MaxValue;      //后导        一行只有一个哨兵       
                // Even count of boundaries, excluding the sentinel.
                return chordnum;
            }

            // Whole-row path for float rows, over columns [0, width).
            pixel = false;
            inside = false;
            // Rows at or past height yield only the sentinel.
            if (cury1 < height)
            {
                switch (this.insideRangeCode)
                {
                    // #0 0 0
                    case InsideRangeCode.c000:
                        // Tests every column from 0 up to width - 1 against all three inclusive
                        // ranges.
                        for (; first < last; first++)
                        {
                            // Example with 0 to 1 for all pairs: values 0.0, 0.5
                            // and 1.0 pass, while 1.5 fails.
                            inside = threshold <= line1[first] && line1[first] <= thresholdhigh
                                && threshold2 <= line2[first] && line2[first] <= thresholdhigh2
                                && threshold3 <= line3[first] && line3[first] <= thresholdhigh3;
                            if (inside != pixel)
                            {
                                chords[chordnum++].X = first;
                                pixel = inside;
                            }
                        }
                        break;

                    // #0 0 1
                    case InsideRangeCode.c001:
                        for (; first < last; first++)
                        {
                            // Image1 must miss its range, images 2 and 3 must hit theirs.
                            inside = !(threshold <= line1[first] && line1[first] <= thresholdhigh)
                                && (threshold2 <= line2[first] && line2[first] <= thresholdhigh2)
                                && (threshold3 <= line3[first] && line3[first] <= thresholdhigh3);
                            if (inside != pixel)
                            {
                                chords[chordnum++].X = first;
                                pixel = inside;
                            }
                        }
                        break;

                    // #0 1 0
                    case InsideRangeCode.c010:
                        for (; first < last; first++)
                        {
                            // Image2 must miss its range, images 1 and 3 must hit theirs.
                            inside = (threshold <= line1[first] && line1[first] <= thresholdhigh)
                                && !(threshold2 <= line2[first] && line2[first] <= thresholdhigh2)
                                && (threshold3 <= line3[first] && line3[first] <= thresholdhigh3);
                            if (inside != pixel)
                            {
                                chords[chordnum++].X = first;
                                pixel = inside;
                            }
                        }
                        break;

                    // #0 1 1
                    case InsideRangeCode.c011:
                        for (; first < last; first++)
                        {
                            // Images 1 and 2 must miss their ranges, image3 must hit its own.
                            inside = !(threshold <= line1[first] && line1[first] <= thresholdhigh)
                                && !(threshold2 <= line2[first] && line2[first] <= thresholdhigh2)
                                && (threshold3 <= line3[first] && line3[first] <= thresholdhigh3);
                            if (inside != pixel)
                            {
                                chords[chordnum++].X = first;
                                pixel = inside;
                            }
                        }
                        break;

                    // #1 0 0
                    case InsideRangeCode.c100:
                        for (; first < last; first++)
                        {
                            // Image3 must miss its range, images 1 and 2 must hit theirs.
                            inside = (threshold <= line1[first] && line1[first] <= thresholdhigh)
                                && (threshold2 <= line2[first] && line2[first] <= thresholdhigh2)
                                && !(threshold3 <= line3[first] && line3[first] <= thresholdhigh3);
                            if (inside != pixel)
                            {
                                chords[chordnum++].X = first;
                                pixel = inside;
                            }
                        }
                        break;

                    // #1 0 1
                    case InsideRangeCode.c101:
                        for (; first < last; first++)
                        {
                            // Images 1 and 3 must miss their ranges, image2 must hit its own.
                            inside = !(threshold <= line1[first] && line1[first] <= thresholdhigh)
                                && (threshold2 <= line2[first] && line2[first] <= thresholdhigh2)
                                && !(threshold3 <= line3[first] && line3[first] <= thresholdhigh3);
                            if (inside != pixel)
                            {
                                chords[chordnum++].X = first;
                                pixel = inside;
                            }
                        }
                        break;

                    // #1 1 0
                    case InsideRangeCode.c110:
                        for (; first < last; first++)
                        {
                            // Image1 must hit its range, images 2 and 3 must miss theirs.
                            inside = (threshold <= line1[first] && line1[first] <= thresholdhigh)
                                && !(threshold2 <= line2[first] && line2[first] <= thresholdhigh2)
                                && !(threshold3 <= line3[first] && line3[first] <= thresholdhigh3);
                            if (inside != pixel)
                            {
                                chords[chordnum++].X = first;
                                pixel = inside;
                            }
                        }
                        break;

                    // #1 1 1
                    case InsideRangeCode.c111:
                        for (; first < last; first++)
                        {
                            // Every image must miss its range, NaN included.
                            inside = !(threshold <= line1[first] && line1[first] <= thresholdhigh)
                                && !(threshold2 <= line2[first] && line2[first] <= thresholdhigh2)
                                && !(threshold3 <= line3[first] && line3[first] <= thresholdhigh3);
                            if (inside != pixel)
                            {
                                chords[chordnum++].X = first;
                                pixel = inside;
                            }
                        }
                        break;
                }

                // first equals width here, so an open stretch ends at the right edge.
                if (inside)
                {
                    chords[chordnum++].X = first;  //最后一个“游程”单外写                                 
                }
            }

            // Sentinel for the whole-row float path.
            chords[chordnum].X = int.MaxValue;      //后导        一行只有一个哨兵       

            // Returns the number of boundaries written before the sentinel.
            return chordnum;
        }

        /// <summary>
        /// Each name spells the three reversal bits as pair 3, pair 2, pair 1; the value is that
        /// pattern read as binary. For example, c101 = 5 means pairs 1 and 3 are reversed.
        /// </summary>
        private enum InsideRangeCode
        {
            /// <summary>
            /// No pair reversed: every image must lie inside its range.
            /// </summary>
            c000 = 0,
            /// <summary>
            /// Pair 1 reversed only.
            /// </summary>
            c001 = 1,
            /// <summary>
            /// Pair 2 reversed only.
            /// </summary>
            c010 = 2,
            /// <summary>
            /// Pairs 1 and 2 reversed.
            /// </summary>
            c011 = 3,
            /// <summary>
            /// Pair 3 reversed only.
            /// </summary>
            c100 = 4,
            /// <summary>
            /// Pairs 1 and 3 reversed.
            /// </summary>
            c101 = 5,
            /// <summary>
            /// Pairs 2 and 3 reversed.
            /// </summary>
            c110 = 6,
            /// <summary>
            /// All three pairs reversed: every image must lie outside its range.
            /// </summary>
            c111 = 7,
        }
    }
}
