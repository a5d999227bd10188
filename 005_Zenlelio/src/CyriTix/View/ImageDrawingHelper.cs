using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;

namespace CyriTix.View
{
    public static class ImageDrawingHelper
    {
        /// <summary>
        /// Creates the visual.
        /// </summary>
        /// <param name="imageAccessor">The image accessor.</param>
        /// <param name="bounds">The bounds.</param>
        /// <param name="displaySetting">The display setting.</param>
        /// <param name="maxBitmapBoundsXY">The maximum length of the edge in x and y direction in pixels of the bitmap in screen space.</param>
        /// <param name="updateLayers">An action to adapt the layers collection before rendering. Use <see cref="GraphicLayerCollection.Clone"/> to create a copy of the layers that can be modified.</param>
        /// <param name="forceScaleBar">The force scale bar.</param>
        /// <returns></returns>
        public static Canvas CreateVisual(ImageAccessor imageAccessor, SubsetBounds bounds, DisplaySetting displaySetting, int maxBitmapBoundsXY, Action<ImageAccessor, GraphicLayerCollection> updateLayers, bool forceScaleBar = false)
        {
            // Set canvas size to full image size.
            var visual = new Canvas();

            // Render the image.
            var drawing = CreateDrawingGroup(imageAccessor, bounds, displaySetting, maxBitmapBoundsXY, updateLayers, forceScaleBar);

            // Create bitmap source from drawing.
            var drawingImage = new DrawingImage(drawing);

            // Create UI element to display the drawing.
            var image = new System.Windows.Controls.Image();
            image.Source = drawingImage;
            image.Stretch = System.Windows.Media.Stretch.UniformToFill;
            
            // Fit visual to tile.
            visual.Width = imageAccessor.Bounds.SizeX;
            visual.Height = imageAccessor.Bounds.SizeY;

            // Add image to canvas for display entirety.
            visual.Children.Add(image);

            return visual;
        }

        /// <summary>
        /// Creates the drawing group.
        /// </summary>
        /// <param name="imageAccessor">The image accessor.</param>
        /// <param name="bounds">The bounds.</param>
        /// <param name="displaySetting">The display setting.</param>
        /// <param name="maxBitmapBoundsXY">The maximum length of the edge in x and y direction in pixels of the bitmap in screen space.</param>
        /// <param name="updateLayers">An action to adapt the layers collection before rendering. Use <see cref="GraphicLayerCollection.Clone"/> to create a copy of the layers that can be modified.</param>
        /// <param name="forceScaleBar">The force scale bar.</param>
        /// <returns></returns>
        public static DrawingGroup CreateDrawingGroup(ImageAccessor imageAccessor, SubsetBounds bounds, DisplaySetting displaySetting, int maxBitmapBoundsXY, Action<ImageAccessor, GraphicLayerCollection> updateLayers, bool forceScaleBar)
        {
            const int MaxBitmapSize = 3000;

            // Render the image
            var canvasSizeX = imageAccessor.Bounds.SizeX;
            var canvasSizeY = imageAccessor.Bounds.SizeY;

            if (maxBitmapBoundsXY <= 0)
            {
                maxBitmapBoundsXY = MaxBitmapSize;
            }

            if (bounds == null)
            {
                bounds = imageAccessor.Bounds;
            }

            var ratioWith = (double)maxBitmapBoundsXY / canvasSizeX;
            var ratioHeight = (double)maxBitmapBoundsXY / canvasSizeY;
            var ratio = Math.Min(1.0, Math.Min(ratioWith, ratioHeight));

            var outputHeight = (int)(imageAccessor.Bounds.SizeY * ratio);

            var bitmapSource = BitmapHelper.CreateBitmapSource(imageAccessor, bounds, displaySetting, ratio);
            var imageDrawing = new ImageDrawing();
            imageDrawing.Rect = new Rect(0, 0, canvasSizeX, canvasSizeY);
            imageDrawing.ImageSource = bitmapSource;

            var layers = imageAccessor.GetLayers().Clone();
            if (updateLayers != null)
            {
                updateLayers(imageAccessor, layers);
            }

            var items = layers.SelectMany(lc => lc.Elements);

            var bodyTag = new DrawingGroup();
            var context = new RenderContext();
            // Body
            ScaleBarGraphics scaleBar = null;
            var existing = true;

            if (forceScaleBar)
            {
                scaleBar = ImageDrawingHelper.GetExistingScalebar(layers);

                if (scaleBar == null)
                {
                    existing = false;
                    scaleBar = ImageDrawingHelper.CreateScaleBar(outputHeight, imageAccessor.Metadata.Scaling, new Size(imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY));
                }

                if (!existing && scaleBar != null)
                {
                    items = items.Concat(new GraphicElement[] { scaleBar });
                }
            }

            using (var drawingContext = bodyTag.Open())
            {
                foreach (var graphicsElement in items)
                {
                    graphicsElement.Render(drawingContext, context);
                }
            }

            return new DrawingGroup { Children = { imageDrawing, bodyTag } };
        }

