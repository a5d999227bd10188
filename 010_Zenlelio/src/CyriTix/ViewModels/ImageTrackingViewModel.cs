/*
 * Builds intensity-over-time curves per marked object in a time-series image. Annotation elements
 * are grouped by ClassId across all time points, and each class gets a slot index. The channel-1,
 * channel-2 and ratio graph lists hold one GraphDefinition per slot at that index.
 * UpdateTrackingData rebuilds everything in a fixed order (group, create channel graphs, derive
 * ratios, compute maxima) and runs on every activation. Between rebuilds, overlay events patch the
 * lists in place: edited elements are re-measured, newly drawn classes get appended slots and
 * deleted classes have their curves emptied. In-place edits keep the same list references, so each
 * of these paths raises the three list notifications itself.
 */
using System;
using Zenlelio.Micro;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Reflection;

namespace CyriTix.ViewModels
{
    [DataContextEntry("ImageTrackingViewModel")]
    public class ImageTrackingViewModel : Image2dViewModel
    {
        private double maxTime;
        private double maxIntensity;
        private double channel1MaxIntensity;
        private double channel2MaxIntensity;
        private double maxRatio;

        private GraphStyle selectedGraphStyle;
        private bool normalizeX;
        private bool normalizeY;
        private bool logX;
        private bool logY;

        /// <summary>
        /// The display toggles start enabled, and their setters raise PropertyChanged on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        private bool isNodesEnabled = true;
        private bool isPlaneEnabled = true;
        private bool isGridEnabled = true;
        private bool isScaleEnabled = true;

        private List<GraphDefinition> channel1GraphDefinitions;
        private List<GraphDefinition> channel2GraphDefinitions;
        private List<GraphDefinition> ratioGraphDefinitions;
        /// <summary>
        /// Changing this through FeatureName triggers a full rebuild of all curves.
        /// </summary>
        private string featureName = "Mean";
        private List<string> featureNames = new List<string> { "Mean" };
        /// <summary>
        /// Maps a ClassId to every annotation element carrying it across all time points; the key
        /// set decides which classes get curves.
        /// </summary>
        private Dictionary<int, GraphicElementCollection> elementClassDir = new Dictionary<int, GraphicElementCollection>();
        /// <summary>
        /// Maps a ClassId to its slot index in the three graph lists, which must stay aligned on
        /// these indices.
        /// </summary>
        private Dictionary<int, int> classDir = new Dictionary<int, int>();

        public ImageTrackingViewModel()
        {
            // The handler keeps the graph lists in step with overlay edits between full rebuilds.
            Overlay.PropertyChanged += OnOverlayPropertyChanged;
        }

        /// <summary>
        /// The getter never returns null: a null field, as left by UpdateTrackingData, is replaced
        /// by an empty list on first read, so callers can count and index without checks. The
        /// setter notifies only when the list reference changes, and the other two list properties
        /// follow the same pattern.
        /// </summary>
        public List<GraphDefinition> Channel1GraphDefinitions
        {
            get
            {
                if (channel1GraphDefinitions == null)
                {
                    channel1GraphDefinitions = new List<GraphDefinition>();
                }
                return channel1GraphDefinitions;
            }
            set { if (channel1GraphDefinitions != value) { channel1GraphDefinitions = value; OnPropertyChanged("Channel1GraphDefinitions"); } }
        }
            

        public List<GraphDefinition> Channel2GraphDefinitions
        {
            get
            {
                if (channel2GraphDefinitions == null)
                {
                    channel2GraphDefinitions = new List<GraphDefinition>();
                }
                return channel2GraphDefinitions;
            }
            set { if (channel2GraphDefinitions != value) { channel2GraphDefinitions = value; OnPropertyChanged("Channel2GraphDefinitions"); } }
        }
        
        public List<GraphDefinition> RatioGraphDefinitions
        {
            get
            {
                if (ratioGraphDefinitions == null)
                {
                    ratioGraphDefinitions = new List<GraphDefinition>();
                }
                return ratioGraphDefinitions;
            }
            set { if (ratioGraphDefinitions != value) { ratioGraphDefinitions = value; OnPropertyChanged("RatioGraphDefinitions"); } }
        }

        /// <summary>
        /// A different name rebuilds all curves synchronously before notifying, so listeners
        /// reacting to FeatureName already see the new data.
        /// </summary>
        public string FeatureName
        {
            get { return featureName; }
            set
            {
                if (featureName != value)
                {
                    featureName = value;
                    featureNames = new List<string> { featureName };
                    UpdateTrackingData();
                    OnPropertyChanged("FeatureName");
                }
            }
        }

