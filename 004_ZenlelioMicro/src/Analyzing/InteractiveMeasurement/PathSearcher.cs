/*
 * Finds a path of pixels between two image points by treating every pixel as a graph node with
 * eight links to its neighbours. FindLowCostPath drives each call in a fixed order. It builds a
 * new pixel grid and weights every link from gradient data. It then spreads accumulated costs
 * outward from the start pixel, leaving each reached pixel a back link toward the start. Finally
 * it follows those back links from the end pixel and appends the path to the caller's list. All
 * working state lives in fields that are rebuilt on every call, so one instance must not run two
 * searches at the same time.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using CyriTix;

namespace Zenlelio.Micro.Analyzing.InteractiveMeasurement
{
    /// <summary>
    /// Search a low cost path between two points.
    /// </summary>
    internal class PathSearcher
    {
        /// <summary>
        /// The weight for the norm of normalized first derivative at destination pixel.
        /// Suggestion value 0.7.
        /// </summary>
        private const double WeightGradient = 0.7;

        /// <summary>
        /// The weight for the angle difference of two gradient vectors.
        /// Suggestion value 0.3.
        /// </summary>
        private const double WeightGradientDirection = 0.3;

        /// <summary>
        /// The pixel at the start point.
        /// </summary>
        private LinkedPixel startPixel;

        /// <summary>
        /// The pixel at the end point.
        /// </summary>
        private LinkedPixel endPixel;

        /// <summary>
        /// The temporary variable.
        /// </summary>
        private IpHelper ipHelper;

        /// <summary>
        /// The array for all linked pixels.
        /// </summary>
        private LinkedPixel[] linkedPixelsArray;

        /// <summary>
        /// The pixel array X dimension.
        /// </summary>
        private int pixelArrayDimX;

        /// <summary>
        /// The pixel array Y dimension.
        /// </summary>
        private int pixelArrayDimY;

        /// <summary>
        /// The input image rectangle.
        /// </summary>
        private Int32Rect inputImageRect;

        /// <summary>
        /// Find the low cost path between two points.
        /// </summary>
        public void FindLowCostPath(ImageAccessor imageAccessor, Point startPoint, Point endPoint, IList<Point> pathPoints)
        {
            // Returns without touching pathPoints when any input is null or either point falls
            // outside the image bounds, so the caller's list is left as it was.
            if (imageAccessor == null || pathPoints == null || !IsPointInImage(imageAccessor, startPoint) || !IsPointInImage(imageAccessor, endPoint))
            {
                return;
            }

            // The helper must exist before InitializeLinkedPixels runs, because CalculateLinksCost
            // reads gradients through it while the links are being created.
            this.ipHelper = new IpHelper(imageAccessor);
            // The bounds origin kept here is subtracted in GetLinkedPixelAt(Point) to turn image
            // coordinates into array indices, and added back in GetLowCostPath.
            this.inputImageRect = new Int32Rect(imageAccessor.Bounds.StartX, imageAccessor.Bounds.StartY, imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY);

            // Initialize variables
            this.InitializeLinkedPixels(imageAccessor);
            // These lookups depend on the array that InitializeLinkedPixels has just built.
            this.startPixel = this.GetLinkedPixelAt(startPoint);
            this.endPixel = this.GetLinkedPixelAt(endPoint);

            // Find path
            this.CalculateDistance();
            // Points are appended to pathPoints, which is never cleared, so any existing entries
            // stay in front of the new path.
            this.GetLowCostPath(pathPoints);
        }

        /// <summary>
        /// Whether the point is within the image.
        /// </summary>
        /// <param name="imageAccessor">
        /// The image accessor.
        /// </param>
        /// <param name="point">
        /// The target point.
        /// </param>
        /// <returns>
        /// Return a value indicating whether the point is within the image.
        /// </returns>
        private static bool IsPointInImage(ImageAccessor imageAccessor, Point point)
        {
            // The bounds are half-open: with StartX 10 and SizeX 100, X values from 10 up to but
            // not including 110 are accepted.
            return imageAccessor != null
                && imageAccessor.Bounds != null
                && point.X >= imageAccessor.Bounds.StartX && point.X < imageAccessor.Bounds.StartX + imageAccessor.Bounds.SizeX
                && point.Y >= imageAccessor.Bounds.StartY && point.Y < imageAccessor.Bounds.StartY + imageAccessor.Bounds.SizeY;
        }

        /// <summary>
        /// Initialize the linked pixels.
        /// </summary>
        /// <param name="imageAccessor">
        /// The image accessor.
        /// </param>
        private void InitializeLinkedPixels(ImageAccessor imageAccessor)
        {
            // One dimensional array pixels
            // Pixel [0, 0] is stored in linkedPixelsArray [0]
            // Pixel [x, y] is stored in linkedPixelsArray [x + y * pixelArrayDimX]
            this.pixelArrayDimX = imageAccessor.Bounds.SizeX;
            this.pixelArrayDimY = imageAccessor.Bounds.SizeY;
            // Holds exactly one LinkedPixel per image pixel, for example 640 × 480 = 307200
            // entries.
            this.linkedPixelsArray = new LinkedPixel[imageAccessor.Bounds.SizeX * imageAccessor.Bounds.SizeY];

            for (int iy = 0; iy < this.pixelArrayDimY; ++iy)
            {
                for (int ix = 0; ix < this.pixelArrayDimX; ++ix)
                {
                    // Create a linked pixel
                    LinkedPixel linkedPixel = new LinkedPixel(ix, iy);
                    // Storage is row-major: with pixelArrayDimX 5, the pixel (2, 1) is stored at
                    // index 2 + 1 * 5 = 7.
                    this.linkedPixelsArray[ix + iy * this.pixelArrayDimX] = linkedPixel;
                }
            }

            // Initialize links for all pixels
            foreach (LinkedPixel linkedPixel in this.linkedPixelsArray)
            {
                // Links are made in a second pass because CreateLinks looks up neighbour pixels,
                // and every pixel must already exist for that.
                this.CreateLinks(imageAccessor, linkedPixel);
            }
        }

        /// <summary>
        /// Calculate the distances from the startPixel origin to every pixel.
        /// According to Dijkstra's algorithm.
        /// </summary>
        private void CalculateDistance()
        {
            // Without both end pixels, no costs are computed and every pixel keeps its previous
            // state.
            if (this.startPixel == null || this.endPixel == null)
            {
                return;
            }

            for (int i = 0; i < this.linkedPixelsArray.Length; ++i)
            {
                // MaxValue marks a pixel as not yet reached, so the first finite cost offered to
                // it is always smaller.
                this.linkedPixelsArray[i].TotalCost = double.MaxValue;
            }

            this.startPixel.TotalCost = 0;
            // This is a plain FIFO queue rather than a priority queue, so a pixel can be enqueued
            // several times, once for each time its cost drops.
            Queue<LinkedPixel> unusedPixels = new Queue<LinkedPixel>();

            unusedPixels.Enqueue(this.startPixel);

            while (unusedPixels.Count > 0)
            {
                LinkedPixel currentPixel = unusedPixels.Dequeue();

                // Skip pixels that have already been used in calculation
                if (!currentPixel.UsedAsMin)
                {
                    // A pixel is expanded once per cost it settles on; later copies are skipped
                    // unless its cost has dropped since, which clears UsedAsMin again.
                    currentPixel.UsedAsMin = true;
                    double currentCost = currentPixel.TotalCost;

                    // k uses the same eight direction indices that CreateLinks assigns.
                    for (int k = 0; k < 8; ++k)
                    {
                        // is valid link
                        if (currentPixel.Links[k].IsValid)
                        {
                            // For example, a pixel at cost 2.0 with a link cost of 0.4 offers 2.4
                            // to that neighbour.
                            double newCost = currentCost + currentPixel.Links[k].Cost;

                            // Update the TotalCost of destination pixel if the new cost is smaller
                            if (newCost < currentPixel.Links[k].DestPixel.TotalCost)
                            {
                                LinkedPixel destPixel = currentPixel.Links[k].DestPixel;
                                destPixel.TotalCost = newCost;
                                destPixel.UsedAsMin = false;
                                // Links[(k + 4) % 8] on the neighbour points in the opposite
                                // direction, back to currentPixel: k = 1 (left) gives 5 (right).
                                // These back links are what GetLowCostPath follows.
                                unusedPixels.Enqueue(destPixel);

                                // Fill in DownLink reversely at the same time
                                destPixel.DownLink = destPixel.Links[(k + 4) % 8];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get the low cost path between two points.
        /// </summary>
        /// <param name="pathPoints">
        /// List to store the found path points.
        /// </param>
        private void GetLowCostPath(IList<Point> pathPoints)
        {
            List<LinkedPixel> pathPixels = new List<LinkedPixel>();

            // When the start and end coincide, no points are added.
            if (this.endPixel == null || this.endPixel == this.startPixel)
            {
                return;
            }

            // Walks from the end toward the start along the back links. The start pixel is never
            // added, and an end pixel that was never reached has no DownLink, which yields an
            // empty path.
            for (LinkedPixel pixel = this.endPixel; pixel != null && pixel != this.startPixel && pixel.DownLink != null; pixel = pixel.DownLink.DestPixel)
            {
                pathPixels.Add(pixel);
            }

            // Pixels were collected from the end backward, so they are read in reverse to list the
            // path from start to end.
            for (int i = pathPixels.Count - 1; i >= 0; --i)
            {
                LinkedPixel pixel = pathPixels[i];
                // Array indices are converted back to image coordinates by adding the origin:
                // pixel (3, 4) with origin (10, 20) becomes (13, 24).
                pathPoints.Add(new Point(pixel.X + this.inputImageRect.X, pixel.Y + this.inputImageRect.Y));
            }
        }

        /// <summary>
        /// Create links for a pixel.
        /// </summary>
        /// <param name="imageAccessor">
        /// The image accessor.
        /// </param>
        /// <param name="pixel">
        /// The pixel to create links.
        /// </param>
        private void CreateLinks(ImageAccessor imageAccessor, LinkedPixel pixel)
        {
            // The directions 0 to 7 run around the eight neighbours: 0 is up-left, 1 left, 2
            // down-left, 3 down, 4 down-right, 5 right, 6 up-right and 7 up.
            for (int i = 0; i < 8; ++i)
            {
                int dstx = pixel.X, dsty = pixel.Y;

                // Directions not listed keep x unchanged
                switch (i)
                {
                    case 0:
                    case 1:
                    // Directions 0, 1 and 2 step one column to the left, and 4, 5 and 6 step one
                    // column to the right.
                    case 2: --dstx; break;
                    case 4:
                    case 5:
                    case 6: ++dstx; break;
                }

                // Directions not listed keep y unchanged
                switch (i)
                {
                    // Directions 0, 6 and 7 step one row up, and 2, 3 and 4 step one row down.
                    case 0:
                    case 6:
                    case 7: --dsty; break;
                    case 2:
                    case 3:
                    case 4: ++dsty; break;
                }

                // Whether the dest pixel is within the image
                if (this.IsPixelInArray(dstx, dsty))
                {
                    // Pixels on the border receive links only toward neighbours inside the array;
                    // their other links are left untouched.
                    LinkedPixel destPixel = this.GetLinkedPixelAt(dstx, dsty);
                    pixel.Links[i].DestPixel = destPixel;
                    this.CalculateLinksCost(pixel.Links[i]);
                }
            }
        }

        /// <summary>
        /// Calculate the link cost.
        /// </summary>
        /// <param name="link">The target link</param>
        /// <example>
        ///      A Link                         A Link
        ///   --------------------------->  ___________________
        ///  |                             |                   |
        ///  |  source     norm N       V  d  V     dest        |
        /// v|  gradient  gradient     gradient gradient       v|
        ///  |           direction     direction direction      |
        ///   -------------------------->  -------------------
        /// </example>
        private void CalculateLinksCost(Link link)
        {
            // Gradient direction vectors at both ends of the link.
            Vector gradientL = this.ipHelper.GetGradientDirection(link.SourcePixel.X, link.SourcePixel.Y);
            Vector gradientD = this.ipHelper.GetGradientDirection(link.DestPixel.X, link.DestPixel.Y);

            // Rotating each gradient by 90 degrees gives a normal that runs along the edge rather
            // than across it.
            Vector normalL = new Vector(-gradientL.Y, gradientL.X);
            Vector normalD = new Vector(-gradientD.Y, gradientD.X);

            Vector sourcePos = new Vector(link.SourcePixel.X, link.SourcePixel.Y);
            Vector destPos = new Vector(link.DestPixel.X, link.DestPixel.Y);

            // The step between neighbours, with length 1 for straight steps and √2 for diagonal
            // ones before normalising.
            Vector direction = destPos - sourcePos;

            // The length checks avoid normalising a zero vector, which can occur where the
            // gradient is zero.
            if (direction.Length > 1e-6)
            {
                direction.Normalize();
            }

            if (normalL.Length > 1e-6)
            {
                normalL.Normalize();
            }

            if (normalD.Length > 1e-6)
            {
                normalD.Normalize();
            }

            double cosAlpha = normalL * direction;
            double cosBeta = 0;
            double cosGamma = 0;

            // If the source normal points away from the step, both dot products are negated. This
            // keeps cosBeta non-negative and measures the destination normal against the same
            // orientation.
            if (cosAlpha < 0)
            {
                cosBeta = -cosAlpha;
                cosGamma = -(direction * normalD);
            }
            else
            {
                cosBeta = cosAlpha;
                cosGamma = (direction * normalD);
            }

            // acos(cosBeta) lies in [0, π/2] and acos(cosGamma) lies in [0, π], so the scale
            // 2/(3π) maps their sum into [0, 1]. Both normals parallel to the step give 0; a
            // source normal perpendicular to the step adds 1/3.
            double gradientDirection = (2 / (3 * Math.PI)) * (Math.Acos(Math.Min(1.0, cosBeta)) + Math.Acos(Math.Max(-1.0, Math.Min(1.0, cosGamma))));
            // direction was normalised to length 1, so the cost equals the weighted sum, with the
            // two weights adding up to 1.
            link.Cost = direction.Length * (WeightGradient * this.ipHelper.GetNormalizedGradient(link.DestPixel.X, link.DestPixel.Y) + WeightGradientDirection * gradientDirection);
        }

        /// <summary>
        /// Get a linked pixel.
        /// </summary>
        /// <param name="x">
        /// X position.
        /// </param>
        /// <param name="y">
        /// Y position.
        /// </param>
        /// <returns>
        /// The linked pixel at the specific position.
        /// </returns>
        private LinkedPixel GetLinkedPixelAt(int x, int y)
        {
            // No bounds check is done here; callers use IsPixelInArray or IsPointInImage first.
            return this.linkedPixelsArray[x + y * this.pixelArrayDimX];
        }

        /// <summary>
        /// Get a linked pixel.
        /// </summary>
        /// <param name="point">
        /// The position in image coordinates.
        /// </param>
        /// <returns>
        /// The linked pixel at the specific position.
        /// </returns>
        private LinkedPixel GetLinkedPixelAt(Point point)
        {
            // Adding 0.5 before the int cast rounds non-negative coordinates: the point (12.6,
            // 7.2) with origin (10, 5) maps to array pixel (3, 2).
            return this.GetLinkedPixelAt(Math.Min((int)(point.X + 0.5) - this.inputImageRect.X, this.pixelArrayDimX - 1), Math.Min((int)(point.Y + 0.5) - this.inputImageRect.Y, this.pixelArrayDimY - 1));
        }

        /// <summary>
        /// Whether the pixel is in the array.
        /// </summary>
        /// <param name="x">
        /// X position.
        /// </param>
        /// <param name="y">
        /// Y position.
        /// </param>
        /// <returns>
        /// A value indicating whether the pixel is in the array.
        /// </returns>
        private bool IsPixelInArray(int x, int y)
        {
            // Checks array-local indices, not image coordinates.
            return x >= 0 && x < this.pixelArrayDimX && y >= 0 && y < this.pixelArrayDimY;
        }
    }
}
