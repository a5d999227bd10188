/*
 * Writes a circle graphic's texts from a list of measurement results. A display-enabled radius is
 * written to the annotation line as "R" plus value and unit; only when there is none is a
 * display-enabled diameter used instead, and the matching radius or diameter visibility flag is
 * set. Every result whose name contains the chosen kind's names is removed, and the rest is
 * formatted by FeatureMeasurer.GetMeasurementsText into the graphic's main measurement text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.InteractiveMeasurement
{
    internal class CircleMeasurementsTextUpdate : IMeasurementTextUpdate
    {
        /// <summary>
        /// All four names are matched as substrings with Contains, so "Radius" also matches any
        /// name that contains "Radius1".
        /// </summary>
        private string radiusName = "Radius";
        private string radiusName1 = "Radius1";
        private string diameterName = "Diameter";
        private string diameterName1 = "Diameter1";
        /// <summary>
        /// Set measurements text of the graphic element.
        /// </summary>
        /// <param name="element"> The target graphic element.</param>
        /// <param name="measurements"> The measurements.</param>
        /// <param name="isChangeNotified"> Whether notify the changes.</param>
        public void SetMeasurementsText(GraphicElement element, IList<MeasureResult> measurements, bool isChangeNotified)
        {
            // Elements that are not CircleGraphics are ignored.
            var changed = element as CircleGraphics;
            if (changed == null)
            {
                return;
            }

            // With no results, both the main text and the annotation line text are cleared,
            // whatever the notification flag says.
            if (measurements == null || measurements.Count < 1)
            {
                changed.MeasurementText = string.Empty;
                changed.AnnotationLine.MeasurementText = string.Empty;
                return;
            }

            IList<MeasureResult> restMeasureResults = new List<MeasureResult>();

            // First logic for geometry relationship
            var radius = this.GetRadiusMeasurement(measurements);

            // These names decide which results are left out of the main text; the list stays empty
            // when neither a radius nor a diameter is found.
            IList<string> resultNames = new List<string>();
            int decimals = ProcessingGlobals.Instance.TableDecimalPlaces;
            // The number format comes from the global table decimal-place setting, so the
            // annotation text follows that setting.
            string format = StringFormatHelper.DoubleStringFormat(decimals);

             // A radius takes priority; the diameter is considered only when no displayable radius
             // exists.
             if (radius != null)
            {
                resultNames.Add(this.radiusName);
                resultNames.Add(this.radiusName1);

                changed.AnnotationLine.MeasurementText = "R" + ((double)radius.Value).ToString(format, CultureInfo.CurrentCulture) + " " + radius.Unit;
                changed.IsRadiusVisible = true;
                changed.IsDiameterVisible = false;
             }
             else
             {
                 // When no displayable diameter is found either, the annotation line text and both
                 // visibility flags keep their previous values.
                 MeasureResult diameter = this.GetParameterMeasurement(measurements);
                 if (diameter != null)
                 {
                     resultNames.Add(this.diameterName);
                     resultNames.Add(this.diameterName1);
                     changed.AnnotationLine.MeasurementText = ((double)diameter.Value).ToString(format, CultureInfo.CurrentCulture) + " " + diameter.Unit;
                     changed.IsDiameterVisible = true;
                     changed.IsRadiusVisible = false;
                 }
             }

            bool isExist;
            foreach (var measurement in measurements)
            {
                isExist = false;
                // Exclusion is by substring and ignores IsDisplayEnabled, so any result whose name
                // contains a chosen name is dropped, even one that is hidden.
                foreach (var name in resultNames)
                {
                    if (measurement.Name.Contains(name))
                    {
                        isExist = true;
                        break;
                    }
                }

                if(!isExist) restMeasureResults.Add(measurement);
            }

            string measureResultText = FeatureMeasurer.GetMeasurementsText(restMeasureResults);

            // Only the main text follows this flag; the annotation line text above is always set
            // through its property.
            if (isChangeNotified)
            {
                changed.MeasurementText = measureResultText;
            }
            else
            {
                changed.SetMeasurementTextWithoutNotification(measureResultText);
            }
        }

        /// <summary>
        /// Get the displayed radius measurement.
        /// </summary>
        /// <param name="measurements">measurements list</param>
        /// <returns>The radius measure result, or null</returns>
        private MeasureResult GetRadiusMeasurement(IList<MeasureResult> measurements)
        {
            MeasureResult result = null;
            if (measurements != null)
            {
                // Every display-enabled match overwrites the previous one, so the last matching
                // result in the list is returned.
                foreach (MeasureResult measureResult in measurements)
                {
                    if (measureResult.IsDisplayEnabled && measureResult.Name.Contains(this.radiusName))
                    {
                        result = measureResult;
                    }

                    if (measureResult.IsDisplayEnabled && measureResult.Name.Contains(this.radiusName1))
                    {
                        result = measureResult;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Works like GetRadiusMeasurement but looks for the diameter names, again returning the
        /// last display-enabled match or null.
        /// </summary>
        private MeasureResult GetParameterMeasurement(IList<MeasureResult> measurements)
        {
            MeasureResult result = null;
            if (measurements != null)
            {
                foreach (MeasureResult measureResult in measurements)
                {
                    if (measureResult.IsDisplayEnabled && measureResult.Name.Contains(this.diameterName))
                    {
                        result = measureResult;
                    }

                    if (measureResult.IsDisplayEnabled && measureResult.Name.Contains(this.diameterName1))
                    {
                        result = measureResult;
                    }
                }
            }

            return result;
        }

    }
}
