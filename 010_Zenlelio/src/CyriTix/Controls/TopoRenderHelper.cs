/*
 * Turns a height map indexed [x, y] into WPF 3D geometry for display. Each public builder samples
 * the array on a regular grid whose step is scaledFactor, or is derived from widthFactor. It maps
 * every sample into a centred box whose longer side is 1, with Y flipped and height
 * value/(2·maxPixelValue), then stitches the samples into triangles. The hand-made builders fill
 * one position list, one texture-coordinate list and one index list. They give the same collection
 * objects to a WireFrame and to a MeshGeometry3D, then wrap the mesh in a GeometryModel3D with a
 * pseudocolour ImageBrush plus a grey SpecularMaterial. Variants differ in materials, in whether
 * back faces are textured and in zero-height side walls, while RenderWithHelix leaves
 * triangulation to HelixToolkit's MeshBuilder; the class holds no state, so calls need no order.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using Zenlelio.Micro.Graphics.Models3D;
using HelixToolkit.Wpf;

namespace CyriTix.Controls
{
    public static class TopoRenderHelper
    {

        public static GeometryModel3D CreateProfileModel()
        {
            return null;
        }

        /// <summary>
        ///     This render type directly renders the pixel array into a surface. No use of grid.Surface batch creation is made.
        ///     It produce large quads each spanning a certain block of pixels. In contrast to the non-quad method the backside of the
        ///     quad also has a pseudocolour material. Useful for pseudocolour stuff as it is faster in rendering the pseudocolour
        ///     material.
        /// </summary>
        public static void CreatePseudoColorModel(double[,] imageYXZ, double maxPixelValue, int scaledFactor, BitmapSource bitmapSource,
            BitmapSource textureSource, double widthFactor, double shininess, double specular, out WireFrame wireframe, out GeometryModel3D geometryModel)
        {

            // The array is indexed [x, y]: dimension 0 runs along x and dimension 1 along y, and
            // every builder reads it that way.
            int yarraLength = imageYXZ.GetLength(1);
            int xarraLength = imageYXZ.GetLength(0);
            // A scaledFactor of 0 asks for a step taken as a percentage of the longer side,
            // truncated twice: widthFactor 2 on a 300×200 array gives (int)600 / 100 = 6.
            if (scaledFactor == 0)
            {
                scaledFactor = ((int)(widthFactor * Math.Max(xarraLength, yarraLength))) / 100;

            }
            // Small widthFactor values truncate to 0 (0.2 × 300 = 60, 60 / 100 = 0); forcing 1
            // keeps the loops below advancing and samples every pixel.
            if (scaledFactor == 0)
            {
                scaledFactor = 1;
            }
            // dx and dy are the working steps; the loops below shrink them near the far edge so
            // the last sample lands exactly on the last index.
            int dx = scaledFactor;
            int dy = scaledFactor;
            int xstep = 0, ystep = 0;
            int b = dx;
            // Counts x samples with the same clipping rule the vertex loop uses, so xstep equals
            // the vertices per row: length 10 with step 4 samples 0, 4, 8 and 9, giving 4. The
            // step is clipped only while i is below the last index, so it never drops below 1.
            for (int i = 0; i < xarraLength; i += b)
            {
                xstep++;
                if (i < xarraLength - 1)
                {
                    if ((i + b) > (xarraLength - 1))
                    {
                        b = (xarraLength - 1) - i;
                    }
                }
            }
            int a = dy;
            // Same count along y: length 7 with step 4 samples 0, 4 and 6, giving ystep 3.
            for (int i = 0; i < yarraLength; i += a)
            {
                ystep++;
                if (i < yarraLength - 1)
                {
                    if ((i + a) > (yarraLength - 1))
                    {
                        a = (yarraLength - 1) - i;
                    }
                }
            }
            //Vertex count
            int lengthVertex = xstep * ystep;
            // Two triangles per grid cell; with xstep 4 and ystep 3 that is 12 triangles and 36
            // indices. These counts only set the initial capacities of the collections.
            int innerFacesCount = 2 * (xstep - 1) * (ystep - 1);
            // Aktually each triangle has 3 points
            int lengthInt32 = 3 * innerFacesCount;
            Point3DCollection points = new Point3DCollection(lengthVertex);
            PointCollection pointCollection = new PointCollection(lengthVertex);
            Int32Collection triangleIndices = new Int32Collection(lengthInt32);

            //Model automaical scaling factor 
            int maxLength = xarraLength > yarraLength ? xarraLength : yarraLength;
            // The longer side is normalised to 1 and the aspect ratio kept: a 300×200 array gives
            // scaleX 1 and scaleY 0.667.
            var scaleX = (double)xarraLength / maxLength;
            var scaleY = (double)yarraLength / maxLength;

            // xmax and ymax turn an index into a 0–1 fraction; being doubles, x / xmax divides in
            // floating point rather than truncating.
            double xmax = xarraLength - 1;
            double ymax = yarraLength - 1;

            int counter = 0; int counterY = 0;

            // Visits the positions counted above: the loop's y++ plus y += dy - 1 advances by dy,
            // and the inner loop likewise by dx. dx is reset per row because clipping at the row
            // end changed it, while dy is only clipped once, before the last row.
            for (int y = 0; y < yarraLength; y++)
            {
                int zz = 0;
                dx = scaledFactor;

                for (int x = 0; x < xarraLength; x++)
                {
                    // The constructor values are all overwritten: X runs from -scaleX/2 to
                    // +scaleX/2, Y is flipped so row 0 lies at +scaleY/2, and Z maps maxPixelValue
                    // to 0.5. On a 300×200 array, sample (299, 0) holding maxPixelValue becomes
                    // (0.5, 0.333, 0.5).
                    var boundaryFreeP = new Point3D(x, y, imageYXZ[x, y]);
                    boundaryFreeP.X = (x / xmax - 0.5) * scaleX;
                    boundaryFreeP.Y = ((ymax - y) / ymax - 0.5) * scaleY;
                    boundaryFreeP.Z = imageYXZ[x, y] / (maxPixelValue * 2d);

                    points.Add(boundaryFreeP);
                    counter++;
                    // Texture coordinates are pixel indices, not 0–1 fractions, and are added in
                    // step with the positions so index i in both lists belongs to the same vertex.
                    pointCollection.Add(new Point(x, y));
                    // A cell is closed at every sample off the first row and column; each
                    // joins itself, its left neighbour and the two samples one row up. Rows hold
                    // xstep vertices, so the vertex above sits xstep indices back.
                    if (y > 0 && x > 0)
                    {

                        // counter already includes the vertex just added. With xstep 4, the second
                        // sample of the second row has counter 6, giving v2 = 5, v4 = 4, v1 = 1
                        // and v3 = 0.
                        int v2 = counter - 1; int v1 = counter - 1 - xstep; int v4 = counter - 2; int v3 = counter - xstep - 2;

                        // Both triangles wind counter-clockwise seen from +Z (upper-left, left,
                        // current; then upper-left, current, upper), so their front faces point
                        // towards increasing height.
                        triangleIndices.Add(v3); triangleIndices.Add(v4); triangleIndices.Add(v2);
                        triangleIndices.Add(v3); triangleIndices.Add(v2); triangleIndices.Add(v1);
                    }
                    // Shrinks the step when the next jump would pass the last column, so every row
                    // ends on index xarraLength - 1; at the last column no clipping is needed
                    // because the loop ends.
                    if (x < xarraLength - 1)
                    {
                        if ((x + dx) > (xarraLength - 1))
                        {
                            dx = (xarraLength - 1) - x;
                        }
                    }

                    zz++;
                    // With the loop's own x++ this advances x by exactly dx.
                    x += (dx - 1);
                }
                // Same clipping for rows, so the final row lands on yarraLength - 1.
                if (y < yarraLength - 1)
                {
                    if ((y + dy) > (yarraLength - 1))
                    {
                        dy = (yarraLength - 1) - y;
                    }
                }
                counterY++;
                y += (dy - 1);
            }

            // WireFrame
            wireframe = new WireFrame();
            wireframe.Positions = points;
            wireframe.TriangleIndices = triangleIndices;
            wireframe.Color = Colors.Black;
            wireframe.Thickness = 1.0;
           
            //Mesh and material
            MeshGeometry3D mesh = new MeshGeometry3D();
            mesh.Positions = points;
            mesh.TextureCoordinates = pointCollection;
            mesh.TriangleIndices = triangleIndices;

            // Diffuse pseudocolour texture first, then a grey specular layer whose brightness
            // comes from shininess and whose power is specular.
            var ls = new MaterialGroup();
            var frontPseudocolourTexture = new ImageBrush(textureSource);
            var frontDif = new DiffuseMaterial(frontPseudocolourTexture);
            // shininess is read as a 0–1 fraction: 0.5 × 255 = 127.5, truncated to grey level 127.
            byte shTmp = (byte)(shininess * 255);
            SolidColorBrush shininessColor = new SolidColorBrush(Color.FromRgb(shTmp,shTmp,shTmp));
            var glossyMaterial = new SpecularMaterial(shininessColor, specular);

            ls.Children.Add(frontDif);
            ls.Children.Add(glossyMaterial);

            geometryModel = new GeometryModel3D(mesh, ls);
            // The back face shares the front material group, so the surface looks textured from
            // below as well.
            geometryModel.BackMaterial = geometryModel.Material;
        }

        /// <summary>
        ///    Creates a surface whose borders are closed by side walls down to zero height, together with a wireframe of the same geometry.
        /// </summary>
        [Obsolete]
        public static void CreateLineGridWithBoundaries(
            double[,] imageYXZ,
            double maxPixelValue, int scaledFactor,
            BitmapSource bitmapSource,
            BitmapSource textureSource,
            double widthFactor,
            double lightShininess,
            double lightSpecular,
            out GeometryModel3D geometryModel,
            out WireFrame wireFrame
            )
        {
            // Same array layout and step derivation as CreatePseudoColorModel.
            int yarraLength = imageYXZ.GetLength(1);
            int xarraLength = imageYXZ.GetLength(0);
            if (scaledFactor == 0)
            {
                scaledFactor = ((int)(widthFactor * Math.Max(xarraLength, yarraLength))) / 100;

            }

            if (scaledFactor == 0)
            {
                scaledFactor = 1;
            }

            // Sample counts are held as doubles here and cast back to int wherever they enter
            // index arithmetic.
            double xsteps = 0.0;
            double ysteps = 0.0;

            //X-Step calculation
            int d = scaledFactor;
            for (int i = 0; i < xarraLength; i += d)
            {
                xsteps++;
                if (i < xarraLength - 1)
                {
                    if ((i + d) > (xarraLength - 1))
                    {
                        d = (xarraLength - 1) - i;
                    }
                }
            }
            //Y-Step calculation
            int a = scaledFactor;
            for (int i = 0; i < yarraLength; i += a)
            {
                ysteps++;
                if (i < yarraLength - 1)
                {
                    if ((i + a) > (yarraLength - 1))
                    {
                        a = (yarraLength - 1) - i;
                    }
                }
            }

            //Vertex count
            int lengthVertex = (int)(xsteps * ysteps + 2.0 * (xsteps + ysteps) - 4.0);
            // Interior faces count
            int innerFacesCount = (int)(2.0 * (xsteps + ysteps + (xsteps * ysteps)) - 6);
            // Adding totals
            int lengthInt32 = 3 * innerFacesCount;


            Point3DCollection points = new Point3DCollection(lengthVertex);
            PointCollection pointCollection = new PointCollection(lengthVertex);
            Int32Collection triangleIndices = new Int32Collection(lengthInt32);

            //Model automaical scaling factor 
            int maxLength = xarraLength > yarraLength ? xarraLength : yarraLength;
            var scaleX = (double)xarraLength / maxLength;
            var scaleY = (double)yarraLength / maxLength;

            double xmax = xarraLength - 1;
            double ymax = yarraLength - 1;

            //Dummies
            int xLoops = scaledFactor;

            int counter = 0; int counterY = 0;

            // Rows are stored differently, so every index is an offset from counter. The first and
            // last rows keep each sample as a surface vertex followed by its zero-height twin (2X
            // vertices). Other rows keep the first sample and its twin, the inner samples, then
            // the last sample and its twin (X + 2 vertices).
            for (int y = 0; y < yarraLength; y++)
            {
                int zz = 0;
                // a serves as the working x step and is reset for every row.
                a = scaledFactor;

                for (int x = 0; x < xarraLength; x++)
                {
                    var boundaryFreeP = new Point3D(x, y, imageYXZ[x, y]);
                    boundaryFreeP.X = (x / xmax - 0.5) * scaleX;
                    boundaryFreeP.Y = ((ymax - y) / ymax - 0.5) * scaleY;
                    boundaryFreeP.Z = imageYXZ[x, y] / (maxPixelValue * 2d);

                    points.Add(boundaryFreeP);
                    counter++;
                    pointCollection.Add(new Point(x, y));
                    // First row: after the twin is added, a wall quad joins this sample and the
                    // previous one from the surface down to Z = 0.
                    if (y == 0)//Draw side boundaries
                    {
                        points.Add(new Point3D(boundaryFreeP.X, boundaryFreeP.Y, 0));
                        counter++;
                        pointCollection.Add(new Point(x, y));

                        //Handling Edge
                        if (x != 0)
                        {
                            // With surface/twin pairs, the previous sample's vertices are 4 and 3
                            // back and this sample's 2 and 1 back: for the second sample counter
                            // is 4, giving 0, 1, 2 and 3.
                            int B1 = counter - 4; int T1 = counter - 3; int T2 = counter - 2; int B2 = counter - 1;

                            triangleIndices.Add(B1);
                            triangleIndices.Add(B2);
                            triangleIndices.Add(T1);

                            triangleIndices.Add(B1);
                            triangleIndices.Add(T2);
                            triangleIndices.Add(B2);
                        }
                    }
                    else if (y == xLoops)
                    {
                        // Second row, first sample: its surface vertex and twin, with the first
                        // row's vertices 0 and 1, form the first quad of the left wall.
                        if (x == 0)//Left Boundary: Loop Start Point
                        {
                            points.Add(new Point3D(boundaryFreeP.X, boundaryFreeP.Y, 0));
                            counter++;
                            pointCollection.Add(new Point(x, y));

                            int bl1 = 0; int bl2 = 1; int t1 = counter - 2; int t2 = counter - 1;

                            triangleIndices.Add(bl1);
                            triangleIndices.Add(bl2);
                            triangleIndices.Add(t2);

                            triangleIndices.Add(bl1);
                            triangleIndices.Add(t2);
                            triangleIndices.Add(t1);
                        }
                        else if (x == a)//Right Boundary: Loop Start Point
                        {
                            // x == a only at a row's second sample, since a is the step that led
                            // there. It closes the first surface cell: 0 and 2 are the first row's
                            // first two surface vertices, and counter − 3 is this row's first
                            // surface vertex, skipping its twin.
                            int br1 = counter - 1;
                            int bl1 = 2;
                            int tl1 = counter - 3;
                            int tr1 = 0;

                            triangleIndices.Add(tr1);
                            triangleIndices.Add(tl1);
                            triangleIndices.Add(br1);


                            triangleIndices.Add(tr1);
                            triangleIndices.Add(br1);
                            triangleIndices.Add(bl1);


                        }
                        else //Triangulation
                        {


                            // Later samples of the second row: with zz = k the column and counter
                            // = 2X + 2 + k, counter − 2 + zz − 2X is 2k and counter − 4 + zz − 2X
                            // is 2(k − 1), the first row's surface vertices. Example X = 4, k = 2:
                            // counter 12 gives 4 and 2, and counter − 2 = 10.
                            int B2C2 = counter - 1;
                            int T1C1 = (int)(counter - 2 + zz - 2.0 * xsteps);
                            int T2C2 = counter - 2;
                            int B1C1 = (int)(counter - 4 + zz - 2.0 * xsteps);

                            triangleIndices.Add(B1C1);
                            triangleIndices.Add(T2C2);
                            triangleIndices.Add(B2C2);

                            triangleIndices.Add(B1C1);
                            triangleIndices.Add(B2C2);
                            triangleIndices.Add(T1C1);


                            // At the last column the twin is added; with this row's X + 2 vertices
                            // placed, counter − 3 − X and counter − 4 − X are the previous row's
                            // final twin and surface vertex, closing the right wall.
                            if (x == xarraLength - 1)//BoundaryCase
                            {
                                points.Add(new Point3D(boundaryFreeP.X, boundaryFreeP.Y, 0));
                                counter++;
                                pointCollection.Add(new Point(x, y));

                                int T1 = counter - 1;
                                int T2 = counter - 2;
                                int B1 = (int)(counter - 3 - xsteps);
                                int B2 = (int)(counter - 4 - xsteps);

                                triangleIndices.Add(B2);
                                triangleIndices.Add(T1);
                                triangleIndices.Add(B1);

                                triangleIndices.Add(B2);
                                triangleIndices.Add(T2);
                                triangleIndices.Add(T1);
                            }

                        }
                    }
                    else if (y > xLoops && y < yarraLength - 1)
                    {
                        // First sample: the twin is added and counter − 4 − X and counter − 3 − X
                        // are the previous row's first surface vertex and twin, giving the
                        // left-wall quad.
                        if (x == 0)
                        {
                            points.Add(new Point3D(boundaryFreeP.X, boundaryFreeP.Y, 0));
                            counter++;
                            pointCollection.Add(new Point(x, y));

                            int T1 = counter - 1;
                            int T2 = counter - 2;
                            int B1 = (int)(counter - 3 - xsteps);
                            int B2 = (int)(counter - 4 - xsteps);

                            triangleIndices.Add(B2);
                            triangleIndices.Add(B1);
                            triangleIndices.Add(T1);

                            triangleIndices.Add(B2);
                            triangleIndices.Add(T1);
                            triangleIndices.Add(T2);
                        }
                        else
                        {
                            // Surface cell for column k: counter − 3 − X is the previous row's
                            // column k. At the second sample both left neighbours lie one further
                            // back because each row's column 0 is followed by its twin; with X = 4
                            // and row start S, counter S + 3 yields S − 6 and S.
                            int T2C1 = counter - 1;
                            int B1C1 = (int)(counter - 3 - xsteps);
                            int T1C2 = 0;
                            int B2C2 = 0;

                            if (x == a) { T1C2 = (int)(counter - 5 - xsteps); B2C2 = (counter - 3); }
                            else { T1C2 = (int)(counter - 4 - xsteps); B2C2 = counter - 2; }
                            triangleIndices.Add(T2C1);
                            triangleIndices.Add(T1C2);
                            triangleIndices.Add(B2C2);

                            triangleIndices.Add(T2C1);
                            triangleIndices.Add(B1C1);
                            triangleIndices.Add(T1C2);

                            // Right-wall quad built exactly as in the second row.
                            if (x == (xarraLength - 1))//BoundaryCase
                            {
                                points.Add(new Point3D(boundaryFreeP.X, boundaryFreeP.Y, 0));
                                counter++;
                                pointCollection.Add(new Point(x, y));

                                int T1 = counter - 1;
                                int T2 = counter - 2;
                                int B1 = (int)(counter - 3 - xsteps);
                                int B2 = (int)(counter - 4 - xsteps);

                                triangleIndices.Add(B2);
                                triangleIndices.Add(T1);
                                triangleIndices.Add(B1);

                                triangleIndices.Add(B2);
                                triangleIndices.Add(T2);
                                triangleIndices.Add(T1);
                            }
                        }
                    }
                    else //Handling bottom Boundaries
                    {
                        // Last row: every sample gets a twin again (2X layout), so the bottom wall
                        // can be built one sample at a time.
                        points.Add(new Point3D(boundaryFreeP.X, boundaryFreeP.Y, 0));
                        counter++;
                        pointCollection.Add(new Point(x, y));

                        // counter − 4 − X and counter − 3 − X reach the previous row's first
                        // surface vertex and twin, closing the left wall at its lowest cell.
                        if (x == 0) //Handling Edge
                        {

                            int T2 = counter - 1;
                            int T1 = counter - 2;
                            int B1 = (int)(counter - 3 - xsteps);
                            int B2 = (int)(counter - 4 - xsteps);

                            triangleIndices.Add(B2);
                            triangleIndices.Add(B1);
                            triangleIndices.Add(T2);

                            triangleIndices.Add(B2);
                            triangleIndices.Add(T2);
                            triangleIndices.Add(T1);
                        }
                        else
                        {

                            // This row advances two vertices per column while the previous row
                            // advances one, so subtracting zz aligns them: with row start S,
                            // column k has counter S + 2k + 2 and counter − 3 − zz − X = S − X − 1
                            // + k, the previous row's column k.
                            int B1C1 = counter - 2;
                            int T1C1 = counter - 4;
                            int B1C2 = (int)(counter - 3 - zz - xsteps);
                            int T1C2 = 0;

                            if (x == a) { T1C2 = (int)(counter - 5 - zz - xsteps); }
                            else { T1C2 = (int)(counter - 4 - zz - xsteps); }

                            triangleIndices.Add(B1C1);
                            triangleIndices.Add(T1C2);
                            triangleIndices.Add(T1C1);

                            triangleIndices.Add(B1C1);
                            triangleIndices.Add(B1C2);
                            triangleIndices.Add(T1C2);

                            // Bottom-wall quad between columns k − 1 and k: the last four vertices
                            // are the previous surface/twin pair followed by this pair.
                            int T2C2 = counter - 1;
                            int B2C2 = counter - 2;
                            int B1C21 = counter - 3;
                            int B2C21 = counter - 4;

                            triangleIndices.Add(B2C21);
                            triangleIndices.Add(B1C21);
                            triangleIndices.Add(T2C2);

                            triangleIndices.Add(B2C21);
                            triangleIndices.Add(T2C2);
                            triangleIndices.Add(B2C2);


                            // Here counter = S + 2X, and the previous row ends with its last
                            // surface vertex and twin just before S, so counter − 2 − 2X and
                            // counter − 1 − 2X close the right wall.
                            if (x == (xarraLength - 1))//BoundaryCase
                            {
                                int T1 = counter - 1;
                                int T2 = counter - 2;
                                int B1 = (int)(counter - 1 - 2.0 * xsteps);
                                int B2 = (int)(counter - 2 - 2.0 * xsteps);

                                triangleIndices.Add(B2);
                                triangleIndices.Add(T1);
                                triangleIndices.Add(B1);

                                triangleIndices.Add(B2);
                                triangleIndices.Add(T2);
                                triangleIndices.Add(T1);
                            }
                        }
                    }
                    if (x < xarraLength - 1)
                    {
                        if ((x + a) > (xarraLength - 1))
                        {
                            a = (xarraLength - 1) - x;
                        }
                    }

                    zz++;
                    x += (a - 1);
                }
                // xLoops is clipped so the final row lands exactly on yarraLength − 1.
                if (y < yarraLength - 1)
                {
                    if ((y + xLoops) > (yarraLength - 1))
                    {
                        xLoops = (yarraLength - 1) - y;
                    }
                }
                counterY++;
                y += (xLoops - 1);
            }
            // Wireframe and mesh again share the same position and index collections.
            wireFrame = new Zenlelio.Micro.Graphics.Models3D.WireFrame();
            wireFrame.Thickness = 1.0;
            wireFrame.Color = Colors.Black;
            wireFrame.Positions = points;
            wireFrame.TriangleIndices = triangleIndices;

            MeshGeometry3D geom = new MeshGeometry3D();
            geom.Positions = points;
            geom.TextureCoordinates = pointCollection;
            geom.TriangleIndices = triangleIndices;

            var materialGroup = new MaterialGroup();

            var frontPseudocolourTexture = new ImageBrush(textureSource);
            var frontDif = new DiffuseMaterial(frontPseudocolourTexture);
            byte shTmp = (byte)(lightShininess * 255);
            SolidColorBrush shininessColor = new SolidColorBrush(Color.FromRgb(shTmp, shTmp, shTmp));
            var glossyMaterial = new SpecularMaterial(shininessColor, lightSpecular);

            // The specular layer is added before the texture here, and no BackMaterial is set, so
            // back faces are not drawn.
            materialGroup.Children.Add(glossyMaterial);
            materialGroup.Children.Add(frontDif);

            geometryModel = new GeometryModel3D(geom, materialGroup);
        }


        /// <summary>
        ///     Creates the surface geometry with the pseudocolour texture and a specular material on the front side.
        ///     The back side is rendered slate gray. The shininess and specular parameter affect
        ///     the depth appearance of the surface model.
        /// </summary>
        public static void CreateSurfaceModel(
            double[,] imageYXZ,
            double maxPixelValue, int scaledFactor,
            BitmapSource bitmapSource,
            BitmapSource textureSource,
            double widthFactor,
            double shininess,
            double specular,
            out WireFrame wireframe,
            out GeometryModel3D geometryModel)
        {

            // Sampling, vertex mapping and triangulation match CreatePseudoColorModel step for
            // step; only the back material differs.
            int yarraLength = imageYXZ.GetLength(1);
            int xarraLength = imageYXZ.GetLength(0);
            if (scaledFactor == 0)
            {
                scaledFactor = ((int)(widthFactor * Math.Max(xarraLength, yarraLength))) / 100;
            }
            if (scaledFactor == 0)
            {
                scaledFactor = 1;
            }

            double xsteps = 0.0;
            double ysteps = 0.0;

            int dx = scaledFactor;
            int dy = scaledFactor;
            //X-Step calculation
            int b = dx;
            for (int i = 0; i < xarraLength; i += b)
            {
                xsteps++;
                if (i < xarraLength - 1)
                {
                    if ((i + b) > (xarraLength - 1))
                    {
                        b = (xarraLength - 1) - i;
                    }
                }

            }
            //Y-Step calculation
            int a = dy;
            for (int i = 0; i < yarraLength; i += a)
            {
                ysteps++;
                if (i < yarraLength - 1)
                {
                    if ((i + a) > (yarraLength - 1))
                    {
                        a = (yarraLength - 1) - i;
                    }
                }
            }

            //Vertex count
            int lengthVertex = (int)(xsteps * ysteps);
            int innerFacesCount = 2 * ((int)(xsteps - 1.0)) * ((int)(ysteps - 1.0));

            // Actually each triangle has 3
            int lengthInt32 = 3 * innerFacesCount;


            Point3DCollection points = new Point3DCollection(lengthVertex);
            PointCollection pointCollection = new PointCollection(lengthVertex);
            Int32Collection triangleIndices = new Int32Collection(lengthInt32);

            //Model automaical scaling factor 
            int maxLength = xarraLength > yarraLength ? xarraLength : yarraLength;
            var scaleX = (double)xarraLength / maxLength;
            var scaleY = (double)yarraLength / maxLength;

            double xmax = xarraLength - 1;
            double ymax = yarraLength - 1;

            int counter = 0; int counterY = 0;

            for (int y = 0; y < yarraLength; y++)
            {
                int zz = 0;
                dx = scaledFactor;

                for (int x = 0; x < xarraLength; x++)
                {
                    var boundaryFreeP = new Point3D(x, y, imageYXZ[x, y]);
                    boundaryFreeP.X = (x / xmax - 0.5) * scaleX;
                    boundaryFreeP.Y = ((ymax - y) / ymax - 0.5) * scaleY;
                    boundaryFreeP.Z = imageYXZ[x, y] / (maxPixelValue * 2d);

                    points.Add(boundaryFreeP);
                    counter++;
                    pointCollection.Add(new Point(x, y));

                    if (y > 0 && x > 0)
                    {
                        // (int)xsteps is the number of vertices per row, so the sample directly
                        // above lies that many indices back.
                        int v2 = counter - 1; int v1 = counter - 1 - (int)(xsteps); int v4 = counter - 2; int v3 = counter - (int)(xsteps) - 2;

                        triangleIndices.Add(v3); triangleIndices.Add(v4); triangleIndices.Add(v2);
                        triangleIndices.Add(v3); triangleIndices.Add(v2); triangleIndices.Add(v1);
                    }

                    if (x < xarraLength - 1)
                    {
                        if ((x + dx) > (xarraLength - 1))
                        {
                            dx = (xarraLength - 1) - x;
                        }
                    }
                    zz++;
                    x += (dx - 1);
                }

                if (y < yarraLength - 1)
                {
                    if ((y + dy) > (yarraLength - 1))
                    {
                        dy = (yarraLength - 1) - y;
                    }
                }
                counterY++;
                y+=(dy-1);
            }

            // WireFrame
            wireframe = new WireFrame();
            wireframe.Positions = points;
            wireframe.TriangleIndices = triangleIndices;
            wireframe.Color = Colors.Black;
            wireframe.Thickness = 1.0;
            

            //Mesh and material
            MeshGeometry3D mesh = new MeshGeometry3D();
            mesh.Positions = points;
            mesh.TextureCoordinates = pointCollection;
            mesh.TriangleIndices = triangleIndices;

            var materialGroup = new MaterialGroup();
            var frontPseudocolourTexture = new ImageBrush(textureSource);
            var frontDif = new DiffuseMaterial(frontPseudocolourTexture);
            // shininess from 0 to 1 becomes a grey level from 0 to 255 for the specular brush.
            byte shTmp = (byte)(shininess * 255d);
            SolidColorBrush shininessColor = new SolidColorBrush(Color.FromRgb(shTmp, shTmp, shTmp));
            var glossyMaterial = new SpecularMaterial(shininessColor, specular);

            materialGroup.Children.Add(frontDif);
            materialGroup.Children.Add(glossyMaterial);

            geometryModel = new GeometryModel3D(mesh, materialGroup);
            // The underside gets a plain SlateGray material instead of the texture, so it stands
            // apart from the pseudocolour top.
            geometryModel.BackMaterial = MaterialHelper.CreateMaterial(Brushes.SlateGray, 100.0);
        }


        /// <summary>
        ///    This render function differs from the surface model in its completely materials (Front and Back material) so that the gold material will be rendered for example onto various heightfields 
        /// </summary>
        public static void CreateGridModel(
            double[,] imageYXZ,
            double maxPixelValue, int scaledFactor,
            BitmapSource bitmapSource,
            BitmapSource textureSource,
            double widthFactor,
            double shininess,
            double specular,
            out WireFrame wireframe,
            out GeometryModel3D geometryModel)
        {

            // Grid, mapping and triangle construction are the same as in CreateSurfaceModel; only
            // the materials differ.
            int yarraLength = imageYXZ.GetLength(1);
            int xarraLength = imageYXZ.GetLength(0);
            if (scaledFactor == 0)
            {
                scaledFactor = ((int)(widthFactor * Math.Max(xarraLength, yarraLength))) / 100;
            }
            if (scaledFactor == 0)
            {
                scaledFactor = 1;
            }

            double xsteps = 0.0;
            double ysteps = 0.0;

            int dx = scaledFactor;
            int dy = scaledFactor;
            //X-Step calculation
            int b = dx;
            for (int i = 0; i < xarraLength; i += b)
            {
                xsteps++;
                if (i < xarraLength - 1)
                {
                    if ((i + b) > (xarraLength - 1))
                    {
                        b = (xarraLength - 1) - i;
                    }
                }

            }
            //Y-Step calculation
            int a = dy;
            for (int i = 0; i < yarraLength; i += a)
            {
                ysteps++;
                if (i < yarraLength - 1)
                {
                    if ((i + a) > (yarraLength - 1))
                    {
                        a = (yarraLength - 1) - i;
                    }
                }
            }

            //Vertex count
            int lengthVertex = (int)(xsteps * ysteps);
            int innerFacesCount = 2 * ((int)(xsteps - 1.0)) * ((int)(ysteps - 1.0));

            // Actually each triangle has 3
            int lengthInt32 = 3 * innerFacesCount;


            Point3DCollection points = new Point3DCollection(lengthVertex);
            PointCollection pointCollection = new PointCollection(lengthVertex);
            Int32Collection triangleIndices = new Int32Collection(lengthInt32);

            //Model automaical scaling factor 
            int maxLength = xarraLength > yarraLength ? xarraLength : yarraLength;
            var scaleX = (double)xarraLength / maxLength;
            var scaleY = (double)yarraLength / maxLength;

            double xmax = xarraLength - 1;
            double ymax = yarraLength - 1;

            int counter = 0; int counterY = 0;

            for (int y = 0; y < yarraLength; y++)
            {
                int zz = 0;
                dx = scaledFactor;

                for (int x = 0; x < xarraLength; x++)
                {
                    var boundaryFreeP = new Point3D(x, y, imageYXZ[x, y]);
                    boundaryFreeP.X = (x / xmax - 0.5) * scaleX;
                    boundaryFreeP.Y = ((ymax - y) / ymax - 0.5) * scaleY;
                    boundaryFreeP.Z = imageYXZ[x, y] / (maxPixelValue * 2d);

                    points.Add(boundaryFreeP);
                    counter++;
                    pointCollection.Add(new Point(x, y));

                    if (y > 0 && x > 0)
                    {
                        int v2 = counter - 1; int v1 = counter - 1 - (int)(xsteps); int v4 = counter - 2; int v3 = counter - (int)(xsteps) - 2;

                        triangleIndices.Add(v3); triangleIndices.Add(v4); triangleIndices.Add(v2);
                        triangleIndices.Add(v3); triangleIndices.Add(v2); triangleIndices.Add(v1);
                    }

                    if (x < xarraLength - 1)
                    {
                        if ((x + dx) > (xarraLength - 1))
                        {
                            dx = (xarraLength - 1) - x;
                        }
                    }
                    zz++;
                    x += (dx - 1);
                }

                if (y < yarraLength - 1)
                {
                    if ((y + dy) > (yarraLength - 1))
                    {
                        dy = (yarraLength - 1) - y;
                    }
                }

                counterY++;
                y += (dy-1);
            }

            // WireFrame
            wireframe = new WireFrame();
            wireframe.Positions = points;
            wireframe.TriangleIndices = triangleIndices;
            wireframe.Color = Colors.Black;
            wireframe.Thickness = 1.0;
            

            //Mesh and material
            MeshGeometry3D mesh = new MeshGeometry3D();
            mesh.Positions = points;
            mesh.TextureCoordinates = pointCollection;
            mesh.TriangleIndices = triangleIndices;

            var materialGroup = new MaterialGroup();

            byte shTmp = (byte)(shininess * 255d);
            SolidColorBrush shininessColor = new SolidColorBrush(Color.FromRgb(shTmp, shTmp, shTmp));
            var glossyMaterial = new SpecularMaterial(shininessColor, specular);

            // The model shows this single gold material on both faces, so the surface carries no
            // pseudocolour.
            var goldMaterial = MaterialHelper.CreateMaterial(System.Windows.Media.Colors.Gold, 0.2);

            materialGroup.Children.Add(glossyMaterial);
            materialGroup.Children.Add(goldMaterial);

            geometryModel = new GeometryModel3D(mesh, goldMaterial);
            geometryModel.BackMaterial = goldMaterial;
        }



        /// <summary>
        /// Builds the grid with HelixToolkit's MeshBuilder instead of hand-made indices and returns
        /// only the model, without a wireframe.
        /// </summary>
        public static GeometryModel3D RenderWithHelix(
            double[,] imageYXZ,
            BitmapSource bitmapSource,
            BitmapSource textureSource,
            double widthFactor,
            double maxPixelValue,
            double shininess,
            double specular)
        {
            // widthFactor is truncated to an int divisor of the bitmap size; a value below 1
            // becomes 0 and the division throws DivideByZeroException. A 1024-pixel-wide bitmap
            // with widthFactor 2 gives 512 grid columns.
            int bitmapWidth = bitmapSource.PixelWidth / (int)widthFactor;
            int bitmapHeight = bitmapSource.PixelHeight / (int)widthFactor;

            // The array must be at least bitmapWidth × bitmapHeight, because every index in that
            // range is read one by one: the grid covers the array's low-index block, not a
            // subsample of the whole array.
            int xarraLength = imageYXZ.GetLength(0);
            int yarraLength = imageYXZ.GetLength(1);

            int maxLength = xarraLength > yarraLength ? xarraLength : yarraLength;

            // The scale relates the grid size to the array's longer side, so the grid spans its
            // full unit width only when bitmapWidth equals that side; a 512-wide grid on a
            // 1024-long array gives scaleX 0.5.
            var scaleX = (double)bitmapWidth / maxLength;
            var scaleY = (double)bitmapHeight / maxLength;

            var p = new Point3D[bitmapWidth, bitmapHeight];

            int colIndex = 0, rowIndex = 0, x, y;
            double z;
            Point3D tempPoint;
            // Fills p with the same centred, Y-flipped, half-height mapping as the other builders,
            // keeping the array's x-first order for AddRectangularMesh.
            for (y = 0; y < bitmapHeight; y++)
            {
                for (x = 0; x < bitmapWidth; x++)
                {
                    z = imageYXZ[x, y];
                    tempPoint = new Point3D(x, y, z);

                    var xmax = bitmapWidth - 1;
                    var ymax = bitmapHeight - 1;

                    // repositions the points of the grid
                    tempPoint.X = (x / (double)xmax - 0.5) * scaleX;
                    tempPoint.Y = ((ymax - y) / (double)ymax - 0.5) * scaleY;
                    tempPoint.Z = z / (maxPixelValue * 2d);

                    p[x, y] = tempPoint;
                    if (colIndex < (bitmapWidth - 1))
                    {
                        colIndex++;
                    }


                }
                if (rowIndex < (bitmapHeight - 1))
                {
                    rowIndex++;
                }


            }

            {
                var mats = new MaterialGroup();

                var topTexture = new ImageBrush(textureSource);
                var materialTop = new DiffuseMaterial(topTexture);

                byte bshtmp = (byte)(shininess * 255d);
                var shininessColor = new SolidColorBrush(Color.FromRgb(bshtmp, bshtmp, bshtmp));
                var specularMaterial = new SpecularMaterial(shininessColor, specular);


                mats.Children.Add(specularMaterial);
                mats.Children.Add(materialTop);

                var meshBuilder = new MeshBuilder();
                meshBuilder.AddRectangularMesh(p);

                // ToMesh(false) leaves the mesh unfrozen.
                var mesh = meshBuilder.ToMesh(false);

                // Front faces get a plain DimGray material; the pseudocolour texture with its
                // specular layer goes on the back faces.
                var model = new GeometryModel3D(mesh, MaterialHelper.CreateMaterial(Brushes.DimGray,100.0));
                model.BackMaterial = mats;

                return model;
                

             }
           
        }




        #region Old Implementations
        
        /// <summary>
        /// Private builder that samples with a fixed increment, optionally frames the grid with
        /// zero-height rows and columns, and indexes all rows as one uniform-width grid.
        /// </summary>
        [Obsolete]
        private static GeometryModel3D CreateSurfaceModel(
            double[,] imageYXZ,
            double maxPixelValue,
            BitmapSource bitmapSource,
            bool drawSideBoundaries,
            double surfaceWidthFactor,
            double internalPixelScale,
            double shininess,
            double specular)
            {
                int yarraLength = imageYXZ.GetLength(1);
                int xarraLength = imageYXZ.GetLength(0);
                // Rounding up makes any positive product at least 1; a zero or negative product
                // would leave the sampling loops below without progress.
                int xincrement = (int)Math.Ceiling(surfaceWidthFactor * internalPixelScale);
                double xsteps = 0.0;
                double ysteps = 0.0;

                //X-Step calculation
                int a = xincrement;
                for (int i = 0; i < xarraLength; i += a)
                {
                    xsteps++;
                    if (i < xarraLength - 1)
                    {
                        if ((i + a) > (xarraLength - 1))
                        {
                            a = (xarraLength - 1) - i;
                        }
                    }
                }
                //Y-Step calculation
                int b = xincrement;
                for (int i = 0; i < yarraLength; i += b)
                {
                    ysteps++;
                    if (i < yarraLength - 1)
                    {
                        if ((i + b) > (yarraLength - 1))
                        {
                            b = (yarraLength - 1) - i;
                        }
                    }
                }

                //Vertex count
                int lengthVertex = (int)(xsteps * ysteps + 2.0 * (xsteps + ysteps) - 4.0);
                // Attension this does not look like a mistake
                int lengthInt32 = (int)(2.0 * (xsteps + ysteps + (xsteps * ysteps)) -6);
                // Actually each triangle has 3
                lengthInt32 *= 3;


                Point3DCollection points = new Point3DCollection(lengthVertex);
                PointCollection pointCollection = new PointCollection(lengthVertex);
                Int32Collection triangleIndices = new Int32Collection(lengthInt32);

                //Model automaical scaling factor 
                int maxLength = xarraLength > yarraLength ? xarraLength : yarraLength;
                var scaleX = (double)xarraLength / maxLength;
                var scaleY = (double)yarraLength / maxLength;

                double xmax = xarraLength - 1;
                double ymax = yarraLength - 1;

                //Dummy initialization
                int totalSlicesIn = 0;
                int totalSlicesInMiddle = 0;
                Point3D p;
                p = new Point3D();
                int x10, y, x;



                // With side boundaries a zero-height row comes first: a corner at x = 0, one
                // vertex per sampled column, and a corner at the last column, so each row is two
                // vertices wider than its samples.
                if (drawSideBoundaries)
                {
                    x10 = 0;
                    y = 0;
                    p.X = (x10 / xmax - 0.5) * scaleX;
                    p.Y = ((ymax - y) / ymax - 0.5) * scaleY;
                    p.Z = 0;
                    points.Add(p);
                    pointCollection.Add(new Point(0.0, 0.0));

                    // Samples x = 0, xincrement, 2·xincrement… without clipping: length 10 with
                    // increment 4 gives 0, 4 and 8, and only the corner vertices sit at index 9.
                    for (x = 0; x < xarraLength; x += xincrement)
                    {
                        p = new Point3D();
                        p.X = (x / xmax - 0.5) * scaleX;
                        p.Y = ((ymax - 0.0) / ymax - 0.5) * scaleY;
                        p.Z = 0;
                        points.Add(p);
                        pointCollection.Add(new Point(x, 0));
                    }

                    //end point
                    p = new Point3D();
                    p.X = ((xarraLength - 1) / xmax - 0.5) * scaleX;
                    p.Y = ((ymax - 0.0) / ymax - 0.5) * scaleY;
                    p.Z = 0;
                    points.Add(p);
                    pointCollection.Add(new Point((xarraLength - 1), 0));

                    // Counts the leading base row and the closing base row added after the loop;
                    // the loop then adds one per sampled row.
                    totalSlicesIn = 2;
                }

                // Each row holds a zero-height vertex at the left edge, the sampled surface
                // vertices, and a zero-height vertex at the right edge when boundaries are on.
                for (y = 0; y < yarraLength; y+= xincrement, totalSlicesIn++)
                {
                    if (drawSideBoundaries)
                    {
                        p = new Point3D();
                        p.X = (0.0 / xmax - 0.5) * scaleX;
                        p.Y = ((ymax - y) / ymax - 0.5) * scaleY;
                        p.Z = 0;
                        points.Add(p);
                        pointCollection.Add(new Point(0, y));
                    }

                    for (x = 0; x < xarraLength; x+= xincrement)
                    {
                        var tmpPoint1 = new Point3D(x, y, imageYXZ[x, y]);
                        tmpPoint1.X = (x / xmax - 0.5) * scaleX;
                        tmpPoint1.Y = ((ymax - y) / ymax - 0.5) * scaleY;
                        tmpPoint1.Z = imageYXZ[x, y] / (maxPixelValue * 2);

                        points.Add(tmpPoint1);
                        pointCollection.Add(new Point(x, y));
                    }

                    if (drawSideBoundaries)
                    {
                        p = new Point3D();
                        p.X = ((xarraLength - 1) / xmax - 0.5) * scaleX;
                        p.Y = ((ymax - y) / ymax - 0.5) * scaleY;
                        p.Z = 0;
                        points.Add(p);
                        pointCollection.Add(new Point((xarraLength - 1), y));
                    }

                    // After the first sampled row, points.Count is one row's width, or two equal
                    // rows' width when the base row precedes it, hence the halving below.
                    if (y == 0)
                    {
                        totalSlicesInMiddle = points.Count;
                    }
                }

                if (drawSideBoundaries)
                {
                    totalSlicesInMiddle = totalSlicesInMiddle / 2;

                    //Last Points
                    p = new Point3D();
                    p.X = (0.0 / xmax - 0.5) * scaleX;
                    p.Y = ((ymax - (yarraLength - 1)) / ymax - 0.5) * scaleY;
                    p.Z = 0;
                    points.Add(p);
                    pointCollection.Add(new Point(0, (yarraLength - 1)));

                    for (x = 0; x < xarraLength; x += xincrement)
                    {

                        p = new Point3D();
                        p.X = (x / xmax - 0.5) * scaleX;
                        p.Y = ((ymax - (yarraLength -1)) / ymax - 0.5) * scaleY;
                        p.Z = 0;
                        points.Add(p);
                        pointCollection.Add(new Point(x, (yarraLength - 1)));

                    }
                    //end point
                    p = new Point3D();
                    p.X = ((xarraLength - 1) / xmax - 0.5) * scaleX;
                    p.Y = ((ymax - (yarraLength - 1)) / ymax - 0.5) * scaleY;
                    p.Z = 0;
                    points.Add(p);
                    pointCollection.Add(new Point((xarraLength - 1), (yarraLength - 1)));

                }

                int counterY;
                int counter;
                // Treats the vertices as totalSlicesIn rows of totalSlicesInMiddle each and joins
                // every pair of adjacent rows. Example: 5 per row, counterY 1, counter 2 gives
                // tempFirst 7, tempSecond 8, tempThird 12 and tempFourth 13.
                for (counterY = 0; counterY < totalSlicesIn - 1; counterY++)
                {
                    //constant
                    int temp = counterY * totalSlicesInMiddle;

                    int tempTotalSlice = temp + totalSlicesInMiddle;

                    for (counter = 0; counter < totalSlicesInMiddle - 1; counter++)
                    {
                        int tempFirst = temp + counter;

                        int tempSecond = tempFirst + 1;

                        int tempThird = tempTotalSlice + counter;

                        int tempFourth = tempThird + 1;

                        // Each cell gets two triangles and then the same two with reversed
                        // winding, so it shows front faces from both sides without a BackMaterial.
                        triangleIndices.Add(tempFirst);
                        triangleIndices.Add(tempThird);
                        triangleIndices.Add(tempFourth);

                        triangleIndices.Add(tempFirst);
                        triangleIndices.Add(tempFourth);
                        triangleIndices.Add(tempSecond);

                        triangleIndices.Add(tempFourth);
                        triangleIndices.Add(tempThird);
                        triangleIndices.Add(tempFirst);

                        triangleIndices.Add(tempSecond);
                        triangleIndices.Add(tempFourth);
                        triangleIndices.Add(tempFirst);
                    }
                }

                ImageBrush gridTexture;

                // The texture here comes from bitmapSource rather than from a separate
                // pseudocolour source.
                gridTexture = new ImageBrush(bitmapSource);
                var gridTextureFinal = gridTexture;
                MeshGeometry3D surfaceMesh = new MeshGeometry3D();
                surfaceMesh.Positions = points;
                surfaceMesh.TriangleIndices = triangleIndices;
                surfaceMesh.TextureCoordinates = pointCollection;

                var gridDiffuseMaterial = new DiffuseMaterial(gridTextureFinal);
                // shininess is read as a percentage here: 100 × 2.55 = 255, full white highlights.
                byte si = (byte)(shininess * 2.55);
                System.Windows.Media.Brush shininessColor = new SolidColorBrush(Color.FromRgb(si, si, si));
                var gridSpecularMaterial = new SpecularMaterial(shininessColor, specular);

                var gridGlossyMaterial = new MaterialGroup();
                gridGlossyMaterial.Children.Add(gridDiffuseMaterial);
                gridGlossyMaterial.Children.Add(gridSpecularMaterial);

                var surfaceModel = new GeometryModel3D(surfaceMesh, gridGlossyMaterial);

                return surfaceModel;

        }
        #endregion
    }
}
