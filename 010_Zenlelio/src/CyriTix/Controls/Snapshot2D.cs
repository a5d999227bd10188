/*
 * Renders an image document, with its annotations and scale bar if wanted, into a frozen bitmap,
 * and writes bitmaps to GIF, PNG or JPEG files chosen by extension. The Render overloads fill in
 * defaults and end in one method. That method builds a private view model, narrows it to the
 * requested subset and picks a single zoom that keeps the aspect ratio. It then draws the image
 * and the graphics into a DrawingVisual under one scale transform. Graphics are drawn after the
 * image, so they sit on top. Drawing them can trigger measurements and may build a scale bar sized
 * from the output height. The view is released once the bitmap has been rasterised.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.InteractiveMeasurement;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Graphics;
using CyriTix.ViewModels;
using Zenlelio.Micro.Resources;
using Path = System.IO.Path;

namespace CyriTix.Controls
{
    /// <summary>
    /// Stateless helpers: every render builds its own view, so calls share no state.
    /// </summary>
    public static class Snapshot2D
    {
        /// <summary>
        /// Pixel density of every output bitmap; the dpi argument of Render only scales annotations
        /// relative to this value.
        /// </summary>
        public const int DefaultDpi = 96;
        /// <summary>
        /// Saves the render bitmap to file.
        /// </summary>
        /// <param name="bmp">The BMP.</param>
        /// <param name="fileName">Name of the file.</param>
        public static void SaveToFile(BitmapSource bmp, string fileName)
        {
            // Extension matching ignores case, so a name ending in .PNG still gets the PNG
            // encoder.
            var extension = (Path.GetExtension(fileName) ?? ".png").ToLower();
            BitmapEncoder encoder;
            switch (extension)
            {
                case ".gif":
                    encoder = new GifBitmapEncoder();
                    break;
                case ".png":
                    encoder = new PngBitmapEncoder();
                    break;
                case ".jpg":
                    encoder = new JpegBitmapEncoder();
                    break;
                default:
                    // Any other extension, including .jpeg or .bmp, throws before File.Create
                    // runs, so no file is created.
                    throw new NotSupportedException(extension);
            }

            // Each encoder receives exactly one frame, so GIF output is a single still image.
            encoder.Frames.Add(BitmapFrame.Create(bmp));

            // File.Create overwrites an existing file, and the using block closes the stream even
            // if encoding throws.
            using (var stream = File.Create(fileName))
            {
                encoder.Save(stream);
            }
        }

        /// <summary>
        /// Renders the whole document with default dpi, annotations on and the scale bar flag left
        /// null.
        /// </summary>
        public static BitmapSource Render(ImageDocument document, int width, int height)
        {
            return Render(document, width, height, null);
        }


        /// <summary>
        /// Renders the image data as passed into a BitmapSource of the given size.
        /// </summary>
        /// <param name="document">The image data.</param>
        /// <param name="width">The width of the bitmap.</param>
        /// <param name="height">The height of the bitmap.</param>
        /// <param name="imageAccessorBounds"></param>
        /// <returns></returns>
        public static BitmapSource Render(ImageDocument document, int width, int height, SubsetBounds imageAccessorBounds)
        {
            // Default dpi is 96.
            return Render(document, width, height, imageAccessorBounds, DefaultDpi);
        }


        /// <summary>
        /// Renders the image data as passed into a BitmapSource of the given size.
        /// </summary>
        /// <param name="document">The image data.</param>
        /// <param name="dpi">The dpi.</param>
        /// <param name="width">The width of the bitmap.</param>
        /// <param name="height">The height of the bitmap.</param>
        /// <param name="imageAccessorBounds"></param>
        /// <returns></returns>
        public static BitmapSource Render(ImageDocument document, int width, int height, SubsetBounds imageAccessorBounds, double dpi)
        {
            // With annotations on and showScaleBar null, existing scale bars are drawn, but none
            // is created when the document has none.
            return Render(document, width, height, imageAccessorBounds, dpi, true, null);
        }


        /// <summary>
        /// Renders the image data as passed into a BitmapSource of the given size.
        /// </summary>
        /// <param name="document">The image data.</param>
        /// <param name="desiredWidth">The width of the bitmap.</param>
        /// <param name="desiredHeight">The height of the bitmap.</param>
        /// <param name="bounds"></param>
        /// <param name="showAnnotations">Should annotations be rendered?</param>
        /// <param name="showScaleBar">Should the scale bar be rendered?</param>
        /// <param name="dpi">The dpi.</param>
        /// <returns></returns>
        public static BitmapSource Render(ImageDocument document, int desiredWidth, int desiredHeight, SubsetBounds bounds, double dpi,
                                          bool showAnnotations, bool? showScaleBar)
        {
            // dpi is checked along with the sizes because DefaultDpi is divided by it for the
            // annotation scale.
            if (document == null)
                throw new ArgumentNullException("document");
            if (desiredWidth <= 0)
                throw new ArgumentOutOfRangeException("desiredWidth");
            if (desiredHeight <= 0)
                throw new ArgumentOutOfRangeException("desiredHeight");
            if (dpi <= 0)
                throw new ArgumentOutOfRangeException("dpi");


            // The view gets the document as its data and auto-zoom before activation.
            var view = new Image2dViewWithNoZoomBounds { Data = document, IsAutoZoom = true };
            if (bounds != null)
            {
                // Skipped for null bounds; otherwise dimensions fixed to one index are collapsed
                // before the view activates.
                SetImageAccessorBounds(view, bounds);
            }
            view.Activate();

            // The rendered region, and so the zoom, comes from the view's bounds after activation,
            // not directly from the bounds argument.
            SubsetBounds subsetBounds = view.ImageAccessorBounds;

            // Take the smaller zommFactor to be correct.
            var zoomFactorX = desiredWidth * 1.0 / subsetBounds.SizeX;
            // Example: 800x600 requested for a 1000x500 subset gives zoomFactorX 0.8 and
            // zoomFactorY 1.2.
            var zoomFactorY = desiredHeight * 1.0 / subsetBounds.SizeY;
            // The smaller factor, 0.8 here, wins, so the whole subset fits and the aspect ratio is
            // kept.
            var zoomFactor = Math.Min(zoomFactorX, zoomFactorY);

            // Compute the actual size of the bitmap to be rendered at zoomFactor 1.
            var actualWidth = (int)(subsetBounds.SizeX * zoomFactor);
            // Truncated to whole pixels: the example yields 800x400, so one side can come out
            // smaller than requested.
            var actualHeight = (int)(subsetBounds.SizeY * zoomFactor);


            var drawingVisual = new DrawingVisual();

            // Retrieve the DrawingContext in order to create new drawing content.
            using (var drawingContext = drawingVisual.RenderOpen())
            {
                // Everything drawn until the Pop below is in subset coordinates and is scaled into
                // bitmap pixels by this one transform.
                drawingContext.PushTransform(new ScaleTransform(zoomFactor, zoomFactor));
                var renderContext = new RenderContext { Scale = zoomFactor };

                // +++ Display Images +++
                view.Viewport = new Rect(subsetBounds.StartX, subsetBounds.StartY, subsetBounds.SizeX, subsetBounds.SizeY);
                // The image is drawn first, so the annotations drawn afterwards appear on top of
                // it.
                view.Render(drawingContext, renderContext);


                // +++ Display Annotations +++
                // Scale annotations acording to dpi.
                var annotationScale = DefaultDpi / dpi;

                // The bitmap would have been as high as actualHeight, but we additionally scale the annotation.
                var scaledHeight = (int)(actualHeight * annotationScale);

                // The annotation scale is DefaultDpi / dpi. At 300 dpi it is 0.32, so with zoom
                // 0.8 the graphics are drawn at scale 0.256, and an actualHeight of 400 gives a
                // sizing height of 128.
                var renderAnnotationContext = new RenderContext { Scale = zoomFactor * annotationScale };
                // The dpi-scaled height, not the bitmap height, sets the font and stroke size of a
                // newly built scale bar.
                RenderAnnotations(showAnnotations, showScaleBar, scaledHeight, renderAnnotationContext, drawingContext, view);

                // Removes the scale transform; disposing the context then closes the drawing
                // content.
                drawingContext.Pop();
            }


            // ++ render the visual into a RenderTargetBitmap
            var renderBitmap = new RenderTargetBitmap(actualWidth, actualHeight, DefaultDpi, DefaultDpi, PixelFormats.Pbgra32);
            // The bitmap is allocated at DefaultDpi, so actualWidth and actualHeight are pixel
            // counts; the visual is rasterised once here.
            renderBitmap.Render(drawingVisual);
            // Freezing makes the bitmap read-only and usable from other threads.
            renderBitmap.Freeze();

            // Get rid off resources.
            view.Data = null;
            // The view is detached and deactivated only after rasterising, since the drawing above
            // still reads from it.
            view.Deactivate();

            return renderBitmap;
        }

        /// <summary>
        /// Sets the image accessor bounds.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="newBounds">The new bounds.</param>
        public static void SetImageAccessorBounds(ImageViewModel view, SubsetBounds newBounds)
        {
            // Both arguments are required. Nothing changes when the new bounds already match the
            // view's current bounds.
            if (view == null)
                throw new ArgumentNullException("view");
            if (newBounds == null)
                throw new ArgumentNullException("newBounds");


            if (!newBounds.Matches(view.ImageAccessorBounds))
            {
                foreach (var dimension in view.Dimensions)
                {
                    if (dimension.CanSwitchIsVisualDimension)
                    {
                        // A dimension that the bounds fix to at most one index is made non-visual.
                        // Every other switchable dimension, including one the bounds leave
                        // invalid, becomes visual.
                        var mustBeVisualDim = newBounds.GetValid(dimension.Dimension) && newBounds.GetSize(dimension.Dimension) <= 1;
                        var newIsVisualDim = !mustBeVisualDim;

                        // Written only on change, so dimensions already in the right state are
                        // left alone.
                        if (newIsVisualDim != dimension.IsVisualDimensionCurrently)
                            dimension.IsVisualDimensionCurrently = newIsVisualDim;
                    }

                    // A dimension fixed to one index also gets its current position set one above
                    // the start: start 4 gives Current 5. This applies even to dimensions that
                    // cannot switch visibility.
                    if (newBounds.GetValid(dimension.Dimension) && newBounds.GetSize(dimension.Dimension) == 1)
                        dimension.Current = newBounds.GetStart(dimension.Dimension) + 1;
                }
            }
        }

        /// <summary>
        /// sizeY is the dpi-scaled output height and is used only when a scale bar has to be
        /// created.
        /// </summary>
        private static void RenderAnnotations(bool showAnnotations, bool? showScaleBar, int sizeY, RenderContext renderContext, DrawingContext drawingContext, ImageViewModel view)
        {
            ImageAccessor imageAccessor = view.CurrentImageAccessor;
            // Throws when the view has no current accessor, since the layers and measurements all
            // come from it.
            if (imageAccessor == null)
                throw new InvalidOperationException("No current imageAccessor.");

            // The overlay is initialised from the document unless showScaleBar is explicitly
            // false.
            if (showScaleBar ?? true)
                view.Overlay.Initialize((ImageDocument)view.Data);

            if (showAnnotations)
            {
                // Measurements are recomputed only when annotations are shown, first by the
                // recorder on the overlay layers and then on the accessor's own layers.
                ForceMeasurementsNow(view, view.Overlay.Layers);
                UpdateMeasurements(view.CurrentImageAccessor);
            }

            // The layers are read after the measurement steps above.
            var layerCollection = imageAccessor.GetLayers();

            // Lazy: the elements are flattened only when the render loop enumerates them, after
            // any scale bar has been appended.
            var geCollection = layerCollection.SelectMany(lc => lc.Elements);

            // Only an explicit true appends a scale bar; null leaves existing scale bars to the
            // selector and creates none.
            if (showScaleBar ?? false)
            {
                // An existing scale bar is preferred. One is built only when the layers hold none,
                // and CreateScaleBar can still return null when there is no scaling.
                var scaleBar = GetExistingScalebar(layerCollection);
                if (scaleBar == null)
                {
                    // create a skalabar
                    scaleBar = CreateScaleBar(sizeY, view);
                }
                else if (scaleBar.Visibility != Visibility.Visible)
                {
                    // need to clone to notb change the data
                    scaleBar = (ScaleBarGraphics)scaleBar.Clone();
                    // Showing only the clone leaves the stored scale bar's visibility untouched.
                    scaleBar.Visibility = Visibility.Visible;
                    scaleBar.IsAnnotationVisible = true;
                }

                // The appended bar is drawn after all layer elements.
                if (scaleBar != null)
                    geCollection = geCollection.Concat(new GraphicElement[] { scaleBar });
            }


            // A null selector means neither annotations nor scale bar are wanted, so nothing is
            // drawn.
            var renderSelector = GetAnnotationSelector(showAnnotations, showScaleBar);

            if (renderSelector != null)
                foreach (var element in geCollection.Where(renderSelector))
                {
                    element.Render(drawingContext, renderContext);
                }
        }

        /// <summary>
        /// Annotations off with showScaleBar null or true keeps only scale bars. Annotations on
        /// with showScaleBar false keeps everything except scale bars. Both on keeps all elements.
        /// </summary>
        private static Func<GraphicElement, bool> GetAnnotationSelector(bool showAnnotations, bool? showScaleBar)
        {
            Func<GraphicElement, bool> renderSelector;

            // Only an explicit false skips scale bars; null counts as showing them.
            var skipScale = !(showScaleBar ?? true);
            var skipAnnotations = !showAnnotations;

            if (skipScale && skipAnnotations)
            {
                renderSelector = null;
            }
            else
                if (skipScale)
                {
                    // Only render annotations, which are not the scalebar.
                    renderSelector = ge => !(ge is ScaleBarGraphics);
                }
                else if (skipAnnotations)
                {
                    // Only render the scalebar.
                    renderSelector = ge => ge is ScaleBarGraphics;
                }
                else
                {
                    renderSelector = ge => true;
                }
            return renderSelector;
        }

        /// <summary>
        /// Preference order: visible and annotation-visible, then visible, then any scale bar, else
        /// null. Within each group the first in layer order wins.
        /// </summary>
        private static ScaleBarGraphics GetExistingScalebar(System.Collections.Generic.IEnumerable<GraphicLayer> layerCollection)
        {
            var scaleBarCollection = layerCollection.SelectMany(layer => layer.Elements).OfType<ScaleBarGraphics>().ToArray();

            // Instead of returning the first scalebar in the image accessor,
            // return preferably a scale bar which is already visible.

            var matchingCollection = scaleBarCollection.Where(scaleBar => scaleBar.Visibility == Visibility.Visible).ToArray();

            var bestMatchingCollection = matchingCollection.Where(scaleBar => scaleBar.IsAnnotationVisible).ToArray();

            if (bestMatchingCollection.Any())
            {
                return bestMatchingCollection.First();
            }

            if (matchingCollection.Any())
            {
                return matchingCollection.First();
            }

            if (scaleBarCollection.Any())
            {
                return scaleBarCollection.First();
            }

            return null;
        }

        /// <summary>
        /// Returns silently for a null view, and runs no measurement when the recorder factory
        /// yields null.
        /// </summary>
        private static void ForceMeasurementsNow(ImageViewModel view, GraphicLayerCollection layers)
        {
            if (view == null)
                return;

            // document is null when the view's data is not an ImageDocument; it is passed to the
            // factory as it is.
            ImageDocument document = view.Data as ImageDocument;

            // Create measurement recorder.
            InteractiveMeasurementRecorder measurementRecorder = InteractiveMeasurementRecorder.CreateMeasurementRecorder(document, false, null);

            // MakeMeasurement runs before UpdateMeasurements, and the update covers every feature
            // level through FeatureHierarchy.All.
            if (measurementRecorder != null)
            {
                // Start measuring
                measurementRecorder.MakeMeasurement(view.CurrentImageAccessor, layers);

                // Measure everything.
                measurementRecorder.UpdateMeasurements(view.CurrentImageAccessor, layers, FeatureHierarchy.All);
            }
        }

        /// <summary>
        /// Returns null without scaling; RenderAnnotations then draws no new scale bar.
        /// </summary>
        private static ScaleBarGraphics CreateScaleBar(int outputHeight, ImageViewModel view)
        {
            if (view.Scaling == null)
            {
                return null;
            }

            var imageSizeX = view.CurrentImageAccessor.Bounds.SizeX;
            var imageSizeY = view.CurrentImageAccessor.Bounds.SizeY;

            // Placed in image coordinates: for a 1000x800 image the right end sits at x 900 and
            // the bar lies at y 776.
            var scaleBar = new ScaleBarGraphics
            {
                Scaling = view.Scaling,
                X2 = 0.9 * imageSizeX,
                Y1 = 0.97 * imageSizeY
            };

            scaleBar.Y2 = scaleBar.Y1;
            // Length is computed from a target of 10% of the width, 100 in the example. X1 then
            // keeps the right end at X2, so the bar extends leftwards.
            scaleBar.ComputeScaleBarLength(0.1 * imageSizeX);
            scaleBar.X1 = scaleBar.X2 - scaleBar.Length;

            // Reset to default values
            var fontSize = Math.Max(10, 0.02 * outputHeight);
            // The font size is 2% of the output height but at least 10: 1200 gives 24, and 300
            // gives 10.
            scaleBar.FontSize = (int)fontSize;
            // Integer division: 900 gives 3, and any height below 600 ends up as 1.
            scaleBar.StrokeThickness = Math.Max(outputHeight / 300, 1);
            // The stroke width stays fixed instead of following the image zoom.
            scaleBar.StrokeZoomWithImage = false;

            // User defaults apply only when an application context exists. Every default of the
            // scale bar's category is copied in turn, so the last match wins. The font size is set
            // again after the loop so the size from the output height always holds.
            if (ApplicationContext.Current != null)
            {
                // Try to find and apply the user default scale bar 
                foreach (var ge in Zenlelio.Micro.Application.ConfigurationManager.Instance.DefaultGraphics.Graphics)
                {
                    // Control default graphics (and skip the specific ones).
                    if (ge.Category == scaleBar.Category)
                    {
                        scaleBar.CopyRenderPropertiesFrom(ge);
                        scaleBar.Name = ge.Name;

                        // #2670: GraphicElementInfo
                        if (ge.Metadata.ElementInfo != null)
                        {
                            // Cloned so the new scale bar does not share the default's element
                            // info.
                            scaleBar.Metadata.ElementInfo = ge.Metadata.ElementInfo.Clone();
                        }
                    }
                }
            }

            // Fix font size at the end
            scaleBar.FontSize = (int)fontSize;

            return scaleBar;
        }


        /// <summary>
        /// Measures features with the accessor's display settings, then refreshes the graphics'
        /// data and bounds from the accessor.
        /// </summary>
        private static void UpdateMeasurements(ImageAccessor imageAccessor)
        {
            GraphicLayerCollection layerCollection = imageAccessor.GetLayers();
            FeatureMeasurer.Measure(imageAccessor, layerCollection, imageAccessor.Metadata.DisplaySetting);

            GraphicsHelper.UpdateDataFrom(layerCollection, imageAccessor);
            GraphicsHelper.UpdateImageAccessorBounds(layerCollection, new SubsetBounds[] { imageAccessor.Bounds });
        }

        #region Nested type: Image2dViewWithNoZoomBounds
        /// <summary>
        /// Used only by Render. Reporting a minimum zoom of 0, whatever value is passed in, leaves
        /// auto-zoom with no lower limit.
        /// </summary>
        private class Image2dViewWithNoZoomBounds : Image2dViewModel
        {
            protected override double AdjustMinZoom(double minZoom)
            {
                return 0.0;
            }
        }
        #endregion
    }
}
