/*
 * Keeps a grid of image viewers in step with the one that has focus, and can render the visible
 * grid into a new 8-bit gray image on a background worker. A data change goes through
 * InitializeInternalDocument into the ArrangedDocuments setter. That setter wires the collection's
 * events and picks the active entry and viewer. While the view model is active, property changes
 * from the active entry, viewer, display setting and multi-image document arrive in
 * OnObservedObjectPropertyChanged, and the Synchronize methods push them to every other viewer.
 * Create starts the worker, and CreateImage lays out the tiles, copies them plane by plane and
 * leaves the result in createdImage for the completion handler.
 */
namespace CyriTix.ViewModels
{
  using Zenlelio.Micro;
  using Zenlelio.Micro.Diagnostics;
  using Zenlelio.Micro.Graphics;
  using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
  using Vector = System.Windows.Vector;
  using Zenlelio.Micro.Processing.Numerics;
  using Zenlelio.Micro.Application;
  using Zenlelio.Micro.Graphics;
  using Zenlelio.Micro.Metadata;
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using System.Windows;
  using Zenlelio.Micro.Diagnostics;
  using Zenlelio.Micro.Document;
  using View;
  using System.Windows.Media;
  using System.Windows.Media.Imaging;
  using Zenlelio.Micro.Reflection;
  using Zenlelio.Micro.Processing;
  using Zenlelio.Micro.Analyzing.InteractiveMeasurement;
  using Zenlelio.Micro.Processing.Numerics;

  [DataContextEntry("MultiImageSplitViewModel")]
  public class MultiImageSplitViewModel : ViewerBase, IOperationModeSetting
  {
    /// <summary>
    /// Used by the worker to log failed image creation and the zero-height case.
    /// </summary>
    private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(MultiImageSplitViewModel));

    /// <summary>
    /// Document whose ArrangedDocuments collection drives the grid; it is swapped only in
    /// InitializeInternalDocument, which stops listening to the old one first.
    /// </summary>
    private MultiImageDocument multiImage;
    private ArrangedDocumentCollection arrangedDocuments;
    /// <summary>
    /// The active entry, its viewer and its display setting are the sources being listened to. Each
    /// switch stops listening to the old object before starting on the new one, so only one entry
    /// at a time drives the others.
    /// </summary>
    private ArrangedDocument activeArrangedDocument;
    private Image2dViewModel activeImageViewer;
    private DisplaySetting activeDisplaySetting;
    /// <summary>
    /// Only stored and announced here; nothing in this class reads it.
    /// </summary>
    private bool isPositionDataDisplayed;
    private bool areAnnotationsBurntIn;

    /// <summary>
    /// Both flags start true, so a freshly bound grid follows the active viewer in dimensions and
    /// display from the start.
    /// </summary>
    private bool areDimensionsSynchronized = true;
    private bool isDisplaySynchronized = true;

    /// <summary>
    /// Holds one of the keys "CurrentView", "TimeLapse", "ZStack" or "Rotation"; any other string
    /// falls into the default branches of FillImageCreationParameters and GetLayersForBounds and
    /// acts like "CurrentView".
    /// </summary>
    private string imageCreationMode = "CurrentView";
    /// <summary>
    /// The array alternates key and localized label, so each mode takes two slots; the keys must
    /// match the strings tested in the switches further down.
    /// </summary>
    private MetadataListItemCollection imageCreationModeItems = new MetadataListItemCollection(new object[] { 
      "CurrentView", Localizer.Instance.GetString("MultiImageSplitView_CurrentView", "Current View"),
      "TimeLapse", Localizer.Instance.GetString("MultiImageSplitView_TimeSeries", "Time Series"), 
      "ZStack", Localizer.Instance.GetString("MultiImageSplitView_ZStack", "Z-Stack"),
      "Rotation", Localizer.Instance.GetString("MultiImageSplitView_Rotation", "Rotation")});

    /// <summary>
    /// Passed to Resample for every tile when the combined image is created.
    /// </summary>
    private Interpolation interpolationMode = Interpolation.Linear;
    private MetadataListItemCollection interpolationModeItems = new MetadataListItemCollection(new object[] {
      Interpolation.Cubic, Localizer.Instance.GetString("MultiImageSplitView_Cubic", "Cubic"),
      Interpolation.Linear, Localizer.Instance.GetString("MultiImageSplitView_Linear", "Linear"),
      Interpolation.NearestNeighbour, Localizer.Instance.GetString("MultiImageSplitView_NearestNeighbour", "Nearest Neighbour")});

    /// <summary>
    /// Gap in pixels placed between neighbouring columns and rows of the combined image; it is
    /// added once per gap, not at the outer border.
    /// </summary>
    private int imageSpacing = 2;

    /// <summary>
    /// Written over the whole pixel array before any tile is copied, so gaps and cell areas no tile
    /// covers keep this value.
    /// </summary>
    private Color spacingColor = Colors.Black;

    /// <summary>
    /// Written by CreateImage on the worker thread and read, then cleared, by
    /// BackgroundWorker_RunWorkerCompleted; a null value means nothing is added.
    /// </summary>
    private ImageDocument createdImage;
    /// <summary>
    /// Created once by EnsureWorker and reused for every Create call; progressJob is bound to this
    /// same worker.
    /// </summary>
    private BackgroundWorker worker;
    private ProgressJob progressJob;
    private bool imageCreationRunning;

    /// <summary>
    /// Layout of one creation run: FillImageCreationParameters fills it, CreateImage and
    /// CopyArrangedDocumentPixelsToArray read it. The arrays are indexed by grid row and column.
    /// </summary>
    private class SplitterImageCreationParameters
    {
      /// <summary>
      /// One entry per row and per column, all starting at zero; rows and columns for which no
      /// height or width is computed stay zero.
      /// </summary>
      public SplitterImageCreationParameters(int rowCount, int columnCount)
      {
        this.RowPixelHeight = new int[rowCount];
        this.ColumnPixelWidth = new int[columnCount];
      }

      /// <summary>
      /// Dimension stepped through when planes are created: T, Z, R, or Unknown for a single plane
      /// of the current view.
      /// </summary>
      public ImageDimension Dimension { get; set; }

      /// <summary>
      /// Number of planes in the new document, at least 1; see
      /// GetDimensionSizeForImageCreationParameters.
      /// </summary>
      public int DimensionSize { get; set; }

      public int[] RowPixelHeight { get; set; }

      public int[] ColumnPixelWidth { get; set; }

      /// <summary>
      /// Copied from imageSpacing when the parameters are filled, so changing the property during a
      /// run does not move tiles.
      /// </summary>
      public int ImageSpacing { get; set; }

      public bool AreAnnotationsBurntIn { get; set; }

      /// <summary>
      /// Always Gray8 in the shown code; it decides bytes per pixel of the combined array.
      /// </summary>
      public PixelType PixelType { get; set; }
    }

    public MultiImageSplitViewModel()
      : base(true)
    {
      this.SetViewerSubType("Split");
    }

    /// <summary>
    /// Replacing the collection moves the three event subscriptions, turns off focus on every
    /// viewer, and re-derives the active entry and viewer. It then re-applies both sync settings
    /// and announces every property that reads through the collection.
    /// </summary>
    public ArrangedDocumentCollection ArrangedDocuments
    {
      get
      {
        return this.arrangedDocuments;
      }

      set
      {
        if (this.arrangedDocuments != value)
        {
          // Unsubscribing first keeps events from the replaced collection from reaching this view
          // model.
          if (this.arrangedDocuments != null)
          {
            this.arrangedDocuments.ActiveArrangedDocumentChanged -= this.OnActiveArrangedDocumentChanged;
            this.arrangedDocuments.ArrangementSizeChanged -= this.OnArrangementSizeChanged;
            this.arrangedDocuments.SavingStarted -= this.OnSavingStarted;
          }

          this.arrangedDocuments = value;

          if (this.arrangedDocuments != null)
          {
            foreach (ArrangedDocument arrangedDocument in this.arrangedDocuments.Items)
            {
              // All viewers lose focus here; UpdateActiveImageViewer below sets IsFocused back to
              // true on the active one only.
              var viewer = arrangedDocument.Viewer as Image2dViewModel;
              if (viewer != null)
              {
                // disable focussing function for all the image viewers to avoid the undesired focusing behaviour when calculating new image...
                viewer.IsFocused = false;
              }
            }

            this.arrangedDocuments.ActiveArrangedDocumentChanged += this.OnActiveArrangedDocumentChanged;
            this.arrangedDocuments.ArrangementSizeChanged += this.OnArrangementSizeChanged;
            this.arrangedDocuments.SavingStarted += this.OnSavingStarted;
          }

          // Order matters: UpdateActiveImageViewer reads activeArrangedDocument.Viewer, so the
          // active entry must be refreshed first.
          this.UpdateActiveArrangedDocument();
          this.UpdateActiveImageViewer();
          this.UpdateViewerSettingsInArrangedDocuments(this.areDimensionsSynchronized, this.isDisplaySynchronized);

          this.OnPropertyChanged("ArrangedDocuments");
          this.OnPropertyChanged("ColumnCount");
          this.OnPropertyChanged("RowCount");
          this.OnPropertyChanged("AreDimensionsSynchronized");
          this.OnPropertyChanged("IsDisplaySynchronized");
          this.OnPropertyChanged("IsPositionDataDisplayed");
        }
      }
    }

    /// <summary>
    /// Values that are not an Image2dViewModel end up as null in the field. The same viewer is
    /// registered under the three option names that GetOptionsDataContext also answers with it.
    /// </summary>
    public object ActiveImageViewer
    {
      get
      {
        return this.activeImageViewer;
      }

      set
      {
        if (this.activeImageViewer != value)
        {
          this.activeImageViewer = value as Image2dViewModel;
          this.OptionsDataContexts.RegisterDataContext("Dimensions", this.activeImageViewer);
          this.OptionsDataContexts.RegisterDataContext("Display", this.activeImageViewer);
          this.OptionsDataContexts.RegisterDataContext("Player", this.activeImageViewer);

          this.OnPropertyChanged("ActiveImageViewer");
        }
      }
    }

    /// <summary>
    /// Listening to the active viewer is always stopped and only restarted when the flag is on.
    /// Viewport, zoom, plane and the other viewer properties therefore spread only while dimensions
    /// are synchronized. Only the dimension part of the per-entry settings is re-applied.
    /// </summary>
    public bool AreDimensionsSynchronized
    {
      get
      {
        return this.areDimensionsSynchronized;
      }

      set
      {
        if (this.areDimensionsSynchronized != value)
        {
          this.areDimensionsSynchronized = value;
          this.StopListening(this.activeImageViewer);

          if (this.areDimensionsSynchronized && this.activeImageViewer != null)
          {
            this.StartListening(this.activeImageViewer);
          }

          this.UpdateViewerSettingsInArrangedDocuments(this.areDimensionsSynchronized, false);

          this.OnPropertyChanged("AreDimensionsSynchronized");
        }
      }
    }

    /// <summary>
    /// Calling InternalSetDisplaySetting again with the same setting is what attaches or detaches
    /// the display listeners, because that method listens only while this flag is true.
    /// </summary>
    public bool IsDisplaySynchronized
    {
      get
      {
        return this.isDisplaySynchronized;
      }

      set
      {
        if (this.isDisplaySynchronized != value)
        {
          this.isDisplaySynchronized = value;

          if (this.activeImageViewer != null)
          {
            this.InternalSetDisplaySetting(this.activeImageViewer.DisplaySetting);
          }

          this.UpdateViewerSettingsInArrangedDocuments(false, this.isDisplaySynchronized);

          this.OnPropertyChanged("IsDisplaySynchronized");
        }
      }
    }

    public bool IsPositionDataDisplayed
    {
      get
      {
        return this.isPositionDataDisplayed;
      }

      set
      {
        if (this.isPositionDataDisplayed != value)
        {
          this.isPositionDataDisplayed = value;

          this.OnPropertyChanged("IsPositionDataDisplayed");
        }
      }
    }

    /// <summary>
    /// Reads 0 when no collection is bound; setting without a collection is ignored. A set also
    /// flags the collection as modified.
    /// </summary>
    public int RowCount
    {
      get
      {
        if (this.arrangedDocuments != null)
        {
          return this.arrangedDocuments.RowCount;
        }

        return 0;
      }

      set
      {
        if (this.arrangedDocuments != null)
        {
          this.arrangedDocuments.RowCount = value;
          this.arrangedDocuments.SetModified();
        }
      }
    }

    /// <summary>
    /// Same rules as RowCount, for columns.
    /// </summary>
    public int ColumnCount
    {
      get
      {
        if (this.arrangedDocuments != null)
        {
          return this.arrangedDocuments.ColumnCount;
        }

        return 0;
      }

      set
      {
        if (this.arrangedDocuments != null)
        {
          this.arrangedDocuments.ColumnCount = value;
          this.arrangedDocuments.SetModified();
        }
      }
    }

