/*
 * Measures segmented regions by generating an expression program from the image analysis setting
 * or from selected features, then running that program once per region or region instance. Each
 * measurement path writes to one kind of output: table documents, feature vectors or region
 * instances. Per-class feature writers sit in 256-slot arrays indexed by region class ID, so class
 * IDs must lie in 0..255. Before each Calculate call the current parent ID, instance ID and class
 * ID are set on the geometric and image sub-measurers. Scaling, image offset, region and setting
 * properties are pushed from this object to the geometric, image, draw, statistics and intensity
 * sub-measurers so that they stay consistent.
 */
namespace Zenlelio.Micro.Analyzing.Measurement
{
    using System;

    using System.Collections.ObjectModel;
    using System.Data;
    using System.Drawing.Imaging;
    using System.Windows; 

    using Zenlelio.Micro.Analyzing;
    using Zenlelio.Micro.Analyzing.Expression;
    using Expression = Zenlelio.Micro.Analyzing.Expression.Expression;
    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Document;
    using Zenlelio.Micro.Graphics;
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Metadata;
    using Zenlelio.Micro.Data;

    public class Measure2d : IDisposable, ICloneable
    {
        /// <summary>
        /// Created on first read of Layer; a value set from outside replaces it.
        /// </summary>
        private GraphicLayer graphicLayer;

        /// <summary>
        /// Measures a region-instance hierarchy into table documents; shape output goes to the
        /// region instances through a shapes writer built from the same scaling.
        /// </summary>
        public void MeasureHierarchy(Region2dInstanceCollection ricoll, TableDocumentCollection dataTableCollection)
        {
            var algebraGeom = new FeaturesWriterTableDocument(dataTableCollection, this.Scaling, this.IntensityUnits);
            var shapesWriter = new ShapesWriterRegionInstance(this.Scaling);
            this.MeasureHierarchy(ricoll, algebraGeom, shapesWriter);
        }

        /// <summary>
        /// Wraps a flat Regions2d in a one-class instance collection and measures it into table
        /// documents; it returns early when no analysis setting is set or no region class is found.
        /// </summary>
        public void MeasureRegions(Regions2d regs, TableDocumentCollection dataTableCollection)
        {
            var algebraGeom = new FeaturesWriterTableDocument(dataTableCollection, this.Scaling, this.IntensityUnits);
            var ias = this.ImageAnalysisSetting;
            if (ias == null)
            {
                return;
            }

            var regsCollection = new Regions2dCollection();

            // Only the first region class in the list is used: its name and ID are stamped onto
            // regs, and the loop stops after one pass.
            var rcs = ias.GetRegionClassList(false, true);
            foreach (var rc in rcs)
            {
                regs.Name = rc.Name;
                regs.ID = rc.ID;

                regs.ImageAnalysisSetting = ias;
                regsCollection.Add(regs);
                break;
            }

            // An empty class list leaves the collection empty, and nothing is measured.
            if (regsCollection.Count == 0)
            {
                return;
            }

            {
                var ricoll = new Region2dInstanceCollection();
                // Connect builds region instances from the single Regions2d; the two null
                // arguments are passed through unchanged.
                Measure2dOperations.Connect(ricoll, regsCollection, null, null, ias);
                // A null shapes writer is allowed on this path; the private MeasureHierarchy
                // checks for it before adding or closing shape writers.
                this.MeasureHierarchy(ricoll, algebraGeom, null);
            }
        }

        /// V2.5_Release
        /// <summary>
        /// Measures the hierarchy.
        /// </summary>
        /// <param name="ricoll">The ricoll.</param>
        /// <param name="featureVectorsCollection">The feature vectors collection.</param>
        public void MeasureHierarchy(Region2dInstanceCollection ricoll, FeatureVectorsCollection featureVectorsCollection)
        {
            // Same hierarchy measurement, but rows go into a feature vectors collection using the
            // current scaling and intensity units.
            var algebraGeom = new FeaturesWriterFeatureVectorsCollection(featureVectorsCollection, this.Scaling, this.IntensityUnits);
            // A dummy writer takes the shape output, so this path creates no shape writers of any
            // use.
            var shapesWriter = new FeaturesWriterDummy();
            this.MeasureHierarchy(ricoll, algebraGeom, shapesWriter);
        }

        /// V2.5_Release
        /// <summary>
        /// Measures the regions.
        /// </summary>
        /// <param name="regs">The regs.</param>
        /// <param name="featureVectorsCollection">The feature vectors collection.</param>
        /// <remarks>Creates the structured data of regions in a FetureVectorsCollection.</remarks>
        public void MeasureRegions(Regions2d regs, FeatureVectorsCollection featureVectorsCollection)
        {
            // Delegates to the private MeasureRegions, which measures only the class whose ID is
            // regs.ID.
            var algebraGeom = new FeaturesWriterFeatureVectorsCollection(featureVectorsCollection, this.Scaling, this.IntensityUnits);
            this.MeasureRegions(regs, algebraGeom);
        }

        public void MeasureHierarchy(Region2dInstanceCollection ricoll)
        {
            // Writes features and shapes straight onto the region instances, and hands the work to
            // a separate MeasurerHierarchy built around this object.
            var algebraGeom = new FeaturesWriterRegionInstance(this.Scaling);
            var shapesWriter = new ShapesWriterRegionInstance(this.Scaling);
            var measurerHierarchy = new MeasurerHierarchy(this, algebraGeom, shapesWriter);
            measurerHierarchy.MeasureHierarchy(ricoll);
        }

        /// V2.5_Release
        public void PostMeasureHierarchy(Region2dInstanceCollection ricoll)
        {
            // Post-measurement writes to the region instances; PostMeasureHierarchy needs a
            // non-null shapes writer because it never checks for null.
            var algebraGeom = new FeaturesWriterRegionInstance(this.Scaling);
            var shapesWriter = new ShapesWriterRegionInstance(this.Scaling);
            this.PostMeasureHierarchy(ricoll, algebraGeom, shapesWriter);
        }

        /// <summary>
        /// Runs the full hierarchy pass with dummy writers for both features and shapes, so the
        /// expression program executes but its output is thrown away.
        /// </summary>
        internal void MeasureDummy(Region2dInstanceCollection ricoll)
        {
            var algebraGeom = new FeaturesWriterDummy();
            var shapesWriter = new FeaturesWriterDummy();
            this.MeasureHierarchy(ricoll, algebraGeom, shapesWriter);
        }

