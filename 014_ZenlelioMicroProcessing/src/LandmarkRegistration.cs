/*
 * Detects bead-like extrema with the inherited LocalExtrema detection and turns their locations
 * into transformable items that align the views. GetTransformableItems can first thin the
 * locations by intensity. For 3D data with scaling correction allowed, it then compares the first
 * two location sets to estimate a scaling error and rebuilds the items with a corrected scale when
 * the change is large enough. Matching settings from SetMatchingParameters are pushed onto the
 * items only when they differ from the defaults. Processing runs only when no subset is set or the
 * subset fully covers the first input's bounds.
 */
using System.Collections.Generic;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Processing
{
    [Function("LandmarkRegistration", "This function registers the views in a multi view image by segmenting and aligning fiducials.")]
	public class LandmarkRegistration : LocalExtrema
	{
		/// <summary>
		/// Uses difference-of-Gaussians smoothing and zero curvature, always builds a position list
		/// because the extrema locations feed the items, and turns off ROI processing.
		/// </summary>
		public LandmarkRegistration()
		{
			this.Metadata.Add(new FunctionPropertyMetadata("RegisterDimension"));
			this.Metadata.Add(new FunctionPropertyMetadata("AllowScalingModification"));
			this.Metadata.Add(new FunctionPropertyMetadata("AllowIntensityFiltering", null, true));
			this.Metadata.Add(new FunctionPropertyMetadata("RegistrationSubset"));
			this.pointMatchingParameters = new PointMatchingParameters();
			this.SmoothingPrior = SmoothingPrior.DifferenceOfGaussians;
			this.LogCurvature = 0.0;
			this.CreatePositionList = true;
			this.CanRoiProcessing = false;
			return;
		}

		[FunctionProperty]
		public ImageDimension RegisterDimension
		{
			get
			{
				return this.registerDimension;
			}
			set
			{
				this.registerDimension = value;
				return;
			}
		}

		[FunctionProperty]
		public bool AllowScalingModification { get; set; }

		/// <summary>
		/// Stored in the inherited ExtremaInPositionList flag, which also decides whether
		/// GetTransformableItems filters the locations.
		/// </summary>
		[FunctionProperty]
		public bool AllowIntensityFiltering
		{
			get
			{
				return this.ExtremaInPositionList;
			}
			set
			{
				this.ExtremaInPositionList = value;
				return;
			}
		}

		[FunctionProperty]
		public string RegistrationSubset { get; set; }

		public TransformableItemsCollection RegisterItems { get; private set; }

		/// <summary>
		/// The default arguments equal the defaults in PointMatchingParameters, so a call with no
		/// arguments restores the state in which GetTransformableItems leaves the items' own
		/// matching settings alone.
		/// </summary>
		public void SetMatchingParameters(double distanceRatio = 10, double ransacInlierRatio = 0.8, double ransacTolerance = 0.025)
		{
			this.pointMatchingParameters.DistanceRatio = distanceRatio;
			this.pointMatchingParameters.RansacInlierRatio = ransacInlierRatio;
			this.pointMatchingParameters.RansacTolerance = ransacTolerance;
		}

		protected override TransformableItemsCollection GetTransformableItems(ImageDimension viewDimension, Vector inputScale)
		{
			// Without filtering, the scaling estimate below works on this unfiltered list.
			List<Vector[]> locationsArray = this.ExtremaLocations;
			if (this.ExtremaInPositionList)
			{
				int significantDimensionCount = (this.ProcessingDimension == ImageDimension.TwoDimensional) ? 2 : 3;
				// Both filtered sets are computed before the list is cleared, because both read
				// from it. The wider set replaces the locations, and the narrower one is kept only
				// for the scaling estimate.
				List<Vector[]> extremaLocationsTemporaryArray = LocalExtrema.AutoFilterExtremaLocationsArray(this.ExtremaLocations, 15000, 0.15, true, significantDimensionCount);
				if (this.AllowScalingModification)
				{
					locationsArray = LocalExtrema.AutoFilterExtremaLocationsArray(this.ExtremaLocations, 1000, 0.2, true, significantDimensionCount);
				}
				// The list is refilled in place rather than replaced, so the same list object now
				// holds the filtered locations.
				this.ExtremaLocations.Clear();
				foreach (Vector[] vector in extremaLocationsTemporaryArray)
				{
					this.ExtremaLocations.Add(vector);
				}
			}
			TransformableItemsCollection transformableItems = base.GetTransformableItems(viewDimension, inputScale);
			if (this.ExtremaLocations.Count > 1)
			{
				if (this.AllowScalingModification && this.ProcessingDimension != ImageDimension.TwoDimensional)
				{
					if (this.DiagnosticInfo)
					{
						LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Info, "Attempt to find correct scaling"));
					}
					TransformableItems transformableItems2 = new TransformableItems(null);
					transformableItems2.SetResolution(null, inputScale, inputScale.Min());
					transformableItems2.AppendPoints(locationsArray[0]);
					transformableItems2.AppendPoints(locationsArray[1]);
					// The last axis's scale bounds the values passed to the estimate: a scale of
					// 2.0 gives 0.2 and 20.
					double sizeMax = inputScale[inputScale.Length - 1];
					Vector scalingError = transformableItems2[1].Points.EstimateScalingError(transformableItems2[0].Points, sizeMax / 10.0, sizeMax * 10.0, 25);
					Vector newInputScale = inputScale * scalingError;
					// This is the summed absolute change over all axes. A Z scale moving from 2.0
					// to 2.4 gives 0.4, which is above 0.1, so the items are rebuilt. A change of
					// 0.05 keeps the first result.
					double diff = (newInputScale - inputScale).Absolute().Sum();
					if (diff > 0.1)
					{
						if (this.DiagnosticInfo)
						{
							string message = string.Format("Found new scaling, changing it from {0} to {1}", inputScale, newInputScale);
							LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Info, message));
						}
						transformableItems = base.GetTransformableItems(viewDimension, newInputScale);
					}
				}
				transformableItems.AdjustPointThreshold(this.DiagnosticInfo);
			}
			if (this.pointMatchingParameters.IsDefault)
			{
				return transformableItems;
			}
			transformableItems.SetPointParameters(this.pointMatchingParameters.DistanceRatio, this.pointMatchingParameters.RansacTolerance, this.pointMatchingParameters.RansacInlierRatio);
			return transformableItems;
		}

		protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
		{
			// Otherwise the call does nothing and the outputs are left as they are.
			if (this.subsetInfo == null || this.subsetInfo.CoversFully(inputImageAccessorArray[0].Bounds))
			{
				base.ExecuteImageAccessorArray(inputImageAccessorArray, outputImageAccessorArray);
			}
		}

		/// <summary>
		/// Holds the point matching settings; IsDefault compares all three with their defaults by
		/// exact equality.
		/// </summary>
		private class PointMatchingParameters
		{
			private const double DefaultDistanceRatio = 10.0;

			private const double DefaultRansacInlierRatio = 0.8;

			private const double DefaultRansacTolerance = 0.025;

			public PointMatchingParameters()
			{
				this.DistanceRatio = DefaultDistanceRatio;
				this.RansacInlierRatio = DefaultRansacInlierRatio;
				this.RansacTolerance = DefaultRansacTolerance;
			}
			public double DistanceRatio { get; set; }
			public double RansacInlierRatio { get; set; }
			public double RansacTolerance { get; set; }
			public bool IsDefault
			{
				get
				{
					return (this.DistanceRatio == DefaultDistanceRatio && 
                            this.RansacInlierRatio == DefaultRansacInlierRatio && 
                            this.RansacTolerance == DefaultRansacTolerance);
				}
			}
		}

		private CyriTix.SubsetInfo subsetInfo;

		private ImageDimension registerDimension;

		private PointMatchingParameters pointMatchingParameters;
	}
}
