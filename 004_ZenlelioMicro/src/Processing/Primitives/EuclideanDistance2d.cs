/*
 * Computes, for every non-zero input pixel, the Euclidean distance to the nearest zero pixel by
 * growing distance fronts outward from the zero pixels that border non-zero ones.
 * PrepareMarginSeedFromImage reads the image three lines at a time through LineTriple. It writes 0
 * or an infinite squared distance into an Image2dDist and seeds TupleLists with the directions in
 * which each border zero pixel sees foreground. The pass loop then lets Propagate push each front
 * one ring further and lower squared distances until no pixel improves. Finally the squared
 * distances go to WriteOutputImage.
 */
using System;
using System.Collections.Generic;

using CyriTix.Primitives;
using CyriTix;


namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Eucleadian Distance Transform (EDT) as 2 different 1d-EDTs
    /// </summary>
    ///
    public partial class EuclideanDistance2d : ImageProcessingPrimitive2d1In1Out
    {
        // marker value for positions outside of the image
        private const long outside = 3L;

        //Boolean to enable normalized EDT
        private bool NormalizeToMaxDistance { get; set; }

        /// <summary>
        ///  ctor without params. uses standard values for all properties
        /// </summary>
        public EuclideanDistance2d()
        {
            this.NormalizeToMaxDistance = false;
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray8 || pixelType == PixelType.Gray16;
        }

        public override void Execute()
        {
            using (new ImageDataLock(new Image2d[] { Input, Output }))
            {
                ExecuteOnData(Input.Data, Output.Data);
            }
        }

        /// <summary>
        /// Processes only the top-left width × height region, and unlike ExecuteOnData it checks
        /// neither size nor pixel type, so both images must be at least that large.
        /// </summary>
        public void ExecuteRoi(int width, int height)
        {
            using (new ImageDataLock(new Image2d[] { Input, Output}))
            {
                ComputeEuclideanDistance(Input.Data, Output.Data, NormalizeToMaxDistance, width, height);
            }
        }

        public void ExecuteOnData(Image2dData inputData, Image2dData outputData)
        {
            ProcessingExceptionHelper.VerifySameSizeAndPixelType(this, ref inputData, ref outputData);
            ComputeEuclideanDistance(inputData, outputData, NormalizeToMaxDistance);
        }

        // Implementation of Euclidean Distance Transform (EDT) as 2 different 1d-EDTs
        private void ComputeEuclideanDistance(Image2dData imageInp, Image2dData imageOut, bool normalizeToMaxDistance)
        {
            // clip to smaller size
            int width = Math.Min(imageInp.width, imageOut.width);
            // Example: a 100×80 input and a 90×100 output give a 90×80 region.
            int height = Math.Min(imageInp.height, imageOut.height);

            ComputeEuclideanDistance(imageInp, imageOut, normalizeToMaxDistance, width, height);
        }

        private void ComputeEuclideanDistance(Image2dData imageInp,
                                                     Image2dData imageOut, 
                                                     bool  normalizeToMaxDistance, 
                                                     int width, 
                                                     int height)
        {
            // create a distance map of integer in the size of the image
            Image2dDist imageDist = new Image2dDist(width, height);

            // create some lists for tuples to write into
            TupleLists inputlists = new TupleLists();

            // separate the input image into two 1d layers: test for map of
            // binary values: - zeros are set in the list and the distance map (value 0)
            // - otherwise test for local non-zero margins: set triples in the lists,
            //   and infinite values in the map.
            PrepareMarginSeedFromImage(imageInp, imageDist, inputlists, width, height);

            // pass is the ring number: in pass p a front moves from p-1 to p pixels along each
            // axis it travels, and Propagate derives the squared-distance step from it.
            int pass = 0;

            // if the input image was entirely filled value 255 than there is nothing to do
            // 'cause all distances will be zero.
            while (!inputlists.AreEmpty)
            {
                pass++;
                // combine two consecutive passes in one buffer
                // (condition for output value propagation:
                // j>=i to be able to propagate in the same buffer)
                for (int i = 1; i <= 2; i++)
                {
                    // List 1 holds fronts that move only along the axes and list 2 holds diagonal
                    // fronts, which spread axially in the i = 1 round and diagonally in the i = 2
                    // round; the old list 2 is read in both rounds and is only replaced after the
                    // second, which is why j starts at i.
                    List<Tuple> forthelist = new List<Tuple>();

                    for (int j = i; j <= 2; j++)
                        Propagate(inputlists[j], forthelist, imageDist, i, pass);

                    // Each pass continues only from pixels whose distance was lowered in the
                    // previous pass, and the loop ends once neither list gained an entry.
                    inputlists[i] = forthelist;
                }
            }

            // Final computation of the output distance map
            WriteOutputImage(imageDist, imageOut, width, height, normalizeToMaxDistance);
        }


        private static void Error(int code)
        {
            // Throws ApplicationException with the code in its message; MakeNewDeltas uses it for
            // a norm other than 1 or 2.
            throw new ApplicationException("Error " + code + " in Euclidean Distance");
        }

        private void PrepareMarginSeedFromImage(Image2dData imageInp,
                                                       Image2dDist imageDist,
                                                       TupleLists inputlists,
                                                       int width,
                                                       int height)
        {
            int[] topLine, midLine, botLine;
            // LineTriple supplies the line above, the current line and the line below, each padded
            // with a zero entry on the left and right, so wCount runs 1..width and the neighbours
            // of edge pixels read as zero.
            LineTriple linetriple = new LineTriple(imageInp, width, height);

            for (int hCount = 0; hCount < height; hCount++)
            {
                linetriple.GetTriple(hCount, out topLine, out midLine, out botLine);
                for (int wCount = 1; wCount <= width; wCount++)
                {
                    int i = wCount - 1;
                    // if pixel is null : set the triple to zero (plane 0)
                    // otherwise test for a non-zero margin in the input image
                    // and create a buffer triple with a value for output in (i, y)
                    if (midLine[wCount] != 0)
                    {
                        // Foreground starts at long.MaxValue, so any propagated squared distance
                        // replaces it.
                        imageDist.SetInfty(i, hCount);
                        continue;
                    }

                    // Background pixels keep distance 0 and are never overwritten, since no
                    // squared distance is below 0.
                    imageDist.SetZero(i, hCount);

                    // compute the numeric code sum :  1 2 3
                    // representing the location of    4 0 5
                    // the set complement with respect 6 7 8
                    // to the current point
                    int offset = (midLine[wCount - 1] << 1) + midLine[wCount + 1];
                    // With line entries of 0 and 1 this builds a 4-bit code from the four direct
                    // neighbours (right 1, left 2, bottom 4, top 8); for example, foreground to
                    // the right and below gives 1 + 4 = 5.
                    int temp = (topLine[wCount] << 1) + botLine[wCount];
                    int code = (temp << 2) + offset;

                    // Push tuples onto the appropriate lists
                    if (code != 0)
                        inputlists.AddNewTuples(code, i, hCount);
                }
            }
        }

        private void Propagate(List<Tuple> oldlist,
                                      List<Tuple> newlist,
                                      Image2dDist imageDist,
                                      int norm,
                                      int pass)
        {
            // Step in squared distance for pass p is 2p-1 per axis moved, since p² - (p-1)² =
            // 2p-1, and norm 2 moves along both axes, which doubles it. Example: a seed at 0 gives
            // 1 axially and 2 diagonally in pass 1; in pass 2 these become 1+3 = 4 and 2+6 = 8,
            // and the axial step from the diagonal front gives 2+3 = 5 = 2²+1².
            long newdistance = (2 * pass - 1) * norm;
            long newdistancesquare;

            List<Vect> newdeltas;

            foreach (Tuple t in oldlist)
            {
                newdistancesquare = t.distancesquare + newdistance;
                // A norm 1 step splits the previous delta into its nonzero x and y parts, while a
                // norm 2 step keeps only a fully diagonal delta.
                newdeltas = t.oldDelta.MakeNewDeltas(norm);
                foreach (Vect v in newdeltas)
                {
                    Vect newpoint = t.position + v;

                    long distance_value = imageDist.Get(newpoint);
                    // Margin cells hold outside = 3, which is never a real squared distance
                    // because 3 is not a sum of two squares, so fronts stop at the image edge; a
                    // pixel is only taken over and queued again when the new squared distance is
                    // strictly lower.
                    if ((distance_value != outside) && (newdistancesquare < distance_value))
                    {
                        imageDist.Set(newpoint, newdistancesquare);
                        newlist.Add(new Tuple(newpoint, v, newdistancesquare));
                    }
                }
            }
        }

        /// <summary>
        /// Converts a squared distance to a distance, scales it by normalize and clamps it to 255
        /// before the cast; for example, 90000 gives 300 and is stored as 255, and pixels never
        /// reached keep long.MaxValue and also clamp.
        /// </summary>
        private byte SqrtByte(long value, double normalize)
        {
            return (byte)Math.Min(255, normalize * Math.Sqrt(value));
        }

        private byte SqrtByte(long value)
        {
            return (byte)Math.Min(255, Math.Sqrt(value));
        }

        /// <summary>
        /// Same as SqrtByte, but clamped to 65535.
        /// </summary>
        private ushort SqrtWord(long value, double normalize)
        {
            return (ushort)Math.Min(65535, normalize * Math.Sqrt(value));
        }

        private ushort SqrtWord(long value)
        {
            return (ushort)Math.Min(65535, Math.Sqrt(value));
        }

        /// <summary>
        /// Float results are not clamped, so a pixel never reached yields about 3.04e9.
        /// </summary>
        private float SqrtFloat(long value, double normalize)
        {
            return (float)(normalize * Math.Sqrt(value));
        }

        private float SqrtFloat(long value)
        {
            return (float)Math.Sqrt(value);
        }

        /// <summary>
        /// Mutable integer point, used both for pixel positions and for unit steps whose components
        /// are -1, 0 or 1.
        /// </summary>
        private class Vect
        {
            private int x;
            internal int X
            {
                get { return x; }
                set { x = value; }
            }
            private int y;
            internal int Y
            {
                get { return y; }
                set { y = value; }
            }

            public Vect(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
            /// <summary>
            /// Returns a new Vect, so adding a delta never changes the stored position.
            /// </summary>
            public static Vect operator +(Vect a, Vect b)
            {
                return new Vect(a.x + b.x, a.y + b.y);
            }

            /// <summary>
            /// Example: delta (1, -1) gives (1, 0) and (0, -1) for norm 1 and (1, -1) for norm 2,
            /// while an axial delta (0, 1) gives only (0, 1) for norm 1 and nothing for norm 2, so
            /// axial fronts never turn diagonal.
            /// </summary>
            public List<Vect> MakeNewDeltas(int norm)
            {
                List<Vect> newdeltas = new List<Vect>(2);

                switch (norm)
                {
                    case 1:
                        if (x != 0) { newdeltas.Add(new Vect(x, 0)); }
                        if (y != 0) { newdeltas.Add(new Vect(0, y)); }
                        break;
                    case 2:
                    if (x != 0 && y != 0)
                    {
                        newdeltas.Add(new Vect(x, y));
                    }
                    break;
                default:
                    Error(10);
                    break;
                }
                return (newdeltas);
            }
        }

        /// <summary>
        /// One front element: the pixel reached, the step that reached it (which fixes the
        /// directions it may continue in), and its squared distance.
        /// </summary>
        private class Tuple
        {
            public Vect position;
            public Vect oldDelta;
            public long distancesquare;
            public Tuple(Vect position, Vect olddelta, long distancesquare)
            {
                this.position = position;
                this.oldDelta = olddelta;
                this.distancesquare = distancesquare;
            }
        }

        /// <summary>
        /// Index 0 is never filled; index 1 holds axial fronts and index 2 diagonal fronts,
        /// matching the norm that Propagate uses with them.
        /// </summary>
        private class TupleLists
        {
            private List<Tuple>[] tupleLists = new List<Tuple>[3];
            public TupleLists()
            {
                tupleLists[0] = null;
                tupleLists[1] = new List<Tuple>();
                tupleLists[2] = new List<Tuple>();
            }
            public List<Tuple> this[int index]
            {
                get { return tupleLists[index]; }
                set { tupleLists[index] = value; }
            }
            public bool AreEmpty
            {
                get
                {
                    return (tupleLists[1].Count == 0) && (tupleLists[2].Count == 0);
                }
            }
            /// <summary>
            /// A single axial neighbour gives one axial front toward it, and two opposite
            /// neighbours give two. Any code with both a horizontal and a vertical neighbour gives
            /// only diagonal fronts in list 2, which Propagate also spreads axially. Example: code
            /// 5 (right and below) adds delta (1, 1) to list 2. Codes 0 and above 15 add nothing,
            /// and the return value is the number of fronts added.
            /// </summary>
            public int AddNewTuples(int neighbourcode, int x, int y)
            {
                int assigned = 0;
                Vect position = new Vect(x, y);

                switch (neighbourcode)
                {
                    case 1:
                        AddOneTuple(1, 1, 0, position);
                        assigned = 1;
                        break;
                    case 2:
                        AddOneTuple(1, -1, 0, position);
                        assigned = 1;
                        break;
                    case 3:
                        AddOneTuple(1, -1, 0, position);
                        AddOneTuple(1, 1, 0, position);
                        assigned = 2;
                        break;
                    case 4:
                        AddOneTuple(1, 0, 1, position);
                        assigned = 1;
                        break;
                    case 5:
                        AddOneTuple(2, 1, 1, position);
                        assigned = 1;
                        break;
                    case 6:
                        AddOneTuple(2, -1, 1, position);
                        assigned = 1;
                        break;
                    case 7:
                        AddOneTuple(2, -1, 1, position);
                        AddOneTuple(2, 1, 1, position);
                        assigned = 2;
                        break;
                    case 8:
                        AddOneTuple(1, 0, -1, position);
                        assigned = 1;
                        break;
                    case 9:
                        AddOneTuple(2, 1, -1, position);
                        assigned = 1;
                        break;
                    case 10:
                        AddOneTuple(2, -1, -1, position);
                        assigned = 1;
                        break;
                    case 11:
                        AddOneTuple(2, -1, -1, position);
                        AddOneTuple(2, 1, -1, position);
                        assigned = 2;
                        break;
                    case 12:
                        AddOneTuple(1, 0, -1, position);
                        AddOneTuple(1, 0, 1, position);
                        assigned = 2;
                        break;
                    case 13:
                        AddOneTuple(2, 1, -1, position);
                        AddOneTuple(2, 1, 1, position);
                        assigned = 2;
                        break;
                    case 14:
                        AddOneTuple(2, -1, -1, position);
                        AddOneTuple(2, -1, 1, position);
                        assigned = 2;
                        break;
                    case 15:
                        AddOneTuple(2, -1, -1, position);
                        AddOneTuple(2, -1, 1, position);
                        AddOneTuple(2, 1, -1, position);
                        AddOneTuple(2, 1, 1, position);
                        assigned = 4;
                        break;
                    default:
                        break;
                } // switch
                return assigned;
            } // addNewTuples
            private void AddOneTuple(int norm, int deltaX, int deltaY, Vect position)
            {
                // Seeds start at squared distance 0 because they are the zero pixels themselves.
                this[norm].Add(new Tuple(position, new Vect(deltaX, deltaY), 0));
            }
        }

        /// <summary>
        /// Squared distances stored with a one-cell margin on every side and addressed with x and y
        /// shifted by one, so positions -1, width and height land in the margin.
        /// </summary>
        private class Image2dDist
        {
            private int width;
            private int ewidth;
            private int height;
            private int eheight;
            private long[,] distance;

            public Image2dDist(int width, int height)
            {
                this.width = width;
                this.ewidth = width + 2;
                this.height = height;
                this.eheight = height + 2;
                this.distance = new long[eheight, ewidth];
                ClearMargins();
            }

            public int Width
            {
                get { return width; }
            }

            public int Height
            {
                get { return height; }
            }

            private void ClearMargins()
            {
                for (int i = 0; i < ewidth; i++)
                {
                    distance[0, i] = outside;
                    distance[eheight - 1, i] = outside;
                }
                for (int j = 0; j < eheight; j++)
                {
                    distance[j, 0] = outside;
                    distance[j, ewidth - 1] = outside;
                }
            }

            public void Set(int x, int y, long value)
            {
                distance[y + 1, x + 1] = value;
            }
            public void Set(Vect position, long value)
            {
                Set(position.X, position.Y, value);
            }

            public long Get(int x, int y)
            {
                return distance[y + 1, x + 1];
            }

            public long Get(Vect position)
            {
                return Get(position.X, position.Y);
            }

            public void SetInfty(int x, int y)
            {
                Set(x, y, long.MaxValue);
            }

            public void SetZero(int x, int y)
            {
                Set(x, y, 0);
            }

            /// <summary>
            /// Scans only the interior and returns a squared value, long.MaxValue if any pixel was
            /// never reached, and 0 for an empty region.
            /// </summary>
            public long MaxDistance()
            {
                long maxdist = 0;

                for (int j = 0; j < height; j++)
                {
                    for (int i = 0; i < width; i++)
                    {
                        long value = Get(i, j);
                        if (value > maxdist)
                        {
                            maxdist = value;
                        }
                    }
                }
                return maxdist;
            }
        }

        private partial class LineTriple
        {
            /// <summary>
            /// Used for the padding entries and for the lines above the first and below the last
            /// row; because it is 0, these positions never seed a front.
            /// </summary>
            private const int MARGVAL = 0;
            private Image2dData image;
            private int width;
            private int height;
            // pointer to lines
            private int[] top;
            private int[] mid;
            private int[] bot;

            public LineTriple(Image2dData imageInp, int width, int height)
            {
                this.image = imageInp;
                this.width = width;
                this.height = height;
                this.top = new int[width + 2];
                this.mid = new int[width + 2];
                this.bot = new int[width + 2];
                ClearLeftAndRightMargins();
            }

            public void GetTriple(int lineNumber, out int[] topline, out int[] midline, out int[] botline)
            {
                if (lineNumber == 0)
                {
                    ClearLine(top);
                    FetchLine(mid, 0);
                    if (height > 1)
                        FetchLine(bot, 1);
                    else
                        ClearLine(bot);
                }
                else
                {
                    if (lineNumber == height - 1)
                    {
                        Shift();
                        ClearLine(bot);
                    }
                    else
                    {
                        Shift();
                        FetchLine(bot, lineNumber + 1);
                    }
                }
                topline = top;
                midline = mid;
                botline = bot;
            }

            private void Shift()
            {
                // The old top buffer becomes the new bottom one and is always refilled or cleared
                // right after.
                int[] temp = top;
                top = mid;
                mid = bot;
                bot = temp;
            }

            private void ClearLeftAndRightMargins()
            {

                top[0] = MARGVAL;
                top[width + 1] = MARGVAL;
                mid[0] = MARGVAL;
                mid[width + 1] = MARGVAL;
                bot[0] = MARGVAL;
                bot[width + 1] = MARGVAL;
            }

            private void ClearLine(int[] line)
            {
                // Also clears the padding entries, which keep the same value the constructor gave
                // them.
                for (int i = 0; i < width + 2; i++)
                {
                    line[i] = MARGVAL;
                }
            }
          }
    }
}