        /// <summary>
        /// Core hierarchy pass: generate the program, create one writer per region class, clone
        /// statistic templates onto instances, measure the tree depth-first, then close every class
        /// writer. The writer arrays are set on the processor, so Calculate can find the writer for
        /// a class by its ID.
        /// </summary>
        private void MeasureHierarchy(Region2dInstanceCollection ricoll, IFeaturesWriter measureDataWriter, IFeaturesWriter shapesWriter)
        {
            // V2.2_Release
            var ias = this.ImageAnalysisSetting;

            // This class list, taken with these flags, drives both the opening and the closing of
            // writers, so both loops see the same IDs.
            var rcs = ias.GetRegionClassList(true, false);

            var expressionString = string.Empty;

            // The lock is static, so expression generation is serialized across all Measure2d
            // instances that may share an ImageAnalysisSetting.
            lock (lock1)
            {
                ias.GenerateExpressionFromFeatures();
                expressionString = Expression.GenerateProgram(this, ias);
            }

            // If the compiled program does not derive from ExpressionProcessorBase, the method
            // returns before any writer is created, so there is nothing to close.
            var procExpressionI = Expression.GetInstance(expressionString);
            var procExpressionEH = procExpressionI as ExpressionProcessorBase;
            if (procExpressionEH == null)
            {
                return;
            }

            // Initialize binds the processor to this measurer before any Calculate call.
            procExpressionI.Initialize(this);

            // Arrays are indexed directly by region class ID; an ID outside 0..255 would throw
            // IndexOutOfRangeException.
            var featureWriters = new IFeatureWriter[256];
            procExpressionEH.FeatureWriters = featureWriters;
            var shapeWriters = new IFeatureWriter[256];
            procExpressionEH.ShapeWriters = shapeWriters;

            foreach (var rc in rcs)
            {
                // Writers are created per class. If two classes shared an ID, the later writer
                // would take the slot and the earlier one would never be closed by the loop below.
                var featureWriter = measureDataWriter.AddTableWriter(rc);
                featureWriters[rc.ID] = featureWriter;

                // Shape writers are optional here: with a null shapesWriter the ShapeWriters slots
                // stay null.
                if (shapesWriter != null)
                {
                    var shapeWriter = shapesWriter.AddTableWriter(rc);
                    shapeWriters[rc.ID] = shapeWriter;
                }
            }

            {
                // The root instance is made from the setting's root class; its ID slot gets a
                // dummy writer so that measuring the root itself writes nothing.
                var ri = ricoll.MakeRootInstance(ias.Root);
                // This assignment runs after the class loop, so it replaces any writer a class
                // with the same ID received above.
                featureWriters[ri.ID] = new FeatureWriterDummy();

                // V2.2_Release

                lock (lock1)
                {
                    // Statistic collections are cloned from each region class template so that
                    // instances do not accumulate into the shared template; the static lock covers
                    // the clone in case another measurer reads the same templates.
                    if (ias.HasHierarchy)
                    {
                        var regionClasses = new Collection<Region2dInstance>();
                        // V2.2_Release
                        ri.GetList(regionClasses, RegionClassType.Collection);

                        foreach (var riClass in regionClasses)
                        {
                            // With a hierarchy, every instance of Collection type anywhere below
                            // the root gets its own copy.
                            riClass.MeasureStatisticCollection = riClass.RegionClass.MeasureStatisticCollection.Clone() as MeasureStatisticCollection;
                        }
                    }
                    else
                    {
                        // Without a hierarchy, only the root's direct parts get copies.
                        foreach (var riHmi in ri.Parts)
                        {
                            riHmi.MeasureStatisticCollection = riHmi.RegionClass.MeasureStatisticCollection.Clone() as MeasureStatisticCollection;

                        }
                    }
                }

                // V2.2_Release

                this.MeasureHierarchy1(null, ri, procExpressionI);

                // Each class writer is closed and its slot cleared after the whole tree is
                // measured, because instances of one class can appear anywhere in the recursion.
                foreach (var rc in rcs)
                {
                    var featureWriter = procExpressionEH.FeatureWriters[rc.ID];
                    featureWriter.Close();
                    procExpressionEH.FeatureWriters[rc.ID] = null;

                    if (shapesWriter != null)
                    {
                        var shapeWriter = procExpressionEH.ShapeWriters[rc.ID];
                        shapeWriter.Close();
                        procExpressionEH.ShapeWriters[rc.ID] = null;
                    }
                }

                // Detaching the array keeps the processor from reaching closed writers if it is
                // reused.
                procExpressionEH.FeatureWriters = null;
            }
        }

        ///V2.2_Releae
        /// <summary>
        /// Specific to PostMeasureHierachy
        /// </summary>
        /// <param name="ricoll"></param>
        /// <param name="measureDataWriter"></param>
        /// <param name="shapesWriter"></param>
        private void PostMeasureHierarchy(Region2dInstanceCollection ricoll, IFeaturesWriter measureDataWriter, IFeaturesWriter shapesWriter)
        {
            // Mirrors the private MeasureHierarchy, but runs PostMeasureHierarchy1 and does not
            // clone statistic collections.
            var ias = this.ImageAnalysisSetting;

            var rcs = ias.GetRegionClassList(true, false);

            var expressionString = string.Empty;

            lock (lock1)
            {
                ias.GenerateExpressionFromFeatures();
                expressionString = Expression.GenerateProgram(this, ias);
            }

            var procExpressionI = Expression.GetInstance(expressionString);
            var procExpressionEH = procExpressionI as ExpressionProcessorBase;
            if (procExpressionEH == null)
            {
                return;
            }

            procExpressionI.Initialize(this);

            var featureWriters = new IFeatureWriter[256];
            procExpressionEH.FeatureWriters = featureWriters;
            var shapeWriters = new IFeatureWriter[256];
            procExpressionEH.ShapeWriters = shapeWriters;

            foreach (var rc in rcs)
            {
                var featureWriter = measureDataWriter.AddTableWriter(rc);
                featureWriters[rc.ID] = featureWriter;

                // Unlike MeasureHierarchy, the shapes writer is used without a null check, so
                // callers must always pass one.
                var shapeWriter = shapesWriter.AddTableWriter(rc);
                shapeWriters[rc.ID] = shapeWriter;
            }
            {
                // As in MeasureHierarchy, the root's own output slot is replaced by a dummy
                // writer.
                var ri = ricoll.MakeRootInstance(ias.Root);
                featureWriters[ri.ID] = new FeatureWriterDummy();


                // The first argument is null; PostMeasureHierarchy1 replaces it with the root
                // before using it.
                this.PostMeasureHierarchy1(null, ri, procExpressionI);

                // Both the feature writer and the shape writer of each class are closed, and both
                // arrays are detached afterwards.
                foreach (var rc in rcs)
                {
                    var featureWriter = procExpressionEH.FeatureWriters[rc.ID];
                    featureWriter.Close();
                    procExpressionEH.FeatureWriters[rc.ID] = null;

                    var shapeWriter = procExpressionEH.ShapeWriters[rc.ID];
                    shapeWriter.Close();
                    procExpressionEH.ShapeWriters[rc.ID] = null;
                }

                procExpressionEH.FeatureWriters = null;
                procExpressionEH.ShapeWriters = null;
            }
        }