        public double MaxTime
        {
            get { return maxTime; }
            set
            {
                if (maxTime != value)
                {
                    maxTime = value;
                    OnPropertyChanged("MaxTime");
                    OnPropertyChanged("GridlinesStepSizeTime");
                }
            }
        }

        public double MaxIntensity
        {
            get { return maxIntensity; }
            set
            {
                if (maxIntensity != value)
                {
                    maxIntensity = value;
                    OnPropertyChanged("MaxIntensity");
                    OnPropertyChanged("GridlinesStepSizeIntensity");
                }
            }
        }

        public double Channel1MaxIntensity
        {
            get { return channel1MaxIntensity; }
            set { if (channel1MaxIntensity != value) { channel1MaxIntensity = value; OnPropertyChanged("Channel1MaxIntensity"); } }
        }

        public double Channel2MaxIntensity
        {
            get { return channel2MaxIntensity; }
            set { if (channel2MaxIntensity != value) { channel2MaxIntensity = value; OnPropertyChanged("Channel2MaxIntensity"); } }
        }

        public double MaxRatio
        {
            get { return maxRatio; }
            set
            {
                if (maxRatio != value)
                {
                    maxRatio = value;
                    OnPropertyChanged("MaxRatio");
                    OnPropertyChanged("GridlinesStepSizeRatio");
                }
            }
        }

        public GraphStyle SelectedGraphStyle
        {
            get { return selectedGraphStyle; }
            set
            {
                selectedGraphStyle = value;
                OnPropertyChanged("SelectedGraphStyle");
            }
        }

        /// <summary>
        /// One decade below MaxTime's order of magnitude. MaxTime 250 gives floor(2.39) - 1 = 1, so
        /// the step is 10. Any MaxTime below 10 gives a fractional power, which the int cast turns
        /// into 0.
        /// </summary>
        public int GridlinesStepSizeTime
        {
            get { return (int)Math.Pow(10, (int)(Math.Floor(Math.Log10(MaxTime)) - 1)); }
        }

        /// <summary>
        /// Same rule as the time step: MaxIntensity 4000 gives floor(3.6) - 1 = 2, so the step is
        /// 100.
        /// </summary>
        public int GridlinesStepSizeIntensity
        {
            get { return (int)Math.Pow(10, (int)(Math.Floor(Math.Log10(MaxIntensity)) - 1)); }
        }

        /// <summary>
        /// Uses powers of two, because ratios cluster near 1. MaxRatio 5 gives floor(log2 5 = 2.32)
        /// - 1 = 1, so the step is 2.
        /// </summary>
        public int GridlinesStepSizeRatio
        {
            get { return (int)Math.Pow(2, (int)(Math.Floor(Math.Log(MaxRatio, 2)) - 1)); }
        }

        /// <summary>
        /// Unlike the Max setters, the axis option setters raise PropertyChanged on every
        /// assignment.
        /// </summary>
        public bool NormalizeX
        {
            get { return normalizeX; }
            set
            {
                normalizeX = value;
                OnPropertyChanged("NormalizeX");
            }
        }

        public bool NormalizeY
        {
            get { return normalizeY; }
            set
            {
                normalizeY = value;
                OnPropertyChanged("NormalizeY");
            }
        }

        public bool LogX
        {
            get { return logX; }
            set
            {
                logX = value;
                OnPropertyChanged("LogX");
            }
        }

        public bool LogY
        {
            get { return logY; }
            set
            {
                logY = value;
                OnPropertyChanged("LogY");
            }
        }

        public bool IsNodesEnabled
        {
            get { return isNodesEnabled; }
            set { isNodesEnabled = value; OnPropertyChanged("IsNodesEnabled"); }
        }

        public bool IsPlaneEnabled
        {
            get { return isPlaneEnabled; }
            set { isPlaneEnabled = value; OnPropertyChanged("IsPlaneEnabled"); }
        }

        public bool IsGridEnabled
        {
            get { return isGridEnabled; }
            set { isGridEnabled = value; OnPropertyChanged("IsGridEnabled"); }
        }

        public bool IsScaleEnabled
        {
            get { return isScaleEnabled; }
            set { isScaleEnabled = value; OnPropertyChanged("IsScaleEnabled"); }
        }

        public string TimeHeader
        {
            get
            {
                return Localizer.Instance.GetString("ImageTrackingViewControl_TimeHeader", "Time");
            }
        }

