/*
 * Builds sample overlay sets: each factory makes one shapes collection with its own colours, adds
 * shapes laid out near (0,0), and passes the whole collection to Translate with the caller's
 * origin before returning it. CreateTestShapes runs the same factory sequence twice to fill two
 * ShapesData sets and combines them in a ShapesDataAggregator, the second at (250,250). The nested
 * RegionGenerator builds crack-coded contours, packing 2-bit crack codes eight to a ushort through
 * UShortCrackHelper, and returns them with a bounding box for the crack-region samples.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Graphics;
using CrackCode = Zenlelio.Micro.Analyzing.Regions.CrackCode;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    public static class ShapesTest
    {
        /// <summary>
        /// Builds a ShapesData holding one line from (1,1) to (2,2); nothing is returned, so the
        /// set exists only until the method ends.
        /// </summary>
        public static void Test()
        {
            var shapesData = new ShapesData();
            var lineShapes = new LineShapes();
            var lineShape1 = new LineShape();
            lineShape1.StartPoint = new Point(1, 1);
            lineShape1.EndPoint = new Point(2, 2);
            lineShapes.Add(lineShape1);
            shapesData.AddShapes(lineShapes);
        }

        /// <summary>
        /// Both sets are filled by the same calls, so they hold the same kinds at the same origins;
        /// the aggregator takes the first with offset (0,0) in its constructor and the second
        /// through Add with (250,250), and is returned as the IShapesData result.
        /// </summary>
        public static IShapesData CreateTestShapes()
        {
            var shapesData = new ShapesData();
            // Grid layout: columns at x = 10, 150, 290 and 430 give each sample 140 units, room
            // for the 100-unit shapes most factories build plus a 40-unit gap; rows start at y =
            // 10, 150 and 290.
            shapesData.AddShapes(CreateSimplePolygons(new Point(10, 10)));
            shapesData.AddShapes(CreateFilledPolygons(new Point(150, 10)));
            shapesData.AddShapes(CreatePolygonWithHole(new Point(290, 10)));
            shapesData.AddShapes(CreateFiledPolygonWithHole(new Point(430, 10)));

            shapesData.AddShapes(CreateSimpleRectangle(new Point(10, 150)));
            shapesData.AddShapes(CreateFilledRectangle(new Point(150, 150)));
            shapesData.AddShapes(CreateSimpleCircle(new Point(290, 150)));
            shapesData.AddShapes(CreateFilledCircle(new Point(430, 150)));

            shapesData.AddShapes(CreateLines(new Point(10, 290)));
            shapesData.AddShapes(CreatePoints(new Point(430, 290)));
            // Each diamond's box is Rect(0, 50, 100, 100) before Translate, and these four origins
            // are 100 apart in x or y, matching that size; they lie between the grid positions
            // used by the rows above.
            shapesData.AddShapes(CreateSimpleCrackRegion(new Point(150, 200)));
            shapesData.AddShapes(CreateFilledCrackRegion(new Point(250, 200)));
            shapesData.AddShapes(CreateFilledWithHoleCrackRegion(new Point(150, 300)));
            shapesData.AddShapes(CreateWithHoleCrackRegion(new Point(250, 300)));

            // CreateText2 and CreateText3 share x = 512, sit 100 units apart in y and differ only
            // in ScaleTextSize.
            shapesData.AddShapes(CreateText(new Point(10, 455)));
            shapesData.AddShapes(CreateText2(new Point(512, 384)));
            shapesData.AddShapes(CreateText3(new Point(512, 484)));

            shapesData.AddShapes(CreateSinglePoints(new Point(0, 0)));

            var shapesDataAggregator = new ShapesDataAggregator(shapesData, new Point(0,0));
            var shapesData2 = new ShapesData();
            shapesData2.AddShapes(CreateSimplePolygons(new Point(10, 10)));
            shapesData2.AddShapes(CreateFilledPolygons(new Point(150, 10)));
            shapesData2.AddShapes(CreatePolygonWithHole(new Point(290, 10)));
            shapesData2.AddShapes(CreateFiledPolygonWithHole(new Point(430, 10)));

            shapesData2.AddShapes(CreateSimpleRectangle(new Point(10, 150)));
            shapesData2.AddShapes(CreateFilledRectangle(new Point(150, 150)));
            shapesData2.AddShapes(CreateSimpleCircle(new Point(290, 150)));
            shapesData2.AddShapes(CreateFilledCircle(new Point(430, 150)));

            shapesData2.AddShapes(CreateLines(new Point(10, 290)));
            shapesData2.AddShapes(CreatePoints(new Point(430, 290)));
            shapesData2.AddShapes(CreateSimpleCrackRegion(new Point(150, 200)));
            shapesData2.AddShapes(CreateFilledCrackRegion(new Point(250, 200)));
            shapesData2.AddShapes(CreateFilledWithHoleCrackRegion(new Point(150, 300)));
            shapesData2.AddShapes(CreateWithHoleCrackRegion(new Point(250, 300)));

            shapesData2.AddShapes(CreateText(new Point(10, 455)));
            shapesData2.AddShapes(CreateText2(new Point(512, 384)));
            shapesData2.AddShapes(CreateText3(new Point(512, 484)));

            shapesData2.AddShapes(CreateSinglePoints(new Point(0, 0)));

            shapesDataAggregator.Add(shapesData2, new Point(250, 250));

            return shapesDataAggregator;
        }

        public static ShapesBase CreateLines(Point origin)
        {
            var lineShapes = new LineShapes(System.Windows.Media.Color.FromRgb(0xff, 0, 0xff));
            // A new Random on each call: on .NET Framework the parameterless constructor seeds
            // from the tick count, so the two CreateLines calls made in quick succession by
            // CreateTestShapes can produce the same fifty lines.
            var random = new Random();
            for (int i = 0; i < 50; i++)
            {
                // Random.Next excludes its upper bound, so every endpoint coordinate is an integer
                // from 0 to 99 before Translate.
                var lineShape = new LineShape(new Point(random.Next(0, 100), random.Next(0, 100)), new Point(random.Next(0, 100), random.Next(0, 100)));
                lineShapes.Add(lineShape);
            }
            lineShapes.Translate(origin);
            lineShapes.CalcBoundingBoxes(true);

            return lineShapes;
        }

        /// <summary>
        /// Two points at half-unit coordinates, each built with the extra argument 1.0; this set
        /// gets no CalcBoundingBoxes call.
        /// </summary>
        public static ShapesBase CreateSinglePoints(Point origin)
        {
            var pointShapes = new PointShapes(System.Windows.Media.Color.FromRgb(0xff, 0x36, 0x05));
            var pointShape = new PointShape(new Point(66.5, 91.5), 1.0);
            pointShapes.Add(pointShape);
            pointShape = new PointShape(new Point(0.5, 0.5), 1.0);
            pointShapes.Add(pointShape);
            pointShapes.Translate(origin);
            return pointShapes;
        }

        /// <summary>
        /// One point per style used here (Plus, Cross, Rectangle, Circle), spaced 10 units apart
        /// along x from (0,0) to (30,0).
        /// </summary>
        public static ShapesBase CreatePoints(Point origin)
        {
            var pointShapes = new PointShapes(System.Windows.Media.Color.FromRgb(0, 0xff, 0xff));
            var pointShape = new PointShape(new Point(0, 0));
            pointShape.Style = PointStyle.Cross;
            pointShapes.Add(pointShape);
            pointShape = new PointShape(new Point(10, 0));
            pointShape.Style = PointStyle.Cross;
            pointShapes.Add(pointShape);
            pointShape = new PointShape(new Point(20, 0));
            pointShape.Style = PointStyle.Rect;
            pointShapes.Add(pointShape);
            pointShape = new PointShape(new Point(30, 0));
            pointShape.Style = PointStyle.Circle;
            pointShapes.Add(pointShape);
            pointShapes.Translate(origin);
            pointShapes.CalcBoundingBoxes(true);
            return pointShapes;
        }

        public static ShapesBase CreateSimpleRectangle(Point origin)
        {
            var rectangleShapes = new RectangleShapes(System.Windows.Media.Color.FromRgb(0xff, 0, 0));
            var rectangleShape = new RectangleShape(new Point(0, 0), 100, 100);
            rectangleShapes.Add(rectangleShape);
            rectangleShapes.Translate(origin);
            rectangleShapes.CalcBoundingBoxes(true);
            return rectangleShapes;
        }

        /// <summary>
        /// Same rectangle as CreateSimpleRectangle; the only difference is the second colour given
        /// to the RectangleShapes constructor.
        /// </summary>
        public static ShapesBase CreateFilledRectangle(Point origin)
        {
            var rectangleShapes = new RectangleShapes(System.Windows.Media.Color.FromRgb(0xff, 0, 0), System.Windows.Media.Color.FromRgb(0, 0, 0xff));
            var rectangleShape = new RectangleShape(new Point(0, 0), 100, 100);
            rectangleShapes.Add(rectangleShape);
            rectangleShapes.Translate(origin);
            rectangleShapes.CalcBoundingBoxes(true);
            return rectangleShapes;
        }

        /// <summary>
        /// One circle from point (50,50) and 50; the shape's own CalcBoundingBox is called before
        /// Add, and unlike CreateFilledCircle the set's CalcBoundingBoxes is not.
        /// </summary>
        public static ShapesBase CreateSimpleCircle(Point origin)
        {
            var circleShapes = new CircleShapes(System.Windows.Media.Color.FromRgb(0xff, 0, 0));
            var circleShape = new CircleShape(new Point(50, 50), 50);
            circleShape.CalcBoundingBox();
            circleShapes.Add(circleShape);
            circleShapes.Translate(origin);
            return circleShapes;
        }

        public static ShapesBase CreateFilledCircle(Point origin)
        {
            var circleShapes = new CircleShapes(System.Windows.Media.Color.FromRgb(0xff, 0, 0), System.Windows.Media.Color.FromRgb(0, 0, 0xff));
            var circleShape = new CircleShape(new Point(50, 50), 50);
            circleShape.CalcBoundingBox();
            circleShapes.Add(circleShape);
            circleShapes.Translate(origin);
            circleShapes.CalcBoundingBoxes(true);
            return circleShapes;
        }

        public static ShapesBase CreateSimplePolygons(Point origin)
        {
            var polygonShapes = new PolygonShapes(System.Windows.Media.Color.FromRgb(0xff, 0, 0));
            var polygonShape = new PolygonShape();
            // The ring is closed by repeating (0,0); the step from (100,100) in to (50,50) and
            // back out to (0,100) cuts a V-shaped notch into the lower edge, so the polygon is
            // concave.
            polygonShape.SetOuterPoints(new Point[] { new Point(0, 0), new Point(100, 0), new Point(100, 100), new Point(50, 50), new Point(0, 100), new Point(0, 0) });
            polygonShapes.Add(polygonShape);

            polygonShapes.Translate(origin);
            polygonShapes.CalcBoundingBoxes(true);
            return polygonShapes;
        }

        /// <summary>
        /// Same concave outline as CreateSimplePolygons with a second colour in the PolygonShapes
        /// constructor; no CalcBoundingBoxes call follows.
        /// </summary>
        public static ShapesBase CreateFilledPolygons(Point origin)
        {
            var polygonShapes = new PolygonShapes(System.Windows.Media.Color.FromRgb(0xff, 0, 0), System.Windows.Media.Color.FromRgb(0, 0xff, 0));
            var polygonShape = new PolygonShape();
            polygonShape.SetOuterPoints(new Point[] { new Point(0, 0), new Point(100, 0), new Point(100, 100), new Point(50, 50), new Point(0, 100), new Point(0, 0) });
            polygonShapes.Add(polygonShape);

            polygonShapes.Translate(origin);
            return polygonShapes;
        }

        public static ShapesBase CreatePolygonWithHole(Point origin)
        {
            var polygonShapes = new PolygonShapes(System.Windows.Media.Color.FromRgb(0xff, 0, 0));
            var polygonShape = new PolygonShape();
            polygonShape.SetOuterPoints(new Point[] { new Point(0, 0), new Point(100, 0), new Point(100, 100), new Point(50, 50), new Point(0, 100), new Point(0, 0) });
            // The inner ring is a diamond with corners (40,20), (50,30), (40,40) and (30,30),
            // closed back to (40,20); it spans y = 20 to 40, above the notch tip at (50,50), so it
            // lies inside the outer ring.
            polygonShape.AddInnerPoints(new Point[] { new Point(40, 20), new Point(50, 30), new Point(40, 40), new Point(30, 30), new Point(40, 20) });

            polygonShapes.Add(polygonShape);

            polygonShapes.Translate(origin);
            return polygonShapes;
        }

        public static ShapesBase CreateFiledPolygonWithHole(Point origin)
        {
            var polygonShapes = new PolygonShapes(System.Windows.Media.Color.FromRgb(0xff, 0, 0), System.Windows.Media.Color.FromRgb(0, 0xff, 0));
            var polygonShape = new PolygonShape();
            polygonShape.SetOuterPoints(new Point[] { new Point(0, 0), new Point(100, 0), new Point(100, 100), new Point(50, 50), new Point(0, 100), new Point(0, 0) });
            polygonShape.AddInnerPoints(new Point[] { new Point(40, 20), new Point(50, 30), new Point(40, 40), new Point(30, 30), new Point(40, 20) });
            // A second diamond centred at (60,30) beside the first one centred at (40,30); the two
            // holes meet only at their shared corner (50,30).
            polygonShape.AddInnerPoints(new Point[] { new Point(60, 20), new Point(70, 30), new Point(60, 40), new Point(50, 30), new Point(60, 20) });

            polygonShapes.Add(polygonShape);

            polygonShapes.Translate(origin);
            return polygonShapes;
        }


        public static ShapesBase CreateSimpleCrackRegion(Point origin)
        {
            var crackRegionShapes = new CrackRegionShapes(System.Windows.Media.Color.FromRgb(0xff, 0x50, 0));
            var crackRegionShape = new CrackRegionShape();
            Rect rectangle;
            // Width 50 starting at (50,50) gives 8·50 − 4 = 396 cracks and the box Rect(0, 50,
            // 100, 100), which is copied onto the shape together with the contour.
            var contourInfo = RegionGenerator.GenerateDiamondRegion(50, 50, 50, out rectangle);
            crackRegionShape.BoundingBox = rectangle;
            crackRegionShape.OuterCrackRegion = contourInfo;
            crackRegionShapes.Add(crackRegionShape);

            crackRegionShapes.Translate(origin);
            return crackRegionShapes;
        }

        /// <summary>
        /// Same contour as CreateSimpleCrackRegion; only the second colour in the CrackRegionShapes
        /// constructor differs.
        /// </summary>
        public static ShapesBase CreateFilledCrackRegion(Point origin)
        {
            var crackRegionShapes = new CrackRegionShapes(System.Windows.Media.Color.FromRgb(0xff, 0x50, 0), System.Windows.Media.Color.FromRgb(43, 200, 95));
            var crackRegionShape = new CrackRegionShape();
            Rect rectangle;
            var contourInfo = RegionGenerator.GenerateDiamondRegion(50, 50, 50, out rectangle);
            crackRegionShape.BoundingBox = rectangle;
            crackRegionShape.OuterCrackRegion = contourInfo;
            crackRegionShapes.Add(crackRegionShape);

            crackRegionShapes.Translate(origin);
            return crackRegionShapes;
        }

        public static ShapesBase CreateFilledWithHoleCrackRegion(Point origin)
        {
            var crackRegionShapes = new CrackRegionShapes(System.Windows.Media.Color.FromRgb(5, 0x50, 0xff), System.Windows.Media.Color.FromRgb(203, 200, 9));
            var crackRegionShape = new CrackRegionShape();
            Rect rectangle;
            var contourInfo = RegionGenerator.GenerateDiamondRegion(50, 50, 50, out rectangle);
            crackRegionShape.BoundingBox = rectangle;
            crackRegionShape.OuterCrackRegion = contourInfo;
            // The hole is a width-10 diamond starting at (50,75): 8·10 − 4 = 76 cracks packed into
            // ten ushorts, with a box of Rect(40, 75, 20, 20) inside the outer box; that box is
            // not kept, only its start, count and packed cracks go to AddInnerCracks.
            contourInfo = RegionGenerator.GenerateDiamondRegion(10, 50, 75);
            crackRegionShape.AddInnerCracks(contourInfo.Start, contourInfo.CracksCount, contourInfo.PackedCracks);
            crackRegionShapes.Add(crackRegionShape);

            crackRegionShapes.Translate(origin);
            return crackRegionShapes;
        }

        /// <summary>
        /// Same outer and inner contours as CreateFilledWithHoleCrackRegion, with only one colour
        /// passed to the constructor.
        /// </summary>
        public static ShapesBase CreateWithHoleCrackRegion(Point origin)
        {
            var crackRegionShapes = new CrackRegionShapes(System.Windows.Media.Color.FromRgb(5, 0x50, 0xff));
            var crackRegionShape = new CrackRegionShape();
            Rect rectangle;
            var contourInfo = RegionGenerator.GenerateDiamondRegion(50, 50, 50, out rectangle);
            crackRegionShape.BoundingBox = rectangle;
            crackRegionShape.OuterCrackRegion = contourInfo;
            contourInfo = RegionGenerator.GenerateDiamondRegion(10, 50, 75);
            crackRegionShape.AddInnerCracks(contourInfo.Start, contourInfo.CracksCount, contourInfo.PackedCracks);
            crackRegionShapes.Add(crackRegionShape);

            crackRegionShapes.Translate(origin);
            return crackRegionShapes;
        }

        public static ShapesBase CreateText(Point origin)
        {
            var textShapes = new TextShapes(System.Windows.Media.Color.FromRgb(0, 0, 0));
            var textShape = new TextShape("The quick brown fox jumps over the lazy dog\nTestText");
            textShapes.Add(textShape);
            textShapes.Translate(origin);
            return textShapes;
        }

        public static ShapesBase CreateText2(Point origin)
        {
            var textShapes = new TextShapes(System.Windows.Media.Color.FromRgb(0, 0, 0));
            // ScaleTextSize and Points are set on the collection before the shape is added;
            // CreateText3 is identical except that ScaleTextSize is false.
            textShapes.ScaleTextSize = true;
            textShapes.Points = 10;
            var textShape = new TextShape("Lorem ipsum (scale)");
            textShapes.Add(textShape);
            textShapes.Translate(origin);
            return textShapes;
        }

        public static ShapesBase CreateText3(Point origin)
        {
            var textShapes = new TextShapes(System.Windows.Media.Color.FromRgb(0, 0, 0));
            textShapes.ScaleTextSize = false;
            textShapes.Points = 10;
            var textShape = new TextShape("Lorem ipsum (no scale)");
            textShapes.Add(textShape);
            textShapes.Translate(origin);
            return textShapes;
        }

        /// <summary>
        /// Produces contours in the packed form ContourInfo holds: each crack is a 2-bit code,
        /// eight per ushort, filled from the lowest bits upward.
        /// </summary>
        internal class RegionGenerator
        {
            /// <summary>
            /// Collects up to eight 2-bit codes in one ushort, and position is the bit offset of
            /// the next free slot (0, 2, …, 16). For example, adding codes 1, 2 and 3 gives us = 1
            /// | 2&lt;&lt;2 | 3&lt;&lt;4 = 57, position 6 and GetValidCrackCount 3.
            /// </summary>
            internal sealed class UShortCrackHelper
            {
                private byte position = 0;
                private ushort us = 0;

                public void Add(CrackCode crackCode)
                {
                    Add((byte)crackCode);
                }

                public void Add(byte crack)
                {
                    // At position 16 the word is full, so the caller must drain it with
                    // GetPackedUShortAndClear or Clear before the next Add, or this throws.
                    if (position >= 16)
                    {
                        throw new InvalidOperationException();
                    }
                    // The code is shifted as an int and ORed in, so only values 0–3 stay within
                    // their own two bits; a larger value would set bits of the following slot, and
                    // the ushort cast drops anything shifted past bit 15.
                    us |= (ushort)(crack << position);
                    position += 2;
                }

                public bool IsDone()
                {
                    if (position < 16)
                    {
                        return false;
                    }
                    return true;
                }

                public bool IsEmpty()
                {
                    if (position != 0)
                    {
                        return false;
                    }
                    return true;
                }

                public int GetValidCrackCount()
                {
                    return position / 2;
                }

                /// <summary>
                /// Returns the word without resetting it; unused high slots are zero, and
                /// GetValidCrackCount tells how many low slots hold cracks.
                /// </summary>
                public ushort GetPackedUShort()
                {
                    return us;
                }

                public ushort GetPackedUShortAndClear()
                {
                    var pusus = us;
                    Clear();
                    return pusus;
                }

                public void Clear()
                {
                    us = 0;
                    position = 0;
                }
            }



            /// <summary>
            /// Parses N, S, E and W letters in either case into packed words and a crack count; any
            /// other character, whitespace included, throws InvalidOperationException. For example,
            /// "NNEESSWWN" (9 letters) fills one full word plus one crack in a second word, giving
            /// crackscount 9 in an array of 9/4 + 1 = 3 slots, two of them written.
            /// </summary>
            public static void CracksFromString(string str, out ushort[] cracks, out int crackscount)
            {
                int len = str.Length;
                // len/4 + 1 slots is more than the one word per eight cracks that is needed, so
                // trailing slots stay zero; an empty string gives a single zero slot and
                // crackscount 0.
                cracks = new ushort[len / 4 + 1];
                UShortCrackHelper bucket = new UShortCrackHelper();
                crackscount = 0;
                int ctr = 0;
                CrackCode cc;
                foreach (char c in str)
                {
                    switch (c)
                    {
                        case 'n':
                        case 'N':
                            cc = CrackCode.N;
                            break;
                        case 's':
                        case 'S':
                            cc = CrackCode.S;
                            break;
                        case 'e':
                        case 'E':
                            cc = CrackCode.E;
                            break;
                        case 'w':
                        case 'W':
                            cc = CrackCode.W;
                            break;
                        default:
                            throw new InvalidOperationException("Unknown character");
                    }
                    bucket.Add(cc);
                    if (bucket.IsDone())
                        cracks[ctr++] = bucket.GetPackedUShortAndClear();
                }
                // sizeof(ushort) * 4 is 8, the number of cracks in a full word, so this counts
                // every crack in the ctr complete words.
                crackscount = ctr * sizeof(ushort) * 4;
                // A partly filled word is stored as it is, and only its valid slots are added to
                // the count.
                if (bucket.IsEmpty() == false)
                {
                    crackscount += bucket.GetValidCrackCount();
                    cracks[ctr++] = bucket.GetPackedUShort();
                }
            }

            public static CrackRegionShape.ContourInfo GenerateDiamondRegion(uint width, float startX, float startY)
            {
                Rect bb;
                return GenerateDiamondRegion(width, startX, startY, out bb);
            }

            /// <summary>
            /// Walks a closed staircase from (startX, startY): width E/S pairs, width−1 W/S pairs
            /// and a W, width−1 N/W pairs, then width−1 N/E pairs and a final N. E and W each occur
            /// 2·width−1 times, as do N and S, so the chain ends where it began, and the total is
            /// 8·width−4 cracks, for example 396 for width 50.
            /// </summary>
            public static CrackRegionShape.ContourInfo GenerateDiamondRegion(uint width, float startX, float startY, out Rect boundingBox)
            {
                var ci = new CrackRegionShape.ContourInfo(startX, startY);
                int cracksCount = 0;
                var packedcracks = new List<ushort>();
                var bucket = new UShortCrackHelper();
                for (uint i = 0; i < width; i++)
                {
                    // Every Add is followed by an IsDone check, so the helper is drained the
                    // moment its eighth slot fills; leaving out one check would make the next Add
                    // throw.
                    bucket.Add(CrackCode.E);
                    cracksCount += 1;
                    if (bucket.IsDone())
                        packedcracks.Add(bucket.GetPackedUShortAndClear());
                    bucket.Add(CrackCode.S);
                    cracksCount += 1;
                    if (bucket.IsDone())
                        packedcracks.Add(bucket.GetPackedUShortAndClear());
                }
                // width must be at least 1, because width - 1 is unsigned and width 0 would wrap
                // it to uint.MaxValue.
                for (uint i = 0; i < width - 1; i++)
                {
                    bucket.Add(CrackCode.W);
                    cracksCount += 1;
                    if (bucket.IsDone())
                        packedcracks.Add(bucket.GetPackedUShortAndClear());
                    bucket.Add(CrackCode.S);
                    cracksCount += 1;
                    if (bucket.IsDone())
                        packedcracks.Add(bucket.GetPackedUShortAndClear());
                }
                bucket.Add(CrackCode.W);
                cracksCount += 1;
                if (bucket.IsDone())
                    packedcracks.Add(bucket.GetPackedUShortAndClear());
                for (uint i = 0; i < width - 1; i++)
                {
                    bucket.Add(CrackCode.N);
                    cracksCount += 1;
                    if (bucket.IsDone())
                        packedcracks.Add(bucket.GetPackedUShortAndClear());
                    bucket.Add(CrackCode.W);
                    cracksCount += 1;
                    if (bucket.IsDone())
                        packedcracks.Add(bucket.GetPackedUShortAndClear());
                }
                for (uint i = 0; i < width - 1; i++)
                {
                    bucket.Add(CrackCode.N);
                    cracksCount += 1;
                    if (bucket.IsDone())
                        packedcracks.Add(bucket.GetPackedUShortAndClear());
                    bucket.Add(CrackCode.E);
                    cracksCount += 1;
                    if (bucket.IsDone())
                        packedcracks.Add(bucket.GetPackedUShortAndClear());
                }
                bucket.Add(CrackCode.N);
                cracksCount += 1;
                if (bucket.IsDone())
                    packedcracks.Add(bucket.GetPackedUShortAndClear());
                // The last, partly filled word is kept with its unused high slots zero, and
                // CracksCount rather than the array length gives the number of valid cracks; for
                // width 50, 396 cracks make 49 full words plus one word holding four.
                if (bucket.IsEmpty() == false)
                    packedcracks.Add(bucket.GetPackedUShort());
                ci.PackedCracks = packedcracks.ToArray();
                ci.CracksCount = cracksCount;
                // The box spans startX − width to startX + width horizontally and startY to startY
                // + 2·width vertically, so width 50 at (50,50) gives Rect(0, 50, 100, 100).
                boundingBox = new Rect(
                        startX - width,
                        startY,
                        2 * width,
                        2 * width);
                return ci;
            }

        }
    }
}