        /// <summary>
        /// V2.2_Release
        /// Specific to MeasureHierarchy1.
        /// </summary>
        /// <param name="riParent"></param>
        /// <param name="ri"></param>
        /// <param name="procExpressionI"></param>
        internal void MeasureHierarchy1(Region2dInstance riParent, Region2dInstance ri, IExpressionProcessor procExpressionI)
        {
            // Post-order recursion: every child of ri is measured before ri itself. Example: a
            // root with parts A and B, where A has part A1, is measured in the order A1, A, B,
            // root.
            int lthriParent = 0, lthriParentParts = 0;
            int nParts = ri.Parts.Count;
            // The part count is read once before the loop, so parts added during measurement are
            // not visited.
            for (lthriParent = nParts, lthriParentParts = 0; lthriParentParts < lthriParent; lthriParentParts++)
            {
                this.MeasureHierarchy1(ri, ri.Parts[lthriParentParts], procExpressionI);
            }

            // Context is set on Geometric and Image right before Calculate, because the recursion
            // has overwritten it while measuring the children.
            var classID = ri.RegionClass.ID;

            this.Geometric.SetParentID(ri.ParentID);
            this.Geometric.SetID(ri.ID);
            this.Geometric.SetRegionClassID(classID);
            this.Image.SetRegionClassID(classID);

            // The parent instance goes along with the instance; for the root it is null.
            procExpressionI.Calculate(classID, ri, riParent);
        }

        /// <summary>
        /// V2.2_Release
        ///  Specific to PostMeasureHierarchy1.
        /// </summary>
        /// <param name="riParent"></param>
        /// <param name="ri"></param>
        /// <param name="procExpressionI"></param>
        internal void PostMeasureHierarchy1(Region2dInstance riParent, Region2dInstance ri, IExpressionProcessor procExpressionI)
        {
            // riParent is replaced by ri, so the value passed in is never used; the list is
            // collected from ri.
            riParent = ri;  // V2.2_Release

            if (ri == null)
            {
                return;
            }
            {
                // Every Collection-type instance under ri is measured in list order, with no
                // recursion and no parent passed to Calculate.
                var coll = new Collection<Region2dInstance>();
                riParent.GetList(coll, RegionClassType.Collection);

                foreach (var oriInner in coll)
                {
                    var rc = oriInner.RegionClass;
                    var classID = rc.ID;

                    this.Geometric.SetParentID(oriInner.ParentID);
                    this.Geometric.SetID(oriInner.ID);
                    this.Geometric.SetRegionClassID(classID);
                    this.Image.SetRegionClassID(classID);

                    // The class ID selects the writer slot in the processor's FeatureWriters and
                    // ShapeWriters arrays.
                    procExpressionI.Calculate(classID, oriInner, null);
                }
            }
        }

        /// <summary>
        /// Measures one flat Regions2d whose ID is the region class ID, through a single writer in
        /// the slot for that ID.
        /// </summary>
        private void MeasureRegions(Regions2d regs, IFeaturesWriter measureDataWriter)
        {
            var theID = regs.ID;
            // The ID indexes the 256-slot writer array, so anything outside 0..255 is rejected
            // before any work is done. Example: ID 300 returns at once.
            if (theID < 0 || 255 < theID)
            {
                return;
            }

            // V2.2_Release
            var ias = this.ImageAnalysisSetting;
            // Expression generation here runs outside the static lock, unlike in the hierarchy
            // passes.
            ias.GenerateExpressionFromFeatures();   // V2.3_Release

            var rcs = ias.GetRegionClassList(true, false);
            var expressionString = Expression.GenerateProgram(this, ias);
            var expressionEval = Expression.GetInstance(expressionString);
            var expressionProcessor = expressionEval as ExpressionProcessorBase;
            if (expressionProcessor == null)
            {
                return;
            }

            expressionEval.Initialize(this);

            // Only FeatureWriters is set; this path has no shape writers.
            var featureWriters = new IFeatureWriter[256];
            expressionProcessor.FeatureWriters = featureWriters;

            // An unknown class ID returns after the processor has been initialized but before any
            // writer is created.
            var rc = ias.GetRegionClass(theID);
            if (rc == null)
            {
                return;
            }

            // The single writer goes into the slot for theID, which is the slot
            // MeasureHierarchy1(regs, ...) reaches by setting the region class ID to theID.
            var featureWriter = measureDataWriter.AddTableWriter(rc);
            featureWriters[theID] = featureWriter;

            // All regions are measured before the writer is closed, so the output holds one entry
            // per region in index order.
            this.MeasureHierarchy1(regs, expressionEval);

            featureWriter.Close();
            expressionProcessor.FeatureWriters[theID] = null;
            expressionProcessor.FeatureWriters = null;
        }

