/*
 * Measures a points-relative graphic, which holds a set of points and a local coordinate system,
 * and hands the results back to that graphic. Every IMeasure entry point leads to the private
 * three-argument Measure, which switches on each selected feature's name. "Angle" gives the
 * direction of the coordinate system's first base line, "Number" gives the point count, and the
 * coordinate features are measured on the points relative to the local coordinate system. Any
 * other name is measured on the graphic as a whole. Results reach the graphic either as
 * measurements through FeatureMeasurer.SetMeasurements or as formatted text set without
 * notification.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;

namespace Zenlelio.Micro.Analyzing.InteractiveMeasurement
{
    internal class PointsRelativeMeasurer : IMeasure
    {
        #region Constructor
        public PointsRelativeMeasurer(PointsRelativeGraphics pointsRelativeGraphics)
        {
            this.pointsRelativeGraphics = pointsRelativeGraphics;
        } 
        #endregion

        #region IMeasure Members

        /// <summary>
        /// This overload and the display-setting overload share one path, which publishes results
        /// through FeatureMeasurer.SetMeasurements.
        /// </summary>
        void IMeasure.Measure(ImageAccessor imageAccessor)
        {
            Measure(imageAccessor);
        }

        /// <summary>
        /// The display setting is ignored here.
        /// </summary>
        void IMeasure.Measure(ImageAccessor imageAccessor, DisplaySetting displaySetting)
        {
            Measure(imageAccessor);
        }

        /// <summary>
        /// Fills the caller's list from the caller's feature selection and skips the
        /// image-intersection check made by the private two-argument overload.
        /// </summary>
        void IMeasure.Measure(ImageAccessor imageAccessor, MeasurementFeatureInfoCollection selectedFeatureInfos, IList<MeasureResult> measurements)
        {
            Measure(imageAccessor, selectedFeatureInfos, measurements);
        }

        /// <summary>
        /// An empty result list sets the text to an empty string, so an earlier text never stays on
        /// a graphic that no longer measures anything.
        /// </summary>
        void IMeasure.MeasureWithoutNotification(ImageAccessor imageAccessor, DisplaySetting displaySetting)
        {
            if (pointsRelativeGraphics == null)
            {
                return;
            }

            List<MeasureResult> measurements = new List<MeasureResult>();
            Measure(imageAccessor, measurements);

            if (measurements.Count > 0)
            {
                string measurementText=FeatureMeasurer.GetMeasurementsText(measurements);
                pointsRelativeGraphics.SetMeasurementTextWithoutNotification(measurementText);
            }
            else
            {
                pointsRelativeGraphics.SetMeasurementTextWithoutNotification(string.Empty);
            }
        }
        
        #endregion

        #region Private Methods

        /// <summary>
        /// An empty result list is passed on as null rather than as an empty list.
        /// </summary>
        private void Measure(ImageAccessor imageAccessor)
        {
            List<MeasureResult> measurements = new List<MeasureResult>();
            Measure(imageAccessor, measurements);

            if (measurements.Count > 0)
            {
                FeatureMeasurer.SetMeasurements(pointsRelativeGraphics, measurements);
            }
            else
            {
                FeatureMeasurer.SetMeasurements(pointsRelativeGraphics, null);
            }
        }

        /// <summary>
        /// Leaves the list empty when the accessor is null or the graphic does not intersect the
        /// image. The selected features are looked up per graphic from the FeatureSelectionManager
        /// singleton.
        /// </summary>
        private void Measure(ImageAccessor imageAccessor, IList<MeasureResult> measurements)
        {
            if (imageAccessor != null && InteractiveMeasurementHelper.IntersectImage(imageAccessor, pointsRelativeGraphics))
            {
                MeasurementFeatureInfoCollection selectedFeatures = FeatureSelectionManager.Instance.GetSelectedFeatures(pointsRelativeGraphics);
                Measure(imageAccessor, selectedFeatures, measurements);
            }
        }

        /// <summary>
        /// Adds results in the order of the selected features. It does nothing when the selection
        /// is null or empty or when the result list is null.
        /// </summary>
        private void Measure(ImageAccessor imageAccessor, MeasurementFeatureInfoCollection selectedFeatures, IList<MeasureResult> measurements)
        {
            if (pointsRelativeGraphics == null)
            {
                return;
            }

            if (selectedFeatures != null && selectedFeatures.Count > 0 && measurements != null)
            {
                double angle;
                foreach (MeasurementFeatureInfo feature in selectedFeatures)
                {
                    switch (feature.Name)
                    {
                        case "Angle":
                            // The angle is reset for each feature, so a missing base line yields 0
                            // rather than a value left from an earlier iteration.
                            angle = 0;
                            CoordinateSystemGraphics measureCoordinateSystem = pointsRelativeGraphics.LocalCoordinateSystem;
                            // Without a first base line, the Angle result is 0.
                            if (measureCoordinateSystem.BaseLine1 != null)
                            {
                                // The reference direction is the positive x axis.
                                Vector vector1 = new Vector(1, 0);
                                Point p1 = new Point(measureCoordinateSystem.BaseLine1.X1, measureCoordinateSystem.BaseLine1.Y1);
                                Point p2 = new Point(measureCoordinateSystem.BaseLine1.X2, measureCoordinateSystem.BaseLine1.Y2);

                                // The base line's endpoints are rotated by the graphic's rotation,
                                // so the angle follows the shape as drawn. A rotation of 0 skips
                                // the transform.
                                if (pointsRelativeGraphics.Rotation != 0)
                                {
                                    RotateTransform transform = pointsRelativeGraphics.GetRotateTransform();

                                    p1 = transform.Transform(p1);
                                    p2 = transform.Transform(p2);
                                }

                                Vector vector2 = new Vector(p2.X - p1.X, p2.Y - p1.Y);
                                // AngleBetween returns signed degrees in the range -180 to 180.
                                // For example, p1 (0,0) and p2 (0,10) give the vector (0,10) and
                                // an angle of 90.
                                angle = Vector.AngleBetween(vector1, vector2);
                            }

                            MeasureResult measureResult;
                            measureResult = new MeasureResult()
                            {
                                Name = feature.Name,
                                LocalizedName = feature.NameLocalized,
                                DefaultValue = angle,
                                MeasureUnitType = feature.MeasureUnitType,
                                MeasureUnit = MeasureUnit.pixel,
                                IsDisplayEnabled = feature.IsDisplayEnabled,
                            };
                            // The value is formatted with the container's scaling for the channel
                            // dimension; a null Container would throw here.
                            measureResult.SetFormattedValue(imageAccessor.Container.Metadata.Scaling[ImageDimension.C]);
                            measurements.Add(measureResult);
                            break;
                        case "Number":
                            // Counts the points in the graphic's Points collection.
                            MeasureResult measureResult1 = new MeasureResult()
                            {
                                Name = feature.Name,
                                LocalizedName = feature.NameLocalized,
                                DefaultValue = pointsRelativeGraphics.Points.Points.Count,
                                MeasureUnitType = feature.MeasureUnitType,
                                MeasureUnit = MeasureUnit.pixel,
                                IsDisplayEnabled = feature.IsDisplayEnabled,
                            };
                            measureResult1.SetFormattedValue(imageAccessor.Container.Metadata.Scaling[ImageDimension.C]);
                            measurements.Add(measureResult1);
                            break;
                        case "CoordinatesX":
                        case "CoordinatesY":
                            // Gives the points element a clone of the graphic's element info
                            // before it is measured, so both carry the same metadata without
                            // sharing one instance.
                            pointsRelativeGraphics.Points.Metadata.ElementInfo = pointsRelativeGraphics.Metadata.ElementInfo.Clone();
                            FeatureMeasurer.MeasureSingleChannelImageAccessor(imageAccessor, pointsRelativeGraphics.Points, feature, false, pointsRelativeGraphics.LocalCoordinateSystem, measurements);
                            break;
                        default:
                            // Unrecognized feature names are measured on the graphic itself.
                            FeatureMeasurer.MeasureSingleChannelImageAccessor(imageAccessor, pointsRelativeGraphics, feature, measurements);
                            break;
                    }
                }
            }
        } 

        #endregion

        #region Private Fields
        /// <summary>
        /// Set once in the constructor and possibly null, which the notification-free path and the
        /// three-argument Measure check for.
        /// </summary>
        private PointsRelativeGraphics pointsRelativeGraphics;
        #endregion
    }
}
