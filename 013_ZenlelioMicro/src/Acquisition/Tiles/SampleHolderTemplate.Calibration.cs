/*
 * Applies a calibration of the sample holder calibration wizard to a regular template: the grid
 * keeps its columns and rows and takes the measured distances, rotation and (when enabled) shape
 * size, and is laid out from the measured upper left shape centre instead of being centred.
 */
using System;

namespace Zenlelio.Micro.Acquisition
{
    public partial class SampleHolderTemplate
    {
        public void RearrangeFromCalibration(SampleHolderCalibrationData calibrationData)
        {
            if (calibrationData == null)
            {
                throw new ArgumentNullException("calibrationData");
            }

            Rotation = calibrationData.Rotation;
            if (calibrationData.IsShapeDimensionsUpdateEnabled)
            {
                ShapeWidth = calibrationData.ShapeWidth;
                ShapeHeight = calibrationData.ShapeHeight;
            }

            ShapeDistanceX = calibrationData.ShapeDistanceX;
            ShapeDistanceY = calibrationData.ShapeDistanceY;

            // The grid's first column starts half a shape left of the upper left centre (LayOutRegularShapes).
            AreShapesCenteredX = false;
            AreShapesCenteredY = false;
            ShapesOffsetX = calibrationData.ShapesCenterBoundingRectangle.X - AnchorPoint.X - (ShapeWidth * 0.5);
            ShapesOffsetY = calibrationData.ShapesCenterBoundingRectangle.Y - AnchorPoint.Y - (ShapeHeight * 0.5);
        }
    }
}
