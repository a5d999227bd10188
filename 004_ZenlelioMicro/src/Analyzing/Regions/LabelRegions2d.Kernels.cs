/*
 * The typed writers of LabelRegions2d (standard definitions): they write a value into the pixels
 * of a region, of its inner contour (region pixels with a 4-neighbour outside the region) or of
 * its outer contour (pixels outside the region with a 4-neighbour inside it), clipped to the
 * image. BGR writers take the red, green and blue values and store them in the image's blue,
 * green, red order. With a space the region is first shrunk by that many pixels (a pixel is
 * written only when the square of that radius around it lies in the region), so touching regions
 * stay apart. The mix writer averages the colour with the pixel's, the random writer draws normal
 * values of the given mean and variance, and the combine writers set each region pixel of the
 * output to the expression of the input pixels. The caller holds the image access.
 */
using System;
using System.Collections.Generic;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.Regions
{
    public static partial class LabelRegions2d
    {
        /// <summary>
        /// Selects which pixels VisitPart reports: the region itself, its region pixels with a
        /// 4-neighbour outside it, or the outside pixels with a 4-neighbour inside it.
        /// </summary>
        enum Part { Area, InnerContour, OuterContour }

        /// <summary>
        /// Packs y into the high 32 bits and x, as unsigned, into the low 32, so each (x, y) pair,
        /// negative coordinates included, gets its own key; for example x=3, y=2 gives 2·2^32 + 3 =
        /// 8589934595.
        /// </summary>
        static long PixelKey(int x, int y) { return ((long)y << 32) | (uint)x; }

        /// <summary>
        /// Calls visit for every image position of the chosen part of the region (shrunk by space
        /// for the area).
        /// </summary>
        static void VisitPart(Image2d image, Region2d reg, Part part, int space, Action<int, int> visit)
        {
            // A null region or a region without chords visits nothing.
            Chord[] chords = reg == null ? null : reg.GetChords();
            if (chords == null || ReferenceEquals(image, null))
                return;
            int width = image.Width;
            int height = image.Height;
            HashSet<long> inside = null;
            // The set of region pixels is built only when a test needs it; a plain area fill with
            // space 0 visits the chords directly and never looks anything up.
            if (part != Part.Area || space > 0)
            {
                inside = new HashSet<long>();
                foreach (Chord c in chords)
                    for (int x = c.X; x < c.X + c.Length; x++)
                        inside.Add(PixelKey(x, c.Y));
            }
            // A pixel outside the region can neighbour several region pixels, so the outer contour
            // remembers the pixels it has already reported and each one is visited once.
            var done = part == Part.OuterContour ? new HashSet<long>() : null;
            foreach (Chord c in chords)
            {
                for (int x = c.X; x < c.X + c.Length; x++)
                {
                    int y = c.Y;
                    switch (part)
                    {
                        case Part.Area:
                            // With space 1, a pixel is kept only when all 9 pixels of the 3×3
                            // square around it are region pixels, which trims one pixel off every
                            // edge of the region.
                            if (space > 0 && !SquareInside(inside, x, y, space))
                                continue;
                            Visit(x, y, width, height, visit);
                            break;
                        case Part.InnerContour:
                            // Neighbours that lie outside the image are never in the set, so a
                            // region pixel on the image border counts as contour only when the
                            // region has no chord there.
                            if (!inside.Contains(PixelKey(x - 1, y)) || !inside.Contains(PixelKey(x + 1, y))
                                || !inside.Contains(PixelKey(x, y - 1)) || !inside.Contains(PixelKey(x, y + 1)))
                                Visit(x, y, width, height, visit);
                            break;
                        case Part.OuterContour:
                            // Each of the four neighbours is tested separately; VisitOutside drops
                            // those inside the region or already reported.
                            VisitOutside(inside, done, x - 1, y, width, height, visit);
                            VisitOutside(inside, done, x + 1, y, width, height, visit);
                            VisitOutside(inside, done, x, y - 1, width, height, visit);
                            VisitOutside(inside, done, x, y + 1, width, height, visit);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Checks (2·space+1)² positions and stops at the first one that is not a region pixel.
        /// </summary>
        static bool SquareInside(HashSet<long> inside, int x, int y, int space)
        {
            for (int dy = -space; dy <= space; dy++)
                for (int dx = -space; dx <= space; dx++)
                    if (!inside.Contains(PixelKey(x + dx, y + dy)))
                        return false;
            return true;
        }

        static void VisitOutside(HashSet<long> inside, HashSet<long> done, int x, int y, int width, int height, Action<int, int> visit)
        {
            long key = PixelKey(x, y);
            // HashSet.Add returns false when the key is already present, so this both tests and
            // records the pixel in one step.
            if (inside.Contains(key) || !done.Add(key))
                return;
            Visit(x, y, width, height, visit);
        }

        static void Visit(int x, int y, int width, int height, Action<int, int> visit)
        {
            // Clips to the image, so outer-contour pixels at x = -1 or y = height are dropped
            // rather than written.
            if (x >= 0 && y >= 0 && x < width && y < height)
                visit(x, y);
        }

        static unsafe byte* Line(Image2d image, int y)
        {
            // Reads the row pointer from the image's line table, which is valid only while the
            // caller holds the image access.
            return ((byte**)image.Data.dataLines)[y];
        }

        /// <summary>
        /// The cast keeps only the low byte, so a value of 300 is written as 44; callers pass
        /// values already in range.
        /// </summary>
        static unsafe void WriteByte(Image2d image, Region2d reg, Part part, int space, int value)
        { VisitPart(image, reg, part, space, (x, y) => Line(image, y)[x] = (byte)value); }

        static unsafe void WriteWord(Image2d image, Region2d reg, Part part, int space, int value)
        { VisitPart(image, reg, part, space, (x, y) => ((ushort*)Line(image, y))[x] = (ushort)value); }

        static unsafe void WriteFloat(Image2d image, Region2d reg, Part part, int space, double value)
        { VisitPart(image, reg, part, space, (x, y) => ((float*)Line(image, y))[x] = (float)value); }

        static unsafe void WriteByteBGR(Image2d image, Region2d reg, Part part, int space, int r, int g, int b)
        {
            VisitPart(image, reg, part, space, (x, y) =>
            {
                // Three bytes per pixel, so pixel x starts at byte 3·x, and blue is stored first.
                byte* p = Line(image, y) + 3 * x;
                p[0] = (byte)b; p[1] = (byte)g; p[2] = (byte)r;
            });
        }

        static unsafe void WriteWordBGR(Image2d image, Region2d reg, Part part, int space, int r, int g, int b)
        {
            VisitPart(image, reg, part, space, (x, y) =>
            {
                // The cast comes before the offset, so 3·x counts ushorts rather than bytes and
                // pixel x starts 6·x bytes into the line.
                ushort* p = (ushort*)Line(image, y) + 3 * x;
                p[0] = (ushort)b; p[1] = (ushort)g; p[2] = (ushort)r;
            });
        }

        static unsafe void WriteFloatBGR(Image2d image, Region2d reg, Part part, int space, double r, double g, double b)
        {
            VisitPart(image, reg, part, space, (x, y) =>
            {
                // As with the word writer, the offset is counted in floats, 12·x bytes into the
                // line.
                float* p = (float*)Line(image, y) + 3 * x;
                p[0] = (float)b; p[1] = (float)g; p[2] = (float)r;
            });
        }

        /// <summary>
        /// Each wrapper fixes the part and the space; space 0 fills the whole region, and only some
        /// type and part combinations have an overload with a space.
        /// </summary>
        static void LabelRegionByte(Image2d image, Region2d reg, int label) { WriteByte(image, reg, Part.Area, 0, label); }
        static void LabelRegionWord(Image2d image, Region2d reg, int label) { WriteWord(image, reg, Part.Area, 0, label); }
        static void LabelRegionFloat(Image2d image, Region2d reg, double label) { WriteFloat(image, reg, Part.Area, 0, label); }
        static void LabelRegionByte(Image2d image, Region2d reg, int label, int space) { WriteByte(image, reg, Part.Area, space, label); }
        static void LabelRegionWord(Image2d image, Region2d reg, int label, int space) { WriteWord(image, reg, Part.Area, space, label); }
        static void LabelRegionFloat(Image2d image, Region2d reg, double label, int space) { WriteFloat(image, reg, Part.Area, space, label); }
        static void LabelRegionByteBGR(Image2d image, Region2d reg, int r, int g, int b) { WriteByteBGR(image, reg, Part.Area, 0, r, g, b); }
        static void LabelRegionByteBGR(Image2d image, Region2d reg, int r, int g, int b, int space) { WriteByteBGR(image, reg, Part.Area, space, r, g, b); }
        static void LabelRegionWordBGR(Image2d image, Region2d reg, int r, int g, int b) { WriteWordBGR(image, reg, Part.Area, 0, r, g, b); }
        static void LabelRegionFloatBGR(Image2d image, Region2d reg, double r, double g, double b) { WriteFloatBGR(image, reg, Part.Area, 0, r, g, b); }

        /// <summary>
        /// Inner contours are always written with space 0, because VisitPart applies space only to
        /// the area.
        /// </summary>
        static void LabelInnerContourByte(Image2d image, Region2d reg, int label) { WriteByte(image, reg, Part.InnerContour, 0, label); }
        static void LabelInnerContourWord(Image2d image, Region2d reg, int label) { WriteWord(image, reg, Part.InnerContour, 0, label); }
        static void LabelInnerContourFloat(Image2d image, Region2d reg, double label) { WriteFloat(image, reg, Part.InnerContour, 0, label); }
        static void LabelInnerContourByteBGR(Image2d image, Region2d reg, int r, int g, int b) { WriteByteBGR(image, reg, Part.InnerContour, 0, r, g, b); }
        static void LabelInnerContourWordBGR(Image2d image, Region2d reg, int r, int g, int b) { WriteWordBGR(image, reg, Part.InnerContour, 0, r, g, b); }
        static void LabelInnerContourFloatBGR(Image2d image, Region2d reg, double r, double g, double b) { WriteFloatBGR(image, reg, Part.InnerContour, 0, r, g, b); }

        /// <summary>
        /// These write outside the region itself, so they can overwrite pixels of a neighbouring
        /// region that touches this one.
        /// </summary>
        static void LabelOuterContourByte(Image2d image, Region2d reg, int label) { WriteByte(image, reg, Part.OuterContour, 0, label); }
        static void LabelOuterContourWord(Image2d image, Region2d reg, int label) { WriteWord(image, reg, Part.OuterContour, 0, label); }
        static void LabelOuterContourFloat(Image2d image, Region2d reg, double label) { WriteFloat(image, reg, Part.OuterContour, 0, label); }
        static void LabelOuterContourByteBGR(Image2d image, Region2d reg, int r, int g, int b) { WriteByteBGR(image, reg, Part.OuterContour, 0, r, g, b); }
        static void LabelOuterContourWordBGR(Image2d image, Region2d reg, int r, int g, int b) { WriteWordBGR(image, reg, Part.OuterContour, 0, r, g, b); }
        static void LabelOuterContourFloatBGR(Image2d image, Region2d reg, double r, double g, double b) { WriteFloatBGR(image, reg, Part.OuterContour, 0, r, g, b); }

        /// <summary>
        /// Writes the average of the colour and the pixel's colour into the region's pixels.
        /// </summary>
        static unsafe void LabelRegionMixByteBGR(Image2d image, Region2d reg, int r, int g, int b)
        {
            VisitPart(image, reg, Part.Area, 0, (x, y) =>
            {
                byte* p = Line(image, y) + 3 * x;
                // The sum is done in int and then halved, so the fraction is dropped: a pixel of
                // 100 mixed with 51 gives 75.
                p[0] = (byte)((p[0] + b) / 2); p[1] = (byte)((p[1] + g) / 2); p[2] = (byte)((p[2] + r) / 2);
            });
        }

        /// <summary>
        /// Fills the region with normally distributed values of the given mean and variance
        /// (Box-Muller, from the class's random generator), clipped to the range of integer pixel types; colour pixels get the value
        /// in all components.
        /// </summary>
        static unsafe void LabelRegionRandom1(Image2d image, Region2d reg, double mean, double var)
        {
            // A negative variance gives std 0, so every pixel receives the mean.
            double std = Math.Sqrt(Math.Max(0, var));
            PixelType pixelType = image.PixelType;
            VisitPart(image, reg, Part.Area, 0, (x, y) =>
            {
                double u1, u2;
                // The generator is shared by the whole class, and System.Random is not safe for
                // concurrent use, so both draws are taken under the lock.
                lock (random)
                {
                    // 1 - NextDouble lies in (0, 1], which keeps the later Math.Log(u1) finite.
                    u1 = 1.0 - random.NextDouble();
                    u2 = random.NextDouble();
                }
                // Uses the cosine half of the Box-Muller pair; with mean 100 and variance 4, std
                // is 2 and most values fall between 96 and 104.
                double v = mean + std * Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Cos(2 * Math.PI * u2);
                byte* line = Line(image, y);
                // Pixel types not listed here are left unchanged.
                switch (pixelType)
                {
                    // The value is rounded first and then clamped, so -3.6 becomes 0 and 255.4
                    // becomes 255.
                    case PixelType.Gray8: line[x] = (byte)Math.Max(0, Math.Min(255, Math.Round(v))); break;
                    case PixelType.Gray16: ((ushort*)line)[x] = (ushort)Math.Max(0, Math.Min(65535, Math.Round(v))); break;
                    // Float pixels receive the raw draw, without clamping.
                    case PixelType.Gray32Float: ((float*)line)[x] = (float)v; break;
                    case PixelType.Bgr24:
                        byte bv = (byte)Math.Max(0, Math.Min(255, Math.Round(v)));
                        // All three components get the same value, so the noise is grey.
                        line[3 * x] = line[3 * x + 1] = line[3 * x + 2] = bv;
                        break;
                }
            });
        }

        /// <summary>
        /// Reads the pixel as a double whatever the pixel type; colour images throw rather than
        /// read.
        /// </summary>
        static unsafe double ReadScalar(Image2d image, int x, int y)
        {
            byte* line = Line(image, y);
            switch (image.PixelType)
            {
                case PixelType.Gray8: return line[x];
                case PixelType.Gray16: return ((ushort*)line)[x];
                case PixelType.Gray32Float: return ((float*)line)[x];
                default:
                    // This error stops the combine writers at the first pixel they read from a
                    // colour image.
                    throw new InvalidOperationException("Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
            }
        }

        /// <summary>
        /// Clamps before casting but does not round, so 3.7 is written to a Gray8 image as 3 and
        /// 70000 to a Gray16 image as 65535.
        /// </summary>
        static unsafe void WriteScalar(Image2d image, int x, int y, double value)
        {
            byte* line = Line(image, y);
            switch (image.PixelType)
            {
                case PixelType.Gray8: line[x] = (byte)Math.Max(0, Math.Min(255, value)); break;
                case PixelType.Gray16: ((ushort*)line)[x] = (ushort)Math.Max(0, Math.Min(65535, value)); break;
                case PixelType.Gray32Float: ((float*)line)[x] = (float)value; break;
                default:
                    throw new InvalidOperationException("Only the scalar image types (Gray8, Gray16, GrayFloat) are allowed.");
            }
        }

        /// <summary>
        /// Sets each region pixel of the output to the expression of the input pixel.
        /// </summary>
        internal static void LabelRegionsCombine11(Region2d reg, Image2d imageIn1, Image2d imgOut1, Func<int, int> expression)
        { VisitPart(imgOut1, reg, Part.Area, 0, (x, y) => WriteScalar(imgOut1, x, y, expression((int)ReadScalar(imageIn1, x, y)))); }

        /// <summary>
        /// Float variant of the single-input combine; float inputs are passed on without
        /// truncation, unlike the int overload, which turns 0.7 into 0.
        /// </summary>
        internal static void LabelRegionsCombine11(Region2d reg, Image2d imageIn1, Image2d imgOut1, Func<float, float> expression)
        { VisitPart(imgOut1, reg, Part.Area, 0, (x, y) => WriteScalar(imgOut1, x, y, expression((float)ReadScalar(imageIn1, x, y)))); }

        /// <summary>
        /// The region is clipped to the output image, while both inputs are read at the same x and
        /// y, so each input must be at least as large as the output.
        /// </summary>
        internal static void LabelRegionsCombine21(Region2d reg, Image2d imageIn1, Image2d imageIn2, Image2d imgOut1, Func<int, int, int> expression)
        {
            VisitPart(imgOut1, reg, Part.Area, 0, (x, y) =>
                WriteScalar(imgOut1, x, y, expression((int)ReadScalar(imageIn1, x, y), (int)ReadScalar(imageIn2, x, y))));
        }

        /// <summary>
        /// Float variant of the two-input combine; the result is clamped by WriteScalar when the
        /// output is an integer type.
        /// </summary>
        internal static void LabelRegionsCombine21(Region2d reg, Image2d imageIn1, Image2d imageIn2, Image2d imgOut1, Func<float, float, float> expression)
        {
            VisitPart(imgOut1, reg, Part.Area, 0, (x, y) =>
                WriteScalar(imgOut1, x, y, expression((float)ReadScalar(imageIn1, x, y), (float)ReadScalar(imageIn2, x, y))));
        }

        /// <summary>
        /// Three-input form, for example combining the three components of a split colour image
        /// into one scalar output.
        /// </summary>
        internal static void LabelRegionsCombine31(Region2d reg, Image2d imageIn1, Image2d imageIn2, Image2d imageIn3, Image2d imgOut1,
            Func<int, int, int, int> expression)
        {
            VisitPart(imgOut1, reg, Part.Area, 0, (x, y) =>
                WriteScalar(imgOut1, x, y, expression((int)ReadScalar(imageIn1, x, y), (int)ReadScalar(imageIn2, x, y),
                    (int)ReadScalar(imageIn3, x, y))));
        }

        /// <summary>
        /// Float variant of the three-input combine; each input is read as float before the
        /// expression is applied.
        /// </summary>
        internal static void LabelRegionsCombine31(Region2d reg, Image2d imageIn1, Image2d imageIn2, Image2d imageIn3, Image2d imgOut1,
            Func<float, float, float, float> expression)
        {
            VisitPart(imgOut1, reg, Part.Area, 0, (x, y) =>
                WriteScalar(imgOut1, x, y, expression((float)ReadScalar(imageIn1, x, y), (float)ReadScalar(imageIn2, x, y),
                    (float)ReadScalar(imageIn3, x, y))));
        }
    }
}
