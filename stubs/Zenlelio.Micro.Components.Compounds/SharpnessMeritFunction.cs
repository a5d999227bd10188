// Stand-in for the autofocus component's merit function over a set of sharpness measures: the image's score is the sum of the measures' sharpness, each weighted by its decision weight (an inverted measure counts against).
using System;
using CyriTix.Primitives;
using Zenlelio.Micro.Devices.Compounds;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Components.Compounds
{
    public sealed class SharpnessMeritFunction : IMeritFunction
    {
        private readonly AutofocusSharpnessMeasureSet sharpnessMeasureSet;

        public SharpnessMeritFunction(AutofocusSharpnessMeasureSet sharpnessMeasureSet)
        {
            if (sharpnessMeasureSet == null)
            {
                throw new ArgumentNullException("sharpnessMeasureSet");
            }

            this.sharpnessMeasureSet = sharpnessMeasureSet;
        }

        public double CalculateScore(Image2d image)
        {
            SharpnessComputation computation = new SharpnessComputation();
            double score = 0.0;
            foreach (SharpnessMeasure measure in sharpnessMeasureSet.SharpnessMeasureList)
            {
                double sharpness = computation.CalculateSharpness(image, measure, true);
                score += (measure.IsInverted ? -sharpness : sharpness) * measure.DecisionWeight;
            }

            return score;
        }

        public override string ToString()
        {
            return sharpnessMeasureSet.Name;
        }

        public void Dispose()
        {
        }
    }
}
