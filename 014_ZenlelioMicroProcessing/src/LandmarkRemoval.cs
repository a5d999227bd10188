/*
 * Suppresses spheroidal landmarks in a 3D image in two tiled passes per view. ExecuteCore runs an
 * internal LocalExtrema detection unless ExtremaLocations was supplied, then hands the locations
 * to a composer that drives the core processing. The detector's settings are exposed through
 * forwarding properties. For each view, ExecuteImageAccessor3d builds landmark contexts from that
 * view's locations. In the first pass every tile gathers intensities, which are summed into the
 * shared contexts under a lock. The contexts are then filtered by Strength, and the second pass
 * works with the remaining ones.
 */
using System.Collections.Generic;
using System.Windows;
using Zenlelio.Micro;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Vector = Zenlelio.Micro.Processing.Numerics.Vector;

namespace Zenlelio.Micro.Processing
{
    [Function("LandmarkRemoval", "This function attempts to segment out spheroidal landmarks in a multi view image.")]
	public class LandmarkRemoval : ImageProcessingFunction1In1Out, IDynamicMetadata
	{
		public LandmarkRemoval()
		{
			// The detector is created first because Sigma, DeltaSigma, LogCurvature,
			// SmoothingPrior and DetectMinima read and write its settings.
			this.localExtrema = new LocalExtrema();
			this.Metadata.Add(new FunctionPropertyMetadata("DetectMinima"));
			this.Metadata.Add(new FunctionPropertyMetadata("SmoothingPrior"));
			this.Metadata.Add(new FunctionPropertyMetadata("LogCurvature", new RangeMetadata(-5, 3, 0.1)));
			this.Metadata.Add(new FunctionPropertyMetadata("Sigma", new RangeMetadata(0.45, 10, 0.01, 0.1)));
			this.Metadata.Add(new FunctionPropertyMetadata("DeltaSigma", new RangeMetadata(-2, 2, 0.01, 0.1)));
			this.Metadata.Add(new FunctionPropertyMetadata("Strength", new RangeMetadata(0, 1, 0.01, 0.1)));
			this.Metadata.Add(new FunctionPropertyMetadata("Radius", new RangeMetadata(1, 30, 0.1, 1)));
			this.Metadata.Add(new FunctionPropertyMetadata("Scale", new RangeMetadata(1, 10, 0.1, 1)));
			this.Metadata.Add(new FunctionPropertyMetadata("ShellThickness", new RangeMetadata(1, 10, 0.01, 0.1)));
			this.CanRoiProcessing = false;
			this.Sigma = this.localExtrema.Sigma;
			this.DeltaSigma = this.localExtrema.DeltaSigma;
			this.strength = 0.6;
			this.radius = 10;
			this.scale = 2;
			this.shellThickness = 1.5;
			// A ratio of 1 applies no correction until ExecuteImageAccessor3d finds X, Y and Z
			// scaling.
			this.scaleRatio = 1;
			this.LogCurvature = 0;
			this.SmoothingPrior = SmoothingPrior.DifferenceOfGaussians;
			this.UseDirtyHandling = false;
			this.UseTiling = true;
			this.BlockMode = Image3dTileMode.TileWithMargins;
			return;
		}

		[FunctionProperty]
		public double Sigma
		{
			get
			{
				return this.localExtrema.Sigma;
			}
			set
			{
				this.localExtrema.Sigma = value;
				return;
			}
		}

		[FunctionProperty]
		public double DeltaSigma
		{
			get
			{
				return this.localExtrema.DeltaSigma;
			}
			set
			{
				this.localExtrema.DeltaSigma = value;
				return;
			}
		}

		[FunctionProperty]
		public double LogCurvature
		{
			get
			{
				return this.localExtrema.LogCurvature;
			}
			set
			{
				this.localExtrema.LogCurvature = value;
				return;
			}
		}

		[FunctionProperty]
		public SmoothingPrior SmoothingPrior
		{
			get
			{
				return this.localExtrema.SmoothingPrior;
			}
			set
			{
				this.localExtrema.SmoothingPrior = value;
				return;
			}
		}

