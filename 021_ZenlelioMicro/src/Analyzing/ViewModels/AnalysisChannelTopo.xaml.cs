/*
 * Drives a segmentation preview over a two-pane split viewer. The left pane (item 0) shows the
 * source image with one selectable channel, and the right pane (item 1) receives the segmented
 * result. Choosing an image channel or an additional channel rebuilds the parameter view models
 * from the selected additional channel's parameters and schedules a preview. Viewport changes and
 * parameter Segment events also schedule one. All requests go through one DispatcherTimer that
 * restarts on each request, so only the last request in a burst runs ProcessImage. Activate must
 * run before the channel properties are used, because it fills the viewer fields and hooks the
 * events that Deactivate removes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Zenlelio.Micro;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.ViewModels;
using CyriTix;
using CyriTix.ViewModels;
using CyriTix.View;
using Zenlelio.Micro.Scripting;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using System.Windows.Threading;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    [AnalysisChannelAttribute("ChannelTopo", typeof(AnalysisChannelTopo))]
    public class AnalysisChannelTopo : AnalysisChannelBase
    {
        public const string Key = "ChannelTopo";
        /// <summary>
        /// Assumed display width in pixels. Activate divides it by ZoomLimitCrossOver to get the
        /// minimum zoom for wide images: 1500 / 2000 = 0.75.
        /// </summary>
        private const double ControlWidth = 1500;

        private bool isShowAll;
        /// <summary>
        /// Cached parameter view models. Null means the next read of AnalysisParametersViewModel
        /// rebuilds them.
        /// </summary>
        ObservableCollection<AnalysisParameterViewModel> acvmSetList;
        /// <summary>
        /// The source viewer's zoom range, zoom and viewport origin. They are captured on the first
        /// Activate and in Deactivate, and restored on later Activates.
        /// </summary>
        double oldMinZoomSet;
        double oldMaxZoomSet;
        Point oldViewPortOriginSet;
        /// <summary>
        /// Minimum zoom the source viewer had on the first Activate; -1 until then.
        /// </summary>
        double orgMinZoomSet = -1;
        double oldZoomSet = -1;
        /// <summary>
        /// Debounce timer for previews. TriggerSet creates it when first needed, and Deactivate
        /// stops and drops it.
        /// </summary>
        private DispatcherTimer dispatcherTimerSet;
        /// <summary>
        /// False until the first Activate completes. It decides whether Activate captures the zoom
        /// state or restores it.
        /// </summary>
        private bool isFirstCalledSet = false;
        /// <summary>
        /// True once the last scheduled preview has run. While it is false, Deactivate runs
        /// ProcessImage directly.
        /// </summary>
        private bool setExecuted;

        string imageChannelName;
        string additionalChannelName;
        private AdditionalChannel additionalChannel;
        private Image2dViewModel viewer1;
        private Image2dViewModel viewer2;
        string parametersName;
        /// <summary>
        /// Image properties read from the current source image when the parameter list is built,
        /// then copied into every parameter.
        /// </summary>
        bool isColor;
        PixelType pixelType;
        int validBits;

        #region Constructors and finalizers ---------------------------------

        public AnalysisChannelTopo()
        {

        }

        #endregion

        #region private properties -------------------------------------------

        public AnalysisChannelTopo MySelf
        {
            get { return this; }
        }

        private Image2dViewModel Viewer2d
        {
            get
            {
                return Viewer as Image2dViewModel;
            }
        }

        public MultiImageSplitViewModel SplitViewer2d
        {
            get { return SplitViewer as MultiImageSplitViewModel; }
        }

        public bool IsShowAll
        {
            get { return isShowAll; }
            set { isShowAll = value; OnPropertyChanged(nameof(IsShowAll)); }
        }

        public string ParametersName
        {
            get { return parametersName; }
            set { parametersName = value; OnPropertyChanged(nameof(ParametersName)); }
        }
        public ObservableCollection<AnalysisParameterViewModel> AnalysisParametersViewModel
        {
            get
            {
                if (acvmSetList == null)
                {
                   
                    // The list is created before the setting check, so a missing setting still
                    // yields an empty, non-null collection.
                    acvmSetList = new ObservableCollection<AnalysisParameterViewModel>();
                    ImageAnalysisSetting setting = ImageAnalysisSetting;
                    if (setting == null)
                    {
                        return acvmSetList;
                    }

                    ImageAccessor accessor = Viewer2d.CurrentImageAccessor;
                    string pixelWrongFile = string.Empty;
                    // Reads the colour flag, pixel type and valid bits of the current source image
                    // into the fields passed by ref.
                    ImageAnalysisSettingHelper.GetImageProperties(accessor, ImageDimension.C, pixelWrongFile, ref isColor, ref pixelType, ref validBits);

                    // The parameters come from the additional channel at SelectedIndex. The
                    // SetSelectedIndexFrom methods keep this index in step with the chosen channel
                    // names.
                    int selectedIndex = ImageAnalysisSetting.AdditionalChannelSetting.SelectedIndex;
                    AdditionalChannelCollection channelCollection = setting.AdditionalChannelSetting.AdditionalChannelCollection;
                    if (selectedIndex >= channelCollection.Count)
                    {
                        return acvmSetList;
                    }
                    AnalysisParameters parameters = channelCollection[selectedIndex].Parameters;
                    if( parameters == null )
                    {
                        return acvmSetList;
                    }
                    foreach (AnalysisParameterBase item in parameters)
                    {
                        // Each parameter is given the image's pixel format before it is wrapped in
                        // a view model.
                        item.IsColor = isColor;
                        item.PixelType = pixelType;
                        item.ValidBits = validBits;

                        AnalysisParameterViewModel vm = new AnalysisParameterViewModel();
                        // Removing the handler before adding it keeps a single vm_Set subscription
                        // per view model.
                        vm.Segment -= vm_Set;
                        vm.Segment += vm_Set;
                        vm.AnalysisParameter = item;
                        acvmSetList.Add(vm);
                    }
                }

                return acvmSetList;
            }
        }
        public string AdditionalChannelName
        {
            get { return additionalChannelName; }
            set
            {
                // The old view models are torn down even when the new name turns out to be
                // unknown.
                DisconnectParametersSet();

                additionalChannelName = value;
                AdditionalChannelCollection additioChannels = ImageAnalysisSetting.AdditionalChannelSetting.AdditionalChannelCollection;

                // For a name not in the collection, the field keeps the new value, but no
                // selection, notification or preview follows.
                if (!additioChannels.Contains(additionalChannelName))
                    return;

                AdditionalChannel ac = additioChannels[additionalChannelName];
                // Choosing an additional channel also moves the image channel to the one it was
                // built on. The field is set directly, so the ImageChannelName setter does not
                // run.
                imageChannelName = ac.ChannelName;

                SetSelectedIndexFromAdditionalChannelName();
                // Marks the source channel as selected in the left viewer. ProcessImage and
                // AddChannel find it later as the first IsSelected channel.
                Viewer1.DisplaySetting.Channels[imageChannelName].IsSelected = true;
                               
                OnPropertyChanged(nameof(AdditionalChannelName));

                // Rebuilds the parameters, then schedules a preview 150 ms later.
                UpdateParametersSet();
                TriggerSet();
            }

        }
        public string ImageChannelName
        {
            get { return imageChannelName; }
            set
            {
                DisconnectParametersSet();
                imageChannelName = value;
                // Selects the first additional channel built on this image channel, or index 0 if
                // none matches.
                SetSelectedIndexFromImageChannelName();
                // Channels is indexed by name here, so the name must exist in the source viewer's
                // display setting.
                Viewer1.DisplaySetting.Channels[value].IsSelected = true;
                OnPropertyChanged(nameof(ImageChannelName));
                UpdateParametersSet();
                TriggerSet();
            }

        }
        public AdditionalChannel AdditionalChannel
        {
            get { return additionalChannel; }
            set { additionalChannel = value; OnPropertyChanged(nameof(AdditionalChannel)); }
        }

        private Image2dViewModel Viewer1
        {
            get 
            {
                return viewer1;
            }
            set { viewer1 = value; }
        }
        private Image2dViewModel Viewer2
        {
            get { return viewer2; }
            set { viewer2 = value; }
        }

        public override void Activate()
        {
            // Item 1 of the split viewer is the result pane; item 0 is the source pane.
            Viewer2 = SplitViewer2d.ArrangedDocuments.Items[1].Viewer as Image2dViewModel;
            Viewer1 = SplitViewer2d.ArrangedDocuments.Items[0].Viewer as Image2dViewModel;


            // Auto zoom is on only for the result pane. Interpolation is off on both panes.
            Viewer2.IsAutoZoom = true;
            Viewer2.IsInterpolationEnabled = false;
            Viewer1.IsInterpolationEnabled = false;

            // Refreshes the histograms of float channels in the source pane before its channels
            // are shown unmerged.
            UpdateFloatImageViewer(0);
            
            Viewer1.DisplaySetting.MergeChannels = false;

            // Unhooking first keeps repeated activations from subscribing twice.
            Viewer1.PropertyChanged -= Viewer_PropertyChangedSet;
            Viewer1.PropertyChanged += Viewer_PropertyChangedSet;
            Viewer1.IsNavigatorVisible = true;
            Viewer1.IsEnabledDimensions = true;

            UpdateParametersSet();

            // Update Zoom Range
            ImageAccessor sourceImageAccessor = Viewer1.CurrentImageAccessor;
            int sizeX = sourceImageAccessor.Bounds.SizeX;
            int sizeY = sourceImageAccessor.Bounds.SizeY;
            int extent = Math.Min(sizeX, sizeY);
            int ZoomLimitCrossOver = 2000;//2000 x 2000 Pixel

            // Only the first activation records the original minimum zoom.
            if (!isFirstCalledSet)
            {
                UpdateOrgMinZoomSet();
            }

            if (!isFirstCalledSet)
            {

                //==============================================================
                // Note: THIS IS TO FIX THE WRONG DISPLAY IN RESULT when DATA LARGE
                // REASON: WPF ISSUE WITH LARGE PICTURE
                //==============================================================
                if (sizeX > ZoomLimitCrossOver)
                {
                    // Wide images get a fixed minimum zoom of 1500 / 2000 = 0.75. For example, a
                    // 4000-pixel-wide image starts at zoom 0.75 with origin (0, 0). Narrower
                    // images instead keep the viewer's current state.
                    double newMinZoomSet = ControlWidth / ZoomLimitCrossOver;
                    oldMinZoomSet = newMinZoomSet;
                    oldMaxZoomSet = Viewer1.MaxZoom;
                    oldViewPortOriginSet = new Point(0, 0);
                    if (newMinZoomSet > 0)
                        oldZoomSet = newMinZoomSet;

                    Viewer1.SetZoomRange(newMinZoomSet, oldMaxZoomSet);
                    if (oldZoomSet > 0)
                        Viewer1.Zoom = newMinZoomSet;

                    // The origin is first set one pixel off and then set back, so the final
                    // assignment always differs from the value just before it.
                    Viewer1.ViewportOrigin = new Point(oldViewPortOriginSet.X - 1, oldViewPortOriginSet.Y - 1);
                    Viewer1.ViewportOrigin = oldViewPortOriginSet;

                }
                else
                {
                    oldMinZoomSet = Viewer1.MinZoom;
                    oldMaxZoomSet = Viewer1.MaxZoom;
                    oldViewPortOriginSet = new Point(Viewer1.Viewport.X, Viewer1.Viewport.Y);
                    oldZoomSet = Viewer1.Zoom;
                }
            }
            else
            {
                //==============================================================
                // Note: THIS IS TO FIX THE WRONG DISPLAY IN RESULT ChangeContents
                //==============================================================
                if (sizeX > ZoomLimitCrossOver)
                {
                    // On later activations, wide images still get zoom 0.75, along with the
                    // maximum zoom and origin saved earlier.
                    double newMinZoomSet = ControlWidth / ZoomLimitCrossOver;

                    Viewer1.SetZoomRange(newMinZoomSet, oldMaxZoomSet);
                    if (oldZoomSet > 0)
                        Viewer1.Zoom = newMinZoomSet;

                    Viewer1.ViewportOrigin = new Point(oldViewPortOriginSet.X - 1, oldViewPortOriginSet.Y - 1);
                    Viewer1.ViewportOrigin = oldViewPortOriginSet;
                }
                else
                {
                    // Narrow images get back the range, zoom and origin saved by the last
                    // Deactivate.
                    Viewer1.SetZoomRange(oldMinZoomSet, oldMaxZoomSet);
                    if (oldZoomSet > 0)
                        Viewer1.Zoom = oldZoomSet;

                    Viewer1.ViewportOrigin = new Point(oldViewPortOriginSet.X - 1, oldViewPortOriginSet.Y - 1);
                    Viewer1.ViewportOrigin = oldViewPortOriginSet;
                }

            }

            UpdateParametersSet();
            // Hooked here and unhooked in Deactivate, so each added channel becomes the current
            // image channel.
            ImageAnalysisSetting.AdditionalChannelSetting.AdditionalChannelCollection.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(AdditionalChannelCollection_CollectionChanged);

            AnalysisParametersCollection ParametersCollection = ImageAnalysisSetting.AdditionalChannelSetting.AnalysisParametersCollectionTemplate;
            // The template picker defaults to the first template, if there is one.
            if (ParametersCollection.Count > 0)
            {
                ParametersName = ParametersCollection[0].Name;
            }

            AdditionalChannelCollection additionalChannels = ImageAnalysisSetting.AdditionalChannelSetting.AdditionalChannelCollection;
            if (additionalChannels.Count > 0)
            {
                // Going through the full setter rebuilds the parameters and schedules the first
                // preview.
                ImageChannelName = additionalChannels[0].ChannelName;    
            }

            

            isFirstCalledSet = true;
        }
        public override void Deactivate()
        {
            // Unsubscribing a newly created delegate works because delegates to the same method on
            // the same target compare equal.
            ImageAnalysisSetting.AdditionalChannelSetting.AdditionalChannelCollection.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(AdditionalChannelCollection_CollectionChanged);
            Viewer1.PropertyChanged -= Viewer_PropertyChangedSet;

            // ZoomSet stuffs
            oldMinZoomSet = Viewer1.MinZoom;
            oldMaxZoomSet = Viewer1.MaxZoom;
            oldViewPortOriginSet = new Point(Viewer1.Viewport.X, Viewer1.Viewport.Y);
            oldZoomSet = Viewer1.Zoom;

            oldViewPortOriginSet = new Point(Viewer1.Viewport.X, Viewer1.Viewport.Y);
            oldZoomSet = Viewer1.Zoom;
                       
            DisconnectParametersSet();
            
            // Stops any pending timer so that no preview fires after deactivation.
            if (dispatcherTimerSet != null)
            {
                dispatcherTimerSet.Stop();
                dispatcherTimerSet.Tick -= SetEvent;
                dispatcherTimerSet = null;
            }

            // If the last requested preview never ran, it runs here synchronously, so the result
            // pane matches the final settings.
            if( !setExecuted )
            {
                ProcessImage();
            }
        }

        public void SetModified()
        {
            ImageAnalysisSetting.IsDataModified = true;
        }

        public void AddChannel()
        {
            // Uses the first selected channel of the source viewer, or channel 0 when none is
            // selected.
            int selectedChannelIndex = 0;
            int cntS = Viewer1.DisplaySetting.Channels.Count;
            for (int i = 0; i < cntS; i++)
            {
                if (Viewer1.DisplaySetting.Channels[i].IsSelected)
                {
                    selectedChannelIndex = i;
                    break;
                }
            }

            DisconnectParametersSet();
            AnalysisParametersCollection ParametersCollection = ImageAnalysisSetting.AdditionalChannelSetting.AnalysisParametersCollectionTemplate;
            if (ParametersCollection.Contains(ParametersName))
            {
                AnalysisParameters parameters = ParametersCollection[ParametersName];
                string channelName = Viewer1.DisplaySetting.Channels[selectedChannelIndex].Name;
                // The new additional channel is named as channel name plus template name; for
                // example, Ch1 and Smooth give Ch1Smooth. If that name already exists, nothing is
                // added.
                string additionalChannelName1 = channelName + ParametersName;
                if (!ImageAnalysisSetting.AdditionalChannelSetting.AdditionalChannelCollection.Contains(additionalChannelName1))
                {
                    AdditionalChannel acTemp = new AdditionalChannel(additionalChannelName1, channelName);
                    acTemp.Parameters.Copy(parameters);
                    // Adding raises CollectionChanged, whose handler also sets ImageChannelName to
                    // this channel.
                    ImageAnalysisSetting.AdditionalChannelSetting.AdditionalChannelCollection.Add(acTemp);

                    ImageChannelName = channelName;
                }
            }

            // Runs even when nothing was added, so the selection and parameter list follow the
            // current image channel.
            SetSelectedIndexFromImageChannelName();
            UpdateParametersSet();

            var collectionView = CollectionViewSource.GetDefaultView(ImageAnalysisSetting.AdditionalChannelSetting.AdditionalChannelCollection) as CollectionView;
            // Makes the last channel the current item of the default view; this is the new one
            // when one was added. RemoveChannel reads this current position.
            collectionView.MoveCurrentToLast();
        }
        public void RemoveChannel()
        {
            CollectionView collectionView = CollectionViewSource.GetDefaultView(ImageAnalysisSetting.AdditionalChannelSetting.AdditionalChannelCollection) as CollectionView;
            // The current position of the default collection view decides which channel is
            // removed. A position of -1 means there is no current item, and nothing is removed.
            int idx = collectionView.CurrentPosition;
            if (idx < 0)
                return;

            ImageAnalysisSetting.AdditionalChannelSetting.AdditionalChannelCollection.RemoveAt(idx);

        }
        #endregion

        #region private methods ----------------------------------------------

        private void UpdateParametersSet()
        {
            // Clearing the cache and raising the notification makes bindings re-read the property,
            // which rebuilds the list for the current SelectedIndex.
            DisconnectParametersSet();
            OnPropertyChanged(nameof(AnalysisParametersViewModel));
        }
        private void DisconnectParametersSet()
        {
            if (acvmSetList != null)
            {
                // Each view model is unsubscribed, disconnected and deactivated before the list is
                // dropped.
                foreach (AnalysisParameterViewModel item in acvmSetList)
                {
                    item.Segment -= vm_Set;
                    item.Disconnect();
                    item.Deactivate();
                }
                acvmSetList.Clear();
                acvmSetList = null;
            }
        }
        private void Viewer_PropertyChangedSet(object sender, PropertyChangedEventArgs e)
        {
            // Any pan or zoom of the source viewer changes the visible area, so a new preview is
            // scheduled.
            if (e.PropertyName == "Viewport")
            {
                this.TriggerSet();
            }
        }
        private void UpdateOrgMinZoomSet()
        {
            orgMinZoomSet = Viewer1.MinZoom;          
        }
        private void ProcessImage()
        {
            ImageAccessor sourceImageAccessor = Viewer1.CurrentImageAccessor;

            // The viewport is rounded to whole pixels by adding 0.5 and truncating. For example,
            // Left 10.6 and Width 99.4 give X 11 and width 99.
            Int32Rect visibleArea = new Int32Rect((int)(Viewer1.Viewport.Left + 0.5), (int)(Viewer1.Viewport.Top + 0.5), (int)(Viewer1.Viewport.Width + 0.5), (int)(Viewer1.Viewport.Height + 0.5));

            // Extract the current channel of the image to display in the viewer
            ImageAccessorCollection accessors = Viewer1.CurrentImageAccessor.Split2d();
            int cntChannels = Viewer1.DisplaySetting.Channels.Count;
            int selectedChannelIndex = 0;
            for (int i = 0; i < cntChannels; i++)
            {
                if (Viewer1.DisplaySetting.Channels[i].IsSelected)
                {
                    selectedChannelIndex = i;
                    break;
                }
            }

            // The selected channel picks the 2D plane to segment, defaulting to 0 as in
            // AddChannel.
            ImageAccessor maskImageAccessor = accessors[selectedChannelIndex];

            // The chosen plane is also handed to the mask document. Segmentation then writes into
            // the result pane's document, limited to the visible area.
            AnalyzerWizard.SetImageAccessor(maskImageAccessor, MaskImageDocument);
            ImageDocument doc = Viewer2.Data as ImageDocument;
            ImageAccessor targetAccessor = doc.CreateAccessor();
            AnalyzerWizard.ChannelSegment(maskImageAccessor, targetAccessor, visibleArea, null);

            // Refreshes the result pane's float channels after segmentation has written new pixel
            // values.
            UpdateFloatImageViewer(1);

        }
        private void SetSelectedIndexFromAdditionalChannelName()
        {
            int cntS = ImageAnalysisSetting.AdditionalChannelSetting.AdditionalChannelCollection.Count;
            // Falls back to index 0 when no additional channel has the current name.
            int selectedIndex = 0;

            for (int i = 0; i < cntS; i++)
            {
                AdditionalChannel item = ImageAnalysisSetting.AdditionalChannelSetting.AdditionalChannelCollection[i];
                if( item.Name == AdditionalChannelName )
                {
                    selectedIndex = i;
                    break;
                }
            }
            ImageAnalysisSetting.AdditionalChannelSetting.SelectedIndex = selectedIndex;
        }
        private void SetSelectedIndexFromImageChannelName()
        {
            int cntS = ImageAnalysisSetting.AdditionalChannelSetting.AdditionalChannelCollection.Count;
            int selectedIndex = 0;

            for (int i = 0; i < cntS; i++)
            {
                AdditionalChannel item = ImageAnalysisSetting.AdditionalChannelSetting.AdditionalChannelCollection[i];
                if (item.ChannelName == ImageChannelName )
                {
                    selectedIndex = i;
                    break;
                }
            }
            ImageAnalysisSetting.AdditionalChannelSetting.SelectedIndex = selectedIndex;
        }
        double OrgMinZoomSet
        {
            get
            {
                return orgMinZoomSet;
            }
        }
        private void UpdateFloatImageViewer(int imageindex)
        {
            // imageindex selects the pane: 0 is the source and 1 is the result.
            ArrangedDocument doc = SplitViewer2d.ArrangedDocuments.Items[imageindex];

            ImageDocument imageDoc = doc.Document;
            ImageAccessorCollection channelAccessorCollection = imageDoc.CreateAccessor().Split3d(ImageDimension.C);
            // Takes the first element of the channel split and splits it again into 2D planes,
            // which are matched to display channels by index.
            ImageAccessorCollection accessors = channelAccessorCollection[0].Split2d();
            Image2dViewModel imageViewModel = doc.Viewer as Image2dViewModel;


            ChannelSettingCollection channels = imageViewModel.DisplaySetting.Channels;
            foreach (ChannelSetting ch in channels)
            {
                // A channel is refreshed only if its index has a matching plane with float pixels.
                // Channels of other pixel types keep their display mapping.
                int index = channels.IndexOf(ch.Name);
                if (index >= 0)
                {
                    if (accessors.Count > index)
                    {
                        if (accessors[index].PixelType == PixelType.Gray32Float)
                        {
                            {
                                ch.InvalidateHistogram();
                                ch.UpdateFactorAndOffset();
                            } 
                        }
                    }
                }
            }
        }
        void TriggerSet()
        {
            // Marks a preview as pending until SetEvent completes.
            setExecuted = false;
            if (dispatcherTimerSet == null)
            {
                dispatcherTimerSet = new DispatcherTimer();
                dispatcherTimerSet.Tick += SetEvent;
            }

            // Stopping and restarting pushes the tick back another 150 ms on each request. A burst
            // of requests therefore yields one preview, after 150 ms without a new request.
            dispatcherTimerSet.Stop();
            dispatcherTimerSet.Interval = new TimeSpan(0, 0, 0, 0, 150);
            dispatcherTimerSet.Start();

        }
        void SetEvent(object sender, EventArgs e)
        {

            // The wait cursor is shown during processing and removed in the finally block, even if
            // ProcessImage throws.
            OverrideCursor overrideCursor = new OverrideCursor(Cursors.Wait);

            try
            {
                DispatcherTimer timer = sender as DispatcherTimer;

                if (timer != null)
                    ProcessImage();

            }
            finally
            {
                if (overrideCursor != null)
                    overrideCursor.Dispose();
            }

            // Stopping here makes each tick one-shot. If ProcessImage throws, these lines are
            // skipped and setExecuted stays false.
            dispatcherTimerSet.Stop();
            setExecuted = true;
        }
        void AdditionalChannelCollection_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Each added channel becomes the current image channel in turn, so when several are
            // added at once the last one wins.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems != null)
                {
                    foreach (object item in e.NewItems)
                    {
                        AdditionalChannel ac = item as AdditionalChannel;
                        ImageChannelName = ac.ChannelName;
                    }
                }
            }

            if(e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                if (e.OldItems != null)
                {
                    foreach (object item in e.OldItems)
                    {
                        
                    }
                }
            }
        }
        void vm_Set(object sender, SegmentEventArgs e)
        {
            // Only Segment-type events from a parameter view model schedule a preview; other types
            // are ignored.
            switch (e.Type)
            {
                case SegmentEventType.Segment:
                    this.TriggerSet();
                    break;
            }
        }
        #endregion
    }
}
