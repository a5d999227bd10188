/*
 * Draws a background bitmap and its graphic overlay layers into a frozen bitmap, and gathers the
 * overlay layers that apply to a region of an image document. Render first sizes a
 * RenderTargetBitmap from RenderInfo. It then builds a DrawingVisual that paints the background
 * and each layer at its opacity, and shifts and scales the ROI onto that bitmap. The layer helpers
 * combine the document-level layers with the layers of every metadata node inside the bounds. The
 * measuring variant then updates those layers from an ImageAccessor.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Graphics;
using CyriTix;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Analyzing.InteractiveMeasurement;
using System.Windows.Media.TextFormatting;

namespace Zenlelio.Micro.Processing
{
	internal static class RenderUtils
	{
		public static BitmapSource Render(RenderInfo renderInfo)
		{
			// The target is created before the visual for a reason. When OutputBitmapSize is
			// empty, it throws for a null BackGround, which the visual's scale calculation would
			// otherwise dereference.
			RenderTargetBitmap renderTarget = CreateRenderTargetBitmap(renderInfo);
			DrawingVisual dvisual = CreateDrawingVisual(renderInfo);
			renderTarget.Render(dvisual);
			// Freezing makes the result read-only, so it can be used from threads other than the
			// one that rendered it.
			renderTarget.Freeze();
			return renderTarget;
		}

		public static GraphicLayerCollection GetGraphicLayersForBounds(ImageDocument imageDocument, SubsetBounds bounds)
		{
			GraphicLayerCollection imageLayers = imageDocument.Metadata.Layers;
			GraphicLayerCollection subsetLayers = GetLayersForSubsetBounds(imageDocument, bounds);
			if (imageLayers != null)
			{
				// Merging happens on the clones, not on the collections held by the document
				// metadata.
				imageLayers = imageLayers.Clone();
			}
			if (subsetLayers != null)
			{
				subsetLayers = subsetLayers.Clone();
			}
			if (imageLayers != null && subsetLayers != null)
			{
				// Document-level layers come first and the subset layers are merged into them.
				// With only one source, that one is returned, and null is returned when neither
				// has layers.
				imageLayers.Merge(subsetLayers);
				return imageLayers;
			}
			return imageLayers ?? subsetLayers;
		}

		public static GraphicLayerCollection GetLayersForSubsetBoundsAndMeasure(ImageDocument imageDocument, ImageAccessor imageAccessor)
		{
			GraphicLayerCollection layers = GetGraphicLayersForBounds(imageDocument, imageAccessor.Bounds);
			// With no layers, nothing is measured or updated.
			if (layers == null)
				return layers;
			FeatureMeasurer.Measure(imageAccessor, layers, imageAccessor.Metadata.DisplaySetting);
			GraphicsHelper.UpdateDataFrom(layers, imageAccessor);
			if (imageAccessor != null && imageAccessor.FirstPixelSubBlock != null)
			{
				// Layer bounds are updated from the bounds of the accessor's first pixel sub-block
				// only.
				GraphicsHelper.UpdateImageAccessorBounds(layers, new SubsetBounds[] { imageAccessor.FirstPixelSubBlock.Bounds });
			}
			return layers;
		}

		/// <summary>
		/// Merges the layers of all metadata nodes that lie within the given subset bounds.
		/// </summary>
		/// <param name="imageDocument"></param>
		/// <param name="bounds"></param>
		/// <returns>the merged layers or null if no node has layers</returns>
		static GraphicLayerCollection GetLayersForSubsetBounds(ImageDocument imageDocument, SubsetBounds bounds)
		{
			ImageMetadataNodeCollection subset = imageDocument.Metadata.MetadataNodes.GetSubset(bounds);
			GraphicLayerCollection mergedLayers = null;
			foreach (ImageMetadataNode node in subset)
			{
				// Nodes without layers, or with an empty layer collection, are skipped. The result
				// is therefore created only by the first node that contributes, and stays null
				// otherwise.
				if (node.HasLayers && node.Layers.Count > 0)
				{
					if (mergedLayers == null)
						mergedLayers = new GraphicLayerCollection();
					mergedLayers.Merge(node.Layers);
				}
			}
			return mergedLayers;
		}

		private static DrawingVisual CreateDrawingVisual(RenderInfo renderInfo)
		{
			DrawingVisual visual = new DrawingVisual();
			using (DrawingContext dc = visual.RenderOpen())
			{
				// Render the background image at ROI size
				if (renderInfo.BackGround != null) // The bitmap could be null if we only want the graphics
					dc.DrawImage(renderInfo.BackGround, renderInfo.ROI);

				RenderContext renderingContext = new RenderContext()
				{
					Viewport = renderInfo.ROI,
					Scale = renderInfo.Zoom
				};

				// Each layer's opacity is pushed before its elements render and popped after, so
				// it applies to that layer alone.
				foreach (GraphicLayer gl in renderInfo.GraphicLayers)
				{
					dc.PushOpacity(gl.Opacity);
					foreach (GraphicElement ge in gl.Elements)
						ge.Render(dc, renderingContext);
					dc.Pop();
				}
			} // Close the DrawingContext 

			// Place the visual so the upper left is at 0,0
			visual.Offset = new Vector(-renderInfo.ROI.Left * renderInfo.Zoom,
				-renderInfo.ROI.Top * renderInfo.Zoom);

			// The scale maps ROI units onto output pixels; a 1000-unit-wide ROI with a 500-pixel
			// output width gives scaleX 0.5. Without OutputBitmapSize, the background's pixel size
			// is the target, matching CreateRenderTargetBitmap.
			double scaleX, scaleY;
			System.Drawing.Size outputSize = renderInfo.OutputBitmapSize;
			if (!outputSize.IsEmpty)
			{
				scaleX = renderInfo.OutputBitmapSize.Width / renderInfo.ROI.Width;
				scaleY = renderInfo.OutputBitmapSize.Height / renderInfo.ROI.Height;
			}
			else
			{
				scaleX = renderInfo.BackGround.PixelWidth / renderInfo.ROI.Width;
				scaleY = renderInfo.BackGround.PixelHeight / renderInfo.ROI.Height;
			}
			// No transform is set when both factors are exactly 1.
			if (scaleX != 1.0 || scaleY != 1.0)
				visual.Transform = new ScaleTransform(scaleX, scaleY, 0, 0);

			return visual;
		}

		private static RenderTargetBitmap CreateRenderTargetBitmap(RenderInfo renderInfo)
		{
			int renderBitmapWidth, renderBitmapHeight;
			RenderTargetBitmap renderTarget;

			if (!renderInfo.OutputBitmapSize.IsEmpty)
			{
				renderBitmapWidth = renderInfo.OutputBitmapSize.Width;
				renderBitmapHeight = renderInfo.OutputBitmapSize.Height;
			}
			else
			{
				if (renderInfo.BackGround == null)
					throw new ArgumentException("BackGround must be valid (if no OutputBitmapSize is given)");

				renderBitmapWidth = renderInfo.BackGround.PixelWidth;
				renderBitmapHeight = renderInfo.BackGround.PixelHeight;
			}
			// At 96 DPI one device-independent unit equals one pixel, and RenderTargetBitmap
			// accepts only Pbgra32.
			renderTarget = new RenderTargetBitmap(renderBitmapWidth, renderBitmapHeight, 96, 96, PixelFormats.Pbgra32);
			return renderTarget;
		}

		#region RenderInfo class
		/// <summary>
		/// Inputs for Render. BackGround may be null only when OutputBitmapSize is set. Zoom scales
		/// both the ROI offset and the RenderContext. Every entry of GraphicLayers is enumerated.
		/// </summary>
		public class RenderInfo
		{
			private BitmapSource backGround;
			private Rect roi;
			private GraphicLayerCollection glc;
			private double zoom;
			private System.Drawing.Size outputSize;

			public BitmapSource BackGround
			{
				get { return backGround; }

				set { backGround = value; }
			}


			public double Zoom
			{
				get { return zoom; }

				set { zoom = value; }
			}

			public System.Drawing.Size OutputBitmapSize
			{
				get { return outputSize; }

				set { outputSize = value; }
			}

			public Rect ROI
			{
				get { return roi; }

				set { roi = value; }
			}

			public GraphicLayerCollection GraphicLayers
			{
				get { return glc; }

				set { glc = value; }
			}

		}
		#endregion
	}
}
