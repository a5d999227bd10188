/*
 * Renders a movie frame into a fixed-size canvas under one of four resize modes. Each mode fills a
 * TransformInfo with a source rectangle and a destination rectangle inside a DestSizeX by
 * DestSizeY canvas. DoTransform then draws the cropped source into that rectangle. Every mode sets
 * UpsideDown, so every returned frame is flipped vertically.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Interfaces;
using System.Windows.Media;

internal class CScaleBMSourceForMovieFrame
{

    /// <summary>
    /// The Src fields pick the rectangle cropped from the source. The Dest fields place the drawn
    /// image inside a canvas of DestSizeX by DestSizeY pixels. UpsideDown asks DoTransform to
    /// mirror the result vertically.
    /// </summary>
    private class TransformInfo
    {
        public int SrcX;
        public int SrcY;
        public int SrcWidth;
        public int SrcHeight;

        public int DestX;
        public int DestY;
        public int DestWidth;
        public int DestHeight;

        public int DestSizeX;
        public int DestSizeY;
        public bool UpsideDown;
    }


    public struct ScaleSourceInfo
    {
        public MovieResizeMode resizeMode;
        public int destWidth;
        public int destHeight;
        public double pixelAspectDest;
        public BitmapSource source;
    }

    /// <summary>
    /// Selects the layout by resize mode and returns null for any value not handled below.
    /// </summary>
    public static BitmapSource GetBitmapSourceForMovieFrame(ref ScaleSourceInfo scaleInfo)
    {
        switch (scaleInfo.resizeMode)
        {
            case MovieResizeMode.FitAll:
                return GetBitmapSourceForMovie_StretchUniform(ref scaleInfo);

            case MovieResizeMode.FitAndCrop:
                return GetBitmapSourceForMovie_StretchUniformToFill(ref scaleInfo);

            case MovieResizeMode.FitAndStretch:
                return GetBitmapSourceForMovie_StretchFill(ref scaleInfo);

            case MovieResizeMode.Crop:
                return GetBitmapSourceForMovie_StretchNone(ref scaleInfo);
        }
        return null;
    }

    /// <summary>
    /// Stretches the whole source over the whole canvas, so width and height are scaled separately.
    /// A 640x480 frame drawn into 800x800 is distorted this way.
    /// </summary>
    private static BitmapSource GetBitmapSourceForMovie_StretchFill(ref ScaleSourceInfo scaleInfo)
    {
        TransformInfo transInfo = new TransformInfo();
        transInfo.SrcX = 0;
        transInfo.SrcY = 0;
        transInfo.SrcWidth = scaleInfo.source.PixelWidth;
        transInfo.SrcHeight = scaleInfo.source.PixelHeight;
        transInfo.DestX = 0;
        transInfo.DestY = 0;
        transInfo.DestWidth = scaleInfo.destWidth;
        transInfo.DestHeight = scaleInfo.destHeight;
        transInfo.DestSizeX = scaleInfo.destWidth;
        transInfo.DestSizeY = scaleInfo.destHeight;
        transInfo.UpsideDown = true;

        return DoTransform(transInfo, scaleInfo.source);
    }

    /// <summary>
    /// Draws the source at its own pixel size with no scaling. Before the flip, its corner sits at
    /// the canvas origin. Any part larger than the canvas falls outside the rendered bitmap.
    /// </summary>
    private static BitmapSource GetBitmapSourceForMovie_StretchNone(ref ScaleSourceInfo scaleInfo)
    {
        TransformInfo transInfo = new TransformInfo();
        transInfo.SrcX = 0;
        transInfo.SrcY = 0;
        transInfo.SrcWidth = scaleInfo.source.PixelWidth;
        transInfo.SrcHeight = scaleInfo.source.PixelHeight;
        transInfo.DestX = 0;
        transInfo.DestY = 0;
        transInfo.DestWidth = scaleInfo.source.PixelWidth;
        transInfo.DestHeight = scaleInfo.source.PixelHeight;
        transInfo.DestSizeX = scaleInfo.destWidth;
        transInfo.DestSizeY = scaleInfo.destHeight;
        transInfo.UpsideDown = true;

        return DoTransform(transInfo, scaleInfo.source);
    }

    /// <summary>
    /// Scales by the smaller of the two ratios, so the whole frame fits, and centers it. For
    /// example, 640x480 into 800x800 gives xRatio 1.25 and yRatio 1.667, so the zoom is 1.25. The
    /// drawn size is 800x600, with DestX 0 and DestY (800-600)/2 = 100.
    /// </summary>
    private static BitmapSource GetBitmapSourceForMovie_StretchUniform(ref ScaleSourceInfo scaleInfo)
    {
        TransformInfo transInfo = new TransformInfo();
        transInfo.SrcX = 0;
        transInfo.SrcY = 0;
        transInfo.SrcWidth = scaleInfo.source.PixelWidth;
        transInfo.SrcHeight = scaleInfo.source.PixelHeight;

        double zoom;
        int height, wZoom, wHeight, wWidth;
        double yRatio, xRatio, destW;
        destW = scaleInfo.destWidth;
        xRatio = destW / scaleInfo.source.PixelWidth;
        yRatio = (double)scaleInfo.destHeight / scaleInfo.source.PixelHeight;
        zoom = (xRatio < yRatio ? xRatio : yRatio);
        wZoom = (int)(transInfo.SrcWidth * zoom);
        int wZoomstep1 = (scaleInfo.destWidth);
        int wZoomstep2;
        // Each drawn size is clamped to the canvas size, so a truncated product can never exceed
        // it.
        if (wZoom >= wZoomstep1) wZoomstep2 = wZoomstep1;
        else wZoomstep2 = wZoom;
        wWidth = wZoomstep2;
        transInfo.DestWidth = wWidth;

        wHeight = (int)(transInfo.SrcHeight * zoom);
        int wHeightStep2 = (scaleInfo.destHeight);
        int wHeightStep1;
        if (wHeight >= wHeightStep2) wHeightStep1 = wHeightStep2;
        else wHeightStep1 = wHeight;
        height = wHeightStep1;
        transInfo.DestHeight = height;
        transInfo.DestX = ((scaleInfo.destWidth) - wWidth) / 2;
        transInfo.DestY = (scaleInfo.destHeight - height) / 2;
        transInfo.DestSizeX = scaleInfo.destWidth;
        transInfo.DestSizeY = scaleInfo.destHeight;
        transInfo.UpsideDown = true;

        return DoTransform(transInfo, scaleInfo.source);
    }

    /// <summary>
    /// Scales by the larger ratio, so the frame covers the whole canvas and the excess falls
    /// outside it. For example, 640x480 into 800x800 gives a zoom of 1.667 and a drawn size of
    /// 1066x800.
    /// </summary>
    private static BitmapSource GetBitmapSourceForMovie_StretchUniformToFill(ref ScaleSourceInfo scaleInfo)
    {
        TransformInfo transInfo = new TransformInfo();
        transInfo.SrcX = 0;
        transInfo.SrcY = 0;
        transInfo.SrcWidth = scaleInfo.source.PixelWidth;
        transInfo.SrcHeight = scaleInfo.source.PixelHeight;

        double zoom;
        double xRatio, yRatio, destW, destH;
        destW = scaleInfo.destWidth;
        xRatio = destW / scaleInfo.source.PixelWidth;
        destH = scaleInfo.destHeight;
        yRatio = destH / scaleInfo.source.PixelHeight;
        zoom = (xRatio > yRatio ? xRatio : yRatio);
        transInfo.DestWidth = (int)(transInfo.SrcWidth * zoom);
        transInfo.DestHeight = (int)(transInfo.SrcHeight * zoom);
        // The drawn rectangle is centered, so the overflow, 266 columns in the example above, is
        // split evenly between the two opposite edges.
        transInfo.DestX = (scaleInfo.destWidth - transInfo.DestWidth) / 2;
        transInfo.DestY = (scaleInfo.destHeight - transInfo.DestHeight) / 2;

        transInfo.DestSizeX = scaleInfo.destWidth;
        transInfo.DestSizeY = scaleInfo.destHeight;
        transInfo.UpsideDown = true;

        return DoTransform(transInfo, scaleInfo.source);
    }

    /// <summary>
    /// Crops the source to the Src rectangle and renders it into a new Pbgra32 RenderTargetBitmap
    /// at 96 dpi, sized DestSizeX by DestSizeY. The returned bitmap is that render target.
    /// </summary>
    private static BitmapSource DoTransform(TransformInfo transInfo, BitmapSource source)
    {
        bool UdTransform = true;
        Int32Rect sourceRoi = new Int32Rect(transInfo.SrcX, transInfo.SrcY, transInfo.SrcWidth, transInfo.SrcHeight);
        CroppedBitmap croppedSource = new CroppedBitmap(source, sourceRoi);
        PixelFormat pBGRA32 = PixelFormats.Pbgra32;
        RenderTargetBitmap transResult = new RenderTargetBitmap(transInfo.DestSizeX, transInfo.DestSizeY, 96, 96, pBGRA32);
        DrawingVisual drawingVisual = new DrawingVisual();
        if (transInfo.UpsideDown == UdTransform)
        {
            // The matrix maps y to DestSizeY - y, which mirrors the drawing vertically within the
            // canvas. A rectangle drawn at y from 0 to 100 lands at DestSizeY-100 to DestSizeY.
            drawingVisual.Transform = new MatrixTransform(1, 0, 0, -1, 0, transInfo.DestSizeY);
        }
        using (DrawingContext drawingContext = drawingVisual.RenderOpen())
        {
            Rect area = new Rect(transInfo.DestX, transInfo.DestY,
                transInfo.DestWidth, transInfo.DestHeight);
            drawingContext.DrawImage(croppedSource, area);
        }
        transResult.Render(drawingVisual);
        return transResult;
    }
}