		[FunctionProperty]
		public bool DetectMinima
		{
			get
			{
				return this.localExtrema.DetectMinima;
			}
			set
			{
				this.localExtrema.DetectMinima = value;
				return;
			}
		}

		/// <summary>
		/// Locations set before a run are used as they are and detection is skipped. There is one
		/// array per view, consumed in order.
		/// </summary>
		public List<Vector[]> ExtremaLocations
		{
			get
			{
				return this.extremaLocations;
			}
			set
			{
				this.extremaLocations = value;
				return;
			}
		}

		[FunctionProperty]
		public double Strength
		{
			get
			{
				return this.strength;
			}
			set
			{
				this.strength = value;
				return;
			}
		}

		[FunctionProperty]
		public double Radius
		{
			get
			{
				return this.radius;
			}
			set
			{
				this.radius = value;
				return;
			}
		}

		[FunctionProperty]
		public double Scale
		{
			get
			{
				return this.scale;
			}
			set
			{
				this.scale = value;
				return;
			}
		}

		[FunctionProperty]
		public double ShellThickness
		{
			get
			{
				return this.shellThickness;
			}
			set
			{
				this.shellThickness = value;
				return;
			}
		}

		public virtual void UpdateMetadata()
		{
			this.UpdateSmoothingMetadata();
		}

		public override ProgressInfo GetProgressInfo()
		{
			// Copied to a local because ExecuteCore clears the field when it finishes, which could
			// otherwise happen between the null check and the call.
			ImageProcessingFunction.FunctionComposer functionComposer = this.composer;
			ProgressInfo progressInfo = base.GetProgressInfo();
			if (functionComposer == null)
			{
				return progressInfo;
			}
			return functionComposer.GetProgressInfo(progressInfo);
		}

		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			return new LandmarkRemoval3d().SupportsInputPixelType(pixelType);
		}

		protected override void PreExecuteOverride()
		{
			// Forced to 3D before the base preparation runs, because the work is done per 3D view.
			base.ProcessingDimension = ImageDimension.ThreeDimensional;
			base.PreExecuteOverride();
			return;
		}

		protected override void ExecuteCore()
		{
			// A nested call made while the composer runs the core goes straight to the base
			// processing instead of starting a new detection.
			if (this.composer != null && this.composer.IsRunningCore)
			{
				base.ExecuteCore();
				return;
			}
			this.composer = new ImageProcessingFunction.FunctionComposer(this);
			try
			{
				// Progress is split so that detection takes 0.7 and the core 0.3; with supplied
				// locations the core gets all of it.
				double remainingPortion = 1.0;
				if (this.extremaLocations == null)
				{
					this.localExtrema.Input = base.Input;
					this.localExtrema.Dimension3rd = ThirdProcessingDimension.All;
					this.localExtrema.CreatePositionList = true;
					this.composer.ExecuteSubFunction(this.localExtrema, 0.7);
					remainingPortion = 0.3;
					this.extremaLocations = this.localExtrema.ExtremaLocations;
				}
				this.subsetIndex = 0;
				try
				{
					this.composer.ExecuteCoreFunction(remainingPortion);
				}
				finally
				{
					// A value of 0.3 marks that the locations came from this run's detection. They are
					// dropped so the next run detects again, while supplied locations are kept.
					if (remainingPortion == 0.3)
					{
						this.extremaLocations = null;
					}
				}
			}
			finally
			{
				// Cleared even on failure, so GetProgressInfo falls back to the base progress and
				// the next ExecuteCore builds a new composer.
				this.composer = null;
			}
			return;
		}

