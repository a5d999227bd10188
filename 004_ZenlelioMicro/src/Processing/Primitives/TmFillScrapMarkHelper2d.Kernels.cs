// The computing halves of TmFillScrapMarkHelper2d (standard run-length region labelling): contours, label image, marker flags, output and the tile-edge steps.
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class TmFillScrapMarkHelper2d
    {
        /// <summary>
        /// FillHoles and background labelling work on the background runs (4-connected), the other
        /// applications on the foreground runs (8-connected).
        /// </summary>
        static bool RunsAreBackground(LabelFunction func)
        {
            // Only LabelImage with LabelForeground false and FillHoles take the background runs;
            // every other application, including LabelImage with LabelForeground true, takes the
            // foreground runs.
            return func.AppType == LabelApp.FillHoles || (func.AppType == LabelApp.LabelImage && !func.LabelForeground);
        }

        /// <summary>
        /// One line of any gray type as 0 (zero pixel) or 1 (nonzero pixel).
        /// </summary>
        static unsafe void NonZeroLine(Image2dData image, int y, byte* target)
        {
            // dataLines holds one pointer per image line, so indexing by y gives the start of line
            // y; the pointer is then read as the pixel type's own width.
            void* line = ((void**)image.dataLines)[y];
            int width = image.Width;
            switch (image.PixelType)
            {
                case PixelType.Gray16:
                    for (int x = 0; x < width; x++) target[x] = (byte)(((ushort*)line)[x] != 0 ? 1 : 0);
                    break;
                case PixelType.Gray32Float:
                    for (int x = 0; x < width; x++) target[x] = (byte)(((float*)line)[x] != 0 ? 1 : 0);
                    break;
                case PixelType.Gray32:
                    for (int x = 0; x < width; x++) target[x] = (byte)(((uint*)line)[x] != 0 ? 1 : 0);
                    break;
                // Gray8 and any type not listed above are read one byte per pixel.
                default:
                    for (int x = 0; x < width; x++) target[x] = (byte)(((byte*)line)[x] != 0 ? 1 : 0);
                    break;
            }
        }

        public partial class Pass1_LabelTile
        {
            /// <summary>
            /// A line holding only the sentinel transition has no runs, so linking it to a real
            /// line opens or closes every contour of that line.
            /// </summary>
            TransLine EmptyLine()
            {
                TransLine line = new TransLine();
                line.AddTrans(Trans.Sentinel);
                return line;
            }

            /// <summary>
            /// Scans every line into transitions and links each line with the one above (an empty
            /// line before the first and after the last closes every contour); root holds the
            /// outermost contours.
            /// </summary>
            unsafe TransLine[] MakeContours(LabelFunction func, Image2dData input, out Post root)
            {
                bool background = RunsAreBackground(func);
                int width = input.Width;
                int height = input.Height;
                // TransWidth is kept on the instance because SingleImageTransitionsToOutput sizes
                // its float buffer and copy loop with it, so MakeContours has to run first.
                TransWidth = width;
                rootFence = new Fence(null);
                TransLine[] lines = new TransLine[height];
                // At least one byte, so that fixed still pins a real array when the image has zero
                // width.
                byte[] buffer = new byte[Math.Max(width, 1)];
                // The first row is linked to an empty line above it, so each of its runs starts a
                // new contour.
                TransLine upper = EmptyLine();
                fixed (byte* nonZero = buffer)
                {
                    for (int y = 0; y < height; y++)
                    {
                        NonZeroLine(input, y, nonZero);
                        lines[y] = CreateTransLine(nonZero, width, background);
                        // The last argument is true for foreground runs, which the
                        // RunsAreBackground summary gives as the 8-connected ones.
                        ConnectTransLines(upper, lines[y], !background);
                        upper = lines[y];
                    }
                }
                // upper is now the last row, or the starting empty line when height is 0; linking
                // it to an empty line below closes every contour still open.
                ConnectTransLines(upper, EmptyLine(), !background);
                // The root is built only after every line is linked, so it sees the finished
                // outermost fence.
                root = new Post(rootFence, null);
                return lines;
            }

            /// <summary>
            /// Flags every label that has a run covering a nonzero pixel of the marker image.
            /// </summary>
            unsafe void FlagLabelsWithMarkerInMarkerImage(TransLine[] lines, Image2dData markers, CompAttr attribs)
            {
                // An empty marker image sets no flags, and every decision stays as it was.
                if (markers.IsEmpty)
                {
                    return;
                }
                byte[] buffer = new byte[Math.Max(markers.Width, 1)];
                fixed (byte* marked = buffer)
                {
                    // Rows beyond the marker image's height are not flagged.
                    for (int y = 0; y < lines.Length && y < markers.Height; y++)
                    {
                        NonZeroLine(markers, y, marked);
                        TransLine line = lines[y];
                        // Reset rewinds the line's transition cursor, which earlier passes may
                        // have left at its end; transitions are then read in start/end pairs.
                        line.Reset();
                        Trans start = line.Next();
                        while (!start.IsSentinel)
                        {
                            Trans end = line.Next();
                            // A run covers start.Pos up to end.Pos exclusive; for example,
                            // transitions at 2 and 5 cover pixels 2, 3 and 4.
                            for (int x = start.Pos; x < end.Pos && x < markers.Width; x++)
                            {
                                if (marked[x] != 0)
                                {
                                    attribs.SetDecision(start.Label, true);
                                    // One marked pixel is enough for the run's label, so the rest
                                    // of the run is skipped.
                                    break;
                                }
                            }
                            // The sentinel ends the line; a start transition is always followed by
                            // its end transition.
                            start = line.Next();
                        }
                    }
                }
            }

            /// <summary>
            /// Writes the local labels into the Gray32 label tile, 0 outside every run.
            /// </summary>
            unsafe void MakeLabelImage(TransLine[] lines, Image2dData labelsImage)
            {
                // A fresh LabelImage function makes TranslineToOutput write the labels themselves,
                // whatever application the caller runs; decisions are null and all three output
                // values are 0.
                LabelFunction labelling = new LabelFunction(LabelApp.LabelImage);
                // Two-element scratch arrays that TranslineToOutput takes for each line, shared
                // across rows.
                int[] transpos = new int[2];
                uint[] translab = new uint[2];
                for (int y = 0; y < lines.Length && y < labelsImage.Height; y++)
                {
                    lines[y].Reset();
                    TranslineToOutput(labelling, lines[y], null, (UInt32*)((void**)labelsImage.dataLines)[y], transpos, translab, 0, 0, 0);
                }
            }

            /// <summary>
            /// Writes the single image's output: labels for LabelImage, else the values the
            /// region decisions select.
            /// </summary>
            unsafe void SingleImageTransitionsToOutput(LabelFunction func, TransLine[] lines, CompAttr decisions, Image2dData output)
            {
                PreparedOutputValues pov = new PreparedOutputValues(func);
                int[] transpos = new int[2];
                uint[] translab = new uint[2];
                // TransWidth comes from MakeContours; at least one element keeps the later fixed
                // valid when the width is 0.
                uint[] wide = new uint[Math.Max(TransWidth, 1)];
                for (int y = 0; y < lines.Length && y < output.Height; y++)
                {
                    TransLine line = lines[y];
                    line.Reset();
                    void* target = ((void**)output.dataLines)[y];
                    switch (output.PixelType)
                    {
                        case PixelType.Gray8:
                            {
                                byte l0, f, t;
                                pov.OutputValues(out l0, out f, out t);
                                TranslineToOutput(func, line, decisions, (byte*)target, transpos, translab, l0, f, t);
                            }
                            break;
                        case PixelType.Gray16:
                            {
                                UInt16 l0, f, t;
                                pov.OutputValues(out l0, out f, out t);
                                TranslineToOutput(func, line, decisions, (UInt16*)target, transpos, translab, l0, f, t);
                            }
                            break;
                        case PixelType.Gray32Float:
                            {
                                UInt32 l0, f, t;
                                pov.OutputValues(out l0, out f, out t);
                                // Float output is built as uint values first and converted:
                                // 0xffffffff becomes 1f, and any other value keeps its number,
                                // e.g. 7 becomes 7f, as in ComputeOutputTile.
                                fixed (uint* w = wide)
                                {
                                    TranslineToOutput(func, line, decisions, w, transpos, translab, l0, f, t);
                                    for (int x = 0; x < TransWidth; x++)
                                    {
                                        ((float*)target)[x] = w[x] == 0xffffffff ? 1f : w[x];
                                    }
                                }
                            }
                            break;
                        // Gray32 and any type not listed above get the UInt32 values unchanged.
                        default:
                            {
                                UInt32 l0, f, t;
                                pov.OutputValues(out l0, out f, out t);
                                TranslineToOutput(func, line, decisions, (UInt32*)target, transpos, translab, l0, f, t);
                            }
                            break;
                    }
                }
            }
        }

        public partial class Pass2_LabelConnect
        {
            static unsafe uint LabelAt(Image2dData labels, int x, int y)
            {
                // There is no bounds check; the margin and corner compares pass x = -1, x = Width
                // or y = Height, one pixel outside the tile's size.
                return ((uint*)((void**)labels.dataLines)[y])[x];
            }

            static unsafe void Compare(Image2dData labels, int hereX, int hereY, int thereX, int thereY, LabelPairs pairs)
            {
                // A 0 label means no region here, so the neighbour is not read and no pair is
                // entered.
                uint here = LabelAt(labels, hereX, hereY);
                if (here == 0)
                {
                    return;
                }
                uint there = LabelAt(labels, thereX, thereY);
                if (there != 0)
                {
                    pairs.EnterPair(here, there);
                }
            }

            /// <summary>
            /// The lower left corner pixel against the one diagonally below it (8-connected runs only).
            /// </summary>
            void CornerCompareLeftBottom(bool fore, Image2dData labels, LabelPairs pairs)
            {
                // Runs off the background are 4-connected, so their diagonal neighbours never join
                // them and no compare is made for them.
                if (fore && labels.Width > 0 && labels.Height > 0)
                {
                    Compare(labels, 0, labels.Height - 1, -1, labels.Height, pairs);
                }
            }

            void CornerCompareRightBottom(bool fore, Image2dData labels, LabelPairs pairs)
            {
                if (fore && labels.Width > 0 && labels.Height > 0)
                {
                    // The mirror of CornerCompareLeftBottom: pixel (Width-1, Height-1) against
                    // (Width, Height).
                    Compare(labels, labels.Width - 1, labels.Height - 1, labels.Width, labels.Height, pairs);
                }
            }

            /// <summary>
            /// The last line against the border line below: straight down, and diagonally inside
            /// the tile's width for 8-connected runs.
            /// </summary>
            void MarginCompareBottom(bool fore, Image2dData labels, LabelPairs pairs)
            {
                int w = labels.Width;
                int h = labels.Height;
                if (h == 0)
                {
                    return;
                }
                for (int x = 0; x < w; x++)
                {
                    Compare(labels, x, h - 1, x, h, pairs);
                    if (fore)
                    {
                        // The diagonals stay inside 0..w-1; for w = 3, x = 0 compares with below-x
                        // 0 and 1, and x = 2 with 2 and 1, while the outer diagonals are left to
                        // the corner compares.
                        if (x > 0) Compare(labels, x, h - 1, x - 1, h, pairs);
                        if (x < w - 1) Compare(labels, x, h - 1, x + 1, h, pairs);
                    }
                }
            }

            /// <summary>
            /// The last column against the border column to the right, as MarginCompareBottom.
            /// </summary>
            void MarginCompareRight(bool fore, Image2dData labels, LabelPairs pairs)
            {
                int w = labels.Width;
                int h = labels.Height;
                if (w == 0)
                {
                    return;
                }
                for (int y = 0; y < h; y++)
                {
                    Compare(labels, w - 1, y, w, y, pairs);
                    if (fore)
                    {
                        // As in MarginCompareBottom, the diagonals stay inside 0..h-1; the (w, h)
                        // diagonal is compared in CornerCompareRightBottom.
                        if (y > 0) Compare(labels, w - 1, y, w, y - 1, pairs);
                        if (y < h - 1) Compare(labels, w - 1, y, w, y + 1, pairs);
                    }
                }
            }
        }

        public partial class Pass3_ComputeOutput
        {
            /// <summary>
            /// Turns a labelled tile into the output: 0 outside every region, the final (or local)
            /// label for LabelImage, else the value its condensed decision selects.
            /// </summary>
            public unsafe void ComputeOutputTile(LabelFunction func, Image2dData labels, Image2dData output, CompAttr attributes)
            {
                PreparedOutputValues pov = new PreparedOutputValues(func);
                UInt32 l0, f, t;
                pov.OutputValues(out l0, out f, out t);
                bool isLabelImage = func.AppType == LabelApp.LabelImage;
                // Final labels are only used when the table is present; otherwise the tile's local
                // labels are written unchanged.
                bool finalLabels = isLabelImage && attributes.LocalToFinalLabelTable != null;
                // Only the area that the label tile and the output both cover is written.
                int w = Math.Min(labels.Width, output.Width);
                for (int y = 0; y < labels.Height && y < output.Height; y++)
                {
                    uint* source = (uint*)((void**)labels.dataLines)[y];
                    void* target = ((void**)output.dataLines)[y];
                    for (int x = 0; x < w; x++)
                    {
                        uint label = source[x];
                        uint value;
                        if (label == 0)
                        {
                            // Pixels outside every region get l0, and this holds for LabelImage
                            // too.
                            value = l0;
                        }
                        else if (isLabelImage)
                        {
                            value = finalLabels ? attributes.GetFinalLabel(label) : label;
                        }
                        else
                        {
                            // The label's decision picks t when true and f when false.
                            value = attributes.GetDecision(label) ? t : f;
                        }
                        switch (output.PixelType)
                        {
                            case PixelType.Gray8:
                                ((byte*)target)[x] = (byte)value;
                                break;
                            case PixelType.Gray16:
                                ((UInt16*)target)[x] = (UInt16)value;
                                break;
                            case PixelType.Gray32Float:
                                ((float*)target)[x] = value == 0xffffffff ? 1f : value;
                                break;
                            default:
                                ((UInt32*)target)[x] = value;
                                break;
                        }
                    }
                }
            }
        }
    }
}
