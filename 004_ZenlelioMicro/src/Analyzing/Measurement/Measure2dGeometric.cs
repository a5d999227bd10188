/*
 * Exposes per-region measurement features, each a method or property marked with a Feature
 * attribute that gives its group, hierarchy and, for most, a unit type. Most features read the
 * current Region directly. Y-chords are computed once and cached under a SaveBits validity flag.
 * Class and ID features fall back to externally set values when no Region is present. Position
 * features are built in layers: a *1 method gives pixels shifted by ImageOffset1Int, a W variant
 * adds ImageOffsetW1Int, the unsuffixed method multiplies by ScaleX or ScaleY, and the Stage
 * variants add the stage position of the measured image. DiameterMic1 draws the region into a
 * padded temporary image, runs a distance transform and doubles the largest distance found under
 * the region.
 */
namespace Zenlelio.Micro.Analyzing.Measurement
{
	using System;
	using System.Windows;
	using Zenlelio.Micro.Analyzing.Regions;
	using CyriTix.Primitives;
	using Zenlelio.Micro.Analyzing.Processing.Primitives;
	using Zenlelio.Micro.Processing;
	using Zenlelio.Micro.Processing.Primitives;
	using CyriTix;
	using Zenlelio.Micro.Graphics;
	using FeatureGroup = Zenlelio.Micro.Analyzing.FeatureGroup;
	using Attributes = Zenlelio.Micro.Reflection;

	/// <summary>
	/// Primitive geometric measurement module.
	/// </summary>
	[Attributes.MeasurementModule(false)]
	public partial class Measure2dGeometric : Measure2dBase
	{
		/// <summary>
		/// Size constant defines max size of temporary images
		/// which are created to calculate features
		/// ( f.e. in DiameterMic() )
		/// </summary>
		const int MaxTempImageSize = 10000;
		const int FeretCountMax = 256;
		const int FeretCountDefault = 128;
		const int FourierTableMax = 512;
		const int RungsOrientationCount = 32;
		public const int PolygonSampleWidthMax = 51;


		#region private fields

		// caching chords
		Chord[] chordsY;
		/// <summary>
		/// Class id used by ClassID, ClassName, ClassNameParent and ClassColor whenever Region is
		/// null; it is assigned through SetRegionClassID.
		/// </summary>
		int regionClassIdExternal;
		/// <summary>
		/// Created on the first non-IPP call of DiameterMic1 and then kept, so later diameter
		/// measurements reuse the same transform object instead of allocating a new one each time.
		/// </summary>
		EuclideanDistance2d euclideanDistance2d;

		// caching
		private double
			var0;

		/// <summary>
		/// Bounding values read by BoundLeftP1 and BoundTopP1 right after UpdateBoundingRectangleP
		/// has run, so they are only meaningful following that call.
		/// </summary>
		private double boundLeft;
		private double boundTop;
		private double boundWidth;
		private double boundHeight;
		/// <summary>
		/// Returned as is by ParentID; the shown code never derives it from Region.
		/// </summary>
		private int externalParentID;
		/// <summary>
		/// Returned by ID only when Region is null; with a Region present, Region.ID wins.
		/// </summary>
		private int externalID;
		private double circleCenterX;
		private double circleCenterY;
		private double circleRadius;
		private double[] ferets;
		private double[] ferets1;
		private double[] feretsP;
		private double[] rectangles;
		private double[] rectangles1;
		private double[] rectanglesP;
		private double perimconvex;
		private double perimconvex1;
		private double areaconvex;
		private double areaconvex1;
		private double feretMin;
		private double feretMax;
		private double feretMinAngle;
		private double feretMaxAngle;
		private double feretMinV;
		private int feretMaxIndex;
		private int feretMinIndex;
		private double feretMin1;
		private double feretMax1;
		private double feretMinAngle1;
		private double feretMaxAngle1;
		private double feretMinV1;
		private int feretMaxIndex1;
		private int feretMinIndex1;
		private double feretMinP;
		private double feretMaxP;
		private double feretMinAngleP;
		private double feretMaxAngleP;
		private double feretMinVP;
		private int feretMaxIndexP;
		private int feretMinIndexP;
		private Point32[] convexHull;
		private int convexHullCount;
		private FourierDescriptor[] fourierP;
		private FourierDescriptor[] fourier;
		private Point[] fourierPolygon;
		private FourierNormalize fourierNormalizeType;
		private double[] fourierTable;
		private double polygonDistance;
		private int perimx1;
		private int perimxy1;
		private int perimy1;
		private int perimxf1;
		private int perimxyf1;
		private int perimyf1;
		private int perimframexf1;
		private int perimframexyf1;
		private int perimframeyf1;
		private int perimcroftx1;
		private int perimcroftxy1;
		private int perimcrofty1;
		private int perimcroftxf1;
		private int perimcroftxyf1;
		private int perimcroftyf1;
		private int perimcroftframexf1;
		private int perimcroftframexyf1;
		private int perimcroftframeyf1;
		private double perim;
		private double perimf;
		private OrientationLookupTable orientationLut;
		private Point[] coords;
		private byte[] orientations;
		private Point[] coords1;
		private byte[] orientations1;
		private double polygonSampleDelta;
		private int polygonSampleWidth;
		private double polygonSampleWidthDelta;
		private Regions2d regions;
		private SaveBits saveBits;
		private double[] feretTable1;
		private double[] feretTable;
		private int imageWidth;
		private int imageHeight;
		private Measure2dImage measureImage;