    /// <summary>
    /// Rebuilds every entry in place and keeps the active cell. Without a collection it does
    /// nothing.
    /// </summary>
    public void Reset()
    {
      if (this.arrangedDocuments == null)
      {
        return;
      }

      ArrangedDocument oldActiveArrangedDocument = this.activeArrangedDocument;

      // The items are copied first because RemoveDocument and AddDocument change
      // arrangedDocuments.Items during the loop.
      ObservableCollection<ArrangedDocument> localArrangedDocuments = new ObservableCollection<ArrangedDocument>();
      foreach (ArrangedDocument tmpArrangedDocument in this.arrangedDocuments.Items)
      {
        localArrangedDocuments.Add(tmpArrangedDocument);
      }

      // We need to remove and add the documents to enforce recalculating
      foreach (ArrangedDocument tmpArrangedDocument in localArrangedDocuments)
      {
        // Re-added at its own row and column with updateArrangementSize false, so the grid keeps
        // its size.
        this.RemoveDocument(tmpArrangedDocument);
        this.AddDocument(tmpArrangedDocument.Document, tmpArrangedDocument.Row, tmpArrangedDocument.Column, false);
      }

      if (oldActiveArrangedDocument != null)
      {
        // The active entry is looked up again by its old row and column; if that cell is empty,
        // the collection's own active entry stays.
        ArrangedDocument arrangedDocument = ArrangedDocumentCollection.GetItemAtPosition(this.arrangedDocuments.Items, oldActiveArrangedDocument.Row, oldActiveArrangedDocument.Column);
        if (arrangedDocument != null)
        {
          this.arrangedDocuments.ActiveArrangedDocument = arrangedDocument;
        }
      }

      this.UpdateViewerSettingsInArrangedDocuments(this.areDimensionsSynchronized, this.isDisplaySynchronized);
    }

    /// <summary>
    /// Does nothing when no viewer is active.
    /// </summary>
    public void ShowNavigator()
    {
      if (this.activeImageViewer != null)
      {
        this.activeImageViewer.ShowNavigator();
      }
    }

    /// <summary>
    /// If no collection exists yet, one is created through the property setter, so its events are
    /// wired before the first Add. The sync settings are then re-applied to every entry, including
    /// the new one. The other AddDocument overloads follow the same pattern.
    /// </summary>
    public void AddDocument(ArrangedDocument arrangedDocument)
    {
      // Adds a new document in the first free row/column position
      // Always with rearrangement strategy at the active position.
      if (this.arrangedDocuments == null)
      {
        this.ArrangedDocuments = new ArrangedDocumentCollection();
      }

      this.arrangedDocuments.Add(arrangedDocument);
      this.UpdateViewerSettingsInArrangedDocuments(this.areDimensionsSynchronized, this.isDisplaySynchronized);
    }

    /// <summary>
    /// allowRearrangement is passed straight to the collection; the overload below always passes
    /// true.
    /// </summary>
    public void AddDocument(ImageDocument document, bool allowRearrangement)
    {
      // Adds a new document in the first free row/column position
      // Either with or without rearrangement strategy at the active position.
      if (this.arrangedDocuments == null)
      {
        this.ArrangedDocuments = new ArrangedDocumentCollection();
      }

      this.arrangedDocuments.Add(document, allowRearrangement);
      this.UpdateViewerSettingsInArrangedDocuments(this.areDimensionsSynchronized, this.isDisplaySynchronized);
    }

    public void AddDocument(ImageDocument document)
    {
      // Adds a new document in the first free row/column position
      // Always with rearrangement strategy at the active position.
      if (this.arrangedDocuments == null)
      {
        this.ArrangedDocuments = new ArrangedDocumentCollection();
      }

      this.arrangedDocuments.Add(document, true);
      this.UpdateViewerSettingsInArrangedDocuments(this.areDimensionsSynchronized, this.isDisplaySynchronized);
    }

    /// <summary>
    /// Places the document at a fixed cell; Reset uses this with updateArrangementSize false to
    /// keep the grid size.
    /// </summary>
    public void AddDocument(ImageDocument document, int row, int column, bool updateArrangementSize)
    {
      // Adds a new document at a specific position, optionally updating the arrangement size.
      if (this.arrangedDocuments == null)
      {
        this.ArrangedDocuments = new ArrangedDocumentCollection();
      }

      this.arrangedDocuments.Add(document, row, column, updateArrangementSize);
      this.UpdateViewerSettingsInArrangedDocuments(this.areDimensionsSynchronized, this.isDisplaySynchronized);
    }

    /// <summary>
    /// No-op without a collection; unlike AddDocument, sync settings are not re-applied afterwards.
    /// </summary>
    public void RemoveDocument(ArrangedDocument arrangedDocument)
    {
      if (this.arrangedDocuments != null)
      {
        this.arrangedDocuments.Remove(arrangedDocument);
      }
    }

    public void RemoveDocument(int row, int column)
    {
      if (this.arrangedDocuments != null)
      {
        this.arrangedDocuments.Remove(row, column);
      }
    }

    public void CloseAll()
    {
      if (this.arrangedDocuments != null)
      {
        this.arrangedDocuments.CloseAll();
      }
    }

    /// <summary>
    /// Applies only to the active viewer when it is an ImageViewModel. With dimensions
    /// synchronized, the resulting OperationMode change reaches the other viewers through
    /// SynchronizeProperty.
    /// </summary>
    public void SetOperationMode(ViewOperationModes operationMode)
    {
      var imageViewModel = this.ActiveImageViewer as ImageViewModel;
      if (imageViewModel != null)
      {
        imageViewModel.OperationMode = operationMode;
      }
    }

    /// <summary>
    /// Data that is not a MultiImageDocument becomes null, which clears ArrangedDocuments.
    /// </summary>
    protected override void OnDataChanged(object oldData, object newData)
    {
      base.OnDataChanged(oldData, newData);

      this.InitializeInternalDocument(newData as MultiImageDocument);
    }

    /// <summary>
    /// After base disposal, detaches from all four observed sources.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);