        /// <summary>
        /// Stretches to fit.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="rect">The rect.</param>
        public static void StretchToFit(FrameworkElement element, Rect rect)
        {
            var xscale = rect.Width / element.Width;
            var yscale = rect.Height / element.Height;
            var scale = Math.Min(xscale, yscale);

            element.Measure(new Size(element.Width, element.Height));

            var transform = new ScaleTransform(scale , scale);
            element.LayoutTransform = transform;
            element.Arrange(new Rect(rect.Left, rect.Top, element.Width * scale, element.Height * scale));
        }

        /// <summary>
        /// Renders the element, stretched to fit the given size, into a bitmap.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="maxSizes">The max sizes.</param>
        /// <returns></returns>
        public static BitmapSource RenderToBitmap(FrameworkElement element, Size maxSizes)
        {
            StretchToFit(element, new Rect(maxSizes));

            var rtb = new RenderTargetBitmap((int)maxSizes.Width, (int)maxSizes.Height, 96, 96, PixelFormats.Pbgra32);
            rtb.Render(element);
            return rtb;
        }

        /// <summary>
        /// Creates the visual.
        /// </summary>
        /// <param name="imageAccessor">The image accessor.</param>
        /// <param name="bounds">The bounds.</param>
        /// <param name="displaySetting">The display setting.</param>
        /// <param name="maxBitmapBoundsXY">The maximum length of the edge in x and y direction in pixels of the bitmap in screen space.</param>
        /// <param name="updateLayers">An action to adapt the layers collection before rendering. Use <see cref="GraphicLayerCollection.Clone"/> to create a copy of the layers that can be modified.</param>
        /// <returns></returns>
        public static Canvas CreateVisual2(ImageAccessor imageAccessor, SubsetBounds bounds, DisplaySetting displaySetting, int maxBitmapBoundsXY, Action<ImageAccessor, GraphicLayerCollection> updateLayers)
        {
            const int MaxBitmapSize = 3000;

            // Set canvas size to full image size.
            var visual = new Canvas();

            // Render the image
            var canvasSizeX = imageAccessor.Bounds.SizeX;
            var canvasSizeY = imageAccessor.Bounds.SizeY;

            if (maxBitmapBoundsXY <= 0)
            {
                maxBitmapBoundsXY = MaxBitmapSize;
            }

            if (bounds == null)
            {
                bounds = imageAccessor.Bounds;
            }

            var ratioWith = (double)maxBitmapBoundsXY / canvasSizeX;
            var ratioHeight = (double)maxBitmapBoundsXY / canvasSizeY;
            var ratio = Math.Min(1.0, Math.Min(ratioWith, ratioHeight));
            var bitmapSource = BitmapHelper.CreateBitmapSource(imageAccessor, bounds, displaySetting, ratio);

            var vhost = new VisualHost();
            var image = new System.Windows.Controls.Image();
            image.Source = bitmapSource;

            if (ratio < 1)
            {
                var st = new ScaleTransform(1 / ratio, 1 / ratio);
                image.RenderTransform = st;
            }

            var layers = imageAccessor.GetLayers().Clone();
            if (updateLayers != null)
            {
                updateLayers(imageAccessor, layers);
            }

            var vis = new DrawingVisual();
            var context = new RenderContext();
            using (var dc = vis.RenderOpen())
            {
                foreach (var layerCollection in layers)
                {
                    layerCollection.Render(dc, context);
                }
            }

            vhost.Children.Add(vis);

            visual.Children.Add(image);
            visual.Children.Add(vhost);

            // Fit visual to tile.
            visual.Width = canvasSizeX;
            visual.Height = canvasSizeY;

            return visual;
        }

        private static ScaleBarGraphics CreateScaleBar(double outputHeight, Scaling scaling, Size imageSize)
        {
            if (scaling == null)
            {
                return null;
            }

            var sizeX = (int)imageSize.Width;
            var sizeY = (int)imageSize.Height;

            // Gegebenenfalls eine ScaleBar einbinden.
            var sb = new ScaleBarGraphics
            {
                Scaling = scaling,
                X2 = 0.97 * sizeX,
                Y1 = 0.97 * sizeY,
            };

            sb.Y2 = sb.Y1;
            sb.ComputeScaleBarLength(0.1 * sizeX);
            sb.X1 = sb.X2 - sb.Length;
            sb.FontSize = Math.Round(((outputHeight / 100) * 2)) < 4 ? 4 : Math.Round(((outputHeight / 100) * 2));
            sb.StrokeThickness = outputHeight / 300 < 1 ? 1 : outputHeight / 300;
            sb.StrokeZoomWithImage = false;
            return sb;
        }

        private static ScaleBarGraphics GetExistingScalebar(System.Collections.Generic.IEnumerable<GraphicLayer> layerCollection)
        {
            var items = layerCollection.SelectMany(layer => layer.Elements).OfType<ScaleBarGraphics>().ToArray();
            var visible = items.Where(scaleBar => scaleBar.Visibility == Visibility.Visible).ToArray();
            var visibleAnnotation = visible.Where(scaleBar => scaleBar.IsAnnotationVisible).ToArray();
            if (visibleAnnotation.Any())
            {
                return visibleAnnotation.First();
            }
            else if (visible.Any())
            {
                return visible.First();
            }
            else if (items.Any())
            {
                return items.First();
            }
            else
            {
                return null;
            }
        }
    }
}
