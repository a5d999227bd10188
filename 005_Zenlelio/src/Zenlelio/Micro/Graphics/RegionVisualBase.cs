/*
 * Draws region shapes as one bitmap inside a DrawingVisual. All inputs (bitmap size, visual rect,
 * viewport, shapes and highlights) live in regionRenderData, and the public setters only forward
 * to it. Drawing goes through RenderRegions, which calls RenderBitmap. RenderBitmap throws if the
 * data is invalid, calls the abstract InternalRender only when something changed, stores the
 * produced bitmap and marks the data unmodified. The cached bitmap is then drawn stretched into
 * VisualRect. Derived classes supply the actual rasterising and hit testing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Globalization;

namespace Zenlelio.Micro.Graphics
{
    abstract class RegionVisualBase : DrawingVisual
    {
        RegionRenderData regionRenderData;
        double dpiX;
        double dpiY;
        ImageSource bitmap;

        /// <summary>
        /// Timing and size values gathered during one render, keyed by the int constants below.
        /// They are filled through the info argument of InternalRender and printed by the trace
        /// overlay in RenderRegions.
        /// </summary>
        public class RenderingPerformanceInfo
        {
            public RenderingPerformanceInfo()
            {
                InfoDictionary = new Dictionary<int, object>();
            }

            /// <summary>
            /// Values are stored as objects. PointsBufferSize is cast to int when printed, so it
            /// has to be stored as an int.
            /// </summary>
            public Dictionary<int, object> InfoDictionary { get; set; }

            public const int TotalTime = 1;
            public const int CrackRegionsTime = 2;
            public const int BitmapSize = 3;
            public const int Cracks2PolygonTime = 4;
            public const int PointsBufferSize = 5;
            public const int CracksRenderTime = 6;

            /// <summary>
            /// The same keys under the names the bitmap renderer uses.
            /// </summary>
            public enum RenderingPerformanceInfoKind
            {
                /// <summary>
                /// Each member has the value of the matching constant, so casting a member to int
                /// gives a valid dictionary key.
                /// </summary>
                RenderingPerformance = TotalTime,
                RenderingPerformanceCracks = CrackRegionsTime,
                Resolution = BitmapSize,
                Cracks2PolygonTime = RenderingPerformanceInfo.Cracks2PolygonTime,
                PointsBufferSize = RenderingPerformanceInfo.PointsBufferSize,
                CracksRenderTime = RenderingPerformanceInfo.CracksRenderTime
            }
        }

        /// <summary>
        /// The DPI values are only stored here; DpiX and DpiY can replace them later.
        /// </summary>
        protected RegionVisualBase(double dpiX, double dpiY) : base()
        {
            this.dpiX = dpiX;
            this.dpiY = dpiY;            
        }

        public double DpiY
        {
            get { return dpiY; }
            set { dpiY = value; }
        }

        public double DpiX
        {
            get { return dpiX; }
            set { dpiX = value; }
        }

        /// <summary>
        /// The setters and getters from here on only read or write regionRenderData. Whether a
        /// change leads to a new bitmap is decided by its IsChanged check in RenderBitmap.
        /// </summary>
        public void SetBitmapSize(uint width, uint height)
        {
            regionRenderData.SetBitmapSize(width, height);
        }

        public void GetBitmapSize(out uint width, out uint height)
        {
            width = regionRenderData.BitmapWidth;
            height = regionRenderData.BitmapHeight;
        }

        public void SetVisualRect(Rect rect)
        {
            regionRenderData.VisualRect = rect;
        }

        public void GetVisualRect(out Rect rect)
        {
            rect = regionRenderData.VisualRect;
        }

        public void SetViewport(Rect rect)
        {
            regionRenderData.ViewPort = rect;
        }

        public void GetViewPort(out Rect rect)
        {
            rect = regionRenderData.ViewPort;
        }

        public void SetShapesCollection(IShapesData shapes)
        {
            regionRenderData.Shapes = shapes;
        }

        public void GetShapesCollection(out IShapesData shapes)
        {
            shapes = regionRenderData.Shapes;
        }

        public void AddHilite(ShapeIdentifier hiliteShapeId, HiLiteMode hiliteMode, Object arguments)
        {
            // Mode and arguments are packed into one record keyed by the shape id.
            regionRenderData.AddHiliteInformation(hiliteShapeId, new HiliteInformation2(hiliteMode, arguments));
        }

        public Tuple<HiLiteMode, Object> GetHilite(ShapeIdentifier hiliteShapeId)
        {
            // Returns null when the shape has no highlight, otherwise the stored mode and
            // arguments as a tuple.
            HiliteInformation2 info = regionRenderData.GetSingleHiliteInformation(hiliteShapeId);
            if (info == null)
                return null;

            return Tuple.Create(info.HiliteMode, info.Arguments);
        }

        public bool RemoveHilite(ShapeIdentifier hiliteShapeId)
        {
            return regionRenderData.RemoveSingleHiliteInformation(hiliteShapeId);
        }

        public void ClearHilite()
        {
            regionRenderData.ClearSimpleHilites ();
        }

        public void Render()
        {            
            Render(null);
        }

        public void Render(RenderingPerformanceInfo info)
        {
            // RenderOpen replaces the visual's previous content, and Close commits the new
            // drawing. The cached bitmap is redrawn even when no input changed.
            DrawingContext dc = RenderOpen();

            RenderRegions(dc, info);

            dc.Close();
        }

        public void RenderRegions(DrawingContext drawingContext)
        {
            // Perf. data collection for debuging purpose only
            RenderingPerformanceInfo info = null;

            // A performance record is created only when the trace flag is on, so InternalRender
            // receives null otherwise.
            bool dbgPerf = Zenlelio.Micro.Diagnostics.TraceSettings.GraphicElementRendering;
            if (dbgPerf)
            {
                info = new RenderingPerformanceInfo();
            }

            RenderRegions(drawingContext, info);

            // More perf. data collection for debuging purpose only
            if (dbgPerf)
            {
                StringBuilder sb = new StringBuilder();
                // The scale is bitmap pixels per viewport unit, so dividing by it keeps the offset
                // and font at 10 screen pixels. For example, a width of 1000 over a viewport of
                // 500 gives scale 2 and 5-unit text.
                double scale = regionRenderData.BitmapWidth / regionRenderData.ViewPort.Width;
                
                // Draw perf data on screen
                Point pos = regionRenderData.ViewPort.Location;
                pos.Offset(10 / scale, 10 / scale);
                object objValue;                
                // A line is appended only for each key the renderer actually recorded.
                if (info.InfoDictionary.TryGetValue(RenderingPerformanceInfo.BitmapSize, out objValue))
                {
                    sb.AppendFormat("bitmap size: {0}\r\n", objValue);
                }
                if (info.InfoDictionary.TryGetValue(RenderingPerformanceInfo.TotalTime, out objValue))
                {
                    sb.AppendFormat("Total time: {0}\r\n", objValue);
                }
                if (info.InfoDictionary.TryGetValue(RenderingPerformanceInfo.CrackRegionsTime, out objValue))
                {
                    sb.AppendFormat("Time for CrackRegions: {0}\r\n", objValue);
                }
                if (info.InfoDictionary.TryGetValue(RenderingPerformanceInfo.Cracks2PolygonTime, out objValue))
                {
                    sb.AppendFormat("Time for Cracks2Polygon: {0}\r\n", objValue);
                }
                if (info.InfoDictionary.TryGetValue(RenderingPerformanceInfo.CracksRenderTime, out objValue))
                {
                    sb.AppendFormat("Time for rendering cracks: {0}\r\n", objValue);
                }
                if (info.InfoDictionary.TryGetValue(RenderingPerformanceInfo.PointsBufferSize, out objValue))
                {
                    sb.AppendFormat("Points buffer-size: {0:n}", (int)objValue);
                }

                FormattedText text = new FormattedText(sb.ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                    10 / scale, Brushes.Black);

                drawingContext.DrawText(text, pos);
            }
        }

        public void RenderRegions(DrawingContext drawingContext, RenderingPerformanceInfo info)
        {
            // The bitmap is refreshed first, if needed, and then drawn stretched to VisualRect.
            RenderBitmap(info);

            drawingContext.DrawImage(bitmap, regionRenderData.VisualRect);
        }

        public void RegionsHitTest(System.Windows.Point pt, Func<IShapes, IShape, bool> hitDelegate)
        {
            HitTestRegionsCore(pt, hitDelegate);
        }

        protected abstract void InternalRender(RegionRenderData renderData, RenderingPerformanceInfo info, out ImageSource bitmapSource, out bool bitmapSourceNewlyCreated);
        
        protected abstract void HitTestRegionsCore(System.Windows.Point pt, Func<IShapes, IShape, bool> hitDelegate);

        protected static CrackCode GetCrackNoFromPackedCrack(int no, ushort[] packedCracks)
        {     
            // one packedCrack entry is one ushort!!!
            ushort entry = (ushort)((packedCracks[no / 8] >> ((no % 8) * 2)) & 0x3);
            return (CrackCode)((byte)entry);
        }

        protected static byte GetCrackByteFromPackedCrack(int no, ushort[] packedCracks)
        {
            // for unpacked Cracks with decoding in Render algorithm

            // one packedCrackByte entry is one byte!!!
            byte entry = (byte)(packedCracks[no / 2] >> ((no & 0x1) * 8));
            return entry;
        }

        void RenderBitmap(RenderingPerformanceInfo info)
        {            
            // Invalid render data is an error. Unchanged data keeps the previously rendered
            // bitmap.
            if (!regionRenderData.IsValid())
            {
                throw new InvalidOperationException();
            }

            if (!regionRenderData.IsChanged())
            {
                return;
            }

            // Render-bitmap
            ImageSource bitmapSource;
            bool bitmapSourceNewlyCreated;
            InternalRender(regionRenderData, info, out bitmapSource, out bitmapSourceNewlyCreated);
            bitmap = bitmapSource;

            // Flags are cleared only after the new bitmap is stored. If InternalRender throws,
            // they stay set and the next call renders again.
            regionRenderData.SetAllUnmodified();
        }
    }
}