      this.StopListening(this.activeImageViewer);
      this.StopListening(this.activeArrangedDocument);
      this.StopListening(this.activeDisplaySetting);
      this.StopListening(this.multiImage);
    }

    /// <summary>
    /// Re-attaches to the multi-image document and re-derives the active entry and viewer, which
    /// restarts listening on them.
    /// </summary>
    protected override void OnActivated()
    {
      base.OnActivated();

      this.StartListening(this.multiImage);
      this.UpdateActiveArrangedDocument();
      this.UpdateActiveImageViewer();
    }

    /// <summary>
    /// Stops listening to all four sources, so changes made while another view is active are not
    /// spread to this grid.
    /// </summary>
    protected override void OnDeactivated()
    {
      base.OnDeactivated();

      this.StopListening(this.activeImageViewer);
      this.StopListening(this.activeDisplaySetting);
      this.StopListening(this.activeArrangedDocument);
      this.StopListening(this.multiImage);
    }

    /// <summary>
    /// Same three names as registered in the ActiveImageViewer setter; all return the current
    /// active viewer.
    /// </summary>
    protected override object GetOptionsDataContext(string name)
    {
      switch (name)
      {
        case "Dimensions":
        case "Display":
        case "Player":
          return this.activeImageViewer;
      }

      return base.GetOptionsDataContext(name);
    }

    /// <summary>
    /// Events are dropped entirely while inactive, base handling included. The sender is matched by
    /// reference against the current active objects, so events from replaced objects fall through.
    /// </summary>
    protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (this.IsActive)
      {
        base.OnObservedObjectPropertyChanged(sender, e);

        if (sender == null)
        {
          return;
        }

        if (sender == this.activeArrangedDocument)
        {
          this.OnActiveArrangedDocumentPropertyChanged(e.PropertyName);
        }
        else if (sender == this.activeImageViewer)
        {
          this.OnActiveImageViewerPropertyChanged(e.PropertyName);
        }
        else if (sender == this.activeDisplaySetting)
        {
          this.OnActiveDisplaySettingPropertyChanged(e.PropertyName);
        }
        else if (sender == this.multiImage)
        {
          this.OnMultiImagePropertyChanged(e.PropertyName);
        }
      }
    }

    /// <summary>
    /// Returns 2 to the power of the channel's component bit count. The channel is looked up by the
    /// Id of the display-setting channel at channelIndex, and by position when the Id is not found.
    /// Bit counts of 0, meaning none found or no document, and 8 are treated as 16. For example a
    /// 12-bit channel gives 4096, an 8-bit one 65536. channelIndex must be valid in the entry's
    /// DisplaySetting.Channels; callers check this.
    /// </summary>
    private static double GetRatioNumberBasedOnComponentBitCount(ArrangedDocument arrangedDocument, int channelIndex)
    {
      int componentBitCount = 0;
      if (arrangedDocument.Document != null)
      {
        string channelId = arrangedDocument.DisplaySetting.Channels[channelIndex].Id;
        var channels = arrangedDocument.Document.Metadata.Information.Image.Dimensions.Channels;
        var channelMetadataSource = channels.Find(channelId);
        if (channelMetadataSource == null && channels.Count > channelIndex)
        {
          channelMetadataSource = channels[channelIndex];
        }

        if (channelMetadataSource != null)
        {
          componentBitCount = channelMetadataSource.ComponentBitCount;
        }
      }

      // Because 8-bit, unknown and 16-bit all give 65536, Low and High deltas pass unchanged
      // between such documents.
      if (componentBitCount == 0 || componentBitCount == 8)
      {
        componentBitCount = 16; // we scale for all 8 bit displays to 16-bit, cause we calculate to 16-bit display
      }

      return Math.Pow(2, componentBitCount);
    }

    /// <summary>
    /// When the active entry loses its document, all listening tied to it is stopped, its viewer is
    /// cleared and the entry is removed from the collection. A new Viewer re-binds the active
    /// viewer.
    /// </summary>
    private void OnActiveArrangedDocumentPropertyChanged(string propertyName)
    {
      switch (propertyName)
      {
        case "Document":
          if (this.activeArrangedDocument.Document == null)
          {
            ArrangedDocument arrangedDocument = this.activeArrangedDocument;
            this.StopListening(arrangedDocument);
            this.StopListening(this.activeDisplaySetting);

            if (arrangedDocument != null)
            {
              this.StopListening(arrangedDocument.Viewer as Image2dViewModel);
            }

            arrangedDocument.Viewer = null;
            this.arrangedDocuments.Remove(arrangedDocument);
          }

          break;

        case "Viewer":
          this.UpdateActiveImageViewer();

          break;
      }
    }

    /// <summary>
    /// Routes active viewer changes to their Synchronize method. Zoom spreads only while auto zoom
    /// is off. Changing IsAutoZoom copies the flag and lets the helper update each entry's zoom. A
    /// new DisplaySetting object moves the display listeners to it.
    /// </summary>
    private void OnActiveImageViewerPropertyChanged(string propertyName)
    {
      switch (propertyName)
      {
        case "Viewport":
          this.SynchronizeViewport();
          break;

        case "Zoom":
          if (!this.activeImageViewer.IsAutoZoom)
          {
            this.SynchronizeZoom();
          }

          break;

        case "IsAutoZoom":
          this.SynchronizeProperty("IsAutoZoom");
          this.UpdateZoomSettingInArrangedDocuments();
          break;

        case "IsNavigatorVisible":
          this.SynchronizeProperty("IsNavigatorVisible");
          break;

        case "IsInterpolationEnabled":
          this.SynchronizeProperty("IsInterpolationEnabled");
          break;

        case "OperationMode":
          this.SynchronizeProperty("OperationMode");
          break;

        case "ImageAccessorBounds":
          this.SynchronizeImageAccessorBounds();
          break;

        case "DisplaySetting":
          this.InternalSetDisplaySetting(this.activeImageViewer.DisplaySetting);
          break;
      }
    }

    /// <summary>
    /// Setting-wide display changes; per-channel changes arrive through ChannelsItemPropertyChanged
    /// instead.
    /// </summary>
    private void OnActiveDisplaySettingPropertyChanged(string propertyName)
    {
      switch (propertyName)
      {
        case "SelectedChannel":
          this.SynchronizeSelectedChannel();
          break;

        case "MergeChannels":
          this.SynchronizeMergeChannels();
          break;

        case "ShowRangeIndicator":
          this.SynchronizeShowRangeIndicator();
          break;
      }
    }

    /// <summary>
    /// The multi-image document replaced its collection, so the setter re-wires events and the
    /// active viewer.
    /// </summary>
    private void OnMultiImagePropertyChanged(string propertyName)
    {
      if (propertyName.Equals("ArrangedDocuments", StringComparison.Ordinal))
      {
        this.ArrangedDocuments = this.multiImage.ArrangedDocuments;
      }
    }

    /// <summary>
    /// Same refresh order as in the ArrangedDocuments setter, followed by a notification named
    /// "ActiveDocument".
    /// </summary>
    private void OnActiveArrangedDocumentChanged(object sender, EventArgs e)
    {
      this.UpdateActiveArrangedDocument();
      this.UpdateActiveImageViewer();
      this.OnPropertyChanged("ActiveDocument");
    }

    private void OnArrangementSizeChanged(object sender, EventArgs e)
    {
      this.OnPropertyChanged("ArrangementSize");
    }

    /// <summary>
    /// Forces both the dimension and the display part regardless of the sync flags.
    /// </summary>
    private void OnSavingStarted(object sender, EventArgs e)
    {
      // This is necessary when without renaming one image document is overwritten.
      this.UpdateViewerSettingsInArrangedDocuments(true, true);
    }

    /// <summary>
    /// Single place where display listening moves. Both the property listener and the channel item
    /// handler are always removed from the old setting, and attached to the new one only while
    /// display is synchronized. A null setting leaves nothing attached.
    /// </summary>
    private void InternalSetDisplaySetting(DisplaySetting displaySetting)
    {
      this.StopListening(this.activeDisplaySetting);
      if (this.activeDisplaySetting != null)
      {
        this.activeDisplaySetting.Channels.CollectionItemPropertyChanged -= this.ChannelsItemPropertyChanged;
      }

      this.activeDisplaySetting = displaySetting;
      if (this.IsDisplaySynchronized)
      {
        this.StartListening(this.activeDisplaySetting);
        if (this.activeDisplaySetting != null)
        {
          this.activeDisplaySetting.Channels.CollectionItemPropertyChanged += this.ChannelsItemPropertyChanged;
        }
      }
    }

    /// <summary>
    /// Maps a changed channel to its index in the active setting. Other viewers are matched by that
    /// same index, not by channel Id. Channels not found in the active collection (index -1) and
    /// properties not listed are ignored.
    /// </summary>
    private void ChannelsItemPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      var channelSetting = sender as ChannelSetting;
      if (channelSetting != null)
      {
        int channelIndex = this.activeDisplaySetting.Channels.IndexOf(channelSetting);
        if (channelIndex > -1)
        {
          switch (e.PropertyName)
          {
            case "IsSelected":
              this.SynchronizeIsSelected(channelSetting.IsSelected, channelIndex);
              break;

            case "Low":
              this.SynchronizeLow(channelSetting.Low, channelIndex);
              break;

            case "High":
              this.SynchronizeHigh(channelSetting.High, channelIndex);
              break;

            case "Gamma":
              this.SynchronizeGamma(channelSetting.Gamma, channelIndex);
              break;

            case "LowerBestFitThreshold":
              this.SynchronizeLowerBestFitThreshold(channelSetting.LowerBestFitThreshold, channelIndex);
              break;

            case "UpperBestFitThreshold":
              this.SynchronizeUpperBestFitThreshold(channelSetting.UpperBestFitThreshold, channelIndex);
              break;

            case "AutoApplyMode":
              this.SynchronizeAutoApplyMode(channelSetting.AutoApplyMode, channelIndex);
              break;

            case "IsAutoApplyEnabled":
              this.SynchronizeIsAutoApplyEnabled(channelSetting.IsAutoApplyEnabled, channelIndex);
              break;

            case "Weight":
              this.SynchronizeChannelWeight(channelSetting.Weight, channelIndex);
              break;

            case "SplinePoints":
              this.SynchronizeSplinePoints(channelSetting.SplinePoints, channelIndex);
              break;

            case "IsSplineMode":
              this.SynchronizeIsSplineMode(channelSetting.IsSplineMode, channelIndex);
              break;

            case "ColorMode":
              this.SynchronizeColorMode(channelSetting.ColorMode, channelIndex);
              break;

            case "Color":
              this.SynchronizeColor(channelSetting.Color, channelIndex);
              break;
          }
        }
      }
    }

    /// <summary>
    /// Listening to the old document stops before the field is replaced; the new one is listened to
    /// only after its collection has been bound.
    /// </summary>
    private void InitializeInternalDocument(MultiImageDocument multiImageDocument)
    {
      this.StopListening(this.multiImage);
      this.multiImage = multiImageDocument;

      if (this.multiImage != null)
      {
        this.ArrangedDocuments = this.multiImage.ArrangedDocuments;
        this.StartListening(this.multiImage);
      }
      else
      {
        this.ArrangedDocuments = null;
      }
    }

    /// <summary>
    /// Stops listening to the previous entry, takes the collection's active entry or null, and
    /// listens to it. StartListening is also reached with null when there is no collection.
    /// </summary>
    private void UpdateActiveArrangedDocument()
    {
      this.StopListening(this.activeArrangedDocument);

      if (this.arrangedDocuments != null)
      {
        this.activeArrangedDocument = this.arrangedDocuments.ActiveArrangedDocument;
      }
      else
      {
        this.activeArrangedDocument = null;
      }

      this.StartListening(this.activeArrangedDocument);
    }

    private void UpdateActiveImageViewer()
    {
      // first unregister the old one
      if (this.activeImageViewer != null)
      {
        // The old viewer stops driving the others and loses focus before the new one is taken.
        this.StopListening(this.activeImageViewer);
        this.activeImageViewer.IsFocused = false;

        // Playback is handed over only when dimensions are synchronized. activeArrangedDocument
        // has already been refreshed by the callers, so its Viewer is the new viewer.
        if (this.areDimensionsSynchronized && this.activeImageViewer.Player.IsPlaying)
        {
          this.StopOldPlayerStartNewPlayer(this.activeImageViewer, this.activeArrangedDocument != null ? this.activeArrangedDocument.Viewer as Image2dViewModel : null);
        }
      }

      if (this.activeArrangedDocument != null)
      {
        // Goes through the property setter so the options data contexts are re-registered for the
        // new viewer.
        this.ActiveImageViewer = this.activeArrangedDocument.Viewer;

        if (this.activeImageViewer != null)
        {
          // Display listening follows the new viewer's setting; dimension listening starts only
          // while dimensions are synchronized.
          this.InternalSetDisplaySetting(this.activeImageViewer.DisplaySetting);
          this.activeImageViewer.IsFocused = true;
          if (this.AreDimensionsSynchronized)
          {
            this.StartListening(this.activeImageViewer);
          }
        }
      }
      else
      {
        this.ActiveImageViewer = null;
      }
    }

    /// <summary>
    /// Moves one running playback from the old viewer to the new one. The first playing dimension
    /// that the new viewer also has, matched by its name string, is handed over, and total-time
    /// playback moves when both viewers support it. Speed and AutoLoop are copied, the new player
    /// starts in the old play mode, and the old player is then stopped. Does nothing when either
    /// viewer is null.
    /// </summary>
    private void StopOldPlayerStartNewPlayer(Image2dViewModel oldActiveViewer, Image2dViewModel newActiveViewer)
    {
      if (oldActiveViewer == null || newActiveViewer == null)
      {
        return;
      }

      foreach (var dimensionView in oldActiveViewer.ViewAspect.Dimensions)
      {
        var tmpIdent = dimensionView.Dimension.ToString();
        if (dimensionView.IsPlaying && newActiveViewer.Dimensions.Contains(tmpIdent))
        {
          dimensionView.IsPlaying = false;
          newActiveViewer.Dimensions[tmpIdent].IsPlaying = true;

          break;
        }
      }

      if (oldActiveViewer.IsTotalTimeAvailable && oldActiveViewer.TotalTimeDefinition.IsPlaying && newActiveViewer.IsTotalTimeAvailable)
      {
        oldActiveViewer.TotalTimeDefinition.IsPlaying = false;
        newActiveViewer.TotalTimeDefinition.IsPlaying = true;
      }

      newActiveViewer.Player.Speed = oldActiveViewer.Player.Speed;
      newActiveViewer.Player.AutoLoop = oldActiveViewer.Player.AutoLoop;
      if (oldActiveViewer.Player.IsPlayModeForward)
      {
        newActiveViewer.Player.Play();
      }
      else if (oldActiveViewer.Player.IsPlayModeAutoReverse)
      {
        newActiveViewer.Player.PlayAutoReverse();
      }
      else if (oldActiveViewer.Player.IsPlayModeReverse)
      {
        newActiveViewer.Player.PlayBackwards();
      }

      oldActiveViewer.Player.StopPlay();
    }

    /// <summary>
    /// Applies the per-entry settings through ArrangedDocumentHelper; with both flags false, or
    /// without a collection, nothing happens.
    /// </summary>
    private void UpdateViewerSettingsInArrangedDocuments(bool updateDimensions, bool updateDisplay)
    {
      if (updateDimensions || updateDisplay)
      {
        if (this.arrangedDocuments != null)
        {
          foreach (ArrangedDocument arrangedDocument in this.arrangedDocuments.Items)
          {
            ArrangedDocumentHelper.UpdateViewerSettingsInArrangedDocument(arrangedDocument, updateDimensions, updateDisplay);
          }
        }
      }
    }

    private void UpdateZoomSettingInArrangedDocuments()
    {
      if (this.arrangedDocuments != null)
      {
        foreach (ArrangedDocument arrangedDocument in this.arrangedDocuments.Items)
        {
          ArrangedDocumentHelper.UpdateZoomSettingInArrangedDocument(arrangedDocument);
        }
      }
    }

    /// <summary>
    /// Copies one property of the active viewer to every other viewer by reflection. The name must
    /// be a public, writable property on each viewer's runtime type. Otherwise GetProperty returns
    /// null and the call throws a NullReferenceException.
    /// </summary>
    private void SynchronizeProperty(string propertyName)
    {
      var property = this.activeImageViewer.GetType().GetProperty(propertyName);
      var value = property.GetValue(this.activeImageViewer, null);

      foreach (ArrangedDocument arrangedDocument in this.arrangedDocuments.Items)
      {
        if (arrangedDocument != null)
        {
          var viewer = arrangedDocument.Viewer as Image2dViewModel;
          if (viewer != null && viewer != this.activeImageViewer)
          {
            var childProperty = viewer.GetType().GetProperty(propertyName);
            childProperty.SetValue(viewer, value, null);
          }
        }
      }
    }

    /// <summary>
    /// Pans every other viewer by the same screen distance as the active one. The active viewer's
    /// offset from its entry's stored ViewportOrigin is scaled by active zoom over other zoom and
    /// added to each entry's own stored origin. For example, moving the active viewport from x 100
    /// to 140 at zoom 2 moves a viewer at zoom 1 by 80 from its stored origin. Viewers at zoom 0
    /// are skipped to avoid dividing by zero.
    /// </summary>
    private void SynchronizeViewport()
    {
      var viewport = this.activeImageViewer.Viewport;
      var activeViewportOrigin = new Point(viewport.Left, viewport.Top);
      var originOffset = activeViewportOrigin - this.activeArrangedDocument.ViewportOrigin;
      var activeImageViewerZoom = this.activeImageViewer.Zoom;

      foreach (ArrangedDocument arrangedDocument in this.arrangedDocuments.Items)
      {
        if (arrangedDocument != null)
        {
          var viewer = arrangedDocument.Viewer as Image2dViewModel;
          if (viewer != null && viewer != this.activeImageViewer && viewer.Zoom != 0.0d)
          {
            // calculate new origins
            double scaleFactor = activeImageViewerZoom / viewer.Zoom;
            double newX = arrangedDocument.ViewportOrigin.X + scaleFactor * originOffset.X;
            double newY = arrangedDocument.ViewportOrigin.Y + scaleFactor * originOffset.Y;

            // When the target equals the current origin, the one-pixel nudge makes the next
            // assignment differ from the current value, so the viewer still registers the update.
            if (viewer.ViewportOrigin.X == newX && viewer.ViewportOrigin.Y == newY)
            {
              // mimic viewOrigin change because imageviewer property change does not know point notation
              viewer.ViewportOrigin = new Point(viewer.ViewportOrigin.X + 1, viewer.ViewportOrigin.Y);
            }

            // new origin will be set and only updated when the origin has changed
            viewer.ViewportOrigin = new Point(newX, newY);
          }
        }
      }
    }

    /// <summary>
    /// Scales every other viewer's stored zoom by the active viewer's change against its own stored
    /// zoom. For example, active stored 1.0 and now 1.5 gives 1.5, so a viewer stored at 0.5 gets
    /// 0.75. Nothing happens when the active entry's stored zoom is 0.
    /// </summary>
    private void SynchronizeZoom()
    {
      if (this.activeArrangedDocument.Zoom != 0.0d)
      {
        var fac = this.activeImageViewer.Zoom / this.activeArrangedDocument.Zoom;
        foreach (ArrangedDocument arrangedDocument in this.arrangedDocuments.Items)
        {
          if (arrangedDocument != null)
          {
            var viewer = arrangedDocument.Viewer as Image2dViewModel;
            if (viewer != null && viewer != this.activeImageViewer)
            {
              viewer.Zoom = arrangedDocument.Zoom * fac;
            }
          }
        }
      }
    }

    /// <summary>
    /// Moves every other viewer through its planes by the same steps as the active one. For each
    /// dimension except X, Y and C, the delta between the active viewer's bounds and its entry's
    /// CurrentBounds is added to each entry's CurrentBounds. The result is clamped to that viewer's
    /// own document range. For example, T moving from 3 to 5 gives +2; an entry stored at T 10 with
    /// T size 11 from 0 gets 12, clamped to 10.
    /// </summary>
    private void SynchronizeImageAccessorBounds()
    {
      var activeBounds = this.activeImageViewer.ImageAccessorBounds;
      var oldBounds = this.activeArrangedDocument.CurrentBounds;
      // Without stored bounds for the active entry there is no reference, so nothing is
      // synchronized.
      if (oldBounds == null)
      {
        return;
      }

      var delta = new SubsetBounds();
      foreach (ImageDimensionRange range in activeBounds)
      {
        ImageDimension rangeDimension = range.Dimension;
        if (rangeDimension == ImageDimension.X || rangeDimension == ImageDimension.Y || rangeDimension == ImageDimension.C)
        {
          continue;
        }

        delta.SetStart(rangeDimension, range.Start - oldBounds.GetStart(rangeDimension));
      }

      bool sceneVisualViewchanged = false;
      bool isSceneVisualDimension = false;
      // The active entry's scene flag is updated here so the next call compares against the
      // current state; other viewers get the flag only when it changed.
      if (this.activeImageViewer.ViewAspect.Dimensions.Contains("S"))
      {
        var oldSceneVisualViewModel = this.activeArrangedDocument.IsSceneVisualDimension;
        isSceneVisualDimension = this.activeImageViewer.ViewAspect.Dimensions["S"].IsVisualDimensionCurrently;

        sceneVisualViewchanged = oldSceneVisualViewModel != isSceneVisualDimension;
        this.activeArrangedDocument.IsSceneVisualDimension = isSceneVisualDimension;
      }

      foreach (ArrangedDocument arrangedDocument in this.arrangedDocuments.Items)
      {
        if (arrangedDocument != null)
        {
          var viewer = arrangedDocument.Viewer as Image2dViewModel;
          if (viewer != null && viewer != this.activeImageViewer)
          {
            foreach (ImageDimensionRange range in delta)
            {
              var dim = range.Dimension;
              var tmpIdent = dim.ToString();
              if (dim == ImageDimension.X || dim == ImageDimension.Y || dim == ImageDimension.C)
              {
                continue;
              }

              // Viewers whose view lacks this dimension are left alone for it.
              if (viewer.ViewAspect.Dimensions.Contains(tmpIdent))
              {
                var start = viewer.ImageDocumentBounds.GetStart(dim);
                var end = start + viewer.ImageDocumentBounds.GetSize(dim) - 1;

                var i = arrangedDocument.CurrentBounds.GetStart(dim) + range.Start;
                i = Math.Max(start, Math.Min(end, i));

                viewer.ViewAspect.SetCurrentIndex(dim, i);
                if (tmpIdent == "S")
                {
                  if (sceneVisualViewchanged)
                  {
                    viewer.ViewAspect.Dimensions["S"].IsVisualDimensionCurrently = isSceneVisualDimension;
                    arrangedDocument.IsSceneVisualDimension = isSceneVisualDimension;
                  }
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Selects the channel at the same index in every other viewer. An index of -1 (no selection,
    /// or a selection not found) or one beyond a viewer's channel count leaves that viewer
    /// unchanged.
    /// </summary>
    private void SynchronizeSelectedChannel()
    {
      int index = this.activeDisplaySetting.Channels.IndexOf(this.activeDisplaySetting.SelectedChannel);

      foreach (ArrangedDocument arrangedDocument in this.arrangedDocuments.Items)
      {
        if (arrangedDocument != null)
        {
          var viewer = arrangedDocument.Viewer as Image2dViewModel;
          if (viewer != null && viewer != this.activeImageViewer && index >= 0 && index < viewer.DisplaySetting.Channels.Count)
          {
            viewer.DisplaySetting.SelectedChannel = viewer.DisplaySetting.Channels[index];
          }
        }
      }
    }

    private void SynchronizeMergeChannels()
    {
      foreach (ArrangedDocument arrangedDocument in this.arrangedDocuments.Items)
      {
        if (arrangedDocument != null)
        {
          var viewer = arrangedDocument.Viewer as Image2dViewModel;
          if (viewer != null && viewer != this.activeImageViewer)
          {
            viewer.DisplaySetting.MergeChannels = this.activeDisplaySetting.MergeChannels;
          }
        }
      }
    }

    private void SynchronizeShowRangeIndicator()
    {
      foreach (ArrangedDocument arrangedDocument in this.arrangedDocuments.Items)
      {
        if (arrangedDocument != null)
        {
          var viewer = arrangedDocument.Viewer as Image2dViewModel;
          if (viewer != null && viewer != this.activeImageViewer)
          {
            viewer.DisplaySetting.ShowRangeIndicator = this.activeDisplaySetting.ShowRangeIndicator;
          }
        }
      }
    }

    /// <summary>
    /// The other Synchronize methods of this kind below copy the value as is to the channel at the
    /// same index, and skip viewers that have fewer channels.
    /// </summary>
    private void SynchronizeIsSelected(bool isSelected, int channelIndex)
    {
      foreach (ArrangedDocument arrangedDocument in this.arrangedDocuments.Items)
      {
        if (arrangedDocument != null)
        {
          var viewer = arrangedDocument.Viewer as Image2dViewModel;
          if (viewer != null && viewer != this.activeImageViewer && channelIndex < viewer.DisplaySetting.Channels.Count)
          {
            viewer.DisplaySetting.Channels[channelIndex].IsSelected = isSelected;
          }
        }
      }
    }

    /// <summary>
    /// Low is moved by a delta measured against the active entry's stored Low, not against the
    /// previous value. The delta is rescaled by bit depth (other entry's ratio divided by the
    /// active entry's ratio), added to each entry's stored Low, clamped to 0..1 and written to its
    /// viewer. For example, a 12-bit active channel (4096) and a 16-bit entry (65536) give a factor
    /// of 16, so a delta of 0.01 becomes 0.16.
    /// </summary>
    private void SynchronizeLow(double low, int channelIndex)
    {
      // Nothing happens when the active entry has no channel at this index.
      if (channelIndex < this.activeArrangedDocument.DisplaySetting.Channels.Count)
      {
        // the slider thumb in the channel settings control has been moved.
        // get its relative delta to the other channels according to pixel count
        double deltaLow = low - this.activeArrangedDocument.DisplaySetting.Channels[channelIndex].Low;
        double ratioNumberActiveDoc = 1.0d / GetRatioNumberBasedOnComponentBitCount(this.activeArrangedDocument, channelIndex);

        foreach (ArrangedDocument arrangedDocument in this.arrangedDocuments.Items)
        {
          if (arrangedDocument != null)
          {
            var viewer = arrangedDocument.Viewer as Image2dViewModel;
            if (viewer != null && viewer != this.activeImageViewer && channelIndex < viewer.DisplaySetting.Channels.Count && channelIndex < arrangedDocument.DisplaySetting.Channels.Count)
            {
              double ratioNumberCurrentDoc = GetRatioNumberBasedOnComponentBitCount(arrangedDocument, channelIndex);
              double newLow = arrangedDocument.DisplaySetting.Channels[channelIndex].Low + ratioNumberCurrentDoc * ratioNumberActiveDoc * deltaLow;
              newLow = Math.Min(1.0d, Math.Max(0.0d, newLow));

              viewer.DisplaySetting.Channels[channelIndex].Low = newLow;
            }
          }
        }
      }
    }

    /// <summary>
    /// Mirrors SynchronizeLow for the upper limit, with the same bit-depth scaling and 0..1 clamp.
    /// </summary>
    private void SynchronizeHigh(double high, int channelIndex)
    {
      if (channelIndex < this.activeArrangedDocument.DisplaySetting.Channels.Count)
      {
        // the slider thumb in the channel settings control has been moved.
        // get its relative delta to the other channels according to pixel count
        double deltaHigh = high - this.activeArrangedDocument.DisplaySetting.Channels[channelIndex].High;
        double ratioNumberActiveDoc = 1.0d / GetRatioNumberBasedOnComponentBitCount(this.activeArrangedDocument, channelIndex);

        foreach (ArrangedDocument arrangedDocument in this.arrangedDocuments.Items)
        {
          if (arrangedDocument != null)
          {
            var viewer = arrangedDocument.Viewer as Image2dViewModel;
            if (viewer != null && viewer != this.activeImageViewer && channelIndex < viewer.DisplaySetting.Channels.Count && channelIndex < arrangedDocument.DisplaySetting.Channels.Count)
            {
              double ratioNumberCurrentDoc = GetRatioNumberBasedOnComponentBitCount(arrangedDocument, channelIndex);
              double newHigh = arrangedDocument.DisplaySetting.Channels[channelIndex].High + ratioNumberCurrentDoc * ratioNumberActiveDoc * deltaHigh;
              newHigh = Math.Min(1.0d, Math.Max(0.0d, newHigh));

              viewer.DisplaySetting.Channels[channelIndex].High = newHigh;
            }
          }
        }
      }
    }

    /// <summary>
    /// Gamma is shifted by a plain delta, without bit-depth scaling, and clamped to 0.01..16. For
    /// example, active stored 1.0 now 1.4 gives +0.4, so an entry stored at 0.8 becomes 1.2.
    /// </summary>
    private void SynchronizeGamma(double gamma, int channelIndex)
    {
      if (channelIndex < this.activeArrangedDocument.DisplaySetting.Channels.Count)
      {
        double deltaGamma = gamma - this.activeArrangedDocument.DisplaySetting.Channels[channelIndex].Gamma;

        foreach (ArrangedDocument arrangedDocument in this.arrangedDocuments.Items)
        {
          if (arrangedDocument != null)
          {
            var viewer = arrangedDocument.Viewer as Image2dViewModel;
            if (viewer != null && viewer != this.activeImageViewer && channelIndex < viewer.DisplaySetting.Channels.Count && channelIndex < arrangedDocument.DisplaySetting.Channels.Count)
            {
              double newGamma = arrangedDocument.DisplaySetting.Channels[channelIndex].Gamma + deltaGamma;
              newGamma = Math.Min(16.0d, Math.Max(0.01d, newGamma));

              viewer.DisplaySetting.Channels[channelIndex].Gamma = newGamma;
            }
          }
        }
      }
    }

    private void SynchronizeLowerBestFitThreshold(double lowerBestFitThreshold, int channelIndex)
    {
      foreach (ArrangedDocument arrangedDocument in this.arrangedDocuments.Items)
      {
        if (arrangedDocument != null)
        {
          var viewer = arrangedDocument.Viewer as Image2dViewModel;
          if (viewer != null && viewer != this.activeImageViewer && channelIndex < viewer.DisplaySetting.Channels.Count)
          {
            viewer.DisplaySetting.Channels[channelIndex].LowerBestFitThreshold = lowerBestFitThreshold;
          }
        }
      }
    }

    private void SynchronizeUpperBestFitThreshold(double upperBestFitThreshold, int channelIndex)
    {
      foreach (ArrangedDocument arrangedDocument in this.arrangedDocuments.Items)
      {
        if (arrangedDocument != null)
        {
          var viewer = arrangedDocument.Viewer as Image2dViewModel;
          if (viewer != null && viewer != this.activeImageViewer && channelIndex < viewer.DisplaySetting.Channels.Count)
          {
            viewer.DisplaySetting.Channels[channelIndex].UpperBestFitThreshold = upperBestFitThreshold;
          }
        }
      }
    }

    private void SynchronizeAutoApplyMode(AutoMappingMode autoApplyMode, int channelIndex)
    {
      foreach (ArrangedDocument arrangedDocument in this.arrangedDocuments.Items)
      {
        if (arrangedDocument != null)
        {
          var viewer = arrangedDocument.Viewer as Image2dViewModel;
          if (viewer != null && viewer != this.activeImageViewer && channelIndex < viewer.DisplaySetting.Channels.Count)
          {
            viewer.DisplaySetting.Channels[channelIndex].AutoApplyMode = autoApplyMode;
          }
        }
      }
    }

    private void SynchronizeIsAutoApplyEnabled(bool isAutoApplyEnabled, int channelIndex)
    {
      foreach (ArrangedDocument arrangedDocument in this.arrangedDocuments.Items)
      {
        if (arrangedDocument != null)
        {
          var viewer = arrangedDocument.Viewer as Image2dViewModel;
          if (viewer != null && viewer != this.activeImageViewer && channelIndex < viewer.DisplaySetting.Channels.Count)
          {
            viewer.DisplaySetting.Channels[channelIndex].IsAutoApplyEnabled = isAutoApplyEnabled;
          }
        }
      }
    }

    /// <summary>
    /// Same delta-and-clamp rule as SynchronizeGamma, with the same 0.01..16 range, applied to the
    /// channel weight.
    /// </summary>
    private void SynchronizeChannelWeight(double weight, int channelIndex)
    {
      if (channelIndex < this.activeArrangedDocument.DisplaySetting.Channels.Count)
      {
        double deltaWeight = weight - this.activeArrangedDocument.DisplaySetting.Channels[channelIndex].Weight;

        foreach (ArrangedDocument arrangedDocument in this.arrangedDocuments.Items)
        {
          if (arrangedDocument != null)
          {
            var viewer = arrangedDocument.Viewer as Image2dViewModel;
            if (viewer != null && viewer != this.activeImageViewer && channelIndex < viewer.DisplaySetting.Channels.Count && channelIndex < arrangedDocument.DisplaySetting.Channels.Count)
            {
              double newWeight = arrangedDocument.DisplaySetting.Channels[channelIndex].Weight + deltaWeight;
              newWeight = Math.Min(16.0d, Math.Max(0.01d, newWeight));

              viewer.DisplaySetting.Channels[channelIndex].Weight = newWeight;
            }
          }
        }
      }
    }

    /// <summary>
    /// The same collection object received from the active channel is assigned to every other
    /// viewer.
    /// </summary>
    private void SynchronizeSplinePoints(PointCollection splinePoints, int channelIndex)
    {
      foreach (ArrangedDocument arrangedDocument in this.arrangedDocuments.Items)
      {
        if (arrangedDocument != null)
        {
          var viewer = arrangedDocument.Viewer as Image2dViewModel;
          if (viewer != null && viewer != this.activeImageViewer && channelIndex < viewer.DisplaySetting.Channels.Count)
          {
            viewer.DisplaySetting.Channels[channelIndex].SplinePoints = splinePoints;
          }
        }
      }
    }

    private void SynchronizeIsSplineMode(bool isSplineMode, int channelIndex)
    {
      foreach (ArrangedDocument arrangedDocument in this.arrangedDocuments.Items)
      {
        if (arrangedDocument != null)
        {
          var viewer = arrangedDocument.Viewer as Image2dViewModel;
          if (viewer != null && viewer != this.activeImageViewer && channelIndex < viewer.DisplaySetting.Channels.Count)
          {
            viewer.DisplaySetting.Channels[channelIndex].IsSplineMode = isSplineMode;
          }
        }
      }
    }

    private void SynchronizeColorMode(ChannelColorModes colorMode, int channelIndex)
    {
      foreach (ArrangedDocument arrangedDocument in this.arrangedDocuments.Items)
      {
        if (arrangedDocument != null)
        {
          var viewer = arrangedDocument.Viewer as Image2dViewModel;
          if (viewer != null && viewer != this.activeImageViewer && channelIndex < viewer.DisplaySetting.Channels.Count)
          {
            viewer.DisplaySetting.Channels[channelIndex].ColorMode = colorMode;
          }
        }
      }
    }

    private void SynchronizeColor(Color color, int channelIndex)
    {
      foreach (ArrangedDocument arrangedDocument in this.arrangedDocuments.Items)
      {
        if (arrangedDocument != null)
        {
          var viewer = arrangedDocument.Viewer as Image2dViewModel;
          if (viewer != null && viewer != this.activeImageViewer && channelIndex < viewer.DisplaySetting.Channels.Count)
          {
            viewer.DisplaySetting.Channels[channelIndex].Color = color;
          }
        }
      }
    }

    #region Image Synthesis stuff

    public MetadataListItemCollection ImageCreationModeItems
    {
      get
      {
        return this.imageCreationModeItems;
      }
    }

    /// <summary>
    /// null is ignored, so the mode is never null; any other string is accepted and treated as in
    /// the switches below.
    /// </summary>
    public string ImageCreationMode
    {
      get
      {
        return this.imageCreationMode;
      }

      set
      {
        if (this.imageCreationMode != value && value != null)
        {
          this.imageCreationMode = value;

          this.OnPropertyChanged("ImageCreationMode");
        }
      }
    }

    public MetadataListItemCollection InterpolationModeItems
    {
      get
      {
        return this.interpolationModeItems;
      }
    }

    public Interpolation InterpolationMode
    {
      get
      {
        return this.interpolationMode;
      }

      set
      {
        if (this.interpolationMode != value)
        {
          this.interpolationMode = value;

          this.OnPropertyChanged("InterpolationMode");
        }
      }
    }

    /// <summary>
    /// No range check; the value goes straight into the size sum and the tile offsets of the next
    /// run.
    /// </summary>
    public int ImageSpacing
    {
      get
      {
        return this.imageSpacing;
      }

      set
      {
        if (this.imageSpacing != value)
        {
          this.imageSpacing = value;

          this.OnPropertyChanged("ImageSpacing");
        }
      }
    }

    public Color SpacingColor
    {
      get
      {
        return this.spacingColor;
      }

      set
      {
        if (this.spacingColor != value)
        {
          this.spacingColor = value;

          this.OnPropertyChanged("SpacingColor");
        }
      }
    }

    public bool AreAnnotationsBurntIn
    {
      get
      {
        return this.areAnnotationsBurntIn;
      }

      set
      {
        if (this.areAnnotationsBurntIn != value)
        {
          this.areAnnotationsBurntIn = value;

          this.OnPropertyChanged("AreAnnotationsBurntIn");
        }
      }
    }

    /// <summary>
    /// Set true by Create and set false only by the completion handler or when Create fails.
    /// </summary>
    public bool ImageCreationRunning
    {
      get
      {
        return this.imageCreationRunning;
      }

      set
      {
        if (this.imageCreationRunning != value)
        {
          this.imageCreationRunning = value;
          this.OnPropertyChanged("ImageCreationRunning");
        }
      }
    }

    /// <summary>
    /// Starts one creation run on the worker. Mode, RowCount and ColumnCount are read here on the
    /// calling thread and passed as arguments, so the worker does not read those properties. When
    /// the worker is still busy, the call returns with the running flag left true; the running
    /// job's completion clears it. Any exception resets the flag and is rethrown.
    /// </summary>
    public void Create()
    {
      this.ImageCreationRunning = true;

      try
      {
        this.EnsureWorker();

        if (this.worker.IsBusy)
        {
          return;
        }

        object[] arguments = this.InitializeArgumentsForBackgroundWorker(this.imageCreationMode, this.RowCount, this.ColumnCount);
        this.worker.RunWorkerAsync(arguments);

        // The progress job is shown only inside a running application context; the initial report
        // of 1 matches the lower bound of CalculateProgress.
        if (this.progressJob != null && ApplicationContext.Current != null)
        {
          this.progressJob.Update();
          ApplicationJobManager.Instance.Add(this.progressJob);
        }

        this.worker.ReportProgress(1);
      }
      catch
      {
        this.ImageCreationRunning = false;
        throw;
      }
    }

    /// <summary>
    /// Picks the layer collection in the new document that receives a tile's overlays. For the
    /// per-plane modes, it opens the metadata node for the plane index taken from subBounds, which
    /// CopyArrangedDocumentPixelsToArray set to the source start plus the loop index. The current
    /// view uses the document-level layers.
    /// </summary>
    private static GraphicLayerCollection GetLayersForBounds(ImageDocument imageDocument, SubsetBounds subBounds, string imageCreationMode)
    {
      GraphicLayerCollection graphicLayerCollection = null;

      ImageMetadataNode metadata = null;
      switch (imageCreationMode)
      {
        case "TimeLapse":
          metadata = imageDocument.Metadata.MetadataNodes.Open(new SubsetBounds() { StartT = subBounds.StartT });
          graphicLayerCollection = metadata.Layers;
          break;

        case "ZStack":
          metadata = imageDocument.Metadata.MetadataNodes.Open(new SubsetBounds() { StartZ = subBounds.StartZ });
          graphicLayerCollection = metadata.Layers;
          break;

        case "Rotation":
          metadata = imageDocument.Metadata.MetadataNodes.Open(new SubsetBounds() { StartR = subBounds.StartR });
          graphicLayerCollection = metadata.Layers;
          break;
        default:
          graphicLayerCollection = imageDocument.Metadata.Layers;
          break;
      }

      return graphicLayerCollection;
    }

    /// <summary>
    /// Renders the viewer's display of roiBounds at zoom 1 with its own display setting, optionally
    /// with annotations drawn on top, and resamples it by scale in both axes. Throws for a null
    /// viewer, and through ProcessingExceptionHelper when the resample faulted. The result is
    /// always Gray8.
    /// </summary>
    private static ImageSubBlock CreateResampledSubBlock(Image2dViewModel viewer, SubsetBounds roiBounds, double scale, Interpolation interpolationMode, bool burnInAnnotations, GraphicLayerCollection layers)
    {
      if (viewer == null)
      {
        throw new ArgumentNullException("viewer");
      }

      double zoom = 1.0;
      var roiBitmapSource = viewer.GetRenderBitmapSource(roiBounds, viewer.DisplaySetting, zoom);

      if (burnInAnnotations)
      {
        roiBitmapSource = RenderGraphicsLayer(roiBitmapSource, new Rect(roiBounds.StartX, roiBounds.StartY, roiBounds.SizeX, roiBounds.SizeY), layers);
        // The annotated bitmap from RenderGraphicsLayer is Pbgra32 and is converted here before
        // the copy.
        roiBitmapSource = new FormatConvertedBitmap(roiBitmapSource, PixelFormats.Gray8, null, 0);
      }

      var roiBitmapSourcePixelType = PixelType.Gray8; 
      // Stride and buffer are sized for Gray8, one byte per pixel of the region width.
      int roiBitmapSourceStride = PixelHelper.GetBytesPerPixel(roiBitmapSourcePixelType) * roiBounds.SizeX;

      var byteArray = new byte[roiBitmapSourceStride * roiBounds.SizeY];
      int offset = 0;

      // Int32Rect.Empty copies the whole source bitmap into the buffer.
      roiBitmapSource.CopyPixels(Int32Rect.Empty, byteArray, roiBitmapSourceStride, offset);

      // The sub block starts at 0,0 so the resample works in local coordinates; T and Z starts are
      // kept when the region has them.
      var imageSubBlockBounds = new SubsetBounds(0, 0, roiBounds.SizeX, roiBounds.SizeY);
      if (roiBounds.Contains(ImageDimension.T))
      {
        imageSubBlockBounds.StartT = roiBounds.StartT;
      }

      if (roiBounds.Contains(ImageDimension.Z))
      {        
        imageSubBlockBounds.StartZ = roiBounds.StartZ;
      }

      var roiImageSubBlock = new ImageSubBlock();
      roiImageSubBlock.Initialize(roiBitmapSourcePixelType, imageSubBlockBounds);
      roiImageSubBlock.CopyPixelsFromArray(imageSubBlockBounds, Int32Rect.Empty, byteArray, roiBitmapSourceStride, offset, roiBitmapSourcePixelType, Int32Rect.Empty, Int32Rect.Empty);

      var resample = new Resample();
      resample.Input = roiImageSubBlock;
      resample.ScaleX = scale;
      resample.ScaleY = scale;
      resample.ForceSizes = true;
      resample.Interpolation = interpolationMode;

      // The standalone accessor supplies only bounds and pixel type so Resample can work out the
      // output size, which then sizes the output sub block.
      var imageAccessor = ImageAccessor.CreateStandaloneInstance(imageSubBlockBounds, roiBitmapSourcePixelType);
      var outBounds = resample.GetOutputBounds(imageAccessor);

      var resampleImageSubBlock = new ImageSubBlock();
      resampleImageSubBlock.Initialize(roiBitmapSourcePixelType, outBounds);
      resample.Output = resampleImageSubBlock;
      resample.Execute();
      ProcessingExceptionHelper.ThrowIfFaulted(typeof(MultiImageSplitViewModel), resample);

      return resample.Output as ImageSubBlock;
    }

    /// <summary>
    /// Draws the layers over background into a bitmap of the same pixel size at 96 dpi. The
    /// background is drawn at roi in image coordinates, and the visual is offset by minus the roi
    /// origin, so roi's top-left lands at pixel 0,0. Freezing makes the bitmap read-only and usable
    /// from threads other than the one that made it.
    /// </summary>
    private static BitmapSource RenderGraphicsLayer(BitmapSource background, Rect roi, GraphicLayerCollection layers)
    {
      var rendertargetbitmap = new RenderTargetBitmap(background.PixelWidth, background.PixelHeight, 96, 96, PixelFormats.Pbgra32);

      var drawingVisual = new DrawingVisual();
      var renderContext = new Zenlelio.Micro.Graphics.RenderContext();
      renderContext.Scale = 1d;
      renderContext.Viewport = roi;
      drawingVisual.Offset = new Vector(-roi.Left, -roi.Top);

      RenderAnnotationGraphicElements(background, roi, layers, drawingVisual);
      rendertargetbitmap.Render(drawingVisual);
      rendertargetbitmap.Freeze();

      return rendertargetbitmap;
    }

    /// <summary>
    /// Layers and elements are drawn in collection order, so later ones paint over earlier ones;
    /// the render context's viewport is the same roi the background is drawn into.
    /// </summary>
    private static void RenderAnnotationGraphicElements(BitmapSource bitmapSource, Rect rectOfImageAccessor, GraphicLayerCollection layers, DrawingVisual drawingVisual)
    {
      using (DrawingContext dc = drawingVisual.RenderOpen())
      {
        dc.DrawImage(bitmapSource, rectOfImageAccessor);

        var renderContext = new Zenlelio.Micro.Graphics.RenderContext();
        renderContext.Viewport = rectOfImageAccessor;

        foreach (Zenlelio.Micro.Graphics.GraphicLayer graphicLayer in layers)
        {
          foreach (Zenlelio.Micro.Graphics.GraphicElement graphicElement in graphicLayer.Elements)
          {
            graphicElement.Render(dc, renderContext);
          }
        }
      }
    }

    /// <summary>
    /// Wires the worker, its progress reporting and its handlers only once, so repeated Create
    /// calls do not subscribe twice.
    /// </summary>
    private void EnsureWorker()
    {
      if (this.worker == null)
      {
        this.worker = new BackgroundWorker();
        this.worker.WorkerReportsProgress = true;

        this.progressJob = ProgressJob.Create(this.worker);
        this.progressJob.Name = Localizer.Instance.GetString("MultiImageSplitView_SplitterModeImageCreation", "Splitter Mode Image Creation");
        this.progressJob.Message = this.progressJob.Name;

        this.worker.DoWork += this.BackgroundWorker_DoWork;
        this.worker.RunWorkerCompleted += this.BackgroundWorker_RunWorkerCompleted;
      }
    }

    /// <summary>
    /// Runs on a thread-pool thread. Arguments come in the order built by
    /// InitializeArgumentsForBackgroundWorker; the casts throw if the row or column value is not an
    /// int. An empty mode or an empty grid skips creation but still reports 100. Errors inside the
    /// try are logged, shown to the user and clear createdImage, so nothing is added afterwards.
    /// </summary>
    private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
    {
      var currentArgument = e.Argument as object[];
      if (currentArgument == null || currentArgument.Length < 3)
      {
        // Thrown outside the try, so the worker passes it to RunWorkerCompleted, whose finally
        // block still resets the state.
        throw new ArgumentException("The background worker for image creation in Splitter Mode needs three arguments.");
      }

      var imageCreationMode = currentArgument[0] as string;
      int rowCount = (int)currentArgument[1];
      int columnCount = (int)currentArgument[2];

      var tmpBackgroundWorker = sender as BackgroundWorker;

      try
      {
        if (!string.IsNullOrEmpty(imageCreationMode) && rowCount > 0 && columnCount > 0)
        {
          this.CreateImage(tmpBackgroundWorker, imageCreationMode, rowCount, columnCount);
        }

        if (tmpBackgroundWorker != null)
        {
          tmpBackgroundWorker.ReportProgress(100);
        }
      }
      catch (Exception ex)
      {
        this.createdImage = null;
        Log.Error(ex);
        LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Failure, ex.Message));
      }
    }

    /// <summary>
    /// Runs after DoWork ends, on the thread that started the worker, and adds the created document
    /// marked modified only inside an application context. The finally block always clears the
    /// result, the running flag and the progress job, even when adding fails.
    /// </summary>
    private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      try
      {
        ImageDocument newDocument = this.createdImage;
        if (ApplicationContext.Current != null && newDocument != null)
        {
          newDocument.IsModified = true;
          DocumentContainerArea.Instance.Add(newDocument);
        }
      }
      finally
      {
        this.createdImage = null;
        this.ImageCreationRunning = false;

        if (ApplicationContext.Current != null && this.progressJob != null)
        {
          ApplicationJobManager.Instance.Remove(this.progressJob);
        }
      }
    }

    /// <summary>
    /// Index order 0 mode, 1 rows, 2 columns must match the reads in BackgroundWorker_DoWork.
    /// </summary>
    private object[] InitializeArgumentsForBackgroundWorker(string imageCreationMode, int rowCount, int columnCount)
    {
      var arguments = new object[3];

      arguments[0] = imageCreationMode;
      arguments[1] = rowCount;
      arguments[2] = columnCount;

      return arguments;
    }

    /// <summary>
    /// Works out the pixel height of each grid row and width of each column. It returns false for
    /// an empty grid or a zero total height. Each cell's visible size is the viewport size, cut off
    /// where the accessor bounds end, times zoom, rounded. For example, viewport height 300 at Y
    /// 400 over an accessor with StartY 0 and SizeY 512 gives min(300, 112) = 112, and at zoom 1.5
    /// that becomes 168.
    /// </summary>
    private bool FillImageCreationParameters(SplitterImageCreationParameters imageCreationParameters, string imageCreationMode)
    {
      var rowPixelHeight = imageCreationParameters.RowPixelHeight;
      var columnPixelWidth = imageCreationParameters.ColumnPixelWidth;

      var rows = rowPixelHeight.Length;
      var columns = columnPixelWidth.Length;

      if (rows < 1 || columns < 1)
      {
        return false;
      }

      // find the pixel height of the rows and the pixel widths
      // of the columns
      //
      // they are taken from the first existing image in each column - so use this one as a reference
      // for scaling
      int maxheightato = 0;
      // Per column: the visible height and width of the first cell in that column that has a
      // viewer, scanning top to bottom.
      var arrayPixelHeight = new int[columns];
      var arrayPixelWidth = new int[columns];

      // there is one index of the image which is used to scale the other images to (so - the full size one)
      int refIndex = rows;

      // be sure to really use non-existing images too - and adjust the row and column sizes.
      for (int column = 0; column < columns; column++)
      {
        // refIndex ends as the topmost row holding any viewer; rows above it keep height 0, though
        // spacing is still added for them.
        for (int row = 0; row < rows; row++)
        {
          var item = ArrangedDocumentCollection.GetItemAtPosition(this.ArrangedDocuments.Items, row, column);
          if (item == null)
          {
            continue; // do not break here.. if any image is missing, we enforce a scaled image at the end.. which is ok, because we also do a scale for components < 8 bit
          }

          var viewer = item.Viewer as Image2dViewModel;
          if (viewer != null)
          {
            if (refIndex > row)
            {
              refIndex = row;
            }

            var imageAccessor = viewer.GetRenderImageAccessor();
            var imageAccessorBounds = imageAccessor.Bounds;

            var viewport = viewer.Viewport;
            var zoom = viewer.Zoom;

            arrayPixelHeight[column] = (int)((Math.Min(viewport.Height, imageAccessorBounds.StartY + imageAccessorBounds.SizeY - viewport.Y) * zoom) + 0.5);
            arrayPixelWidth[column] = (int)((Math.Min(viewport.Width, imageAccessorBounds.StartX + imageAccessorBounds.SizeX - viewport.X) * zoom) + 0.5);

            if (arrayPixelHeight[column] > maxheightato)
            {
              maxheightato = arrayPixelHeight[column];
            }

            // Only the first viewer in each column is measured.
            break;
          }
        }
      }

      // the reference height which determines the scaling of all the other images.
      // (only width and height are changed)
      if (refIndex < rows)
      {
        // Only the reference row gets the largest measured height; the rows below it are sized in
        // the last pass.
        rowPixelHeight[refIndex] = maxheightato;
      }

      // scale the widths for the columns according to the maxheight
      for (int column = 0; column < columns; column++)
      {
        // calculate the new width of the image.
        // the scaling factor is the same as for the height
        if (maxheightato > arrayPixelHeight[column])
        {
          // Columns shorter than the tallest are widened by the same ratio, so all reference tiles
          // share one height. For example, heights 200 and 100 with width 150 for the second make
          // that width 300. Columns without a viewer stay at width 0.
          if (arrayPixelHeight[column] == 0)
          {
            arrayPixelWidth[column] = 0;
          }
          else
          {
            double ratio = ((double)maxheightato / arrayPixelHeight[column]);
            arrayPixelWidth[column] = (int)((ratio * arrayPixelWidth[column]) + 0.5);
          }
        }

        // store the (calculated) width in the array which is used
        // to initialize the pixel data block of the created image
        columnPixelWidth[column] = arrayPixelWidth[column];
      }

      // determination of the amount of space needed for one image only - I take the first one valid index
      int maxwidthato = 0;
      // maxwidthato is the width of the first column with a non-zero width and is the target width
      // when sizing the lower rows.
      for (int column = 0; column < columns; column++)
      {
        if (columnPixelWidth[column] > 0)
        {
          maxwidthato = columnPixelWidth[column];
          break;
        }
      }

      // the others (are starting from the refIndex + 1) are scaled according to the new height
      for (int row = refIndex + 1; row < rows; row++)
      {
        // For each row below the reference row, the first viewer in the row sets the height. That
        // height is scaled so the viewer's width would equal maxwidthato; for example width 100
        // and height 80 against 200 give 160.
        for (int column = 0; column < columns; column++)
        {
          var item = ArrangedDocumentCollection.GetItemAtPosition(this.ArrangedDocuments.Items, row, column);
          if (item == null)
          {
            continue;
          }

          var viewer = item.Viewer as Image2dViewModel;
          if (viewer != null)
          {
            var ray = viewer.GetRenderImageAccessor();
            var bounds = ray.Bounds;

            Rect rect = viewer.Viewport;
            double zoom = viewer.Zoom;

            int pixelHeight = (int)((Math.Min(rect.Height, bounds.StartY + bounds.SizeY - rect.Y) * zoom) + 0.5);
            int pixelWidth = (int)((Math.Min(rect.Width, bounds.StartX + bounds.SizeX - rect.X) * zoom) + 0.5);

            // in case that our new widths are too small..
            if (maxwidthato != pixelWidth)
            {
              double ratio = ((double)maxwidthato / pixelWidth);
              pixelHeight = (int)((ratio * pixelHeight) + 0.5);
            }

            rowPixelHeight[row] = pixelHeight;
            break;
          }
        }
      }

      // All-zero heights mean no viewer produced a visible area, so no image is created.
      int sum = 0;
      for (int row = 0; row < rowPixelHeight.Length; row++)
      {
        sum += rowPixelHeight[row];
      }

      if (sum == 0)
      {
        string info = "No image can be created due to zero height of the requested image.";
        Log.Info("Image Creation in SplitterMode: " + info);
        LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Information, info));

        this.createdImage = null;

        return false;
      }

      // depending on the selection, set to dimension to be used
      switch (imageCreationMode)
      {
        // Unknown means a single plane of the current view.
        case "TimeLapse":
          imageCreationParameters.Dimension = ImageDimension.T;
          break;

        case "ZStack":
          imageCreationParameters.Dimension = ImageDimension.Z;
          break;

        case "Rotation":
          imageCreationParameters.Dimension = ImageDimension.R;
          break;
        default:
          imageCreationParameters.Dimension = ImageDimension.None;
          break;
      }

      // The remaining fields are copied from the current settings so the worker uses the values as
      // they were at this point.
      imageCreationParameters.DimensionSize = GetDimensionSizeForImageCreationParameters(imageCreationParameters.Dimension, rows, columns);
      imageCreationParameters.PixelType = PixelType.Gray8;
      imageCreationParameters.ImageSpacing = this.imageSpacing;
      imageCreationParameters.AreAnnotationsBurntIn = this.areAnnotationsBurntIn;

      return true;
    }

    /// <summary>
    /// Largest extent in the given dimension among the documents inside the grid, never below 1;
    /// Unknown always gives 1. For example, T sizes 5 and 8 give 8.
    /// CopyArrangedDocumentPixelsToArray skips a document for plane indices past its own size.
    /// </summary>
    private int GetDimensionSizeForImageCreationParameters(ImageDimension dimension, int rowCount, int columnCount)
    {
      int sizeOfT = 1;

      if (dimension != ImageDimension.None)
      {
        foreach (var item in this.ArrangedDocuments.Items)
        {
          if (item.Row < rowCount && item.Column < columnCount)
          {
            if (item.Document != null)
            {
              sizeOfT = Math.Max(item.Document.Bounds.GetSize(dimension), sizeOfT);
            }
          }
        }
      }

      return sizeOfT;
    }

    /// <summary>
    /// Total size is the sum of the widths or heights plus one spacing per gap. For example, widths
    /// 100, 120 and 0 with spacing 2 give 224. Both arrays must have at least one entry, which
    /// FillImageCreationParameters ensures.
    /// </summary>
    private Size GetWidthAndHeightForNewImagePixelsArray(int[] rowPixelHeight, int[] columnPixelWidth, int imageSpacing)
    {
      int wminato = columnPixelWidth[0];
      for (int column = 1; column < columnPixelWidth.Length; column++)
      {
        wminato += imageSpacing + columnPixelWidth[column];
      }

      int hminato = rowPixelHeight[0];
      for (int row = 1; row < rowPixelHeight.Length; row++)
      {
        hminato += imageSpacing + rowPixelHeight[row];
      }

      return new Size(wminato, hminato);
    }

    /// <summary>
    /// Renders one grid cell for one plane and writes it into multiPixels at that cell's position.
    /// The visible region is taken from the viewer, moved to the requested plane and widened where
    /// needed so the tile fills its cell after scaling. Without burnt-in annotations, the cell's
    /// overlays are added to newDocument as separate elements. Returns early without a viewer or
    /// when the document has fewer planes than dimensionIndex needs.
    /// </summary>
    private void CopyArrangedDocumentPixelsToArray(ArrangedDocument arrangedItem, int dimensionIndex, byte[] multiPixels, int stride, SplitterImageCreationParameters creationParameters, ImageDocument newDocument)
    {
      var viewer = arrangedItem.Viewer as Image2dViewModel;

      if (viewer == null)
      {
        return;
      }

      Rect viewport = viewer.Viewport;
      var ray = viewer.GetRenderImageAccessor();
      var baseBounds = ray.Bounds; // this is the range which is really visible..depends on the zoom
      var bounds = arrangedItem.Document.Bounds; // this is the real range

      var bounds2 = viewer.ImageAccessorBounds.Clone(); // this is the range which is visible..in the GUI
      ImageDimension imageCreationImageDimension = creationParameters.Dimension;
      if (imageCreationImageDimension != ImageDimension.None)
      {
        if (dimensionIndex < bounds.GetSize(imageCreationImageDimension))
        {
          // The plane index counts from the document's own start in that dimension.
          bounds2.SetStart(imageCreationImageDimension, bounds.GetStart(imageCreationImageDimension) + dimensionIndex);
        }
        else
        {
          return;
        }
      }

      // The accessor is created for the chosen plane so the measurements below refer to that
      // plane's data.
      var accessor = arrangedItem.Document.CreateAccessor(bounds2);

      // for measuring the new bounds are necessary ... but we also have to determine what is left and not visible honestly
      var layers = accessor.GetLayers().Clone();
      // Measured values are computed on the cloned layers and then tied to the new bounds, so
      // overlays carry values for this plane.
      FeatureMeasurer.Measure(accessor, layers, viewer.DisplaySetting);
      GraphicsHelper.UpdateDataFrom(layers, accessor);
      GraphicsHelper.UpdateImageAccessorBounds(layers, new[] { bounds2 });

      // check the sizes: If the wanted sizes are larger than necessary (e.g. a singular "column" should be 4 pixel wide, but the viewer "takes" 5 .. so we resample..
      // this will not crash our application.. because we use it only for an empty array .. but it also means that maybe the images are not in the correct positions..
      // we cannot predict here what is correct.. because it depends on what is visible.

      // first calculate the wanted data (all zoom factors are the same: x should be equal y, because images are not flattened here .. should be ensured
      // the saved sizes were created with the rounded int of (size * zoom + 0.5), they are used to generate the new image.
      double canvasWidth = creationParameters.ColumnPixelWidth[arrangedItem.Column];   // this is what we want
      // zoomFactorX maps viewport pixels to canvas pixels; for example a 300-pixel column over a
      // 200-pixel viewport gives 1.5.
      int pixelWidth = (int)(viewport.Width + 0.5);
      double zoomFactorX = canvasWidth / pixelWidth; // the resize factor (from zoom to image: "non integer zoom")

      // take from viewport X, but only the part which is also visible with the accessor..
      int beginWX = (int)(viewport.X + 0.5);
      // When the viewport runs past the accessor end, the window start is moved back so the full
      // width fits. For example, X 400 and width 200 over StartX 0 and SizeX 512 leave 112, so the
      // start becomes 312 and covers 312 to 511.
      var widthP = baseBounds.StartX + baseBounds.SizeX - beginWX;
      if (pixelWidth > widthP)
      {
        beginWX = beginWX - (pixelWidth - widthP);
      }

      double canvasHeight = creationParameters.RowPixelHeight[arrangedItem.Row];
      int pixelHeight = (int)(viewport.Height + 0.5);
      double zoomFactorY = canvasHeight / pixelHeight; // the resize factor (from zoom to image: "non integer zoom")

      // take from viewport Y, but only the part which is also visible with the accessor..
      int beginWY = (int)(viewport.Y + 0.5);
      var heightP = baseBounds.StartY + baseBounds.SizeY - beginWY;
      if (pixelHeight > heightP)
      {
        beginWY = beginWY - (pixelHeight - heightP);
      }

      // now we have to find out if we need to resample
      // look at the case that the zoomFactors are different: Then we need accessor sizes which not really exist.. but are requested
      // e.g. the zoomfactor considered row width is smaller than the column height ratio).
      var factor = Math.Min(zoomFactorX, zoomFactorY); // upsampling factor to avoid information loss in the new images
      // Using the smaller factor lets one axis fill its cell exactly; the other axis takes more
      // source lines where they exist. For example, factors 1.5 across and 2.0 down give 1.5, so a
      // 400-pixel row wants (int)(400 / 1.5) = 266 source lines instead of 200, and the start
      // moves up by 33.
      if (zoomFactorY > factor)
      {
        // let us create different zoom factors, so adjust the pixelHeight columns.
        var heigth = (int)(canvasHeight / factor);

        // check that this heigth is not bigger than the original image (otherwise we will resample automatically to a smaller size)
        if (heigth > baseBounds.SizeY)
        {
          // The window never grows beyond the source height; the tile is then shorter than its
          // cell and is centred below.
          heigth = baseBounds.SizeY;
        }

        if (heigth > pixelHeight)
        {
          // we have "free" space to the previous visible columns and rows of the (old) accessor, so adjust that we take "more". But only to the left (top) if necessary
          beginWY = beginWY - (int)(0.5 * (heigth - pixelHeight));
          // The start is clamped to the source start, which can shift the window rather than
          // centring it.
          if (beginWY < baseBounds.StartY)
          {
            // enforce that the bound is inside of the base bounds
            beginWY = baseBounds.StartY;
          }

          // and adjusting the height of the wanted accessor
          pixelHeight = heigth;
        }
      }
      else if (zoomFactorX > factor)
      {
        // let us create different zoom factors, so adjust the pixelWidth columns
        var width = (int)(canvasWidth / factor);

        // check that this width is not bigger than the original image (otherwise we will resample automatically to a smaller size)
        if (width > baseBounds.SizeX)
        {
          // enforce that the bound is inside of the base bounds
          width = baseBounds.SizeX;
        }

        // The same widening as above, applied to the width when the vertical factor is the smaller
        // one.
        if (width > pixelWidth)
        {
          // we have "free" space to the previous visible columns and rows of the (old) accessor, so adjust that we take "more". But only to the left (top) if necessary
          beginWX = beginWX - (int)(0.5 * (width - pixelWidth));
          if (beginWX < baseBounds.StartX)
          {
            // enforce that the bound is inside of the base bounds
            beginWX = baseBounds.StartX;
          }

          // and adjusting the width of the wanted accessor
          pixelWidth = width;
        }
      }

      // Only X and Y are replaced; the other dimensions keep the plane chosen above.
      bounds2.StartX = beginWX;
      bounds2.StartY = beginWY;
      bounds2.SizeX = pixelWidth;
      bounds2.SizeY = pixelHeight;

      var subBlock = CreateResampledSubBlock(viewer, bounds2, factor, this.interpolationMode, this.areAnnotationsBurntIn, layers);

      // determine the factors for destination (on what x does the pixel data start..
      int destXOffset = 0;
      // Cell origin is the sum of the earlier columns or rows plus one spacing each.
      int destYOffset = 0;
      for (int column = 0; column < arrangedItem.Column; column++)
      {
        destXOffset += creationParameters.ColumnPixelWidth[column] + creationParameters.ImageSpacing;
      }

      for (int row = 0; row < arrangedItem.Row; row++)
      {
        destYOffset += creationParameters.RowPixelHeight[row] + creationParameters.ImageSpacing;
      }

      // adjust these calculated offsets, because the subBlock could be smaller or bigger due to different zoom factors.. so these are the offsets to the allocated array part..
      int alignmentOffsetX = (int)((0.5 * (canvasWidth - (pixelWidth * factor))) + 0.5);
      // Centres the scaled tile in its cell. For example, a 300-pixel cell with 190 pixels at
      // factor 1.5 (285) gives an offset of 8.
      int alignmentOffsetY = (int)((0.5 * (canvasHeight - (pixelHeight * factor))) + 0.5);
      destXOffset = destXOffset + alignmentOffsetX;
      destYOffset = destYOffset + alignmentOffsetY;
      var dest = new Int32Rect(destXOffset, destYOffset, subBlock.Bounds.SizeX, subBlock.Bounds.SizeY);

      // The destination stride is the scan line of the whole combined image, so the tile lands at
      // dest inside it.
      subBlock.CopyPixelsToArray(subBlock.Bounds, Int32Rect.Empty, multiPixels, stride, 0, creationParameters.PixelType, dest, Int32Rect.Empty, null);

      if (this.areAnnotationsBurntIn == false)
      {
        AddOverlaysToNewImageDocument(newDocument, layers, dest, bounds2, factor);
      }
    }

    /// <summary>
    /// Runs on the worker thread. Sizes the combined image, fills it with the spacing colour and
    /// creates the new document. It sets up metadata, then for each plane copies every cell into
    /// the shared array and stores that array into the plane's sub block. The result is left in
    /// createdImage; nothing is set when the parameters cannot be filled.
    /// </summary>
    private void CreateImage(BackgroundWorker worker, string imageCreationMode, int rowCount, int columnCount)
    {
      var imageCreationParameters = new SplitterImageCreationParameters(rowCount, columnCount);
      if (this.FillImageCreationParameters(imageCreationParameters, imageCreationMode) == false)
      {
        return;
      }

      // get the creation parameters
      ImageDimension imageCreationImageDimension = imageCreationParameters.Dimension;
      // Rounding only converts back to int; the sizes are whole numbers already.
      int imageCreationDimensionSize = imageCreationParameters.DimensionSize;
      var rowPixelHeight = imageCreationParameters.RowPixelHeight;
      var columnPixelWidth = imageCreationParameters.ColumnPixelWidth;
      int imageDistance = imageCreationParameters.ImageSpacing;

      PixelType pt = imageCreationParameters.PixelType;

      var s = this.GetWidthAndHeightForNewImagePixelsArray(rowPixelHeight, columnPixelWidth, imageDistance);
      int intW = (int)(s.Width + 0.5);
      int intH = (int)(s.Height + 0.5);

      int bytesPerPixel = PixelHelper.GetBytesPerPixel(pt);

      // create a resulting multi image array:
      int multiScanLine = intW * bytesPerPixel;
      // One byte per pixel for Gray8, one scan line per image row.
      var multiArray = new byte[multiScanLine * intH];

      // The whole array is filled once before the plane loop.
      PixelConverter.Fill(multiArray, 0, multiScanLine * intH, pt, this.spacingColor.R, this.spacingColor.G, this.spacingColor.B);

      // now create another document for the data
      // initialize with bounds for the array
      ImageDocument newDocument = new ImageDocument();
      // Only X, Y and the chosen creation dimension are sized; for the current view the new
      // document has a single plane.
      var newDocumentBounds = new SubsetBounds(0, 0, intW, intH);
      if (imageCreationImageDimension != ImageDimension.None)
      {
        // there will be a dimension missing due to the splitter  - then set accordingly
        newDocumentBounds.SetSize(imageCreationImageDimension, imageCreationDimensionSize);
      }

      // Now create the document, take metadata from an existing one, which will be overwritten for all
      // meaningful parameters like dimensionCount.

      newDocument.Initialize(pt, newDocumentBounds);

      // Metadata is set before the tiles are copied, because the overlays are added into the new
      // document's layers during the copy.
      this.SetMetadataForNewDocument(newDocument);

      // now fill the created one - remember.. the order
      // has been previously (depending on the direction) defined in FillImageCreationParameters
      int numArrangedDocument = this.ArrangedDocuments.Items.Count;
      // The item count is read once; the check inside the loop still guards against the collection
      // shrinking during the run. Cells are visited in collection order, and each cell writes only
      // its own area.
      for (int dimensionIndex = 0; dimensionIndex < imageCreationDimensionSize; dimensionIndex++)
      {
        for (int arrangedItemIndex = 0; arrangedItemIndex < numArrangedDocument; arrangedItemIndex++)
        {
          if (arrangedItemIndex < this.ArrangedDocuments.Items.Count)
          {
            var arrangedItem = this.ArrangedDocuments.Items[arrangedItemIndex];
            if (arrangedItem.Row < rowCount && arrangedItem.Column < columnCount)
            {
              if (arrangedItem.Viewer != null)
              {
                this.CopyArrangedDocumentPixelsToArray(arrangedItem, dimensionIndex, multiArray, multiScanLine, imageCreationParameters, newDocument);
              }
            }

            if (worker != null)
            {
              // Progress is reported after every item, whether or not it was drawn.
              int progress = this.CalculateProgress(dimensionIndex, imageCreationDimensionSize, arrangedItemIndex, numArrangedDocument);
              worker.ReportProgress(progress);
            }
          }
        }

        // copy the pixels to the subset...
        var subBounds = new SubsetBounds(0, 0, intW, intH);

        // set the timelapse at the current index
        if (imageCreationImageDimension != ImageDimension.None)
        {
          // there will be a dimension missing due to the splitter  - then set accordingly
          subBounds.SetStart(imageCreationImageDimension, dimensionIndex);
        }

        // The plane's first sub block receives the whole array.
        ImageSubBlockCollection subsets = newDocument.SubBlocks.GetSubset(subBounds);
        var currentSubBlock = subsets[0];

        currentSubBlock.CopyPixelsFromArray(subBounds, Int32Rect.Empty, multiArray, multiScanLine, 0, pt, Int32Rect.Empty, Int32Rect.Empty);
      }

      // Published for BackgroundWorker_RunWorkerCompleted, which reads and clears it.
      this.createdImage = newDocument;
    }

    /// <summary>
    /// Sets the new document up as a single 8-bit gray channel. When all documents in the grid have
    /// matching bounds, the first entry's metadata is cloned, and its layers, nodes, size
    /// properties and tracks are cleared and re-synced. A T or Z dimension collapsed to one plane
    /// keeps the time or position shown by the first viewer. Otherwise only one channel is created.
    /// Bit depth, pixel type and application name and version are set in both cases.
    /// </summary>
    private void SetMetadataForNewDocument(ImageDocument newDocument)
    {
      // Now set all meaningful metadata, e.g. the positions and the dimensions
      // we have to work with one channel.
      DimensionChannelMetadata newDocumentChannelMetadata = null;

      // Items[0] is the first entry in collection order.
      if (this.ArrangedDocuments.Items.Count > 0 && this.AreAllArrangedDocumentBoundsEqual())
      {
        // take from the existing one if possible to initialize
        ArrangedDocument current = this.ArrangedDocuments.Items[0];
        var imageDocument = current.Document;
        if (imageDocument != null)
        {
          newDocument.SetMetadata(imageDocument.Metadata.Clone());

          // clear existing layers and other metadata nodes
          newDocument.Metadata.Layers.Clear();
          // The clears act on the new document's metadata before it is synchronized to the new
          // bounds.
          newDocument.Metadata.MetadataNodes.Clear();
          newDocument.Metadata.Information.Image.ClearSizeProperties();
          newDocument.Metadata.SynchronizeFrom(newDocument, newDocument.Bounds);

          // One channel with a green colour mode and a fresh display setting, matching the single
          // gray plane.
          newDocument.Metadata.Information.Image.Dimensions.Channels.SetSize(1);
          newDocumentChannelMetadata = newDocument.Metadata.Information.Image.Dimensions.Channels[0];
          newDocument.Metadata.DisplaySetting = new DisplaySetting();
          var newChannelSetting = new ChannelSetting();
          newChannelSetting.Id = newDocumentChannelMetadata.Id;
          newChannelSetting.ColorMode = ChannelColorModes.Green;
          newDocument.Metadata.DisplaySetting.Channels.Add(newChannelSetting);
          newDocument.Metadata.Information.Image.Dimensions.Tracks.Clear();

          // Copy things like T for image creation mode Z-Stack and z etc... an actual value from the corresponding ViewModel... currently displayed
          // Use old start time and copy everything.. add position T.
          if (newDocument.Bounds.SizeT == 1 && imageDocument.Bounds.SizeT > 1 && imageDocument.Metadata.Information.Image.Dimensions.HasT)
          {
            // The start time is the time of the plane the first entry's viewer shows, and the one
            // remaining T position is 0.
            var currentImageViewModel = current.Viewer as ImageViewModel;
            if (currentImageViewModel != null)
            {
              var startT = imageDocument.Metadata.Information.Image.Dimensions.T.GetDateTime(currentImageViewModel.ImageAccessorBounds.StartT);
              newDocument.Metadata.Information.Image.Dimensions.T.StartTime = startT;

              var tmpTimes = new List<double>();
              tmpTimes.Add(0);
              newDocument.Metadata.Information.Image.Dimensions.T.Positions.Clear();
              newDocument.Metadata.Information.Image.Dimensions.T.Positions.List.SetValues(tmpTimes);
            }
          }

          // Copy things like Z for image creation mode T-Lapse and t etc...
          if (newDocument.Bounds.SizeZ == 1 && imageDocument.Bounds.SizeZ > 1 && imageDocument.Metadata.Information.Image.Dimensions.HasZ)
          {
            // Same as for T: the start position is the Z position the first entry's viewer shows,
            // with one position at 0.
            var currentImageViewModel = current.Viewer as ImageViewModel;
            if (currentImageViewModel != null)
            {
              var startZ = imageDocument.Metadata.Information.Image.Dimensions.Z.GetAbsolutePosition(currentImageViewModel.ImageAccessorBounds.StartZ);
              newDocument.Metadata.Information.Image.Dimensions.Z.StartPosition = startZ;

              var tmpPositions = new List<double>();
              tmpPositions.Add(0);
              newDocument.Metadata.Information.Image.Dimensions.Z.Positions.Clear();
              newDocument.Metadata.Information.Image.Dimensions.Z.Positions.List.SetValues(tmpPositions);
            }
          }
        }
      }

      if (newDocumentChannelMetadata == null)
      {
        newDocument.Metadata.Information.Image.Dimensions.Channels.SetSize(1);
        newDocumentChannelMetadata = newDocument.Metadata.Information.Image.Dimensions.Channels[0];
      }

      newDocumentChannelMetadata.ComponentBitCount = 8;
      newDocumentChannelMetadata.PixelType = PixelType.Gray8;

      newDocument.Metadata.Information.Image.ComponentBitCount = 8;
      newDocument.Metadata.Information.Image.PixelType = PixelType.Gray8;
      newDocument.Metadata.Information.Application.Name = ApplicationInfo.Instance.Product;
      newDocument.Metadata.Information.Application.Version = ApplicationInfo.Instance.Version.ToString();
    }

    /// <summary>
    /// Compares every pair with FirstCoversSecond in one direction only: each earlier document must
    /// cover each later one. Entries without a document are ignored; an empty or single-entry grid
    /// counts as equal.
    /// </summary>
    private bool AreAllArrangedDocumentBoundsEqual()
    {
      bool retVal = true;

      int counter = this.ArrangedDocuments.Items.Count;

      for (int i = 0; i < counter - 1; i++)
      {
        var currentItem = this.ArrangedDocuments.Items[i];
        if (currentItem.Document != null)
        {
          for (int j = i + 1; j < counter; j++)
          {
            var otherItem = this.ArrangedDocuments.Items[j];
            if (otherItem.Document != null)
            {
              if (currentItem.Document.Bounds.Matches(otherItem.Document.Bounds, SubsetComparisonMode.FirstCoversSecond) == false)
              {
                return false;
              }
            }
          }
        }
      }

      return retVal;
    }

    /// <summary>
    /// Copies the cell's overlays into the new document's layers for the current plane. Elements
    /// are kept if they intersect the source region, and their positions map as roi origin plus
    /// (source position minus region start) times scale. For example, x 350 with region start 312,
    /// scale 1.5 and cell X 108 gives 165. Target layers are matched by usage.
    /// </summary>
    private void AddOverlaysToNewImageDocument(ImageDocument imageDocument, GraphicLayerCollection layers, Int32Rect roi, SubsetBounds subBounds, double scale)
    {
      GraphicLayerCollection graphicLayerCollection = GetLayersForBounds(imageDocument, subBounds, this.imageCreationMode);

      foreach (GraphicLayer graphicLayer in layers)
      {
        GraphicLayer newGraphicLayer = graphicLayerCollection.EnsureLayer(graphicLayer.Usage);

        foreach (GraphicElement graphicElement in graphicLayer.Elements)
        {
          var roiRect = new Rect(subBounds.StartX, subBounds.StartY, subBounds.SizeX, subBounds.SizeY);
          if (graphicElement.IntersectsRect(roiRect))
          {
            // Set on the element from the cloned layers before it is copied.
            graphicElement.StrokeZoomWithImage = true;

            if (graphicElement is FrequentAnnotationsGraphics)
            {
              // create a textbox graphics item with the annotations text description
              var textBoxGraphics = new TextBoxGraphics();
              // Frequent-annotation elements become plain text boxes holding their text, detached
              // from the data source, and sized by scale.
              textBoxGraphics.CopyRenderPropertiesFrom(graphicElement);
              textBoxGraphics.Text = graphicElement.DataSourceText;
              textBoxGraphics.DataSource = null;

              textBoxGraphics.Left = roi.X + (graphicElement.Bounds.Left - subBounds.StartX) * scale;
              textBoxGraphics.Top = roi.Y + (graphicElement.Bounds.Top - subBounds.StartY) * scale;

              if (scale != 1.0d)
              {
                textBoxGraphics.Width *= scale;
                textBoxGraphics.Height *= scale;
              }

              newGraphicLayer.Elements.Add(textBoxGraphics);
            }
            else
            {
              // Other elements are cloned. The annotation text element is renamed and given the
              // measurement text when there is one, and both measurement and annotation end
              // hidden.
              var newGraphicsElement = graphicElement.Clone();
              var annotationTextElement = newGraphicsElement.TextCollection.GetTextElement("Annotation");
              if (annotationTextElement != null)
              {
                annotationTextElement.Name = "Custom";
                if (graphicElement.MeasurementText != null)
                {
                  annotationTextElement.TextFormat = graphicElement.MeasurementText;
                }
                else
                {
                  newGraphicsElement.IsAnnotationVisible = false;
                }
              }

              newGraphicsElement.IsMeasurementVisible = false;
              newGraphicsElement.IsAnnotationVisible = false;

              // update the new layer to the size of the new image
              double newWidth = newGraphicsElement.Width * scale;
              double newHeigth = newGraphicsElement.Height * scale;
              double newCenterX = roi.X + (newGraphicsElement.CenterX - subBounds.StartX) * scale;
              double newCenterY = roi.Y + (newGraphicsElement.CenterY - subBounds.StartY) * scale;

              newGraphicsElement.AdjustElementSizeAndCenter(newCenterX, newCenterY, newWidth, newHeigth);

              newGraphicLayer.Elements.Add(newGraphicsElement);
            }
          }
        }
      }
    }

    /// <summary>
    /// Progress is the linear position over planes times documents, as a percent clamped to 1..99,
    /// so only DoWork's final report reaches 100. For example, plane 1 of 3 and item 2 of 4 give (4
    /// + 2) / 12 = 50; position 0 gives 1.
    /// </summary>
    private int CalculateProgress(int dimensionIndex, int dimensionSize, int documentIndex, int documentsCount)
    {
      double tmpProgress = 0.01;

      int currentIndexPosition = dimensionIndex * documentsCount + documentIndex;
      if (currentIndexPosition != 0)
      {
        int destinationIndexPosition = dimensionSize * documentsCount;

        if (destinationIndexPosition != 0)
        {
          tmpProgress = (double)currentIndexPosition / destinationIndexPosition;
        }
      }

      return (int)(Math.Min(Math.Max(1, tmpProgress * 100), 99) + 0.5);
    }
    #endregion  // Image Synthesis stuff
  }
}
