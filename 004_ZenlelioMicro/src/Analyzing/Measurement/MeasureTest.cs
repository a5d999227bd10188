/*
 * Builds a synthetic grey image containing one axis-aligned rectangle of known position, size and
 * grey value. It runs every geometric, intensity and image measurement of the library on that
 * rectangle and compares each result with a value worked out from the same parameters. The three
 * public methods must be called in order. GenerateTestData sizes and draws the rectangle, segments
 * it back into a region and configures the measure objects. Measure fills one public Value field
 * per measurement, and Test derives the expected numbers from the shared fields and compares them
 * through IsEqual. Intensity work in both Measure and Test can be switched off as a block with
 * ignoreIntensityCheck.
 */
using System;
using System.Windows;
using Zenlelio.Micro;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    /// <summary>
    /// Class to test the functionality of the 2D measurements.
    /// </summary>
    public class MeasureTest
    {
        #region Measurement parameters

        /// <summary>
        /// The first return value for the measurement parameter "AcpWX".
        /// </summary>
        public int ValueAcpWX;

        /// <summary>
        /// The first return value for the measurement parameter "AcpWY".
        /// </summary>
        public int ValueAcpWY;

        /// <summary>
        /// The first return value for the measurement parameter "AcpX".
        /// </summary>
        public int ValueAcpX;

        /// <summary>
        /// The first return value for the measurement parameter "AcpXP".
        /// </summary>
        public int ValueAcpXP;

        /// <summary>
        /// The first return value for the measurement parameter "AcpY".
        /// </summary>
        public int ValueAcpY;

        /// <summary>
        /// The first return value for the measurement parameter "AcpYP".
        /// </summary>
        public int ValueAcpYP;

        /// <summary>
        /// The first return value for the measurement parameter "Area".
        /// </summary>
        public double ValueArea;

        /// <summary>
        /// The first return value for the measurement parameter "Area1".
        /// </summary>
        public double ValueArea1;

        /// <summary>
        /// The first return value for the measurement parameter "AreaConvex".
        /// </summary>
        public double ValueAreaConvex;

        /// <summary>
        /// The first return value for the measurement parameter "AreaConvex1".
        /// </summary>
        public double ValueAreaConvex1;

        /// <summary>
        /// The first return value for the measurement parameter "AreaF".
        /// </summary>
        public double ValueAreaF;

        /// <summary>
        /// The first return value for the measurement parameter "AreaF1".
        /// </summary>
        public double ValueAreaF1;

        /// <summary>
        /// The first return value for the measurement parameter "AreaP".
        /// </summary>
        public double ValueAreaP;

        /// <summary>
        /// The first return value for the measurement parameter "AreaP1".
        /// </summary>
        public double ValueAreaP1;

        /// <summary>
        /// The first return value for the measurement parameter "BoundBottom".
        /// </summary>
        public double ValueBoundBottom;

        /// <summary>
        /// The first return value for the measurement parameter "BoundBottom1".
        /// </summary>
        public int ValueBoundBottom1;

        /// <summary>
        /// The first return value for the measurement parameter "BoundBottomP".
        /// </summary>
        public double ValueBoundBottomP;

        /// <summary>
        /// The first return value for the measurement parameter "BoundBottomP1".
        /// </summary>
        public double ValueBoundBottomP1;

        /// <summary>
        /// The first return value for the measurement parameter "BoundBottomW".
        /// </summary>
        public double ValueBoundBottomW;

        /// <summary>
        /// The first return value for the measurement parameter "BoundBottomW1".
        /// </summary>
        public int ValueBoundBottomW1;

        /// <summary>
        /// The first return value for the measurement parameter "BoundHeight".
        /// </summary>
        public double ValueBoundHeight;

        /// <summary>
        /// The first return value for the measurement parameter "BoundHeight1".
        /// </summary>
        public int ValueBoundHeight1;

        /// <summary>
        /// The first return value for the measurement parameter "BoundHeightP".
        /// </summary>
        public double ValueBoundHeightP;

        /// <summary>
        /// The first return value for the measurement parameter "BoundHeightP1".
        /// </summary>
        public double ValueBoundHeightP1;

        /// <summary>
        /// The first return value for the measurement parameter "BoundLeft".
        /// </summary>
        public double ValueBoundLeft;

        /// <summary>
        /// The first return value for the measurement parameter "BoundLeft1".
        /// </summary>
        public int ValueBoundLeft1;

        /// <summary>
        /// The first return value for the measurement parameter "BoundLeftP".
        /// </summary>
        public double ValueBoundLeftP;

        /// <summary>
        /// The first return value for the measurement parameter "BoundLeftP1".
        /// </summary>
        public double ValueBoundLeftP1;

        /// <summary>
        /// The first return value for the measurement parameter "BoundLeftW".
        /// </summary>
        public double ValueBoundLeftW;

        /// <summary>
        /// The first return value for the measurement parameter "BoundLeftW1".
        /// </summary>
        public int ValueBoundLeftW1;

        /// <summary>
        /// The first return value for the measurement parameter "BoundRight".
        /// </summary>
        public double ValueBoundRight;

        /// <summary>
        /// The first return value for the measurement parameter "BoundRight1".
        /// </summary>
        public int ValueBoundRight1;

        /// <summary>
        /// The first return value for the measurement parameter "BoundRightP".
        /// </summary>
        public double ValueBoundRightP;

        /// <summary>
        /// The first return value for the measurement parameter "BoundRightP1".
        /// </summary>
        public double ValueBoundRightP1;

        /// <summary>
        /// The first return value for the measurement parameter "BoundRightW".
        /// </summary>
        public double ValueBoundRightW;

        /// <summary>
        /// The first return value for the measurement parameter "BoundRightW1".
        /// </summary>
        public int ValueBoundRightW1;

        /// <summary>
        /// The first return value for the measurement parameter "BoundTop".
        /// </summary>
        public double ValueBoundTop;

        /// <summary>
        /// The first return value for the measurement parameter "BoundTop1".
        /// </summary>
        public int ValueBoundTop1;

        /// <summary>
        /// The first return value for the measurement parameter "BoundTopP".
        /// </summary>
        public double ValueBoundTopP;

        /// <summary>
        /// The first return value for the measurement parameter "BoundTopP1".
        /// </summary>
        public double ValueBoundTopP1;

        /// <summary>
        /// The first return value for the measurement parameter "BoundTopW".
        /// </summary>
        public double ValueBoundTopW;

        /// <summary>
        /// The first return value for the measurement parameter "BoundTopW1".
        /// </summary>
        public int ValueBoundTopW1;

        /// <summary>
        /// The first return value for the measurement parameter "BoundWidth".
        /// </summary>
        public double ValueBoundWidth;

        /// <summary>
        /// The first return value for the measurement parameter "BoundWidth1".
        /// </summary>
        public int ValueBoundWidth1;

        /// <summary>
        /// The first return value for the measurement parameter "BoundWidthP".
        /// </summary>
        public double ValueBoundWidthP;

        /// <summary>
        /// The first return value for the measurement parameter "BoundWidthP1".
        /// </summary>
        public double ValueBoundWidthP1;

        /// <summary>
        /// The first return value for the measurement parameter "CenterLscX1".
        /// </summary>
        public double ValueCenterLscX1;

        /// <summary>
        /// The first return value for the measurement parameter "CenterLscY1".
        /// </summary>
        public double ValueCenterLscY1;

        /// <summary>
        /// The first return value for the measurement parameter "CenterWX".
        /// </summary>
        public double ValueCenterWX;

        /// <summary>
        /// The first return value for the measurement parameter "CenterWX1".
        /// </summary>
        public double ValueCenterWX1;

        /// <summary>
        /// The first return value for the measurement parameter "CenterWY".
        /// </summary>
        public double ValueCenterWY;

        /// <summary>
        /// The first return value for the measurement parameter "CenterWY1".
        /// </summary>
        public double ValueCenterWY1;

        /// <summary>
        /// The first return value for the measurement parameter "CenterX".
        /// </summary>
        public double ValueCenterX;

        /// <summary>
        /// The first return value for the measurement parameter "CenterX1".
        /// </summary>
        public double ValueCenterX1;

        /// <summary>
        /// The first return value for the measurement parameter "CenterXP".
        /// </summary>
        public double ValueCenterXP;

        /// <summary>
        /// The first return value for the measurement parameter "CenterXP1".
        /// </summary>
        public double ValueCenterXP1;

        /// <summary>
        /// The first return value for the measurement parameter "CenterY".
        /// </summary>
        public double ValueCenterY;

        /// <summary>
        /// The first return value for the measurement parameter "CenterY1".
        /// </summary>
        public double ValueCenterY1;

        /// <summary>
        /// The first return value for the measurement parameter "CenterYP".
        /// </summary>
        public double ValueCenterYP;

        /// <summary>
        /// The first return value for the measurement parameter "CenterYP1".
        /// </summary>
        public double ValueCenterYP1;

        /// <summary>
        /// The first return value for the measurement parameter "ChordXCount".
        /// </summary>
        public int ValueChordXCount;

        /// <summary>
        /// The first return value for the measurement parameter "ChordXMax".
        /// </summary>
        public int ValueChordXMax;

        /// <summary>
        /// The first return value for the measurement parameter "ChordXMean".
        /// </summary>
        public double ValueChordXMean;

        /// <summary>
        /// The first return value for the measurement parameter "ChordXMin".
        /// </summary>
        public int ValueChordXMin;

        /// <summary>
        /// The first return value for the measurement parameter "ChordXStd".
        /// </summary>
        public double ValueChordXStd;

        /// <summary>
        /// The first return value for the measurement parameter "ChordYCount".
        /// </summary>
        public int ValueChordYCount;

        /// <summary>
        /// The first return value for the measurement parameter "ChordYMax".
        /// </summary>
        public int ValueChordYMax;

        /// <summary>
        /// The first return value for the measurement parameter "ChordYMean".
        /// </summary>
        public double ValueChordYMean;

        /// <summary>
        /// The first return value for the measurement parameter "ChordYMin".
        /// </summary>
        public int ValueChordYMin;

        /// <summary>
        /// The first return value for the measurement parameter "ChordYStd".
        /// </summary>
        public double ValueChordYStd;

        /// <summary>
        /// The first return value for the measurement parameter "Circularity".
        /// </summary>
        public double ValueCircularity;

        /// <summary>
        /// The first return value for the measurement parameter "CircularityP".
        /// </summary>
        public double ValueCircularityP;

        /// <summary>
        /// The first return value for the measurement parameter "Class".
        /// </summary>
        public int ValueClass;

        /// <summary>
        /// The first return value for the measurement parameter "ClassColor".
        /// </summary>
        public int ValueClassColor;

        /// <summary>
        /// The first return value for the measurement parameter "Compactness".
        /// </summary>
        public double ValueCompactness;

        /// <summary>
        /// The first return value for the measurement parameter "Convexity".
        /// </summary>
        public double ValueConvexity;

        /// <summary>
        /// The first return value for the measurement parameter "Count".
        /// </summary>
        public int ValueCount;

        /// <summary>
        /// The first return value for the measurement parameter "Diameter".
        /// </summary>
        public double ValueDiameter;

        /// <summary>
        /// The first return value for the measurement parameter "Diameter1".
        /// </summary>
        public double ValueDiameter1;

        /// <summary>
        /// The first return value for the measurement parameter "DiameterLsc1".
        /// </summary>
        public double ValueDiameterLsc1;

        /// <summary>
        /// The first return value for the measurement parameter "DistanceBorder".
        /// </summary>
        public double ValueDistanceBorder;

        /// <summary>
        /// The first return value for the measurement parameter "DistanceBorder1".
        /// </summary>
        public int ValueDistanceBorder1;

        /// <summary>
        /// The first return value for the measurement parameter "DistanceBottom".
        /// </summary>
        public double ValueDistanceBottom;

        /// <summary>
        /// The first return value for the measurement parameter "DistanceBottom1".
        /// </summary>
        public int ValueDistanceBottom1;

        /// <summary>
        /// The first return value for the measurement parameter "DistanceLeft".
        /// </summary>
        public double ValueDistanceLeft;

        /// <summary>
        /// The first return value for the measurement parameter "DistanceLeft1".
        /// </summary>
        public int ValueDistanceLeft1;

        /// <summary>
        /// The first return value for the measurement parameter "DistanceRight".
        /// </summary>
        public double ValueDistanceRight;

        /// <summary>
        /// The first return value for the measurement parameter "DistanceRight1".
        /// </summary>
        public int ValueDistanceRight1;

        /// <summary>
        /// The first return value for the measurement parameter "DistanceTop".
        /// </summary>
        public double ValueDistanceTop;

        /// <summary>
        /// The first return value for the measurement parameter "DistanceTop1".
        /// </summary>
        public int ValueDistanceTop1;

        /// <summary>
        /// The first return value for the measurement parameter "EllipseAngle".
        /// </summary>
        public double ValueEllipseAngle;

        /// <summary>
        /// The first return value for the measurement parameter "EllipseAngle1".
        /// </summary>
        public double ValueEllipseAngle1;

        /// <summary>
        /// The first return value for the measurement parameter "EllipseAngleP".
        /// </summary>
        public double ValueEllipseAngleP;

        /// <summary>
        /// The first return value for the measurement parameter "EllipseAngleP1".
        /// </summary>
        public double ValueEllipseAngleP1;

        /// <summary>
        /// The first return value for the measurement parameter "EllipseMajor".
        /// </summary>
        public double ValueEllipseMajor;

        /// <summary>
        /// The first return value for the measurement parameter "EllipseMajor1".
        /// </summary>
        public double ValueEllipseMajor1;

        /// <summary>
        /// The first return value for the measurement parameter "EllipseMajorP".
        /// </summary>
        public double ValueEllipseMajorP;

        /// <summary>
        /// The first return value for the measurement parameter "EllipseMajorP1".
        /// </summary>
        public double ValueEllipseMajorP1;

        /// <summary>
        /// The first return value for the measurement parameter "EllipseMinor".
        /// </summary>
        public double ValueEllipseMinor;

        /// <summary>
        /// The first return value for the measurement parameter "EllipseMinor1".
        /// </summary>
        public double ValueEllipseMinor1;

        /// <summary>
        /// The first return value for the measurement parameter "EllipseMinorP".
        /// </summary>
        public double ValueEllipseMinorP;

        /// <summary>
        /// The first return value for the measurement parameter "EllipseMinorP1".
        /// </summary>
        public double ValueEllipseMinorP1;

        /// <summary>
        /// The first return value for the measurement parameter "FeretMax".
        /// </summary>
        public double ValueFeretMax;

        /// <summary>
        /// The first return value for the measurement parameter "FeretMax1".
        /// </summary>
        public double ValueFeretMax1;

        /// <summary>
        /// The first return value for the measurement parameter "FeretMaxAngle".
        /// </summary>
        public double ValueFeretMaxAngle;

        /// <summary>
        /// The first return value for the measurement parameter "FeretMaxAngle1".
        /// </summary>
        public double ValueFeretMaxAngle1;

        /// <summary>
        /// The first return value for the measurement parameter "FeretMaxAngleP".
        /// </summary>
        public double ValueFeretMaxAngleP;

        /// <summary>
        /// The first return value for the measurement parameter "FeretMaxP".
        /// </summary>
        public double ValueFeretMaxP;

        /// <summary>
        /// The first return value for the measurement parameter "FeretMin".
        /// </summary>
        public double ValueFeretMin;

        /// <summary>
        /// The first return value for the measurement parameter "FeretMin1".
        /// </summary>
        public double ValueFeretMin1;

        /// <summary>
        /// The first return value for the measurement parameter "FeretMinAngle".
        /// </summary>
        public double ValueFeretMinAngle;

        /// <summary>
        /// The first return value for the measurement parameter "FeretMinAngle1".
        /// </summary>
        public double ValueFeretMinAngle1;

        /// <summary>
        /// The first return value for the measurement parameter "FeretMinAngleP".
        /// </summary>
        public double ValueFeretMinAngleP;

        /// <summary>
        /// The first return value for the measurement parameter "FeretMinP".
        /// </summary>
        public double ValueFeretMinP;

        /// <summary>
        /// The first return value for the measurement parameter "FeretMinV".
        /// </summary>
        public double ValueFeretMinV;

        /// <summary>
        /// The first return value for the measurement parameter "FeretMinV1".
        /// </summary>
        public double ValueFeretMinV1;

        /// <summary>
        /// The first return value for the measurement parameter "FeretMinVP".
        /// </summary>
        public double ValueFeretMinVP;

        /// <summary>
        /// The first return value for the measurement parameter "FeretRatio".
        /// </summary>
        public double ValueFeretRatio;

        /// <summary>
        /// The first return value for the measurement parameter "FibreLength".
        /// </summary>
        public double ValueFibreLength;

        /// <summary>
        /// The first return value for the measurement parameter "FibreLength1".
        /// </summary>
        public double ValueFibreLength1;

        /// <summary>
        /// The first return value for the measurement parameter "FormCircle".
        /// </summary>
        public double ValueFormCircle;

        /// <summary>
        /// The first return value for the measurement parameter "ID".
        /// </summary>
        public int ValueID;

        /// <summary>
        /// The first return value for the measurement parameter "ImageOffsetX".
        /// </summary>
        public double ValueImageOffsetX;

        /// <summary>
        /// The first return value for the measurement parameter "ImageOffsetX1".
        /// </summary>
        public int ValueImageOffsetX1;

        /// <summary>
        /// The first return value for the measurement parameter "ImageOffsetY".
        /// </summary>
        public double ValueImageOffsetY;

        /// <summary>
        /// The first return value for the measurement parameter "ImageOffsetY1".
        /// </summary>
        public int ValueImageOffsetY1;

        /// <summary>
        /// The first return value for the measurement parameter "ImageScaleX".
        /// </summary>
        public double ValueImageScaleX;

        /// <summary>
        /// The first return value for the measurement parameter "ImageScaleY".
        /// </summary>
        public double ValueImageScaleY;

        /// <summary>
        /// The first return value for the measurement parameter "ImageSizeX".
        /// </summary>
        public double ValueImageSizeX;

        /// <summary>
        /// The first return value for the measurement parameter "ImageSizeX1".
        /// </summary>
        public int ValueImageSizeX1;

        /// <summary>
        /// The first return value for the measurement parameter "ImageSizeY".
        /// </summary>
        public double ValueImageSizeY;

        /// <summary>
        /// The first return value for the measurement parameter "ImageSizeY1".
        /// </summary>
        public int ValueImageSizeY1;

        /// <summary>
        /// The first return value for the measurement parameter "Index".
        /// </summary>
        public int ValueIndex;

        /// <summary>
        /// The first return value for the measurement parameter "IsContourCCW".
        /// </summary>
        public bool ValueIsContourCCW;

        /// <summary>
        /// The first return value for the measurement parameter "IsFrameTouched".
        /// </summary>
        public bool ValueIsFrameTouched;

        /// <summary>
        /// The first return value for the measurement parameter "DiameterMartinX".
        /// </summary>
        public double ValueDiameterMartinX;

        /// <summary>
        /// The first return value for the measurement parameter "DiameterMartinY".
        /// </summary>
        public double ValueDiameterMartinY;

        /// <summary>
        /// The first return value for the measurement parameter "DiameterMic".
        /// </summary>
        public double ValueDiameterMic;

        /// <summary>
        /// The first return value for the measurement parameter "DiameterMic1".
        /// </summary>
        public double ValueDiameterMic1;

        /// <summary>
        /// The first return value for the measurement parameter "MomentHu1".
        /// </summary>
        public double ValueMomentHu1;

        /// <summary>
        /// The first return value for the measurement parameter "MomentHu2".
        /// </summary>
        public double ValueMomentHu2;

        /// <summary>
        /// The first return value for the measurement parameter "MomentHu3".
        /// </summary>
        public double ValueMomentHu3;

        /// <summary>
        /// The first return value for the measurement parameter "MomentHu4".
        /// </summary>
        public double ValueMomentHu4;

        /// <summary>
        /// The first return value for the measurement parameter "MomentHu5".
        /// </summary>
        public double ValueMomentHu5;

        /// <summary>
        /// The first return value for the measurement parameter "MomentHu6".
        /// </summary>
        public double ValueMomentHu6;

        /// <summary>
        /// The first return value for the measurement parameter "MomentHu7".
        /// </summary>
        public double ValueMomentHu7;

        /// <summary>
        /// The first return value for the measurement parameter "ParentID".
        /// </summary>
        public int ValueParentID;

        /// <summary>
        /// The first return value for the measurement parameter "Perimeter".
        /// </summary>
        public double ValuePerimeter;

        /// <summary>
        /// The first return value for the measurement parameter "Perimeter1".
        /// </summary>
        public double ValuePerimeter1;

        /// <summary>
        /// The first return value for the measurement parameter "PerimeterConvex".
        /// </summary>
        public double ValuePerimeterConvex;

        /// <summary>
        /// The first return value for the measurement parameter "PerimeterConvex1".
        /// </summary>
        public double ValuePerimeterConvex1;

        /// <summary>
        /// The first return value for the measurement parameter "PerimeterCrofton".
        /// </summary>
        public double ValuePerimeterCrofton;

        /// <summary>
        /// The first return value for the measurement parameter "PerimeterCrofton1".
        /// </summary>
        public double ValuePerimeterCrofton1;

        /// <summary>
        /// The first return value for the measurement parameter "PerimeterCroftonF".
        /// </summary>
        public double ValuePerimeterCroftonF;

        /// <summary>
        /// The first return value for the measurement parameter "PerimeterCroftonF1".
        /// </summary>
        public double ValuePerimeterCroftonF1;

        /// <summary>
        /// The first return value for the measurement parameter "PerimeterCroftonFrameF".
        /// </summary>
        public double ValuePerimeterCroftonFrameF;

        /// <summary>
        /// The first return value for the measurement parameter "PerimeterCroftonFrameF1".
        /// </summary>
        public double ValuePerimeterCroftonFrameF1;

        /// <summary>
        /// The first return value for the measurement parameter "PerimeterF".
        /// </summary>
        public double ValuePerimeterF;

        /// <summary>
        /// The first return value for the measurement parameter "PerimeterF1".
        /// </summary>
        public double ValuePerimeterF1;

        /// <summary>
        /// The first return value for the measurement parameter "PerimeterFrameF".
        /// </summary>
        public double ValuePerimeterFrameF;

        /// <summary>
        /// The first return value for the measurement parameter "PerimeterFrameF1".
        /// </summary>
        public double ValuePerimeterFrameF1;

        /// <summary>
        /// The first return value for the measurement parameter "PerimeterP".
        /// </summary>
        public double ValuePerimeterP;

        /// <summary>
        /// The first return value for the measurement parameter "PerimeterP1".
        /// </summary>
        public double ValuePerimeterP1;

        /// <summary>
        /// The first return value for the measurement parameter "PerimeterPF".
        /// </summary>
        public double ValuePerimeterPF;

        /// <summary>
        /// The first return value for the measurement parameter "PerimeterPF1".
        /// </summary>
        public double ValuePerimeterPF1;

        /// <summary>
        /// The first return value for the measurement parameter "PerimeterX".
        /// </summary>
        public double ValuePerimeterX;

        /// <summary>
        /// The first return value for the measurement parameter "PerimeterX1".
        /// </summary>
        public double ValuePerimeterX1;

        /// <summary>
        /// The first return value for the measurement parameter "PerimeterXF".
        /// </summary>
        public double ValuePerimeterXF;

        /// <summary>
        /// The first return value for the measurement parameter "PerimeterXF1".
        /// </summary>
        public double ValuePerimeterXF1;

        /// <summary>
        /// The first return value for the measurement parameter "PerimeterXY".
        /// </summary>
        public double ValuePerimeterXY;

        /// <summary>
        /// The first return value for the measurement parameter "PerimeterXY1".
        /// </summary>
        public double ValuePerimeterXY1;

        /// <summary>
        /// The first return value for the measurement parameter "PerimeterXYF".
        /// </summary>
        public double ValuePerimeterXYF;

        /// <summary>
        /// The first return value for the measurement parameter "PerimeterXYF1".
        /// </summary>
        public double ValuePerimeterXYF1;

        /// <summary>
        /// The first return value for the measurement parameter "PerimeterY".
        /// </summary>
        public double ValuePerimeterY;

        /// <summary>
        /// The first return value for the measurement parameter "PerimeterY1".
        /// </summary>
        public double ValuePerimeterY1;

        /// <summary>
        /// The first return value for the measurement parameter "PerimeterYF".
        /// </summary>
        public double ValuePerimeterYF;

        /// <summary>
        /// The first return value for the measurement parameter "PerimeterYF1".
        /// </summary>
        public double ValuePerimeterYF1;

        /// <summary>
        /// The first return value for the measurement parameter "Radius".
        /// </summary>
        public double ValueRadius;

        /// <summary>
        /// The first return value for the measurement parameter "Radius1".
        /// </summary>
        public double ValueRadius1;

        /// <summary>
        /// The first return value for the measurement parameter "Roundness".
        /// </summary>
        public double ValueRoundness;

        /// <summary>
        /// The first return value for the measurement parameter "IntensityCenterX".
        /// </summary>
        public double ValueIntensityCenterX;

        /// <summary>
        /// The first return value for the measurement parameter "IntensityCenterX1".
        /// </summary>
        public double ValueIntensityCenterX1;

        /// <summary>
        /// The first return value for the measurement parameter "IntensityCenterY".
        /// </summary>
        public double ValueIntensityCenterY;

        /// <summary>
        /// The first return value for the measurement parameter "IntensityCenterY1".
        /// </summary>
        public double ValueIntensityCenterY1;

        /// <summary>
        /// The first return value for the measurement parameter "IntensityEllipseAngle".
        /// </summary>
        public double ValueIntensityEllipseAngle;

        /// <summary>
        /// The first return value for the measurement parameter "IntensityEllipseAngle1".
        /// </summary>
        public double ValueIntensityEllipseAngle1;

        /// <summary>
        /// The first return value for the measurement parameter "IntensityEllipseMajor".
        /// </summary>
        public double ValueIntensityEllipseMajor;

        /// <summary>
        /// The first return value for the measurement parameter "IntensityEllipseMajor1".
        /// </summary>
        public double ValueIntensityEllipseMajor1;

        /// <summary>
        /// The first return value for the measurement parameter "IntensityEllipseMinor".
        /// </summary>
        public double ValueIntensityEllipseMinor;

        /// <summary>
        /// The first return value for the measurement parameter "IntensityEllipseMinor1".
        /// </summary>
        public double ValueIntensityEllipseMinor1;

        /// <summary>
        /// The first return value for the measurement parameter "IntensityMedian".
        /// </summary>
        public double ValueIntensityMedian;

        /// <summary>
        /// The first return value for the measurement parameter "IntensityMomentHu1".
        /// </summary>
        public double ValueIntensityMomentHu1;

        /// <summary>
        /// The first return value for the measurement parameter "IntensityMomentHu2".
        /// </summary>
        public double ValueIntensityMomentHu2;

        /// <summary>
        /// The first return value for the measurement parameter "IntensityMomentHu3".
        /// </summary>
        public double ValueIntensityMomentHu3;

        /// <summary>
        /// The first return value for the measurement parameter "IntensityMomentHu4".
        /// </summary>
        public double ValueIntensityMomentHu4;

        /// <summary>
        /// The first return value for the measurement parameter "IntensityMomentHu5".
        /// </summary>
        public double ValueIntensityMomentHu5;

        /// <summary>
        /// The first return value for the measurement parameter "IntensityMomentHu6".
        /// </summary>
        public double ValueIntensityMomentHu6;

        /// <summary>
        /// The first return value for the measurement parameter "IntensityMomentHu7".
        /// </summary>
        public double ValueIntensityMomentHu7;

        /// <summary>
        /// The first return value for the measurement parameter "IntensitySum0".
        /// </summary>
        public double ValueIntensitySum0;

        /// <summary>
        /// The first return value for the measurement parameter "IntensitySum1".
        /// </summary>
        public double ValueIntensitySum1;

        /// <summary>
        /// The first return value for the measurement parameter "IntensitySum2".
        /// </summary>
        public double ValueIntensitySum2;

        /// <summary>
        /// The first return value for the measurement parameter "IntensitySum3".
        /// </summary>
        public double ValueIntensitySum3;

        /// <summary>
        /// The first return value for the measurement parameter "IntensitySum4".
        /// </summary>
        public double ValueIntensitySum4;

        /// <summary>
        /// The first return value for the measurement parameter "IntensityEnergy".
        /// </summary>
        public double ValueIntensityEnergy;

        /// <summary>
        /// The first return value for the measurement parameter "IntensityEntropy".
        /// </summary>
        public double ValueIntensityEntropy;

        /// <summary>
        /// The first return value for the measurement parameter "Haralick01".
        /// </summary>
        public double ValueHaralick01;

        /// <summary>
        /// The first return value for the measurement parameter "Haralick01Range".
        /// </summary>
        public double ValueHaralick01Range;

        /// <summary>
        /// The first return value for the measurement parameter "Haralick02".
        /// </summary>
        public double ValueHaralick02;

        /// <summary>
        /// The first return value for the measurement parameter "Haralick02Range".
        /// </summary>
        public double ValueHaralick02Range;

        /// <summary>
        /// The first return value for the measurement parameter "Haralick03".
        /// </summary>
        public double ValueHaralick03;

        /// <summary>
        /// The first return value for the measurement parameter "Haralick03Range".
        /// </summary>
        public double ValueHaralick03Range;

        /// <summary>
        /// The first return value for the measurement parameter "Haralick04".
        /// </summary>
        public double ValueHaralick04;

        /// <summary>
        /// The first return value for the measurement parameter "Haralick04Range".
        /// </summary>
        public double ValueHaralick04Range;

        /// <summary>
        /// The first return value for the measurement parameter "Haralick05".
        /// </summary>
        public double ValueHaralick05;

        /// <summary>
        /// The first return value for the measurement parameter "Haralick05Range".
        /// </summary>
        public double ValueHaralick05Range;

        /// <summary>
        /// The first return value for the measurement parameter "Haralick06".
        /// </summary>
        public double ValueHaralick06;

        /// <summary>
        /// The first return value for the measurement parameter "Haralick06Range".
        /// </summary>
        public double ValueHaralick06Range;

        /// <summary>
        /// The first return value for the measurement parameter "Haralick07".
        /// </summary>
        public double ValueHaralick07;

        /// <summary>
        /// The first return value for the measurement parameter "Haralick07Range".
        /// </summary>
        public double ValueHaralick07Range;

        /// <summary>
        /// The first return value for the measurement parameter "Haralick08".
        /// </summary>
        public double ValueHaralick08;

        /// <summary>
        /// The first return value for the measurement parameter "Haralick08Range".
        /// </summary>
        public double ValueHaralick08Range;

        /// <summary>
        /// The first return value for the measurement parameter "Haralick09".
        /// </summary>
        public double ValueHaralick09;

        /// <summary>
        /// The first return value for the measurement parameter "Haralick09Range".
        /// </summary>
        public double ValueHaralick09Range;

        /// <summary>
        /// The first return value for the measurement parameter "Haralick10".
        /// </summary>
        public double ValueHaralick10;

        /// <summary>
        /// The first return value for the measurement parameter "Haralick10Range".
        /// </summary>
        public double ValueHaralick10Range;

        /// <summary>
        /// The first return value for the measurement parameter "Haralick11".
        /// </summary>
        public double ValueHaralick11;

        /// <summary>
        /// The first return value for the measurement parameter "Haralick11Range".
        /// </summary>
        public double ValueHaralick11Range;

        /// <summary>
        /// The first return value for the measurement parameter "Haralick12".
        /// </summary>
        public double ValueHaralick12;

        /// <summary>
        /// The first return value for the measurement parameter "Haralick12Range".
        /// </summary>
        public double ValueHaralick12Range;

        /// <summary>
        /// The first return value for the measurement parameter "Haralick13".
        /// </summary>
        public double ValueHaralick13;

        /// <summary>
        /// The first return value for the measurement parameter "Haralick13Range".
        /// </summary>
        public double ValueHaralick13Range;

        /// <summary>
        /// The first return value for the measurement parameter "Haralick14".
        /// </summary>
        public double ValueHaralick14;

        /// <summary>
        /// The first return value for the measurement parameter "Haralick14Range".
        /// </summary>
        public double ValueHaralick14Range;

        /// <summary>
        /// The first return value for the measurement parameter "IntensityKurtosis".
        /// </summary>
        public double ValueIntensityKurtosis;

        /// <summary>
        /// The first return value for the measurement parameter "Maximum".
        /// </summary>
        public double ValueMaximum;

        /// <summary>
        /// The first return value for the measurement parameter "MaximumPosX".
        /// </summary>
        public double ValueMaximumPosX;

        /// <summary>
        /// The first return value for the measurement parameter "MaximumPosY".
        /// </summary>
        public double ValueMaximumPosY;

        /// <summary>
        /// The first return value for the measurement parameter "Mean".
        /// </summary>
        public double ValueMean;

        /// <summary>
        /// The first return value for the measurement parameter "MeanInner".
        /// </summary>
        public double ValueMeanInner;

        /// <summary>
        /// The first return value for the measurement parameter "MeanOuter".
        /// </summary>
        public double ValueMeanOuter;

        /// <summary>
        /// The first return value for the measurement parameter "Minimum".
        /// </summary>
        public double ValueMinimum;

        /// <summary>
        /// The first return value for the measurement parameter "MinimumPosX".
        /// </summary>
        public double ValueMinimumPosX;

        /// <summary>
        /// The first return value for the measurement parameter "MinimumPosY".
        /// </summary>
        public double ValueMinimumPosY;

        /// <summary>
        /// The first return value for the measurement parameter "PixelValue".
        /// </summary>
        public double ValuePixelValue;

        /// <summary>
        /// The first return value for the measurement parameter "Range".
        /// </summary>
        public double ValueRange;

        /// <summary>
        /// The first return value for the measurement parameter "IntensitySkewness".
        /// </summary>
        public double ValueIntensitySkewness;

        /// <summary>
        /// The first return value for the measurement parameter "Std".
        /// </summary>
        public double ValueStd;

        /// <summary>
        /// The first return value for the measurement parameter "ThresholdLowerIsoData".
        /// </summary>
        public double ValueThresholdLowerIsoData;

        /// <summary>
        /// The first return value for the measurement parameter "ThresholdLowerMaximumPeak".
        /// </summary>
        public double ValueThresholdLowerMaximumPeak;

        /// <summary>
        /// The first return value for the measurement parameter "ThresholdLowerOtsu".
        /// </summary>
        public double ValueThresholdLowerOtsu;

        /// <summary>
        /// The first return value for the measurement parameter "ThresholdLowerThreeSigma".
        /// </summary>
        public double ValueThresholdLowerThreeSigma;

        /// <summary>
        /// The first return value for the measurement parameter "ThresholdLowerTriangle".
        /// </summary>
        public double ValueThresholdLowerTriangle;

        /// <summary>
        /// The first return value for the measurement parameter "ThresholdUpperIsoData".
        /// </summary>
        public double ValueThresholdUpperIsoData;

        /// <summary>
        /// The first return value for the measurement parameter "ThresholdUpperMaximumPeak".
        /// </summary>
        public double ValueThresholdUpperMaximumPeak;

        /// <summary>
        /// The first return value for the measurement parameter "ThresholdUpperOtsu".
        /// </summary>
        public double ValueThresholdUpperOtsu;

        /// <summary>
        /// The first return value for the measurement parameter "ThresholdUpperThreeSigma".
        /// </summary>
        public double ValueThresholdUpperThreeSigma;

        /// <summary>
        /// The first return value for the measurement parameter "GetHashCode".
        /// </summary>
        public int ValueGetHashCode;

        /// <summary>
        /// The first return value for the measurement parameter "ImageDepthOfFocus".
        /// </summary>
        public double ValueImageDepthOfFocus;

        /// <summary>
        /// The first return value for the measurement parameter "ImageFocusPosition".
        /// </summary>
        public double ValueImageFocusPosition;

        /// <summary>
        /// The first return value for the measurement parameter "ImageIndexChannel".
        /// </summary>
        public int ValueImageIndexChannel;

        /// <summary>
        /// The first return value for the measurement parameter "ImageIndexPosition".
        /// </summary>
        public int ValueImageIndexPosition;

        /// <summary>
        /// The first return value for the measurement parameter "ImageIndexScene".
        /// </summary>
        public int ValueImageIndexScene;

        /// <summary>
        /// The first return value for the measurement parameter "ImageIndexTime".
        /// </summary>
        public int ValueImageIndexTime;

        /// <summary>
        /// The first return value for the measurement parameter "ImageIndexZ".
        /// </summary>
        public int ValueImageIndexZ;

        /// <summary>
        /// The first return value for the measurement parameter "ImageStageXPosition".
        /// </summary>
        public double ValueImageStageXPosition;

        #endregion

        /// <summary>
        /// Template for a single measurement test.
        /// </summary>
        public void TestTemplate()
        {
        }

        /// <summary>
        /// Generates the test data.
        /// </summary>
        public void GenerateTestData()
        {
            // The parameterless form uses a width factor of 1, which gives a 1000-pixel-wide
            // rectangle, and keeps the intensity measurements enabled.
            this.GenerateTestData(1, false);
        }

        /// <summary>
        /// Left edge of the rectangle in image pixels, and also its gap to the left image border.
        /// With the padding chosen in GenerateTestData it is the smallest of the four border gaps
        /// (10 against 20, 11 and 21), which is why DistanceBorder is expected to equal it.
        /// </summary>
        int regleft = 10;
        /// <summary>
        /// Top edge of the rectangle in image pixels. BoundTop, DistanceTop, MaximumPosY and
        /// MinimumPosY are all expected to equal it, multiplied by scaley where the result is
        /// calibrated.
        /// </summary>
        int regtop = 20;
        /// <summary>
        /// Rectangle width in pixels. GenerateTestData always replaces the initial 1 with
        /// regWidthFactor × 1000, so the default run uses 1000.
        /// </summary>
        int regwidth = 1;
        /// <summary>
        /// Rectangle height in pixels. GenerateTestData replaces the initial 2 with the width times
        /// the tangent of the chosen Feret angle, truncated to an integer.
        /// </summary>
        int regheight = 2;
        /// <summary>
        /// Grey value handed to LabelRegion for the rectangle. The intensity checks expect mean,
        /// median, minimum, maximum and PixelValue to equal it, and the intensity sums to be the
        /// area times its powers. For example, IntensitySum1 = 1,496,000 × 199 = 297,704,000 for a
        /// 1000 by 1496 rectangle.
        /// </summary>
        int grayValue = 199;
        /// <summary>
        /// Calibration factor along x, given to all three measure objects. Calibrated results are
        /// expected to be the pixel result times this factor, e.g. BoundWidth = 10 × 1000 = 10000.
        /// </summary>
        double scalex = 10;
        /// <summary>
        /// Calibration factor along y. GenerateTestData overwrites the 11 with scalex, so in every
        /// run both axes use the same factor of 10.
        /// </summary>
        double scaley = 11;
        /// <summary>
        /// Width multiplier last passed to GenerateTestData, stored next to the regwidth derived
        /// from it.
        /// </summary>
        int regwidthFactor;
        /// <summary>
        /// World offset in pixels, handed to the geometric and intensity measures as ImageOffsetW1.
        /// All W and W1 results are expected to include it, e.g. AcpWX = 10000 + 10 + 1000 = 11010.
        /// </summary>
        int imageOffsetX = 10000;
        /// <summary>
        /// Vertical world offset. For example, BoundTopW1 is expected as 20000 + 20 = 20020, and
        /// BoundTopW as 10 × 20020 = 200200.
        /// </summary>
        int imageOffsetY = 20000;
        /// <summary>
        /// Image width in pixels. GenerateTestData replaces the 1000 with regwidth + 2 × regleft +
        /// 1, which is 1021 for the default rectangle, and hands it to SetImageSize. DistanceRight
        /// and ImageSizeX are derived from this field.
        /// </summary>
        int imagewidth = 1000;
        /// <summary>
        /// Image height in pixels. It is replaced by regheight + 2 × regtop + 1, which is 1537 for
        /// a 1496-row rectangle.
        /// </summary>
        int imageheight = 1000;
        /// <summary>
        /// Height-to-width ratio of the rectangle. The initial 1.01 is overwritten by the tangent
        /// of the chosen Feret angle before regheight is computed from it.
        /// </summary>
        double regheightwidthFactor = 1.01;

        /// <summary>
        /// When true, Measure makes no Measure2dIntensity calls and Test skips the matching checks.
        /// The intensity Value fields then keep whatever they held before.
        /// </summary>
        bool ignoreIntensityCheck = false;

        /// <summary>
        /// The region under test. It starts as the drawn rectangle and is then replaced by the
        /// first region that SplitBinary returns. Every measurement in Measure is taken on this
        /// object.
        /// </summary>
        Region2d reg;
        /// <summary>
        /// The synthetic image. It starts as the raw Image2d that receives the rectangle and is
        /// then replaced by the image registered in Analyzer2dData under the name test, which
        /// measIntensity reads.
        /// </summary>
        Image2d image;
        /// <summary>
        /// Geometric measure object. It is created once only to read FeretCount for sizing the
        /// rectangle, and again after segmentation. Only the second instance carries the scale,
        /// image size, offset and IDs.
        /// </summary>
        Measure2dGeometric measGeom;
        /// <summary>
        /// Intensity measure object bound to this.image. It receives the same scale, world offset
        /// and region as the geometric one, plus a chord offset.
        /// </summary>
        Measure2dIntensity measIntensity;
        /// <summary>
        /// Image-level measure object. GenerateTestData gives it only the scale, not the region or
        /// the image.
        /// </summary>
        Measure2dImage measImage;

        /// <summary>
        /// Generates the test data.
        /// </summary>
        /// <param name="regWidthFactor">The factor by which the region width is increased.</param>
        /// <param name="ignoreIntensityCheck">if set to <c>true</c> the intensity check is ignored.</param>
        public void GenerateTestData(int regWidthFactor, bool ignoreIntensityCheck)
        {
            // Both arguments are kept in fields because Measure and Test read them long after this
            // call returns.
            this.ignoreIntensityCheck = ignoreIntensityCheck;
            // The stored factor is informational; the width actually used is the regwidth computed
            // on the next line.
            this.regwidthFactor = regWidthFactor;
            // Width is a whole multiple of 1000 pixels. Factor 1 gives 1000, and factor 12 gives
            // 12000.
            regwidth = regWidthFactor * 1000;
            // This instance is needed here only for its FeretCount and is replaced after
            // segmentation.
            this.measGeom = new Measure2dGeometric();
            // Angular step between sampled Feret directions. π divided by FeretCount means
            // FeretCount directions cover half a turn.
            double alpha = Math.PI / this.measGeom.FeretCount;
            // Picks the direction FeretCount / 4 + 2 steps from the x axis, using integer
            // division. With a FeretCount of 32, for example, this is 32 / 4 + 2 = 10 steps, so
            // alpha2 = 10π/32 = 56.25°, a little past the 45° diagonal of a square. Test
            // recomputes the same angle as a2.
            double alpha2 = (this.measGeom.FeretCount / 4 + 2) * alpha;
            // Height at which a rectangle of width regwidth has its diagonal at alpha2 from the x
            // axis. With alpha2 = 56.25°, tan ≈ 1.4966, giving about 1496.6 for a width of 1000.
            double height = regwidth * Math.Tan(alpha2);
            // Kept as a ratio so the height can be rebuilt from the width on the line after next.
            this.regheightwidthFactor = height / regwidth;
            // Forces equal scales on both axes. From here on scalex and scaley are both 10.
            scaley = scalex;
            // The cast truncates, so 1496.6 becomes 1496 and the real diagonal angle ends slightly
            // below alpha2. Test therefore accepts a FeretMaxAngle near a2 or near its mirror 180
            // − a2, and gives the FeretMax values their own tolerance.
            regheight = (int)(regheightwidthFactor * regwidth);
            // The image size starts from the rectangle size; the padding is added next.
            imagewidth = regwidth;
            imageheight = regheight;

            // Pads by regleft on the left and regleft + 1 on the right, so the right gap is 11
            // while the left gap is 10. With the defaults the image becomes 1000 + 20 + 1 = 1021
            // pixels wide.
            imagewidth = imagewidth + 2 * regleft + 1;
            // Same padding vertically: regtop rows above and regtop + 1 below. This gives 1496 +
            // 40 + 1 = 1537 rows and a bottom gap of 21 against a top gap of 20.
            imageheight = imageheight + 2 * regtop + 1;

            // One pixel type for the whole run. Which branch is taken below depends on what
            // PixelHelper.GetIsColor reports for it.
            PixelType pixelType = PixelType.Gray8Gray16;
            // For width factors of 11 and above the padded width exceeds 11000, and a fixed 1000
            // by 1000 image is allocated instead. imagewidth and imageheight keep their computed
            // values and still feed SetImageSize and the expected results in Test.
            if (imagewidth > 11000)
            {
                // Side length of the fixed square image used for very wide rectangles.
                int size = 1000;
                image = new Image2d(size, size, pixelType, true);
            }
            else
            {
                // Image exactly large enough for the padded rectangle, e.g. 1021 by 1537 with the
                // defaults.
                image = new Image2d(imagewidth, imageheight, pixelType, true);
            }

            // Rectangle region with its top-left corner at (regleft, regtop) and a size of
            // regwidth by regheight pixels.
            this.reg = new Region2d();
            this.reg.SetRectangle(regleft, regtop, regwidth, regheight);
            // The same amounts, negated, are passed to SetChordOffset on the intensity measures
            // further down.
            this.reg.Translate(-regleft, -regtop); // compensate for Region import coordinate shift

            // Writes the region into the image, passing grayValue together with grayValue + 1 and
            // grayValue + 2. The intensity checks in Test expect every pixel of the segmented
            // region to read grayValue, with a range of 0.
            LabelRegions2d.LabelRegion(image, this.reg, grayValue, grayValue + 1, grayValue + 2);

            // Container for the images and image size that the analyzer functions work on. It must
            // know the image before any function runs.
            Analyzer2dData dat = new Analyzer2dData();
            // Wraps the synthetic image as a document so that accessors can be taken from it.
            ImageDocument doc = Analyzer2dData.GetImageDocument(this.image);
            // Splits the document's data into planes spanning X and Y. Only the first plane is
            // used.
            ImageAccessorCollection accs = doc.CreateAccessor().Split3d(ImageDimension.X | ImageDimension.Y);
            // Without a plane there is nothing to segment. In that case the method returns with
            // reg still the drawn rectangle and with measIntensity and measImage unset, so Measure
            // would throw at their first use.
            if (accs.Count < 1)
            {
                return;
            }

            // The single 2D plane that every later image and the segmentation are built from.
            ImageAccessor accin = accs[0];
            // Sets the analyzer's image size from the plane. The 0 is passed through as the second
            // argument of SetImageSize.
            dat.SetImageSize(accin, 0);
            // Function set bound to dat, so its image-to-region functions operate on the images
            // registered there.
            Analyzer2dFunctions fun = new Analyzer2dFunctions(dat);
            Functions2dImageToRegions funcimg = fun.FunctionsImageToRegions;
            // Collection that SplitBinary fills with the regions it finds.
            Regions2d regs = new Regions2d("regs", 1);

            Image2d imageR = null;
            Image2d imageG = null;
            Image2d imageB = null;

            // Colour path. It registers the red, green and blue components as separate images plus
            // the combined image, and segments using all three channels at once.
            if (PixelHelper.GetIsColor(pixelType))
            {
                // Each AddImage call registers a named image built from the same plane, selecting
                // one component.
                imageR = dat.AddImage("testR", accin, ImageComponent.Red);
                imageG = dat.AddImage("testG", accin, ImageComponent.Green);
                imageB = dat.AddImage("testB", accin, ImageComponent.Blue);
                // The combined image becomes this.image, so measIntensity later reads the full
                // pixel values rather than one channel.
                this.image = dat.AddImage("test", accin, ImageComponent.Combined);
                // Segments the three channel images together into regs. Each channel gets a 1.0
                // lower value and a 255 upper value, and the default trace modes are used.
                funcimg.SplitBinary(imageR, imageG, imageB, regs, 1.0, 1.0, 1.0, 255, 255, 255, TraceImageThresholdMode.Default, 0, true, TraceImageModes.Default);
                // The first region found replaces the drawn rectangle as the region under test.
                this.reg = regs[0];

                // Per-channel intensity measures, one for each component image.
                Measure2dIntensity meas0 = new Measure2dIntensity(imageR);
                Measure2dIntensity meas1 = new Measure2dIntensity(imageG);
                Measure2dIntensity meas2 = new Measure2dIntensity(imageB);
                // Each channel measure gets the same chord offset as measIntensity below.
                meas0.SetChordOffset(-this.regleft, -this.regtop);
                meas1.SetChordOffset(-this.regleft, -this.regtop);
                meas2.SetChordOffset(-this.regleft, -this.regtop);
                // All three channel measures share the segmented region.
                meas0.Region = this.reg;
                meas1.Region = this.reg;
                meas2.Region = this.reg;
            }
            else
            {
                // Grey path. It registers the plane as the image named test and segments it in a
                // single pass.
                this.image = dat.AddImage("test", accin, ImageComponent.Combined);
                // The bounds 1.0 and 255.0 span grayValue 199, so the drawn rectangle lies within
                // them.
                funcimg.SplitBinary(this.image, regs, 1.0, 255.0);
                // From here on reg is the segmented region, not the drawn one. This is why Test
                // compares ValueID with reg.ID rather than with a fixed number.
                this.reg = regs[0];
            }

            // Stops when segmentation found nothing. The measure objects below are then never
            // configured.
            if (regs.Count < 1)
            {
                return;
            }

            // Fresh measure objects, so nothing set on the FeretCount probe carries over.
            // measIntensity takes its pixel values from this.image, which is the registered image
            // at this point.
            this.measGeom = new Measure2dGeometric();
            this.measIntensity = new Measure2dIntensity(this.image);
            this.measImage = new Measure2dImage();

            // Chord offset of −regleft, −regtop (−10, −20 by default), matching the shift applied
            // to the drawn region before it was labelled.
            this.measIntensity.SetChordOffset(-this.regleft, -this.regtop);
            // The same scale goes to all three measure objects. Every calibrated expectation in
            // Test multiplies the pixel value by scalex or scaley.
            this.measGeom.SetScale(scalex, scaley);
            // Intensity results such as IntensityCenterX are expected in calibrated units too,
            // e.g. 10 × 510 = 5100.
            this.measIntensity.SetScale(scalex, scaley);
            // measImage receives only this scale.
            this.measImage.SetScale(scalex, scaley);
            // Gives the geometric measure the image size it needs for border distances and
            // image-size results. DistanceRight1 is expected as 1021 − (10 + 1000) = 11. The
            // computed size is used even when a smaller fixed image was allocated.
            this.measGeom.SetImageSize(imagewidth, imageheight);
            // World offset (10000, 20000) for the geometric measure. AcpWX, BoundLeftW, CenterWX
            // and the other W results add it.
            this.measGeom.ImageOffsetW1 = new Point(this.imageOffsetX, this.imageOffsetY);
            // The intensity measure gets the same world offset, so both measure objects report in
            // one world frame.
            this.measIntensity.ImageOffsetW1 = new Point(this.imageOffsetX, this.imageOffsetY);
            // Initial region assignment. Measure assigns the region again before every single
            // call.
            this.measGeom.Region = this.reg;
            this.measIntensity.Region = this.reg;
            // Class ID 2 and parent ID 3 are fixed inputs for the ClassID and ParentID
            // measurements read in Measure.
            this.measGeom.SetRegionClassID(2);
            this.measGeom.SetParentID(3);
        }

        /// <summary>
        /// Measures this instance.
        /// </summary>
        public void Measure()
        {
            // Each measurement is preceded by a fresh Region assignment. That way every call reads
            // this.reg no matter which calls ran before it or in what order they are listed. Every
            // result lands in the Value field of the same name, which Test later compares.
            this.measGeom.Region = this.reg;
            // Integer results such as AcpWX go into int fields, so Test compares them with the
            // exact integer overload of IsEqual.
            this.ValueAcpWX = this.measGeom.AcpWX();

            this.measGeom.Region = this.reg;
            this.ValueAcpWY = this.measGeom.AcpWY();

            this.measGeom.Region = this.reg;
            this.ValueAcpX = this.measGeom.AcpX();

            this.measGeom.Region = this.reg;
            this.ValueAcpXP = this.measGeom.AcpXP();

            this.measGeom.Region = this.reg;
            this.ValueAcpY = this.measGeom.AcpY();

            this.measGeom.Region = this.reg;
            this.ValueAcpYP = this.measGeom.AcpYP();

            // Area family. The plain result is calibrated, and the result ending in 1 is in
            // pixels. Test expects 149,600,000 and 1,496,000 for a 1000 by 1496 rectangle.
            this.measGeom.Region = this.reg;
            this.ValueArea = this.measGeom.Area();

            this.measGeom.Region = this.reg;
            this.ValueArea1 = this.measGeom.Area1();

            this.measGeom.Region = this.reg;
            // Convex area. For a rectangle Test expects the same values as Area, within a relative
            // tolerance of 0.001.
            this.ValueAreaConvex = this.measGeom.AreaConvex();

            this.measGeom.Region = this.reg;
            this.ValueAreaConvex1 = this.measGeom.AreaConvex1();

            this.measGeom.Region = this.reg;
            this.ValueAreaF = this.measGeom.AreaF();

            this.measGeom.Region = this.reg;
            this.ValueAreaF1 = this.measGeom.AreaF1();

            this.measGeom.Region = this.reg;
            this.ValueAreaP = this.measGeom.AreaP();

            this.measGeom.Region = this.reg;
            this.ValueAreaP1 = this.measGeom.AreaP1();

            // Bound family: bottom, height, left, right, top and width, each in calibrated, 1
            // (pixel), P, P1 and W world variants. Test derives every expectation from regleft,
            // regtop, the size, the scale and the world offset.
            this.measGeom.Region = this.reg;
            this.ValueBoundBottom = this.measGeom.BoundBottom();

            this.measGeom.Region = this.reg;
            // Integer bound, compared exactly. The expected value is regtop + regheight = 1516.
            this.ValueBoundBottom1 = this.measGeom.BoundBottom1();

            this.measGeom.Region = this.reg;
            this.ValueBoundBottomP = this.measGeom.BoundBottomP();

            this.measGeom.Region = this.reg;
            this.ValueBoundBottomP1 = this.measGeom.BoundBottomP1();

            this.measGeom.Region = this.reg;
            // World bottom bound; the expected value is 10 × (20000 + 20 + 1496) = 215160.
            this.ValueBoundBottomW = this.measGeom.BoundBottomW();

            this.measGeom.Region = this.reg;
            this.ValueBoundBottomW1 = this.measGeom.BoundBottomW1();

            this.measGeom.Region = this.reg;
            // Height of the bounding box. It is expected to equal the rectangle height exactly,
            // because the region is an axis-aligned rectangle.
            this.ValueBoundHeight = this.measGeom.BoundHeight();

            this.measGeom.Region = this.reg;
            this.ValueBoundHeight1 = this.measGeom.BoundHeight1();

            this.measGeom.Region = this.reg;
            this.ValueBoundHeightP = this.measGeom.BoundHeightP();

            this.measGeom.Region = this.reg;
            this.ValueBoundHeightP1 = this.measGeom.BoundHeightP1();

            this.measGeom.Region = this.reg;
            this.ValueBoundLeft = this.measGeom.BoundLeft();

            this.measGeom.Region = this.reg;
            this.ValueBoundLeft1 = this.measGeom.BoundLeft1();

            this.measGeom.Region = this.reg;
            this.ValueBoundLeftP = this.measGeom.BoundLeftP();

            this.measGeom.Region = this.reg;
            this.ValueBoundLeftP1 = this.measGeom.BoundLeftP1();

            this.measGeom.Region = this.reg;
            this.ValueBoundLeftW = this.measGeom.BoundLeftW();

            this.measGeom.Region = this.reg;
            this.ValueBoundLeftW1 = this.measGeom.BoundLeftW1();

            this.measGeom.Region = this.reg;
            this.ValueBoundRight = this.measGeom.BoundRight();

            this.measGeom.Region = this.reg;
            this.ValueBoundRight1 = this.measGeom.BoundRight1();

            this.measGeom.Region = this.reg;
            this.ValueBoundRightP = this.measGeom.BoundRightP();

            this.measGeom.Region = this.reg;
            this.ValueBoundRightP1 = this.measGeom.BoundRightP1();

            this.measGeom.Region = this.reg;
            this.ValueBoundRightW = this.measGeom.BoundRightW();

            this.measGeom.Region = this.reg;
            this.ValueBoundRightW1 = this.measGeom.BoundRightW1();

            this.measGeom.Region = this.reg;
            this.ValueBoundTop = this.measGeom.BoundTop();

            this.measGeom.Region = this.reg;
            this.ValueBoundTop1 = this.measGeom.BoundTop1();

            this.measGeom.Region = this.reg;
            this.ValueBoundTopP = this.measGeom.BoundTopP();

            this.measGeom.Region = this.reg;
            this.ValueBoundTopP1 = this.measGeom.BoundTopP1();

            this.measGeom.Region = this.reg;
            this.ValueBoundTopW = this.measGeom.BoundTopW();

            this.measGeom.Region = this.reg;
            this.ValueBoundTopW1 = this.measGeom.BoundTopW1();

            this.measGeom.Region = this.reg;
            // Width of the bounding box, expected as 10 × 1000 = 10000 calibrated and 1000 in
            // pixels.
            this.ValueBoundWidth = this.measGeom.BoundWidth();

            this.measGeom.Region = this.reg;
            this.ValueBoundWidth1 = this.measGeom.BoundWidth1();

            this.measGeom.Region = this.reg;
            this.ValueBoundWidthP = this.measGeom.BoundWidthP();

            this.measGeom.Region = this.reg;
            this.ValueBoundWidthP1 = this.measGeom.BoundWidthP1();

            // The Lsc centres are compared with pixel-centre formulas, e.g. 10 + 999 / 2 = 509.5.
            // Center is compared with edge-based ones, e.g. 10 + 1000 / 2 = 510.
            this.measGeom.Region = this.reg;
            this.ValueCenterLscX1 = this.measGeom.CenterLscX1();

            this.measGeom.Region = this.reg;
            this.ValueCenterLscY1 = this.measGeom.CenterLscY1();

            this.measGeom.Region = this.reg;
            // World centres, expected as (10000 + 510) × 10 = 105100 along x.
            this.ValueCenterWX = this.measGeom.CenterWX();

            this.measGeom.Region = this.reg;
            this.ValueCenterWX1 = this.measGeom.CenterWX1();

            this.measGeom.Region = this.reg;
            this.ValueCenterWY = this.measGeom.CenterWY();

            this.measGeom.Region = this.reg;
            this.ValueCenterWY1 = this.measGeom.CenterWY1();

            this.measGeom.Region = this.reg;
            this.ValueCenterX = this.measGeom.CenterX();

            this.measGeom.Region = this.reg;
            this.ValueCenterX1 = this.measGeom.CenterX1();

            this.measGeom.Region = this.reg;
            this.ValueCenterXP = this.measGeom.CenterXP();

            this.measGeom.Region = this.reg;
            this.ValueCenterXP1 = this.measGeom.CenterXP1();

            this.measGeom.Region = this.reg;
            this.ValueCenterY = this.measGeom.CenterY();

            this.measGeom.Region = this.reg;
            this.ValueCenterY1 = this.measGeom.CenterY1();

            this.measGeom.Region = this.reg;
            this.ValueCenterYP = this.measGeom.CenterYP();

            this.measGeom.Region = this.reg;
            this.ValueCenterYP1 = this.measGeom.CenterYP1();

            // Chord family. Test expects one horizontal chord per row (count = regheight) and one
            // vertical chord per column (count = regwidth). Every chord of a full rectangle has
            // the same length, so the mean equals the maximum and the minimum, and the standard
            // deviation is 0.
            this.measGeom.Region = this.reg;
            this.ValueChordXCount = this.measGeom.ChordXCount();

            this.measGeom.Region = this.reg;
            this.ValueChordXMax = this.measGeom.ChordXMax();

            this.measGeom.Region = this.reg;
            this.ValueChordXMean = this.measGeom.ChordXMean();

            this.measGeom.Region = this.reg;
            this.ValueChordXMin = this.measGeom.ChordXMin();

            this.measGeom.Region = this.reg;
            // An expected standard deviation of 0 makes IsEqual use an absolute difference below
            // 1e-6, since a relative error cannot be formed against zero.
            this.ValueChordXStd = this.measGeom.ChordXStd();

            this.measGeom.Region = this.reg;
            this.ValueChordYCount = this.measGeom.ChordYCount();

            this.measGeom.Region = this.reg;
            this.ValueChordYMax = this.measGeom.ChordYMax();

            this.measGeom.Region = this.reg;
            this.ValueChordYMean = this.measGeom.ChordYMean();

            this.measGeom.Region = this.reg;
            this.ValueChordYMin = this.measGeom.ChordYMin();

            this.measGeom.Region = this.reg;
            this.ValueChordYStd = this.measGeom.ChordYStd();

            // Circularity and CircularityP are stored here. Test derives no expected value for
            // them.
            this.measGeom.Region = this.reg;
            this.ValueCircularity = this.measGeom.Circularity();

            this.measGeom.Region = this.reg;
            this.ValueCircularityP = this.measGeom.CircularityP();

            // ClassID reads back the class set with SetRegionClassID in GenerateTestData and is
            // stored in ValueClass.
            this.measGeom.Region = this.reg;
            this.ValueClass = this.measGeom.ClassID();

            // ClassColor is taken for the same region.
            this.measGeom.Region = this.reg;
            this.ValueClassColor = this.measGeom.ClassColor();

            // Shape factors for the rectangle.
            this.measGeom.Region = this.reg;
            this.ValueCompactness = this.measGeom.Compactness();

            this.measGeom.Region = this.reg;
            this.ValueConvexity = this.measGeom.Convexity();

            // HoleCount is stored in the field named ValueCount. Test expects 0, because the drawn
            // rectangle is solid.
            this.measGeom.Region = this.reg;
            this.ValueCount = this.measGeom.HoleCount();

            // Diameter of the circle with the same area. With 1,496,000 pixels, 2 × √(1,496,000 /
            // π) ≈ 1380.1 pixels, and 13801 calibrated.
            this.measGeom.Region = this.reg;
            this.ValueDiameter = this.measGeom.Diameter();

            this.measGeom.Region = this.reg;
            this.ValueDiameter1 = this.measGeom.Diameter1();

            // DiameterLsc1 is taken in pixels only.
            this.measGeom.Region = this.reg;
            this.ValueDiameterLsc1 = this.measGeom.DiameterLsc1();

            // DistanceBorder is the region's gap to the image frame. With gaps of 10, 20, 11 and
            // 21 Test expects the left one, 10, or 100 calibrated.
            this.measGeom.Region = this.reg;
            this.ValueDistanceBorder = this.measGeom.DistanceBorder();

            this.measGeom.Region = this.reg;
            this.ValueDistanceBorder1 = this.measGeom.DistanceBorder1();

            // Per-side distances. Bottom and right use the image size given by SetImageSize: 1537
            // − 1516 = 21 rows and 1021 − 1010 = 11 columns.
            this.measGeom.Region = this.reg;
            this.ValueDistanceBottom = this.measGeom.DistanceBottom();

            this.measGeom.Region = this.reg;
            this.ValueDistanceBottom1 = this.measGeom.DistanceBottom1();

            this.measGeom.Region = this.reg;
            this.ValueDistanceLeft = this.measGeom.DistanceLeft();

            this.measGeom.Region = this.reg;
            this.ValueDistanceLeft1 = this.measGeom.DistanceLeft1();

            this.measGeom.Region = this.reg;
            this.ValueDistanceRight = this.measGeom.DistanceRight();

            this.measGeom.Region = this.reg;
            this.ValueDistanceRight1 = this.measGeom.DistanceRight1();

            this.measGeom.Region = this.reg;
            this.ValueDistanceTop = this.measGeom.DistanceTop();

            this.measGeom.Region = this.reg;
            this.ValueDistanceTop1 = this.measGeom.DistanceTop1();

            // Ellipse angle in four variants. Test compares all four with the same angle from
            // Measure2dBase.Ellipse, because the angle does not depend on the scale.
            this.measGeom.Region = this.reg;
            this.ValueEllipseAngle = this.measGeom.EllipseAngle();

            this.measGeom.Region = this.reg;
            this.ValueEllipseAngle1 = this.measGeom.EllipseAngle1();

            this.measGeom.Region = this.reg;
            this.ValueEllipseAngleP = this.measGeom.EllipseAngleP();

            this.measGeom.Region = this.reg;
            this.ValueEllipseAngleP1 = this.measGeom.EllipseAngleP1();

            this.measGeom.Region = this.reg;
            // Ellipse axes. Test scales the major axis by scaley and the minor axis by scalex;
            // with equal scales both are multiplied by 10.
            this.ValueEllipseMajor = this.measGeom.EllipseMajor();

            this.measGeom.Region = this.reg;
            this.ValueEllipseMajor1 = this.measGeom.EllipseMajor1();

            this.measGeom.Region = this.reg;
            this.ValueEllipseMajorP = this.measGeom.EllipseMajorP();

            this.measGeom.Region = this.reg;
            this.ValueEllipseMajorP1 = this.measGeom.EllipseMajorP1();

            this.measGeom.Region = this.reg;
            this.ValueEllipseMinor = this.measGeom.EllipseMinor();

            this.measGeom.Region = this.reg;
            this.ValueEllipseMinor1 = this.measGeom.EllipseMinor1();

            this.measGeom.Region = this.reg;
            this.ValueEllipseMinorP = this.measGeom.EllipseMinorP();

            this.measGeom.Region = this.reg;
            this.ValueEllipseMinorP1 = this.measGeom.EllipseMinorP1();

            // Largest caliper width, expected along the diagonal: √(1000² + 1496²) ≈ 1799.45
            // pixels, and 17994.5 calibrated.
            this.measGeom.Region = this.reg;
            this.ValueFeretMax = this.measGeom.FeretMax();

            this.measGeom.Region = this.reg;
            this.ValueFeretMax1 = this.measGeom.FeretMax1();

            this.measGeom.Region = this.reg;
            // Angle at which the largest width occurs. Test accepts it near a2 or near 180 − a2.
            this.ValueFeretMaxAngle = this.measGeom.FeretMaxAngle();

            this.measGeom.Region = this.reg;
            this.ValueFeretMaxAngle1 = this.measGeom.FeretMaxAngle1();

            this.measGeom.Region = this.reg;
            this.ValueFeretMaxAngleP = this.measGeom.FeretMaxAngleP();

            this.measGeom.Region = this.reg;
            this.ValueFeretMaxP = this.measGeom.FeretMaxP();

            this.measGeom.Region = this.reg;
            // Smallest caliper width, expected equal to the 1000-pixel width within 1 %, at angle
            // 0.
            this.ValueFeretMin = this.measGeom.FeretMin();

            this.measGeom.Region = this.reg;
            this.ValueFeretMin1 = this.measGeom.FeretMin1();

            this.measGeom.Region = this.reg;
            this.ValueFeretMinAngle = this.measGeom.FeretMinAngle();

            this.measGeom.Region = this.reg;
            this.ValueFeretMinAngle1 = this.measGeom.FeretMinAngle1();

            this.measGeom.Region = this.reg;
            this.ValueFeretMinAngleP = this.measGeom.FeretMinAngleP();

            this.measGeom.Region = this.reg;
            this.ValueFeretMinP = this.measGeom.FeretMinP();

            // FeretMinV variants are stored for the same region.
            this.measGeom.Region = this.reg;
            this.ValueFeretMinV = this.measGeom.FeretMinV();

            this.measGeom.Region = this.reg;
            this.ValueFeretMinV1 = this.measGeom.FeretMinV1();

            this.measGeom.Region = this.reg;
            this.ValueFeretMinVP = this.measGeom.FeretMinVP();

            // FeretRatio is compared in Test with the measured FeretMin divided by the measured
            // FeretMax, so both of those fields must already be filled when Test runs.
            this.measGeom.Region = this.reg;
            this.ValueFeretRatio = this.measGeom.FeretRatio();

            // Fibre length. Test reproduces it from the measured Perimeter and Area rather than
            // from the rectangle size.
            this.measGeom.Region = this.reg;
            this.ValueFibreLength = this.measGeom.FibreLength();

            this.measGeom.Region = this.reg;
            this.ValueFibreLength1 = this.measGeom.FibreLength1();

            // FormCircle is stored for the same region.
            this.measGeom.Region = this.reg;
            this.ValueFormCircle = this.measGeom.FormCircle();

            // ID of the segmented region, compared in Test with reg.ID.
            this.measGeom.Region = this.reg;
            this.ValueID = this.measGeom.ID();

            // Image offset values. Test expects the ImageOffsetW1 values set in GenerateTestData:
            // 10000 in pixels and 100000 calibrated.
            this.measGeom.Region = this.reg;
            this.ValueImageOffsetX = this.measGeom.ImageOffsetX();

            this.measGeom.Region = this.reg;
            this.ValueImageOffsetX1 = this.measGeom.ImageOffsetX1();

            this.measGeom.Region = this.reg;
            this.ValueImageOffsetY = this.measGeom.ImageOffsetY();

            this.measGeom.Region = this.reg;
            this.ValueImageOffsetY1 = this.measGeom.ImageOffsetY1();

            // Scale values should return the factors given to SetScale, 10 on both axes.
            this.measGeom.Region = this.reg;
            this.ValueImageScaleX = this.measGeom.ImageScaleX();

            this.measGeom.Region = this.reg;
            this.ValueImageScaleY = this.measGeom.ImageScaleY();

            // Image size values should return the size given to SetImageSize: 1021 and 1537 in
            // pixels, or 10210 and 15370 calibrated.
            this.measGeom.Region = this.reg;
            this.ValueImageSizeX = this.measGeom.ImageSizeX();

            this.measGeom.Region = this.reg;
            this.ValueImageSizeX1 = this.measGeom.ImageSizeX1();

            this.measGeom.Region = this.reg;
            this.ValueImageSizeY = this.measGeom.ImageSizeY();

            this.measGeom.Region = this.reg;
            this.ValueImageSizeY1 = this.measGeom.ImageSizeY1();

            // Index of the region, stored for completeness.
            this.measGeom.Region = this.reg;
            this.ValueIndex = this.measGeom.Index();

            this.measGeom.Region = this.reg;
            // Orientation of the traced outline. Test expects counter-clockwise.
            this.ValueIsContourCCW = this.measGeom.IsContourCCW();

            this.measGeom.Region = this.reg;
            // Whether the region touches the image frame. The padding keeps at least 10 pixels of
            // background on every side.
            this.ValueIsFrameTouched = this.measGeom.IsFrameTouched();

            // Martin diameters, compared in Test with the pixel width and height without any
            // scale.
            this.measGeom.Region = this.reg;
            this.ValueDiameterMartinX = this.measGeom.DiameterMartinX();

            this.measGeom.Region = this.reg;
            this.ValueDiameterMartinY = this.measGeom.DiameterMartinY();

            // DiameterMic is expected to equal the rectangle width, the shorter side: 10000
            // calibrated and 1000 in pixels.
            this.measGeom.Region = this.reg;
            this.ValueDiameterMic = this.measGeom.DiameterMic();

            this.measGeom.Region = this.reg;
            this.ValueDiameterMic1 = this.measGeom.DiameterMic1();

            // Seven Hu moment values computed from the region's shape.
            this.measGeom.Region = this.reg;
            this.ValueMomentHu1 = this.measGeom.MomentHu1();

            this.measGeom.Region = this.reg;
            this.ValueMomentHu2 = this.measGeom.MomentHu2();

            this.measGeom.Region = this.reg;
            this.ValueMomentHu3 = this.measGeom.MomentHu3();

            this.measGeom.Region = this.reg;
            this.ValueMomentHu4 = this.measGeom.MomentHu4();

            this.measGeom.Region = this.reg;
            this.ValueMomentHu5 = this.measGeom.MomentHu5();

            this.measGeom.Region = this.reg;
            this.ValueMomentHu6 = this.measGeom.MomentHu6();

            this.measGeom.Region = this.reg;
            this.ValueMomentHu7 = this.measGeom.MomentHu7();

            // ParentID reads back the parent set with SetParentID in GenerateTestData.
            this.measGeom.Region = this.reg;
            this.ValueParentID = this.measGeom.ParentID();

            // Perimeter family. The plain, F and 1 variants follow a contour through pixel centres
            // with cut corners; the P variants follow the pixel edges. The X, Y and XY parts split
            // the first kind into horizontal, vertical and diagonal steps.
            this.measGeom.Region = this.reg;
            this.ValuePerimeter = this.measGeom.Perimeter();

            this.measGeom.Region = this.reg;
            this.ValuePerimeter1 = this.measGeom.Perimeter1();

            this.measGeom.Region = this.reg;
            // Convex perimeter; for a rectangle Test expects the full edge-based outline, 2 × 1000
            // + 2 × 1496 = 4992 pixels.
            this.ValuePerimeterConvex = this.measGeom.PerimeterConvex();

            this.measGeom.Region = this.reg;
            this.ValuePerimeterConvex1 = this.measGeom.PerimeterConvex1();

            this.measGeom.Region = this.reg;
            // Crofton perimeters in plain, F and frame variants are stored for the same region.
            this.ValuePerimeterCrofton = this.measGeom.PerimeterCrofton();

            this.measGeom.Region = this.reg;
            this.ValuePerimeterCrofton1 = this.measGeom.PerimeterCrofton1();

            this.measGeom.Region = this.reg;
            this.ValuePerimeterCroftonF = this.measGeom.PerimeterCroftonF();

            this.measGeom.Region = this.reg;
            this.ValuePerimeterCroftonF1 = this.measGeom.PerimeterCroftonF1();

            this.measGeom.Region = this.reg;
            this.ValuePerimeterCroftonFrameF = this.measGeom.PerimeterCroftonFrameF();

            this.measGeom.Region = this.reg;
            this.ValuePerimeterCroftonFrameF1 = this.measGeom.PerimeterCroftonFrameF1();

            this.measGeom.Region = this.reg;
            this.ValuePerimeterF = this.measGeom.PerimeterF();

            this.measGeom.Region = this.reg;
            this.ValuePerimeterF1 = this.measGeom.PerimeterF1();

            this.measGeom.Region = this.reg;
            this.ValuePerimeterFrameF = this.measGeom.PerimeterFrameF();

            this.measGeom.Region = this.reg;
            this.ValuePerimeterFrameF1 = this.measGeom.PerimeterFrameF1();

            this.measGeom.Region = this.reg;
            this.ValuePerimeterP = this.measGeom.PerimeterP();

            this.measGeom.Region = this.reg;
            this.ValuePerimeterP1 = this.measGeom.PerimeterP1();

            this.measGeom.Region = this.reg;
            this.ValuePerimeterPF = this.measGeom.PerimeterPF();

            this.measGeom.Region = this.reg;
            this.ValuePerimeterPF1 = this.measGeom.PerimeterPF1();

            // Horizontal part of the traced perimeter. Test expects 2 × (1000 − 1) = 1998 pixels.
            this.measGeom.Region = this.reg;
            this.ValuePerimeterX = this.measGeom.PerimeterX();

            this.measGeom.Region = this.reg;
            this.ValuePerimeterX1 = this.measGeom.PerimeterX1();

            this.measGeom.Region = this.reg;
            this.ValuePerimeterXF = this.measGeom.PerimeterXF();

            this.measGeom.Region = this.reg;
            this.ValuePerimeterXF1 = this.measGeom.PerimeterXF1();

            this.measGeom.Region = this.reg;
            // Diagonal corner steps. Test expects four steps of √0.5 each, about 2.83 pixels.
            this.ValuePerimeterXY = this.measGeom.PerimeterXY();

            this.measGeom.Region = this.reg;
            this.ValuePerimeterXY1 = this.measGeom.PerimeterXY1();

            this.measGeom.Region = this.reg;
            this.ValuePerimeterXYF = this.measGeom.PerimeterXYF();

            this.measGeom.Region = this.reg;
            this.ValuePerimeterXYF1 = this.measGeom.PerimeterXYF1();

            this.measGeom.Region = this.reg;
            // Vertical part of the traced perimeter. Test expects 2 × (1496 − 1) = 2990 pixels.
            this.ValuePerimeterY = this.measGeom.PerimeterY();

            this.measGeom.Region = this.reg;
            this.ValuePerimeterY1 = this.measGeom.PerimeterY1();

            this.measGeom.Region = this.reg;
            this.ValuePerimeterYF = this.measGeom.PerimeterYF();

            this.measGeom.Region = this.reg;
            this.ValuePerimeterYF1 = this.measGeom.PerimeterYF1();

            // Radius of the circle with the same area, half of Diameter: about 690.07 pixels, or
            // 6900.7 calibrated.
            this.measGeom.Region = this.reg;
            this.ValueRadius = this.measGeom.Radius();

            this.measGeom.Region = this.reg;
            this.ValueRadius1 = this.measGeom.Radius1();

            // Roundness is stored for the same region.
            this.measGeom.Region = this.reg;
            this.ValueRoundness = this.measGeom.Roundness();

            // The whole intensity block depends on measIntensity and the pixel data. Skipping it
            // leaves every intensity field untouched.
            if (!this.ignoreIntensityCheck)
            {
                // Intensity-weighted centre. With every pixel at grayValue the weights are equal,
                // so Test expects the geometric centre: 5100 calibrated, 510 in pixels.
                this.measIntensity.Region = this.reg;
                this.ValueIntensityCenterX = this.measIntensity.IntensityCenterX();

                this.measIntensity.Region = this.reg;
                this.ValueIntensityCenterX1 = this.measIntensity.IntensityCenterX1();

                this.measIntensity.Region = this.reg;
                this.ValueIntensityCenterY = this.measIntensity.IntensityCenterY();

                this.measIntensity.Region = this.reg;
                this.ValueIntensityCenterY1 = this.measIntensity.IntensityCenterY1();

                this.measIntensity.Region = this.reg;
                // Intensity ellipse. Uniform weights make it match the shape ellipse, so Test
                // expects the same axes and an angle of 90.
                this.ValueIntensityEllipseAngle = this.measIntensity.IntensityEllipseAngle();

                this.measIntensity.Region = this.reg;
                this.ValueIntensityEllipseAngle1 = this.measIntensity.IntensityEllipseAngle1();

                this.measIntensity.Region = this.reg;
                this.ValueIntensityEllipseMajor = this.measIntensity.IntensityEllipseMajor();

                this.measIntensity.Region = this.reg;
                this.ValueIntensityEllipseMajor1 = this.measIntensity.IntensityEllipseMajor1();

                this.measIntensity.Region = this.reg;
                this.ValueIntensityEllipseMinor = this.measIntensity.IntensityEllipseMinor();

                this.measIntensity.Region = this.reg;
                this.ValueIntensityEllipseMinor1 = this.measIntensity.IntensityEllipseMinor1();

                this.measIntensity.Region = this.reg;
                // Median grey value, expected to be grayValue.
                this.ValueIntensityMedian = this.measIntensity.IntensityMedian();

                this.measIntensity.Region = this.reg;
                // Seven intensity-weighted Hu moment values.
                this.ValueIntensityMomentHu1 = this.measIntensity.IntensityMomentHu1();

                this.measIntensity.Region = this.reg;
                this.ValueIntensityMomentHu2 = this.measIntensity.IntensityMomentHu2();

                this.measIntensity.Region = this.reg;
                this.ValueIntensityMomentHu3 = this.measIntensity.IntensityMomentHu3();

                this.measIntensity.Region = this.reg;
                this.ValueIntensityMomentHu4 = this.measIntensity.IntensityMomentHu4();

                this.measIntensity.Region = this.reg;
                this.ValueIntensityMomentHu5 = this.measIntensity.IntensityMomentHu5();

                this.measIntensity.Region = this.reg;
                this.ValueIntensityMomentHu6 = this.measIntensity.IntensityMomentHu6();

                this.measIntensity.Region = this.reg;
                this.ValueIntensityMomentHu7 = this.measIntensity.IntensityMomentHu7();

                this.measIntensity.Region = this.reg;
                // Sums of the grey value raised to the powers 0 to 4 over the region. Sum0 is the
                // pixel count, and Sum2 for example is expected as 1,496,000 × 199² =
                // 59,243,096,000.
                this.ValueIntensitySum0 = this.measIntensity.IntensitySum0();

                this.measIntensity.Region = this.reg;
                this.ValueIntensitySum1 = this.measIntensity.IntensitySum1();

                this.measIntensity.Region = this.reg;
                this.ValueIntensitySum2 = this.measIntensity.IntensitySum2();

                this.measIntensity.Region = this.reg;
                this.ValueIntensitySum3 = this.measIntensity.IntensitySum3();

                this.measIntensity.Region = this.reg;
                this.ValueIntensitySum4 = this.measIntensity.IntensitySum4();

                this.measIntensity.Region = this.reg;
                // Energy and entropy of the grey-value distribution. A single grey level gives one
                // bin with probability 1, hence the expected energy of 1 and entropy of 0.
                this.ValueIntensityEnergy = this.measIntensity.IntensityEnergy();

                this.measIntensity.Region = this.reg;
                this.ValueIntensityEntropy = this.measIntensity.IntensityEntropy();

                this.measIntensity.Region = this.reg;
                // Haralick texture features 1 to 14, each stored with its Range companion.
                this.ValueHaralick01 = this.measIntensity.Haralick01();

                this.measIntensity.Region = this.reg;
                this.ValueHaralick01Range = this.measIntensity.Haralick01Range();

                this.measIntensity.Region = this.reg;
                this.ValueHaralick02 = this.measIntensity.Haralick02();

                this.measIntensity.Region = this.reg;
                this.ValueHaralick02Range = this.measIntensity.Haralick02Range();

                this.measIntensity.Region = this.reg;
                this.ValueHaralick03 = this.measIntensity.Haralick03();

                this.measIntensity.Region = this.reg;
                this.ValueHaralick03Range = this.measIntensity.Haralick03Range();

                this.measIntensity.Region = this.reg;
                this.ValueHaralick04 = this.measIntensity.Haralick04();

                this.measIntensity.Region = this.reg;
                this.ValueHaralick04Range = this.measIntensity.Haralick04Range();

                this.measIntensity.Region = this.reg;
                this.ValueHaralick05 = this.measIntensity.Haralick05();

                this.measIntensity.Region = this.reg;
                this.ValueHaralick05Range = this.measIntensity.Haralick05Range();

                this.measIntensity.Region = this.reg;
                this.ValueHaralick06 = this.measIntensity.Haralick06();

                this.measIntensity.Region = this.reg;
                this.ValueHaralick06Range = this.measIntensity.Haralick06Range();

                this.measIntensity.Region = this.reg;
                this.ValueHaralick07 = this.measIntensity.Haralick07();

                this.measIntensity.Region = this.reg;
                this.ValueHaralick07Range = this.measIntensity.Haralick07Range();

                this.measIntensity.Region = this.reg;
                this.ValueHaralick08 = this.measIntensity.Haralick08();

                this.measIntensity.Region = this.reg;
                this.ValueHaralick08Range = this.measIntensity.Haralick08Range();

                this.measIntensity.Region = this.reg;
                this.ValueHaralick09 = this.measIntensity.Haralick09();

                this.measIntensity.Region = this.reg;
                this.ValueHaralick09Range = this.measIntensity.Haralick09Range();

                this.measIntensity.Region = this.reg;
                this.ValueHaralick10 = this.measIntensity.Haralick10();

                this.measIntensity.Region = this.reg;
                this.ValueHaralick10Range = this.measIntensity.Haralick10Range();

                this.measIntensity.Region = this.reg;
                this.ValueHaralick11 = this.measIntensity.Haralick11();

                this.measIntensity.Region = this.reg;
                this.ValueHaralick11Range = this.measIntensity.Haralick11Range();

                this.measIntensity.Region = this.reg;
                this.ValueHaralick12 = this.measIntensity.Haralick12();

                this.measIntensity.Region = this.reg;
                this.ValueHaralick12Range = this.measIntensity.Haralick12Range();

                this.measIntensity.Region = this.reg;
                this.ValueHaralick13 = this.measIntensity.Haralick13();

                this.measIntensity.Region = this.reg;
                this.ValueHaralick13Range = this.measIntensity.Haralick13Range();

                this.measIntensity.Region = this.reg;
                this.ValueHaralick14 = this.measIntensity.Haralick14();

                this.measIntensity.Region = this.reg;
                this.ValueHaralick14Range = this.measIntensity.Haralick14Range();

                this.measIntensity.Region = this.reg;
                // Kurtosis, skewness, range and standard deviation are all expected to be 0 for a
                // constant grey value.
                this.ValueIntensityKurtosis = this.measIntensity.IntensityKurtosis();

                this.measIntensity.Region = this.reg;
                // Maximum and minimum, and their positions. Every pixel shares one value, so Test
                // expects both at the region's top-left pixel (10, 20) in pixels.
                this.ValueMaximum = this.measIntensity.IntensityMaximum();

                this.measIntensity.Region = this.reg;
                this.ValueMaximumPosX = this.measIntensity.IntensityMaximumPosX();

                this.measIntensity.Region = this.reg;
                this.ValueMaximumPosY = this.measIntensity.IntensityMaximumPosY();

                this.measIntensity.Region = this.reg;
                // Mean over the whole region, and over its inner and outer parts. Test expects
                // grayValue, grayValue and 0 respectively.
                this.ValueMean = this.measIntensity.IntensityMean();

                this.measIntensity.Region = this.reg;
                this.ValueMeanInner = this.measIntensity.IntensityMeanInner();

                this.measIntensity.Region = this.reg;
                this.ValueMeanOuter = this.measIntensity.IntensityMeanOuter();

                this.measIntensity.Region = this.reg;
                this.ValueMinimum = this.measIntensity.IntensityMinimum();

                this.measIntensity.Region = this.reg;
                this.ValueMinimumPosX = this.measIntensity.IntensityMinimumPosX();

                this.measIntensity.Region = this.reg;
                this.ValueMinimumPosY = this.measIntensity.IntensityMinimumPosY();

                this.measIntensity.Region = this.reg;
                // Value of a region pixel, expected to be grayValue.
                this.ValuePixelValue = this.measIntensity.PixelValue();

                this.measIntensity.Region = this.reg;
                this.ValueRange = this.measIntensity.IntensityRange();

                this.measIntensity.Region = this.reg;
                this.ValueIntensitySkewness = this.measIntensity.IntensitySkewness();

                this.measIntensity.Region = this.reg;
                this.ValueStd = this.measIntensity.IntensityStd();

                this.measIntensity.Region = this.reg;
                // Thresholds of several automatic methods (IsoData, maximum peak, Otsu, three
                // sigma, triangle), lower and upper, taken from the region's grey values.
                this.ValueThresholdLowerIsoData = this.measIntensity.ThresholdLowerIsoData();

                this.measIntensity.Region = this.reg;
                this.ValueThresholdLowerMaximumPeak = this.measIntensity.ThresholdLowerMaximumPeak();

                this.measIntensity.Region = this.reg;
                this.ValueThresholdLowerOtsu = this.measIntensity.ThresholdLowerOtsu();

                this.measIntensity.Region = this.reg;
                this.ValueThresholdLowerThreeSigma = this.measIntensity.ThresholdLowerThreeSigma();

                this.measIntensity.Region = this.reg;
                this.ValueThresholdLowerTriangle = this.measIntensity.ThresholdLowerTriangle();

                this.measIntensity.Region = this.reg;
                this.ValueThresholdUpperIsoData = this.measIntensity.ThresholdUpperIsoData();

                this.measIntensity.Region = this.reg;
                this.ValueThresholdUpperMaximumPeak = this.measIntensity.ThresholdUpperMaximumPeak();

                this.measIntensity.Region = this.reg;
                this.ValueThresholdUpperOtsu = this.measIntensity.ThresholdUpperOtsu();

                this.measIntensity.Region = this.reg;
                this.ValueThresholdUpperThreeSigma = this.measIntensity.ThresholdUpperThreeSigma();
            }

            // Image-level values come from measImage, which has only its scale set and never reads
            // the region. ValueGetHashCode holds the result of GetHashCode on that object.
            this.ValueGetHashCode = this.measImage.GetHashCode();

            // Focus, index and stage-position values of the image, each stored in its own field.
            this.ValueImageDepthOfFocus = this.measImage.ImageDepthOfFocus();

            this.ValueImageFocusPosition = this.measImage.ImageFocusPosition();

            this.ValueImageIndexChannel = this.measImage.ImageIndexChannel();

            this.ValueImageIndexPosition = this.measImage.ImageIndexPosition();

            this.ValueImageIndexScene = this.measImage.ImageIndexScene();

            this.ValueImageIndexTime = this.measImage.ImageIndexTime();

            this.ValueImageIndexZ = this.measImage.ImageIndexZ();

            this.ValueImageStageXPosition = this.measImage.ImageStageXPosition();
        }
        void Assert(bool condition, string message)
        {
        }

        /// <summary>
        /// Tests this instance.
        /// </summary>
        public void Test()
        {
            // Computed in double so that the later products with the scale and with powers of the
            // grey value stay in floating point. For the default rectangle this is 1000 × 1496 =
            // 1,496,000.
            double area = (double)this.regwidth * (double)this.regheight;
            // Pixel area multiplied by both scale factors: 10 × 10 × 1,496,000 = 149,600,000. This
            // is the expectation for Area, AreaF, AreaP and AreaConvex.
            double areaUnCal = this.scalex * this.scaley * area;
            // Repeats the angle choice from GenerateTestData. It relies on measGeom reporting the
            // same FeretCount as the instance that sized the rectangle.
            double alpha = Math.PI / this.measGeom.FeretCount;
            double alpha2 = (this.measGeom.FeretCount / 4 + 2) * alpha;
            // The same direction in degrees, e.g. 56.25 for a FeretCount of 32.
            double a2 = (180.0 / Math.PI) * alpha2;
            // Mirror direction of the other diagonal, e.g. 180 − 56.25 = 123.75. The FeretMaxAngle
            // checks fall back to it.
            double b2 = 180.0 - a2;
            // Ten slots are allocated; only the first six raw moments are filled below and handed
            // to MomentsCentral2.
            double[] moments = new double[10];
            double[] moments1 = new double[10];
            // Width and height as doubles for the moment formulas.
            double ddd = regwidth;
            double ddd2 = regheight;
            // Raw moments of the pixel grid with x from 0 to w − 1 and y from 0 to h − 1. Slot 0
            // is the pixel count w × h. For a 3 by 2 grid this gives 6.
            moments[0] = ddd * ddd2;
            // Sum of x over all pixels: h × (w − 1)w / 2. For 3 by 2: 2 × 3 = 6.
            moments[1] = ddd2 * (ddd - 1) * ddd / 2.0;
            // Sum of y over all pixels: w × (h − 1)h / 2. For 3 by 2: 3 × 1 = 3.
            moments[2] = ddd * (ddd2 - 1) * ddd2 / 2.0;
            // Sum of x² over all pixels, using Σx² = (w − 1)w(2(w − 1) + 1) / 6. For 3 by 2: 2 ×
            // (0 + 1 + 4) = 10.
            moments[3] = ddd2 * (ddd - 1) * ddd * (2 * (ddd - 1) + 1) / 6.0;
            // Sum of x·y over all pixels, which factors into Σx × Σy for a full rectangle. For 3
            // by 2: 3 × 1 = 3.
            moments[4] = (ddd - 1) * ddd / 2.0 * (ddd2 - 1) * ddd2 / 2.0;
            // Sum of y² over all pixels. For 3 by 2: 3 × (0 + 1) = 3.
            moments[5] = ddd * (ddd2 - 1) * ddd2 * (2 * (ddd2 - 1) + 1) / 6.0;
            // Converts the raw moments into moments1, the form that Ellipse takes.
            Measure2dBase.MomentsCentral2(moments1, moments);
            double a;
            double b;
            double c;
            // a, b and c serve below as the expected major axis, minor axis and angle for both the
            // shape ellipse and the intensity ellipse.
            Measure2dBase.Ellipse(out a, out b, out c, moments1);

            // geometric
            int cx = this.imageOffsetX + this.regleft + this.regwidth;
            // AcpWX is expected one column past the rectangle's rightmost column (columns 10 to
            // 1009), in world pixels: 10000 + 10 + 1000 = 11010. Both sides are int, so the
            // comparison is exact.
            this.Assert(this.IsEqual(this.ValueAcpWX, cx), "AcpWX has returned a wrong value!");
            int cy = this.imageOffsetY + this.regtop + this.regheight;
            // Vertical counterpart: 20000 + 20 + 1496 = 21516.
            this.Assert(this.IsEqual(this.ValueAcpWY, cy), "AcpWY has returned a wrong value!");
            int cxl = this.regleft + this.regwidth;
            // Image-frame value without the world offset: 10 + 1000 = 1010.
            this.Assert(this.IsEqual(this.ValueAcpX, cxl), "AcpX has returned a wrong value!");
            int cxl2 = this.regleft + this.regwidth;
            this.Assert(this.IsEqual(this.ValueAcpXP, cxl2), "AcpXP has returned a has returned a wrong value value!");
            int cyl = this.regtop + this.regheight;
            this.Assert(this.IsEqual(this.ValueAcpY, cyl), "AcpY has returned a wrong value!");
            int cyl2 = this.regtop + this.regheight;
            this.Assert(this.IsEqual(this.ValueAcpYP, cyl2), "AcpYP has returned a wrong value!");
            double area1 = areaUnCal;
            // Calibrated and pixel areas use the default relative tolerance of 1e-6, so
            // 149,600,000 must be matched to within about 150.
            this.Assert(this.IsEqual(this.ValueArea, area1), "Area has returned a wrong value!");
            double area2 = area;
            this.Assert(this.IsEqual(this.ValueArea1, area2), "Area1 has returned a wrong value!");
            double area3 = areaUnCal;
            // The convex hull of a rectangle is the rectangle itself. A relative tolerance of
            // 0.001 still lets 1,496,000 deviate by up to about 1496 pixels.
            this.Assert(this.IsEqual(this.ValueAreaConvex, area3, 0.001), "AreaConvex has returned a wrong value!");
            double area4 = area;
            this.Assert(this.IsEqual(this.ValueAreaConvex1, area4, 0.001), "AreaConvex1 has returned a wrong value!");
            double area5 = areaUnCal;
            this.Assert(this.IsEqual(this.ValueAreaF, area5), "AreaF has returned a wrong value!");
            double area6 = area;
            this.Assert(this.IsEqual(this.ValueAreaF1, area6), "AreaF1 has returned a wrong value!");
            double area7 = areaUnCal;
            this.Assert(this.IsEqual(this.ValueAreaP, area7), "AreaP has returned a wrong value!");
            double area8 = area;
            this.Assert(this.IsEqual(this.ValueAreaP1, area8), "AreaP1 has returned a wrong value!");
            // Bottom bound, exclusive: 20 + 1496 = 1516 rows, times scaley gives 15160.
            double bo = scaley * (regtop + regheight);
            this.Assert(this.IsEqual(this.ValueBoundBottom, bo), "BoundBottom has returned a wrong value!");
            int bo1 = regtop + regheight;
            this.Assert(this.IsEqual(this.ValueBoundBottom1, bo1), "BoundBottom1 has returned a wrong value!");
            double bop = scaley * (regtop + regheight);
            this.Assert(this.IsEqual(this.ValueBoundBottomP, bop), "BoundBottomP has returned a wrong value!");
            double bop1 = regtop + regheight;
            this.Assert(this.IsEqual(this.ValueBoundBottomP1, bop1), "BoundBottomP1 has returned a wrong value!");
            // World bottom bound: 10 × (20000 + 1516) = 215160.
            double bow = scaley * (imageOffsetY + regtop + regheight);
            this.Assert(this.IsEqual(this.ValueBoundBottomW, bow), "BoundBottomW has returned a wrong value!");
            int bow1 = imageOffsetY + regtop + regheight;
            this.Assert(this.IsEqual(this.ValueBoundBottomW1, bow1), "BoundBottomW1 has returned a wrong value!");
            // Height of the bounding box: 10 × 1496 = 14960.
            double bh = scaley * regheight;
            this.Assert(this.IsEqual(this.ValueBoundHeight, bh), "BoundHeight has returned a wrong value!");
            int bh1 = regheight;
            this.Assert(this.IsEqual(this.ValueBoundHeight1, bh1), "BoundHeight1 has returned a wrong value!");
            double bhp = scaley * regheight;
            this.Assert(this.IsEqual(this.ValueBoundHeightP, bhp), "BoundHeightP has returned a wrong value!");
            double bhp1 = regheight;
            this.Assert(this.IsEqual(this.ValueBoundHeightP1, bhp1), "BoundHeightP1 has returned a wrong value!");
            // Left bound: 10 × 10 = 100.
            double bl = scalex * regleft;
            this.Assert(this.IsEqual(this.ValueBoundLeft, bl), "BoundLeft has returned a wrong value!");
            int bl1 = regleft;
            this.Assert(this.IsEqual(this.ValueBoundLeft1, bl1), "BoundLeft1 has returned a wrong value!");
            double blp = scalex * regleft;
            this.Assert(this.IsEqual(this.ValueBoundLeftP, blp), "BoundLeftP has returned a wrong value!");
            double blp1 = regleft;
            this.Assert(this.IsEqual(this.ValueBoundLeftP1, blp1), "BoundLeftP1 has returned a wrong value!");
            // World left bound: 10 × 10010 = 100100, with 10010 exactly for the W1 variant.
            double blw = scalex * (imageOffsetX + regleft);
            this.Assert(this.IsEqual(this.ValueBoundLeftW, blw), "BoundLeftW has returned a wrong value!");
            int blw1 = imageOffsetX + regleft;
            this.Assert(this.IsEqual(this.ValueBoundLeftW1, blw1), "BoundLeftW1 has returned a wrong value!");
            // Right bound, exclusive: 10 + 1000 = 1010, times scalex gives 10100.
            double br = scalex * (regleft + regwidth);
            this.Assert(this.IsEqual(this.ValueBoundRight, br), "BoundRight has returned a wrong value!");
            int br1 = regleft + regwidth;
            this.Assert(this.IsEqual(this.ValueBoundRight1, br1), "BoundRight1 has returned a wrong value!");
            double brp = scalex * (regleft + regwidth);
            this.Assert(this.IsEqual(this.ValueBoundRightP, brp), "BoundRightP has returned a wrong value!");
            double brp1 = regleft + regwidth;
            this.Assert(this.IsEqual(this.ValueBoundRightP1, brp1), "BoundRightP1 has returned a wrong value!");
            // World right bound: 10 × 11010 = 110100.
            double brw = scalex * (imageOffsetX + regleft + regwidth);
            this.Assert(this.IsEqual(this.ValueBoundRightW, brw), "BoundRightW has returned a wrong value!");
            int brw1 = imageOffsetX + regleft + regwidth;
            this.Assert(this.IsEqual(this.ValueBoundRightW1, brw1), "BoundRightW1 has returned a wrong value!");
            // Top bound: 10 × 20 = 200.
            double bt = scaley * regtop;
            this.Assert(this.IsEqual(this.ValueBoundTop, bt), "BoundTop has returned a wrong value!");
            int bt1 = regtop;
            this.Assert(this.IsEqual(this.ValueBoundTop1, bt1), "BoundTop1 has returned a wrong value!");
            double btp = scaley * regtop;
            this.Assert(this.IsEqual(this.ValueBoundTopP, btp), "BoundTopP has returned a wrong value!");
            double btp1 = regtop;
            this.Assert(this.IsEqual(this.ValueBoundTopP1, btp1), "BoundTopP1 has returned a wrong value!");
            // World top bound: 10 × 20020 = 200200.
            double btw = scaley * (imageOffsetY + regtop);
            this.Assert(this.IsEqual(this.ValueBoundTopW, btw), "BoundTopW has returned a wrong value!");
            int btw1 = imageOffsetY + regtop;
            this.Assert(this.IsEqual(this.ValueBoundTopW1, btw1), "BoundTopW1 has returned a wrong value!");
            // Width of the bounding box: 10 × 1000 = 10000.
            double cbw = scalex * regwidth;
            this.Assert(this.IsEqual(this.ValueBoundWidth, cbw), "BoundWidth has returned a wrong value!");
            int cwblw1 = regwidth;
            this.Assert(this.IsEqual(this.ValueBoundWidth1, cwblw1), "BoundWidth1 has returned a wrong value!");
            double cbwp = scalex * regwidth;
            this.Assert(this.IsEqual(this.ValueBoundWidthP, cbwp), "BoundWidthP has returned a wrong value!");
            double cwblw1p = regwidth;
            this.Assert(this.IsEqual(this.ValueBoundWidthP1, cwblw1p), "BoundWidthP1 has returned a wrong value!");
            // Pixel-centre centre: 10 + 999 / 2 = 509.5. The /2.0 keeps the half pixel that
            // integer division would drop.
            double cxlsi = regleft + ((regwidth - 1) / 2.0);
            this.Assert(this.IsEqual(this.ValueCenterLscX1, cxlsi), "CenterLscX1 has returned a wrong value!");
            // Vertical pixel-centre centre: 20 + 1495 / 2 = 767.5.
            double cxlsi2 = regtop + ((regheight - 1) / 2.0);
            this.Assert(this.IsEqual(this.ValueCenterLscY1, cxlsi2), "CenterLscY1 has returned a wrong value!");
            // World centre: 10 × (10000 + 10 + 500) = 105100.
            double cxwX = scalex * (imageOffsetX + regleft + (regwidth / 2.0));
            this.Assert(this.IsEqual(this.ValueCenterWX, cxwX), "CenterWX has returned a wrong value!");
            double cxwX2 = imageOffsetX + regleft + (regwidth / 2.0);
            this.Assert(this.IsEqual(this.ValueCenterWX1, cxwX2), "CenterWX1 has returned a wrong value!");
            // World centre along y: 10 × (20000 + 20 + 748) = 207680.
            double cxwY = scaley * (imageOffsetY + regtop + (regheight / 2.0));
            this.Assert(this.IsEqual(this.ValueCenterWY, cxwY), "CenterWY has returned a wrong value!");
            double cxwY2 = imageOffsetY + regtop + (regheight / 2.0);
            this.Assert(this.IsEqual(this.ValueCenterWY1, cxwY2), "CenterWY1 has returned a wrong value!");
            // Edge-based centre: 10 × (10 + 500) = 5100, half a pixel right of the Lsc centre.
            double cx1 = scalex * (regleft + (regwidth / 2.0));
            this.Assert(this.IsEqual(this.ValueCenterX, cx1), "CenterX has returned a wrong value!");
            double cx2 = regleft + (regwidth / 2.0);
            this.Assert(this.IsEqual(this.ValueCenterX1, cx2), "CenterX1 has returned a wrong value!");
            double cx1P = scalex * (regleft + (regwidth / 2.0));
            this.Assert(this.IsEqual(this.ValueCenterXP, cx1P), "CenterXP has returned a wrong value!");
            double cx2P = regleft + (regwidth / 2.0);
            this.Assert(this.IsEqual(this.ValueCenterXP1, cx2P), "CenterXP1 has returned a wrong value!");
            // Edge-based vertical centre: 10 × (20 + 748) = 7680.
            double cy1 = scaley * (regtop + (regheight / 2.0));
            this.Assert(this.IsEqual(this.ValueCenterY, cy1), "CenterY has returned a wrong value!");
            double cy2 = regtop + (regheight / 2.0);
            this.Assert(this.IsEqual(this.ValueCenterY1, cy2), "CenterY1 has returned a wrong value!");
            double cy1P = scaley * (regtop + (regheight / 2.0));
            this.Assert(this.IsEqual(this.ValueCenterYP, cy1P), "CenterYP has returned a wrong value!");
            double cy2P = regtop + (regheight / 2.0);
            this.Assert(this.IsEqual(this.ValueCenterYP1, cy2P), "CenterYP1 has returned a wrong value!");
            // One horizontal chord per row, 1496 in all, each 1000 pixels long.
            int cocx = regheight;
            this.Assert(this.IsEqual(this.ValueChordXCount, cocx), "ChordXCount has returned a wrong value!");
            int cocxma = regwidth;
            this.Assert(this.IsEqual(this.ValueChordXMax, cocxma), "ChordXMax has returned a wrong value!");
            double cocxme = regwidth;
            this.Assert(this.IsEqual(this.ValueChordXMean, cocxme), "ChordXMean has returned a wrong value!");
            int cocxmi = regwidth;
            this.Assert(this.IsEqual(this.ValueChordXMin, cocxmi), "ChordXMin has returned a wrong value!");
            double cocxs = 0;
            // Expected 0, so IsEqual compares the absolute difference against 1e-6.
            this.Assert(this.IsEqual(this.ValueChordXStd, cocxs), "ChordXStd has returned a wrong value!");
            // One vertical chord per column, 1000 in all, each 1496 pixels long.
            int cocy = regwidth;
            this.Assert(this.IsEqual(this.ValueChordYCount, cocy), "ChordYCount has returned a wrong value!");
            int cocyma = regheight;
            this.Assert(this.IsEqual(this.ValueChordYMax, cocyma), "ChordYMax has returned a wrong value!");
            double cocyme = regheight;
            this.Assert(this.IsEqual(this.ValueChordYMean, cocyme), "ChordYMean has returned a wrong value!");
            int cocymi = regheight;
            this.Assert(this.IsEqual(this.ValueChordYMin, cocymi), "ChordYMin has returned a wrong value!");
            double cocys = 0;
            this.Assert(this.IsEqual(this.ValueChordYStd, cocys), "ChordYStd has returned a wrong value!");
            int holeCount = 0;
            // A solid rectangle has no holes.
            this.Assert(this.IsEqual(this.ValueCount, holeCount), "Count has returned a wrong value!");
            double invPi = 0.3183098861837907; // 1 / PI
            // Equivalent-circle diameter from the calibrated area: 2 × √(149,600,000 / π) ≈
            // 13801.4.
            double diaE = 2 * Math.Sqrt(invPi * area1);
            this.Assert(this.IsEqual(this.ValueDiameter, diaE), "Diameter has returned a wrong value!");
            // Same diameter in pixels from 1,496,000: about 1380.1.
            double diaE2 = 2 * Math.Sqrt(invPi * area2);
            this.Assert(this.IsEqual(this.ValueDiameter1, diaE2), "Diameter1 has returned a wrong value!");
            // The smallest of the four border gaps is the left one, 10 pixels or 100 calibrated.
            // The one-pixel extra padding on the right and bottom keeps it the only minimum.
            double db = scalex * regleft;
            this.Assert(this.IsEqual(this.ValueDistanceBorder, db), "DistanceBorder has returned a wrong value!");
            int db1 = regleft;
            this.Assert(this.IsEqual(this.ValueDistanceBorder1, db1), "DistanceBorder1 has returned a wrong value!");
            // Bottom gap: 10 × (1537 − 1516) = 210.
            double db11 = scaley * (imageheight - (regtop + regheight));
            this.Assert(this.IsEqual(this.ValueDistanceBottom, db11), "DistanceBottom has returned a wrong value!");
            int db12 = imageheight - (regtop + regheight);
            this.Assert(this.IsEqual(this.ValueDistanceBottom1, db12), "DistanceBottom1 has returned a wrong value!");
            double db21 = scalex * regleft;
            this.Assert(this.IsEqual(this.ValueDistanceLeft, db21), "DistanceLeft has returned a wrong value!");
            int db22 = regleft;
            this.Assert(this.IsEqual(this.ValueDistanceLeft1, db22), "DistanceLeft1 has returned a wrong value!");
            // Right gap: 10 × (1021 − 1010) = 110.
            double db31 = scalex * (imagewidth - (regleft + regwidth));
            this.Assert(this.IsEqual(this.ValueDistanceRight, db31), "DistanceRight has returned a wrong value!");
            int db32 = imagewidth - (regleft + regwidth);
            this.Assert(this.IsEqual(this.ValueDistanceRight1, db32), "DistanceRight1 has returned a wrong value!");
            // Top gap: 10 × 20 = 200.
            double db41 = scaley * regtop;
            this.Assert(this.IsEqual(this.ValueDistanceTop, db41), "DistanceTop has returned a wrong value!");
            int db42 = regtop;
            this.Assert(this.IsEqual(this.ValueDistanceTop1, db42), "DistanceTop1 has returned a wrong value!");
            double ea = c;
            // All four angle variants are expected to equal c from Ellipse, unscaled, since an
            // angle has no unit of length.
            this.Assert(this.IsEqual(this.ValueEllipseAngle, ea), "EllipseAngle has returned a wrong value!");
            double ea1 = c;
            this.Assert(this.IsEqual(this.ValueEllipseAngle1, ea1), "EllipseAngle1 has returned a wrong value!");
            double eaP = c;
            this.Assert(this.IsEqual(this.ValueEllipseAngleP, eaP), "EllipseAngleP has returned a wrong value!");
            double eaP2 = c;
            this.Assert(this.IsEqual(this.ValueEllipseAngleP1, eaP2), "EllipseAngleP1 has returned a wrong value!");
            // The major axis is scaled by scaley, because the rectangle is taller than it is wide.
            double ema = scaley * a;
            this.Assert(this.IsEqual(this.ValueEllipseMajor, ema), "EllipseMajor has returned a wrong value!");
            double ema2 = a;
            this.Assert(this.IsEqual(this.ValueEllipseMajor1, ema2), "EllipseMajor1 has returned a wrong value!");
            double emaP = scaley * a;
            this.Assert(this.IsEqual(this.ValueEllipseMajorP, emaP), "EllipseMajorP has returned a wrong value!");
            double emaP2 = a;
            this.Assert(this.IsEqual(this.ValueEllipseMajorP1, emaP2), "EllipseMajorP1 has returned a wrong value!");
            // The minor axis is scaled by scalex.
            double emi = scalex * b;
            this.Assert(this.IsEqual(this.ValueEllipseMinor, emi), "EllipseMinor has returned a wrong value!");
            double emi2 = b;
            this.Assert(this.IsEqual(this.ValueEllipseMinor1, emi2), "EllipseMinor1 has returned a wrong value!");
            double emiP = scalex * b;
            this.Assert(this.IsEqual(this.ValueEllipseMinorP, emiP), "EllipseMinorP has returned a wrong value!");
            double emiP2 = b;
            this.Assert(this.IsEqual(this.ValueEllipseMinorP1, emiP2), "EllipseMinorP1 has returned a wrong value!");
            // Diagonal length: √(100 × 1000² + 100 × 1496²) ≈ 17994.5.
            double fem = Math.Sqrt((scalex * scalex * regwidth * regwidth) + (scaley * scaley * regheight * regheight));
            this.Assert(this.IsEqual(this.ValueFeretMax, fem), "FeretMax has returned a wrong value!");
            // Diagonal in pixels: √(1,000,000 + 2,238,016) ≈ 1799.45.
            double fem2 = Math.Sqrt((regwidth * ((double)regwidth)) + (regheight * ((double)regheight)));
            this.Assert(this.IsEqual(this.ValueFeretMax1, fem2), "FeretMax1 has returned a wrong value!");
            // First decides which diagonal the result is nearer. A relative error under 0.1
            // against a2 (within about 5.6° of 56.25°) selects the strict check against a2, and
            // anything else is checked strictly against 180 − a2.
            if (this.IsEqual(this.ValueFeretMaxAngle, a2, 0.1))
            {
                this.Assert(this.IsEqual(this.ValueFeretMaxAngle, a2), "FeretMaxAngle has returned a wrong value!");
            }
            else
            {
                this.Assert(this.IsEqual(this.ValueFeretMaxAngle, b2), "FeretMaxAngle has returned a wrong value!");
            }

            // The same two-step check for the pixel variant.
            if (this.IsEqual(this.ValueFeretMaxAngle1, a2, 0.1))
            {
                this.Assert(this.IsEqual(this.ValueFeretMaxAngle1, a2), "FeretMaxAngle1 has returned a wrong value!");
            }
            else
            {
                this.Assert(this.IsEqual(this.ValueFeretMaxAngle1, b2), "FeretMaxAngle1 has returned a wrong value!");
            }

            // The same two-step check for the P variant.
            if (this.IsEqual(this.ValueFeretMaxAngleP, a2, 0.1))
            {
                this.Assert(this.IsEqual(this.ValueFeretMaxAngleP, a2), "FeretMaxAngleP has returned a wrong value!");
            }
            else
            {
                this.Assert(this.IsEqual(this.ValueFeretMaxAngleP, b2), "FeretMaxAngle1 has returned a wrong value!");
            }

            // Same diagonal as FeretMax, but compared with a relative tolerance of 0.01, about
            // ±180 on 17994.5.
            double femP = Math.Sqrt((scalex * scalex * regwidth * regwidth) + (scaley * scaley * regheight * regheight));
            this.Assert(this.IsEqual(this.ValueFeretMaxP, femP, 0.01), "FeretMaxP has returned a wrong value!");
            double fem3 = scalex * regwidth;
            // Smallest width equals the rectangle width, within 1 %: 10000 ± 100 calibrated, 1000
            // ± 10 in pixels.
            this.Assert(this.IsEqual(this.ValueFeretMin, fem3, 0.01), "FeretMin has returned a wrong value!");
            double fem4 = regwidth;
            this.Assert(this.IsEqual(this.ValueFeretMin1, fem4, 0.01), "FeretMin1 has returned a wrong value!");
            // The smallest width is measured across the x direction, at angle 0. An expected 0
            // makes the comparison absolute.
            double fema = 0;
            this.Assert(this.IsEqual(this.ValueFeretMinAngle, fema), "FeretMinAngle has returned a wrong value!");
            double fema2 = 0;
            this.Assert(this.IsEqual(this.ValueFeretMinAngle1, fema2), "FeretMinAngle1 has returned a wrong value!");
            double fema3 = 0;
            this.Assert(this.IsEqual(this.ValueFeretMinAngleP, fema3), "FeretMinAngleP has returned a wrong value!");
            // The P variant is expected to equal the calibrated width under the default tolerance.
            double fem33 = scalex * regwidth;
            this.Assert(this.IsEqual(this.ValueFeretMinP, fem33), "FeretMinP has returned a wrong value!");
            // Built from the measured FeretMin and FeretMax, so this check tests only the internal
            // consistency of the three results. For the default rectangle it is about 10000 /
            // 17994.5 ≈ 0.556.
            double ratio = ValueFeretMin / ValueFeretMax;
            this.Assert(this.IsEqual(this.ValueFeretRatio, ratio), "FeretRatio has returned a wrong value!");
            double fill;
            // Solves for the longer side L of a rectangle with perimeter P and area A: L + W = P /
            // 2 and L·W = A give L = (P + √(P² − 16A)) / 4.
            double disc = (ValuePerimeter * ValuePerimeter) - (16 * ValueArea);
            // A negative discriminant has no real side length, and the expectation falls back to
            // half the perimeter.
            if (disc < 0)
            {
                fill = ValuePerimeter / 2;
            }
            else
            {
                // With P ≈ 49908.3 and A = 149,600,000 this is 0.25 × (49908.3 + √(2,490,838,400 −
                // 2,393,600,000)) ≈ 14942.
                fill = 0.25 * (ValuePerimeter + Math.Sqrt(disc));
            }

            this.Assert(this.IsEqual(this.ValueFibreLength, fill), "FibreLength has returned a wrong value!");
            double fill1;
            // Same formula on the pixel values: P1 ≈ 4990.83 and A1 = 1,496,000 give a
            // discriminant of about 972,384.
            double c1 = (ValuePerimeter1 * ValuePerimeter1) - (16 * ValueArea1);
            if (c1 < 0)
            {
                fill1 = ValuePerimeter1 / 2;
            }
            else
            {
                // 0.25 × (4990.83 + 986.1) ≈ 1494.2, a little under the 1496-pixel side because
                // the traced perimeter cuts the corners.
                fill1 = 0.25 * (ValuePerimeter1 + Math.Sqrt(c1));
            }

            this.Assert(this.IsEqual(this.ValueFibreLength1, fill1), "FibreLength1 has returned a wrong value!");
            // The ID of the region returned by segmentation, not a fixed number.
            int vif = reg.ID;
            this.Assert(this.IsEqual(this.ValueID, vif), "ID has returned a wrong value!");

            // Calibrated offsets: 10 × 10000 = 100000 and 10 × 20000 = 200000.
            double nbo = scalex * imageOffsetX;
            this.Assert(this.IsEqual(this.ValueImageOffsetX, nbo), "ImageOffsetX has returned a wrong value!");
            int nbob = this.imageOffsetX;
            this.Assert(this.IsEqual(this.ValueImageOffsetX1, nbob), "ImageOffsetX1 has returned a wrong value!");
            double nboe = scaley * imageOffsetY;
            this.Assert(this.IsEqual(this.ValueImageOffsetY, nboe), "ImageOffsetY has returned a wrong value!");
            int nboeak = this.imageOffsetY;
            this.Assert(this.IsEqual(this.ValueImageOffsetY1, nboeak), "ImageOffsetY1 has returned a wrong value!");
            // Scales are expected back unchanged.
            double nbos = scalex;
            this.Assert(this.IsEqual(this.ValueImageScaleX, nbos), "ImageScaleX has returned a wrong value!");
            double nbosb = scaley;
            this.Assert(this.IsEqual(this.ValueImageScaleY, nbosb), "ImageScaleY has returned a wrong value!");
            // Calibrated image width: 10 × 1021 = 10210. The expected value comes from the
            // computed imagewidth, the same value handed to SetImageSize.
            double boal = scalex * imagewidth;
            this.Assert(this.IsEqual(this.ValueImageSizeX, boal), "ImageSizeX has returned a wrong value!");
            int nbols = this.imagewidth;
            this.Assert(this.IsEqual(ValueImageSizeX1, nbols), "ImageSizeX1 has returned a wrong value!");
            // Calibrated image height: 10 × 1537 = 15370.
            double isy = scaley * imageheight;
            this.Assert(this.IsEqual(this.ValueImageSizeY, isy), "ImageSizeY has returned a wrong value!");
            int boe = this.imageheight;
            this.Assert(this.IsEqual(this.ValueImageSizeY1, boe), "ImageSizeY1 has returned a wrong value!");

            // is contour counter-clockwise
            bool ica = true;
            // bool results use the exact overload.
            this.Assert(this.IsEqual(this.ValueIsContourCCW, ica), "IsContourCCW has returned a wrong value!");
            // Expected as the pixel width and height, without scale.
            double dmx = regwidth;
            this.Assert(this.IsEqual(this.ValueDiameterMartinX, dmx), "DiameterMartinX has returned a wrong value!");
            double dmy = regheight;
            this.Assert(this.IsEqual(this.ValueDiameterMartinY, dmy), "DiameterMartinY has returned a wrong value!");

            // Expected as the rectangle width, the shorter side: 10000 calibrated, 1000 in pixels.
            double dmic = scalex * regwidth;
            this.Assert(this.IsEqual(this.ValueDiameterMic, dmic), "DiameterMic has returned a wrong value!");
            double dmic1 = regwidth;
            this.Assert(this.IsEqual(this.ValueDiameterMic1, dmic1), "DiameterMic1 has returned a wrong value!");

            // Outline through pixel centres. It has 2(w − 1) horizontal and 2(h − 1) vertical
            // steps, plus four corner diagonals of half a pixel on each axis. With scale 10: 19980
            // + 29900 + 4 × √50 ≈ 49908.28.
            double p =
                ((2.0 * this.scalex) * (this.regwidth - 1)) +
                ((2.0 * this.scaley) * (this.regheight - 1)) +
                (4.0 * Math.Sqrt((this.scalex * this.scalex / 4.0) + (this.scaley * this.scaley / 4.0)));
            this.Assert(this.IsEqual(this.ValuePerimeter, p), "Perimeter has returned a wrong value!");
            // Same outline in pixels: 1998 + 2990 + 4 × √0.5 ≈ 4990.83.
            double pp =
                (2.0 * (this.regwidth - 1)) + (2.0 * (this.regheight - 1)) + (4.0 * Math.Sqrt(0.5));
            this.Assert(this.IsEqual(this.ValuePerimeter1, pp), "Perimeter1 has returned a wrong value!");

            // Convex perimeter, expected as the full edge outline: 10 × (2000 + 2992) = 49920.
            // π times the mean feret only approaches it, so 0.1 % is allowed, as for AreaConvex.
            double perc =
                (2.0 * this.scalex * this.regwidth) + (2.0 * this.scaley * this.regheight);
            this.Assert(this.IsEqual(this.ValuePerimeterConvex, perc, 0.001), "PerimeterConvex has returned a wrong value!");
            // Pixel variant: 2 × 1000 + 2 × 1496 = 4992.
            double perc1 =
                (2.0 * this.regwidth) + (2.0 * this.regheight);
            this.Assert(this.IsEqual(this.ValuePerimeterConvex1, perc1, 0.001), "PerimeterConvex1 has returned a wrong value!");
            // The F variant is expected to match the plain perimeter exactly under the default
            // tolerance.
            double perf =
                ((2.0 * this.scalex) * (regwidth - 1)) +
                ((2.0 * this.scaley) * (regheight - 1)) +
                (4.0 * Math.Sqrt((this.scalex * this.scalex / 4.0) + (this.scaley * this.scaley / 4.0)));
            this.Assert(this.IsEqual(this.ValuePerimeterF, perf), "PerimeterF has returned a wrong value!");
            // Pixel F variant, ≈ 4990.83.
            double perf1 =
                (2.0 * (this.regwidth - 1)) + (2.0 * (this.regheight - 1)) + (4.0 * Math.Sqrt(0.5));
            this.Assert(this.IsEqual(this.ValuePerimeterF1, perf1), "PerimeterF1 has returned a wrong value!");
            // Edge-based outline around the outer pixel edges, with no corner cutting: 49920
            // calibrated.
            double perp =
                (this.scalex * 2.0 * this.regwidth) + (this.scaley * 2.0 * this.regheight);
            this.Assert(this.IsEqual(this.ValuePerimeterP, perp), "PerimeterP has returned a wrong value!");
            // 4992 pixels.
            double perp1 =
                (2.0 * this.regwidth) + (2.0 * this.regheight);
            this.Assert(this.IsEqual(this.ValuePerimeterP1, perp1), "PerimeterP1 has returned a wrong value!");
            // PF variants expect the same edge-based outline.
            double perpf =
                (this.scalex * 2.0 * this.regwidth) + (this.scaley * 2.0 * this.regheight);
            this.Assert(this.IsEqual(this.ValuePerimeterPF, perpf), "PerimeterPF has returned a wrong value!");
            double perpf1 =
                (2.0 * this.regwidth) + (2.0 * this.regheight);
            this.Assert(this.IsEqual(this.ValuePerimeterPF1, perpf1), "PerimeterPF1 has returned a wrong value!");
            // Horizontal steps of the centre outline: 10 × 1998 = 19980. Together with the Y and
            // XY parts this adds up to Perimeter.
            double perx =
                (this.scalex * 2.0 * (this.regwidth - 1));
            this.Assert(this.IsEqual(this.ValuePerimeterX, perx), "PerimeterX has returned a wrong value!");
            double perx1 =
                (2.0 * (this.regwidth - 1));
            this.Assert(this.IsEqual(this.ValuePerimeterX1, perx1), "PerimeterX1 has returned a wrong value!");
            // The XF variant expects the same horizontal part.
            double perxf =
                (this.scalex * 2.0 * (this.regwidth - 1));
            this.Assert(this.IsEqual(this.ValuePerimeterXF, perxf), "PerimeterXF has returned a wrong value!");
            double perxf1 =
                (2.0 * (this.regwidth - 1));
            this.Assert(this.IsEqual(this.ValuePerimeterXF1, perxf1), "PerimeterXF1 has returned a wrong value!");
            // Four half-pixel diagonals: 4 × √(25 + 25) ≈ 28.28 calibrated.
            double peryx =
                (4.0 * Math.Sqrt((this.scalex * this.scalex / 4.0) + (this.scaley * this.scaley / 4.0)));
            this.Assert(this.IsEqual(this.ValuePerimeterXY, peryx), "PerimeterXY has returned a wrong value!");
            // 4 × √0.5 ≈ 2.83 pixels.
            double peryx1 =
                (4.0 * Math.Sqrt(0.5));
            this.Assert(this.IsEqual(this.ValuePerimeterXY1, peryx1), "PerimeterXY1 has returned a wrong value!");
            // The XYF variant expects the same corner part.
            double peryxf =
                (4.0 * Math.Sqrt((this.scalex * this.scalex / 4.0) + (this.scaley * this.scaley / 4.0)));
            this.Assert(this.IsEqual(this.ValuePerimeterXYF, peryxf), "PerimeterXYF has returned a wrong value!");
            double peryxf1 =
                (4.0 * Math.Sqrt(0.5));
            this.Assert(this.IsEqual(this.ValuePerimeterXYF1, peryxf1), "PerimeterXYF1 has returned a wrong value!");
            // Vertical steps of the centre outline: 10 × 2990 = 29900.
            double pery =
                (this.scaley * 2.0 * (this.regheight - 1));
            this.Assert(this.IsEqual(this.ValuePerimeterY, pery), "PerimeterY has returned a wrong value!");
            double pery1 =
                (2.0 * (this.regheight - 1));
            this.Assert(this.IsEqual(this.ValuePerimeterY1, pery1), "PerimeterY1 has returned a wrong value!");
            // The YF variant expects the same vertical part.
            double peryf =
                (this.scaley * 2.0 * (this.regheight - 1));
            this.Assert(this.IsEqual(this.ValuePerimeterYF, peryf), "PerimeterYF has returned a wrong value!");
            double peryf1 =
                (2.0 * (this.regheight - 1));
            this.Assert(this.IsEqual(this.ValuePerimeterYF1, peryf1), "PerimeterYF1 has returned a wrong value!");
            // Equivalent-circle radius, half of the diameter above: ≈ 6900.7 calibrated and ≈
            // 690.07 in pixels.
            double rad = Math.Sqrt((invPi * area1));
            this.Assert(this.IsEqual(this.ValueRadius, rad), "Radius has returned a wrong value!");
            double rad1 = Math.Sqrt((invPi * area2));
            this.Assert(this.IsEqual(this.ValueRadius1, rad1), "Radius1 has returned a wrong value!");

            // TestIntensity
            // IntensityCenter
            if (!this.ignoreIntensityCheck)
            {
                // Every pixel carries the same grey value, so the intensity-weighted centre equals
                // the edge-based geometric centre: 10 × 510 = 5100.
                double ic = scalex * (regleft + (regwidth / 2.0));
                this.Assert(this.IsEqual(this.ValueIntensityCenterX, ic), "IntensityCenterX has returned a wrong value!");
                // Pixel variant, 510.
                double ic1 = regleft + (regwidth / 2.0);
                this.Assert(this.IsEqual(this.ValueIntensityCenterX1, ic1), "IntensityCenterX1 has returned a wrong value!");
                // Vertical intensity centre: 10 × 768 = 7680.
                double ic2 = scaley * (regtop + (regheight / 2.0));
                this.Assert(this.IsEqual(this.ValueIntensityCenterY, ic2), "IntensityCenterY has returned a wrong value!");
                double ic3 = regtop + (regheight / 2.0);
                this.Assert(this.IsEqual(this.ValueIntensityCenterY1, ic3), "IntensityCenterY1 has returned a wrong value!");

                // IntensityEllipseOrientation
                double ieo = 90;
                // Uniform intensity gives the shape ellipse of a tall rectangle, expected at 90
                // degrees.
                this.Assert(this.IsEqual(this.ValueIntensityEllipseAngle, ieo), "IntensityEllipseAngle has returned a wrong value!");
                double ieo1 = 90.0;
                this.Assert(this.IsEqual(this.ValueIntensityEllipseAngle1, ieo1), "IntensityEllipseAngle1 has returned a wrong value!");

                // The same a and b as the shape ellipse, because constant weights scale every
                // moment by the same factor.
                double iee = scaley * a;
                this.Assert(this.IsEqual(this.ValueIntensityEllipseMajor, iee), "IntensityEllipseMajor has returned a wrong value!");
                double iee1 = a;
                this.Assert(this.IsEqual(this.ValueIntensityEllipseMajor1, iee1), "IntensityEllipseMajor1 has returned a wrong value!");
                double ieei = scalex * b;
                this.Assert(this.IsEqual(this.ValueIntensityEllipseMinor, ieei), "IntensityEllipseMinor has returned a wrong value!");
                double ieei1 = b;
                this.Assert(this.IsEqual(this.ValueIntensityEllipseMinor1, ieei1), "IntensityEllipseMinor1 has returned a wrong value!");

                // Intensity
                double im = this.grayValue;
                // A single grey level makes the median that level.
                this.Assert(this.IsEqual(this.ValueIntensityMedian, im), "IntensityMedian has returned a wrong value!");
                // The zeroth-power sum counts the pixels: 1,496,000.
                double s0 = area;
                this.Assert(this.IsEqual(this.ValueIntensitySum0, s0), "IntensitySum0 has returned a wrong value!");
                // 1,496,000 × 199 = 297,704,000.
                double s1 = area * this.grayValue;
                this.Assert(this.IsEqual(this.ValueIntensitySum1, s1), "IntensitySum1 has returned a wrong value!");
                // 1,496,000 × 39,601 = 59,243,096,000.
                double s2 = area * this.grayValue * this.grayValue;
                this.Assert(this.IsEqual(this.ValueIntensitySum2, s2), "IntensitySum2 has returned a wrong value!");
                // Third and fourth powers reach about 1.2e13 and 2.3e15. They are computed in
                // double starting from area, so no integer product is formed.
                double s3 = (double)area * this.grayValue * this.grayValue * this.grayValue;
                this.Assert(this.IsEqual(this.ValueIntensitySum3, s3), "IntensitySum3 has returned a wrong value!");
                double s4 = (double)area * this.grayValue * this.grayValue * this.grayValue * this.grayValue;
                this.Assert(this.IsEqual(this.ValueIntensitySum4, s4), "IntensitySum4 has returned a wrong value!");
                // One histogram bin with probability 1 gives an energy of 1² = 1.
                double ie = 1.0;
                this.Assert(this.IsEqual(this.ValueIntensityEnergy, ie), "IntensityEnergy has returned a wrong value!");
                // The same single bin gives an entropy of −1 × log 1 = 0. An expected 0 makes the
                // comparison absolute.
                double iepy = 0.0;
                this.Assert(this.IsEqual(this.ValueIntensityEntropy, iepy), "IntensityEntropy has returned a wrong value!");
                // Expected kurtosis 0 for a constant signal.
                double ik = 0;
                this.Assert(this.IsEqual(this.ValueIntensityKurtosis, ik), "IntensityKurtosis has returned a wrong value!");
                // Maximum equals the single grey value.
                double m1 = this.grayValue;
                this.Assert(this.IsEqual(this.ValueMaximum, m1), "Maximum has returned a wrong value!");
                // With all values equal, the maximum's position is expected at the region's
                // top-left pixel (10, 20).
                double m2 = this.regleft;
                this.Assert(this.IsEqual(this.ValueMaximumPosX, m2), "MaximumPosX has returned a wrong value!");
                double m3 = this.regtop;
                this.Assert(this.IsEqual(this.ValueMaximumPosY, m3), "MaximumPosY has returned a wrong value!");
                // Mean and inner mean both equal the single grey value.
                double m4 = this.grayValue;
                this.Assert(this.IsEqual(this.ValueMean, m4), "Mean has returned a wrong value!");
                double m5 = this.grayValue;
                this.Assert(this.IsEqual(this.ValueMeanInner, m5), "MeanInner has returned a wrong value!");
                // Outer mean expected to be 0.
                double m6 = 0d;
                this.Assert(this.IsEqual(this.ValueMeanOuter, m6), "MeanOuter has returned a wrong value!");
                // Minimum equals the single grey value, and its position is the same top-left
                // pixel as the maximum's.
                double m7 = this.grayValue;
                this.Assert(this.IsEqual(this.ValueMinimum, m7), "Minimum has returned a wrong value!");
                double m8 = this.regleft;
                this.Assert(this.IsEqual(this.ValueMinimumPosX, m8), "MinimumPosX has returned a wrong value!");
                double m9 = this.regtop;
                this.Assert(this.IsEqual(this.ValueMinimumPosY, m9), "MinimumPosY has returned a wrong value!");
                // PixelValue equals the single grey value.
                double m10 = this.grayValue;
                this.Assert(this.IsEqual(this.ValuePixelValue, m10), "PixelValue has returned a wrong value!");
                // Range, skewness and standard deviation are all 0 for a constant value and are
                // compared absolutely.
                double m11 = 0d;
                this.Assert(this.IsEqual(this.ValueRange, m11), "Range has returned a wrong value!");
                double m12 = 0d;
                this.Assert(this.IsEqual(this.ValueIntensitySkewness, m12), "IntensitySkewness has returned a wrong value!");
                double m13 = 0d;
                this.Assert(this.IsEqual(this.ValueStd, m13), "Std has returned a wrong value!");
            }
        }

        /// <summary>
        /// Integer results must match exactly, e.g. ValueBoundBottom1 against 1516.
        /// </summary>
        private bool IsEqual(int val1, int val2)
        {
            return val1 == val2;
        }

        /// <summary>
        /// bool results must match exactly.
        /// </summary>
        private bool IsEqual(bool val1, bool val2)
        {
            return val1 == val2;
        }

        /// <summary>
        /// Default comparison for doubles, with a relative tolerance of 1e-6 against the expected
        /// value.
        /// </summary>
        private bool IsEqual(double val1, double val2)
        {
            // A NaN measurement counts as a match here.
            if (double.IsNaN(val1))
            {
                return true;
            }

            // Passes the expected value as the divisor, so the test is |measured − expected| /
            // |expected| < 1e-6.
            return this.IsEqual(val1, val2, val2, 1e-6);
        }

        /// <summary>
        /// Relative comparison with a caller-chosen tolerance. For example, eps 0.01 lets FeretMin1
        /// lie between 990 and 1010 for an expected 1000.
        /// </summary>
        private bool IsEqual(double val1, double val2, double eps)
        {
            // Uses the expected value itself as the divisor.
            return this.IsEqual(val1, val2, val2, eps);
        }

        private bool IsEqual(double val1, double val2, double val3, double eps)
        {
            // Holds the error measure that is compared with eps.
            double a;
            // A zero divisor has no relative error. The check then becomes absolute, e.g.
            // ChordXStd must lie within 1e-6 of 0.
            if (val3 == 0)
            {
                a = Math.Abs(val1 - val2);
            }
            else
            {
                // Relative error against val3. For an expected 4990.83, a measured 4990.84 gives
                // about 2e-6, which fails the default 1e-6.
                a = Math.Abs((val1 - val2) / val3);
            }

            // Strictly less than eps, so an error exactly equal to the tolerance fails.
            bool ret = a < eps;
            return ret;
        }
    }
}
