/*
 * A graphic element that draws a shapes collection through a RegionVisualWBM bitmap and reports
 * which shapes lie under a point. RenderCore picks a viewport and sizes the bitmap from viewport
 * times scale, capped at MaxBitmapSize per side unless an override size is locked. It passes
 * viewport and size to the region visual before that renders. Highlight calls key shapes by
 * (shapesID, shapeID) pairs as ShapeIdentifier, and RegionHitTest raises ShapeHit for each hit
 * shape while the handler keeps ContinueHitTest true. Changes to this element do not mark the
 * document modified.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{ 
	public class ShapeGraphics : GraphicElement
	{
		public event EventHandler<ShapeHitEventArgs> ShapeHit;

		/// <summary>
		/// ShapeWasHit is true when either the shape or the shapes collection is set; a handler
		/// sets ContinueHitTest to false to stop further callbacks.
		/// </summary>
		public class ShapeHitEventArgs : EventArgs
		{
			public ShapeHitEventArgs(IShapes shapesHit, IShape shapeHit, bool continueHitTest)
			{
				this.ShapeHit = shapeHit;
				this.ShapesHit = shapesHit;
				this.ContinueHitTest = continueHitTest;
			}

			public bool ShapeWasHit
			{
				get
				{
					return this.ShapeHit != null || this.ShapesHit != null;
				}
			}

			public IShape ShapeHit
			{
				get;
				private set;
			}

			public IShapes ShapesHit
			{
				get;
				private set;
			}

			public bool ContinueHitTest
			{
				get;
				set;
			}
		}

		private RegionVisualWBM regionVisual = new RegionVisualWBM(96, 96);
		private Rect containerViewport = Rect.Empty;

		private const int MaxBitmapSize = 2048;
		/// <summary>
		/// This is the size until RenderCore or SetBitmapSize replaces it; while bitmapSizeLocked
		/// is true, only SetBitmapSizeOverride changes it.
		/// </summary>
		private int bitmapWidth = 800;
		private int bitmapHeight = 600;
		private bool bitmapSizeLocked;

		public ShapeGraphics()
			: this("ShapeGraphics")
		{
		}

		protected ShapeGraphics(string category)
			: base(category)
		{
			this.SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.None));

			// Changes to this overlay do not mark the document as modified.
			this.DoesModificationAffectDocumentSaving = false;
		}

		public Rect ContainerViewport
		{
			get
			{
				return containerViewport;
			}
			set
			{
				if (containerViewport != value)
				{
					containerViewport = value;
					OnVisualPropertyChanged("ContainerViewport");
				}
			}
		}

		public IShapesData Shapes
		{
			get
			{
				IShapesData result;
				regionVisual.GetShapesCollection(out result);
				return result;
			}
			set
			{
				regionVisual.SetShapesCollection(value);
				OnVisualPropertyChanged("Shapes");
			}
		}

		public int BitmapWidth
		{
			get
			{
				return this.bitmapWidth;
			}
		}

		public int BitmapHeight
		{
			get
			{
				return this.bitmapHeight;
			}
		}

		/// <summary>
		/// Returns false and changes nothing while an override is locked, so RenderCore then keeps
		/// using the override size.
		/// </summary>
		public bool SetBitmapSize(int w, int h)
		{
			if (!bitmapSizeLocked)
			{
				bitmapWidth = w;
				bitmapHeight = h;
				return true;
			}

			return false;
		}

		public void SetBitmapSizeOverride(int w, int h)
		{
			bitmapWidth = w;
			bitmapHeight = h;
			bitmapSizeLocked = true;
		}

		/// <summary>
		/// Unlocks without restoring a size, so the next render replaces the override size.
		/// </summary>
		public void ClearBitmapSizeOverride()
		{
			bitmapSizeLocked = false;
		}

		public void AddHilite(int shapesID, int shapeID, HiLiteMode hiliteMode)
		{
			this.AddHilite(shapesID, shapeID, hiliteMode, null);
		}

		public void AddHilite(int shapesID, int shapeID, HiLiteMode hiliteMode, object arguments)
		{
			ShapeIdentifier id = new ShapeIdentifier { ShapeId = shapeID, ShapesId = shapesID };
			regionVisual.AddHilite(id, hiliteMode, arguments);
		}

		public Tuple<HiLiteMode, object> GetHilite(int shapesId, int shapeId)
		{
			return regionVisual.GetHilite(new ShapeIdentifier { ShapeId = shapeId, ShapesId = shapesId });
		}

		public bool RemoveHilite(int shapesId, int shapeId)
		{
			return regionVisual.RemoveHilite(new ShapeIdentifier { ShapeId = shapeId, ShapesId = shapesId });
		}

		public void ClearHilite()
		{
			regionVisual.ClearHilite();
		}

		public void RegionHitTest(Point pt)
		{
			if (ShapeHit != null)
			{
				// With no subscribers, no hit test runs at all.
				regionVisual.RegionsHitTest(pt, ShapeHitCallback);
			}
		}

		protected override HandleCollection GetHandlesCore()
		{
			return new HandleCollection { new Handle(this, 0, null, Cursors.Arrow) };
		}

		protected override GraphicElementText EnableAndReturnCustomTextCore(bool enable)
		{
			return null;
		}

		protected override void EnableIdTextCore(bool enable)
		{
		}

		protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
		{
			Rect viewport;
			// The render context's viewport takes precedence, containerViewport is the fallback,
			// and with neither one nothing is drawn.
			if (!renderContext.Viewport.IsEmpty)
				viewport = renderContext.Viewport;
			else if (!this.containerViewport.IsEmpty)
				viewport = this.containerViewport;
			else
				return;

			// Rounds to the nearest pixel, e.g. width 333 at scale 1.5 gives (int)(499.5 + 0.5) =
			// 500.
			int w = (int)(viewport.Width * renderContext.Scale + 0.5);
			int h = (int)(viewport.Height * renderContext.Scale + 0.5);

			EnforceLimitsForBitmapSize(ref w, ref h);

			if (w <= 0 || h <= 0)
				return;

			// When the size is locked, this call is ignored and the region visual gets the
			// override size instead of w and h.
			this.SetBitmapSize(w, h);
			regionVisual.SetViewport(viewport);
			regionVisual.SetVisualRect(viewport);
			regionVisual.SetBitmapSize((uint)this.BitmapWidth, (uint)this.BitmapHeight);
			regionVisual.RenderRegions(drawingContext);
		}

		protected override bool QueryNewRenderOnScaleChangeCore(double oldScale, double newScale, bool isControlSelected)
		{
			return true;
		}

		protected override bool QueryNewRenderOnViewportChangeCore(Rect oldViewport, Rect newViewport)
		{
			if (!newViewport.IsEmpty)
			{
				// Writes the field directly, so no ContainerViewport change is raised; an empty
				// new viewport keeps the previous one.
				this.containerViewport = newViewport;
			}

			return true;
		}

		private static void EnforceLimitsForBitmapSize(ref int w, ref int h)
		{
			if (w > MaxBitmapSize || h > MaxBitmapSize)
			{
				// Scales both sides by one factor so the larger side becomes MaxBitmapSize, e.g.
				// 4096 x 1024 gives factor 0.5 and a size of 2048 x 512.
				double factor = MaxBitmapSize / (double)Math.Max(w, h);
				w = (int)(factor * w + 0.5);
				h = (int)(factor * h + 0.5);
			}
		}

		private bool ShapeHitCallback(IShapes shapes, IShape shape)
		{
			if (ShapeHit != null)
			{
				ShapeHitEventArgs shapeHitEventArgs = new ShapeHitEventArgs(shapes, shape, true);
				this.ShapeHit(this, shapeHitEventArgs);

				return shapeHitEventArgs.ContinueHitTest;
			}

			// With no subscriber, the callback returns false, which stops the hit test.
			return false;
		}

	}
}