        public string IntensityHeader
        {
            get
            {
                return Localizer.Instance.GetString("ImageTrackingViewControl_IntensityHeader", "Intensity");
            }
        }

        public string RatioHeader
        {
            get
            {
                return Localizer.Instance.GetString("ImageTrackingViewControl_RatioHeader", "Ratio");
            }
        }

        /// <summary>
        /// Full rebuild of the grouping, the curves and the axis maxima from the current document
        /// and its annotation layers.
        /// </summary>
        public void UpdateTrackingData()
        {
            using (new TimingSection(typeof(ImageTrackingViewModel), 1, "UpdateTrackingData", "Tracking"))
            {
                // Setting null raises the change notifications. The getters then hand out fresh
                // empty lists, which the steps below fill or replace.
                Channel1GraphDefinitions = null;
                Channel2GraphDefinitions = null;
                RatioGraphDefinitions = null;
                // Grouping must come first: the channel step sizes its lists from
                // elementClassDir's keys, and the ratio step reads the channel lists.
                elementClassDir.Clear();
                classDir.Clear();
                GetGraphicElements();
                CreateChannelGraphDefinitions();
                CreateRatioGraphDefintions();
                ComputeMaxima();
            }
        }

        /// <summary>
        /// Replaces the base behaviour entirely, since base.OnActivated is not called; every
        /// activation triggers a full rebuild.
        /// </summary>
        protected override void OnActivated()
        {
            UpdateTrackingData();
        }

        /// <summary>
        /// Takes the largest Y over all points of all graphs, starting from 0. Null input, empty
        /// input or all-negative values therefore yield 0. Graphs with Y values {3, 7} and {5} give
        /// 7.
        /// </summary>
        private static double ComputeMaximum(IList<GraphDefinition> graphDefinitions)
        {
            if (graphDefinitions == null)
            {
                return 0;
            }

            double maxIntensity = 0;
            for (int i = 0; i < graphDefinitions.Count; i++)
            {
                PointCollection points = graphDefinitions[i].Points;
                for (int j = 0; j < points.Count; j++)
                {
                    maxIntensity = (maxIntensity > points[j].Y) ? maxIntensity : points[j].Y;
                }
            }
            return maxIntensity;
        }

        /// <summary>
        /// Builds ratio graphs only when both channel lists are non-empty and equally long.
        /// Otherwise RatioGraphDefinitions keeps what UpdateTrackingData left, an empty list. Each
        /// ratio curve reuses channel 1's brush, so matching curves share a colour.
        /// </summary>
        private void CreateRatioGraphDefintions()
        {
            using (new TimingSection(typeof(ImageTrackingViewModel), 2, "CreateRatioGraphDefintions", "Tracking"))
            {
                if (channel1GraphDefinitions != null && channel2GraphDefinitions != null &&
                    channel1GraphDefinitions.Count > 0 && channel1GraphDefinitions.Count == channel2GraphDefinitions.Count)
                {
                    List<GraphDefinition> ratioGraphDefinitions = new List<GraphDefinition>();
                    for (int i = 0; i < channel1GraphDefinitions.Count; i++)
                    {
                        GraphDefinition ratioGraphDefinition = new GraphDefinition();
                        PointCollection channel1GraphPoints = channel1GraphDefinitions[i].Points;
                        PointCollection channel2GraphPoints = channel2GraphDefinitions[i].Points;
                        // Walks channel 1's point count, so each channel-2 curve must hold at
                        // least as many points as its channel-1 partner.
                        for (int j = 0; j < channel1GraphPoints.Count; j++)
                        {
                            // X comes from channel 1 and Y defaults to 0. A zero channel-2 value
                            // therefore gives 0 rather than an infinite or NaN ratio; otherwise,
                            // for example, 120 / 40 gives 3.
                            Point ratioPoint = new Point(channel1GraphPoints[j].X, 0);
                            if (channel2GraphPoints[j].Y != 0)
                            {
                                ratioPoint.Y = channel1GraphPoints[j].Y / channel2GraphPoints[j].Y;
                            }
                            ratioGraphDefinition.Points.Add(ratioPoint);
                        }
                        ratioGraphDefinition.LineBrush = channel1GraphDefinitions[i].LineBrush;
                        ratioGraphDefinitions.Add(ratioGraphDefinition);
                    }
                    // Assigned as a new list so the setter's reference check raises the
                    // notification.
                    RatioGraphDefinitions = ratioGraphDefinitions;
                }
            }
        }

