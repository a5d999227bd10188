/*
 * Makes region measurements available to scripts by passing each call unchanged to Measure. A
 * region hierarchy, given as an instance collection, or a flat set of regions can be measured into
 * table documents or feature vectors. Those targets are supplied by the caller and filled there,
 * while the single-region methods return their value directly.
 */
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Measurement;

namespace Zenlelio.Micro.Analyzing.Apl
{
    public class Functions2dRegionsToData : Functions2dBase
    {
        public Functions2dRegionsToData(Analyzer2dData analyzer)
            : base(analyzer)
        {

        }

        /// <summary>
        /// Measures the hierarchy in ric and writes the results into the given table collection
        /// rather than returning them.
        /// </summary>
        public void MeasureHierarchy(Region2dInstanceCollection ric, TableDocumentCollection tableDocumentCollection)
        {
            Measure.MeasureHierarchy(ric, tableDocumentCollection);
        }


        public void MeasureHierarchy(Region2dInstanceCollection ric, FeatureVectorsCollection featureVectorsCollection)
        {
            Measure.MeasureHierarchy(ric, featureVectorsCollection);
        }

        //measures the properties of all regions in the region hierarchy
        public void MeasureRegions(Regions2d regions, TableDocumentCollection tableDocumentCollection)
        {
            Measure.MeasureRegions(regions, tableDocumentCollection);
        }

        //measures the properties of all regions in the region hierarchy and write them in the given 
        //table, using a list of feature descriptions
        public void MeasureRegions(Regions2d regions, TableDocument dataTable, SelectedFeatures features)
        {
            // The features argument chooses which properties become entries in dataTable.
            Measure.MeasureRegions(regions, dataTable, features);
        }

        public void MeasureRegions(Regions2d regions, FeatureVectors featureVectors, SelectedFeatures features)
        {
            Measure.MeasureRegions(regions, featureVectors, features);
        }

        /// <summary>
        /// The result is typed object, so callers must cast it to the type the feature yields.
        /// </summary>
        internal object MeasureValue(Region2d region, string featureString)
        {
            return Measure.MeasureValue(region, featureString);
        }

        /// <summary>
        /// Returns a double array rather than a single object, for features that are read as
        /// several numbers.
        /// </summary>
        internal double[] MeasureValues(Region2d region, string featureString)
        {
            return Measure.MeasureValues(region, featureString);
        }

        internal object MeasureValueDouble(Region2d region, string featureString)
        {
            return Measure.MeasureValueDouble(region, featureString);
        }

        internal object MeasureValueInteger(Region2d region, string featureString)
        {
            return Measure.MeasureValueInteger(region, featureString);
        }
    }
}
