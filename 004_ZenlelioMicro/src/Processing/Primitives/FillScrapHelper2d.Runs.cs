/*
 * The row halves of FillScrapHelper2d: LineScanner lists the transitions of a row (the x where a
 * run of non-zero pixels starts and the x just past its end, so that WriteRunsToOutput paints
 * [start, end) again), Contours.DetectContours merges the rows into loops and
 * DetectMarkers marks the runs under a marker image, and WriteToOutput repaints every output row from the marked transitions of
 * the contours last detected, in the output's pixel type.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class FillScrapHelper2d
    {
        internal unsafe void WriteToOutput(Image2dData imageOut)
        {
            TransitionList[] transitions = this.contours.GetTransitions();
            int height = Math.Min(imageOut.Height, transitions.Length);
            for (int y = 0; y < height; y++)
            {
                void* line = ((void**)imageOut.dataLines)[y];
                switch (imageOut.PixelType)
                {
                    case PixelType.Gray16:
                        this.WriteRunsToOutput((ushort*)line, imageOut.Width, transitions[y]);
                        break;
                    case PixelType.Gray32Float:
                        this.WriteRunsToOutput((float*)line, imageOut.Width, transitions[y]);
                        break;
                    default:
                        this.WriteRunsToOutput((byte*)line, imageOut.Width, transitions[y]);
                        break;
                }
            }
        }

        internal partial class Contours
        {
            /// <summary>
            /// Scans every row into transitions and merges each row with the one above (an empty
            /// row before the first and after the last closes every loop): the 8-connected merge
            /// builds the loop tree (path8 rings), a second ring of connectors the path4 rings.
            /// </summary>
            internal unsafe void DetectContours(Image2dData imageInp)
            {
                var scanner = new LineScanner();
                var connections8 = new Connections();
                var connections4 = new Connections();
                int height = imageInp.Height;
                savedTransitions = new TransitionList[height];
                TransitionList upper8 = EmptyRow();
                TransitionList upper4 = EmptyRow();
                for (int y = 0; y < height; y++)
                {
                    TransitionList row = scanner.ScanLine(imageInp.PixelType, imageInp.Width, y, ((void**)imageInp.dataLines)[y]);
                    row.ScanTransitionPair8connected(upper8, connections8);
                    row.ScanTransitionPair4connected(upper4, connections4);
                    savedTransitions[y] = row;
                    upper8 = upper4 = row;
                }

                EmptyRow().ScanTransitionPair8connected(upper8, connections8);
                EmptyRow().ScanTransitionPair4connected(upper4, connections4);
                savedRootChild = connections8.GetRootChild();
            }

            /// <summary>
            /// Sets marker 1 on both transitions of every run that covers a non-zero pixel of
            /// the marker image.
            /// </summary>
            internal void DetectMarkers(TransitionList[] transitions, Image2dData markers)
            {
                for (int y = 0; y < transitions.Length && y < markers.Height; y++)
                {
                    RunTransition start = transitions[y].HeadTransition;
                    while (start != null && !start.IsSentinel() && start.Next != null && !start.Next.IsSentinel())
                    {
                        RunTransition end = start.Next;
                        for (int x = Math.Max(0, start.X); x < end.X && x < markers.Width; x++)
                        {
                            if (Image2dDataPixels.Get(markers, x, y, 0) != 0)
                            {
                                start.Marker = 1;
                                end.Marker = 1;
                                break;
                            }
                        }

                        start = end.Next;
                    }
                }
            }

            private static TransitionList EmptyRow()
            {
                var row = new TransitionList();
                row.AddSentinel();
                return row;
            }
        }

        private partial class LineScanner
        {
            private unsafe void ScanLinePixelTypeDependent(int width, int line, byte* pixels, TransitionList tl)
            {
                bool inside = false;
                for (int x = 0; x < width; x++)
                {
                    if ((pixels[x] != 0) != inside)
                    {
                        inside = !inside;
                        tl.Add(x, line);
                    }
                }

                if (inside)
                {
                    tl.Add(width, line);
                }
            }

            private unsafe void ScanLinePixelTypeDependent(int width, int line, ushort* pixels, TransitionList tl)
            {
                bool inside = false;
                for (int x = 0; x < width; x++)
                {
                    if ((pixels[x] != 0) != inside)
                    {
                        inside = !inside;
                        tl.Add(x, line);
                    }
                }

                if (inside)
                {
                    tl.Add(width, line);
                }
            }

            private unsafe void ScanLinePixelTypeDependent(int width, int line, float* pixels, TransitionList tl)
            {
                bool inside = false;
                for (int x = 0; x < width; x++)
                {
                    if ((pixels[x] != 0) != inside)
                    {
                        inside = !inside;
                        tl.Add(x, line);
                    }
                }

                if (inside)
                {
                    tl.Add(width, line);
                }
            }
        }
    }
}
