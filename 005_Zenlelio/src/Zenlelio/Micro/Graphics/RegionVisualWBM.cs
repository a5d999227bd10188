/*
 * Renders groups of shapes (lines, circles, rectangles, polygons, point markers, texts and
 * crack-encoded regions) into a WPF WriteableBitmap, and hit-tests crack regions against a world
 * point. InternalRender makes sure a bitmap of the requested size exists. RenderAll then locks it,
 * wraps its back buffer in a polyline painter and derives the world-to-pixel scale from the
 * viewport. GDIRenderShapes walks each shape group, culls it against the viewport and dispatches
 * it by type. Crack regions become pixel polygons through one static converter: a native one when
 * a class factory service supplies it, otherwise a managed one that picks its level of detail from
 * the scale. One points buffer is reused for a whole render and its largest size presizes the
 * next; highlight boxes gathered while drawing crack regions are painted last and then cleared,
 * and optional timings are collected into a PerformanceInfo.
 */
namespace Zenlelio.Micro.Graphics
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using Zenlelio.Micro.Interfaces;
    using ContourInfo = Zenlelio.Micro.Analyzing.Graphics.CrackRegionShape.ContourInfo;

    internal class RegionVisualWBM : RegionVisualBase
    {
        /// <summary>
        /// Highlight boxes collected while crack regions are drawn. The list is created on first
        /// use, then drawn and emptied at the end of each GDIRenderShapes pass, so entries never
        /// carry over to the next render.
        /// </summary>
        private List<HiliteItemInfo> hiliteItems;


        /// <summary>
        /// Set once in the static constructor and shared by every instance; all crack-to-polygon
        /// conversion, for drawing and for hit testing, goes through it.
        /// </summary>
        private static ICracksToPolygon cracksToPolygon;


        /// <summary>
        /// Largest point count any points buffer was asked to hold during the previous render, used
        /// to presize new buffers so later renders rarely reallocate; it drops to 0 after a render
        /// that created no buffer.
        /// </summary>
        private int lastTimePointsBufferSize;

        /// <summary>
        /// Pixel-size thresholds for dropping small shapes or drawing them only as boxes; this
        /// struct field is filled by SetDefault in the constructor.
        /// </summary>
        private RenderOptions renderOptions;

        /// <summary>
        /// Draws one highlight as a rectangle outline in bitmap pixels. The box is already in
        /// offset world coordinates; its top-left is translated and truncated, while width and
        /// height are scaled and rounded to nearest by Convert.ToInt32, e.g. width 3.3 at scale 2
        /// gives 6.6 and so 7 pixels. A missing bounding-box style falls back to a
        /// default-constructed one, and the pen lives only for this rectangle.
        /// </summary>
        private static void DrawHiliteItemInfo(HiliteItemInfo hiliteItemInfo, IPolylinePainter polylinePainter, RenderScaleInfo renderScaleInfo)
        {
            Point ptTopLeft = TransformToBitmapCoords(renderScaleInfo, hiliteItemInfo.BoundingBox.TopLeft);
            int width = System.Convert.ToInt32((double)TransformWidthToBitmapPixels(renderScaleInfo, hiliteItemInfo.BoundingBox.Width));
            int height = System.Convert.ToInt32((double)TransformHeightToBitmapPixels(renderScaleInfo, hiliteItemInfo.BoundingBox.Height));

            object hilitePenObj;

            HiliteInfoBoundingBox hiliteInfoBoundingBox = hiliteItemInfo.HiliteInformation2.HiliteInfoBoundingBox ?? new HiliteInfoBoundingBox();
            polylinePainter.CreatePen(DrawingColorFromMediaColor(hiliteInfoBoundingBox.Color), hiliteInfoBoundingBox.LineWidth, out hilitePenObj);

            polylinePainter.DrawRectangle(
                hilitePenObj,
                ptTopLeft.X,
                ptTopLeft.Y,
                width,
                height);

            polylinePainter.DestroyPen(ref hilitePenObj);
        }

        /// <summary>
        /// Queues a highlight to be drawn after all shapes. The list is created lazily so renders
        /// without highlights allocate nothing, and duplicates are not filtered.
        /// </summary>
        private void AddHilitingInfo(HiliteInformation2 hiliteInformation2, System.Windows.Rect boundingBox)
        {
            if (this.hiliteItems == null)
            {
                this.hiliteItems = new List<HiliteItemInfo>();
            }

            HiliteItemInfo hiliteItemInfo = new HiliteItemInfo();
            hiliteItemInfo.HiliteInformation2 = hiliteInformation2;
            hiliteItemInfo.BoundingBox = boundingBox;

            this.hiliteItems.Add(hiliteItemInfo);
        }

        /// <summary>
        /// Empties the queue but keeps the list for reuse; a no-op when nothing was ever queued.
        /// </summary>
        private void ClearHilitingInfo()
        {
            if (this.hiliteItems == null)
            {
                return;
            }

            this.hiliteItems.Clear();
        }

        private bool IsHilitingInfoEmpty()
        {
            return (this.hiliteItems == null || this.hiliteItems.Count == 0);
        }

        /// <summary>
        /// Draws queued highlights in the order they were added, after every shape has been
        /// rendered, so the boxes lie on top of the shapes.
        /// </summary>
        private void RenderHiliting(IPolylinePainter polylinePainter, RenderScaleInfo renderScaleInfo)
        {
            if (this.IsHilitingInfoEmpty())
            {
                return;
            }

            foreach (HiliteItemInfo hiliteItemInfo in this.hiliteItems)
            {
                DrawHiliteItemInfo(hiliteItemInfo, polylinePainter, renderScaleInfo);
            }
        }

        /// <summary>
        /// Only the first count points are used, since the shared buffer can be longer than the
        /// current polygon.
        /// </summary>
        private static void RenderPolylinesNotFilled(RenderCracksInfo renderInfo, PointsBufferHelper pointsBufferHelper, int count)
        {
            renderInfo.PolylinePainter.DrawLines(DrawingColorFromMediaColor(renderInfo.CrackShapes.DrawColor), pointsBufferHelper.PointsArray, count);
        }

        /// <summary>
        /// Fills the first count buffered points as one polygon in the group's fill color.
        /// </summary>
        private static void RenderPolylinesFilled(RenderCracksInfo renderInfo, PointsBufferHelper pointsBufferHelper, int count)
        {
            renderInfo.PolylinePainter.FillPolygon(DrawingColorFromMediaColor(renderInfo.CrackShapes.FillColor), pointsBufferHelper.PointsArray, count);
        }

        /// <summary>
        /// Converts one contour into bitmap-space points in bufferHelper through the shared
        /// converter, which may grow the buffer. When perfInfo is given, the conversion time is
        /// added to Cracks2PolygonTime, so repeated calls sum up; hit testing passes null and is
        /// never timed.
        /// </summary>
        private static void GeneratePolygon(ICrackRegion crackRegion, RenderScaleInfo renderScaleInfo, PointsBufferHelper bufferHelper, PerformanceInfo perfInfo, System.Windows.Point offset, out int pointsCnt)
        {
            Stopwatch perfCrack2PolySW = null;
            if (perfInfo != null)
            {
                perfCrack2PolySW = new Stopwatch();
                perfCrack2PolySW.Start();
            }

            cracksToPolygon.GeneratePolygon(crackRegion, renderScaleInfo, bufferHelper, offset, out pointsCnt);

            if (perfInfo != null)
            {
                perfCrack2PolySW.Stop();
                perfInfo.Cracks2PolygonTime += perfCrack2PolySW.Elapsed;
            }
        }

        /// <summary>
        /// Renders each crack region of one group. The points buffer is passed by ref and created
        /// here when still null, so the caller keeps it for later groups and for
        /// UpdatePointsBufferSize. One RenderCracksInfo carries the shared settings and only its
        /// CrackRegionShape changes per region; being a struct, each GDIRenderCrackRegion call gets
        /// a copy, but the buffer inside it is a shared reference.
        /// </summary>
        private void GDIRenderCrackRegions(IPolylinePainter polylinePainter, RenderScaleInfo renderScaleInfo, ref PointsBufferHelper pointsBuffer, ICrackRegionShapes crackShapes, RegionRenderData renderData, System.Windows.Point offset, PerformanceInfo perfInfo)
        {
            if (pointsBuffer == null)
            {
                pointsBuffer = new PointsBufferHelper(this.lastTimePointsBufferSize);
            }

            RenderCracksInfo renderInfo = new RenderCracksInfo
            {
                RenderScaleInfo = renderScaleInfo,
                CrackShapes = crackShapes,
                PolylinePainter = polylinePainter,
                PointsBuffer = pointsBuffer,
                Offset = offset,
                PerfInfo = perfInfo
            };

            IAccessElements<ICrackRegionShape> shapeCollection = crackShapes.ShapeCollection;
            if (shapeCollection != null)
            {
                ICrackRegionShape crackRegionShape;
                // Advance with null yields the first element and with an element yields the next
                // one; a null out value ends the loop. Every collection in this class is walked
                // this way.
                shapeCollection.Advance(null, out crackRegionShape);

                while (crackRegionShape != null)
                {
                    renderInfo.CrackRegionShape = crackRegionShape;
                    this.GDIRenderCrackRegion(renderInfo, renderData);

                    shapeCollection.Advance(crackRegionShape, out crackRegionShape);
                }
            }
        }

        /// <summary>
        /// Draws one crack region. A known bounding box is moved by the group offset, used to cull,
        /// and then measured in bitmap pixels as the larger of scaled width and height. With
        /// default options a size up to 2 draws nothing and up to 5 draws only the box; e.g. 3 by 1
        /// world units at scale 1.5 gives 4.5 and a box. A region without a bounding box is never
        /// culled or reduced.
        /// </summary>
        private void GDIRenderCrackRegion(RenderCracksInfo renderInfo, RegionRenderData renderData)
        {
            var boundingBox = new System.Windows.Rect();
            bool bbAvailable = renderInfo.CrackRegionShape.GetBoundingBox(ref boundingBox);
            if (bbAvailable)
            {
                boundingBox.Offset(renderInfo.Offset.X, renderInfo.Offset.Y);
                if (!boundingBox.IntersectsWith(renderInfo.RenderScaleInfo.ViewPort))
                {
                    return;
                }
            }

            if (bbAvailable)
            {
                double sizeShape = Math.Max(boundingBox.Width * renderInfo.RenderScaleInfo.BmPixelWidthScale, boundingBox.Height * renderInfo.RenderScaleInfo.BmPixelHeightScale);
                
                if (this.renderOptions.BoundingBoxSizeCrackRegionDoNotRender >= sizeShape)
                {
                    return;
                }

                if (this.renderOptions.BoundingBoxSizeCrackRegionRenderBoundingBox >= sizeShape)
                {
                    GDIRenderBoundingBox(renderInfo, boundingBox);
                    return;
                }
            }

            // Unfilled regions draw only when outlines are on; filled regions without holes use
            // the single-polygon fill of their first contour, and those with holes put every
            // contour into one path.
            if (!renderInfo.CrackShapes.DrawFilled)
            {
                if (renderInfo.CrackShapes.DrawOutline)
                {
                    GDIRenderCrackRegionNotFilled(renderInfo);
                }
            }
            else if (!renderInfo.CrackRegionShape.HasHoles)
            {
                GDIRenderCrackRegionFilledNoHoles(renderInfo);
            }
            else
            {
                GDIRenderCrackRegionFilled(renderInfo);
            }

            // Highlights are looked up only for regions drawn in full with a known box, since
            // culled, skipped and boxed regions have already returned. The box stored is the
            // offset one, which is what DrawHiliteItemInfo expects.
            if (bbAvailable)
            {
                var hilightInfo = renderData.GetSingleHiliteInformation(renderInfo.CrackShapes.ShapesID, renderInfo.CrackRegionShape.ShapeID);
                if (hilightInfo != null)
                {
                    AddHilitingInfo(hilightInfo, boundingBox);
                }
            }
        }

        /// <summary>
        /// Draws a region that is too small for its contours as its bounding box. The five points
        /// trace top-left, top-right, bottom-right, bottom-left and top-left again, so DrawLines
        /// closes the outline; corners are truncated to whole world units before the transform.
        /// Fill and outline follow the group's flags, so with both off nothing is drawn.
        /// </summary>
        private static void GDIRenderBoundingBox(RenderCracksInfo renderInfo, System.Windows.Rect boundingBox)
        {
            Point[] boundingBoxPoints = new Point[5];
            boundingBoxPoints[0].X = boundingBoxPoints[3].X = boundingBoxPoints[4].X = (int)boundingBox.Left;
            boundingBoxPoints[0].Y = boundingBoxPoints[1].Y = boundingBoxPoints[4].Y = (int)boundingBox.Top;
            boundingBoxPoints[1].X = boundingBoxPoints[2].X = (int)(boundingBox.Left + boundingBox.Width);
            boundingBoxPoints[2].Y = boundingBoxPoints[3].Y = (int)(boundingBox.Top + boundingBox.Height);

            for (int j = 0; j < boundingBoxPoints.Length; j++)
            {
                boundingBoxPoints[j] = TransformToBitmapCoords(renderInfo.RenderScaleInfo, boundingBoxPoints[j]);
            }

            if (renderInfo.CrackShapes.DrawFilled)
            {
                renderInfo.PolylinePainter.FillPolygon(DrawingColorFromMediaColor(renderInfo.CrackShapes.FillColor), boundingBoxPoints, boundingBoxPoints.Length);
            }

            if (renderInfo.CrackShapes.DrawOutline)
            {
                renderInfo.PolylinePainter.DrawLines(DrawingColorFromMediaColor(renderInfo.CrackShapes.DrawColor), boundingBoxPoints, boundingBoxPoints.Length);
            }
        }

        /// <summary>
        /// Outlines every contour of the region, outer boundary and holes alike, each as its own
        /// line strip. One stopwatch is started and stopped around each draw call, so it sums
        /// drawing only, not conversion, and that total is added to RenderTimeCracks once at the
        /// end.
        /// </summary>
        private static void GDIRenderCrackRegionNotFilled(RenderCracksInfo renderInfo)
        {
            IAccessElements<ICrackRegion> crackContoursCollection = renderInfo.CrackRegionShape.CrackRegions;

            if (crackContoursCollection == null)
            {
                return;
            }

            Stopwatch perfRenderSW = null;
            if (renderInfo.PerfInfo != null)
            {
                perfRenderSW = new Stopwatch();
            }

            ICrackRegion crackContour;
            crackContoursCollection.Advance(null, out crackContour);

            while (crackContour != null)
            {
                int pointsCnt;
                GeneratePolygon(crackContour, renderInfo.RenderScaleInfo, renderInfo.PointsBuffer, renderInfo.PerfInfo, renderInfo.Offset, out pointsCnt);

                if (perfRenderSW != null)
                {
                    perfRenderSW.Start();
                }

                RenderPolylinesNotFilled(renderInfo, renderInfo.PointsBuffer, pointsCnt);

                if (perfRenderSW != null)
                {
                    perfRenderSW.Stop();
                }

                crackContoursCollection.Advance(crackContour, out crackContour);
            }

            if (renderInfo.PerfInfo != null)
            {
                renderInfo.PerfInfo.RenderTimeCracks += perfRenderSW.Elapsed;
            }
        }

        /// <summary>
        /// Fills a region with holes by adding each converted contour to one path and filling that
        /// path with a single call. The outline is drawn only when outlines are on and the draw
        /// color differs from the fill color, since an outline in the fill color would add nothing
        /// visible. The path is destroyed before the time is recorded.
        /// </summary>
        private static void GDIRenderCrackRegionFilled(RenderCracksInfo renderInfo)
        {
            IAccessElements<ICrackRegion> crackContoursCollection = renderInfo.CrackRegionShape.CrackRegions;

            if (crackContoursCollection == null)
            {
                return;
            }

            object path;
            renderInfo.PolylinePainter.CreatePath(out path);

            Stopwatch perfRenderSW = null;
            if (renderInfo.PerfInfo != null)
            {
                perfRenderSW = new Stopwatch();
            }

            ICrackRegion crackContour;
            crackContoursCollection.Advance(null, out crackContour);

            while (crackContour != null)
            {
                int pointsCnt;
                GeneratePolygon(crackContour, renderInfo.RenderScaleInfo, renderInfo.PointsBuffer, renderInfo.PerfInfo, renderInfo.Offset, out pointsCnt);

                if (perfRenderSW != null)
                {
                    perfRenderSW.Start();
                }

                renderInfo.PolylinePainter.AddPolygon(path, renderInfo.PointsBuffer.PointsArray, pointsCnt);

                if (perfRenderSW != null)
                {
                    perfRenderSW.Stop();
                }

                crackContoursCollection.Advance(crackContour, out crackContour);
            }

            // Filling, outlining and destroying the path are timed as one span and added to the
            // drawing time summed in the loop.
            if (perfRenderSW != null)
            {
                perfRenderSW.Start();
            }

            renderInfo.PolylinePainter.FillPath(path, DrawingColorFromMediaColor(renderInfo.CrackShapes.FillColor));

            if (renderInfo.CrackShapes.DrawOutline && renderInfo.CrackShapes.FillColor != renderInfo.CrackShapes.DrawColor)
            {
                renderInfo.PolylinePainter.DrawPath(path, DrawingColorFromMediaColor(renderInfo.CrackShapes.DrawColor));
            }

            renderInfo.PolylinePainter.DestroyPath(ref path);

            if (perfRenderSW != null)
            {
                perfRenderSW.Stop();
                renderInfo.PerfInfo.RenderTimeCracks += perfRenderSW.Elapsed;
            }
        }

        /// <summary>
        /// Fills a hole-free region from its first contour alone; a false Advance result or a null
        /// first contour leaves the region undrawn. Conversion is timed inside GeneratePolygon,
        /// while the fill and the optional outline are added to CracksRenderTime, a counter
        /// separate from RenderTimeCracks.
        /// </summary>
        private static void GDIRenderCrackRegionFilledNoHoles(RenderCracksInfo renderInfo)
        {
            IAccessElements<ICrackRegion> crackContoursCollection = renderInfo.CrackRegionShape.CrackRegions;

            if (crackContoursCollection == null)
            {
                return;
            }

            ICrackRegion crackContour;
            if (!crackContoursCollection.Advance(null, out crackContour) || crackContour == null)
            {
                return;
            }

            int pointsCnt;
            GeneratePolygon(crackContour, renderInfo.RenderScaleInfo, renderInfo.PointsBuffer, renderInfo.PerfInfo, renderInfo.Offset, out pointsCnt);

            Stopwatch perfRenderSW = null;
            if (renderInfo.PerfInfo != null)
            {
                perfRenderSW = new Stopwatch();
                perfRenderSW.Start();
            }

            RenderPolylinesFilled(renderInfo, renderInfo.PointsBuffer, pointsCnt);

            // Same rule as the path case: the outline is skipped when it would repeat the fill
            // color.
            if (renderInfo.CrackShapes.DrawOutline && renderInfo.CrackShapes.FillColor != renderInfo.CrackShapes.DrawColor)
            {
                RenderPolylinesNotFilled(renderInfo, renderInfo.PointsBuffer, pointsCnt);
            }

            if (perfRenderSW != null)
            {
                perfRenderSW.Stop();
                renderInfo.PerfInfo.CracksRenderTime += perfRenderSW.Elapsed;
            }
        }

        /// <summary>
        /// Uses the native converter when the application service provider yields a class factory
        /// that creates one, otherwise the managed converter; called once from the static
        /// constructor.
        /// </summary>
        private static void InitCracksToPolygon()
        {
            var cr2pPtr = CracksToPolygonNative.CreateCracksToPolygonNative();
            var cr2p = cr2pPtr ?? new CracksToPolygonStandard();
            cracksToPolygon = cr2p;
        }

        /// <summary>
        /// Hit-tests a world point against the crack regions of the current shapes; with a null
        /// delegate there is nobody to report to, so nothing is done.
        /// </summary>
        protected override void HitTestRegionsCore(System.Windows.Point pt, Func<IShapes, IShape, bool> hitDelegate)
        {
            if (hitDelegate == null)
            {
                return;
            }

            IShapesData shapesData;

            this.GetShapesCollection(out shapesData);

            if (shapesData != null)
            {
                this.HitTestShapes(shapesData, pt, hitDelegate);
            }
        }

        /// <summary>
        /// Even-odd ray test. For each edge from point j to point i that straddles the horizontal
        /// line through pt, it computes where the edge crosses that line and flips the result when
        /// the crossing lies right of pt. For the square (0,0),(4,0),(4,4),(0,4) and pt (1,2), only
        /// the edges at x=4 and x=0 straddle y=2, and only x=4 lies right of 1, so one flip gives
        /// inside. The straddle check keeps the divisor non-zero.
        /// </summary>
        private static bool IsInsidePolygon(System.Windows.Point pt, Point[] points, int pointsCount)
        {
            int i, j;
            bool inside = false;

            for (i = 0, j = pointsCount - 1; i < pointsCount; j = i++)
            {
                if ((points[i].Y > pt.Y) != (points[j].Y > pt.Y) && pt.X < (points[j].X - points[i].X) * (pt.Y - points[i].Y) / (points[j].Y - points[i].Y) + points[i].X)
                {
                    inside = !inside;
                }
            }

            return inside;
        }

        /// <summary>
        /// Group-level pre-test, with the group box shifted by the group's own offset. A group
        /// without a bounding box is not excluded: it returns true and its regions are tested in
        /// detail.
        /// </summary>
        private static bool HitTestBoundingBox(IShapes shapes, System.Windows.Point pt)
        {
            var boundingBox = new System.Windows.Rect();
            if (shapes.GetBoundingBox(ref boundingBox))
            {
                var offset = shapes.Offset;
                boundingBox.Offset(offset.X, offset.Y);
                return boundingBox.Contains(pt);
            }

            return true;
        }

        /// <summary>
        /// Region-level pre-test using the group offset passed in; a region without a box again
        /// passes through to the contour test.
        /// </summary>
        private static bool HitTestBoundingBox(ICrackRegionShape shape, System.Windows.Point pt, System.Windows.Point offset)
        {
            var boundingBox = new System.Windows.Rect();
            if (shape.GetBoundingBox(ref boundingBox))
            {
                boundingBox.Offset(offset.X, offset.Y);
                return boundingBox.Contains(pt);
            }

            return true;
        }

        /// <summary>
        /// Walks shape groups and tests only crack-region groups whose box contains the point, each
        /// group reporting at most its first hit region. If the delegate returns false the search
        /// stops at once; if it returns true later groups are still searched. The delegate is
        /// called with two nulls only when no hit was reported at all, so the caller can recognise
        /// a miss; after a stop no such call is made.
        /// </summary>
        private void HitTestShapes(IShapesData shapesData, System.Windows.Point pt, Func<IShapes, IShape, bool> hitDelegate)
        {
            bool finishedWithHit = false;

            var shapesCollection = shapesData.ShapesCollection;
            if (shapesCollection != null)
            {
                IShapes shape;
                shapesCollection.Advance(null, out shape);
                while (shape != null)
                {
                    if (shape.Type == ShapeType.CrackRegion && HitTestBoundingBox(shape, pt))
                    {
                        var result = this.HitTestCrackRegions(shape as ICrackRegionShapes, pt, hitDelegate);
                        if (result == HitTestResult.HitFound_Done)
                        {
                            return;
                        }

                        if (result == HitTestResult.HitFound_Continue)
                        {
                            finishedWithHit = true;
                        }
                    }
                    

                    shapesCollection.Advance(shape, out shape);
                }
            }

            if (!finishedWithHit)
            {
                if (hitDelegate != null)
                {
                    hitDelegate(null, null);
                }
            }
        }

        /// <summary>
        /// Tests the regions of one group in collection order and hands the first region containing
        /// the point to the delegate. The delegate's answer decides the result: false means stop
        /// all searching, true means go on with other groups; later regions in this group are not
        /// tested either way.
        /// </summary>
        private HitTestResult HitTestCrackRegions(ICrackRegionShapes crackShapes, System.Windows.Point pt, Func<IShapes, IShape, bool> hitDelegate)
        {
            var shapeCollection = crackShapes.ShapeCollection;
            var offset = crackShapes.Offset;
            if (shapeCollection != null)
            {
                ICrackRegionShape crackRegionShape;
                shapeCollection.Advance(null, out crackRegionShape);

                while (crackRegionShape != null)
                {
                    if (HitTestBoundingBox(crackRegionShape, pt, offset))
                    {
                        var processHit = this.HitTestCrackRegions(crackRegionShape, pt, offset);
                        if (processHit)
                        {
                            var result = hitDelegate(crackShapes, crackRegionShape);
                            if (!result)
                            {
                                return HitTestResult.HitFound_Done;
                            }
                            else
                            {
                                return HitTestResult.HitFound_Continue;
                            }
                        }
                    }

                    shapeCollection.Advance(crackRegionShape, out crackRegionShape);
                }
            }

            return HitTestResult.NoHit;
        }

        /// <summary>
        /// Decides whether the point lies in a region built from contours: the first contour is the
        /// outer boundary and must contain the point, and each later contour is a hole that must
        /// not. Contours are converted at scale 1 with the viewport left at its default top-left
        /// (0,0), so polygon points are the offset world coordinates truncated to integers and
        /// compare directly with pt. A first contour yielding no points does not reject, and a
        /// region with no contours is a miss.
        /// </summary>
        private bool HitTestCrackRegions(ICrackRegionShape crackRegionShape, System.Windows.Point pt, System.Windows.Point offset)
        {
            IAccessElements<ICrackRegion> crackContoursCollection = crackRegionShape.CrackRegions;
            RenderScaleInfo renderScaleInfo = new RenderScaleInfo { BmPixelWidthScale = 1.0, BmPixelHeightScale = 1.0 };

            if (crackContoursCollection != null)
            {
                int index = 0;
                // A private buffer presized from the last render; growing it here does not change
                // lastTimePointsBufferSize.
                PointsBufferHelper bufferHelper = new PointsBufferHelper(this.lastTimePointsBufferSize);

                int pointsCnt;
                ICrackRegion crackContour;
                crackContoursCollection.Advance(null, out crackContour);

                while (crackContour != null)
                {
                    if (index == 0)
                    {
                        GeneratePolygon(crackContour, renderScaleInfo, bufferHelper, null, offset, out pointsCnt);

                        if (pointsCnt > 0)
                        {
                            var inside = IsInsidePolygon(pt, bufferHelper.PointsArray, pointsCnt);
                            if (!inside)
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        GeneratePolygon(crackContour, renderScaleInfo, bufferHelper, null, offset, out pointsCnt);

                        if (pointsCnt > 0)
                        {
                            var inside = IsInsidePolygon(pt, bufferHelper.PointsArray, pointsCnt);
                            if (inside)
                            {
                                return false;
                            }
                        }
                    }

                    ++index;

                    crackContoursCollection.Advance(crackContour, out crackContour);
                }

                // True only when at least one contour was seen and none of them rejected the
                // point.
                if (index > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Cull test without an offset: false only when a valid box misses the viewport, so shapes
        /// without a box are always drawn.
        /// </summary>
        private static bool CheckBoundingBox(IShape shape, RenderScaleInfo renderScaleInfo)
        {
            var boundingBox = new System.Windows.Rect();
            var bbValid = shape.GetBoundingBox(ref boundingBox);
            if (bbValid && !boundingBox.IntersectsWith(renderScaleInfo.ViewPort))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same test after moving the box by the group offset; rectangles, lines and point markers
        /// use this form.
        /// </summary>
        private static bool CheckBoundingBox(IShape shape, RenderScaleInfo renderScaleInfo, System.Windows.Point offset)
        {
            var boundingBox = new System.Windows.Rect();
            var bbValid = shape.GetBoundingBox(ref boundingBox);
            if (bbValid)
            {
                boundingBox.Offset(offset.X, offset.Y);

                if (!boundingBox.IntersectsWith(renderScaleInfo.ViewPort))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Box fallback for polygons and circles using an already created pen and brush; either may
        /// be null to skip that step. The points are built as in the crack-region overload, but the
        /// outline is drawn with DrawPolygon.
        /// </summary>
        private static void GDIRenderBoundingBox(IPolylinePainter polylinePainter, object pen, object brush, RenderScaleInfo renderScaleInfo, System.Windows.Rect boundingBox)
        {
            Point[] boundingBoxPoints = new Point[5];
            boundingBoxPoints[0].X = boundingBoxPoints[3].X = boundingBoxPoints[4].X = (int) boundingBox.Left;
            boundingBoxPoints[0].Y = boundingBoxPoints[1].Y = boundingBoxPoints[4].Y = (int) boundingBox.Top;
            boundingBoxPoints[1].X = boundingBoxPoints[2].X = (int) (boundingBox.Left + boundingBox.Width);
            boundingBoxPoints[2].Y = boundingBoxPoints[3].Y = (int) (boundingBox.Top + boundingBox.Height);

            for (int j = 0; j < boundingBoxPoints.Length; j++)
            {
                boundingBoxPoints[j] = TransformToBitmapCoords(renderScaleInfo, boundingBoxPoints[j]);
            }

            {
                if (brush != null)
                {
                    polylinePainter.FillPolygon(brush, boundingBoxPoints, boundingBoxPoints.Length);
                }

                if (pen != null)
                {
                    polylinePainter.DrawPolygon(pen, boundingBoxPoints, boundingBoxPoints.Length);
                }
            }
        }

        /// <summary>
        /// Renders a rectangle group with one pen and brush made from the group's flags; with
        /// neither flag set nothing is drawn and nothing needs destroying. The painter objects are
        /// destroyed after the last rectangle.
        /// </summary>
        private static void GDIRenderRectangles(IPolylinePainter polylinePainter, RenderScaleInfo renderScaleInfo, IRectangleShapes rectShapes, System.Windows.Point offset)
        {
            object pen, brush;
            CreatePenAndBrush(polylinePainter, rectShapes, out pen, out brush);
            if (brush == null && pen == null)
            {
                return;
            }

            var shapeCollection = rectShapes.ShapeCollection;
            if (shapeCollection != null)
            {
                IRectangleShape shape;
                shapeCollection.Advance(null, out shape);
                while (shape != null)
                {
                    GDIRenderRectangle(polylinePainter, pen, brush, renderScaleInfo, shape, offset);

                    shapeCollection.Advance(shape, out shape);
                }
            }

            DestroyPenAndBrush(polylinePainter, ref pen, ref brush);
        }

        /// <summary>
        /// Draws each line of the group with one 1-pixel pen in the group's draw color; a group
        /// with a null collection still creates and destroys the pen.
        /// </summary>
        private static void GDIRenderLines(IPolylinePainter polylinePainter, RenderScaleInfo renderScaleInfo, ILineShapes lineShapes, System.Windows.Point offset)
        {
            object pen;
            polylinePainter.CreatePen(DrawingColorFromMediaColor(lineShapes.DrawColor), 1, out pen);

            var shapeCollection = lineShapes.ShapeCollection;
            if (shapeCollection != null)
            {
                ILineShape shape;
                shapeCollection.Advance(null, out shape);

                while (shape != null)
                {
                    GDIRenderLine(polylinePainter, pen, renderScaleInfo, shape, offset);

                    shapeCollection.Advance(shape, out shape);
                }
            }

            polylinePainter.DestroyPen(ref pen);
        }

        /// <summary>
        /// Draws each point marker of the group with one 1-pixel pen in the group's draw color,
        /// created and destroyed around the walk.
        /// </summary>
        private static void GDIRenderPoints(IPolylinePainter polylinePainter, RenderScaleInfo renderScaleInfo, IPointShapes pointShapes, System.Windows.Point offset)
        {
            object pen;
            polylinePainter.CreatePen(DrawingColorFromMediaColor(pointShapes.DrawColor), 1, out pen);

            var shapeCollection = pointShapes.ShapeCollection;
            if (shapeCollection != null)
            {
                IPointShape shape;
                shapeCollection.Advance(null, out shape);

                while (shape != null)
                {
                    GDIRenderPoint(polylinePainter, pen, renderScaleInfo, shape, offset);

                    shapeCollection.Advance(shape, out shape);
                }
            }

            polylinePainter.DestroyPen(ref pen);
        }

        /// <summary>
        /// Renders a polygon group with one pen and brush shared by all its polygons. Without a
        /// brush each polygon takes the outline route; otherwise it takes the filled route, which
        /// also outlines when a pen exists. The points buffer is passed by ref, so one created here
        /// is kept for the rest of the render.
        /// </summary>
        private void GDIRenderPolygons(IPolylinePainter polylinePainter, RenderScaleInfo renderScaleInfo, ref PointsBufferHelper pointsBufferHelper, IPolygonShapes polygonShapes, System.Windows.Point offset)
        {
            var shapeCollection = polygonShapes.ShapeCollection;
            if (shapeCollection != null)
            {
                // pen and brush for all polygons in the PolygonShapes
                object pen = null;
                object brush = null;
                CreatePenAndBrush(polylinePainter, polygonShapes, out pen, out brush);
                if (brush == null && pen == null)
                {
                    return;
                }

                IPolygonShape shape;
                if (brush == null)
                {
                    shapeCollection.Advance(null, out shape);

                    while (shape != null)
                    {
                        this.GDIRenderPolygonOutline(polylinePainter, pen, renderScaleInfo, ref pointsBufferHelper, shape, offset);

                        shapeCollection.Advance(shape, out shape);
                    }
                }
                else
                {
                    shapeCollection.Advance(null, out shape);
                    while (shape != null)
                    {
                        this.GDIRenderPolygonFilled(polylinePainter, pen, brush, renderScaleInfo, ref pointsBufferHelper, shape, offset);

                        shapeCollection.Advance(shape, out shape);
                    }
                }

                DestroyPenAndBrush(polylinePainter, ref pen, ref brush);
            }
        }

        /// <summary>
        /// Renders a circle group with one pen and brush shared by all circles; each circle can
        /// still be culled, skipped or boxed by its own size.
        /// </summary>
        private void GDIRenderCircles(IPolylinePainter polylinePainter, RenderScaleInfo renderScaleInfo, ICircleShapes circleShapes, System.Windows.Point offset)
        {
            object pen, brush;
            CreatePenAndBrush(polylinePainter, circleShapes, out pen, out brush);
            if (brush == null && pen == null)
            {
                return;
            }

            var shapeCollection = circleShapes.ShapeCollection;
            if (shapeCollection != null)
            {
                ICircleShape shape;
                shapeCollection.Advance(null, out shape);
                while (shape != null)
                {
                    GDIRenderCircle(polylinePainter, pen, brush, renderScaleInfo, shape, offset);

                    shapeCollection.Advance(shape, out shape);
                }
            }

            DestroyPenAndBrush(polylinePainter, ref pen, ref brush);
        }

        /// <summary>
        /// The text size is worked out once per group, and at 1 pixel or less the group is not
        /// drawn at all. Otherwise one brush and one Arial font of that pixel size serve every text
        /// in the group. Texts are not culled one by one; only the group box was checked by the
        /// caller.
        /// </summary>
        private void GDIRenderTexts(IPolylinePainter polylinePainter, RenderScaleInfo renderScaleInfo, ITextShapes textShapes, System.Windows.Point offset)
        {
            var shapeCollection = textShapes.ShapeCollection;
            if (shapeCollection != null)
            {
                float textSizePx = this.DetermineTextSize(textShapes, renderScaleInfo);
                if (textSizePx > 1.0f)
                {
                    object textBrush;
                    polylinePainter.CreateSolidBrush(DrawingColorFromMediaColor(textShapes.DrawColor), out textBrush);

                    object textFontObj;
                    polylinePainter.CreateFont("Arial", textSizePx, GraphicsUnit.Pixel, out textFontObj);

                    ITextShape textShape;
                    shapeCollection.Advance(null, out textShape);

                    while (textShape != null)
                    {
                        GDIRenderText(polylinePainter, textBrush, textFontObj, renderScaleInfo, textShape, offset);

                        shapeCollection.Advance(textShape, out textShape);
                    }

                    polylinePainter.DestroyFont(ref textFontObj);
                    polylinePainter.DestroyBrush(ref textBrush);
                }
            }
        }

        /// <summary>
        /// Outlines every ring of a polygon, each closed by DrawPolygon. The bounding-box helper
        /// runs first; true means the polygon was culled, too small, or already drawn as a box,
        /// which stays unfilled because the brush is null. Empty rings are skipped, and the buffer
        /// is grown before each ring is transformed into it, since EnsureSize does not keep old
        /// contents.
        /// </summary>
        private void GDIRenderPolygonOutline(IPolylinePainter polylinePainter, object pen, RenderScaleInfo renderScaleInfo, ref PointsBufferHelper pointsBufferHelper, IPolygonShape polyShape, System.Windows.Point offset)
        {
            if (this.GDIRenderPolygonBoundingBox(polylinePainter, pen, null, renderScaleInfo, polyShape, offset))
            {
                return;
            }

            IAccessElements<IPolygonPoints> polyPointsAccess = polyShape.PolygonPoints;
            if (polyPointsAccess == null)
            {
                return;
            }

            System.Windows.Point[] polyPoints = null;
            int pointsCnt = 0;
            if (pointsBufferHelper == null)
            {
                pointsBufferHelper = new PointsBufferHelper(this.lastTimePointsBufferSize);
            }

            IPolygonPoints polygonPointsInfo;
            polyPointsAccess.Advance(null, out polygonPointsInfo);
            while (polygonPointsInfo != null)
            {
                if (polygonPointsInfo.GetPoints(ref polyPoints, ref pointsCnt) && pointsCnt > 0 && polyPoints != null)
                {
                    pointsBufferHelper.EnsureSize(pointsCnt);
                    TransformToBitmapCoords(polyPoints, pointsBufferHelper.PointsArray, pointsCnt, renderScaleInfo, offset);

                    polylinePainter.DrawPolygon(pen, pointsBufferHelper.PointsArray, pointsCnt);
                }

                polyPointsAccess.Advance(polygonPointsInfo, out polygonPointsInfo);
            }
        }

        private void GDIRenderPolygonFilled(IPolylinePainter polylinePainter, object pen, object brush, RenderScaleInfo renderScaleInfo, ref PointsBufferHelper pointsBufferHelper, IPolygonShape polyShape, System.Windows.Point offset)
        {
            // The bounding-box shortcut is given the pen and the brush, so small filled polygons
            // are drawn as a filled box.
            if (this.GDIRenderPolygonBoundingBox(polylinePainter, pen, brush, renderScaleInfo, polyShape, offset))
            {
                return;
            }

            IAccessElements<IPolygonPoints> polyPointsAccess = polyShape.PolygonPoints;
            if (polyPointsAccess == null)
            {
                return;
            }

            if (pointsBufferHelper == null)
            {
                pointsBufferHelper = new PointsBufferHelper(this.lastTimePointsBufferSize);
            }

            // Polygons with holes put every ring into one path; polygons without holes use their
            // first ring only.
            if (polyShape.HasHoles)
            {
                GDIRenderPolygonFilledWithHoles(polylinePainter, pen, brush, renderScaleInfo, pointsBufferHelper, polyPointsAccess, offset);
            }
            else
            {
                // Only the first ring is read, so further rings of a hole-free polygon are not
                // drawn.
                System.Windows.Point[] polyPoints = null;
                int pointsCnt = 0;

                IPolygonPoints polygonPointsInfo;
                if (polyPointsAccess.Advance(null, out polygonPointsInfo))
                {
                    if (polygonPointsInfo.GetPoints(ref polyPoints, ref pointsCnt) && polyPoints != null && pointsCnt > 0)
                    {
                        pointsBufferHelper.EnsureSize(pointsCnt);
                        TransformToBitmapCoords(polyPoints, pointsBufferHelper.PointsArray, pointsCnt, renderScaleInfo, offset);

                        if (brush != null)
                        {
                            polylinePainter.FillPolygon(brush, pointsBufferHelper.PointsArray, pointsCnt);
                        }

                        if (pen != null)
                        {
                            polylinePainter.DrawPolygon(pen, pointsBufferHelper.PointsArray, pointsCnt);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shared pre-check for one polygon; true tells the caller the polygon is fully handled.
        /// With a known box, moved by the group offset, it returns true when the box misses the
        /// viewport, when its larger side in bitmap pixels is at most
        /// BoundingBoxSizePolygonDoNotRender, or after drawing the box when that size is at most
        /// BoundingBoxSizePolygonRenderBoundingBox. With defaults, 10 by 2 world units at scale 0.4
        /// gives max(4, 0.8) = 4, so a box is drawn. Without a box it returns false.
        /// </summary>
        private bool GDIRenderPolygonBoundingBox(IPolylinePainter polylinePainter, object pen, object brush, RenderScaleInfo renderScaleInfo, IPolygonShape polyShape, System.Windows.Point offset)
        {
            var boundingBox = new System.Windows.Rect();
            var bbValid = polyShape.GetBoundingBox(ref boundingBox);
            if (bbValid)
            {
                boundingBox.Offset(offset.X, offset.Y);
                if (!boundingBox.IntersectsWith(renderScaleInfo.ViewPort))
                {
                    return true;
                }

                double sizeShape = Math.Max(boundingBox.Width * renderScaleInfo.BmPixelWidthScale, boundingBox.Height * renderScaleInfo.BmPixelHeightScale);
                if (this.renderOptions.BoundingBoxSizePolygonDoNotRender >= sizeShape)
                {
                    return true;
                }

                if (this.renderOptions.BoundingBoxSizePolygonRenderBoundingBox >= sizeShape)
                {
                    GDIRenderBoundingBox(polylinePainter, pen, brush, renderScaleInfo, boundingBox);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Draws one circle as an ellipse inside its square. Left, top and diameter are rounded in
        /// world units by adding 0.5 before truncating, then mapped to pixels; e.g. center x 10.3
        /// and radius 2.2 give left (int)8.6 = 8 and width (int)4.9 = 4, which is then scaled and
        /// rounded to nearest.
        /// </summary>
        private void GDIRenderCircle(IPolylinePainter polylinePainter, object pen, object brush, RenderScaleInfo renderScaleInfo, ICircleShape shape, System.Windows.Point offset)
        {
            if (this.GDIRenderCircleBoundingBox(polylinePainter, pen, brush, renderScaleInfo, shape, offset))
            {
                return;
            }

            var left = (int)(shape.Center.X + offset.X - shape.Radius + 0.5);
            var top = (int)(shape.Center.Y + offset.Y - shape.Radius + 0.5);
            var width = (int)(shape.Radius * 2 + 0.5);
            var height = (int)(shape.Radius * 2 + 0.5);

            Point topLeftPt = TransformToBitmapCoords(
                renderScaleInfo,
                new Point(left, top));

            int wPx = TransformWidthToBitmapPixels(renderScaleInfo, width);
            int hPx = TransformHeightToBitmapPixels(renderScaleInfo, height);

            if (brush != null)
            {
                polylinePainter.FillEllipse(brush, topLeftPt.X, topLeftPt.Y, wPx, hPx);
            }

            if (pen != null)
            {
                polylinePainter.DrawEllipse(pen, topLeftPt.X, topLeftPt.Y, wPx, hPx);
            }
        }

        /// <summary>
        /// Same three outcomes as the polygon check, with the circle thresholds; true means the
        /// circle needs no further drawing.
        /// </summary>
        private bool GDIRenderCircleBoundingBox(IPolylinePainter polylinePainter, object pen, object brush, RenderScaleInfo renderScaleInfo, ICircleShape polyShape, System.Windows.Point offset)
        {
            var boundingBox = new System.Windows.Rect();
            var bbValid = polyShape.GetBoundingBox(ref boundingBox);
            // Like the other shapes, the circle box is moved by the group offset before the test.
            if (bbValid)
            {
                boundingBox.Offset(offset.X, offset.Y);
                if (!boundingBox.IntersectsWith(renderScaleInfo.ViewPort))
                {
                    return true;
                }

                double sizeShape = Math.Max(boundingBox.Width * renderScaleInfo.BmPixelWidthScale, boundingBox.Height * renderScaleInfo.BmPixelHeightScale);
                if (this.renderOptions.BoundingBoxSizeCircleDoNotRender >= sizeShape)
                {
                    return true;
                }

                if (this.renderOptions.BoundingBoxSizeCircleRenderBoundingBox >= sizeShape)
                {
                    GDIRenderBoundingBox(polylinePainter, pen, brush, renderScaleInfo, boundingBox);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Draws every shape group in collection order, so later groups paint over earlier ones. A
        /// group is skipped only when it has a bounding box that, moved by its offset, misses the
        /// viewport; types outside the switch are ignored. One points buffer, created on demand by
        /// polygons or crack regions, serves the whole pass. Afterwards its largest size is stored,
        /// queued highlights are drawn on top and cleared, and the size goes to perfInfo.
        /// </summary>
        private void GDIRenderShapes(IPolylinePainter polylinePainter, RenderScaleInfo renderScaleInfo, PerformanceInfo perfInfo, RegionRenderData renderData)
        {
            PointsBufferHelper pointsBufferHelper = null;

            var shapesCollection = renderData.Shapes.ShapesCollection;
            if (shapesCollection != null)
            {
                var perfShapesSW = (perfInfo == null) ? null : Stopwatch.StartNew();

                IShapes shapes;

                // Reused for every group; its value is read only when GetBoundingBox returns true.
                var boundingBox = new System.Windows.Rect();

                shapesCollection.Advance(null, out shapes);
                while (shapes != null)
                {
                    var offset = shapes.Offset;

                    bool inViewPort = true;
                    if (shapes.GetBoundingBox(ref boundingBox))
                    {
                        boundingBox.Offset(offset.X, offset.Y);
                        inViewPort = boundingBox.IntersectsWith(renderScaleInfo.ViewPort);
                    }

                    if (inViewPort)
                    {
                        switch (shapes.Type)
                        {
                            case ShapeType.Line:
                                GDIRenderLines(polylinePainter, renderScaleInfo, shapes as ILineShapes, offset);
                                break;
                            case ShapeType.Circle:
                                this.GDIRenderCircles(polylinePainter, renderScaleInfo, shapes as ICircleShapes, offset);
                                break;
                            case ShapeType.Rectangle:
                                GDIRenderRectangles(polylinePainter, renderScaleInfo, shapes as IRectangleShapes, offset);
                                break;
                            case ShapeType.Polygon:
                                this.GDIRenderPolygons(polylinePainter, renderScaleInfo, ref pointsBufferHelper, shapes as IPolygonShapes, offset);
                                break;
                            case ShapeType.Point:
                                GDIRenderPoints(polylinePainter, renderScaleInfo, shapes as IPointShapes, offset);
                                break;
                            case ShapeType.CrackRegion:
                                // Restart discards any earlier elapsed time, so each crack group
                                // adds only its own time to RenderTimeCracks, and that replaces
                                // the time added by the inner per-region stopwatches.
                                var cracksTimeBefore = (perfInfo == null) ? TimeSpan.Zero : perfInfo.RenderTimeCracks;
                                if (perfShapesSW != null)
                                {
                                    perfShapesSW.Restart();
                                }

                                this.GDIRenderCrackRegions(polylinePainter, renderScaleInfo, ref pointsBufferHelper, shapes as ICrackRegionShapes, renderData, offset, perfInfo);

                                if (perfShapesSW != null)
                                {
                                    perfShapesSW.Stop();
                                    perfInfo.RenderTimeCracks = cracksTimeBefore + perfShapesSW.Elapsed;
                                }

                                break;
                            case ShapeType.Text:
                                this.GDIRenderTexts(polylinePainter, renderScaleInfo, shapes as ITextShapes, offset);
                                break;
                        }
                    }

                    shapesCollection.Advance(shapes, out shapes);
                }
            }

            // Done after all groups, so the stored size reflects the largest polygon of this
            // render.
            UpdatePointsBufferSize(pointsBufferHelper);

            if (!this.IsHilitingInfoEmpty())
            {
                this.RenderHiliting(polylinePainter, renderScaleInfo);
                this.ClearHilitingInfo();
            }

            if (perfInfo != null)
            {
                perfInfo.PointsBufferSize = this.lastTimePointsBufferSize;
            }
        }

        /// <summary>
        /// Keeps LargestSizeEnsured, which counts every requested size even when no reallocation
        /// was needed; with no buffer created, the next render starts from an empty one.
        /// </summary>
        private void UpdatePointsBufferSize(PointsBufferHelper bufferHelper)
        {
            if (bufferHelper != null)
            {
                this.lastTimePointsBufferSize = bufferHelper.LargestSizeEnsured;
            }
            else
            {
                this.lastTimePointsBufferSize = 0;
            }
        }

        /// <summary>
        /// Adds every non-empty ring to one path, fills it with the brush and outlines it with the
        /// pen when each is present, then destroys the path. The buffer is grown as needed and
        /// refilled for each ring.
        /// </summary>
        private static void GDIRenderPolygonFilledWithHoles(IPolylinePainter polylinePainter, object pen, object brush, RenderScaleInfo renderScaleInfo, PointsBufferHelper pointsBufferHelper, IAccessElements<IPolygonPoints> polyPointsAccess, System.Windows.Point offset)
        {
            object path;
            polylinePainter.CreatePath(out path);

            System.Windows.Point[] polyPoints = null;
            int pointsCnt = 0;

            IPolygonPoints polygonPointsInfo;
            polyPointsAccess.Advance(null, out polygonPointsInfo);
            while (polygonPointsInfo != null)
            {
                if (polygonPointsInfo.GetPoints(ref polyPoints, ref pointsCnt) && pointsCnt > 0 && polyPoints != null)
                {
                    pointsBufferHelper.EnsureSize(pointsCnt);
                    TransformToBitmapCoords(polyPoints, pointsBufferHelper.PointsArray, pointsCnt, renderScaleInfo, offset);

                    polylinePainter.AddPolygon(path, pointsBufferHelper.PointsArray, pointsCnt);
                }

                polyPointsAccess.Advance(polygonPointsInfo, out polygonPointsInfo);
            }

            if (brush != null)
            {
                polylinePainter.FillPath(path, brush);
            }

            if (pen != null)
            {
                polylinePainter.DrawPath(path, pen);
            }

            polylinePainter.DestroyPath(ref path);
        }

        private static void GDIRenderRectangle(IPolylinePainter polylinePainter, object p, object brush, RenderScaleInfo renderScaleInfo, IRectangleShape rectShape, System.Windows.Point offset)
        {
            // The group offset is applied to the box before culling, so culling and drawing use
            // the same translated position.
            if (!CheckBoundingBox(rectShape, renderScaleInfo, offset))
            {
                return;
            }

            // The offset top-left is mapped and truncated, while width and height are scaled on
            // their own and rounded to nearest.
            var pt = new System.Windows.Point(rectShape.TopLeft.X + offset.X, rectShape.TopLeft.Y + offset.Y);
            Point topLeftPt = TransformToBitmapCoords(renderScaleInfo, pt);
            int wPx = TransformWidthToBitmapPixels(renderScaleInfo, rectShape.Width);
            int hPx = TransformHeightToBitmapPixels(renderScaleInfo, rectShape.Height);

            if (brush != null)
            {
                polylinePainter.FillRectangle(brush, topLeftPt.X, topLeftPt.Y, wPx, hPx);
            }

            if (p != null)
            {
                polylinePainter.DrawRectangle(p, topLeftPt.X, topLeftPt.Y, wPx, hPx);
            }
        }

        /// <summary>
        /// Draws one line between its offset, truncated endpoints with the group's pen, after
        /// culling by the line's own box.
        /// </summary>
        private static void GDIRenderLine(IPolylinePainter polylinePainter, object p, RenderScaleInfo renderScaleInfo, ILineShape lineShape, System.Windows.Point offset)
        {
            if (!CheckBoundingBox(lineShape, renderScaleInfo, offset))
            {
                return;
            }

            var start = new System.Windows.Point(lineShape.Start.X + offset.X, lineShape.Start.Y + offset.Y);
            var end = new System.Windows.Point(lineShape.End.X + offset.X, lineShape.End.Y + offset.Y);

            Point startPt = TransformToBitmapCoords(renderScaleInfo, start);
            Point endPt = TransformToBitmapCoords(renderScaleInfo, end);

            polylinePainter.DrawLine(startPt, endPt, p);
        }

        /// <summary>
        /// Draws a point marker of side shape.Size centered on the offset position, after culling
        /// by the marker's box; a style not in the switch draws nothing.
        /// </summary>
        private static void GDIRenderPoint(IPolylinePainter polylinePainter, object pen, RenderScaleInfo renderScaleInfo, IPointShape shape, System.Windows.Point offset)
        {
            if (!CheckBoundingBox(shape, renderScaleInfo, offset))
            {
                return;
            }

            Point pt;
            System.Windows.Point center;
            switch (shape.Style)
            {
                case PointStyle.Cross:

                    // 1: (-1, -1) -> (1, 1)
                    // 2: (-1, 1) -> (1, -1)
                    System.Windows.Point p1 = shape.Position;
                    p1.Offset(offset.X, offset.Y);
                    var p2 = p1;

                    p1.X -= shape.Size / 2.0;
                    p1.Y -= shape.Size / 2.0;
                    p2.X += shape.Size / 2.0;
                    p2.Y += shape.Size / 2.0;

                    polylinePainter.DrawLine(
                        TransformToBitmapCoords(renderScaleInfo, p1),
                        TransformToBitmapCoords(renderScaleInfo, p2), pen);

                    p1 = shape.Position;
                    p1.Offset(offset.X, offset.Y);
                    p2 = p1;

                    p1.X -= shape.Size / 2.0;
                    p1.Y += shape.Size / 2.0;
                    p2.X += shape.Size / 2.0;
                    p2.Y -= shape.Size / 2.0;

                    polylinePainter.DrawLine(
                        TransformToBitmapCoords(renderScaleInfo, p1),
                        TransformToBitmapCoords(renderScaleInfo, p2), pen);
                    break;
                // Rect and Circle both start from the top-left corner of a Size square around the
                // position; e.g. position (10,10) and size 4 give (8,8) in world units before the
                // transform.
                case PointStyle.Rect:
                    center = shape.Position;
                    center.Offset(offset.X, offset.Y);
                    center.X -= shape.Size / 2.0;
                    center.Y -= shape.Size / 2.0;

                    pt = TransformToBitmapCoords(renderScaleInfo, center);
                    polylinePainter.DrawRectangle(
                        pen,
                        pt.X,
                        pt.Y,
                        (int)(TransformWidthToBitmapPixels(renderScaleInfo, shape.Size) + 0.5),
                        (int)(TransformHeightToBitmapPixels(renderScaleInfo, shape.Size) + 0.5));

                    break;
                case PointStyle.Circle:
                    center = shape.Position;
                    center.Offset(offset.X, offset.Y);
                    center.X -= shape.Size / 2.0;
                    center.Y -= shape.Size / 2.0;
                    pt = TransformToBitmapCoords(renderScaleInfo, center);
                    polylinePainter.DrawEllipse(
                        pen,
                        pt.X,
                        pt.Y,
                        (int)(TransformWidthToBitmapPixels(renderScaleInfo, shape.Size) + 0.5),
                        (int)(TransformHeightToBitmapPixels(renderScaleInfo, shape.Size) + 0.5));

                    break;
                // Upward triangle: the apex lies half the size above the position and the base
                // corners half the size below and to each side; the fourth point repeats the apex
                // so the outline closes.
                case PointStyle.Triangle:
                    Point[] triangle = new Point[4];
                    center = shape.Position;
                    center.Offset(offset.X, offset.Y);
                    center.Y -= shape.Size / 2.0;

                    triangle[0] = TransformToBitmapCoords(renderScaleInfo, center);

                    center = shape.Position;
                    center.Offset(offset.X, offset.Y);
                    center.Y += shape.Size / 2.0;
                    center.X += shape.Size / 2.0;

                    triangle[1] = TransformToBitmapCoords(renderScaleInfo, center);

                    center = shape.Position;
                    center.Offset(offset.X, offset.Y);
                    center.Y += shape.Size / 2.0;
                    center.X -= shape.Size / 2.0;

                    triangle[2] = TransformToBitmapCoords(renderScaleInfo, center);

                    triangle[3] = triangle[0];
                    polylinePainter.DrawPolygon(pen, triangle, triangle.Length);
                    break;
            }
        }

        /// <summary>
        /// Draws a text anchored at its offset position, mapped without truncation so sub-pixel
        /// placement is kept.
        /// </summary>
        private static void GDIRenderText(IPolylinePainter polylinePainter, object brush, object font, RenderScaleInfo renderScaleInfo, ITextShape textShape, System.Windows.Point offset)
        {
            var textPosPt = new System.Windows.Point(textShape.Position.X + offset.X, textShape.Position.Y + offset.Y);
            var textPointF = TransformToBitmapCoordsPointF(renderScaleInfo, textPosPt);
            polylinePainter.DrawString(textShape.Text, font, brush, textPointF);
        }

        /// <summary>
        /// Builds a GDI+ color from red, green and blue only; Color.FromArgb with three arguments
        /// makes it fully opaque, so the media color's alpha is not carried over.
        /// </summary>
        private static Color DrawingColorFromMediaColor(System.Windows.Media.Color mediaColor)
        {
            return Color.FromArgb(mediaColor.R, mediaColor.G, mediaColor.B);
        }

        /// <summary>
        /// Transforms the first count source points, with the offset added, into destPoints, which
        /// must hold at least count elements; callers call EnsureSize first.
        /// </summary>
        private static void TransformToBitmapCoords(System.Windows.Point[] sourcePoints, Point[] destPoints, int count, RenderScaleInfo renderScaleInfo, System.Windows.Point offset)
        {
            for (int i = 0; i < count; i++)
            {
                destPoints[i] = TransformToBitmapCoords(renderScaleInfo, sourcePoints[i], offset);
            }
        }

        /// <summary>
        /// Creates a 1-pixel pen only when outlines are on and a solid brush only when fill is on;
        /// each unused out value is null, which callers test to skip that drawing step.
        /// </summary>
        private static void CreatePenAndBrush(IPolylinePainter polylinePainter, IFilledOutlineShapes shapes, out object pen, out object brush)
        {
            if (shapes.DrawOutline)
            {
                polylinePainter.CreatePen(DrawingColorFromMediaColor(shapes.DrawColor), 1.0f, out pen);
            }
            else
            {
                pen = null;
            }

            if (shapes.DrawFilled)
            {
                polylinePainter.CreateSolidBrush(DrawingColorFromMediaColor(shapes.FillColor), out brush);
            }
            else
            {
                brush = null;
            }
        }

        /// <summary>
        /// Destroys only what was created; both objects are handed to the painter by ref.
        /// </summary>
        private static void DestroyPenAndBrush(IPolylinePainter polylinePainter, ref object pen, ref object brush)
        {
            if (pen != null)
            {
                polylinePainter.DestroyPen(ref pen);
            }

            if (brush != null)
            {
                polylinePainter.DestroyBrush(ref brush);
            }
        }

        /// <summary>
        /// Works out the pixel size for a text group: the nominal point size is converted, scaled
        /// with the view if the group asks for it, and clamped to the group's minimum and maximum,
        /// which are never scaled. A NaN bound is ignored and the minimum is checked first. For
        /// example 12 pt at 96 DPI is 16 px, scaled by 0.5 to 8 px; a 10 pt minimum is 13.33 px,
        /// and that is returned.
        /// </summary>
        private float DetermineTextSize(ITextShapes textShapes, RenderScaleInfo scaleInfo)
        {
            float actTextSize = this.TextPointsToPixels(textShapes.ScaleTextSize, textShapes.Points, scaleInfo);

            float maximumSizePts = 0;
            float minimumSizePts = 0;

            if (textShapes.GetMinMaxPoints(ref minimumSizePts, ref maximumSizePts))
            {
                if (!float.IsNaN(minimumSizePts))
                {
                    float minimumSizePx = this.TextPointsToPixels(false, minimumSizePts, scaleInfo);
                    if (actTextSize < minimumSizePx)
                    {
                        return minimumSizePx;
                    }
                }

                if (!float.IsNaN(maximumSizePts))
                {
                    float maximumSizePx = this.TextPointsToPixels(false, maximumSizePts, scaleInfo);
                    if (actTextSize > maximumSizePx)
                    {
                        return maximumSizePx;
                    }
                }
            }

            return actTextSize;
        }

        /// <summary>
        /// A point is 1/72 inch, so pixels = points / 72 * DpiY; the optional factor is the
        /// vertical bitmap scale.
        /// </summary>
        private float TextPointsToPixels(bool scaleTextSize, float points, RenderScaleInfo renderScaleInfo)
        {
            double textSize = points * (1.0 / 72.0) * this.DpiY;
            if (scaleTextSize)
            {
                textSize *= renderScaleInfo.BmPixelHeightScale;
            }

            return (float)textSize;
        }

        /// <summary>
        /// Runs once before the class is first used, so the converter is set before any render or
        /// hit test.
        /// </summary>
        static RegionVisualWBM()
        {
            InitCracksToPolygon();
        }

        /// <summary>
        /// A 1 by 1 transparent bitmap created with each instance.
        /// </summary>
        private SinglePixelBitmap singlePixelHelper = new SinglePixelBitmap();

        /// <summary>
        /// Holds the target WriteableBitmap between renders, so it is recreated only when the size
        /// changes.
        /// </summary>
        private WBM wbm = new WBM();

        /// <summary>
        /// The DPI values go to the base class; the render thresholds start at their defaults.
        /// </summary>
        public RegionVisualWBM(double dpiX, double dpiY)
            : base(dpiX, dpiY)
        {
            this.renderOptions.SetDefault();
        }

        /// <summary>
        /// Makes sure the bitmap has the requested size, draws into it and returns it as the image
        /// source. A reused bitmap is cleared before drawing and a new one is not;
        /// sourceNewlyCreated tells the caller when the returned object changed. Timing is
        /// collected only when info has a dictionary, and the values are stored as millisecond
        /// strings, except the buffer size, which is stored as a number.
        /// </summary>
        protected override void InternalRender(RegionRenderData renderData, RenderingPerformanceInfo info, out System.Windows.Media.ImageSource bitmapSource, out bool sourceNewlyCreated)
        {
            wbm.EnsureBitmap((int)renderData.BitmapWidth, (int)renderData.BitmapHeight, this.DpiX, this.DpiY, out sourceNewlyCreated);

            if (IsValid(info))
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.AppendFormat("{0}x{1}", renderData.BitmapWidth, renderData.BitmapHeight);
                info.InfoDictionary[(int)RenderingPerformanceInfo.RenderingPerformanceInfoKind.Resolution] = sb.ToString();

                PerformanceInfo perfInfo = new PerformanceInfo();
                this.RenderAll(wbm.Bitmap, renderData, perfInfo, !sourceNewlyCreated);

                info.InfoDictionary[(int)RenderingPerformanceInfo.RenderingPerformanceInfoKind.RenderingPerformance] = perfInfo.TotalRenderTime.TotalMilliseconds + "ms";
                info.InfoDictionary[(int)RenderingPerformanceInfo.RenderingPerformanceInfoKind.RenderingPerformanceCracks] = perfInfo.RenderTimeCracks.TotalMilliseconds + "ms";
                info.InfoDictionary[(int)RenderingPerformanceInfo.RenderingPerformanceInfoKind.Cracks2PolygonTime] = perfInfo.Cracks2PolygonTime.TotalMilliseconds + "ms";
                info.InfoDictionary[(int)RenderingPerformanceInfo.RenderingPerformanceInfoKind.PointsBufferSize] = perfInfo.PointsBufferSize;
                info.InfoDictionary[(int)RenderingPerformanceInfo.RenderingPerformanceInfoKind.CracksRenderTime] = perfInfo.CracksRenderTime.TotalMilliseconds + "ms";
            }
            else
            {
                this.RenderAll(wbm.Bitmap, renderData, null, !sourceNewlyCreated);
            }

            bitmapSource = wbm.Bitmap;
        }

        private static bool IsValid(RenderingPerformanceInfo info)
        {
            if (info == null || info.InfoDictionary == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Maps a world point to bitmap pixels: subtract the viewport's top-left, multiply by the
        /// scale and truncate toward zero. With viewport left 100 and scale 2, x 105.7 gives 11.4
        /// and so 11.
        /// </summary>
        private static Point TransformToBitmapCoords(RenderScaleInfo renderScaleInfo, System.Windows.Point p)
        {
            return new Point(
                (int)(renderScaleInfo.BmPixelWidthScale * (p.X - renderScaleInfo.ViewPort.Left)),
                (int)(renderScaleInfo.BmPixelHeightScale * (p.Y - renderScaleInfo.ViewPort.Top)));
        }

        /// <summary>
        /// Same mapping with the group offset added before the viewport is subtracted.
        /// </summary>
        private static Point TransformToBitmapCoords(RenderScaleInfo renderScaleInfo, System.Windows.Point p, System.Windows.Point offset)
        {
            return new Point(
                (int)(renderScaleInfo.BmPixelWidthScale * (p.X + offset.X - renderScaleInfo.ViewPort.Left)),
                (int)(renderScaleInfo.BmPixelHeightScale * (p.Y + offset.Y - renderScaleInfo.ViewPort.Top)));
        }

        /// <summary>
        /// Same mapping for an integer point; the scaled result is truncated again.
        /// </summary>
        private static Point TransformToBitmapCoords(RenderScaleInfo renderScaleInfo, Point p)
        {
            return new Point(
                (int)(renderScaleInfo.BmPixelWidthScale * (p.X - renderScaleInfo.ViewPort.Left)),
                (int)(renderScaleInfo.BmPixelHeightScale * (p.Y - renderScaleInfo.ViewPort.Top)));
        }

        /// <summary>
        /// Scales an integer length and rounds to nearest with Convert.ToInt32, which sends halves
        /// to the even neighbour: width 5 at scale 0.5 gives 2.5 and so 2.
        /// </summary>
        private static int TransformWidthToBitmapPixels(RenderScaleInfo renderScaleInfo, int w)
        {
            return Convert.ToInt32(renderScaleInfo.BmPixelWidthScale * w);
        }

        /// <summary>
        /// The double overloads scale without rounding; callers round where they need whole pixels.
        /// </summary>
        private static double TransformWidthToBitmapPixels(RenderScaleInfo renderScaleInfo, double w)
        {
            return renderScaleInfo.BmPixelWidthScale * w;
        }

        private static int TransformHeightToBitmapPixels(RenderScaleInfo renderScaleInfo, int h)
        {
            return Convert.ToInt32(renderScaleInfo.BmPixelHeightScale * h);
        }

        private static double TransformHeightToBitmapPixels(RenderScaleInfo renderScaleInfo, double h)
        {
            return renderScaleInfo.BmPixelHeightScale * h;
        }

        /// <summary>
        /// Same mapping kept as floats, used for text placement.
        /// </summary>
        private static PointF TransformToBitmapCoordsPointF(RenderScaleInfo renderScaleInfo, System.Windows.Point p)
        {
            return new PointF(
                (float)(renderScaleInfo.BmPixelWidthScale * (p.X - renderScaleInfo.ViewPort.Left)),
                (float)(renderScaleInfo.BmPixelHeightScale * (p.Y - renderScaleInfo.ViewPort.Top)));
        }

        /// <summary>
        /// Draws a whole frame into the bitmap's back buffer. The bitmap stays locked while the
        /// painter writes; the painter is flushed and disposed before the full area is marked dirty
        /// and the lock released, so WPF picks up the finished pixels. The scale is bitmap pixels
        /// per world unit: 800 px over a viewport 400 wide gives 2.0. Without shapes the frame is
        /// only cleared, and the total time includes locking and unlocking.
        /// </summary>
        private void RenderAll(System.Windows.Media.Imaging.WriteableBitmap wbm, RegionRenderData renderData, PerformanceInfo perfInfo, bool needToClear)
        {
            var perfSW = (perfInfo == null) ? null : Stopwatch.StartNew();

            wbm.Lock();

            using (var polylinePainter = PolylinePainterFactory.CreatePainter(
                PolylinePainterFactory.PainterType.FASTGDIPlus,
                wbm.PixelWidth,
                wbm.PixelHeight,
                wbm.BackBufferStride,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb,
                wbm.BackBuffer))
            {

                if (needToClear)
                {
                    polylinePainter.Clear(System.Drawing.Color.Transparent);
                }

                RenderScaleInfo renderScaleInfo = new RenderScaleInfo();
                renderScaleInfo.WidthBitmap = (uint)wbm.PixelWidth;
                renderScaleInfo.HeightBitmap = (uint)wbm.PixelHeight;
                renderScaleInfo.ViewPort = renderData.ViewPort;
                // The viewport needs a non-zero width and height; a zero size makes the scale
                // infinite.
                renderScaleInfo.BmPixelWidthScale = wbm.PixelWidth / renderData.ViewPort.Width;
                renderScaleInfo.BmPixelHeightScale = wbm.PixelHeight / renderData.ViewPort.Height;

                if (renderData.Shapes != null)
                {
                    GDIRenderShapes(polylinePainter, renderScaleInfo, perfInfo, renderData);
                }

                polylinePainter.Flush();
            }

            wbm.AddDirtyRect(new System.Windows.Int32Rect(0, 0, wbm.PixelWidth, wbm.PixelHeight));

            wbm.Unlock();

            if (perfSW != null)
            {
                perfSW.Stop();
                perfInfo.TotalRenderTime = perfSW.Elapsed;
            }
        }

        /// <summary>
        /// Turns one crack contour into bitmap-space points in bufferHelper, growing it as needed,
        /// and reports how many are valid, with 0 meaning nothing to draw; the point parameter is
        /// the group offset.
        /// </summary>
        private interface ICracksToPolygon
        {
            void GeneratePolygon(ICrackRegion crackRegion, RenderScaleInfo renderScaleInfo, PointsBufferHelper bufferHelper, System.Windows.Point point, out int pointsCnt);
        }

        /// <summary>
        /// Reusable array of bitmap points. The array can be longer than the current polygon, so
        /// callers always pass along the count they were given; LargestSizeEnsured remembers the
        /// biggest request for presizing later buffers.
        /// </summary>
        private class PointsBufferHelper
        {
            private Point[] points;

            private int largestSizeEnsured;

            public PointsBufferHelper()
            {
            }

            public PointsBufferHelper(int pointsCount)
            {
                this.points = new Point[pointsCount];
            }

            public Point[] PointsArray
            {
                get
                {
                    return this.points;
                }
            }

            public int PointsCount
            {
                get
                {
                    if (this.points == null)
                    {
                        return 0;
                    }

                    return this.points.Length;
                }
            }

            public int LargestSizeEnsured
            {
                get
                {
                    return this.largestSizeEnsured;
                }
            }

            /// <summary>
            /// Records the request, then reallocates only when the array is too short. Growth drops
            /// the old contents, so EnsureSize must come before filling. Example: with length 100,
            /// a request for 120 gives a new empty array of 120, while a request for 50 keeps the
            /// 100.
            /// </summary>
            public void EnsureSize(int pointsCount)
            {
                this.largestSizeEnsured = Math.Max(this.largestSizeEnsured, pointsCount);

                int actSize = this.PointsCount;
                if (actSize >= pointsCount)
                {
                    return;
                }

                this.points = null;
                this.points = new Point[pointsCount];
            }
        }

        private class CracksToPolygonNative : ICracksToPolygon
        {
            private Zenlelio.Micro.Interfaces.ICracks2Polygon cracks2PolygonNative;

            private CracksToPolygonNative()
            {
            }

            private CracksToPolygonNative(Zenlelio.Micro.Interfaces.ICracks2Polygon cracks2PolygonNative)
            {
                this.cracks2PolygonNative = cracks2PolygonNative;
            }

            /// <summary>
            /// Returns null when no class factory service is registered or it creates no converter,
            /// which makes InitCracksToPolygon fall back to the managed converter.
            /// </summary>
            public static ICracksToPolygon CreateCracksToPolygonNative()
            {
                Zenlelio.Micro.Interfaces.IClassFactoryService classFactoryService =
                    ApplicationServiceProvider.Instance.TryGetService<Zenlelio.Micro.Interfaces.IClassFactoryService>();
                if (classFactoryService != null)
                {
                    Zenlelio.Micro.Interfaces.ICracks2Polygon cracks2Poly = classFactoryService.CreateCracks2Polygon();
                    if (cracks2Poly != null)
                    {
                        return new CracksToPolygonNative(cracks2Poly);
                    }
                }
                
                return null;
            }

            /// <summary>
            /// Converts through the native converter. The contour's start is moved by the offset,
            /// and the scales and viewport top-left are handed over so the native side produces
            /// bitmap points. The first call uses the current buffer and its length; on failure the
            /// buffer is grown to the count reported in pointsCountNeeded and the call is made once
            /// more. A contour without cracks, or a second failure, gives 0 points.
            /// </summary>
            public void GeneratePolygon(ICrackRegion crackRegion, RenderScaleInfo renderScaleInfo, PointsBufferHelper bufferHelper, System.Windows.Point offset, out int pointsCnt)
            {
                ushort[] packedCracks = null;
                int cracksCount = 0;

                int pointsCountNeeded = 0;

                bool success = crackRegion.GetCracks(
                    ref packedCracks, ref cracksCount);

                if (!success || packedCracks == null || cracksCount == 0)
                {
                    pointsCnt = 0;
                    return;
                }

                System.Windows.Point startPos = crackRegion.StartPosition;
                startPos.Offset(offset.X, offset.Y);

                success = this.cracks2PolygonNative.CrackToPolygon(
                    packedCracks,
                    cracksCount,
                    startPos,
                    renderScaleInfo.BmPixelWidthScale,
                    renderScaleInfo.BmPixelHeightScale,
                    renderScaleInfo.ViewPort.TopLeft.X,
                    renderScaleInfo.ViewPort.TopLeft.Y,
                    bufferHelper.PointsArray,
                    bufferHelper.PointsCount,
                    ref pointsCountNeeded);

                if (!success)
                {
                    bufferHelper.EnsureSize(pointsCountNeeded);
                    success = this.cracks2PolygonNative.CrackToPolygon(
                        packedCracks,
                        cracksCount,
                        startPos,
                        renderScaleInfo.BmPixelWidthScale,
                        renderScaleInfo.BmPixelHeightScale,
                        renderScaleInfo.ViewPort.TopLeft.X,
                        renderScaleInfo.ViewPort.TopLeft.Y,
                        bufferHelper.PointsArray,
                        bufferHelper.PointsCount,
                        ref pointsCountNeeded);
                }

                if (!success)
                {
                    pointsCnt = 0;
                    return;
                }

                // The buffer is already large enough here; this records the count in
                // LargestSizeEnsured so the next render is presized.
                bufferHelper.EnsureSize(pointsCountNeeded);

                pointsCnt = pointsCountNeeded;
            }
        }


        private class CracksToPolygonStandard : ICracksToPolygon
        {
            /// <summary>
            /// Gathers the start position, moved by the offset, and the packed cracks into a
            /// ContourInfo, then converts them with the managed walk.
            /// </summary>
            public void GeneratePolygon(ICrackRegion crackRegion, RenderScaleInfo renderScaleInfo, PointsBufferHelper bufferHelper, System.Windows.Point offset, out int pointsCnt)
            {
                ContourInfo contourInfo = default(ContourInfo);
                contourInfo.Start = crackRegion.StartPosition;
                contourInfo.Start.Offset(offset.X, offset.Y);

                crackRegion.GetCracks(ref contourInfo.PackedCracks, ref contourInfo.CracksCount);

                CracksToPolygon(contourInfo, renderScaleInfo, bufferHelper, out pointsCnt);
            }

            /// <summary>
            /// Chooses detail by the larger axis scale. At 0.8 or above every direction change
            /// becomes a point; below 0.2 cracks are walked four at a time through the lookup
            /// table; in between every crack is walked, but a point landing on the same pixel as
            /// the last kept one is dropped. Scale 0.5, for example, takes the middle route.
            /// </summary>
            private static void CracksToPolygon(ContourInfo contourInfo, RenderScaleInfo renderScaleInfo, PointsBufferHelper bufferHelper, out int pointsCnt)
            {
                double scale = Math.Max(renderScaleInfo.BmPixelWidthScale, renderScaleInfo.BmPixelHeightScale);
                if (scale >= 0.8)
                {
                    CracksToPolygonFullRes(contourInfo, renderScaleInfo, bufferHelper, out pointsCnt);
                    return;
                }

                if (scale < 0.2)
                {
                    CracksToPolygonSkip4(contourInfo, renderScaleInfo, bufferHelper, out pointsCnt);
                    return;
                }

                CracksToPolygonSkip(contourInfo, renderScaleInfo, bufferHelper, out pointsCnt);
            }

            /// <summary>
            /// Walks the crack chain from the start, one unit step per crack, emitting the current
            /// position whenever the direction changes and the end position last, so a straight run
            /// gives a single point. Example: E, E, S from (0,0) emits (0,0), then (2,0) before the
            /// S, then the end (2,1). There is at most one point per crack plus the end, hence the
            /// CracksCount + 1 size.
            /// </summary>
            private static void CracksToPolygonFullRes(ContourInfo contourInfo, RenderScaleInfo renderScaleInfo, PointsBufferHelper bufferHelper, out int pointsCount)
            {
                bufferHelper.EnsureSize(contourInfo.CracksCount + 1);
                
                Point[] points = bufferHelper.PointsArray;
                var act = new Point((int)contourInfo.Start.X, (int)contourInfo.Start.Y);

                // Dummy differs from every real code, so the first crack always emits the start
                // point.
                var lastCrack = CrackCode.Dummy;

                int count = 0;
                for (int i = 0; i < contourInfo.CracksCount; ++i)
                {
                    CrackCode pos = GetCrackNoFromPackedCrack(i, contourInfo.PackedCracks);

                    if (pos != lastCrack)
                    {
                        points[count++] = TransformToBitmapCoords(renderScaleInfo, act);
                    }

                    // evaluate code from crack:
                    switch (pos)
                    {
                        case CrackCode.E:
                            ++act.X;
                            break;
                        case CrackCode.N:
                            --act.Y;
                            break;
                        case CrackCode.S:
                            ++act.Y;
                            break;
                        case CrackCode.W:
                            --act.X;
                            break;
                    }

                    lastCrack = pos;
                }

                points[count++] = TransformToBitmapCoords(renderScaleInfo, act);
                pointsCount = count;
            }

            /// <summary>
            /// Net x and y steps of four cracks; each component lies in -4..4, which fits an sbyte.
            /// </summary>
            private struct CrackMovement
            {
                public sbyte X;

                public sbyte Y;
            }

            /// <summary>
            /// Maps every byte value to the summed movement of the four crack codes decoded from
            /// it, so Skip4 can advance four cracks with one lookup.
            /// </summary>
            private sealed class CracksLookupTable
            {
                private CrackMovement[] lookupTable;

                public CracksLookupTable()
                {
                    this.lookupTable = new CrackMovement[256];
                    var tmp = new ushort[1];

                    for (ushort i = 0; i < 256; i++)
                    {
                        tmp[0] = i;
                        CrackMovement crackMovement;
                        crackMovement = new CrackMovement();

                        for (int j = 0; j < 4; ++j)
                        {
                            switch (GetCrackNoFromPackedCrack(j, tmp))
                            {
                                case CrackCode.E:
                                    ++crackMovement.X;
                                    break;
                                case CrackCode.N:
                                    --crackMovement.Y;
                                    break;
                                case CrackCode.S:
                                    ++crackMovement.Y;
                                    break;
                                case CrackCode.W:
                                    --crackMovement.X;
                                    break;
                            }
                        }

                        this.lookupTable[i] = crackMovement;
                    }
                }

                public CrackMovement GetMovementForCrackByte(byte b)
                {
                    return this.lookupTable[b];
                }
            }

            /// <summary>
            /// Built once for the class when first used and only read afterwards.
            /// </summary>
            private static CracksLookupTable lookupTable = new CracksLookupTable();

            /// <summary>
            /// Advances four cracks per step through the lookup table and keeps a point only when
            /// it lands on a different pixel from the last kept one; the start is point 0 and is
            /// repeated at the end to close the ring. Only whole groups of four are walked. The
            /// buffer needs the start, at most one point per group and the closing point: 10 cracks
            /// give 2 groups and at most 4 points, matching 10 / 4 + 2 = 4.
            /// </summary>
            private static void CracksToPolygonSkip4(ContourInfo contourInfo, RenderScaleInfo renderScaleInfo, PointsBufferHelper bufferHelper, out int pointsCount)
            {
                bufferHelper.EnsureSize(contourInfo.CracksCount / 4 + 2);
                
                Point[] points = bufferHelper.PointsArray;
                var act = new Point((int)contourInfo.Start.X, (int)contourInfo.Start.Y);

                // Starts at a value no real pixel point takes, so the first step is compared
                // against nothing real.
                Point lastPt = new Point(int.MinValue, int.MinValue);

                points[0] = TransformToBitmapCoords(renderScaleInfo, act);

                int count = 1;
                for (int i = 0; i < (contourInfo.CracksCount / 4); ++i)
                {
                    byte packedCracs = GetCrackByteFromPackedCrack(i, contourInfo.PackedCracks);
                    var movement = lookupTable.GetMovementForCrackByte(packedCracs);

                    act.X += movement.X;
                    act.Y += movement.Y;
                    var tp = TransformToBitmapCoords(renderScaleInfo, act);
                    if (tp != lastPt)
                    {
                        points[count++] = lastPt = tp;
                    }
                }

                points[count++] = points[0];

                pointsCount = count;
            }

            /// <summary>
            /// Like the full-resolution walk, but a corner is kept only when its pixel differs from
            /// the last kept one, which thins long contours at small scales. The final position is
            /// appended unconditionally, even if it repeats the last pixel.
            /// </summary>
            private static void CracksToPolygonSkip(ContourInfo contourInfo, RenderScaleInfo renderScaleInfo, PointsBufferHelper bufferHelper, out int pointsCount)
            {
                bufferHelper.EnsureSize(contourInfo.CracksCount + 1);
                
                Point[] points = bufferHelper.PointsArray;
                var act = new Point((int)contourInfo.Start.X, (int)contourInfo.Start.Y);

                var lastCrack = CrackCode.Dummy;
                var lastPt = new Point(int.MinValue, int.MinValue);

                int count = 0;
                for (int i = 0; i < contourInfo.CracksCount; ++i)
                {
                    CrackCode pos = GetCrackNoFromPackedCrack(i, contourInfo.PackedCracks);

                    if (pos != lastCrack)
                    {
                        var tp = TransformToBitmapCoords(renderScaleInfo, act);
                        if (tp != lastPt)
                        {
                            points[count++] = lastPt = tp;
                        }
                    }

                    // evaluate code from crack:
                    switch (pos)
                    {
                        case CrackCode.E:
                            ++act.X;
                            break;
                        case CrackCode.N:
                            --act.Y;
                            break;
                        case CrackCode.S:
                            ++act.Y;
                            break;
                        case CrackCode.W:
                            --act.X;
                            break;
                    }

                    lastCrack = pos;
                }

                points[count++] = TransformToBitmapCoords(renderScaleInfo, act);
                pointsCount = count;
            }
        }

        /// <summary>
        /// Keeps a 1 by 1 premultiplied ARGB bitmap whose single pixel is set to fully transparent.
        /// </summary>
        private sealed class SinglePixelBitmap
        {
            private System.Drawing.Bitmap pixelBitmap;

            private System.Drawing.Color color;

            public SinglePixelBitmap()
            {
                this.pixelBitmap = new System.Drawing.Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                this.color = System.Drawing.Color.FromArgb(0, 0, 0, 0);
                this.pixelBitmap.SetPixel(0, 0, this.color);
            }
        }

        private sealed class WBM
        {
            private System.Windows.Media.Imaging.WriteableBitmap wb;

            public System.Windows.Media.Imaging.WriteableBitmap Bitmap
            {
                get
                {
                    return wb;
                }
            }

            /// <summary>
            /// Creates a new Pbgra32 bitmap when none exists or the size changed, and reports this
            /// through newlyCreated; a same-size request keeps the old bitmap and its pixels, and a
            /// change of DPI alone does not recreate it.
            /// </summary>
            public void EnsureBitmap(int width, int height, double dpiX, double dpiY, out bool newlyCreated)
            {
                if (wb == null || wb.PixelWidth != width || wb.PixelHeight != height)
                {
                    wb = new System.Windows.Media.Imaging.WriteableBitmap(width, height, dpiX, dpiY, System.Windows.Media.PixelFormats.Pbgra32, null);
                    newlyCreated = true;
                }
                else
                {
                    newlyCreated = false;
                }
            }
        }

        /// <summary>
        /// Thresholds compared against a shape's larger bounding-box side in bitmap pixels; a
        /// threshold greater than or equal to that size applies. The DoNotRender test runs first,
        /// so a box threshold at or below the skip threshold never takes effect.
        /// </summary>
        public struct RenderOptions
        {
            public double BoundingBoxSizeCrackRegionDoNotRender;

            public double BoundingBoxSizeCrackRegionRenderBoundingBox;

            public double BoundingBoxSizePolygonDoNotRender;

            public double BoundingBoxSizePolygonRenderBoundingBox;

            public double BoundingBoxSizeCircleDoNotRender;

            public double BoundingBoxSizeCircleRenderBoundingBox;

            /// <summary>
            /// For each kind, shapes of up to 2 pixels are skipped and shapes of up to 5 pixels are
            /// drawn as boxes.
            /// </summary>
            public void SetDefault()
            {
                this.BoundingBoxSizeCrackRegionDoNotRender = 2.0;
                this.BoundingBoxSizeCrackRegionRenderBoundingBox = 5.0;

                this.BoundingBoxSizePolygonDoNotRender = 2.0;
                this.BoundingBoxSizePolygonRenderBoundingBox = 5.0;

                this.BoundingBoxSizeCircleDoNotRender = 2.0;
                this.BoundingBoxSizeCircleRenderBoundingBox = 5.0;
            }
        }

        /// <summary>
        /// Timing and size figures for one render, copied into the caller's info dictionary by
        /// InternalRender.
        /// </summary>
        private sealed class PerformanceInfo
        {
            public TimeSpan TotalRenderTime { get; set; }

            /// <summary>
            /// Crack-region drawing time; GDIRenderShapes sets it from whole-group timing.
            /// </summary>
            public TimeSpan RenderTimeCracks { get; set; }

            public TimeSpan Cracks2PolygonTime { get; set; }

            public int PointsBufferSize { get; set; }

            /// <summary>
            /// Draw time of hole-free filled crack regions, kept apart from RenderTimeCracks.
            /// </summary>
            public TimeSpan CracksRenderTime { get; set; }
        }

        /// <summary>
        /// Mapping from world coordinates to bitmap pixels for one render: the viewport's top-left
        /// maps to pixel (0,0), and each scale is bitmap pixels per world unit.
        /// </summary>
        private struct RenderScaleInfo
        {
            public uint WidthBitmap;

            public uint HeightBitmap;

            public System.Windows.Rect ViewPort;

            public double BmPixelWidthScale;

            public double BmPixelHeightScale;
        }

        /// <summary>
        /// Settings passed down through the crack-region drawing methods. It is copied by value,
        /// while the painter, the buffer and the perf object inside it are shared by reference.
        /// </summary>
        private struct RenderCracksInfo
        {
            public IPolylinePainter PolylinePainter;

            public ICrackRegionShapes CrackShapes;

            public ICrackRegionShape CrackRegionShape;

            public RenderScaleInfo RenderScaleInfo;

            public PerformanceInfo PerfInfo;

            public PointsBufferHelper PointsBuffer;

            public System.Windows.Point Offset;
        }

        /// <summary>
        /// One queued highlight: its style and its world box, already moved by the group offset.
        /// </summary>
        private struct HiliteItemInfo
        {
            public HiliteInformation2 HiliteInformation2;
            public System.Windows.Rect BoundingBox;
        }

        /// <summary>
        /// Outcome of testing one group: stop searching, keep searching after a hit, or no hit
        /// found.
        /// </summary>
        private enum HitTestResult
        {
            HitFound_Done,
            HitFound_Continue,
            NoHit,
        }
    }
}