        /// <summary>
        /// Sets a flat context: parent ID 0, and both the instance ID and the class ID equal to the
        /// Regions2d ID. Then each region is calculated in index order.
        /// </summary>
        private void MeasureHierarchy1(Regions2d regs, IExpressionProcessor procExpressionI)
        {
            var theID = regs.ID;
            this.Geometric.SetParentID(0);
            this.Geometric.SetID(theID);
            this.Geometric.SetRegionClassID(theID);
            this.Image.SetRegionClassID(theID);

            var countOuter = regs.Count;
            for (var i = 0; i < countOuter; i++)
            {
                var r = regs[i];
                // The first argument is 0, unlike the hierarchy path, which passes the class ID.
                procExpressionI.Calculate(0, r);
            }
        }

        /// <summary>
        /// Builds the sub-measurers and wires them: Geometric holds the image measurer, and Draw
        /// holds Geometric. Statistics and the intensity collection are linked later, when
        /// IntensityCollection is first read.
        /// </summary>
        public Measure2d()
        {
            this.Name = "meas1";
            this.measureImage = new Measure2dImage();
            // V2.2_Release
            this.measureGeom = new Measure2dGeometric();
            this.measureGeom.MeasureImage = this.measureImage;

            this.measureDraw = new Measure2dDraw();
            this.measureDraw.Geometric = this.measureGeom;
            this.measureRegions = new Measure2dRegions();
        }

        /// <summary>
        /// The finalizer calls Dispose(false), which only sets the disposed flag and does not touch
        /// Regions.
        /// </summary>
        ~Measure2d()
        {
            this.Dispose(false);
        }  

        /// <summary>
        /// Gets the intensity units.
        /// </summary>
        public IntensityUnits IntensityUnits
        {
            get
            {
                // Created on demand, so callers never get null even before SetScale has run.
                if (this.intensityUnits == null)
                {
                    this.intensityUnits = new IntensityUnits();
                }

                return this.intensityUnits;
            }
        }


        /// <summary>
        /// Geometric holds the value that is read; the setter copies it to all five sub-measurers
        /// so that they agree on the offset.
        /// </summary>
        public Point ImageOffset
        {
            get
            {
                return this.Geometric.ImageOffset1; ;
            }

            // Reading IntensityCollection here creates it if needed, so setting an offset also
            // links the collection to Statistics.
            set
            {
                this.Geometric.ImageOffset1 = value;
                this.Image.ImageOffset1 = value;
                this.Draw.ImageOffset1 = value;
                this.Statistics.ImageOffset1 = value;
                this.IntensityCollection.ImageOffset1 = value;
            }
        }

        /// <summary>
        /// Same fan-out as ImageOffset, for the W offset.
        /// </summary>
        public Point ImageOffsetW
        {
            get
            {
                return this.Geometric.ImageOffsetW1;
            }

            set
            {
                this.Geometric.ImageOffsetW1 = value;
                this.Image.ImageOffsetW1 = value;
                this.Draw.ImageOffsetW1 = value;
                this.Statistics.ImageOffsetW1 = value;
                this.IntensityCollection.ImageOffsetW1 = value;
            }
        }

        /// <summary>
        /// Starts as "meas1" from the constructor; only code in this assembly can change it.
        /// </summary>
        public string Name { get; internal set; }

        public Measure2dImage Image
        {
            get
            {
                return this.measureImage;
            }
        }

        public Measure2dGeometric Geometric
        {
            get
            {
                return this.measureGeom;

            }
        }

        public Measure2dDraw Draw
        {
            get
            {
                return this.measureDraw;
            }
        }

        public Measure2dRegions Statistics
        {
            get
            {
                return this.measureRegions;
            }
        }

        /// <summary>
        /// Lazily created when unset; SetScale replaces it with a clone of the image's metadata
        /// scaling.
        /// </summary>
        public Scaling Scaling
        {
            get
            {
                if (this.scaling == null)
                {
                    this.scaling = new Scaling();
                }

                return this.scaling;
            }

            // Setting null is allowed; the next read then creates a fresh Scaling.
            internal set
            {
                this.scaling = value;
            }
        }

        /// <summary>
        /// On first access the collection is created, pointed at Geometric, and handed to
        /// Statistics; all later reads return the same object.
        /// </summary>
        public Measure2dIntensityCollection IntensityCollection
        {
            get
            {
                if (this.intensityCollection == null)
                {
                    this.intensityCollection = new Measure2dIntensityCollection();
                    this.intensityCollection.Geometric = this.Geometric;
                    // Goes through the property rather than the field, which is already set, so no
                    // second collection is created.
                    this.Statistics.IntensityCollection = this.IntensityCollection;
                }

                return this.intensityCollection;
            }
        }

        public Regions2d Regions
        {
            set
            {
                this.Geometric.Regions = value;
            }
        }

        /// <summary>
        /// Setting a region copies it to every sub-measurer; the getter reads Geometric only.
        /// </summary>
        public Region2d Region
        {
            get
            {
                return this.Geometric.Region;
            }

            // Assigning null, as Reset does, clears the region everywhere.
            set
            {
                this.Geometric.Region = value;
                this.Image.Region = value;
                this.Draw.Region = value;
                this.Statistics.Region = value;  // V2.2_Release
                this.IntensityCollection.Region = value;
            }
        }

        public Region2dInstance RegionInstance
        {
            get
            {
                return this.Geometric.RegionInstance;
            }

            set
            {
                this.Geometric.RegionInstance = value;
                this.Image.RegionInstance = value;
                this.Draw.RegionInstance = value;
                this.Statistics.RegionInstance = value;  // V2.2_Release
                this.IntensityCollection.RegionInstance = value;
            }
        }

        /// <summary>
        /// Kept only in Statistics; the other sub-measurers never receive a parent instance.
        /// </summary>
        public Region2dInstance RegionInstanceParent
        {
            get
            {
                return this.Statistics.RegionInstanceParent;
            }

            set
            {
                this.Statistics.RegionInstanceParent = value;
            }
        }

        /// <summary>
        /// The getter creates a frame on first read, so it never returns null.
        /// </summary>
        public MeasureFrame MeasureFrame
        {
            get
            {
                if (this.measureFrame == null)
                {
                    this.measureFrame = new MeasureFrame();
                }
                return this.measureFrame;
            }

            set
            {
                this.measureFrame = value;
            }
        }