        /// <summary>
        /// Each channel maximum is zeroed first because the setters notify only on change. A
        /// recomputed maximum equal to the old one, such as 5 again, still produces notifications
        /// (unless it is 0). MaxRatio is not reset, so it notifies only when it changes.
        /// </summary>
        private void ComputeMaxima()
        {
            Channel1MaxIntensity = 0;
            Channel1MaxIntensity = ComputeMaximum(channel1GraphDefinitions);
            Channel2MaxIntensity = 0;
            Channel2MaxIntensity = ComputeMaximum(channel2GraphDefinitions);
            MaxIntensity = Math.Max(Channel1MaxIntensity, Channel2MaxIntensity);
            MaxRatio = ComputeMaximum(ratioGraphDefinitions);
            
            // MaxTime ends as the last point's X of the last non-empty channel-1 graph in list
            // order, not the largest X overall: slots ending at X 49 and X 20 give 20. If every
            // graph is empty, MaxTime keeps its previous value.
            if (Channel1GraphDefinitions.Count > 0)
            {
                foreach (var graphDefinition in Channel1GraphDefinitions)
                {
                    if (graphDefinition.Points.Count > 0)
                    {
                        MaxTime = graphDefinition.Points[graphDefinition.Points.Count - 1].X;
                    }
                }
            }
            else
            {
                MaxTime = 0;
            }
        }

