/*
 * Turns the object in Data into a one-colour mask bitmap and draws it at the element's top-left
 * corner. Setting Data to a different object rebuilds the mask at once. The builder accepts an
 * ImageSource, an ImageAccessor, or an ImageDocument read through its accessor. Each output pixel
 * takes the Foreground colour. A pixel gets the Opacity-derived alpha only if its source bytes are
 * non-zero; otherwise it stays transparent. The frozen result is what RenderCore draws.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CyriTix;
using Zenlelio.Micro.Reflection;
using Image = System.Windows.Controls.Image;


namespace Zenlelio.Micro.Graphics
{
    [GraphicElement("MaskImageGraphics", "Overlay")]
    public class MaskImageGraphics : RectangleGraphics
    {
        object data;
        BitmapSource maskBitmapSource;

        public MaskImageGraphics()
            : base("MaskImageGraphics")
        { }

        public object Data
        {
            get { return data; }
            set
            {
                // Reference comparison: assigning the same object again does not rebuild the mask,
                // even if Foreground or Opacity have changed since.
                if (data != value)
                {
                    data = value;
                    ConvertDataToMaskBitmap();
                    OnVisualPropertyChanged("Data");
                }
            }
        }

        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            if (maskBitmapSource != null)
            {
                // The mask is sized by its pixel dimensions; at 96 DPI one pixel maps to one
                // device-independent unit.
                drawingContext.DrawImage(maskBitmapSource, new Rect(Left, Top, maskBitmapSource.PixelWidth, maskBitmapSource.PixelHeight));
            }
        }

        private void ConvertDataToMaskBitmap()
        {
            if (Data == null)
                return;

            BitmapSource bitmapSource = null;
            //Convert ImageSource to BitmpaSource
            ImageSource imageSource = Data as ImageSource;
            if (imageSource != null)
            {
                Image image = new Image { Source = imageSource };
                // Arrange and UpdateLayout give the unattached Image control a layout size so
                // RenderTargetBitmap has something to draw.
                image.Arrange(new Rect(0, 0, imageSource.Width, imageSource.Height));
                image.UpdateLayout();
                RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((int)imageSource.Width,
                    (int)imageSource.Height, 96, 96, PixelFormats.Pbgra32);
                renderTargetBitmap.Render(image);
                bitmapSource = renderTargetBitmap;
            }
            else
            {
                ImageAccessor accessor = Data as ImageAccessor;
                if (accessor == null)
                {
                    ImageDocument doc = Data as ImageDocument;
                    if (doc != null)
                    {
                        accessor = doc.CreateAccessor();
                    }
                }
                if (accessor != null)
                {
                    bitmapSource = accessor.GetBitmapSource();
                }
            }
            
            if (bitmapSource != null)
            {
                PixelFormat sourcePixelFormat = bitmapSource.Format;
                int sourcePixelSize = sourcePixelFormat.BitsPerPixel;
                // Bytes per row rounded up to whole bytes, e.g. 10 pixels at 24 bpp give (240 + 7)
                // / 8 = 30.
                int sourceStride = (bitmapSource.PixelWidth * bitmapSource.Format.BitsPerPixel + 7) / 8;
                byte[] sourcePixels = new byte[sourceStride * bitmapSource.PixelHeight];
                bitmapSource.CopyPixels(sourcePixels, sourceStride, 0);
                int destStride = (bitmapSource.PixelWidth * PixelFormats.Bgra32.BitsPerPixel + 7) / 8;
                int width = bitmapSource.PixelWidth;
                int height = bitmapSource.PixelHeight;
                PixelFormat destPixelFormat = PixelFormats.Bgra32;
                int destPixelSize = destPixelFormat.BitsPerPixel;
                byte[] data = new byte[destStride * height];
                System.Windows.Media.Color color = (Foreground as SolidColorBrush).Color;
                // Opacity is truncated to a byte, e.g. 0.5 gives 127.
                byte alpha = (byte)(Opacity * 255);
                for (int y = 0; y < height; y++)
                {
                    var sourceLine = y * sourceStride;
                    var destLine = y * destStride;
                    for (int x = 0; x < width; x++)
                    {
                        var sourceOffset = (x * sourcePixelSize + 7) / 8;
                        var destOffset = (x * destPixelSize + 7) / 8;
                        var sourceIndex = sourceLine + sourceOffset;
                        var destIndex = destLine + destOffset;
                        int total = 0;
                        // Formats under 24 bpp are tested on one byte only; wider ones sum the
                        // first three bytes, so any non-zero channel marks the pixel.
                        if (sourcePixelSize < 24)
                            total = sourcePixels[sourceIndex];
                        else
                            total = sourcePixels[sourceIndex] + sourcePixels[sourceIndex + 1] + sourcePixels[sourceIndex + 2];
                        data[destIndex] = color.B;
                        data[destIndex + 1] = color.G;
                        data[destIndex + 2] = color.R;
                        // The destination array starts zeroed, so pixels whose tested bytes are
                        // all zero keep alpha 0 and stay transparent.
                        if (total > 0)
                            data[destIndex + 3] = alpha;
                    }
                }
                this.maskBitmapSource = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, data, destStride);
                maskBitmapSource.Freeze();
            }
        }
    }
}