        /// <summary>
        /// The setter copies the setting to every sub-measurer, and reading IntensityCollection
        /// here may create it. The hierarchy and region passes read the setting back from
        /// Geometric.
        /// </summary>
        public ImageAnalysisSetting ImageAnalysisSetting
        {
            get
            {
                return this.Geometric.ImageAnalysisSetting;
            }

            // MeasureRegions(Regions2d, TableDocumentCollection) returns early when this is null;
            // the private measurement paths do not check and use the value directly.
            set
            {
                this.Geometric.ImageAnalysisSetting = value;
                this.Image.ImageAnalysisSetting = value;
                this.Draw.ImageAnalysisSetting = value;
                this.Statistics.ImageAnalysisSetting = value;
                this.IntensityCollection.ImageAnalysisSetting = value;
            }
        }

        /// <summary>
        /// Pushed to four sub-measurers; the intensity collection does not receive measure
        /// parameters.
        /// </summary>
        internal Measure2dParameters MeasureParameters
        {
            get
            {
                return this.Geometric.MeasureParameters;
            }

            set
            {
                this.Geometric.MeasureParameters = value;
                this.Image.MeasureParameters = value;
                this.Draw.MeasureParameters = value;
                this.Statistics.MeasureParameters = value;
            }
        }

        /// <summary>
        /// Read from Geometric. Setting updates Geometric and the intensity collection only;
        /// Statistics gets its scale through SetScale.
        /// </summary>
        public double ScaleX
        {
            get
            {
                return this.Geometric.ScaleX;
            }

            set
            {
                // Exact equality check: an equal value skips the update, and so skips creating
                // IntensityCollection.
                if (this.Geometric.ScaleX == value)
                {
                    return;
                }

                this.Geometric.ScaleX = value;
                this.IntensityCollection.ScaleX = value;
            }
        }

        public double ScaleY
        {
            get
            {
                return this.Geometric.ScaleY;
            }

            set
            {
                if (this.Geometric.ScaleY == value)
                {
                    return;
                }

                this.Geometric.ScaleY = value;
                this.IntensityCollection.ScaleY = value;
            }
        }
        /// <summary>
        /// A layer created here is tagged with the usage "HierarchyLayer".
        /// </summary>
        public GraphicLayer Layer
        {
            get
            {
                if (this.graphicLayer == null)
                {
                    this.graphicLayer = new GraphicLayer();
                    this.graphicLayer.Usage = "HierarchyLayer";
                }
                return this.graphicLayer;
            }
            set
            {
                this.graphicLayer = value;
            }
        }

        internal MeasureProcessorGe MeasureProcessorGe { get; set; }

        #region ICloneable Members

        /// <summary>
        /// Builds a new measurer and copies each sub-measurer's state. Name, Layer and
        /// MeasureProcessorGe are not copied and keep their constructor or default values.
        /// </summary>
        public virtual object Clone()
        {
            var measure = new Measure2d();
            // Reading IntensityCollection on both objects creates their collections if needed
            // before Copy runs.
            measure.Geometric.Copy(this.Geometric);
            measure.IntensityCollection.Copy(this.IntensityCollection);
            measure.Draw.Copy(this.Draw);
            measure.Image.Copy(this.Image);
            measure.Statistics.Copy(this.Statistics);

            // This is a reference assignment, so the clone and the original share one
            // IntensityUnits object.
            measure.intensityUnits = this.IntensityUnits;

            /// V2.5_Release
            if (this.Scaling != null)
            {
                // Scaling goes through an XML round trip, so the clone's scaling can change
                // without affecting the original.
                measure.Scaling = this.Scaling.CloneViaXml();
            }

            measure.ImageAnalysisSetting = this.ImageAnalysisSetting;

            /// V2.5_Release            
            if (measure.MeasureFrame != null && measure.ImageAnalysisSetting != null)
            {
                // The MeasureFrame getter always yields a frame, so this block runs whenever an
                // analysis setting is set. It copies two values from the setting's frame.
                measure.MeasureFrame.AnalyzeRegion = measure.ImageAnalysisSetting.MeasureFrame.AnalyzeRegion;
                measure.MeasureFrame.AreaOfAllFrames = measure.ImageAnalysisSetting.MeasureFrame.AreaOfAllFrames;
            }

            return measure;
        }

        #endregion

        //V2.4_Release
        internal void SetChordOffset(int ofsX, int ofsY)
        {
            // Forwards the chord offset to every intensity measurer currently in the collection;
            // an empty collection does nothing.
            for (int i = 0, n = this.IntensityCollection.Count; i < n; i++)
            {
                this.IntensityCollection[i].SetChordOffset(ofsX, ofsY);
            }
        }

        /// <summary>
        /// The full image setup: geometric size, image binding and statistics size, then scale and
        /// intensity units from the image metadata. borderSize is not used.
        /// </summary>
        public void SetImageSize(ImageAccessor imageAccessor, int borderSize = 0)
        {
            this.Geometric.SetImageSize(imageAccessor);
            this.Image.SetImage(imageAccessor);
            this.Statistics.SetImageSize(imageAccessor);

            this.SetScale(imageAccessor);
        }

        /// <summary>
        /// Updates only the geometric size; the image, statistics and scale stay as they were.
        /// </summary>
        public void SetImageSize(int width, int height, int borderSize)
        {
            this.Geometric.SetImageSize(width, height);
        }

        public void SetImageSize(int width, int height)
        {
            this.SetImageSize(width, height, 0);
        }
        /// V2.5_Release
        public void SetImageSize(Int32Rect rect)
        {
            this.SetImageSize(rect.Width, rect.Height, 0);
        }

        /// <summary>
        /// Clears intensity measurers and detaches the single region and the region set; scaling
        /// and the analysis setting are kept.
        /// </summary>
        public void Reset()
        {
            this.IntensityCollection.Clear();
            this.Region = null;
            this.Regions = null;
        }

