/*
 * Shared enumerations and a few small types for the analysis code. They cover numeric help
 * identifiers for every measurement feature, the feature hierarchy groups, length units, the unit
 * types of measured values, a pyramid callback, a shape kind and a wizard outcome. Most members
 * take implicit values, so a member's number comes from its position, and reordering or inserting
 * a member renumbers every member after it. Each MeasureUnit member names a resource key in
 * ProcessingResources through LocalizedDescription.
 */
using System;
using CyriTix;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing
{
	/// <summary>
	/// The help identifiers of the measurement features.
	/// </summary>
	///
	public enum FeatureHelpID
	{
		/// <summary>
		/// Help identifiers count up by one from 7001 in declaration order, so DistanceLeft is 7002
		/// and DistanceTop1 is 7003. Adding, removing or moving a member anywhere before the
		/// explicit DrawDiameter changes the value of every later member up to DrawFourierPolygon,
		/// so new identifiers belong at the end.
		/// </summary>
		DistanceLeft1 = 7001,
		DistanceLeft,
		DistanceTop1,
		DistanceTop,
		DistanceRight1,
		DistanceRight,
		DistanceBottom1,
		DistanceBottom,
		GetPolygon,
		GetBoundingPolygon,
		GetOuterBoundingPolygon,
		CenterLscX1,
		CenterLscY1,
		DiameterLsc1,
		DiameterMartinX,
		DiameterMartinY,
		ImageSizeX,
		ImageSizeY,
		ImageSizeX1,
		ImageSizeY1,
		ImageScaleX,
		ImageScaleY,
		PerimeterP,
		PerimeterPF,
		PerimeterP1,
		PerimeterPF1,
		AddLine,
		AddLineP,
		AddNormal,
		AddPoint,
		AddPointP,
		AddCircle,
		AddCircleP,
		AddPolygon,
		GetRegionBit,
		SetRegionBit,
		GetRegionValue,
		SetRegionValue,
		Var0Hack,
		ID,
		Index,
		IsContourCCW,
		Count,
		FirstPoint,
		Acp,
		AcpX,
		AcpXP,
		AcpY,
		AcpYP,
		BoundLeft1,
		BoundLeftP1,
		BoundLeft,
		BoundLeftP,
		BoundTop1,
		BoundTopP1,
		BoundTop,
		BoundTopP,
		BoundRight1,
		BoundRightP1,
		BoundRight,
		BoundRightP,
		BoundBottom1,
		BoundBottomP1,
		BoundBottom,
		BoundBottomP,
		BoundWidth1,
		BoundWidthP1,
		BoundWidth,
		BoundWidthP,
		BoundHeight1,
		BoundHeightP1,
		BoundHeight,
		BoundHeightP,
		Diameter1,
		Diameter,
		Radius1,
		Radius,
		FormCircle,
		FibreLength1,
		FibreLength,
		FeretRatio,
		Roundness,
		RoundnessP,
		Circularity,
		CircularityP,
		Compactness,
		Convexity,
		DistanceBorder1,
		DistanceBorder,
		GetFourierPolygon,
		Distance1,
		Distance,
		Distances1,
		Distances,
		Angle,
		CoordinatesX,
		CoordinatesY,
		Number,
		CoordinateX,
		CoordinateY,
		Class,
		ClassName,
		ClassNameParent,
		NeighRegionID,
		NeighRegCount0,
		NeighClassCount0,
		NeighClassCount,
		NeighHasRegClass0,
		NeighHasRegClass,
		NeighHasRegClassPara0,
		NeighHasRegClassPara,
		NeighRegCountClass0,
		NeighRegCountClass,
		NeighRegCountClassPara0,
		NeighRegCountClassPara,
		NeighBorderLength0,
		NeighRelBorderLength0,
		NeighRelArea0,
		NeighRelArea,
		NeighDistance,
		NeighDistanceClass,
		PerimeterYF,
		PerimeterFrameF1,
		PerimeterFrameF,
		PerimeterCrofton1,
		PerimeterCrofton,
		PerimeterCroftonF1,
		PerimeterCroftonF,
		PerimeterCroftonFrameF1,
		PerimeterCroftonFrameF,
		Area1,
		Area,
		AreaF1,
		AreaF,
		AreaP1,
		AreaP,
		Center1,
		Moment1,
		Moment,
		CenterX1,
		CenterY1,
		CenterXP1,
		CenterYP1,
		CenterX,
		CenterY,
		CenterXP,
		CenterYP,
		EllipseMajor1,
		EllipseMinor1,
		EllipseAngle1,
		EllipseMajorP1,
		EllipseMinorP1,
		EllipseAngleP1,
		EllipseMajor,
		EllipseMinor,
		EllipseAngle,
		EllipseMajorP,
		EllipseMinorP,
		EllipseAngleP,
		MomentHu1,
		MomentHu2,
		MomentHu3,
		MomentHu4,
		MomentHu5,
		MomentHu6,
		MomentHu7,
		FeretMin,
		FeretMin1,
		FeretMinP,
		FeretMax,
		FeretMax1,
		FeretMaxP,
		FeretMinAngle,
		FeretMinAngle1,
		FeretMinAngleP,
		FeretMaxAngle,
		FeretMaxAngle1,
		FeretMaxAngleP,
		FeretMinV,
		FeretMinV1,
		FeretMinVP,
		AreaConvex,
		AreaConvex1,
		PerimeterConvex,
		PerimeterConvex1,
		GetOrientedRectangle1,
		GetOctangle,
		GetXChords,
		GetYChords,
		ChordXCount,
		ChordYCount,
		ChordXMin,
		ChordYMin,
		ChordXMax,
		ChordYMax,
		ChordXMean,
		ChordYMean,
		ChordXStd,
		ChordYStd,
		Perimeter1,
		PerimeterX1,
		PerimeterXY1,
		PerimeterY1,
		PerimeterF1,
		PerimeterXF1,
		PerimeterXYF1,
		PerimeterYF1,
		Perimeter,
		PerimeterX,
		PerimeterXY,
		PerimeterY,
		PerimeterF,
		PerimeterXF,
		PerimeterXYF,
		Color,
		User0,
		User1,
		User2,
		User3,
		Var0,
		Var1,
		Var2,
		IntensityEllipseMinor,
		IntensityEllipseAngle,
		IntensityMomentHu1,
		IntensityMomentHu2,
		IntensityMomentHu3,
		IntensityMomentHu4,
		IntensityMomentHu5,
		IntensityMomentHu6,
		IntensityMomentHu7,
		ThresholdLowerMaximumPeak,
		ThresholdUpperMaximumPeak,
		ThresholdLowerOtsu,
		ThresholdUpperOtsu,
		ThresholdLowerIsoData,
		ThresholdUpperIsoData,
		ThresholdLowerThreeSigma,
		ThresholdUpperThreeSigma,
		ThresholdLowerTriangle,
		ThresholdUpperTriangle,
		IntensityEnergy,
		IntensityEntropy,
		IntensityMeanInner,
		IntensityMeanOuter,
		IntensityMean,
		PixelValue,
		MeanArg1,
		MeanReg,
		IntensityStd,
		IntensitySkewness,
		IntensityKurtosis,
		IntensitySum0,
		IntensitySum1,
		IntensitySum2,
		IntensitySum3,
		IntensitySum4,
		IntensityMoment1,
		IntensityMoment,
		IntensityCenterX1,
		IntensityCenterY1,
		IntensityCenterX,
		IntensityCenterY,
		IntensityEllipseMajor1,
		IntensityEllipseMinor1,
		IntensityEllipseAngle1,
		IntensityEllipseMajor,
		Haralick01,
		Haralick01Range,
		Haralick02,
		Haralick02Range,
		Haralick03,
		Haralick03Range,
		Haralick04,
		Haralick04Range,
		Haralick05,
		Haralick05Range,
		Haralick06,
		Haralick06Range,
		Haralick07,
		Haralick07Range,
		Haralick08,
		Haralick08Range,
		Haralick09,
		Haralick09Range,
		Haralick10,
		Haralick10Range,
		Haralick11,
		Haralick11Range,
		Haralick12,
		Haralick12Range,
		Haralick13,
		Haralick13Range,
		Haralick14,
		Haralick14Range,
		IntensityMinimum,
		IntensityMaximum,
		IntensityRange,
		IntensityMinimumPos,
		IntensityMinimumPosX,
		IntensityMinimumPosY,
		IntensityMaximumPos,
		IntensityMaximumPosX,
		IntensityMaximumPosY,
		ImageAcquisitionTime,
		ImageChannelName,
		/// <summary>
		/// This is an alias, not a new value: ImageMultiChannelName equals ImageChannelName (7306),
		/// and counting continues from there, so ImageDepthOfFocus is 7307. Because two names share
		/// one value, ToString on that value may return either name, while parsing either name
		/// gives the same identifier.
		/// </summary>
		ImageMultiChannelName = ImageChannelName,
		ImageDepthOfFocus,
		ImageFocusPosition,
		ImageIndexChannel,
		/// <summary>
		/// A second alias: ImageMultiChannelIndex shares ImageIndexChannel's value 7309, so
		/// ImageIndexPosition continues at 7310.
		/// </summary>
		ImageMultiChannelIndex = ImageIndexChannel,
		ImageIndexPosition,
		ImageIndexScene,
		ImageIndexTime,
		ImageIndexZ,
		ImageDocumentName,
		ImageRelativeTime,
		ImageRelativeTime1,
		ImageRelativeTime2,
		ImageRelativeTime3,
		ImageRelativeTime4,
		ImageLastWriteTime,
		ImageStageXPosition,
		ImageStageYPosition,
		RegionsCount,
		RegionsArea1,
		RegionsArea,
		RegionsAreaPercentage,
		RegionsIntensityMean,
		RegionsIntensityStd,
		RegionsIntensityMinimum,
		RegionsIntensityMaximum,
		DrawPolygon,
		DrawOuterBoundingPolygon,
		DrawBoundingRectangle,
		DrawOrientedRectangle,
		DrawOctangle,
		DrawFourierPolygon,
		/// <summary>
		/// Counting restarts here at an explicit 7338. DrawFourierPolygon just before it is 7336,
		/// so 7337 belongs to no member, and DrawCenter through RegionsIntensitySum2 follow as 7339
		/// to 7359. One member could be inserted above without reaching 7338, but a second would
		/// share DrawDiameter's value.
		/// </summary>
		DrawDiameter = 7338,
		DrawCenter,
		DrawFeretMax,
		DrawFeretMin,
		DrawText,
		DrawInteger,
		DrawFloat,
		DrawBoolean,
		DrawDateTime,
		DrawTimeSpan,
		DrawRegionsInteger,
		DrawRegionsFloat,
		DrawRegionsText,
		DrawRegionsBoolean,
		DrawRegionsDateTime,
		DrawRegionsTimeSpan,
		Custom,
		DiameterMic,
		DiameterMic1,
		RegionsIntensitySum0,
		RegionsIntensitySum1,
		RegionsIntensitySum2,
	}

	/// <summary>
	/// The hierarchy groups of the measurement features.
	/// </summary>
	///
	public enum FeatureHierarchy
	{
		/// <summary>
		/// Group values are explicit and not contiguous: 3 and 5 are unused, and the groups from
		/// Intensity onward start at 256. They therefore cannot serve directly as dense array
		/// indexes.
		/// </summary>
		Position = 0,
		Geometric = 1,
		Polygon = 2,
		User = 4,
		Image = 6,
		Neighbor = 7,
		Position1 = 8,
		Geometric1 = 9,
		Other = 10,
		Intensity = 256,
		Texture = 257,
		IntensityNeighbor = 258,
		Topo = 259,
		/// <summary>
		/// All is the single value 261, not a bitwise union of the groups, and the enum has no
		/// Flags attribute. Masking a group with All gives no consistent membership test: Texture
		/// 257 &amp; 261 is 257, but Polygon 2 &amp; 261 is 0.
		/// </summary>
		All = 261,
		None = 262,
		OBJECT = 263,
		IntensityMorphology = 264,
		ImageRelativeTime = 265,
		RegionSetsHierarchies = 266,
		ImageAnalysisObjectsHierarchies = 267,
		TrackingHierarchies = 268,
		ImageMeasureHierarchies = 269,
		// Names that callers of another version combine as flags: distinct bits above the values
		Description = 512,
		Size = 1024,
		Parameter = 2048,
		Morphology = 4096,
	}

	/// <summary>
	/// The measure unit.
	/// </summary>
	///
	public enum MeasureUnit
	{
		/// <summary>
		/// A pixel to meter conversion.
		/// </summary>
		///
		[LocalizedDescription("EnumPixel", typeof(ProcessingResources))]
		pixel,

		/// <summary>
		/// Unit meter.
		/// </summary>
		///
		[LocalizedDescription("EnumMeter", typeof(ProcessingResources))]
		m,

		/// <summary>
		/// Unit centimeter.
		/// </summary>
		///
		[LocalizedDescription("EnumCentimeter", typeof(ProcessingResources))]
		cm,

		/// <summary>
		/// The measure unit millimeter.
		/// </summary>
		///
		[LocalizedDescription("EnumMillimeter", typeof(ProcessingResources))]
		mm,

		/// <summary>
		/// The measure unit micrometer.
		/// </summary>
		///
		[LocalizedDescription("EnumMicrometer", typeof(ProcessingResources))]
		um,

		/// <summary>
		/// The measure unit nanometer.
		/// </summary>
		///
		[LocalizedDescription("EnumNanometer", typeof(ProcessingResources))]
		nm,

		/// <summary>
		/// The measure unit inch.
		/// </summary>
		///
		[LocalizedDescription("EnumInch", typeof(ProcessingResources))]
		inch,

		/// <summary>
		/// This is an american unmit defined as 1/1000 of inch
		/// </summary>
		///
		[LocalizedDescription("EnumMil", typeof(ProcessingResources))]
		mil,
	}

	/// <summary>
	/// The unit types of the measurement values.
	/// </summary>
	///
	public enum MeasureUnitType
	{
		/// <summary>
		/// None is first and therefore 0, so a default MeasureUnitType is None; the other members
		/// count up from it by one.
		/// </summary>
		None,
		Count,
		Percentage,
		Pixel,
		Pixel2,
		Pixel3,
		Pixel4,
		GeomUnit,
		GeomUnit2,
		GeomUnit3,
		GeomUnit4,
		IntensityUnit,
		IntensityUnit2,
		IntensityUnit3,
		IntensityUnit4,
		Bit,
		Angle,
		GeomUnitPerPixel,
		Micrometers,
		User,
	}

	/// <summary>
	/// Internal callback with the sender-plus-arguments shape of a .NET event handler, carrying a
	/// PyramidImageFinishedEventArgs.
	/// </summary>
	internal delegate void PyramidCallback(object sender, PyramidImageFinishedEventArgs e);

	/// <summary>
	/// Internal shape kinds numbered 0 to 3; a default value is Rectangle.
	/// </summary>
	internal enum ShapeItemType
	{
		Rectangle,
		Point,
		Line,
		Polygon,
	}

	/// <summary>
	/// Cancel is explicitly 0, so an uninitialized WizardResult reads as Cancel rather than as
	/// either save choice; SaveYes and SaveNo are 1 and 2.
	/// </summary>
	public enum WizardResult
	{
		Cancel = 0,
		SaveYes = 1,
		SaveNo = 2,
	}
}
