/*
 * Measures the shape in GraphicElement against ImageAccessor. Selected features are sorted by the
 * measurement object that owns them, and each one is run by reflection on this instance's own copy
 * of that object. Every result adds a value, name, localized name, unit type and unit to lists
 * that callers read after measuring. Init copies the measurement objects and the name-to-method
 * table from FeatureManager, and each Measure call clears earlier results first unless told not
 * to. Geometric and extra features use a region built from the element's points, which are moved
 * into CoordinateSystem's axes when one is set. Intensity features use a copy of the region's
 * bounding box, shrunk so its longest side is at most MaxRegionSize and split into colour
 * components.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.InteractiveMeasurement {
	internal class IntMeasurer {
		/// <summary>
		/// Longest side, in pixels, of the image used for intensity features. A region 3000 wide
		/// and 1200 high is read at scale 1500 / 3000 = 0.5 into a 1500 × 600 image; one 1000 wide
		/// is read at full size.
		/// </summary>
		private const int MaxRegionSize = 1500;

		#region Data Members

		/// <summary>
		/// This instance's own measurement objects, one new instance per object FeatureManager
		/// offers; Find on this list picks the object for each feature group.
		/// </summary>
		private List<Measure2dBase> measureObjects = new List<Measure2dBase>();
		/// <summary>
		/// Feature name to the method that computes it, taken from FeatureManager by Init; only
		/// methods with no parameters are ever invoked.
		/// </summary>
		private Dictionary<string, MethodInfo> methodsDir = new Dictionary<string, MethodInfo>();
		/// <summary>
		/// Feature name to the object in measureObjects that owns its method, so a method runs on
		/// this instance's copy and not on FeatureManager's.
		/// </summary>
		private Dictionary<string, Measure2dBase> measureObjectsDir = new Dictionary<string, Measure2dBase>();

		/// <summary>
		/// Results for the current element, appended by the measuring methods in the order features
		/// are measured and cleared together by Reset; a feature whose method throws adds nothing.
		/// </summary>
		private List<string> featureNames = new List<string>();
		private List<string> localizedFeatureNames = new List<string>();
		private List<object> featureValues = new List<object>();
		private List<string> featureUnits = new List<string>();
		private List<MeasureUnitType> featureUnitTypes = new List<MeasureUnitType>();
		/// <summary>
		/// Set to metres by InvokeMeasure when the image's X scaling is a distance unit; Reset
		/// leaves it as it is.
		/// </summary>
		private MeasureUnit measureUnit;
		/// <summary>
		/// When true, features are measured only if the element intersects the image (see
		/// InvokeMeasure and MeasureImageData).
		/// </summary>
		private bool isIntersectionTestEnabled = true;

		#endregion Data Members

		#region Constructors

		/// <summary>
		/// Builds the measurement objects and lookup tables at once, so Measure can run straight
		/// after construction.
		/// </summary>
		public IntMeasurer() {
			this.Init();
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Shape whose features are measured; its category picks the selected features and its
		/// points give the region.
		/// </summary>
		public GraphicElement GraphicElement { get; set; }

		/// <summary>
		/// When set, element points are turned into this system's axes before any region is built.
		/// </summary>
		public CoordinateSystemGraphics CoordinateSystem { get; set; }

		public ImageAccessor ImageAccessor { get; set; }

		public Scaling Scaling { get; set; }

		public IList<string> FeatureNames {
			get { return this.featureNames; }
		}

		public IList<string> LocalizedFeatureNames {
			get { return this.localizedFeatureNames; }
		}

		public IList<object> FeatureValues {
			get { return this.featureValues; }
		}

		// Before calling this method, make sure that the measurement has been done.
		public IList<string> FeatureUnits {
			get { return this.featureUnits; }
		}

		// Before calling this method, make sure that the measurement has been done.
		public IList<MeasureUnitType> FeatureUnitTypes {
			get { return this.featureUnitTypes; }
		}

		public MeasureUnit MeasureUnit {
			get { return this.measureUnit; }
		}

		public bool IsIntersectionTestEnabled {
			get { return this.isIntersectionTestEnabled; }
			set { this.isIntersectionTestEnabled = value; }
		}

		#endregion Properties

		#region Public Methods

		/// <summary>
		/// Runs Init again to rebuild the measurement objects and tables from FeatureManager.
		/// </summary>
		public void Initialize() {
			this.Init();
		}

		public void Measure(FeatureHierarchy featureHierarchy) {
			this.Measure(featureHierarchy, true);
		}

		/// <summary>
		/// Passing reset false keeps earlier results, so features for several hierarchies can be
		/// gathered into one set of lists.
		/// </summary>
		public void Measure(FeatureHierarchy featureHierarchy, bool reset = true) {
			MeasurementFeatureInfoCollection selectedList =
				FeatureSelectionManager.Instance.GetSelectedFeatures(this.GraphicElement, featureHierarchy);

			this.Measure(selectedList, reset);
		}

		public void Measure(IList<FeatureHierarchy> featureHierarchies) {
			MeasurementFeatureInfoCollection selectedList =
				FeatureSelectionManager.Instance.GetSelectedFeatures(this.GraphicElement, featureHierarchies);

			this.Measure(selectedList);
		}

		public void Measure(IList<string> featureNames) {
			MeasurementFeatureInfoCollection selectedList =
				FeatureSelectionManager.Instance.GetSelectedFeatures(this.GraphicElement, featureNames);

			this.Measure(selectedList);
		}

		/// <summary>
		/// Measures the features the active feature selection document has selected for the
		/// element's category. The results stay empty when there is no element or its category is
		/// not among the available graphic elements.
		/// </summary>
		public void Measure() {
			this.Reset();

			GraphicElement element = this.GraphicElement;

			if (element == null) {
				return;
			}

			GraphicElementInfoCollection graphicElementInfos =
					FeatureSelectionManager.Instance.ActiveFeatureSelectionDocument.AvailableGraphicElements;

			if (!graphicElementInfos.Contains(element.Category)) {
				return;
			}

			// Works on a clone of the category's info, so the selection is read from a copy of the
			// document's entry.
			GraphicElementInfo graphicElementInfo = (GraphicElementInfo)graphicElementInfos[element.Category].Clone();

			MeasurementFeatureInfoCollection selectedValidFeatures = graphicElementInfo.SelectedFeatures.Features;

			this.Measure(selectedValidFeatures);
		}

		public void Measure(MeasurementFeatureInfo selectedFeatureInfo) {
			this.Measure(new MeasurementFeatureInfoCollection { selectedFeatureInfo });
		}

		public void Measure(MeasurementFeatureInfoCollection selectedValidFeatures) {
			// Times the measurement; the bool overload does the work and is told to reset first.
			var test = new TimingSection(this, 2, "Measure");
			this.Measure(selectedValidFeatures, true);
			test.Stop();
		}

		/// <summary>
		/// Returns ImageAnalyzer's profiles along the element for the accessor's document and
		/// bounds; a null accessor or any exception yields null.
		/// </summary>
		public double[][] MeasureProfile(ImageAccessor imageAccessor) {
			if (imageAccessor == null) {
				return null;
			}

			try {
				ImageAnalyzer profiler = new ImageAnalyzer();
				profiler.ImageDocument = imageAccessor.Container as ImageDocument;
				profiler.ImageAccessorBounds = imageAccessor.Bounds;
				profiler.ProfileGraphicElement = this.GraphicElement;
				profiler.AnalyzeProfile();
				return profiler.Profiles;
			} catch {
			}

			return null;
		}

		/// <summary>
		/// Same as the overload above but passes pixelDistance to the analyser. samplePoints is
		/// replaced only on success and is left untouched whenever null is returned.
		/// </summary>
		public double[][] MeasureProfile(ImageAccessor imageAccessor, int pixelDistance, ref System.Windows.Point[] samplePoints) {
			if (imageAccessor == null) {
				return null;
			}

			try {
				ImageAnalyzer profiler = new ImageAnalyzer();
				profiler.ImageDocument = imageAccessor.Container as ImageDocument;
				profiler.ImageAccessorBounds = imageAccessor.Bounds;
				profiler.PixelDistance = pixelDistance;
				profiler.ProfileGraphicElement = this.GraphicElement;
				profiler.AnalyzeProfile();
				samplePoints = profiler.SamplePoints;
				return profiler.Profiles;
			} catch {
			}

			return null;
		}

		/// <summary>
		/// Returns a default point at (0, 0) when there is no accessor; otherwise it measures the
		/// maximum position in the first region that SplitBinary produces.
		/// </summary>
		public System.Windows.Point MeasureLocalMaximumPosition(ImageAccessor imageAccessor) {
			if (imageAccessor == null) {
				return new System.Windows.Point();
			}

			Analyzer2dData data = new Analyzer2dData();
			data.SetImageSize(imageAccessor, 1);
			// im1 takes the accessor's R component at factor 1; im2 is added without a source.
			Image2d im1 = data.AddImage("im1", imageAccessor, ImageComponent.Red);
			Image2d im2 = data.AddImage("im2");

			Analyzer2dFunctions functions = new Analyzer2dFunctions(data);
			Functions2dImageToImage func1 = functions.FunctionsImageToImage;
			Functions2dImageToRegions func2 = functions.FunctionsImageToRegions;

			// Calculate sum of gradients of the image
			func1.GradientSum(im1);

			Measure2dIntensity measurer = new Measure2dIntensity();

			// Calculate binary
			Regions2d regions = data.AddRegions("regs1", 0);
			func2.SplitBinary(regions);
			// Only the first region is measured, and against im2 rather than im1.
			measurer.Region = regions[0];
			measurer.Image = im2;

			// Measure the maximum position
			measurer.IntensityMaximum();
			return measurer.IntensityMaximumPos();
		}

		/// <summary>
		/// Hands the caller's pathPoints list to PathSearcher together with the end points; nothing
		/// is returned from here.
		/// </summary>
		public void MeasureLowCostPath(ImageAccessor imageAccessor, System.Windows.Point startPoint, System.Windows.Point endPoint, IList<System.Windows.Point> pathPoints) {
			PathSearcher searcher = new PathSearcher();
			searcher.FindLowCostPath(imageAccessor, startPoint, endPoint, pathPoints);
		}
		/// <summary>
		/// Measures image-hierarchy features on the first Measure2dImage in measureObjects after
		/// giving it the accessor and element; earlier results are cleared first.
		/// </summary>
		public void MeasureImageData(ImageAccessor imageAccessor) {
			this.Reset();

			if (this.measureObjects == null) {
				return;
			}

			foreach (Measure2dBase baseMeasure in this.measureObjects) {
				Measure2dImage measure2dImage = baseMeasure as Measure2dImage;

				if (measure2dImage == null) {
					continue;
				}

				// Reduces to: test off, or element intersects the image; when neither holds, the
				// loop moves on to the next image measurer.
				if (!this.IsIntersectionTestEnabled ||
					(this.IsIntersectionTestEnabled && InteractiveMeasurementHelper.IntersectImage(imageAccessor, this.GraphicElement))) {
					measure2dImage.SetImage(imageAccessor, this.GraphicElement);

					// Walks all available Image features, not just selected ones, so every image
					// feature this measurer owns is reported.
					IEnumerable<AvailableMeasurementFeatureInfo> features = FeatureManager.Instance.AvailableFeaturesGroups[FeatureHierarchy.Image].Features;

					foreach (AvailableMeasurementFeatureInfo availableMeasurementFeatureInfo in features) {
						// Skips features with no known method or owner, and features owned by a
						// different measurement object.
						if (!this.methodsDir.ContainsKey(availableMeasurementFeatureInfo.Name) ||
							!this.measureObjectsDir.ContainsKey(availableMeasurementFeatureInfo.Name)) {
							continue;
						}

						MethodInfo methodInfo = this.methodsDir[availableMeasurementFeatureInfo.Name];
						Measure2dBase measure = this.measureObjectsDir[availableMeasurementFeatureInfo.Name];

						if (measure != measure2dImage) {
							continue;
						}

						// A throwing method adds to none of the lists.
						try {
							object result = methodInfo.Invoke(measure, null);
							this.featureValues.Add(result);
							this.featureNames.Add(availableMeasurementFeatureInfo.Name);
							this.localizedFeatureNames.Add(availableMeasurementFeatureInfo.NameLocalized);
							this.featureUnitTypes.Add(availableMeasurementFeatureInfo.MeasureUnitType);
							string unit = availableMeasurementFeatureInfo.MeasureUnitType == MeasureUnitType.User ?
								availableMeasurementFeatureInfo.UnitText : string.Empty;
							this.featureUnits.Add(unit);
						} catch (Exception) {
						}
					}

					// Stops after the first image measurer that passed the test, so any later one
					// is never used.
					break;
				}
			}
		}

		#endregion Public Methods

		/// <summary>
		/// Splits off a trailing channel suffix. For "Mean.Red", rgb becomes "Red" and "Mean" is
		/// returned; "A.B.Green" gives "A.B". A name with no dot comes back unchanged, rgb keeps
		/// its value, and null input returns null.
		/// </summary>
		private static string GetMethodNameFromFeatureInfo(MeasurementFeatureInfo selectedFeatureInfo, ref string rgb) {
			if (selectedFeatureInfo == null) {
				return null;
			}

			string name = selectedFeatureInfo.Name;
			string[] splits = name.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);

			if (splits.Length > 1) {
				rgb = splits[splits.Length - 1];
				name = name.Substring(0, name.Length - rgb.Length - 1);
			}

			return name;
		}

		/// <summary>
		/// Copies the pixels of bounds from the accessor's sub-blocks into buffer, at the scale
		/// that fits bounds into rect, while showing progress as an application job. Returns true
		/// when at least one block copied; an empty rect means the whole accessor and an empty
		/// clipRect means rect.
		/// </summary>
		private static bool CopyPixelsToBuffer(ImageAccessor imageAccessor, SubsetBounds bounds, Int32Rect sourceClipRect, System.IntPtr buffer, int bufferSize, int stride, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin) {
			int count = 0;

			if (rect.IsEmpty) {
				rect = new Int32Rect(0, 0, imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY);
			}

			if (clipRect.IsEmpty) {
				clipRect = rect;
			}

			// Uses the smaller axis ratio so the copy fits: bounds 3000 × 1200 into rect 1500 ×
			// 1500 gives min(0.5, 1.25) = 0.5.
			double scaleX = rect.Width / (double)bounds.SizeX;
			double scaleY = rect.Height / (double)bounds.SizeY;
			double scale = Math.Min(scaleX, scaleY);
			ImageSubBlockCollection blocks = imageAccessor.GetEffectiveCenterSubBlocks(ref bounds, origin, scale);


			if (blocks == null) {
				return false;
			}

			int blockCount = blocks.Count;

			if (blockCount < 1) {
				return false;
			}

			int progressMax = blockCount;
			double progress;
			int loop = 1;
			progress = loop / (double)progressMax;

			bool notCancelled = true;
			Exception exception = null;
			// The job reads progress and exception through closures, and its cancel delegate
			// clears notCancelled, which ends the loop before the next block.
			ProgressJob progressJob = ProgressJob.Create(delegate { return 100.0 * progress; }, delegate { return exception; }, delegate { notCancelled = false; });
			progressJob.Name = "MeasureDensitometricFeatures";
			progressJob.Message = "Measure Densitometric Features";
			ApplicationJobManager.Instance.Add(progressJob);

			double topScale = blocks[0].Scale;
			// Blocks with Scale above 1.5 times the larger of the first block's scale and the
			// wanted scale are skipped; a first block at 1 with scale 0.5 gives a limit of 1.5.
			topScale = Math.Max(topScale, scale) * 1.5;

			try {
				for (int idx = 0; notCancelled && idx < blockCount; idx++) {
					ImageSubBlock block = blocks[idx];

					if (block != null) {
						if (block.Scale > topScale) {
							continue;
						}

						bool copied = block.CopyPixelsToBuffer(bounds, Int32Rect.Empty, buffer, bufferSize, stride,
															pixelType, rect, clipRect, dataMapping, BoundsOrigin.Start);

						if (copied) {
							count++;
						}
					}

					// With four blocks, progress reads 25 % before the first copy and after it,
					// then 50, 75 and 100 %, because loop starts at 1 and is read before being
					// incremented.
					progress = loop++ /
								(double)progressMax;

					// Pumps UI messages so the progress job is redrawn and its cancel delegate can
					// run during the loop.
					DispatcherHelper.DoEvents();
				}
			} catch (Exception ex) {
				exception = ex;
				throw;
			} finally {
				ApplicationJobManager.Instance.Remove(progressJob);
			}

			return count > 0;
		}

		#region Private Methods

		/// <summary>
		/// Puts each selected feature into one collection: user-defined ones by their flag, the
		/// rest by which of the first intensity, geometric, image or extra measurer owns the name
		/// once its channel suffix is removed. Names with no owner go to otherFeatures; names owned
		/// by any other object are not added anywhere.
		/// </summary>
		private void GroupFeatures(MeasurementFeatureInfoCollection selectedValidFeatures, MeasurementFeatureInfoCollection userDefinedFeatures, MeasurementFeatureInfoCollection densitometricFeatures,
			MeasurementFeatureInfoCollection geometricFeatures, MeasurementFeatureInfoCollection imageFeatures, MeasurementFeatureInfoCollection otherFeatures) {
			Measure2dIntensity densitometric = (Measure2dIntensity)this.measureObjects.Find(T => T is Measure2dIntensity);
			Measure2dGeometric geometric = (Measure2dGeometric)this.measureObjects.Find(T => T is Measure2dGeometric);
			Measure2dImage image = (Measure2dImage)this.measureObjects.Find(T => T is Measure2dImage);
			Measure2dExtra extra = (Measure2dExtra)this.measureObjects.Find(T => T is Measure2dExtra);

			if (selectedValidFeatures == null) {
				return;
			}

			foreach (MeasurementFeatureInfo selectedFeatureInfo in selectedValidFeatures) {
				if (selectedFeatureInfo.IsUserDefined) {
					userDefinedFeatures.Add(selectedFeatureInfo);
					continue;
				}

				string rgb = string.Empty;
				string methodName = GetMethodNameFromFeatureInfo(selectedFeatureInfo, ref rgb);

				if (this.measureObjectsDir.ContainsKey(methodName)) {
					if (this.measureObjectsDir[methodName] == densitometric) {
						densitometricFeatures.Add(selectedFeatureInfo);
					} else if (this.measureObjectsDir[methodName] == geometric) {
						geometricFeatures.Add(selectedFeatureInfo);
					} else if (this.measureObjectsDir[methodName] == image) {
						imageFeatures.Add(selectedFeatureInfo);
					} else if (this.measureObjectsDir[methodName] == extra) {
						otherFeatures.Add(selectedFeatureInfo);
					}
				} else {
					otherFeatures.Add(selectedFeatureInfo);
				}
			}
		}

		/// <summary>
		/// Returns null when either argument is null, otherwise a new list; the input is not
		/// changed.
		/// </summary>
		private List<Point> TranformPoints(IList<Point> points, Transform transform) {
			if (points == null || transform == null) {
				return null;
			}

			List<Point> targetPoints = new List<Point>();

			foreach (Point pt in points) {
				targetPoints.Add(transform.Transform(pt));
			}

			return targetPoints;
		}

		/// <summary>
		/// Rebuilds the outer polygon and every inner polygon with at least one point through
		/// transform; returns null when the outer polygon yields no points.
		/// </summary>
		private Region2d TransformRegion(Region2d region, Transform transform) {
			if (region == null || transform == null) {
				return null;
			}

			Region2d newRegion = null;
			Point[] points = region.GetPolygon();
			List<Point> targetPoints = this.TranformPoints(points, transform);

			if (targetPoints != null && targetPoints.Count > 0) {
				newRegion = Regions2dOperations.CreateRegionFromPoints(targetPoints);

				if (region.InnerRegions != null) {
					foreach (Region2d innerRegion in region.InnerRegions) {
						Point[] innerPoints = innerRegion.GetPolygon();

						if (innerPoints != null && innerPoints.Length >= 1) {
							Region2d newInnerRegion = newRegion.Add();
							newInnerRegion.SetPolygon(this.TranformPoints(innerPoints, transform));
						}
					}
				}
			}

			return newRegion;
		}

		/// <summary>
		/// Returns one image per colour component holding the element's bounding box shrunk to
		/// MaxRegionSize, plus, through downSampleRegion, the region moved and scaled into that
		/// image's coordinates. The images are null when no region can be built or the copy fails;
		/// the region is null only in the first case.
		/// </summary>
		private Image2d[] CreateDownSampleImage(ImageAccessor imageAccessor, GraphicElement element, out Region2d downSampleRegion) {
			TimingSection test = new TimingSection(this, 1, "CreateDownSampleImage");

			Region2d originRegion = this.CreateRegion(element);

			if (originRegion == null) {
				downSampleRegion = null;
				test.Stop();
				return null;
			}

			double scale = 1.0;
			double length = Math.Max(originRegion.BoundWidth, originRegion.BoundHeight);

			if (length > MaxRegionSize) {
				scale = MaxRegionSize / length;
			}

			TransformGroup transform = new TransformGroup();
			// Moves the bounding box's top-left corner to (0, 0) before any scaling, so the scale
			// acts about the new origin.
			transform.Children.Add(new TranslateTransform(-originRegion.BoundLeft, -originRegion.BoundTop));

			// At scale exactly 1 only the translation is applied.
			if (Math.Abs(scale - 1.0) > double.Epsilon) {
				transform.Children.Add(new ScaleTransform(scale, scale));
			}

			downSampleRegion = this.TransformRegion(originRegion, transform);

			// Adding 0.5 before truncation rounds to the nearest pixel: 1201 × 0.5 + 0.5 = 601.
			Int32Rect downSampleRect = new Int32Rect(0, 0, (int)(originRegion.BoundWidth * scale + 0.5), (int)(originRegion.BoundHeight * scale + 0.5));

			using (Image2d image = new Image2d(downSampleRect.Width, downSampleRect.Height, imageAccessor.PixelType, true)) {
				image.BeginAccess();
				bool result;

				try {
					// Narrows a clone of the accessor's bounds to the region's bounding box, so
					// the accessor's own bounds stay as they were.
					SubsetBounds bounds = imageAccessor.Bounds.Clone();
					bounds.StartX = originRegion.BoundLeft;
					bounds.StartY = originRegion.BoundTop;
					bounds.SizeX = originRegion.BoundWidth;
					bounds.SizeY = originRegion.BoundHeight;

					// Maps the bounding box onto the smaller downSampleRect-sized target in the
					// buffer.
					result = imageAccessor.CopyPixelsToBuffer(bounds, Int32Rect.Empty, image.GetDataBuffer(), image.BufferSize,
											image.Stride, image.PixelType,
											new Int32Rect(0, 0, downSampleRect.Width, downSampleRect.Height), Int32Rect.Empty, null, BoundsOrigin.Start);

					test.Stop();
				} finally {
					image.EndAccess();
				}

				// The combined image is disposed when the using block ends; the caller disposes
				// the returned components.
				return result ? Image2d.SplitComponents(image) : null;
			}
		}

		/// <summary>
		/// Runs the groups in a fixed order (intensity, geometric, image, user-defined, other), so
		/// results appear in that order and not in selection order; reset false appends to earlier
		/// results.
		/// </summary>
		private void Measure(MeasurementFeatureInfoCollection selectedValidFeatures, bool reset) {
			if (reset) {
				this.Reset();
			}

			if (selectedValidFeatures == null || selectedValidFeatures.Count < 1) {
				return;
			}

			MeasurementFeatureInfoCollection userDefinedFeatures = new MeasurementFeatureInfoCollection();
			MeasurementFeatureInfoCollection densitometricFeatures = new MeasurementFeatureInfoCollection();
			MeasurementFeatureInfoCollection geometricFeatures = new MeasurementFeatureInfoCollection();
			MeasurementFeatureInfoCollection imageFeatures = new MeasurementFeatureInfoCollection();
			MeasurementFeatureInfoCollection otherFeatures = new MeasurementFeatureInfoCollection();

			GroupFeatures(selectedValidFeatures, userDefinedFeatures, densitometricFeatures, geometricFeatures, imageFeatures, otherFeatures);

			if (densitometricFeatures.Count > 0) {
				Measure2dIntensity densitometric = (Measure2dIntensity)this.measureObjects.Find(T => T is Measure2dIntensity);
				this.MeasureIntensityFeatures(densitometric, densitometricFeatures);
			}

			if (geometricFeatures.Count > 0) {
				Measure2dGeometric geometic = (Measure2dGeometric)this.measureObjects.Find(T => T is Measure2dGeometric);
				this.MeasureGeometricFeatures(geometic, geometricFeatures);
			}

			if (imageFeatures.Count > 0) {
				Measure2dImage image = (Measure2dImage)this.measureObjects.Find(T => T is Measure2dImage);
				this.MeasureImageFeatures(image, imageFeatures);
			}

			if (userDefinedFeatures.Count > 0) {
				this.MeasureUserDefinedFeatures(userDefinedFeatures);
			}

			if (otherFeatures.Count > 0) {
				this.MeasureOtherFeatures(otherFeatures);
			}
		}

		private void MeasureIntensityFeatures(Measure2dIntensity measure2dDensitometric, MeasurementFeatureInfoCollection selectedValidFeatures) {
			if (measure2dDensitometric == null || selectedValidFeatures == null || selectedValidFeatures.Count < 1) {
				return;
			}

			ImageAccessor imageAccessor = this.ImageAccessor;
			Region2d region = null;
			// The region returned here is in the downsampled image's coordinates, matching the
			// component images.
			Image2d[] downSampleImage = this.CreateDownSampleImage(imageAccessor, this.GraphicElement, out region);

			if (downSampleImage == null) {
				return;
			}

			this.MeasureDensitometricFeatures(downSampleImage, region, measure2dDensitometric, selectedValidFeatures);

			foreach (Image2d image in downSampleImage) {
				image.Dispose();
			}
		}

		/// <summary>
		/// Runs each intensity feature on the component that matches its channel suffix: Red on
		/// component 0, Green on 1, Blue on 2, and no suffix on the last. With a single-component
		/// image, every channel falls back to component 0.
		/// </summary>
		private void MeasureDensitometricFeatures(Image2d[] imageAccessor, Region2d region, Measure2dIntensity measure2dDensitometric, MeasurementFeatureInfoCollection selectedValidFeatures) {
			if (imageAccessor == null || region == null || measure2dDensitometric == null || selectedValidFeatures == null || selectedValidFeatures.Count < 1) {
				return;
			}

			// Disposes any image already on the measurer before this method sets its own.
			if (measure2dDensitometric.Image != null) {
				measure2dDensitometric.Image.Dispose();
				measure2dDensitometric.Image = null;
			}

			Image2d placeholderImage = new Image2d();
			measure2dDensitometric.Image = placeholderImage;
			measure2dDensitometric.Region = region;

			// Features are grouped per channel so the measurer's image is switched and reset once
			// per channel. A second selected feature with the same method and channel makes Add
			// throw outside the try block, and suffixes other than Red, Green or Blue are dropped.
			Dictionary<MethodInfo, MeasurementFeatureInfo> redMethodinfoFeatureInfoDic = new Dictionary<MethodInfo, MeasurementFeatureInfo>();
			Dictionary<MethodInfo, MeasurementFeatureInfo> greenMethodinfoFeatureInfoDic = new Dictionary<MethodInfo, MeasurementFeatureInfo>();
			Dictionary<MethodInfo, MeasurementFeatureInfo> blueMethodinfoFeatureInfoDic = new Dictionary<MethodInfo, MeasurementFeatureInfo>();
			Dictionary<MethodInfo, MeasurementFeatureInfo> noneMethodinfoFeatureInfoDic = new Dictionary<MethodInfo, MeasurementFeatureInfo>();

			foreach (MeasurementFeatureInfo selectedFeatureInfo in selectedValidFeatures) {
				string rgb = string.Empty;
				string methodName = GetMethodNameFromFeatureInfo(selectedFeatureInfo, ref rgb);

				if (!this.methodsDir.ContainsKey(methodName)) {
					continue;
				}

				MethodInfo methodInfo = this.methodsDir[methodName];

				if (!string.IsNullOrEmpty(rgb)) {
					switch (rgb) {
						case "Red":
							redMethodinfoFeatureInfoDic.Add(methodInfo, selectedFeatureInfo);

							break;

						case "Green":
							greenMethodinfoFeatureInfoDic.Add(methodInfo, selectedFeatureInfo);

							break;

						case "Blue":
							blueMethodinfoFeatureInfoDic.Add(methodInfo, selectedFeatureInfo);

							break;
					}
				} else {
					noneMethodinfoFeatureInfoDic.Add(methodInfo, selectedFeatureInfo);
				}
			}

			try {
				if (redMethodinfoFeatureInfoDic.Count > 0) {
					measure2dDensitometric.Image = imageAccessor[Math.Min(0, imageAccessor.Length - 1)];
					// ResetFeatures follows each image switch, so each channel's methods start
					// from a reset measurer.
					measure2dDensitometric.ResetFeatures();

					foreach (MethodInfo methodInfo in redMethodinfoFeatureInfoDic.Keys) {
						this.InvokeMeasure(measure2dDensitometric, methodInfo, redMethodinfoFeatureInfoDic[methodInfo]);
					}
				}

				if (greenMethodinfoFeatureInfoDic.Count > 0) {
					measure2dDensitometric.Image = imageAccessor[Math.Min(1, imageAccessor.Length - 1)];
					measure2dDensitometric.ResetFeatures();

					foreach (MethodInfo methodInfo in greenMethodinfoFeatureInfoDic.Keys) {
						this.InvokeMeasure(measure2dDensitometric, methodInfo, greenMethodinfoFeatureInfoDic[methodInfo]);
					}
				}

				if (blueMethodinfoFeatureInfoDic.Count > 0) {
					measure2dDensitometric.Image = imageAccessor[Math.Min(2, imageAccessor.Length - 1)];
					measure2dDensitometric.ResetFeatures();

					foreach (MethodInfo methodInfo in blueMethodinfoFeatureInfoDic.Keys) {
						this.InvokeMeasure(measure2dDensitometric, methodInfo, blueMethodinfoFeatureInfoDic[methodInfo]);
					}
				}

				if (noneMethodinfoFeatureInfoDic.Count > 0) {
					measure2dDensitometric.Image = imageAccessor[imageAccessor.Length - 1];
					measure2dDensitometric.ResetFeatures();

					foreach (MethodInfo methodInfo in noneMethodinfoFeatureInfoDic.Keys) {
						this.InvokeMeasure(measure2dDensitometric, methodInfo, noneMethodinfoFeatureInfoDic[methodInfo]);
					}
				}

				// Detaches the component images, which MeasureIntensityFeatures disposes; an
				// exception anywhere in the block ends measuring and leaves the results gathered
				// so far.
				measure2dDensitometric.Image = null;
			} catch {
			}

			if (measure2dDensitometric.Image == placeholderImage) {
				measure2dDensitometric.Image = null;
			}

			placeholderImage.Dispose();
		}

		/// <summary>
		/// Uses the full-resolution region, sized to the accessor when there is one, and runs each
		/// selected feature's method on the geometric measurer.
		/// </summary>
		private void MeasureGeometricFeatures(Measure2dGeometric measure2dGeometric, MeasurementFeatureInfoCollection selectedValidFeatures) {
			if (measure2dGeometric == null || selectedValidFeatures == null || selectedValidFeatures.Count < 1) {
				return;
			}

			Region2d region = this.CreateRegion();

			if (region == null) {
				return;
			}

			if (this.ImageAccessor != null) {
				measure2dGeometric.SetImageSize(this.ImageAccessor);
			}

			measure2dGeometric.Region = region;
			this.MeasureFeatures(measure2dGeometric, this.ImageAccessor, selectedValidFeatures);

		}

		/// <summary>
		/// Hands the image measurer the accessor, element and full feature names, then invokes each
		/// feature's method.
		/// </summary>
		private void MeasureImageFeatures(Measure2dImage measure2dImage, MeasurementFeatureInfoCollection selectedValidFeatures) {
			if (this.ImageAccessor == null || measure2dImage == null || selectedValidFeatures == null || selectedValidFeatures.Count < 1) {
				return;
			}

			IList<string> features = new List<string>();

			foreach (MeasurementFeatureInfo feature in selectedValidFeatures) {
				features.Add(feature.Name);
			}

			measure2dImage.GetDataFromImage(this.ImageAccessor, this.GraphicElement, features);
			this.MeasureFeatures(measure2dImage, this.ImageAccessor, selectedValidFeatures);
		}

		private void MeasureUserDefinedFeatures(MeasurementFeatureInfoCollection selectedValidFeatures) {
			if (selectedValidFeatures != null) {
				foreach (MeasurementFeatureInfo selectedFeatureInfo in selectedValidFeatures) {
					this.MeasureUserDefinedFeature(selectedFeatureInfo);
				}
			}
		}

		/// <summary>
		/// Stores the feature's Expression text itself as its value, along with name, localized
		/// name and unit type; nothing is computed.
		/// </summary>
		private void MeasureUserDefinedFeature(MeasurementFeatureInfo selectedFeatureInfo) {
			if (selectedFeatureInfo != null && selectedFeatureInfo.IsUserDefined) {
				object result = selectedFeatureInfo.Expression;
				this.featureValues.Add(result);
				this.featureNames.Add(selectedFeatureInfo.Name);
				this.localizedFeatureNames.Add(selectedFeatureInfo.NameLocalized);
				this.featureUnitTypes.Add(selectedFeatureInfo.MeasureUnitType);
				string unit = selectedFeatureInfo.MeasureUnitType == MeasureUnitType.User ? selectedFeatureInfo.DisplayUnit : string.Empty;
				this.featureUnits.Add(unit);
			}
		}

		/// <summary>
		/// ElementID (exact, case-sensitive match) reports the element's display id. Every other
		/// feature goes to MeasureExtraFeature with one region built once for the loop, and the
		/// elapsed time and feature count go to TimingLog.
		/// </summary>
		private void MeasureOtherFeatures(MeasurementFeatureInfoCollection selectedValidFeatures) {
			if (selectedValidFeatures == null || selectedValidFeatures.Count < 1) {
				return;
			}

			Stopwatch sw = Stopwatch.StartNew();
			int featuresCount = 0;
			Region2d region = this.CreateRegion();

			foreach (MeasurementFeatureInfo selectedFeatureInfo in selectedValidFeatures) {
				if (selectedFeatureInfo.Name.Equals("ElementID", StringComparison.Ordinal)) {
					this.MeasureElementId(selectedFeatureInfo);
				} else {
					this.MeasureExtraFeature(this.ImageAccessor, region, selectedFeatureInfo);
				}
				featuresCount++;
			}

			sw.Stop();
			TimingLog.Instance.SetAt("MeasureFeaturs- MethodInfo.Invoke", "FeaturesCount: " + featuresCount, sw.Elapsed.TotalMilliseconds);
		}

		private void MeasureElementId(MeasurementFeatureInfo selectedFeatureInfo) {
			if (this.GraphicElement != null) {
				featureValues.Add(this.GraphicElement.DisplayId);
				featureNames.Add(selectedFeatureInfo.Name);
				localizedFeatureNames.Add(selectedFeatureInfo.NameLocalized);
				featureUnitTypes.Add(selectedFeatureInfo.MeasureUnitType);
				// Unit text is kept only for user units; other unit types store an empty string.
				string unit = selectedFeatureInfo.MeasureUnitType == MeasureUnitType.User ? selectedFeatureInfo.DisplayUnit : string.Empty;
				featureUnits.Add(unit);
			}
		}

		private void MeasureFeatures(Measure2dBase measure, ImageAccessor imageAccessor, MeasurementFeatureInfoCollection selectedValidFeatures) {
			foreach (MeasurementFeatureInfo selectedFeatureInfo in selectedValidFeatures) {
				string rgb = string.Empty;
				string methodName = GetMethodNameFromFeatureInfo(selectedFeatureInfo, ref rgb);

				// Features whose name, with the channel suffix removed, has no method are skipped
				// silently.
				if (this.methodsDir.ContainsKey(methodName)) {
					this.InvokeMeasure(measure, this.methodsDir[methodName], selectedFeatureInfo);
				}
			}
		}

		/// <summary>
		/// Needs an accessor, a region and a non-empty Expression. It sets the region on the owning
		/// measurer before invoking, and that measurer keeps the region afterwards.
		/// </summary>
		private void MeasureExtraFeature(ImageAccessor imageAccessor, Region2d region, MeasurementFeatureInfo selectedFeatureInfo) {
			if (imageAccessor == null || region == null || selectedFeatureInfo == null || string.IsNullOrEmpty(selectedFeatureInfo.Expression)) {
				return;
			}

			string rgb = string.Empty;
			string methodName = GetMethodNameFromFeatureInfo(selectedFeatureInfo, ref rgb);

			if (!this.methodsDir.ContainsKey(methodName)) {
				return;
			}

			MethodInfo methodInfo = methodsDir[methodName];
			Measure2dBase measure = this.measureObjectsDir[methodName];
			
			if (measure == null) {
				return;
			}

			measure.Region = region;
			
			double area = measure.Region.Area;
			this.InvokeMeasure(measure, methodInfo, selectedFeatureInfo);
		}

		/// <summary>
		/// Invokes a parameterless method and appends its result with name, localized name, unit
		/// type and unit. Does nothing without a measurer or accessor, when the helper rejects the
		/// pixel type for a non-image measurer, or when the test is on and the element misses the
		/// image.
		/// </summary>
		private void InvokeMeasure(Measure2dBase measure, MethodInfo methodInfo, MeasurementFeatureInfo selectedFeatureInfo) {
			if (measure == null ||
				this.ImageAccessor == null ||
				(!(measure is Measure2dImage) && !InteractiveMeasurementHelper.SupportPixelType(this.ImageAccessor.PixelType))) {
				return;
			}

			TimingSection test = new TimingSection(this, 0, "InvokeMeasure");

			if (!this.IsIntersectionTestEnabled ||
				(this.IsIntersectionTestEnabled && this.ImageAccessor != null &&
				InteractiveMeasurementHelper.IntersectImage(this.ImageAccessor, this.GraphicElement))) {
				Scaling scaling = this.ImageAccessor.Metadata.Scaling;

				if (scaling != null) {
					// Scale comes from the accessor's metadata; measureUnit becomes metres only
					// when the X unit is a distance unit, and is never set back.
					UnitItem distanceUnit = scaling[ImageDimension.X];

					if (distanceUnit is DistanceUnitItem) {
						this.measureUnit = MeasureUnit.m;
					}

					measure.SetScale(scaling[ImageDimension.X].Value, scaling[ImageDimension.Y].Value);
				}

				ParameterInfo[] parameters = methodInfo.GetParameters();

				// Methods that need parameters are skipped, so their features add no result.
				if (parameters.Length < 1) {
					try {
						object result = methodInfo.Invoke(measure, null);

						this.featureValues.Add(result);
						this.featureNames.Add(selectedFeatureInfo.Name);
						this.localizedFeatureNames.Add(selectedFeatureInfo.NameLocalized);
						this.featureUnitTypes.Add(selectedFeatureInfo.MeasureUnitType);
						string unit = selectedFeatureInfo.MeasureUnitType == MeasureUnitType.User ? selectedFeatureInfo.DisplayUnit : string.Empty;
						this.featureUnits.Add(unit);
					} catch (Exception) {
					}
				}
			}

			test.Stop();
		}

		private Region2d CreateRegion() {
			return this.CreateRegion(this.GraphicElement);
		}

		/// <summary>
		/// Builds the outer polygon from the element's points, then adds one inner region per inner
		/// point set for elements that have them. All points are moved into CoordinateSystem first
		/// when it is set; returns null for a missing element or no points.
		/// </summary>
		private Region2d CreateRegion(GraphicElement graphicElement) {
			if (graphicElement == null) {
				return null;
			}

			IList<Point> points = graphicElement.GetPoints();

			if (points == null || points.Count < 1) {
				return null;
			}

			if (this.CoordinateSystem != null) {
				this.TransformPointsToCoordinateSystem(points, this.CoordinateSystem.Origin,
																this.CoordinateSystem.OrientationX,
																this.CoordinateSystem.OrientationY);
			}

			Region2d mrgnEntireRegion = Regions2dOperations.CreateRegionFromPoints(points);

			IHasInnerRegions graphicElementWithInnerRegion = graphicElement as IHasInnerRegions;

			if (graphicElementWithInnerRegion != null) {
				IList<ObservablePointCollection> innerPointsList = graphicElementWithInnerRegion.GetInnerRegionsPoints();

				if (innerPointsList != null) {
					foreach (ObservablePointCollection innerPoints in innerPointsList) {
						if (this.CoordinateSystem != null) {
							this.TransformPointsToCoordinateSystem(innerPoints, this.CoordinateSystem.Origin,
																			this.CoordinateSystem.OrientationX,
																			this.CoordinateSystem.OrientationY);
						}


						// Each inner point set becomes a child region of the outer one through
						// Add.
						Region2d mrgnInnerRegion = mrgnEntireRegion.Add();
						mrgnInnerRegion.SetPolygon(innerPoints);
					}
				}
			}

			return mrgnEntireRegion;
		}

		/// <summary>
		/// Rewrites points in place as coordinates along two axes at the given angles in degrees,
		/// by dot product with unit vectors from origin. With origin (10, 10), orientationX 90 and
		/// orientationY 0, the point (10, 15) becomes (5, 0).
		/// </summary>
		private void TransformPointsToCoordinateSystem(IList<Point> points, Point origin, double orientationX, double orientationY) {
			double orientationXInRad = orientationX * Math.PI / 180.0;
			double orientationYInRad = orientationY * Math.PI / 180.0;

			Vector oX = new Vector(Math.Cos(orientationXInRad), Math.Sin(orientationXInRad));
			Vector oY = new Vector(Math.Cos(orientationYInRad), Math.Sin(orientationYInRad));
			// Both lengths are 1 up to rounding, since the vectors are built from cos and sin.
			double oXMagnitude = oX.Length;
			double oYMagnitude = oY.Length;

			for (int iterator = 0; iterator < points.Count; iterator++) {
				Vector originPoints = Point.Subtract(points[iterator], origin);
				double xPoint = Vector.Multiply(oX, originPoints) / oXMagnitude;
				double yPoint = Vector.Multiply(oY, originPoints) / oYMagnitude;
				points[iterator] = new Point(xPoint, yPoint);
			}
		}

		/// <summary>
		/// Creates a new measurer of each type FeatureManager offers through its parameterless
		/// constructor. It then maps every feature name to the new object standing in for its
		/// FeatureManager counterpart, through measureObjectDic keyed by the original; a name whose
		/// object is missing from AvailableMeasureObjects makes that lookup throw.
		/// </summary>
		private void Init() {
			Dictionary<Measure2dBase, Measure2dBase> measureObjectDic = new Dictionary<Measure2dBase, Measure2dBase>();
			this.measureObjects.Clear();

			foreach (Measure2dBase availableMeasureObject in FeatureManager.Instance.AvailableMeasureObjects) {
				Measure2dBase measureObject = Activator.CreateInstance(availableMeasureObject.GetType()) as Measure2dBase;
				measureObjectDic[availableMeasureObject] = measureObject;
				this.measureObjects.Add(measureObject);
			}

			this.measureObjectsDir = new Dictionary<string, Measure2dBase>();

			foreach (string name in FeatureManager.Instance.AvailableMeasureObjectsDir.Keys) {
				Measure2dBase measureObject = FeatureManager.Instance.AvailableMeasureObjectsDir[name];
				this.measureObjectsDir[name] = measureObjectDic[measureObject];
			}

			this.methodsDir = FeatureManager.Instance.AvailableMeasureMethodsDir;
		}

		/// <summary>
		/// Clears the result lists only; measureUnit and the measurement objects keep their state.
		/// </summary>
		private void Reset() {
			this.featureValues.Clear();
			this.featureNames.Clear();
			this.localizedFeatureNames.Clear();
			this.featureUnits.Clear();
			this.featureUnitTypes.Clear();
		}

		#endregion Private Methods
	}
}