        /// <summary>
        /// Takes scaling from the image container's metadata, derives micrometre-per-unit factors,
        /// then sets formatted scales and intensity units. A null accessor returns with nothing
        /// changed.
        /// </summary>
        public void SetScale(ImageAccessor imageAccessor)
        {
            if (imageAccessor == null)
            {
                return;
            }

            // A cloned copy is stored, so later changes to the image metadata do not affect this
            // measurer.
            this.scaling = imageAccessor.Container.Metadata.Scaling.Clone();
            if (this.scaling != null)
            {
                // The formatted values are the per-pixel scales in display units and are passed to
                // SetScale below.
                var scalex = this.scaling[ImageDimension.X].FormattedValue.Value;
                var scaley = this.scaling[ImageDimension.Y].FormattedValue.Value;

                var xx = 0.0;
                var yy = 0.0;

                // Both formatted values must be non-zero because they are divisors below;
                // otherwise SetScaleUM is skipped and only SetScale runs.
                if (this.scaling[ImageDimension.X].FormattedValue.Value != 0 && this.scaling[ImageDimension.Y].FormattedValue.Value != 0)
                {
                    // The ratios are computed unless both axes are in pixel. If both are, xx and
                    // yy stay 0.0, and SetScaleUM then receives zeros after the multiply.
                    if (this.scaling[ImageDimension.X].Unit != "pixel" || this.scaling[ImageDimension.Y].Unit != "pixel")
                    {
                        // Value divided by FormattedValue gives metres per display unit. Example:
                        // a Value of 0.5e-6 and a FormattedValue of 0.5 give 1.0e-6, which becomes
                        // 1.0 after the multiply below.
                        xx = this.scaling[ImageDimension.X].Value / this.scaling[ImageDimension.X].FormattedValue.Value;
                        yy = this.scaling[ImageDimension.Y].Value / this.scaling[ImageDimension.Y].FormattedValue.Value;
                    }

                    xx *= 1.0e6;  // m to µm  OK
                    yy *= 1.0e6;

                    this.SetScaleUM(xx, yy);
                }

                // Runs whenever scaling is non-null, even when the formatted values are zero.
                this.SetScale(scalex, scaley);
            }

            // The cast yields null if the container is not an ImageDocument; that null is passed
            // on to Initialize.
            this.IntensityUnits.Initialize(imageAccessor.Container as ImageDocument);
        }

        /// <summary>
        /// Pushes the same scale to geometric, intensity and statistics measurers. The draw and
        /// image measurers are not included.
        /// </summary>
        public void SetScale(double scalex, double scaley)
        {
            this.Geometric.SetScale(scalex, scaley);
            this.IntensityCollection.SetScale(scalex, scaley);
            this.Statistics.SetScale(scalex, scaley);
        }

        /// <summary>
        /// Micrometre scale is kept only by Geometric.
        /// </summary>
        internal void SetScaleUM(double scalex, double scaley)
        {
            this.Geometric.SetScaleUM(scalex, scaley);
        }

        /// <summary>
        /// Uniform scale: the same value is used for x and y.
        /// </summary>
        public void SetScale(double scale)
        {
            this.SetScale(scale, scale);
        }

        /// <summary>
        /// Standard dispose pattern: managed cleanup, then the finalizer is suppressed because
        /// nothing is left for it to do.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Sets only the geometric size from the image dimensions; borderSize is not used.
        /// </summary>
        internal void SetImageSize(Image2d image2d, int borderSize = 0)
        {
            this.Geometric.SetImageSize(image2d.Width, image2d.Height);
        }

        /// <summary>
        /// The disposed flag makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // Managed cleanup only detaches the region set from Geometric.
                if (disposing)
                {
                    this.Regions = null;
                }