        /// <summary>
        /// Translates overlay property names into incremental graph updates; any other property
        /// name is ignored.
        /// </summary>
        private void OnOverlayPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ChangedElements":
                    {
                        var doc = Data as ImageDocument;
                        var bounds = doc.Bounds;
                        // startT comes from the currently shown accessor, while sizeT is the
                        // document's whole time count. sizeT is passed on as the exclusive end
                        // index, not as a length.
                        int startT = CurrentImageAccessor.Bounds.StartT;
                        int sizeT = bounds.SizeT;
                        // Without a subset overlay, edited elements are re-measured from the first
                        // time point.
                        if (!Overlay.SubsetOverlayViewModel.IsSubsetOverlayEnabled)
                        {
                            startT = 0;
                        }

                        RecomputeFeature(Overlay.ChangedElements, startT, sizeT);
                        ComputeMaxima();
                        // The curves were changed in place, so no setter fired; these
                        // notifications make the bound graphs redraw.
                        OnPropertyChanged("Channel1GraphDefinitions");
                        OnPropertyChanged("Channel2GraphDefinitions");
                        OnPropertyChanged("RatioGraphDefinitions");
                    }
                    break;
                case "ElementsCollectionAdd":
                case "NewGraphicElementDrawn":
                    // Both event names are acted on only while the overlay reports a newly drawn
                    // element.
                    if (Overlay.NewGraphicElementDrawn)
                    {
                        AddNewGraphDefinitions();
                    }
                    break;
                case "ElementsCollectionRemove":
                    RemoveGraphDefinitions();
                    break;
            }
        }

        /// <summary>
        /// Handles each active-layer element whose ClassId has no group yet: it collects that class
        /// across all time points and appends one slot to each graph list. Elements of known
        /// classes are ignored. Several elements of the same new class add only one slot, because
        /// the first one registers the key.
        /// </summary>
        private void AddNewGraphDefinitions()
        {
            foreach (GraphicElement element in Overlay.ActiveLayer.Elements)
            {
                int classId = -1;
                // Key lookup by linear scan; -1 marks a ClassId with no group.
                foreach (int key in elementClassDir.Keys)
                {
                    if (element.ClassId == key)
                    {
                        classId = key;
                        break;
                    }
                }

                if (classId == -1)
                {
                    GetGraphicElements(element.ClassId);
                    CreateChannelGraphDefinitions(element.ClassId);
                }
            }
            ComputeMaxima();
            OnPropertyChanged("Channel1GraphDefinitions");
            OnPropertyChanged("Channel2GraphDefinitions");
            OnPropertyChanged("RatioGraphDefinitions");
        }

        /// <summary>
        /// A class is dropped when no element on the active layer still carries its ClassId. Its
        /// curves are emptied rather than removed from the lists, so the slot indices classDir
        /// holds for the other classes stay valid.
        /// </summary>
        private void RemoveGraphDefinitions()
        {
            List<int> classIdsToRemove = new List<int>();
            foreach (int key in elementClassDir.Keys)
            {
                bool remove = true;
                foreach (GraphicElement element2 in Overlay.ActiveLayer.Elements)
                {
                    if (element2.ClassId == key)
                    {
                        remove = false;
                        break;
                    }
                }

                if (remove)
                {
                    classIdsToRemove.Add(key);
                    // Relies on classDir having an entry for every elementClassDir key and on the
                    // channel-1 list reaching that index; the other two lists may be shorter.
                    int index = classDir[key];
                    channel1GraphDefinitions[index].Points.Clear();
                    if (index < Channel2GraphDefinitions.Count) Channel2GraphDefinitions[index].Points.Clear();
                    if (index < RatioGraphDefinitions.Count) RatioGraphDefinitions[index].Points.Clear();
                }
            }

            // Maxima are recomputed after the clears so the emptied curves no longer count.
            ComputeMaxima();
            // Keys are removed only after enumeration ends, since changing a Dictionary while
            // enumerating its Keys throws InvalidOperationException.
            foreach (int classId in classIdsToRemove)
            {
                elementClassDir.Remove(classId);
                classDir.Remove(classId);
            }

            OnPropertyChanged("Channel1GraphDefinitions");
            OnPropertyChanged("Channel2GraphDefinitions");
            OnPropertyChanged("RatioGraphDefinitions");
        }

        /// <summary>
        /// Re-measures the given elements at time points startT up to but not including endT, on
        /// channel 0 first and then channel 1. Values go into the curve slot of each element's
        /// class, and elements whose class has no slot are skipped. A point is appended when the
        /// curve holds i points or fewer and is overwritten at index i otherwise, so curve
        /// positions track time indices. Returns early for null elements, a non-image document or
        /// invalid T bounds.
        /// </summary>
        private void RecomputeFeature(GraphicElementCollection elements, int startT, int endT)
        {
            if (elements == null)
            {
                return;
            }
            using (new TimingSection(typeof(ImageTrackingViewModel), 3, "RecomputeFeature", "Tracking"))
            {
                var doc = Data as ImageDocument;
                if (doc != null)
                {
                    var bounds = doc.Bounds.Clone();
                    if (!bounds.ValidT)
                    {
                        return;
                    }

                    // Each accessor below covers exactly one channel and one time point.
                    bounds.StartC = 0;
                    bounds.SizeC = 1;

                    for (int i = startT; i < endT; i++)
                    {
                        bounds.StartT = i;
                        bounds.SizeT = 1;

                        ImageAccessor imageAccessor = doc.CreateAccessor(bounds);

                        foreach (GraphicElement element in elements)
                        {
                            int elementId = element.ClassId;
                            if (!classDir.ContainsKey(elementId)) continue;
                            int index = classDir[elementId];

                            IList<object> featureValues = ComputeFeature(imageAccessor, element);
                            if (featureValues != null)
                            {
                                // The first feature value is taken as the intensity. It must be a
                                // boxed double, otherwise the cast throws InvalidCastException.
                                double intensity = (double)featureValues[0];
                                if (Channel1GraphDefinitions[index].Points.Count <= i)
                                {
                                    Channel1GraphDefinitions[index].Points.Add(new Point(i, intensity));
                                }
                                else
                                {
                                    Channel1GraphDefinitions[index].Points[i] = new Point(i, intensity);
                                }
                            }
                        }
                    }

                    bounds.StartC = 1;
                    bounds.SizeC = 1;

                    for (int i = startT; i < endT; i++)
                    {
                        bounds.StartT = i;
                        bounds.SizeT = 1;

                        ImageAccessor imageAccessor = doc.CreateAccessor(bounds);

                        foreach (GraphicElement element in elements)
                        {
                            int elementId = element.ClassId;
                            if (!classDir.ContainsKey(elementId)) continue;
                            int index = classDir[elementId];

                            IList<object> featureValues = ComputeFeature(imageAccessor, element);
                            if (featureValues != null)
                            {
                                double intensity = (double)featureValues[0];
                                if (Channel2GraphDefinitions[index].Points.Count <= i)
                                {
                                    Channel2GraphDefinitions[index].Points.Add(new Point(i, intensity));
                                }
                                else
                                {
                                    Channel2GraphDefinitions[index].Points[i] = new Point(i, intensity);
                                }
                            }
                        }
                    }

                    // Ratios are refreshed only for classes whose slot exists and whose channel-2
                    // curve holds at least endT points. With startT 0 and endT 50, for
                    // example, a 50-point curve qualifies. A zero channel-2 value yields a ratio
                    // of 0.
                    foreach (GraphicElement element in elements)
                    {
                        int elementId = element.ClassId;
                        if (!classDir.ContainsKey(elementId)) continue;
                        int index = classDir[elementId];
                        if (index >= Channel2GraphDefinitions.Count) continue;
                        if (Channel2GraphDefinitions[index].Points.Count < endT) continue;

                        for (int i = startT; i < endT; i++)
                        {
                            double d = Channel2GraphDefinitions[index].Points[i].Y;
                            double ratio = (d == 0) ? 0 : (Channel1GraphDefinitions[index].Points[i].Y / d);

                            if (RatioGraphDefinitions[index].Points.Count <= i)
                            {
                                RatioGraphDefinitions[index].Points.Add(new Point(i, ratio));
                            }
                            else
                            {
                                RatioGraphDefinitions[index].Points[i] = new Point(i, ratio);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-measures one element at a single time point and overwrites that point in its class's
        /// curves, so each curve must already hold an entry at index currentT. Returns unchanged if
        /// the element's class has no group or its slot lies beyond the channel-1 list.
        /// </summary>
        private void RecomputeFeature(GraphicElement element, int currentT)
        {
            if (elementClassDir == null)
            {
                GetGraphicElements();
            }

            int elementId = -1;
            foreach (int key in elementClassDir.Keys)
            {
                if (key == element.ClassId)
                {
                    elementId = key;
                    break;
                }
            }

            if (elementId == -1) return;
            int index = classDir[elementId];
            if (index >= Channel1GraphDefinitions.Count) return;

            var doc = Data as ImageDocument;
            if (doc != null)
            {
                var bounds = doc.Bounds.Clone();
                bounds.StartT = currentT;
                bounds.SizeT = 1;

                bounds.StartC = 0;
                bounds.SizeC = 1;
                ImageAccessor imageAccessor = doc.CreateAccessor(bounds);

                IList<object> featureValues = ComputeFeature(imageAccessor, element);
                
                if (featureValues != null)
                {
                    double intensity = (double)featureValues[0];
                    Channel1GraphDefinitions[index].Points[currentT] = new Point(currentT, intensity);
                }

                bounds.StartC = 1;
                bounds.SizeC = 1;
                imageAccessor = doc.CreateAccessor(bounds);
                
                featureValues = ComputeFeature(imageAccessor, element);
                
                if (featureValues != null)
                {
                    double intensity = (double)featureValues[0];
                    Channel2GraphDefinitions[index].Points[currentT] = new Point(currentT, intensity);
                }
                
                // featureValues here is channel 2's result. The ratio is rewritten only when
                // channel 2 produced a non-zero value; otherwise the earlier ratio point stays.
                if (featureValues != null && Channel2GraphDefinitions[index].Points[currentT].Y != 0)
                {
                    RatioGraphDefinitions[index].Points[currentT] = new Point(
                        Channel1GraphDefinitions[index].Points[currentT].X,
                        Channel1GraphDefinitions[index].Points[currentT].Y / Channel2GraphDefinitions[index].Points[currentT].Y);
                }
            }
        }

        /// <summary>
        /// Ensures a class has a slot and that all three graph lists are long enough to hold it,
        /// appending one GraphDefinition per list where needed. Returns without change for a
        /// non-image document.
        /// </summary>
        private void CreateChannelGraphDefinitions(int classId)
        {
            var doc = Data as ImageDocument;
            if (doc == null)
            {
                return;
            }

            if (!classDir.ContainsKey(classId))
            {
                // The key count is read before the new key is stored, so the first class gets 0
                // and a new class after classes 0 to 2 gets 3.
                classDir[classId] = classDir.Keys.Count;
            }
            int index = classDir[classId];
            // At most one entry is appended per list, so index must not exceed the list's current
            // length.
            if (Channel1GraphDefinitions.Count <= index)
            {
                channel1GraphDefinitions.Add(new GraphDefinition());
            }

            if (Channel2GraphDefinitions.Count <= index)
            {
                Channel2GraphDefinitions.Add(new GraphDefinition());
            }

            if (RatioGraphDefinitions.Count <= index)
            {
                RatioGraphDefinitions.Add(new GraphDefinition());
            }

            var bounds = doc.Bounds.Clone();
            int sizeT = bounds.ValidT ? doc.Bounds.SizeT : 0;

            for (int i = 0; i < sizeT; i++)
            {
                if (elementClassDir.ContainsKey(classId)
                    && elementClassDir[classId].Count >= 1 && i < elementClassDir[classId].Count)
                {
                    GraphicElement element = elementClassDir[classId][i];

                    bounds.StartT = i;
                    bounds.SizeT = 1;

                    bounds.StartC = 0;
                    bounds.SizeC = 1;
                    doc.CreateAccessor(bounds);

                    bounds.StartC = 0;
                    bounds.SizeC = 1;
                    doc.CreateAccessor(bounds);
                }
            }
        }

        /// <summary>
        /// Collects the elements of one ClassId from every annotation layer at every time point and
        /// appends them to that class's group. If the class is new, its group and slot index are
        /// created first.
        /// </summary>
        private void GetGraphicElements(int classId)
        {
            var doc = Data as ImageDocument;
            if (doc != null)
            {
                if (!elementClassDir.ContainsKey(classId))
                {
                    elementClassDir[classId] = new GraphicElementCollection();
                    classDir[classId] = Channel1GraphDefinitions.Count;
                }

                var bounds = doc.Bounds.Clone();
                // Without valid T bounds there are no time points, so only the empty group and its
                // slot are created.
                int sizeT = bounds.ValidT ? doc.Bounds.SizeT : 0;

                for (int i = 0; i < sizeT; i++)
                {
                    bounds.StartT = i;
                    bounds.SizeT = 1;

                    ImageAccessor imageAccessor = doc.CreateAccessor(bounds);
                    GraphicLayerCollection layers = Overlay.GetLayersFromImageAccessor(imageAccessor);
                    GraphicLayerCollection annotations = layers.FindLayers(GraphicLayerUsage.Annotation.ToString());
                    foreach (GraphicLayer layer in annotations)
                    {
                        foreach (GraphicElement element in layer.Elements)
                        {
                            if (element.ClassId == classId)
                            {
                                elementClassDir[classId].Add(element);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Groups annotation elements from every time point by ClassId. Only the single layer
        /// returned by EnsureLayer is read per time point, unlike the per-class overload, which
        /// reads every layer FindLayers returns.
        /// </summary>
        private void GetGraphicElements()
        {
            var doc = Data as ImageDocument;
            if (doc != null)
            {
                var bounds = doc.Bounds.Clone();
                int sizeT = bounds.ValidT ? doc.Bounds.SizeT : 0;

                for (int i = 0; i < sizeT; i++)
                {
                    bounds.StartT = i;
                    bounds.SizeT = 1;

                    ImageAccessor imageAccessor = doc.CreateAccessor(bounds);
                    GraphicLayerCollection layers = Overlay.GetLayersFromImageAccessor(imageAccessor);
                    GraphicLayer annotation = layers.EnsureLayer(
                        GraphicLayerUsage.Annotation);
                    foreach (GraphicElement element in annotation.Elements)
                    {
                        if (!elementClassDir.ContainsKey(element.ClassId))
                        {
                            elementClassDir[element.ClassId] = new GraphicElementCollection();
                        }
                        elementClassDir[element.ClassId].Add(element);
                    }
                }

                // Renumbers every class from 0 in key enumeration order, overwriting earlier slot
                // numbers. This is the same order in which the list-building overload adds one
                // GraphDefinition per key, which keeps indices and slots aligned.
                int count = 0;
                foreach (int classId in elementClassDir.Keys)
                {
                    classDir[classId] = count++;
                }
            }
            
        }
        /// <summary>
        /// Replaces the channel lists with newly built ones holding one GraphDefinition per class.
        /// Images with two or more channels get channel 0 and channel 1; a single-channel image
        /// gets channel 0 only, leaving Channel2GraphDefinitions empty. The ratio step's
        /// equal-count test then fails and no ratios are built. Nothing changes when T bounds are
        /// invalid.
        /// </summary>
        private void CreateChannelGraphDefinitions()
        {
            using (new TimingSection(typeof(ImageTrackingViewModel), 4, "CreateChannelGraphDefinitions", "Tracking"))
            {
                var doc = Data as ImageDocument;
                if (doc != null)
                {
                    if (!doc.Bounds.ValidT)
                    {
                        return;
                    }

                    if (doc.Bounds.SizeC > 1)
                    {
                        var channel1GraphDefinitions = new List<GraphDefinition>();
                        var channel2GraphDefinitions = new List<GraphDefinition>();
                        SubsetBounds bounds = doc.Bounds.Clone();
                        bounds.StartC = 0;
                        bounds.SizeC = 1;
                        CreateChannelGraphDefinitions(bounds, channel1GraphDefinitions);
                        bounds = doc.Bounds.Clone();
                        bounds.StartC = 1;
                        bounds.SizeC = 1;
                        CreateChannelGraphDefinitions(bounds, channel2GraphDefinitions);

                        // Assigned through the setters so the new references raise notifications.
                        Channel1GraphDefinitions = channel1GraphDefinitions;
                        Channel2GraphDefinitions = channel2GraphDefinitions;
                    }
                    else if (doc.Bounds.SizeC > 0)
                    {
                        var channel1GraphDefinitions = new List<GraphDefinition>();
                        SubsetBounds bounds = doc.Bounds.Clone();
                        bounds.StartC = 0;
                        bounds.SizeC = 1;
                        CreateChannelGraphDefinitions(bounds, channel1GraphDefinitions);
                        Channel1GraphDefinitions = channel1GraphDefinitions;
                    }
                }
            }
        }

        /// <summary>
        /// Adds one GraphDefinition per class key to the given list, in key enumeration order.
        /// </summary>
        private void CreateChannelGraphDefinitions(SubsetBounds bounds,
            IList<GraphDefinition> graphDefinitions)
        {
            using (new TimingSection(typeof(ImageTrackingViewModel), 5, "CreateChannelGraphDefinitions0", "Tracking"))
            {
                var doc = Data as ImageDocument;
                if (doc == null)
                {
                    return;
                }

                foreach (int classId in elementClassDir.Keys)
                {
                    graphDefinitions.Add(new GraphDefinition());
                }

                int sizeT = bounds.ValidT ? doc.Bounds.SizeT : 0;

                for (int i = 0; i < sizeT; i++)
                {
                    bounds.StartT = i;
                    bounds.SizeT = 1;

                    ImageAccessor imageAccessor = doc.CreateAccessor(bounds);
                }
            }
        }

        private IList<object> ComputeFeature(ImageAccessor imageAccessor, GraphicElement element)
        {
            using (new TimingSection(typeof(ImageTrackingViewModel), 6, "ComputeFeature", "Tracking"))
            {
                return null;
            }
        }

        /// <summary>
        /// Groups annotation elements along T, or along Z when the bounds have no valid T, matching
        /// each element by ClassId against groups formed on the first plane.
        /// </summary>
        private void CreateChannelGraphDefinitions1(string featureName, SubsetBounds bounds,
            IList<GraphDefinition> graphDefinitions)
        {
            using (new TimingSection(typeof(ImageTrackingViewModel), 7, "CreateChannelGraphDefinitions1", "Tracking"))
            {
                var doc = Data as ImageDocument;
                if (doc == null)
                {
                    return;
                }

                List<string> featureNames = new List<string>();
                featureNames.Add(featureName);

                List<GraphicElementCollection> elements =
                    new List<GraphicElementCollection>();

                int sizeT = bounds.ValidT ? doc.Bounds.SizeT : 0;
                // Falls back to the Z size, so with invalid T and SizeZ 12 the loop steps through
                // 12 sections.
                if (sizeT == 0)
                {
                    sizeT = bounds.ValidZ ? doc.Bounds.SizeZ : 0;
                }

                for (int i = 0; i < sizeT; i++)
                {
                    if (bounds.ValidT)
                    {
                        bounds.StartT = i;
                        bounds.SizeT = 1;
                    }
                    else if (bounds.ValidZ)
                    {
                        bounds.StartZ = i;
                        bounds.SizeZ = 1;
                    }
                    ImageAccessor imageAccessor = doc.CreateAccessor(bounds);
                    GraphicLayerCollection layers = Overlay.GetLayersFromImageAccessor(imageAccessor);
                    GraphicLayer annotation = layers.EnsureLayer(
                        GraphicLayerUsage.Annotation);
                    if (i == 0)
                    {
                        // On the first plane, every element starts its own group and adds one
                        // GraphDefinition to the given list.
                        foreach (GraphicElement element in annotation.Elements)
                        {
                            GraphicElementCollection coll = new GraphicElementCollection();
                            coll.Add(element);
                            elements.Add(coll);

                            GraphDefinition graphDefinition = new GraphDefinition();
                            graphDefinitions.Add(graphDefinition);
                        }
                    }
                    else
                    {
                        foreach (GraphicElement element in annotation.Elements)
                        {
                            int index = -1;
                            // On later planes, an element joins the first group already holding
                            // its ClassId; elements with no matching group are dropped.
                            for (int j = 0; j < elements.Count; j++)
                            {
                                if (elements[j].FindElements(element.ClassId).Count > 0)
                                {
                                    index = j;
                                    break;
                                }
                            }

                            if (index >= 0)
                            {
                                elements[index].Add(element);
                            }
                        }
                    }
                }
            }
        }
    }
}
