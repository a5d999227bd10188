/*
 * Finds Harris corners in an image and draws them as point markers in the image's metadata
 * graphics. PreExecuteOverride clears earlier results and picks a tiling mode from the image size.
 * Each tile then runs through ExecuteImageAccessor2dArray, which turns color input into Gray8, and
 * then Execute2d, which runs a fresh primitive and adds its corners, under a lock, to a dictionary
 * keyed by subset bounds. After all tiles, PostExecuteOverride trims each subset's corners to the
 * strongest ones, writes them into an Extension graphic layer of the matching metadata node and
 * raises one data-changed event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using Zenlelio.Micro;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    [FunctionAttribute("HarrisCornerDetector", "Use the Harris corner detector to find out the key points.")]
    public class HarrisCornerDetector : ImageProcessingFunction1In1Out
    {
        /// <summary>
        /// Corners gathered per subset bounds across all tiles of a run. HarrisCornerSets creates
        /// it lazily and each run clears it at the start, so the last run's results stay readable
        /// afterwards.
        /// </summary>
        private Dictionary<SubsetBounds, HarrisCornerSet> harrisCornerSets;
        /// <summary>
        /// Guards harrisCornerSets, because Execute2d may add corners from several tiles and takes
        /// this lock for each of them.
        /// </summary>
        private readonly object syncObject = new object();

        private double sigma = 1.3;
        private float threshold = 10;

        public HarrisCornerDetector()
        {
            TileMode = CyriTix.Primitives.Image2dTileMode.Line;
            // Upper bound that AddCornersAsGraphicsInImage uses when it trims each subset's corner
            // list.
            this.Maximum = 1000;
            InitializeMetaData();
        }

        #region Global Properties

        [FunctionProperty]
        public double Sigma
        {
            get { return sigma; }
            set { sigma = value; }
        }

        [FunctionProperty]
        public float Threshold
        {
            get { return threshold; }

            set { threshold = value; }
        }

        [FunctionProperty]
        public int Maximum
        {
            get;
            set;
        }

        /// <summary>
        /// Never returns null, because the dictionary is created on first read. Code in this class
        /// that must not create it reads the field instead.
        /// </summary>
        public Dictionary<SubsetBounds, HarrisCornerSet> HarrisCornerSets
        {
            get
            {
                if (this.harrisCornerSets == null)
                {
                    this.harrisCornerSets = new Dictionary<SubsetBounds, HarrisCornerSet>();
                }
                return harrisCornerSets;
            }
        }

        #endregion

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return this.GetPrimitive().SupportsInputPixelType(pixelType);
        }

        /// <summary>
        /// Each tile is given a border of 3 pixels in Repeat mode before the primitive runs.
        /// </summary>
        protected override CyriTix.Primitives.Image2dBorder GetBorder2d()
        {
            return new CyriTix.Primitives.Image2dBorder(3, CyriTix.Primitives.BorderMode.Repeat);
        }

        protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
        {
            // There is nothing to set up when there is no reference or when the output is the
            // input document itself.
            if (referenceImageDocument == null || outputImageDocument == referenceImageDocument)
            {
                return;
            }

            // The output holds the float corner response over the same bounds as the reference.
            outputImageDocument.Initialize(PixelType.Gray32Float, referenceImageDocument.Bounds);
        }

        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();
            // Reads the field so that a run doesn't create the dictionary just to clear it.
            // Without this clear, corners from the previous run would be merged with the new ones.
            if (this.harrisCornerSets != null)
            {
                this.harrisCornerSets.Clear();
            }

            // Images up to 2048 pixels on each side are processed untiled. Larger images are tiled
            // in stripes when at least as wide as tall, and in lines otherwise: 4000 x 1000 gives
            // Stripe, 1000 x 4000 gives Line, and 2048 x 2048 gives None.
            int maxSize = Math.Max(Input.Bounds.SizeX, Input.Bounds.SizeY);
            if (maxSize > 2048)
            {
                if (Input.Bounds.SizeX >= Input.Bounds.SizeY)
                {
                    TileMode = CyriTix.Primitives.Image2dTileMode.Stripe;
                }
                else
                {
                    TileMode = CyriTix.Primitives.Image2dTileMode.Line;
                }
            }
            else
            {
                TileMode = CyriTix.Primitives.Image2dTileMode.None;
            }
        }

        protected override void ExecuteImageAccessor2dArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // Color input is converted to Gray8 in a standalone accessor with the same bounds.
            // That accessor replaces the first array entry, so the base call and Execute2d see the
            // gray image.
            if (PixelHelper.GetIsColor(inputImageAccessorArray[0].PixelType))
            {
                PixelType changePixelType = PixelType.Gray8;
                ChangePixelType changeType = new ChangePixelType();
                changeType.Input = inputImageAccessorArray[0];
                changeType.Output = ImageAccessor.CreateStandaloneInstance(inputImageAccessorArray[0].Bounds, changePixelType);
                changeType.PixelType = changePixelType;
                RunSubFunction(changeType);
                inputImageAccessorArray[0] = changeType.Output as ImageAccessor;
            }

            base.ExecuteImageAccessor2dArray(inputImageAccessorArray, outputImageAccessorArray);
        }

        protected override void Execute2d(CyriTix.Primitives.Image2d input2d, CyriTix.Primitives.Image2d output2d, TileContext tileContext)
        {
            // The output tile is set up as float and zeroed, so pixels the primitive doesn't write
            // hold 0.
            output2d.InitializeFrom(input2d, CyriTix.Primitives.Image2dInitializeModes.Extent, PixelType.Gray32Float);
            output2d.Clear(0f);
            // GetPrimitive returns a new primitive on each call, so every tile gets its own
            // instance and the properties set here don't reach other tiles.
            HarrisCornerDetectorPrimitive primitive = (HarrisCornerDetectorPrimitive)GetPrimitive();
            primitive.Threshold = this.Threshold;
            primitive.Sigma = this.Sigma;
            primitive.ExecuteSite = this.ExecuteSite;
            primitive.Execute(input2d, output2d);
            // ExecuteSite is attached only for the run and is cleared before the corners are read.
            primitive.ExecuteSite = null;
            GetCornersFromPrimitive(primitive);
        }

        protected CyriTix.Primitives.ImageProcessingPrimitive GetPrimitive()
        {
            return new HarrisCornerDetectorPrimitive();
        }

        protected override void PostExecuteOverride()
        {
            base.PostExecuteOverride();
            // After a failed run nothing is drawn, although any corners already gathered stay in
            // the dictionary.
            if (this.LastError != null)
            {
                return;
            }
            this.AddCornersAsGraphicsInImage(this.Input as ImageDocument);
        }

        private void InitializeMetaData()
        {
            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Sigma", new RangeMetadata(0.4, 100, 0.01), 1.3));
            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Threshold", new RangeMetadata(0, 100000, 0.5), 100.0));
            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Maximum", new RangeMetadata(1, 100000, 1), 1000));
        }

        /// <summary>
        /// Takes the lock before touching the shared dictionary, then keys the corners by the
        /// bounds of CurrentImageAccessor.
        /// </summary>
        private void GetCornersFromPrimitive(HarrisCornerDetectorPrimitive primitive)
        {
            if (primitive == null)
            {
                return;
            }

            lock (this.syncObject)
            {
                this.GetCornersFromPrimitive(this.CurrentImageAccessor, primitive);
            }
        }

        /// <summary>
        /// Handles each subset that has corners in turn. Its list is sorted ascending by
        /// EigenValue, then read back from the end so the strongest come first, and the read stops
        /// once the counter reaches Maximum. The kept list is stored back into the set and drawn.
        /// The data-changed event is raised once, and only if some subset had corners.
        /// </summary>
        private void AddCornersAsGraphicsInImage(ImageDocument imageDocument)
        {
            if (this.harrisCornerSets == null)
            {
                return;
            }
            bool changed = false;
            foreach (SubsetBounds bounds in this.HarrisCornerSets.Keys)
            {
                HarrisCornerSet cornerSet = this.HarrisCornerSets[bounds];
                if (cornerSet.HarrisCorners != null && cornerSet.HarrisCorners.Count > 0)
                {
                    changed = true;
                    // HarrisCorner.CompareTo orders by EigenValue, so after this sort the
                    // strongest corners sit at the end.
                    cornerSet.HarrisCorners.Sort();
                    //only select some points
                    var points = new List<HarrisCorner>();
                    var pointss = new List<System.Windows.Point>();
                    int i = 0;
                    for (int n = cornerSet.HarrisCorners.Count - 1; n >= 0; n--)
                    {
                        points.Add(cornerSet.HarrisCorners[n]);
                        pointss.Add(cornerSet.HarrisCorners[n].Position);
                        i++;
                        if (i >= this.Maximum)
                        {
                            break;
                        }
                    }
                    // The set now holds only the kept corners, in descending EigenValue order.
                    cornerSet.HarrisCorners = points;

                    this.AddCornersAsGraphicsInSubsetLayers(imageDocument, bounds, pointss);
                }
            }//end of foreach

            if (changed && imageDocument != null)
            {
                imageDocument.RaiseDataChanged(new DataChangedEventArgs(DataChangeHints.ImageData));
            }
        }

        private void GetCornersFromPrimitive(ImageAccessor imageAccessor, HarrisCornerDetectorPrimitive primitive)
        {
            if (imageAccessor == null || primitive == null)
            {
                return;
            }
            // Tiles that share the same subset bounds pool their corners into one set. A new set
            // gets its own copy of the primitive's list and a clone of the bounds as OwnerBounds.
            SubsetBounds subSetBounds = imageAccessor.Bounds;

            if (!this.HarrisCornerSets.ContainsKey(subSetBounds))
            {
                HarrisCornerSet cornerSet = new HarrisCornerSet();
                this.HarrisCornerSets[subSetBounds] = cornerSet;
                cornerSet.OwnerBounds = subSetBounds.Clone();
                cornerSet.HarrisCorners = new List<HarrisCorner>(primitive.HarrisCorners);
            }
            else
            {
                HarrisCornerSet cornerSet = this.HarrisCornerSets[subSetBounds];
                cornerSet.HarrisCorners.AddRange(primitive.HarrisCorners);
            }
        }

        private void AddCornersAsGraphicsInSubsetLayers(IImageContainer imageDocument, SubsetBounds subsetBounds, IEnumerable<System.Windows.Point> corners)
        {
            if (imageDocument == null || corners == null)
            {
                return;
            }

            // Only metadata nodes whose subset matches the bounds exactly are used. If none exist,
            // a new node with an Extension layer is added to the document and receives a new
            // marker element.
            ImageMetadataNodeCollection metadataNodeList = imageDocument.Metadata.MetadataNodes.GetExactSubset(subsetBounds);
            if (metadataNodeList.Count == 0)
            {
                ImageMetadataNode subsetMetadataNode = new ImageMetadataNode(subsetBounds);
                var subsetGraphicLayer = subsetMetadataNode.Layers.EnsureLayer(GraphicLayerUsage.Extension);
                imageDocument.Metadata.MetadataNodes.Add(subsetMetadataNode);
                metadataNodeList.Add(subsetMetadataNode);
                this.AddGraphicElement(subsetGraphicLayer, corners);
                return;
            }

            // Otherwise the Extension layers of all matching nodes are gathered, and every element
            // named "HarrisCorner" in them has the new points appended.
            GraphicLayerCollection graphicLayerList = new GraphicLayerCollection();
            foreach(ImageMetadataNode metadataNode in metadataNodeList)
            {
                if(metadataNode.HasLayers)
                   graphicLayerList.Merge(metadataNode.Layers.FindLayers(GraphicLayerUsage.Extension.ToString()));
            }
            {
                bool found = false;
                foreach (GraphicLayer layer in graphicLayerList)
                {
                    // The name set in AddGraphicElement is how earlier markers are found again.
                    // Changing it on either side would make each run add a new element instead of
                    // appending to the old one.
                    EventsGraphics EventsGraphicsItem = layer.Elements.FindName("HarrisCorner") as EventsGraphics;
                    if (EventsGraphicsItem != null)
                    {
                        foreach (var corner in corners) EventsGraphicsItem.Points.Add(corner);
                        found = true;
                    }
                }
                {

                    if (!found)
                    {
                        // When no marker exists yet, the new element goes into the first gathered
                        // layer. If no matching node had such a layer, an Extension layer is
                        // ensured on the first matching node and used instead.
                        var graphicLayerToAdd = (graphicLayerList.Count > 0 ? graphicLayerList[0] : metadataNodeList[0].Layers.EnsureLayer(GraphicLayerUsage.Extension));
                        this.AddGraphicElement(graphicLayerToAdd, corners);
                    }
                }
               
            }

        }

        private void AddGraphicElement(GraphicLayer layer, IEnumerable<System.Windows.Point> corners)
        {
            // Markers are drawn with a stroke thickness of 1 that doesn't scale when the image is
            // zoomed.
            EventsGraphics HarrisCornerGraphicsElement = new EventsGraphics();
            HarrisCornerGraphicsElement.Name = "HarrisCorner";
            HarrisCornerGraphicsElement.Points = new ObservablePointCollection(corners);
            HarrisCornerGraphicsElement.StrokeThickness = 1.0;
            HarrisCornerGraphicsElement.StrokeZoomWithImage = false;
            // Events of the element collection are held back while the element is added.
            // AddCornersAsGraphicsInImage raises one data-changed event for the document
            // afterwards.
            layer.Elements.FreezeEvents(true);
            layer.Elements.Add(HarrisCornerGraphicsElement);
            layer.Elements.FreezeEvents(false);
        }
    }
}