		protected override void ExecuteImageAccessor3d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
		{
			// Each pass gets half of this view's share of 0.3; with 3 loops that is 0.05 per pass.
			double portion = 0.3 / base.TotalLoopCount / 2;
			if (inputImageAccessor.Container != null)
			{
				UnitItem scaleX = inputImageAccessor.Container.Metadata.Scaling["X"];
				UnitItem scaleY = inputImageAccessor.Container.Metadata.Scaling["Y"];
				UnitItem scaleZ = inputImageAccessor.Container.Metadata.Scaling["Z"];
				if (scaleX != null && scaleY != null && scaleZ != null)
				{
					// The ratio is the mean in-plane scale over the Z scale. X = Y = 0.2 and Z =
					// 1.0 give 0.2, so a Scale of 2 reaches the tiles as 0.4. A Z of 0 gives 1,
					// and missing scaling keeps the previous ratio.
					this.scaleRatio = ((scaleZ.Value != 0) ? ((scaleX.Value + scaleY.Value) / (2 * scaleZ.Value)) : 1);
				}
			}
			// Takes the next view's locations, so after subsetIndex is reset, extremaLocations
			// needs at least as many entries as there are calls.
			this.currentLandmarkContexts = new LandmarkRemoval3d.LandmarkContextCollection(this.extremaLocations[this.subsetIndex++]);
			this.currentPass = 1;
			this.composer.ExecuteImageAccessor3dArray(new ImageAccessor[] { inputImageAccessor }, new ImageAccessor[] { outputImageAccessor }, portion);
			this.currentPass = 2;
			// Pass 1 has summed the tile results into the contexts; they are now filtered by
			// Strength, and pass 2 works only on what remains.
			this.currentLandmarkContexts = this.currentLandmarkContexts.Filter(this.strength);
			this.composer.ExecuteImageAccessor3dArray(new ImageAccessor[] { inputImageAccessor }, new ImageAccessor[] { outputImageAccessor }, portion);
			return;
		}

		protected override void Execute3d(Image3d input3d, Image3d output3d, BlockContext tileContext)
		{
			output3d.InitializeFrom(input3d, Image3dInitializeModes.OnlyInformation | 
                Image3dInitializeModes.AllocatePlanes);
			LandmarkRemoval3d removal3d = new LandmarkRemoval3d();
			// Each tile gets its own copy without intensities, so what it gathers in pass 1 is
			// only its own share and can be added to the shared contexts.
			removal3d.LandmarkContexts = this.currentLandmarkContexts.CloneWithoutIntensities();
			removal3d.CurrentPass = this.currentPass;
			removal3d.BlockContext = tileContext;
			removal3d.ShellThickness = this.shellThickness;
			removal3d.Scale = this.scale * this.scaleRatio;
			removal3d.Radius = this.radius;
			removal3d.ExecuteSite = base.ExecuteSite;
			removal3d.Execute(input3d, output3d);
			removal3d.ExecuteSite = null;
			if (removal3d.CurrentPass == 1)
			{
				object obj = this.lockObj;
				// Tiles may finish concurrently, so summing into the shared contexts is serialized
				// on lockObj.
				lock (obj)
				{
					this.currentLandmarkContexts.Sum(removal3d.LandmarkContexts);
				}
			}
		}

		/// <summary>
		/// Shows Sigma only for Gaussian, both Sigma and DeltaSigma for difference of Gaussians,
		/// and neither for None; other priors leave visibility unchanged.
		/// </summary>
		private void UpdateSmoothingMetadata()
		{
			switch (this.SmoothingPrior)
			{
                case SmoothingPrior.Gaussian:
					this.Metadata["Sigma"].Visibility = Visibility.Visible;
					this.Metadata["DeltaSigma"].Visibility = Visibility.Collapsed;
					break;
                case SmoothingPrior.DifferenceOfGaussians:
					this.Metadata["Sigma"].Visibility = Visibility.Visible;
					this.Metadata["DeltaSigma"].Visibility = Visibility.Visible;
					break;
                case SmoothingPrior.None:
					this.Metadata["Sigma"].Visibility = Visibility.Collapsed;
					this.Metadata["DeltaSigma"].Visibility = Visibility.Collapsed;
					break;
			}
			return;
		}

		private object lockObj = new object();

		private ImageProcessingFunction.FunctionComposer composer;

		private LocalExtrema localExtrema;

		private List<Vector[]> extremaLocations;

		/// <summary>
		/// Rebuilt for every view; holds the per-landmark state shared by all tiles of a pass.
		/// </summary>
		private LandmarkRemoval3d.LandmarkContextCollection currentLandmarkContexts;

		private int currentPass;

		private double strength;

		private double radius;

		private double scale;

		private double shellThickness;

		private double scaleRatio;

		/// <summary>
		/// Index into extremaLocations of the next view to process.
		/// </summary>
		private int subsetIndex;
	}
}
