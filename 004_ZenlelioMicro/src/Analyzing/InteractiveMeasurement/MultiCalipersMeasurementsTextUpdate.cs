/*
 * The IMeasurementTextUpdate of multi-caliper and multi-distance graphics: their label is the list of
 * results as FeatureMeasurer.GetMeasurementsText formats it.
 */
using System.Collections.Generic;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Analyzing.InteractiveMeasurement
{
    internal class MultiCalipersMeasurementsTextUpdate : IMeasurementTextUpdate
    {
        public MultiCalipersMeasurementsTextUpdate()
        {
        }

        public void SetMeasurementsText(GraphicElement element, IList<MeasureResult> measurements, bool isChangeNotified)
        {
            if (element == null)
            {
                return;
            }

            string measurementText = FeatureMeasurer.GetMeasurementsText(measurements);
            if (isChangeNotified)
            {
                element.MeasurementText = measurementText;
            }
            else
            {
                element.SetMeasurementTextWithoutNotification(measurementText);
            }
        }
    }
}
