/*
 * Wraps a private copy of a Measure2d and a MeasurerHierarchy that measures region instances with
 * it, writing features and shapes through region-instance writers built on the copy's Scaling.
 * SetImages registers the intensity images and the image size, and Initialize sets the chord
 * offset and the instances to measure. Measure runs the hierarchy over the collection given to
 * Initialize, and Reset clears the hierarchy. Because the constructor clones the Measure2d,
 * several MeasurerTile objects made from one Measure2d keep separate settings.
 */
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.Processing
{
    /// <summary>
    /// Class MeasurerTile
    /// </summary>
    internal class MeasurerTile
    {
        /// <summary>Data</summary>
        private Measure2d measure;

        private Region2dInstanceCollection regionInstanceCollection;

        private MeasurerHierarchy mhr;

        /// <summary>
        /// Gets RegionInstanceCollection
        /// </summary>
        public Region2dInstanceCollection RegionInstanceCollection
        {
            get
            {
                return this.regionInstanceCollection;
            }
        }

        /// <summary>
        /// Constructor 
        /// </summary>
        public MeasurerTile(Measure2d meas)
        {
            // Offsets and images set later change only this clone, not the Measure2d passed in.
            this.measure = meas.Clone() as Measure2d;

            // New measurer
            FeaturesWriterRegionInstance featWriter = new FeaturesWriterRegionInstance(this.measure.Scaling);
            ShapesWriterRegionInstance shapWriter = new ShapesWriterRegionInstance(this.measure.Scaling);

            this.mhr = new MeasurerHierarchy(this.measure, featWriter, shapWriter);
        }

        /// <summary>Initialize </summary>
        public void Initialize(Region2dInstanceCollection ric, int ofsX, int ofsY)
        {
            // The chord offset lives on the cloned measure, so each worker can use its own offset.
            this.measure.SetChordOffset(ofsX, ofsY);

            this.regionInstanceCollection = ric;
        }

        /// <summary>
        /// Reset 
        /// </summary> 
        public void Reset()
        {
            this.mhr.Reset();
        }

        /// <summary>
        /// SetImages
        /// </summary>
        internal void SetImages(AnalysisImage2dCollection imcoll)
        {
            foreach (Image2d im in imcoll)
            {
                // Each image is registered under its Name.
                this.measure.IntensityCollection.AddIntensityModule(im.Name, im);

                // 2011-03-08 angepasst zum formal bugfixing (fehlende Werte bei Position,
                // Das Frame wird dadurch nicht geändert
                this.measure.Geometric.ImageWidth = im.Width;
                // Set for every image, so after the loop the width and height of the last image in
                // imcoll remain.
                this.measure.Geometric.ImageHeight = im.Height;
            }
        }

        /// <summary>Method Measure</summary>
        public void Measure()
        {
            this.mhr.MeasureHierarchy(this.RegionInstanceCollection);
        }
    }
}
