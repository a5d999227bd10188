/*
 * Stateless static helpers for a 3D surface view: they scale measured values by unit, build flat
 * plane meshes, sample height profiles along a line through a pixel buffer, and map points between
 * screen, bounding-box, UV-profile and profile-area spaces. ProjectHeightMap steps along the line
 * and reads each sample through PixelToHeight, which turns one byte into a height in [0, 1]. The
 * point mappings come in inverse pairs. TopoImageHelper reduces 8-bit, 16-bit, RGB24 or RGB48
 * buffers to one byte per pixel.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace CyriTix.Controls
{
    public static class TopoUnitsConverter
    {
        /// <summary>
        /// With toolUnit 0 the value is divided by 10 and then by 2.54, and is then scaled for
        /// code 7, 8 or 9. Any other toolUnit handles codes 4, 5 and 6 by dividing by 1000 twice,
        /// once or not at all. A code that its branch does not handle leaves result at 0 and does
        /// not fail.
        /// </summary>
        public static double ConvertResult(double value, int toolUnit, int unit)
        {
            double result = 0;
           
            // Example: value 25.4 with code 9 gives 1, within floating-point rounding.
            if (toolUnit == 0)
            {
                double mmValue = value / 10;
                double inchValue = mmValue / 2.54;
                switch (unit)
                {
                    case 7: result = inchValue * 25400000.0;
                        break;
                    case 8: result = inchValue * 25.4000508001016;
                        break;
                    case 9: result = inchValue;
                        break;
                }
            }
            else
            {
                // Example: value 5000 gives 0.005 for code 4, 5 for code 5 and 5000 for code 6.
                switch (unit)
                {
                    case 4: double tmpNmValue = value / 1000;
                        result = tmpNmValue / 1000;
                        break;
                    case 5: result = value / 1000;
                        break;
                    case 6: result = value;
                        break;
                }            
            }
            return result;
        }    
    }

    public class TopoGeometryHelper
    {
        #region Plane mesh

        /// <summary>
        /// Builds one quad at height z, centered on the origin in X and Y, with texture coordinates
        /// from 0 to 1. Vertices are added row by row: 0 is (-sizeX/2, -sizeY/2), 1 is the +X
        /// corner, 2 is the +Y corner and 3 is the far corner.
        /// </summary>
        public static Geometry3D CreatePlane(double sizeX, double sizeY, double z)
        {
            var offsetX = -sizeX * 0.5;
            var offsetY = -sizeY * 0.5;

            var mesh = new MeshGeometry3D();
            var r = new Random();
            var normal = new Vector3D(0, 0, 1);

            for (int y = 0; y <= 1; y++)
            {
                for (int x = 0; x <= 1; x++)
                {
                    mesh.Positions.Add(new Point3D(x * sizeX + offsetX, y * sizeY + offsetY, z));
                    mesh.Normals.Add(normal);
                    mesh.TextureCoordinates.Add(new Point(x * 1, y * 1));
                }
            }

            // Both triangles wind counter-clockwise when seen from +Z, which is the WPF front face
            // and matches the normals; the reverse order would turn the front toward -Z.
            mesh.TriangleIndices.Add(3);
            mesh.TriangleIndices.Add(2);
            mesh.TriangleIndices.Add(0);

            mesh.TriangleIndices.Add(0);
            mesh.TriangleIndices.Add(1);
            mesh.TriangleIndices.Add(3);

            return mesh;
        }

        /// <summary>
        /// Grid version with divX by divY cells, placed with its lower-left corner at (offsetX,
        /// offsetY) instead of centered. divX and divY must be positive, because they divide the
        /// sizes and the texture step.
        /// </summary>
        public static Geometry3D CreatePlane(int divX, int divY, double width, double height, double z, double offsetX, double offsetY)
        {

            var mesh = new MeshGeometry3D();
            var r = new Random();
            var normal = new Vector3D(0, 0, 1);

            var cellHeight = height / divY;
            var cellWidth = width / divX;

            var texCoordY = 1 / (double)divY;
            var texCoordX = 1 / (double)divX;

            // Vertices are stored row-major with divX + 1 per row, so column col of row row has
            // index row * (divX + 1) + col.
            for (int y = 0; y <= divY; y++)
            {
                for (int x = 0; x <= divX; x++)
                {
                    mesh.Positions.Add(new Point3D(x * cellWidth + offsetX, y * cellHeight + offsetY, z));
                    mesh.Normals.Add(normal);
                    mesh.TextureCoordinates.Add(new Point(x * texCoordX, y * texCoordY));
                }
            }

            for (int row = 0; row < divY; row++)
            {
                for (int col = 0; col < divX; col++)
                {
                    // Each cell becomes two triangles wound like the single quad. Example: divX 2
                    // and divY 1 give 6 vertices, and cell (0, 0) yields triangles 4, 3, 0 and 0,
                    // 1, 4.
                    mesh.TriangleIndices.Add((row + 1) * (divX + 1) + col + 1);
                    mesh.TriangleIndices.Add((row + 1) * (divX + 1) + col);
                    mesh.TriangleIndices.Add((row) * (divX + 1) + col);

                    mesh.TriangleIndices.Add((row) * (divX + 1) + col);
                    mesh.TriangleIndices.Add((row) * (divX + 1) + col + 1);
                    mesh.TriangleIndices.Add((row + 1) * (divX + 1) + col + 1);
                }
            }

            return mesh;
        }

        #endregion

        #region Projecion geometry

        /// <summary>
        /// Projection of the virtual projection line onto the surface image.
        /// </summary>
        /// <param name="p1">Start of the projection in image space</param>
        /// <param name="p2">End of the projection in image space</param>
        public static ObservableCollection<double> ProjectHeightMap(Point p1, Point p2, byte[] pixels, int pixelWidth, int pixelHeight, int bpp ,int samples)
        {
            var heightProjection = new ObservableCollection<double>();

            var directionVector = p2 - p1;
            // Sample k sits k/samples of the way to p2, so p2 itself is never read; samples 0
            // returns an empty collection.
            var step = 1.0 / samples;

            for (int sampleIndex = 0; sampleIndex < samples; sampleIndex++)
            {
                var P = p1 + step * sampleIndex * directionVector;
                // The 0.5 shift maps -0.5..0.5 onto the [0, 1) range that PixelToHeight reads, and
                // other points give 0. Example: 4 samples from (-0.5, 0) to (0.5, 0) read u = 0,
                // 0.25, 0.5 and 0.75 at v 0.5.
                var u = P.X+0.5;
                var v = P.Y+0.5;

                // The stride is pixelWidth * bpp, so rows must be packed without padding.
                var imageHight = PixelToHeight(pixels, u, v, pixelWidth * bpp, bpp, pixelWidth, pixelHeight);
                heightProjection.Add(imageHight);
            }

            return heightProjection;
        }

        #endregion

        #region Coordinate conversions

        /// <summary>
        /// Converts a screen space point to a coordinate.
        /// </summary>
        /// <remarks>Only valide when the image is square shaped.</remarks>
        /// <param name="point">Point in screen space.</param>
        /// <returns>Point in coordinate.</returns>
        public static Point ScreenToCoordinate(Point point, BitmapSource heightBitmapSource, Point bottomRight, Point topLeft)
        {
            // The image is treated as a centered square whose side is the smaller of Width and
            // Height, and the margins come from PixelWidth and PixelHeight. Example at 96 DPI,
            // where the two agree: 800 by 600 gives side 600 and a 100-pixel margin on each side,
            // so screen x 400 maps to 0.5 of the box width.
            var userHeightMapWidth = Math.Min(heightBitmapSource.Width, heightBitmapSource.Height);

            var sc = (point.X - 0.5 * (heightBitmapSource.PixelWidth - userHeightMapWidth)) / userHeightMapWidth;
            var sr = (point.Y - 0.5 * (heightBitmapSource.PixelHeight - userHeightMapWidth)) / userHeightMapWidth;

            // This is equal to mapping the position of the pixel (Uu, Uv) to coordinate space
            var bbwidth = bottomRight.X - topLeft.X;
            var bbheigth = bottomRight.Y - topLeft.Y;

            return new Point(sc * bbwidth + topLeft.X, sr * bbheigth + topLeft.Y);
        }

        /// <summary>
        /// Converts a coordinate to a screen space point.
        /// </summary>
        /// <remarks>Only valide when the image is square shaped.</remarks>
        /// <param name="point">Point coordinate.</param>
        /// <returns>Point in screen space.</returns>
        public static Point CoordinateToScreen(Point point, BitmapSource heightBitmapSource, Point bottomRight, Point topLeft)
        {
            // Inverse of ScreenToCoordinate, using the same centered square. The box needs nonzero
            // width and height, or the divisions give infinity or NaN.
            var userHeightMapWidth = Math.Min(heightBitmapSource.Width, heightBitmapSource.Height);

            // Calculate the normalized coordinates of the point in the bounding box
            var bbwidth = bottomRight.X - topLeft.X;
            var bbheigth = bottomRight.Y - topLeft.Y;
            var sc = (point.X - topLeft.X) / bbwidth;
            var sr = (point.Y - topLeft.Y) / bbheigth;

            // Convert the normalized coordinates from bounding box space to screen space
            return new Point(sc * userHeightMapWidth + 0.5 * (heightBitmapSource.PixelWidth - userHeightMapWidth), sr * userHeightMapWidth + 0.5 * (heightBitmapSource.PixelHeight - userHeightMapWidth));
        }

        /// <summary>
        /// Converts a 3D coordinate to a UV projection point.
        /// </summary>
        /// <remarks>V coordinate of this point is always 1.0 because the point is on a line.</remarks>
        /// <param name="point">3D point coordinate</param>
        /// <param name="from">Startpoint of the polyline representing the height profile.</param>
        /// <param name="to">Endpoint of the polyline representing the height profile.</param>
        /// <returns>2D point on the representing UV projection of the height profile.</returns>
        public static Point CoordinateToUVProjection(Point3D point, Point3D from, Point3D to)
        {
            // U is the plain distance from from to point divided by the segment length, not a
            // signed projection, so points off the line or behind from still get a positive U.
            // Example: (4,0,0) on (0,0,0) to (10,0,0) gives (0.4, 1.0), and a zero-length segment
            // gives (0, 0).
            Vector3D length = to - from;

            var normalLength = length.Length;
            var pointVectorLength = (point - from).Length; 

            if (normalLength > 0)
            {
                return new Point(pointVectorLength / normalLength, 1.0);
            }
            else
            return new Point(0,0);
        }

        /// <summary>
        /// Converts a UV projection point to a 3D point.
        /// </summary>
        /// <param name="point">UV projection point.</param>
        /// <param name="from">Startpoint of the polyline representing the height profile.</param>
        /// <param name="to">Endpoint of the polyline representing the height profile.</param>
        /// <returns>3D coordinate.</returns>
        public static Point3D UVProjectionToCoordinate(Point point, Point3D from, Point3D to)
        {
            // Only point.X is used, as the fraction along the segment, and Y is ignored; X 0.4 on
            // that same segment gives (4,0,0).
            return from + point.X * (to - from);
        }

        /// <summary>
        /// Converts a point in profile area space to UV projection space.
        /// </summary>
        /// <param name="point">Point in profile area space.</param>
        /// <param name="profileAreaPixelWith">Width of the profile area.</param>
        /// <param name="profileAreaPixelHeight">Height of the profile area.</param>
        /// <returns>UV projection point.</returns>
        public static Point ProfileAreaToUVProjection(Point point, int profileAreaPixelWith, int profileAreaPixelHeight)
        {
            // Y is flipped so that the bottom edge (Y = height) maps to V 0 and the top edge to V
            // 1. Example: height 200 and Y 50 give V 0.75. Non-positive sizes return (0, 0).
            if (profileAreaPixelWith > 0 && profileAreaPixelHeight > 0)
                return new Point(point.X / profileAreaPixelWith, -(point.Y - profileAreaPixelHeight) / profileAreaPixelHeight);
            else
                return new Point(0, 0);
        }

        /// <summary>
        /// Converts a UV projection point to a profile area point.
        /// </summary>
        /// <param name="point">UV projection point.</param>
        /// <param name="profileAreaPixelWith">Width of the profile area.</param>
        /// <param name="profileAreaPixelHeight">Height of the profile area.</param>
        /// <returns>Profile area point.</returns>
        public static Point UVProjectionToProfileArea(Point point, int profileAreaPixelWith, int profileAreaPixelHeight)
        {
            // Inverse of ProfileAreaToUVProjection, without its size check.
            return new Point(point.X * profileAreaPixelWith, profileAreaPixelHeight - point.Y * profileAreaPixelHeight);
        }

        /// <summary>
        /// Converts a pixel to a height value.
        /// </summary>
        /// <param name="pixels">The pixels.</param>
        /// <param name="u">U position.</param>
        /// <param name="v">V position.</param>
        /// <param name="stride">Stride.</param>
        /// <param name="bytesPerPixel">Bytes per pixel.</param>
        /// <param name="width">Width of the image.</param>
        /// <param name="height">Height of the image.</param>
        /// <returns>Height.</returns>
        static double PixelToHeight(byte[] pixels, double u, double v, int stride, int bytesPerPixel, int width, int height)
        {
            // Only u and v in [0, 1) are read; anything else, NaN included, returns 0, which
            // cannot be told apart from a zero-valued pixel.
            if (u >= 0.0 && u < 1 && v >= 0 && v < 1)
            {

                // The column truncates u * (width - 1), and the row flips v, so v 0 reads the
                // bottom row. Example: on a 101 by 101 image, u 0.5 and v 0.25 give column 50 and
                // row 75.
                var c = (int)(u * (width-1));
                var r = (int)((1.0 - v) * (height-1));
                var offset = stride * r + c * bytesPerPixel;

                var pixel = new byte[bytesPerPixel];

                for (int i = 0; i < bytesPerPixel; i++)
                {
                    pixel[i] = pixels[offset + i];
                }

                // One-byte pixels use their only byte, four-byte pixels use the second byte and
                // other sizes use the first; dividing by 255 keeps the height in [0, 1].
                if (bytesPerPixel == 1)
                    return pixel[0] / 255.0;
                else if (bytesPerPixel == 4)
                    return pixel[1] / 255.0;
                else
                    return pixel[0] / 255.0;
            }

            return 0.0;
        }

        #endregion

    }

    public static class TopoImageHelper
    {
        /// <summary>
        /// The layout is inferred from source.Length / destination.Length, so destination must be
        /// sized to one byte per pixel. Ratios 1, 2, 3 and 6 are converted, and any other ratio,
        /// such as 4, leaves destination untouched. An empty destination throws
        /// DivideByZeroException.
        /// </summary>
        public static void CopyPixelsToArray(byte[] source, byte[] destination)
        {
            var sourceSamples = source.Length / destination.Length;
            int j = 0;

            if (sourceSamples == 1) //Grayvalue 8 bit
                for (int i = 0; i < source.Length; i++)
                    destination[i] = source[i];

            if (sourceSamples == 3)//RGB24 8 Bit per Channel
            {
                for (int i = 0; i < source.Length; i += 3)
                {
                    double redVal = source[i];
                    double greenVal = source[i + 1];
                    double blueVal = source[i + 2];

                    // The bytes are averaged and truncated, so channel order does not matter: 255,
                    // 255, 254 stores 254.
                    double grayLevel = (redVal + greenVal + blueVal) / 3;
                    destination[j++] = (byte)grayLevel;
                }
            }

            if (sourceSamples == 2) //Grayvalue 16 bit
            {
                for (int i = 0; i < source.Length; i += 2)
                {
                    // Samples are read big-endian, and the scaling keeps only the high byte.
                    // Example: 0x12, 0x34 is 4660, which scales to 18.2 and is stored as 18.
                    double grayVal = (source[i] * 256 + source[i + 1]);
                    double scaleVal = ((double)grayVal * 256.0) / 65536.0;

                    destination[j++] = (byte)scaleVal;
                }
            }

            if (sourceSamples == 6) //RGB48 16 Bit per Channel
            {
                for (int i = 0; i < source.Length; i += 6)
                {
                    // Each channel is scaled the same way as in the 16-bit gray case, and the
                    // three are then averaged and truncated.
                    double redVal = (source[i] * 256 + source[i + 1]);
                    double scaleRedVal = ((double)redVal * 256.0) / 65536.0;

                    double greenVal = (source[i + 2] * 256 + source[i + 3]);
                    double scaleGreenVal = ((double)greenVal * 256.0) / 65536.0;

                    double blueVal = (source[i + 4] * 256 + source[i + 5]);
                    double scaleBlueVal = ((double)blueVal * 256.0) / 65536.0;

                    double grayLevel = (scaleRedVal + scaleGreenVal + scaleBlueVal) / 3;
                    destination[j++] = (byte)grayLevel;
                }
            }
        }
    }
}
