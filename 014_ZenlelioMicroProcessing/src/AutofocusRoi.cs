/*
 * Finds a rectangle of the requested size in an input image document that suits autofocus.
 * ExecuteCore reads a single 2D image, passes it to AutofocusRoi2d.Find and stores the result in
 * the roi field. PostExecuteOverride runs only when there was no error. It then replaces any
 * earlier RoiGraphics in the first graphic layer of the document with one built from that field.
 * PreExecuteOverride rejects a missing input and negative sizes before any work is done.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// Finds autofocus ROI by maximizing the focus measure, and registers a corresponding <see cref="GraphicElement"/> in the
	/// graphic layers of the metadata of the input document.
	/// </summary>
	[Function("AutofocusRoi")]
	class AutofocusRoi : FunctionBase
	{
		public AutofocusRoi()
		{
			RoiHeight = 512;
			RoiWidth = 512;
		}

		[FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
		public ImageDocument Input { get; set; }

		[FunctionProperty]
		[DefaultValue(512)]
		[ValueRange(true, MinInclusive = 1, MaxInclusive = 1024, SmallStep = 1)]
		public int RoiHeight { get; set; }

		[FunctionProperty]
		[ValueRange(true, MinInclusive = 1, MaxInclusive = 1024, SmallStep = 1)]
		[DefaultValue(512)]
		public int RoiWidth { get; set; }

		protected override void ExecuteCore()
		{
			var bounds = Input.Bounds.Clone();
			// Every dimension reported by the bounds is shrunk to size 1, so the accessor yields
			// one image.
			foreach (ImageDimension dim in bounds.GetContainedDimensions(onlyIndependentDimensionts: false))
			{
				bounds.SetSize(dim, 1);
			}

			using (var accessor = Input.CreateAccessor(bounds))
			{
				var image2dFactory = new Image2dFactory
				                     {
				                     	PixelComponentExtractor = NonSplittingComponentExtractor.Instance
				                     };
				           
			
				// Single throws unless the factory returns exactly one image.
				using (Image2d input = image2dFactory.CreateInputImages(accessor, AutofocusRoi2d.SupportsPixelType, Image2dBorder.Empty).Single())
				{
					roi = AutofocusRoi2d.Find(input, new System.Windows.Size(RoiWidth, RoiHeight));
				}
			}
		}

		protected override void PostExecuteOverride()
		{
			if (LastError == null)
			{
				ImageMetadataStore metadata = Input.Metadata;
				// The first existing layer is used whatever its usage. An ROI layer is created
				// only when the document has no layers.
				GraphicLayer glayer = metadata.Layers.FirstOrDefault() ?? metadata.Layers.EnsureLayer(GraphicLayerUsage.ROI);
				glayer.Visibility = System.Windows.Visibility.Visible;
				// Removing the earlier ROI first means repeated runs leave exactly one ROI graphic
				// in the layer.
				glayer.Elements.Remove(element => element is RoiGraphics);
				glayer.Elements.Add(new RoiGraphics(roi));
			}
		}

		protected override void PreExecuteOverride()
		{
			if (Input == null)
			{
				throw ProcessingExceptionHelper.MissingInput(Name);
			}
			if (RoiWidth < 0)
			{
				throw ProcessingExceptionHelper.UnsupportedParameterValue(Name, "RoiWidth", RoiWidth);
			}
			if (RoiHeight < 0)
			{
				throw ProcessingExceptionHelper.UnsupportedParameterValue(Name, "RoiHeight", RoiHeight);
			}
		}

		/// <summary>
		/// This field is written by ExecuteCore and read by PostExecuteOverride.
		/// </summary>
		System.Windows.Int32Rect roi;

		private sealed class RoiGraphics : RectRoiGraphics
		{
			public RoiGraphics()
			{
			}

			/// <summary>
			/// The graphic is placed by its center. For example, X 100, Y 50, 512x512 gives a
			/// center of (356, 306).
			/// </summary>
			public RoiGraphics(System.Windows.Int32Rect roi1)
			{
				Width = roi1.Width;
				Height = roi1.Height;

				var r = roi1.ToRect();
				CenterX = .5 * (r.Left + r.Right);
				CenterY = .5 * (r.Top + r.Bottom);
			}
		}
	}
}