                this.disposed = true;
            }
        }

        /// V2.2_Release
        /// <summary>
        /// Measures the regions.
        /// </summary>
        /// <param name="regions">The regions.</param>
        /// <param name="dataTable">The data table.</param>
        /// <param name="features">The features.</param>
        /// <remarks>Creates the structured data of regions in a TableDocument.</remarks>
        public void MeasureRegions(Regions2d regions, TableDocument dataTable, SelectedFeatures features)
        {
            // A null table returns at once, without touching regions or features.
            if (dataTable == null)
            {
                return;
            }

            var configView = dataTable.TableConfigView;
            // Config-view event handling and table events are suspended while columns and rows are
            // rebuilt, and the flag returned through ref is passed back afterwards to restore
            // events.
            configView.LockEventHandling(true);

            bool enableChanged = true;
            dataTable.EnableEvents(false, ref enableChanged);
            // Columns and rows are cleared here and again inside InitializeHeader; after both the
            // table is empty before the header is rebuilt.
            dataTable.Columns.Clear();

            // Reset the rows of the data table
            dataTable.Rows.Clear();

            // Create expression string which will be used to create the output table
            string expressionString = features.GetFeaturesExpression();
            // The header is built from the same SelectedFeatures as the program, so the column
            // order matches the order in which values are written.
            InitializeHeader(dataTable, features, this.Scaling, this.IntensityUnits);
            // The program is generated from the feature expression string, not from the
            // ImageAnalysisSetting.
            string strProgram = Expression.GenerateProgram(this, expressionString);
            var expressionProcessor = Expression.GetInstance(strProgram);

            // MeasureTable initializes the processor itself and suspends and restores events
            // around its own writes.
            MeasureTable(regions, dataTable, expressionProcessor);
            // Events are restored before the config view is unlocked, and DataChanged is raised
            // last, when rows and columns are final.
            dataTable.EnableEvents(enableChanged, ref enableChanged);

            configView.LockEventHandling(false);
            configView.UpdateRowsCollection();
            dataTable.RaiseDataChanged();
        }

        /// V2.5_Release
        public void MeasureRegions(Regions2d regions, FeatureVectors featureVectors, SelectedFeatures features)
        {
            // Clearing first means an empty or null region set leaves the vectors empty.
            featureVectors.Clear();

            var expressionString = features.GetFeaturesExpression();
            // The header is set before the program runs, so each row that is written lines up with
            // the header entries.
            featureVectors.InitializeHeader(features, this.Scaling, this.IntensityUnits);

            var strProgram = Expression.GenerateProgram(this, expressionString);
            var expressionProcessor = Expression.GetInstance(strProgram);

            this.MeasureTable(regions, featureVectors, expressionProcessor);
        }

        /// <summary>
        /// Feature based statistics.
        /// </summary>
        /// <param name="reg"></param>
        /// <param name="featureString"></param>
        /// <returns></returns>
        internal object MeasureValue(Region2d reg, string featureString)
        {
            // The eight-slot array is the target of the FeatureWriterArray set up in
            // InitializeMeasureArray.
            object[] features = new object[8];
            var procExpressionI = this.InitializeMeasureArray(featureString, features);
            if (procExpressionI == null)
            {
                return null;
            }

            // Returns whatever Calculate yields for the single region; a null processor gives
            // null.
            var retVal = procExpressionI.Calculate(reg);
            return retVal;
        }

        internal double MeasureValueDouble(Region2d reg, string featureString)
        {
            // Unboxing needs a boxed double exactly; a boxed int or a null result throws.
            var val = (double)this.MeasureValue(reg, featureString);
            return val;
        }

        internal int MeasureValueInteger(Region2d reg, string featureString)
        {
            // Unboxing needs a boxed int exactly; a boxed double or a null result throws.
            var val = (int)this.MeasureValue(reg, featureString);
            return val;
        }

        internal double[] MeasureValues(Region2d reg, string featureString)
        {
            object[] features = new object[8];
            var procExpressionI = this.InitializeMeasureArray(featureString, features);
            if (procExpressionI == null)
            {
                return null;
            }

            procExpressionI.Calculate(reg);
            // Returns the processor's Values after the calculation instead of the Calculate return
            // value.
            return procExpressionI.Values;
        }

        /// <summary>
        /// Compiles the feature string into a processor bound to this measurer that writes into the
        /// given array. It returns null if the processor is not an ExpressionProcessorBase or if
        /// Initialize fails.
        /// </summary>
        public IExpressionProcessor InitializeMeasureArray(string featureString, object[] features)
        {
            var strProgram = Expression.GenerateProgram(this, featureString);
            var procExpressionI = Expression.GetInstance(strProgram);
            var procExpressionEH = procExpressionI as ExpressionProcessorBase;
            if (procExpressionEH == null)
            {
                return null;
            }

            // Initialize must succeed before the writer is attached, so callers never get a
            // processor that is not initialized.
            var retVal = procExpressionI.Initialize(this);
            if (retVal == false)
            {
                return null;
            }

            procExpressionEH.FeatureWriter = new FeatureWriterArray(features);
            return procExpressionI;
        }

        /// <summary>
        /// Rebuilds the table's columns from the selected features, with one column per descriptor
        /// and units taken from scaling and intensity units. A null descriptor list leaves the
        /// table empty.
        /// </summary>
        internal static void InitializeHeader(TableDocument dataTable, SelectedFeatures features, Scaling scaling, IntensityUnits intensityUnits)
        {
            dataTable.Columns.Clear();
            dataTable.Rows.Clear();

            // The last argument is false, so hidden features still get columns, which keeps them
            // aligned with the program's output.
            var descriptors = GetFeatureDescriptorsFromHeaderString(features, scaling, intensityUnits, false);
            if (descriptors == null)
            {
                return;
            }

            dataTable.Columns.Clear();

            for (int i = 0; i < descriptors.Count; ++i)
            {
                var desc = descriptors[i];

                string canonicalName = desc.Name;
                string columnName = canonicalName;
                // Duplicate names get numeric suffixes. Example: three descriptors named Area
                // become Area, Area_1 and Area_2.
                for (int j = 1; dataTable.Columns.Contains(columnName) == true; j++)
                {
                    columnName = string.Format("{0}_{1}", canonicalName, j);
                }

                // The column type comes from the feature's declared return type, so written values
                // must match it.
                var column = new DataColumn(columnName, desc.ReturnType);
                column.Unique = false;
                column.Caption = desc.NameLocalized;
                dataTable.Columns.Add(column);

                // The config view's columns are assumed to follow the data columns by index; the
                // unit goes into the config view, not the DataColumn.
                dataTable.TableConfigView.Columns[i].ColumnUnit = desc.Unit;
            }
        }

        /// <summary>
        /// Expands unit placeholders into real units. Empty or null text yields an empty string,
        /// and an empty unit leaves its placeholders as they are.
        /// </summary>
        private static string ProcessUnitText(string unitText, string geomUnit, string intensityUnit)
        {
            string retVal;

            // String.IsNullOrEmpty covers both null and empty text.
            if (String.IsNullOrEmpty(unitText))
            {
                retVal = string.Empty;
            }
            else
            {
                retVal = unitText;

                // Replacement of geometric units            
                if (string.IsNullOrEmpty(geomUnit) == false)
                {
                    // The longer tokens are replaced first; otherwise the bare token would match
                    // inside them. Example: with geomUnit "µm", "GeomUnit2" becomes "µm²" and not
                    // "µm2".
                    retVal = retVal.Replace("GeomUnit4", geomUnit + "⁴");
                    retVal = retVal.Replace("GeomUnit3", geomUnit + "³");
                    retVal = retVal.Replace("GeomUnit2", geomUnit + "²");
                    retVal = retVal.Replace("GeomUnit", geomUnit);
                }

                // Replacement of intensity units
                if (string.IsNullOrEmpty(intensityUnit) == false)
                {
                    // Same longest-first order for intensity tokens. Example: "IntensityUnit2"
                    // with "Gray" becomes "Gray²".
                    retVal = retVal.Replace("IntensityUnit4", intensityUnit + "⁴");
                    retVal = retVal.Replace("IntensityUnit3", intensityUnit + "³");
                    retVal = retVal.Replace("IntensityUnit2", intensityUnit + "²");
                    retVal = retVal.Replace("IntensityUnit", intensityUnit);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Turns selected features into column descriptors: names get channel suffixes, expressions
        /// and return types are copied, and unit placeholders are resolved. Features with no
        /// expression are skipped, and so are hidden ones when onlyDisplayedFeatures is true.
        /// </summary>
        internal static FeatureDescriptorCollection GetFeatureDescriptorsFromHeaderString(SelectedFeatures features, Scaling scaling, IntensityUnits intensityUnits, bool onlyDisplayedFeatures)
        {
            // Defaults to "pixel" when no scaling is given; otherwise the X axis's formatted unit
            // text is used for both axes.
            string geomUnit = "pixel";
            if (scaling != null)
            {
                string geomUnitTemp = scaling[ImageDimension.X].FormattedValue.UnitText;
                geomUnit = geomUnitTemp;
            }
            // This variable is overwritten for every feature below, so no unit carries over from
            // one feature to the next.
            string intensityUnit = "Gray";

            var retVal = new FeatureDescriptorCollection();
            foreach (var featureInfo in features.Features)
            {
                var desc = new FeatureDescriptor();

                // Skip if expression for the feature wasn't found.
                // This can happen for the Intensity measurement for an image without
                // color channels.
                if (featureInfo.Expression == null || featureInfo.Expression.Length <= 0)
                {
                    // A skipped feature adds no descriptor, so descriptor indexes can differ from
                    // indexes in features.Features.
                    continue;
                }

                // Use feature only if it should NOT be suppressed
                if (onlyDisplayedFeatures == true && featureInfo.IsDisplayEnabled == false)
                {
                    continue;
                }

                desc.NameLocalized = featureInfo.NameLocalized;
                desc.Name = featureInfo.Name;

                // Replace feature name to include image channel or image channel and component
                if (featureInfo.HasImageChannel == true)
                {
                    // Example: a feature "Mean" on channel "C1" becomes "Mean_C1", or "Mean_C1R"
                    // when the component is "R".
                    string imageChannelTemp;
                    if (string.IsNullOrEmpty(featureInfo.ImageComponent) == true)
                    {
                        imageChannelTemp = string.Format("{0}", featureInfo.ImageChannelName);
                    }
                    else
                    {
                        imageChannelTemp = string.Format("{0}{1}", featureInfo.ImageChannelName, featureInfo.ImageComponent);
                    }

                    // Only Name gets the suffix; NameLocalized, which is used as the column
                    // caption, stays unchanged.
                    desc.Name = desc.Name + '_' + imageChannelTemp;
                }

                desc.Expression = featureInfo.Expression;
                desc.ReturnType = featureInfo.ReturnValueType;

                var channelName = featureInfo.ImageChannelName;
                // The channel's unit is taken from the intensity units map; a missing or unknown
                // channel falls back to "Gray".
                if (!string.IsNullOrEmpty(channelName) && intensityUnits.Units.ContainsKey(channelName))
                {
                    intensityUnit = intensityUnits.Units[channelName];
                    // A "Meter" intensity unit is shown as micrometres.
                    if (intensityUnit == "Meter")
                    {
                        intensityUnit = "µm";
                    }
                }
                else
                {
                    intensityUnit = "Gray";
                }

                // Replace unit descriptors by actual unit or engineering notation
                desc.Unit = ProcessUnitText(featureInfo.MeasureUnitText, geomUnit, intensityUnit);
                // Descriptors keep the order of the selected features, minus the skipped ones.
                retVal.Add(desc);
            }

            return retVal;
        }
        /// V2.2_Release
        private void MeasureTable(Regions2d regions, TableDocument dataTable, IExpressionProcessor procExpressionI)
        {
            // No regions means the rows are cleared and the columns are kept.
            if (regions == null)
            {
                dataTable.Rows.Clear();
                return;
            }

            var procExpressionEH = procExpressionI as ExpressionProcessorBase;
            // The method returns before any writer is attached if there is no processor or
            // Initialize fails.
            if (procExpressionI == null || procExpressionI.Initialize(this) == false)
            {
                return;
            }

            // One table writer is shared by all regions, and NextRow after each Calculate moves
            // output to a new row.
            var tableWriter = new FeatureWriterTableDocument(dataTable, false);
            procExpressionEH.FeatureWriter = tableWriter;

            bool enableChanged = false;
            // Events are suspended only while rows are written. The flag, initialized to false, is
            // passed back afterwards to restore the earlier state.
            dataTable.TableConfigView.LockEventHandling(true);
            dataTable.EnableEvents(false, ref enableChanged);

            // Rows follow the order of regions.Regions, one row per region.
            regions.Regions.ForEach(reg =>
            {
                procExpressionI.Calculate(reg);
                tableWriter.NextRow();
            });

            // Events are re-enabled before the writer is closed, and the rows collection is
            // refreshed last.
            dataTable.EnableEvents(enableChanged, ref enableChanged);
            tableWriter.Close();
            dataTable.TableConfigView.LockEventHandling(false);
            dataTable.TableConfigView.UpdateRowsCollection();
        }

        /// V2.2_Release
        private void MeasureTable(Regions2d regions, FeatureVectors featureVectors, IExpressionProcessor procExpressionI)
        {
            // No regions resets the vectors and still raises CollectionChanged, so listeners see
            // the empty state.
            if (regions == null)
            {
                featureVectors.Reset();
                featureVectors.RaiseCollectionChanged();
                return;
            }

            var procExpressionEH = procExpressionI as ExpressionProcessorBase;
            if (procExpressionI == null || procExpressionI.Initialize(this) == false)
            {
                return;
            }

            // Each region produces one feature vector; NextRow starts the next one.
            var tableWriter = new FeatureWriterFeatureVectors(featureVectors);
            procExpressionEH.FeatureWriter = tableWriter;

            regions.Regions.ForEach(reg =>
            {
                procExpressionI.Calculate(reg);
                tableWriter.NextRow();
            });

            // Raised once after all regions, not per row.
            featureVectors.RaiseCollectionChanged();
        }

        /// <summary>
        /// Static, so it serializes expression generation and template cloning across every
        /// Measure2d instance.
        /// </summary>
        private static readonly object lock1 = new object();

        /// <summary>
        /// Specific to Measure2D
        /// </summary>
        private Measure2dRegions measureRegions;
        /// <summary>
        /// Specific to Measure2D
        /// </summary>
        private Measure2dGeometric measureGeom;
        /// <summary>
        /// Owned by this object and created in the constructor; Geometric also holds a reference to
        /// it.
        /// </summary>
        private Measure2dImage measureImage;
        private Measure2dDraw measureDraw;
        /// <summary>
        /// Specific to Measure2D
        /// </summary>        
        private Measure2dIntensityCollection intensityCollection;
        /// <summary>
        /// Specific to Measure2D
        /// </summary>
        private Scaling scaling;
        /// <summary>
        /// Set by Dispose so that later calls do nothing.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// Specific to Measure2D
        /// </summary>
        private IntensityUnits intensityUnits;
        /// <summary>
        /// Specific to Measure2D
        /// </summary>
        private MeasureFrame measureFrame;
    }
}
