/*
 * Runs a generated expression program over a tree of region instances and sends each measured
 * value to per-class writers. At construction, MeasurerHierarchy builds the program from the
 * analysis settings. It then asks the two IFeaturesWriter factories for one feature writer and one
 * shape writer per region class and stores them in 256-slot arrays on the processor, indexed by
 * class ID. MeasureHierarchy gives each instance a fresh copy of its class statistics, then visits
 * the tree children first and calls Calculate for each instance. Reset closes and releases the
 * writers and detaches the settings, and the factory classes decide where a class's rows end up.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Expression;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    internal class MeasurerHierarchy
    {
        /// <summary>
        /// If this is null, Initialize returns at once, so no processor and no writers are created.
        /// </summary>
        private Measure2d measure;
        /// <summary>
        /// Region classes captured at construction; Reset walks the same list, so it closes exactly
        /// the writers that Initialize opened.
        /// </summary>
        private IList<RegionClass> rclist;

        /// <summary>
        /// Processor built from the generated script; when it derives from ExpressionProcessorBase
        /// it is also held in procExpressionBase, which is what exposes the writer arrays.
        /// </summary>
        private IExpressionProcessor procExpressionI;

        private ExpressionProcessorBase procExpressionBase;

        /// <summary>
        /// featuresWriter and shapesWriter are used only during construction to create the
        /// per-class writers; they are not kept.
        /// </summary>
        public MeasurerHierarchy(Measure2d measure, IFeaturesWriter featuresWriter, IFeaturesWriter shapesWriter)
        {
            Initialize(measure, featuresWriter, shapesWriter);
        }

        private Measure2d Measure
        {
            get { return measure; }
        }

        /// <summary>
        /// Closes each class's feature writer and, where present, its shape writer, then clears the
        /// slots, drops both arrays and detaches the settings from the three measurers. The arrays
        /// are null afterwards, so MeasureHierarchy can't run again on this object.
        /// </summary>
        public void Reset()
        {
            foreach (RegionClass rc in rclist)
            {
                // Close comes before the slot is cleared because some writers finish their work
                // there; FeatureWriterTableDocument, for example, re-enables table event handling
                // and refreshes its rows.
                IFeatureWriter writer = procExpressionBase.FeatureWriters[rc.ID];
                writer.Close();
                procExpressionBase.FeatureWriters[rc.ID] = null;

                IFeatureWriter shapeWriter = procExpressionBase.ShapeWriters[rc.ID];
                if (shapeWriter != null)
                    shapeWriter.Close();
                procExpressionBase.ShapeWriters[rc.ID] = null;

            }
            procExpressionBase.FeatureWriters = null;
            procExpressionBase.ShapeWriters = null;

            this.Measure.Geometric.ImageAnalysisSetting = null;
            this.Measure.Image.ImageAnalysisSetting = null;
            this.Measure.Draw.ImageAnalysisSetting = null;
        }

        /// <summary>
        /// A null collection does nothing; otherwise the collection builds a root instance for the
        /// settings' root class, and the whole tree under it is measured.
        /// </summary>
        public void MeasureHierarchy(Region2dInstanceCollection ric)
        {
            if (ric == null)
                return;

            ImageAnalysisSetting ias = this.Measure.ImageAnalysisSetting;
            Region2dInstance riRoot = ric.MakeRootInstance(ias.Root);

            MeasureHierarchy(riRoot);
        }

        /// <summary>
        /// Installs a discarding writer for the root and gives instances fresh statistics, then
        /// starts the children-first walk with a null parent, since the root has none.
        /// </summary>
        private void MeasureHierarchy(Region2dInstance riRoot)
        {
            if (riRoot == null)
                return;

            // The root's slot gets a FeatureWriterDummy, so values the program produces for the
            // root are dropped instead of reaching a table.
            this.procExpressionBase.FeatureWriters[riRoot.RegionClass.ID] = new FeatureWriterDummy();

            // DCSCP: neue Instanzen ohne vorhandene Measure-Ergebnisse anlegen.
            // (z. B. aus Results.z3proj.
            lock (lock1)
            {
                ImageAnalysisSetting ias = this.Measure.ImageAnalysisSetting;
                // lock1 is static, so this step and script generation in Initialize are serialized
                // across all MeasurerHierarchy objects. With a hierarchy, every Collection-type
                // instance anywhere below the root is gathered; without one, only the root's
                // direct parts are. Each gets its own clone instead of sharing the class's
                // collection object.
                if (ias.HasHierarchy)
                {
                    Collection<Region2dInstance> rc = new Collection<Region2dInstance>();
                    riRoot.GetList(rc, RegionClassType.Collection);
                    foreach (Region2dInstance ri in rc)
                    {
                        ri.MeasureStatisticCollection = ri.RegionClass.MeasureStatisticCollection.Clone() as MeasureStatisticCollection;
                    }
                }
                else
                {
                    foreach (Region2dInstance ri in riRoot.Parts)
                    {
                        ri.MeasureStatisticCollection = ri.RegionClass.MeasureStatisticCollection.Clone() as MeasureStatisticCollection;
                    }
                }
            }
            // end of lock1 ---------------------------------------------------- 

            MeasureHierarchy1(null, riRoot);
        }

        /// <summary>
        /// Expression generation and program generation run together under the static lock1, so two
        /// measurers built at the same time don't interleave them.
        /// </summary>
        private void Initialize(Measure2d measure, IFeaturesWriter featuresWriter, IFeaturesWriter shapesWriter)
        {
            this.measure = measure;
            if (this.measure == null)
                return;


            ImageAnalysisSetting ias = this.Measure.ImageAnalysisSetting;
            rclist = ias.GetRegionClassList(true, false);

            string script = String.Empty;
            lock (lock1)
            {
                ias.GenerateExpressionFromFeatures();
                script = Expression.Expression.GenerateProgram(this.Measure, ias);
            }

            procExpressionI = Expression.Expression.GetInstance(script);
            procExpressionBase = procExpressionI as ExpressionProcessorBase;
            // If the processor isn't an ExpressionProcessorBase, setup ends here: no writer arrays
            // are created and procExpressionI.Initialize is never called.
            if (procExpressionBase == null)
                return;

            procExpressionI.Initialize(this.Measure);

            // Slots are indexed directly by RegionClass.ID, so every class ID must lie in 0..255;
            // a larger ID throws IndexOutOfRangeException in the loop below. Slots of IDs with no
            // class stay null.
            IFeatureWriter[] featureWriters = new IFeatureWriter[256];
            procExpressionBase.FeatureWriters = featureWriters;

            IFeatureWriter[] shapeWriters = new IFeatureWriter[256];
            procExpressionBase.ShapeWriters = shapeWriters;

            foreach (RegionClass rc in rclist)
            {
                // If a class ID appeared twice in rclist, the second writer would replace the
                // first in the slot.
                IFeatureWriter writer = featuresWriter.AddTableWriter(rc);
                featureWriters[rc.ID] = writer;

                // Shape 

                IFeatureWriter shapeWriter = shapesWriter.AddTableWriter(rc);
                shapeWriters[rc.ID] = shapeWriter;

            };
        }

        /// <summary>
        /// Post-order walk: all parts of ri are measured before ri itself, so a parent's
        /// calculation runs after its children have been done. Example: root R with parts A and B,
        /// where A has part A1, is calculated in the order A1, A, B, R.
        /// </summary>
        private void MeasureHierarchy1(Region2dInstance riParent, Region2dInstance ri)
        {

            int n = ri.Parts.Count;
            for (int i = 0; i < n; i++)
            {
                MeasureHierarchy1(ri, ri.Parts[i]);
            }

            int rcid = ri.RegionClass.ID;
            // The Geometric and Image measurers are shared by all instances, so they must be told
            // the current parent, instance and class before each Calculate.
            this.Measure.Geometric.SetParentID((ri.ParentID));
            this.Measure.Geometric.SetID(ri.ID);
            this.Measure.Geometric.SetRegionClassID(rcid);

            this.Measure.Image.SetRegionClassID(rcid);

            // rcid selects the writers for this class; riParent is null only for the root.
            this.procExpressionI.Calculate(rcid, ri, riParent);

        }

        /// <summary>
        /// Static, so it is shared by every MeasurerHierarchy in the process.
        /// </summary>
        private static readonly object lock1 = new Object();
    }


    /// <summary>
    /// Factory for runs that keep no features: every class gets a writer that discards its values.
    /// </summary>
    internal class FeaturesWriterDummy : IFeaturesWriter
    {
        public IFeatureWriter AddTableWriter(RegionClass rc)
        {
            return new FeatureWriterDummy();
        }

    }


    // Write measued features to FeatureVectorsCollection (Feature Bind) - (runtime)
    internal class FeaturesWriterFeatureVectorsCollection : IFeaturesWriter
    {
        private FeatureVectorsCollection featureVectorsCollection;
        private Zenlelio.Micro.Document.Scaling scaling;
        private IntensityUnits intensityUnits;

        /// <summary>
        /// Empties the caller's collection up front, so constructing this factory discards the
        /// vectors of any earlier run.
        /// </summary>
        public FeaturesWriterFeatureVectorsCollection(FeatureVectorsCollection featureVectorsCollection, Zenlelio.Micro.Document.Scaling scaling, IntensityUnits intensityUnits)
        {
            featureVectorsCollection.Clear();
            this.featureVectorsCollection = featureVectorsCollection;
            this.scaling = scaling;
            this.intensityUnits = intensityUnits;
        }

        /// <summary>
        /// Adds one FeatureVectors per class, with its ID set to the class ID and a header built
        /// from the class features, scaling and units, and returns a writer that appends rows to
        /// it.
        /// </summary>
        public IFeatureWriter AddTableWriter(RegionClass rc)
        {
            FeatureVectors features = new FeatureVectors();
            features.ID = rc.ID;
            features.InitializeHeader(rc.Features, scaling, intensityUnits);
            featureVectorsCollection.Add(features);

            return new FeatureWriterFeatureVectors(features);
        }

    }


    // Write measured features to .z3*-file. (at runtime)
    internal class FeaturesWriterFile : IFeaturesWriter
    {
        private Zenlelio.Micro.Document.Scaling scaling;

        public FeaturesWriterFile(List<string> fileNames, Zenlelio.Micro.Document.Scaling scaling)
        {
            this.scaling = scaling;
        }

        public IFeatureWriter AddTableWriter(RegionClass rc)
        {
            return new FeatureWriterFile(null, 0);
        }

    }


    // Write features to RegionInstances.
    internal class FeaturesWriterRegionInstance : IFeaturesWriter
    {
        private Zenlelio.Micro.Document.Scaling scaling;
        public FeaturesWriterRegionInstance(Zenlelio.Micro.Document.Scaling scaling)
        {
            this.scaling = scaling;
        }

        public IFeatureWriter AddTableWriter(RegionClass rc)
        {
            // The writer's column count is the class's feature count; writes beyond it are
            // dropped.
            IFeatureWriter fw = new FeatureWriterRegionInstance(rc.Features.Features.Count);
            return fw;
        }
    }

    // Write the measured features to TableDocuments.Tables (at Runtime)
    internal class FeaturesWriterTableDocument : IFeaturesWriter
    {
        
        private Zenlelio.Micro.Data.TableDocumentCollection dataTableCollection;
        private Zenlelio.Micro.Document.Scaling scaling;
        private IntensityUnits intensityUnits;

        public FeaturesWriterTableDocument(Zenlelio.Micro.Data.TableDocumentCollection dataTableCollection, Zenlelio.Micro.Document.Scaling scaling, IntensityUnits intensityUnits)
        {
            // Clears the collection first, so afterwards it holds only the tables of this run.
            dataTableCollection.Clear();
            this.dataTableCollection = dataTableCollection;
            this.scaling = scaling;
            this.intensityUnits = intensityUnits;
        }

        public IFeatureWriter AddTableWriter(RegionClass rc)
        {

            Zenlelio.Micro.Data.TableDocument td = new Zenlelio.Micro.Data.TableDocument();
            td.ID = rc.ID;
            td.Name = rc.Name;
            // The header must exist before the writer is created, because
            // FeatureWriterTableDocument takes its column count from the table.
            Measure2d.InitializeHeader(td, rc.Features, this.scaling, intensityUnits);

            dataTableCollection.Add(td);

            return new FeatureWriterTableDocument(td);
        }
    }


    // Write features to the Shapes of RegionInstances.
    internal class ShapesWriterRegionInstance : IFeaturesWriter
    {
        private Zenlelio.Micro.Document.Scaling scaling;
        public ShapesWriterRegionInstance(Zenlelio.Micro.Document.Scaling scaling)
        {
            this.scaling = scaling;
        }

        public IFeatureWriter AddTableWriter(RegionClass rc)
        {
            // Only display-enabled features count as annotation columns. The shape writer adds
            // them to the draw feature count plus one slot, so 3 draw features and 2
            // display-enabled features give 3 + 2 + 1 = 6 columns.
            int annoCount = 0;
            foreach (MeasurementFeatureInfo fdi in rc.Features.Features)
                if (fdi.IsDisplayEnabled)
                    annoCount++;

            return new ShapeWriterRegionInstance(rc.DrawFeatures.Features.Count, annoCount);
        }

    }

}
