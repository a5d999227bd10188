// Stand-in for the device host's autofocus configuration: the sharpness measure sets to choose from, the step size presets and the size of the automatic search range.
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Devices.Compounds
{
    public class AutofocusConfigurator
    {
        private readonly List<AutofocusSharpnessMeasureSet> sharpnessMeasureSets = new List<AutofocusSharpnessMeasureSet>();

        /// <summary>
        /// Starts with the two sets the screens offer: "Best" (gradient and variance scores
        /// together) and "Basic" (variance alone).
        /// </summary>
        public AutofocusConfigurator()
        {
            sharpnessMeasureSets.Add(new AutofocusSharpnessMeasureSet("Best",
                new SharpnessMeasure { ScoreType = ScoreType.HaarGradient },
                new SharpnessMeasure { ScoreType = ScoreType.Variance }));
            sharpnessMeasureSets.Add(new AutofocusSharpnessMeasureSet("Basic",
                new SharpnessMeasure { ScoreType = ScoreType.Variance }));
        }

        /// <summary>
        /// The automatic relative search range spans this many depths of focus.
        /// </summary>
        public double RelativeSearchRangeSize
        {
            get { return 20d; }
        }

        public IList<AutofocusSharpnessMeasureSet> SharpnessMeasureSets
        {
            get { return sharpnessMeasureSets; }
        }

        /// <summary>
        /// The set of that name, or null when there is none.
        /// </summary>
        public AutofocusSharpnessMeasureSet GetSharpnessMeasureSetOrNull(string name)
        {
            return sharpnessMeasureSets.Find(set => string.Equals(set.Name, name, StringComparison.Ordinal));
        }

        /// <summary>
        /// The set of that name, else the first set (null when there is none).
        /// </summary>
        public AutofocusSharpnessMeasureSet GetSharpnessMeasureSetOrFirst(string name)
        {
            AutofocusSharpnessMeasureSet result = GetSharpnessMeasureSetOrNull(name);
            if (result == null && sharpnessMeasureSets.Count > 0)
            {
                result = sharpnessMeasureSets[0];
            }
            return result;
        }

        /// <summary>
        /// Forgets every set.
        /// </summary>
        public void Reset()
        {
            sharpnessMeasureSets.Clear();
        }

        /// <summary>
        /// Adds a set; one of the same name is replaced.
        /// </summary>
        public void Add(AutofocusSharpnessMeasureSet set)
        {
            if (set == null) throw new ArgumentNullException("set");
            sharpnessMeasureSets.RemoveAll(s => string.Equals(s.Name, set.Name, StringComparison.Ordinal));
            sharpnessMeasureSets.Add(set);
        }

        /// <summary>
        /// The step of the search for a preset: Fine half the depth of focus, NearestCoarse one,
        /// Draft two.
        /// </summary>
        public double GetStepSize(PredefinedStepsizes stepsize, double depthOfFocus)
        {
            switch (stepsize)
            {
                case PredefinedStepsizes.Fine:
                    return 0.5 * depthOfFocus;
                case PredefinedStepsizes.Draft:
                    return 2d * depthOfFocus;
                default:
                    return depthOfFocus;
            }
        }
    }
}