		#endregion private fields


		#region Chord X

		/// <summary>
		/// gets the X-Chords of a region
		/// </summary>
		/// <returns>Array of x-chords of a region</returns>
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric1, true)]
		public Chord[] GetXChords()
		{
			// Not cached: every X-chord feature asks Region again, unlike the Y-chord features,
			// which go through GetYChords and its cache.
			return Region.GetChords();
		}

		#endregion

		#region Chord Y

		/// <summary>
		///<param name="GetYChords()">Returns chords Y</param>
		///<returns>Array of chords Y</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric1, true)]
		public Chord[] GetYChords()
		{
			// The ChordsY bit marks chordsY as current. The first call after the bit is cleared
			// recomputes the chords and sets the bit again, so later calls return the same array
			// without touching Region.
			if (IsValueUnvalid(SaveBits.ChordsY))
			{
				Chord[] chs = Region.GetYChords();
				// The cache holds its own array instance, so replacing elements in the array
				// Region returned does not change it; callers of GetYChords, however, receive the
				// cached array itself and must not modify it.
				chordsY = (Chord[])chs.Clone();
				SetValueValid(SaveBits.ChordsY);
			}
			return chordsY;
		}
		/// <summary>
		///<param name="ChordXCount()">Returns chords X no.</param>
		///<returns>Integer chords X no</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric1, MeasureUnitType.Count, true)]
		public int ChordXCount()
		{
			// Counts the chords of a fresh query; for a region made of several chords per row the
			// count can exceed the bounding-box height.
			Chord[] chs = Region.GetChords();
			return chs.Length;
		}
		/// <summary>
		///<param name="ChordYCount()">Returns chords Y no.</param>
		///<returns>Integer chords Y</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric1, MeasureUnitType.Count, true)]
		public int ChordYCount()
		{
			Chord[] chs = GetYChords();
			return chs.Length;
		}
		/// <summary>
		///<param name="ChordXMin()">Returns chords X min</param>
		///<returns>Integer chords X min</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric1, MeasureUnitType.Pixel, true)]
		public int ChordXMin()
		{
			Chord[] chs = Region.GetChords();
			return Chord.Min(chs);
		}
		/// <summary>
		///<param name="ChordYMin()">Returns chords Y min</param>
		///<returns>Integer chords Y min</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric1, MeasureUnitType.Pixel, true)]
		public int ChordYMin()
		{
			// Goes through GetYChords, so ChordYCount, Min, Max, Mean and Std computed in a row
			// share one chord computation until SaveBits.ChordsY is invalidated.
			Chord[] chs = GetYChords();
			return Chord.Min(chs);
		}
		/// <summary>
		///<param name="ChordXMax()">Returns chords X max</param>
		///<returns>Integer chords X max</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric1, MeasureUnitType.Pixel, true)]
		public int ChordXMax()
		{
			Chord[] chs = Region.GetChords();
			return Chord.Max(chs);
		}
		/// <summary>
		///<param name="ChordYMax()">Returns chords Y max</param>
		///<returns>Integer chords Y max</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric1, true)]
		public int ChordYMax()
		{
			Chord[] chs = GetYChords();
			return Chord.Max(chs);
		}
		/// <summary>
		///<param name="ChordXMean()">Returns chords X mean</param>
		///<returns>Integer chords X mean</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric1, MeasureUnitType.Pixel, true)]
		public double ChordXMean()
		{
			Chord[] chs = Region.GetChords();
			return Chord.Mean(chs);
		}
		/// <summary>
		///<param name="ChordYMean()">Returns chords Y mean</param>
		///<returns>Integer chords Y mean</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric1, MeasureUnitType.Pixel, true)]
		public double ChordYMean()
		{
			Chord[] chs = GetYChords();
			return Chord.Mean(chs);
		}
		/// <summary>
		///<param name="ChordXStd()">Returns chords X std. dev.</param>
		///<returns>Integer chords X stat. dev</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric1, MeasureUnitType.Pixel, true)]
		public double ChordXStd()
		{
			Chord[] chs = Region.GetChords();
			return Chord.Std(chs);
		}
		/// <summary>
		///<param name="ChordYStd()">Returns chords Y std. dev.</param>
		///<returns>Integer chords Y std. dev.</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric1, MeasureUnitType.Pixel, true)]
		public double ChordYStd()
		{
			Chord[] chs = GetYChords();
			return Chord.Std(chs);
		}

		#endregion

		#region Class


		/// <summary>
		///<param name="ClassID()">Returns region class </param>
		///<returns>Integer region class</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric, true)]		// not 1
		public int ClassID()
		{
			// A measurer bound to a Region reports the region's own class; without one, the id
			// last passed to SetRegionClassID is used.
			if (Region != null)
			{
				return Region.Class;
			}
			return regionClassIdExternal;
		}

		/// <summary>
		///<param name="ClassName()">Returns region class name </param>
		///<returns>String class name</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric, true)]		// not 1
		public string ClassName()
		{
			// Without analysis settings there is no class name table, so the placeholder "?" is
			// returned instead of a name.
			ImageAnalysisSetting x = ImageAnalysisSetting;
			if (x == null)
			{
				return "?";
			}

			if (Region != null)
			{
				return x.GetRegionClassName(Region.Class);
			}
			return x.GetRegionClassName(regionClassIdExternal);
		}
		/// <summary>
		///<param name="ClassNameParent()">Returns region's parent class name </param>
		///<returns>String region's parent class name </returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric, true)]		// not 1
		public string ClassNameParent()
		{
			ImageAnalysisSetting x = ImageAnalysisSetting;
			if (x == null)
			{
				return "?";
			}

			// Looks up the parent class name for the same class id ClassName would use:
			// Region.Class when a Region exists, otherwise the external id.
			return x.GetRegionClassNameOfParent(Region != null ? Region.Class : regionClassIdExternal);
		}

		/// <summary>
		///<param name="ClassColor()">Returns region's parent color </param>
		///<returns>Integer region's parent color</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric, true)]		// not 1
		public int ClassColor()
		{
			if (Region != null)
			{
				// Colors is indexed directly by class id, so the id must lie inside the Colors
				// table for either branch to succeed.
				return Colors[Region.Class];
			}
			return Colors[regionClassIdExternal];
		}
		/// <summary>
		///<param name="SetRegionClassID()">sets region's class id </param>
		///<returns>sets region's class id</returns>
		///</summary> 
		internal void SetRegionClassID(int id)
		{
			// Only affects the class features while Region is null; once a Region is set its Class
			// takes priority.
			regionClassIdExternal = id;
		}
		/// <summary>
		///<param name="DiameterMic()">Returns dianmeter micron </param>
		///<returns>double diameter micron</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric, MeasureUnitType.Pixel, true)]
		public double DiameterMic()
		{
			// Converts the pixel diameter from DiameterMic1 with the horizontal scale only.
			// Example: a pixel diameter of 10 with ScaleX 0.5 gives 5.
			return DiameterMic1() * ScaleX;
		}
		/// <summary>
		///<param name="DiameterMic1()">Returns dianmeter micron image geometric unit </param>
		///<returns>double diameter micron</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric, MeasureUnitType.GeomUnit, true)]
		public double DiameterMic1()
		{
			// Distance tranformation
			bool useIpp = true;
			// The global UseIpp setting picks the path: the IPP distance transform with a 32-bit
			// source image, or the managed EuclideanDistance2d with a 16-bit source image.
			useIpp = ProcessingGlobals.Instance.UseIpp;

			int left;
			int top;
			int width;
			int height;

			// The bounding box in image coordinates gives both the size of the temporary image and
			// the offset used to move the region to the origin.
			Region.GetBoundingRectangle(out left, out top, out width, out height);

			// Regions wider or taller than MaxTempImageSize yield NaN instead of allocating a very
			// large temporary image. Example: a box 10001 pixels wide returns NaN, one 10000
			// pixels wide is measured.
			if (width > MaxTempImageSize || height > MaxTempImageSize)
			{
				return double.NaN;
			}

			// Create temporary image
			PixelType pixelType = PixelType.Gray16;

			if (useIpp)
			{
				pixelType = PixelType.Gray32;
			}

			// One extra pixel on each side gives the region a background border, so pixels on the
			// edge of the bounding box still get a finite distance to background. Example: a 20x8
			// box gives a 22x10 image.
			Image2d tempImage = new Image2d(width + 2, height + 2, pixelType, true);

			// DeflateSize(1) and the InflateSize(1) below bracket the labelling: the region is
			// drawn while the image is reduced by the margin, and the transform then runs on the
			// full (width+2) by (height+2) image.
			tempImage.DeflateSize(1);

			// relative pos. to left top edge of image
			Region.Translate(-left, -top);
			// The region was moved by (-left, -top) so its box starts at 0,0 and is drawn with
			// value 255 as foreground. Region is changed in place until it is moved back below, so
			// its position must not be read by anything else in between.
			LabelRegions2d.LabelRegion(tempImage, Region, 255);
			tempImage.InflateSize(1);

			// The distance map goes into a separate 16-bit image of the same padded size, leaving
			// the labelled source image unchanged.
			Image2d resultImage = new Image2d(width + 2, height + 2, PixelType.Gray16);

			if (useIpp)
			{
				// Uses a 5x5 mask with Euclidean norm on the padded label image.
				DistanceTransform2dIpp.Execute(tempImage, resultImage,
								DistanceTransformSize.Size5x5, DistanceTransformMode.NormEuclidean);
			}
			else
			{
				// The managed transform object is created lazily and cached in a field for reuse
				// across calls.
				if (euclideanDistance2d == null)
				{
					euclideanDistance2d = new EuclideanDistance2d();
				}
				euclideanDistance2d.Execute(tempImage, resultImage);
			}
			// Removing the margin again makes the result line up with the coordinates in which the
			// region was labelled, so the min/max lookup reads the right pixels.
			resultImage.DeflateSize(1);

			float[] intens = new float[2];
			// MinMaxWord fills intens with values of the distance map under the still-translated
			// region; the second entry, taken as the largest distance to background, becomes the
			// radius.
			Measure2dIntensity.MinMaxWord(resultImage, Region, intens, 0, 0);

			// Restore original region position
			Region.Translate(left, top);
			// Free mem
			tempImage.Dispose();
			// Both temporary images are released on every path that reaches here; the early NaN
			// return above allocates nothing.
			resultImage.Dispose();

			// Doubling the largest interior distance gives the diameter of the largest inscribed
			// disc. Example: a deepest pixel 4.5 from background gives a diameter of 9 pixels.
			double diameter = 2f * intens[1];
			return (diameter);
		}

		/// <summary>
		///<param name="Var0()">parameter 0 </param>
		///<returns>variable parameter 0</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric, true)]
		internal double Var0
		{
			// Var0 stores its value in the var0 field, while Var1 and Var2 use auto-properties;
			// all three simply hold whatever a caller last assigned.
			get
			{
				return var0;
			}
			set
			{
				var0 = value;
			}
		}
		/// <summary>
		///<param name="Var1()">parameter 1 </param>
		///<returns>variable parameter 1</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric, true)]
		internal double Var1
		{
			get;
			set;
		}
		/// <summary>
		///<param name="Var2()">parameter 2 </param>
		///<returns>variable parameter 2</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric, true)]
		internal double Var2
		{
			get;
			set;
		}
		/// <summary>
		///<param name="GetRegionBit()">returns region bits value  </param>
		///<returns>bits of region</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric, true)]
		public bool GetRegionBit(int index)
		{
			// Passes straight through to the region's bit storage; Region must be set, as there is
			// no null check.
			return Region.GetBit(index);
		}
		/// <summary>
		///<param name="SetRegionBit()">sets region bit value </param>
		///<returns>sets bits of the region</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric, true)]
		public void SetRegionBit(int index, bool value)
		{
			Region.SetBit(index, value);
		}
		/// <summary>
		///<param name="ID()">Returns region id  </param>
		///<returns>internal id of the region </returns>
		///<remarks>used to identify extern found regions (in modules calling myself)</remarks>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric, true)]
		public int ID()
		{
			// Without a Region the externally stored id is reported, so a measurer can still
			// answer ID for a region it does not hold.
			if (Region == null)
			{
				return externalID;
			}
			return Region.ID;
		}

		#region Access

		/// <summary>
		///<param name="Access()">access a feature of this region</param>
		///<returns>feature from feature access type(double)</returns>
		// Access a feature of this region 
		// example: Access("Region_2", 0)
		/// </summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric, true)]
		public double Access(string className, int featIndex)
		{
			// Every failed step returns NaN rather than throwing, so a missing instance, an
			// unknown class name, an absent feature vector or an out-of-range index all read as
			// NaN.
			if (RegionInstance == null)
			{
				return double.NaN;
			}
			// The related instance is looked up by class name relative to RegionInstance, the
			// instance of the region being measured.
			Region2dInstance x = RegionInstance.GetRegionInstance(className);

			if (x == null)
			{
				return double.NaN;
			}

			if (x.FeatureVector == null)
			{
				return double.NaN;
			}

			// Valid indices run from 0 to Features.Length - 1. Example: with 5 features, index 5
			// or -1 gives NaN.
			if (featIndex < 0 || x.FeatureVector.Features.Length <= featIndex)
			{
				return double.NaN;
			}
			double featureValue = double.NaN;
			object o = x.FeatureVector[featIndex];
			// Only boxed double and int values convert; any other stored type, such as float or
			// bool, leaves the result at NaN.
			if (o is double)
			{
				featureValue = (double)o;
			}
			else if (o is int)
			{
				featureValue = (int)o;
			}
			return featureValue;
		}
		/// <summary>
		///<param name="Access1()">access a feature of another region </param>
		///<returns>feature from feature access type(double)</returns>
		// Access a feature of another region 
		// example: Access(0, 0)
		/// </summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric, true)]
		public double Access1(int childIndex, int featIndex)
		{
			if (RegionInstance == null)
			{
				return double.NaN;
			}

			// childIndex must lie in 0 to Parts.Count - 1; e.g. with 3 parts, index 3 gives NaN.
			if (childIndex < 0 || RegionInstance.Parts.Count <= childIndex)
			{
				return double.NaN;
			}
			// An entry of Parts may itself be null, which is checked next.
			Region2dInstance x = RegionInstance.Parts[childIndex];

			if (x == null)
			{
				return double.NaN;
			}


			if (x.FeatureVector == null)
			{
				return double.NaN;
			}

			if (featIndex < 0 || x.FeatureVector.Features.Length <= featIndex)
			{
				return double.NaN;
			}
			double featureValue = double.NaN;
			object o = x.FeatureVector[featIndex];
			if (o is double)
			{
				featureValue = (double)o;
			}
			else if (o is int)
			{
				featureValue = (int)o;
			}
			return featureValue;
		}
		/// <summary>
		///<param name="Access2()">access a feature of child region</param>
		///<returns>feature from feature access type(double)</returns>
		// Access a feature of child region 
		// example: Access(0, 0, 0)
		/// </summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric, true)]
		public double Access2(int childIndex, int childIndex2, int featIndex)
		{
			// Walks two levels down: RegionInstance.Parts[childIndex], then that child's
			// Parts[childIndex2], with the same range and null checks at each level.
			if (RegionInstance == null)
			{
				return double.NaN;
			}
			if (childIndex < 0 || RegionInstance.Parts.Count <= childIndex)
			{
				return double.NaN;
			}
			Region2dInstance x = RegionInstance.Parts[childIndex];
			if (x == null)
			{
				return double.NaN;
			}

			// The second index is checked against the child's own Parts count, not against the
			// top-level count.
			if (childIndex2 < 0 || x.Parts.Count <= childIndex2)
			{
				return double.NaN;
			}
			Region2dInstance x2 = x.Parts[childIndex2];
			if (x2 == null)
			{
				return double.NaN;
			}

			if (x2.FeatureVector == null)
			{
				return double.NaN;
			}

			// The feature index is checked against the grandchild's feature vector, which may have
			// a different length than the other levels.
			if (featIndex < 0 || x2.FeatureVector.Features.Length <= featIndex)
			{
				return double.NaN;
			}
			double featureValue = double.NaN;

			object o = x2.FeatureVector[featIndex];

			// Same conversion as in Access: double and int are accepted, anything else stays NaN.
			if (o is double)
			{
				featureValue = (double)o;
			}
			else if (o is int)
			{
				featureValue = (int)o;
			}

			return featureValue;
		}
		#endregion
		/// <summary>
		///<param name="ParentID()">parent id of the region</param>
		///<returns>parent id of the region</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric, true)]
		public int ParentID()
		{
			// Unlike ID, there is no Region branch: the stored external parent id is always
			// returned.
			return externalParentID;
		}
		/// <summary>
		///<param name="Index()">index of the region  </param>
		///<returns>index of the region (no 2 equal index in a set)</returns>
		///<remarks> increasing enumeration in a set (no 2 equal index in a set)</remarks>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric, true)]
		public int Index()
		{
			// Unlike ID, there is no null check, so Region must be set.
			return Region.Index;
		}
		/// <summary>
		///<param name="IsContourCCW()">returns true if region contour is  </param>
		///<returns>true if region contour is counter clock wise</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric, true)]
		public bool IsContourCCW()
		{
			return Region.IsContourCCW;
		}
		/// <summary>
		///<param name="HoleCount()">no of holes in the region</param>
		///<returns>no of holes in region</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric, MeasureUnitType.Count, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayMarker", true)]
		public int HoleCount()
		{
			// Reported as Region.Count.
			return Region.Count;
		}
		/// <summary>
		///<param name="IsFrameTouched()">returns true if region is </param>
		///<returns>true if region is localized at edge(frame) of image</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Geometric, FeaturePrepareType.IsFrameTouched)]
		public bool IsFrameTouched()
		{
			return Region.IsFrameTouched;
		}
		#endregion

		#region public methods

		/// <summary>
		/// Returns the start of the first X-chord, with no image offset. A region without chords
		/// gives (0,0), which cannot be told apart from a region starting at the origin.
		/// </summary>
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Position1, MeasureUnitType.Pixel, true)]
		public Point FirstPoint()
		{
			Chord[] chs = Region.GetChords();

			if (chs == null || chs.Length < 1)
			{
				return new Point(0, 0);
			}
			int y = chs[0].Y;
			int x = chs[0].X;
			return new Point(x, y);
		}
		/// <summary>
		///<param name="ImageOffsetX1()">x-image offset</param>
		///<returns>x-image offset</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Image, MeasureUnitType.Pixel, true)]
		public int ImageOffsetX1()
		{
			// The *1 offset features return whole pixels from ImageOffsetW1Int; ImageOffsetX and
			// ImageOffsetY instead scale the ImageOffsetW1 value by ScaleX or ScaleY.
			return ImageOffsetW1Int.X;
		}
		/// <summary>
		///<param name="ImageOffsetY1()">y-image offset</param>
		///<returns>y-image offset</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Image, MeasureUnitType.Pixel, true)]
		public int ImageOffsetY1()
		{
			return ImageOffsetW1Int.Y;
		}
		/// <summary>
		///<param name="ImageOffsetX()">x-image offset</param>
		///<returns>x-image offset</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Image, MeasureUnitType.GeomUnit, true)]
		public double ImageOffsetX()
		{
			// Example: an ImageOffsetW1.X of 200 with ScaleX 0.5 gives 100.
			return ScaleX * ImageOffsetW1.X;
		}
		/// <summary>
		///<param name="ImageOffsetY()">y-image offset</param>
		///<returns>y-image offset</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Image, MeasureUnitType.GeomUnit, true)]
		public double ImageOffsetY()
		{
			return ScaleY * ImageOffsetW1.Y;
		}

		/// <summary>
		///<param name="Acp()">Acp 2d position</param>
		///<returns>returns acp as Point</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Position1, MeasureUnitType.Pixel, true)]
		public Point Acp()
		{
			// Raw region start point, without ImageOffset1Int, unlike AcpX and AcpY.
			return new Point(Region.StartX, Region.StartY);
		}
		/// <summary>
		///<param name="AcpX()">Acp x-position</param>
		///<returns>returns x-position of acp as integer</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Position1, MeasureUnitType.Pixel, true)]
		public int AcpX()
		{
			// Adds ImageOffset1Int to the region start. Example: StartX 12 with ImageOffset1Int.X
			// 100 gives 112; AcpXP would give 12.
			return Region.StartX + ImageOffset1Int.X;
		}
		/// <summary>
		///<param name="AcpXP()">Acp x-position</param>
		///<returns>returns x-position of acp as integer</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Polygon, MeasureUnitType.Pixel, true)]
		public int AcpXP()
		{
			return Region.StartX;
		}
		/// <summary>
		///<param name="AcpY()">Acp y-position</param>
		///<returns>returns y-position of acp as integer</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Position1, MeasureUnitType.Pixel, true)]
		public int AcpY()
		{
			return Region.StartY + ImageOffset1Int.Y;
		}
		/// <summary>
		///<param name="AcpYP()">Acp y-position</param>
		///<returns>returns y-position of acp as integer</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Polygon, MeasureUnitType.Pixel, true)]
		public int AcpYP()
		{
			return Region.StartY;
		}
		/// <summary>
		///<param name="AcpWX()">Acp x-left</param>
		///<returns>returns x-postion of acp fromm left edge of the image</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Position1, MeasureUnitType.Pixel, true)]
		public int AcpWX()
		{
			// Adds ImageOffsetW1Int on top of AcpX, so both offsets are included. Example: StartX
			// 12, ImageOffset1Int.X 100 and ImageOffsetW1Int.X 50 give 162.
			return AcpX() + ImageOffsetW1Int.X;
		}
		/// <summary>
		///<param name="AcpWY()">Acp y-left</param>
		///<returns>returns y-postion of acp from left edge of image</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Position1, MeasureUnitType.Pixel, true)]
		public int AcpWY()
		{
			return AcpY() + ImageOffsetW1Int.Y;
		}

		/// <summary>
		///<param name="BoundCenterXStage()">Bound.Center.X Stage</param>
		///<returns>Bound.Center.X Stage</returns>
		///<remarks>units in mircrons</remarks>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Position, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
		public double BoundCenterXStage()
		{
			// Without a measured image there is no stage position, so 0 is returned, which matches
			// a genuine stage value of 0.
			if (MeasureImage == null)
			{
				return 0;
			}
			double location = MeasureImage.ImageStageXPosition0();
			double x = BoundCenterX();
			// Adds BoundCenterX multiplied by ScaleXUM to the stage X position reported for the
			// image. Example: stage position 1000, BoundCenterX 20 and ScaleXUM 1 give 1020.
			return location + x * ScaleXUM;
		}

		/// <summary>
		///<param name="BoundCenterYStage()">Bound.Center.Y Stage</param>
		///<returns>Bound.Center.Y Stage</returns>
		///<remarks>units in mircrons</remarks>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Position, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
		public double BoundCenterYStage()
		{
			if (MeasureImage == null)
			{
				return 0;
			}

			double location = MeasureImage.ImageStageYPosition0();
			double y = BoundCenterY();
			// Same as the X case with the Y stage position and ScaleYUM. Example: stage 500,
			// BoundCenterY 8, ScaleYUM 2 gives 516.
			return location + y * ScaleYUM;
		}
		/// <summary>
		///<param name="BoundCenterX1()">Bound.Center.X image geometric unit</param>
		///<returns>Bound.Center.X image geometric unit</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Position1, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
		public double BoundCenterX1()
		{
			// Center is left plus half the width, divided as double so half pixels survive.
			// Example: left 10 and width 5 give 12.5.
			return BoundLeft1() + BoundWidth1() / 2d;
		}
		/// <summary>
		///<param name="BoundCenterX()">Bound.Center.X</param>
		///<returns>Bound.Center.X</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Position, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
		public double BoundCenterX()
		{
			// Scales the pixel center, including ImageOffset1Int, by ScaleX. Example: 12.5 with
			// ScaleX 0.4 gives 5.
			return ScaleX * BoundCenterX1();
		}
		/// <summary>
		///<param name="BoundCenterWX1()">Bound.Center.X top </param>
		///<returns>Bound.Center.X top</returns>
		///<remarks>units image geometric unit</remarks>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Position1, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
		public double BoundCenterWX1()
		{
			// Same half-width step but starting from BoundLeftW1, so both integer offsets are
			// included.
			return BoundLeftW1() + BoundWidth1() / 2d;
		}
		/// <summary>
		///<param name="BoundCenterWX()">Bound.Center.X top </param>
		///<returns>Bound.Center.X top</returns>
		///<remarks>units micron</remarks>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Position, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
		public double BoundCenterWX()
		{
			return ScaleX * BoundCenterWX1();
		}
		/// <summary>
		///<param name="BoundCenterY1()">Bound Center Y image geometric unit</param>
		///<returns>Bound Center Y image geometric unit</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Position1, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
		public double BoundCenterY1()
		{
			// Example: top 4 and height 7 give 7.5.
			return BoundTop1() + BoundHeight1() / 2d;
		}
		/// <summary>
		///<param name="BoundCenterY()">Bound.Center.Y</param>
		///<returns>Bound.Center.Y</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Position, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
		public double BoundCenterY()
		{
			return ScaleY * BoundCenterY1();
		}
		/// <summary>
		///<param name="BoundCenterWY1()">Bound.Center.W.Y</param>
		///<returns>Bound.Center.W.Y</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Position1, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
		public double BoundCenterWY1()
		{
			// Starts from BoundTopW1, so both integer offsets are included before the half height
			// is added.
			return BoundTopW1() + BoundHeight1() / 2d;
		}
		/// <summary>
		///<param name="BoundCenterWY()">Bound.Center.W.Y</param>
		///<returns>Bound.Center.W.Y</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Position, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
		public double BoundCenterWY()
		{
			return ScaleY * BoundCenterWY1();
		}
		/// <summary>
		///<param name="BoundLeft1()">Bound.Left</param>
		///<returns>Bound.Left</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Position1, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
		public int BoundLeft1()
		{
			// Region.BoundLeft plus ImageOffset1Int.X; the unsuffixed and W left, center and right
			// features are all built on this value.
			return Region.BoundLeft + ImageOffset1Int.X;
		}
		/// <summary>
		///<param name="BoundLeftW1()">Bound.W.Left</param>
		///<returns>Bound.W.Left</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Position1, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
		public int BoundLeftW1()
		{
			// Adds ImageOffsetW1Int.X on top of BoundLeft1.
			return BoundLeft1() + ImageOffsetW1Int.X;
		}
		/// <summary>
		///<param name="BoundLeftP1()">Bound.Left</param>
		///<returns>Bound.Left</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Polygon, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
		public double BoundLeftP1()
		{
			// P values come from the boundLeft field refreshed by UpdateBoundingRectangleP, not
			// from Region.BoundLeft, so the refresh must run before the field is read.
			UpdateBoundingRectangleP();
			return boundLeft;
		}
		/// <summary>
		///<param name="BoundLeft()">Bound.Left</param>
		///<returns>Bound.Left</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Position, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
		public double BoundLeft()
		{
			return ScaleX * BoundLeft1();
		}
		/// <summary>
		///<param name="BoundLeftW()">Bound.Left W.</param>
		///<returns>Bound.Left W.</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Position, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
		public double BoundLeftW()
		{
			// Adds ImageOffsetW.X, a calibrated offset, to the scaled left, whereas BoundLeftW1
			// adds the integer pixel offset before any scaling.
			return BoundLeft() + ImageOffsetW.X;
		}
		/// <summary>
		///<param name="BoundLeftP()">Bound.Left P.</param>
		///<returns>Bound.Left P.</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Polygon, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
		public double BoundLeftP()
		{
			// Scales the refreshed P left edge by ScaleX.
			return ScaleX * BoundLeftP1();
		}

		/// <summary>
		///<param name="BoundTop1()">Bound.Top</param>
		///<returns>Bound.Top</returns>
		///</summary> 		
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Position1, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
		public int BoundTop1()
		{
			// Region.BoundTop plus ImageOffset1Int.Y; the Y counterpart of BoundLeft1.
			return Region.BoundTop + ImageOffset1Int.Y;
		}
		/// <summary>
		///<param name="BoundTopW1()">Bound.W.Top</param>
		///<returns>Bound.W.Top</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Position1, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
		public int BoundTopW1()
		{
			return BoundTop1() + ImageOffsetW1Int.Y;
		}
		/// <summary>
		///<param name="BoundTopP1()">Bound.Top</param>
		///<returns>Bound.Top</returns>
		///</summary> 		
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Polygon, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
		public double BoundTopP1()
		{
			// Refreshes the cached P bounds first, exactly as BoundLeftP1 does.
			UpdateBoundingRectangleP();
			return boundTop;
		}
		/// <summary>
		///<param name="BoundTop()">Bound.top</param>
		///<returns>Bound.top</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Position, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
		public double BoundTop()
		{
			// Example: BoundTop1 30 with ScaleY 0.5 gives 15.
			return ScaleY * BoundTop1();
		}
		/// <summary>
		///<param name="BoundTopW()">Bound.Top.W.</param>
		///<returns>Bound.Top.W.</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Position, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
		public double BoundTopW()
		{
			// Adds the calibrated ImageOffsetW.Y to the scaled top.
			return BoundTop() + ImageOffsetW.Y;
		}
		/// <summary>
		///<param name="BoundTopP()">Bound.Top W.</param>
		///<returns>Bound.Top W.</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Polygon, MeasureUnitType.GeomUnit, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
		public double BoundTopP()
		{
			// Scales the refreshed P top edge by ScaleY.
			return ScaleY * BoundTopP1();
		}
		/// <summary>
		///<param name="BoundRight1()">Bound.Right</param>
		///<returns>Bound.Right</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Position1, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
		public int BoundRight1()
		{
			// Right edge is left plus width plus ImageOffset1Int.X. Example: BoundLeft 10,
			// BoundWidth 5 and offset 0 give 15.
			return Region.BoundLeft + Region.BoundWidth + ImageOffset1Int.X;
		}
		/// <summary>
		///<param name="BoundRightW1()">Bound.Right W.</param>
		///<returns>Bound.Right W.</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Position1, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
		public int BoundRightW1()
		{
			// Adds ImageOffsetW1Int.X on top of BoundRight1.
			return BoundRight1() + ImageOffsetW1Int.X;
		}
		/// <summary>
		///<param name="BoundRightP1()">Bound.Right</param>
		///<returns>Bound.Right</returns>
		///</summary> 
		[Attributes.Feature(FeatureGroup.Region, FeatureHierarchy.Polygon, MeasureUnitType.Pixel, "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayRectangle", true)]
		public double BoundRightP1()
		{
			// Calling BoundLeftP1 first runs UpdateBoundingRectangleP before BoundWidthP1 is added
			// to the refreshed left edge.
			return BoundLeftP1() + BoundWidthP1();
		}
		#endregion public methods
	}
}
