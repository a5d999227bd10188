/*
 * Exposes region classification, iteration and filtering to scripts by handing each call to
 * Regions2dOperations or Measure2dOperations and then returning whatever TouchRegions gives for
 * the affected region set. Overloads that take conditions or expressions as strings also pass the
 * inherited Measure object, while overloads that take delegates do not need it. Classify and
 * Iterate work on the set they are given and return it. The Filter overloads return their output
 * set, except the two-argument form, which works on and returns the input set.
 */
using System;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Apl
{
    /// <summary>
    /// Class Functions2dRegionsToRegions implements analysis functions, that are compiled into 
    /// the analysis API of Python scripts. 
    /// </summary>
    public class Functions2dRegionsToRegions : Functions2dBase
    {

        #region constructor

        public Functions2dRegionsToRegions(Analyzer2dData analyzer) : base(analyzer)
        {

        }


        #endregion

        #region regions output threshold API

        /// <summary>
        /// Without a class code, every region is classified with code 0 through
        /// Regions2dOperations, the same call the next overload makes with an explicit code.
        /// </summary>
        public Regions2d Classify(Regions2d regions)
        {
            Regions2dOperations.Classify(regions, 0);
            return TouchRegions(regions);
        }

        public Regions2d Classify(Regions2d regions, int classcode)
        {
            Regions2dOperations.Classify(regions, classcode);
            return TouchRegions(regions);
        }

        /// <summary>
        /// The delegate is called per region from script code, so no Measure object is passed here,
        /// unlike the string overload below.
        /// </summary>
        public Regions2d Classify(Regions2d regions, int classcode, Func<Region2d, bool> condition)
        {
            Measure2dOperations.Classify(regions, classcode, condition);
            return TouchRegions(regions);
        }

        public Regions2d Classify(Regions2d regions, int classcode, string condition)
        {
            Measure2dOperations.Classify(Measure, regions, classcode, condition);
            return TouchRegions(regions);
        }

        public Regions2d Classify(Regions2d regions, string expression)
        {
            Measure2dOperations.Classify(Measure, regions, expression);
            return TouchRegions(regions);
        }

        public Regions2d Classify(Regions2d regions, string expression, string condition)
        {
            Measure2dOperations.Classify(Measure, regions, expression, condition);
            return TouchRegions(regions);
        }

        public Regions2d Iterate(Regions2d regions, Action<Region2d> action)
        {
            Measure2dOperations.Iterate(regions, action);
            return TouchRegions(regions);
        }

        public Regions2d Iterate(Regions2d regions, string expression)
        {
            Measure2dOperations.Iterate(Measure, regions, expression);
            return TouchRegions(regions);
        }

        public Regions2d Iterate(Regions2d regions, string expression, string condition)
        {
            Measure2dOperations.Iterate(Measure, regions, expression, condition);
            return TouchRegions(regions);
        }

        #endregion

        #region filter


        /// <summary>
        /// regsOut, not regsIn, goes through TouchRegions and is returned, so chained script calls
        /// continue with the output set.
        /// </summary>
        public Regions2d Filter(Regions2d regsIn, Regions2d regsOut, Func<Region2d, bool> condition)
        {
            Measure2dOperations.Filter(regsIn, regsOut, condition);
            return TouchRegions(regsOut);
        }

        public Regions2d Filter(Regions2d regsIn, Regions2d regsOut, string condition)
        {
            Measure2dOperations.Filter(Measure, regsIn, regsOut, condition);
            return TouchRegions(regsOut);
        }

        /// <summary>
        /// With no separate output set, the string condition is applied to regsIn itself, and that
        /// same set is returned.
        /// </summary>
        public Regions2d Filter(Regions2d regsIn, string condition)
        {
            Measure2dOperations.Filter(Measure, regsIn, condition);
            return TouchRegions(regsIn);
        }

        /// <summary>
        /// Internal, so scripts cannot reach it; it calls FilterAppend rather than Filter and, like
        /// the three-argument overloads, returns regsOut.
        /// </summary>
        internal Regions2d FilterAppend(Regions2d regsIn, Regions2d regsOut, string condition)
        {
            Measure2dOperations.FilterAppend(Measure, regsIn, regsOut, condition);
            return TouchRegions(regsOut);
        }

        #endregion
    }
}
