/*
 * A WPF view model that fills the image info panel with text rows taken from the open image
 * document, a small thumbnail of the image, the slide label and preview bitmaps, and a list of
 * image attachments. The constructor builds keyed InfoViewItemCollection objects once, and the
 * document hooks (OnDocDataChanged, OnDocumentDataChanged, OnScalingChanged,
 * OnMappingAspectChanged, OnImageAccessorBoundsChanged) refill their values through string keys
 * passed to DataSourceAccessor.GetData. All acquisition rows live in one master collection,
 * acquisitionInfoItems, and the global, track and channel sub-collections hold the same
 * InfoViewItem instances, pulled from that master by EnsureAcquisitionInfoItem. Slide label,
 * preview and attachments are refreshed whenever the data object changes. Attachment documents and
 * bitmaps are created only when an attachment is selected, and are then cached on the attachment
 * entry.
 */
namespace CyriTix.ViewModels
{
  using Zenlelio.Micro;
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using System.Globalization;
  using System.IO;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Data;
  using System.Windows.Input;
  using System.Windows.Media;
  using System.Windows.Media.Imaging;
  using System.Xml.Linq;

  using Zenlelio.Micro.Application;
  using Zenlelio.Micro.Data;
  using Zenlelio.Micro.Data.ViewModels;
  using Zenlelio.Micro.Document;
  using CyriTix.View;
  using Zenlelio.Micro.Metadata;
  using Zenlelio.Micro.Processing;
  using Zenlelio.Micro.Reflection;
  using Zenlelio.Micro.Resources;
  using Zenlelio.Micro.Interfaces;


  /// <summary>
  /// Registered under the name "ImageInfoViewModel" so a view can look it up as its data context;
  /// every refresh path works on this.Data cast to ImageDocument and does nothing when the cast
  /// fails.
  /// </summary>
  [DataContextEntry("ImageInfoViewModel")]
  public class ImageInfoViewModel : ImageViewModel
  {
    #region nested classes

    /// <summary>
    /// One entry per attachment whose data format holds an image. Name is the key that
    /// SelectedAttachmentImage and CreateDocumentFromAttachment match against; the first entry with
    /// a matching name wins when names repeat.
    /// </summary>
    internal class AttachmentImageItem
    {
      public string Name { get; set; }

      public BinaryData BinaryData { get; set; }

      /// <summary>
      /// Null until the attachment is first selected; UpdateSelectedAttachmentImageBitmap then
      /// parses it from a temp file and keeps it, so CreateDocumentFromAttachment only works for
      /// attachments that have been shown at least once.
      /// </summary>
      public ImageDocument ImageDocument { get; set; }

      /// <summary>
      /// Cached rendering of ImageDocument; once set, reselecting the same attachment reuses it
      /// without parsing again.
      /// </summary>
      public BitmapSource Bitmap { get; set; }
    }

    #endregion

    #region consts

    /// <summary>
    /// Each constant is used in three ways: as the key for the InfoViewItemCollection indexer, as
    /// the localization id of the row, and as the uid that GetIsVisible looks up in the
    /// "InfoViewItems" settings section, so renaming one changes all three.
    /// </summary>
    private const string TitleString = "Title";
    private const string DescriptionString = "Description";
    private const string CommentString = "Comment";
    private const string KeywordsString = "Keywords";
    private const string RatingString = "Rating";

    private const string FileNameString = "FileName";
    private const string FileTypeString = "FileType";
    private const string FileReferenceString = "FileReference";
    private const string FileSizeString = "FileSize";
    private const string DateCreatedString = "DateCreated";
    private const string DateModifiedString = "DateModified";
    private const string UserNameString = "UserName";

    private const string ImageSizePixelString = "ImageSizePixel";
    private const string ImageSizeScaledString = "ImageSizeScaled";
    private const string BitDepthString = "BitDepth";

    private const string PositionString = "StagePosition";
    private const string ScanningModeString = "ScanningMode";
    private const string ScannerZoomString = "ScannerZoom";
    private const string RotationString = "Rotation";
    private const string CropOffsetString = "CropOffset";
    private const string PixelTimeString = "PixelTime";
    private const string LineTimeString = "LineTime";
    private const string AveragingString = "Averaging";
    private const string FrameTimeString = "FrameTime";

    private const string MicroscopeString = "Microscope";
    private const string ObjectiveString = "Objective";
    private const string OptovarString = "Optovar";
    private const string ZoomString = "Zoom";
    private const string EyepieceTotalMagnificationString = "EyepieceTotalMagnification";
    private const string DepthOfFocusString = "DepthOfFocus";

    // TrackInfo
    private const string TrackIdString = "TrackId";
    private const string ExcitationWavelengthString = "ExcitationWavelength";
    private const string EmissionWavelengthString = "EmissionWavelength";
    private const string IlluminationWavelengthString = "IlluminationWavelength";
    private const string DetectionWavelengthString = "DetectionWavelength";
    private const string ReflectorString = "Reflector";
    private const string BeamSplitterString = "BeamSplitter";
    private const string FilterExcitationWavelengthString = "FilterExcitationWavelength";
    private const string FilterEmissionWavelengthString = "FilterEmissionWavelength";
    private const string ContrastMethodString = "ContrastMethod";
    private const string LampIntensityString = "LampIntensity";
    private const string PinholeString = "Pinhole";
    private const string LaserPowerPercentString = "LaserPowerPercent";
    private const string LaserBlankingString = "LaserBlanking";
    private const string LaserWavelengthString = "LaserWavelength";
    private const string LaserBleachingIntensityString = "LaserBleachingIntensity";

    // Channelinfo
    private const string ChannelIdString = "ChannelId";
    private const string ChannelNameString = "ChannelName";
    private const string ChannelDescriptionString = "ChannelDescription";
    private const string ChannelDyeNameString = "ChannelDyeName";
    private const string ChannelColorString = "ChannelColor";
    private const string CameraString = "Camera";
    private const string CameraAdapterString = "CameraAdapter";
    private const string EMGainString = "EMGain";
    private const string ExposureTimeString = "ExposureTime";
    private const string SectionThicknessString = "SectionThickness";
    private const string BinningModeString = "BinningMode";
    private const string DetectorTypeString = "DetectorType";
    private const string DetectorGainString = "DetectorGain";
    private const string DetectorDigitalGainString = "DetectorDigitalGain";
    private const string DetectorOffsetString = "DetectorOffset";

    /// <summary>
    /// Target thumbnail width in WPF device-independent units; RecalcVisualCore scales the image to
    /// this width unless that would make it taller than 420.
    /// </summary>
    private const int VisualWidth = 140;

    #endregion

    #region private fields

    /// <summary>
    /// The same UserControl stays the view model's Visual for its whole life; each recalculation
    /// only swaps its Content and size.
    /// </summary>
    private ContentControl contentVisual = new UserControl();
    /// <summary>
    /// Identity transform (1, 1) set as the LayoutTransform of every thumbnail visual; nothing in
    /// this class changes its scale.
    /// </summary>
    private ScaleTransform scaleTransform = new ScaleTransform(1, 1);

    private InfoViewItemCollection generalInfoItems;
    private InfoViewItemCollection fileInfoItems;
    /// <summary>
    /// Built once by UpdateFileInfoItems from the same item instances as fileInfoItems, so a value
    /// set on one collection shows in both.
    /// </summary>
    private InfoViewItemCollection fileInfoItemsNonEditable;
    private InfoViewItemCollection dimensionInfoItems;
    /// <summary>
    /// Master collection holding every acquisition row created in InitializeCollectionItems; the
    /// three collections below are filled with instances taken from it, and removing a row here
    /// stops it from being added to a sub-collection later.
    /// </summary>
    private InfoViewItemCollection acquisitionInfoItems;
    private InfoViewItemCollection globalAcquisitionInfoItems;
    private InfoViewItemCollection tracksAcquisitionInfoItems;
    private InfoViewItemCollection channelsAcquisitionInfoItems;
    private string timeSeriesInfoItem;
    private string zStackInfoItem;
    private string channelsInfoItem;
    private string tilesInfoItem;
    private string scalingInfoItem;
    private bool isScalingEditable;
    /// <summary>
    /// True when acquisition data is shown as a table with one column per track; false when track
    /// data is merged into the channel columns.
    /// </summary>
    private bool isTracksTableDisplayed;

    /// <summary>
    /// Start visible and are set from the document's bounds sizes on the first dimension update.
    /// </summary>
    private bool isTimeSeriesItemVisible = true;
    private bool isZStackItemVisible = true;
    private bool isChannelsItemVisible = true;
    private bool isTilesItemVisible = true;

    private XElement selectedMetadataNode;
    private IEnumerable<XAttribute> currentMetadataAttributes;
    private XElement metadataElement;
    private RelayCommand updateMetadataTreeCommand;

    /// <summary>
    /// The display setting channel collection whose item property changes are watched; the handler
    /// is attached in SetAndConnectChannels and OnActivated and removed in OnDeactivated and
    /// OnDispose.
    /// </summary>
    private ChannelSettingCollection currentChannels;

    private BitmapSource slidePreviewBitmap;
    private BitmapSource slideLabelBitmap;
    private RelayCommand copyLabelImageCommand;
    private RelayCommand copyPreviewImageCommand;

    private Collection<AttachmentImageItem> attachmentImages = new Collection<AttachmentImageItem>();
    private string selectedAttachmentImage;
    private BitmapSource selectedAttachmentImageBitmap;
    private RelayCommand createDocumentFromAttachmentCommand;

    #endregion

    /// <summary>
    /// Zoom and tools are fixed off because the visual is only a thumbnail;
    /// InitializeCollectionItems must run here because every update method indexes into the
    /// collections it creates.
    /// </summary>
    public ImageInfoViewModel()
      : base(true)
    {
      this.OptionsVisibilities.RegisterDataContext("Graphics", Visibility.Collapsed);
      this.OptionsVisibilities.RegisterDataContext("Player", Visibility.Collapsed);

      this.Zoom = 1;
      this.IsZoomEnabled = false;
      this.AreToolsEnabled = false;

      this.InitializeCollectionItems();
    }

    #region public properties

    /// <summary>
    /// Read from the options store on every get with false as the default; the class never stores
    /// it, so the view only sees a change after UpdateMetadataTree raises the notification.
    /// </summary>
    public static bool IsMetadataTreeVisible
    {
      get
      {
        return Options.Instance.GetValue("IsMetadataTreeVisibleInInfoView", false);
      }
    }

    public InfoViewItemCollection GeneralInfoItems
    {
      get { return this.generalInfoItems; }
    }

    public InfoViewItemCollection FileInfoItems
    {
      get { return this.fileInfoItems; }
    }

    public InfoViewItemCollection FileInfoItemsNonEditable
    {
      get { return this.fileInfoItemsNonEditable; }
    }

    public InfoViewItemCollection DimensionInfoItems
    {
      get { return this.dimensionInfoItems; }
    }

    public InfoViewItemCollection AcquisitionInfoItems
    {
      get { return this.acquisitionInfoItems; }
    }

    public InfoViewItemCollection GlobalAcquisitionInfoItems
    {
      get { return this.globalAcquisitionInfoItems; }
    }

    public InfoViewItemCollection TracksAcquisitionInfoItems
    {
      get { return this.tracksAcquisitionInfoItems; }
    }

    public InfoViewItemCollection ChannelsAcquisitionInfoItems
    {
      get { return this.channelsAcquisitionInfoItems; }
    }

    public string TimeSeriesInfoItem
    {
      get { return this.timeSeriesInfoItem; }
    }

    public string ZStackInfoItem
    {
      get { return this.zStackInfoItem; }
    }

    public string ChannelsInfoItem
    {
      get { return this.channelsInfoItem; }
    }

    public string TilesInfoItem
    {
      get { return this.tilesInfoItem; }
    }

    public string ScalingInfoItem
    {
      get { return this.scalingInfoItem; }
    }

    public bool IsScalingEditable
    {
      get { return this.isScalingEditable; }
    }

    /// <summary>
    /// These four setters raise PropertyChanged even when the value is unchanged, unlike
    /// IsTracksTableDisplayed below.
    /// </summary>
    public bool IsTimeSeriesItemVisible
    {
      get { return this.isTimeSeriesItemVisible; }
      set
      {
        this.isTimeSeriesItemVisible = value;
        this.OnPropertyChanged("IsTimeSeriesItemVisible");
      }
    }

    public bool IsZStackItemVisible
    {
      get { return this.isZStackItemVisible; }
      set
      {
        this.isZStackItemVisible = value;
        this.OnPropertyChanged("IsZStackItemVisible");
      }
    }

    public bool IsChannelsItemVisible
    {
      get { return this.isChannelsItemVisible; }
      set
      {
        this.isChannelsItemVisible = value;
        this.OnPropertyChanged("IsChannelsItemVisible");
      }
    }

    public bool IsTilesItemVisible
    {
      get { return this.isTilesItemVisible; }
      set
      {
        this.isTilesItemVisible = value;
        this.OnPropertyChanged("IsTilesItemVisible");
      }
    }

    public bool IsTracksTableDisplayed
    {
      get { return this.isTracksTableDisplayed; }
      set
      {
        if (this.isTracksTableDisplayed != value)
        {
          this.isTracksTableDisplayed = value;
          this.OnPropertyChanged("IsTracksTableDisplayed");
        }
      }
    }

    /// <summary>
    /// A null selection leaves CurrentMetadataAttributes pointing at the previous node's
    /// attributes.
    /// </summary>
    public XElement SelectedMetadataNode
    {
      get { return this.selectedMetadataNode; }
      set
      {
        if (this.selectedMetadataNode != value)
        {
          this.selectedMetadataNode = value;
          this.OnPropertyChanged("SelectedMetadataNode");

          if (this.selectedMetadataNode != null)
          {
            // Attributes() returns a lazy LINQ to XML sequence, so the bound list reflects the
            // node's attributes whenever it is enumerated.
            this.CurrentMetadataAttributes = this.selectedMetadataNode.Attributes();
          }
        }
      }
    }

    public IEnumerable<XAttribute> CurrentMetadataAttributes
    {
      get { return this.currentMetadataAttributes; }
      set
      {
        this.currentMetadataAttributes = value;
        this.OnPropertyChanged("CurrentMetadataAttributes");
      }
    }

    public XElement MetadataElement
    {
      get { return this.metadataElement; }
      set
      {
        this.metadataElement = value;
        this.OnPropertyChanged("MetadataElement");
      }
    }

    /// <summary>
    /// Commands are created on first access and the same instance is returned afterwards.
    /// </summary>
    public ICommand UpdateMetadataTreeCommand
    {
      get
      {
        if (this.updateMetadataTreeCommand == null)
        {
          this.updateMetadataTreeCommand = new RelayCommand(c => { this.UpdateMetadataTree(); });
        }

        return this.updateMetadataTreeCommand;
      }
    }

    public bool IsSlidePreviewAvailable
    {
      get { return this.slidePreviewBitmap != null; }
    }

    /// <summary>
    /// Setting the bitmap also raises the two derived availability flags, because they have no
    /// storage of their own.
    /// </summary>
    public BitmapSource SlidePreviewBitmap
    {
      get { return this.slidePreviewBitmap; }
      set
      {
        if (this.slidePreviewBitmap != value)
        {
          this.slidePreviewBitmap = value;
          this.OnPropertyChanged("SlidePreviewBitmap");
          this.OnPropertyChanged("IsSlidePreviewAvailable");
          this.OnPropertyChanged("IsLabelOrPreviewAvailable");
        }
      }
    }

    public bool IsSlideLabelAvailable
    {
      get { return this.slideLabelBitmap != null; }
    }

    public BitmapSource SlideLabelBitmap
    {
      get { return this.slideLabelBitmap; }
      set
      {
        if (this.slideLabelBitmap != value)
        {
          this.slideLabelBitmap = value;
          this.OnPropertyChanged("SlideLabelBitmap");
          this.OnPropertyChanged("IsSlideLabelAvailable");
          this.OnPropertyChanged("IsLabelOrPreviewAvailable");
        }
      }
    }

    public bool IsLabelOrPreviewAvailable
    {
      get { return this.slideLabelBitmap != null || this.slidePreviewBitmap != null; }
    }

    public ICommand CopyLabelImageCommand
    {
      get
      {
        if (this.copyLabelImageCommand == null)
        {
          this.copyLabelImageCommand = new RelayCommand(c => { this.CopyLabelImage(); });
        }

        return this.copyLabelImageCommand;
      }
    }

    public ICommand CopyPreviewImageCommand
    {
      get
      {
        if (this.copyPreviewImageCommand == null)
        {
          this.copyPreviewImageCommand = new RelayCommand(c => { this.CopyPreviewImage(); });
        }

        return this.copyPreviewImageCommand;
      }
    }

    public ICommand CreateDocumentFromAttachmentCommand
    {
      get
      {
        if (this.createDocumentFromAttachmentCommand == null)
        {
          this.createDocumentFromAttachmentCommand = new RelayCommand(c => { this.CreateDocumentFromAttachment(); });
        }

        return this.createDocumentFromAttachmentCommand;
      }
    }

    /// <summary>
    /// A new collection is built on every get, with the attachment name used both as text and as
    /// value, so the list only changes in the view when the "AttachmentImages" notification is
    /// raised.
    /// </summary>
    public MetadataListItemCollection AttachmentImages
    {
      get
      {
        MetadataListItemCollection items = new MetadataListItemCollection();

        foreach (AttachmentImageItem attachmentImage in this.attachmentImages)
        {
          items.Add(new MetadataListItem(attachmentImage.Name, attachmentImage.Name));
        }

        return items;
      }
    }

    public bool HasAttachmentImages
    {
      get { return this.attachmentImages != null && this.attachmentImages.Count > 0; }
    }

    /// <summary>
    /// Changing the selection immediately loads or reuses the bitmap for the chosen name, which can
    /// parse an attachment into a temp file.
    /// </summary>
    public string SelectedAttachmentImage
    {
      get { return this.selectedAttachmentImage; }
      set 
      {
        if (this.selectedAttachmentImage != value)
        {
          this.selectedAttachmentImage = value;
          this.OnPropertyChanged("SelectedAttachmentImage");
          this.UpdateSelectedAttachmentImageBitmap();
        }
      }
    }

    public BitmapSource SelectedAttachmentImageBitmap 
    {
      get { return this.selectedAttachmentImageBitmap; }
      set 
      {
        if (this.selectedAttachmentImageBitmap != value)
        {
          this.selectedAttachmentImageBitmap = value;
          this.OnPropertyChanged("SelectedAttachmentImageBitmap");
        }
      }
    }

    #endregion

    #region public methods

    /// <summary>
    /// Accepts only image documents, and rejects those whose SuppressUpdateForTiles flag is set.
    /// </summary>
    public static bool SupportsDocument(DocumentBase document)
    {
      ImageDocument imageDocument = document as ImageDocument;
      if (imageDocument == null)
      {
        return false;
      }
      
      if (imageDocument.SuppressUpdateForTiles)
      {
        return false;
      }

      return true;
    } 

    #endregion

    #region protected methods

    /// <summary>
    /// Renders the thumbnail. The scale fits the width to VisualWidth and then caps the height at
    /// 420: a 1000 x 2000 image gives 140 / 1000 = 0.14, and 0.14 x 2000 = 280 fits, so the
    /// thumbnail is 140 x 280; a 100 x 1000 image gives 1.4, and 1400 exceeds 420, so the scale
    /// becomes 0.42 and the thumbnail is 42 x 420. Small images are therefore enlarged.
    /// </summary>
    protected override void RecalcVisualCore()
    {
      if (this.Visual == null)
      {
        this.SetVisual(this.contentVisual);
      }

      this.InitializePlugin();
      ImageAccessor imageAccessor = null;
      if (this.Plugin != null)
      {
        // The plugin bitmap is used only as a test of whether the plugin handles this image; a
        // null result returns early and leaves the previous thumbnail in place.
        BitmapSource pluginResult = this.Plugin.GetBitmapSource(this.CurrentImageAccessor, this.CurrentImageAccessor.Bounds, null, 1, true);
        if (pluginResult == null)
        {
          // plugin is initialized and set but is not supporting this image
          return;
        }

        // When the plugin accepts the image, its render accessor is drawn instead of the raw
        // accessor; a null result falls back to CurrentImageAccessor below.
        imageAccessor = this.Plugin.GetRenderImageAccessor(this.CurrentImageAccessor.Bounds);
      }

      if (imageAccessor == null)
      {
        imageAccessor = this.CurrentImageAccessor;
      }

      if (imageAccessor != null)
      {
        int imageSizeX = imageAccessor.Bounds.SizeX;
        int imageSizeY = imageAccessor.Bounds.SizeY;

        double scale = VisualWidth / (double)imageSizeX;
        const int VisualHeight = 420;
        if (scale * imageSizeY > VisualHeight)
        {
          scale = VisualHeight / (double)imageSizeY;
        }

        FrameworkElement imageAccessorVisual = imageAccessor.GetVisual(null, this.DisplaySetting, scale);
        // The visual is created at the computed scale, and contentVisual gets the same scaled size
        // so the layout reserves exactly the thumbnail area.
        imageAccessorVisual.LayoutTransform = this.scaleTransform;
        this.contentVisual.Content = imageAccessorVisual;
        this.contentVisual.Width = imageSizeX * scale;
        this.contentVisual.Height = imageSizeY * scale;
      }
    }

    protected override void OnActivated()
    {
      base.OnActivated();

      // Connect channel collection
      if (this.currentChannels != null)
      {
        // Removing before adding keeps the handler attached once, even when activation happens
        // while already connected.
        this.currentChannels.CollectionItemPropertyChanged -= this.ChannelsItemPropertyChanged;
        this.currentChannels.CollectionItemPropertyChanged += this.ChannelsItemPropertyChanged;
      }

      // Tells the view to read Visual again, since the content may have been rebuilt while
      // inactive.
      this.OnPropertyChanged("Visual");
    }

    protected override void OnDeactivated()
    {
      base.OnDeactivated();

      if (this.currentChannels != null)
      {
        this.currentChannels.CollectionItemPropertyChanged -= this.ChannelsItemPropertyChanged;
      }
    }

    /// <summary>
    /// Runs on every data swap. A new object that is not an ImageDocument becomes null here, and
    /// the helpers below then clear both slide bitmaps and the attachment list.
    /// </summary>
    protected override void OnDataChanged(object oldData, object newData)
    {
      base.OnDataChanged(oldData, newData);

      ImageDocument imageDocument = newData as ImageDocument;

      ImageDocument slidePreview = GetAttachedImageDocument(imageDocument, BinaryDataNames.SlidePreview);
      this.SlidePreviewBitmap = CreateBitmapFromImageDocument(slidePreview);

      ImageDocument slideLabel = GetAttachedImageDocument(imageDocument, BinaryDataNames.Label);
      this.SlideLabelBitmap = CreateBitmapFromImageDocument(slideLabel);

      this.UpdateContainedAttachmentImages(imageDocument);
    }

    protected override void OnDocDataChanged()
    {
      ImageDocument document = this.Data as ImageDocument;

      if (document == null)
      {
        return;
      }

      if (document.Bounds.IsZStack)
      {
        // Selects the middle plane of a z-stack: StartZ 0 and SizeZ 11 give index 5, the sixth of
        // eleven; SizeZ 10 also gives 5.
        int currentZIndex = document.Bounds.StartZ + (document.Bounds.SizeZ / 2);
        this.ViewAspect.SetCurrentIndex(ImageDimension.Z, currentZIndex);
      }

      DisplaySetting displaySetting = this.DisplaySetting;
      // Channels are connected before Update so name and description edits made from now on mark
      // the document's metadata as modified.
      this.SetAndConnectChannels(displaySetting.Channels);

      this.Update();
    }

    protected override void OnDispose()
    {
      if (this.currentChannels != null)
      {
        this.currentChannels.CollectionItemPropertyChanged -= this.ChannelsItemPropertyChanged;
        this.currentChannels = null;
      }

      base.OnDispose();
    }

    protected override void OnDocumentDataChanged(SubsetBounds bounds, DataChangeHints hints)
    {
      base.OnDocumentDataChanged(bounds, hints);

      if (this.IsDisposed) return;

      ImageDocument document = this.Data as ImageDocument;
      if (document != null)
      {
        // A full refresh rebuilds every section; a hint carrying only MetadataChanged refreshes
        // just the dimension rows, and other hints change nothing here.
        if (hints.HasFlag(DataChangeHints.All))
        {
          this.Update();
        }
        else
        {
          if (hints.HasFlag(DataChangeHints.Metadata))
          {
            this.UpdateDimensionInfoItems(document);
          }
        }
      }
    }

    /// <summary>
    /// The stage position comes from CurrentImageAccessor rather than the document, so it is read
    /// again whenever the accessor's bounds change. An empty value hides the row; a non-empty one
    /// shows it again.
    /// </summary>
    protected override void OnImageAccessorBoundsChanged()
    {
      base.OnImageAccessorBoundsChanged();
      if (this.dimensionInfoItems == null) return;

      var item = EnsureInfoItem(this.dimensionInfoItems, PositionString, PositionString);
      item.Value = DataSourceAccessor.GetData(this.CurrentImageAccessor, "Image.StagePositionInfo") as string;

      SetVisibleIfValueIsNotNull(item);
    }

    /// <summary>
    /// Updates only the scaling text, its editability and the scaled image size row, the values
    /// that depend on scaling.
    /// </summary>
    protected override void OnScalingChanged()
    {
      ImageDocument document = this.Data as ImageDocument;
      if (document != null)
      {
        this.UpdateScalingItem(document);
        if (this.dimensionInfoItems != null)
        {
          var item = EnsureInfoItem(this.dimensionInfoItems, ImageSizeScaledString, "Image Size (Scaled Units)");
          item.Value = DataSourceAccessor.GetData(document, "Image.SizeScaled") as string;
        }
      }
    }

    /// <summary>
    /// Track and channel values are read through accessors built from the display setting, so they
    /// are reloaded when the mapping aspect changes.
    /// </summary>
    protected override void OnMappingAspectChanged()
    {
      base.OnMappingAspectChanged();

      ImageDocument imageDocument = this.Data as ImageDocument;
      if (imageDocument != null)
      {
        this.UpdateAcquisitionInfoItems(imageDocument);
      }
    }
    #endregion

    #region private methods

    /// <summary>
    /// Returns the row stored under locId, or creates and appends it when the indexer returns null.
    /// The visibility from settings and locDefault apply only on creation; an existing row keeps
    /// its own label and visibility.
    /// </summary>
    static InfoViewItem EnsureInfoItem(InfoViewItemCollection items, string locId, string locDefault, bool isVisible = true)
    {
      InfoViewItem result = items[locId];

      if (result == null)
      {
        result = new InfoViewItem(null, locId, locDefault, GetIsVisible(locId, isVisible));
        items.Add(result);
      }

      return result;
    }

    /// <summary>
    /// Reads the per-row visibility from the "InfoViewItems" initialization section keyed by the
    /// row's uid; without an ApplicationContext the given default is returned.
    /// </summary>
    private static bool GetIsVisible(string uid, bool defaultValue)
    {
      if (ApplicationContext.Current != null)
      {
        return InitializationSettings.Instance.GetValue("InfoViewItems", uid, defaultValue);
      }

      return defaultValue;
    }

    /// <summary>
    /// True only when the document has experiment storage whose "IsStandardMode" value is false; a
    /// missing value counts as standard mode, and a document without experiment storage counts as
    /// supported.
    /// </summary>
    static bool GetIsChannelSupportDeactivated(ImageDocument document)
    {
      if (document != null && document.Metadata.HasExperimentStorage)
      {
        IXStorage experimentStorage = document.Metadata.ExperimentStorage;

        const bool DefaultIsStandardMode = true;
        bool isStandardMode = experimentStorage.GetElementValue("IsStandardMode", DefaultIsStandardMode);
        if (!isStandardMode)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Builds track metadata when the document has none, by walking the Track elements under
    /// Experiment/ExperimentBlocks/AcquisitionBlock/MultiTrackSetup. This changes the document's
    /// metadata itself, so the caller's track collection reads a new Count afterwards.
    /// </summary>
    static void TryToReconstructTracksMetadataFromExperimentStorage(ImageDocument document)
    {
      var dimensionsMetadata = document.Metadata.Information.Image.Dimensions;

      var experimentDataNode = document.Metadata.Storage.GetElement("Experiment");
      if (experimentDataNode != null)
      {
        var multiTrackSetupNode = experimentDataNode.FindPath("ExperimentBlocks/AcquisitionBlock/MultiTrackSetup");
        if (multiTrackSetupNode != null)
        {
          IXStorage[] trackNodes = multiTrackSetupNode.GetElements("Track");

          int channelCount = 0;
          // Channel ids are handed out in order across all activated tracks. With three metadata
          // channels, track 0 active with two active channels, track 1 inactive and track 2 active
          // with one, "Track:0" gets channels 0 and 1 and "Track:2" gets channel 2.
          for (int trackCount = 0; trackCount < trackNodes.Length; trackCount++)
          {
            IXStorage trackNode = trackNodes[trackCount];
            if (trackNode.GetAttributeValue<bool>("IsActivated", false))
            {
              IXStorage[] channelNodes = trackNode.OpenElement("Channels").GetElements("Channel");

              foreach (var channelNode in channelNodes)
              {
                if (channelNode.GetAttributeValue<bool>("IsActivated", false))
                {
                  // Stops filling the current track once all metadata channels are used; later
                  // activated channels reach this check again and are skipped as well.
                  if (dimensionsMetadata.Channels.Count <= channelCount)
                  {
                    break;
                  }

                  // The track name uses the raw loop index, so inactive tracks leave gaps in the
                  // numbering.
                  DimensionTrackMetadata trackMeta = dimensionsMetadata.Tracks.Open("Track:" + trackCount);
                  trackMeta.ChannelRefs.Add(dimensionsMetadata.Channels[channelCount++].Id);
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Orders channels track by track and then appends channels that belong to no track. With
    /// tracks T1 {c2} and T2 {c1} and channels c1, c2, c3 the result is c2, c1, c3; a channel
    /// listed in two tracks appears twice.
    /// </summary>
    private static Collection<DimensionChannelMetadata> GetSortedChannelMetadata(ImageDocument document)
    {
      Collection<DimensionChannelMetadata> dimensionChannelMetadatas = new Collection<DimensionChannelMetadata>();

      DimensionsMetadata dimensionsMetadata = document.Metadata.Information.Image.Dimensions;
      DimensionTrackMetadataCollection trackMetadataCollection = dimensionsMetadata.Tracks;
      DimensionChannelMetadataCollection channelMetadataCollection = dimensionsMetadata.Channels;

      // Get tracks and their channels
      foreach (var track in trackMetadataCollection)
      {
        var channels = track.GetChannels(dimensionsMetadata);
        foreach (var item in channels)
        {
          dimensionChannelMetadatas.Add(item);
        }
      }

      // Add the remaining channels that are not part of any track.
      foreach (var channel in channelMetadataCollection)
      {
        // Contains is checked only for the channels left over; the track loop above does not
        // remove duplicates.
        if (dimensionChannelMetadatas.Contains(channel) == false)
        {
          dimensionChannelMetadatas.Add(channel);
        }
      }

      return dimensionChannelMetadatas;
    }

    /// <summary>
    /// Shows the row when its value is non-empty and hides it otherwise.
    /// </summary>
    static void SetVisibleIfValueIsNotNull(InfoViewItem item)
    {
      item.IsVisible = !string.IsNullOrEmpty(item.Value);
    }

    /// <summary>
    /// The value is added even when null or empty, so position i in Values always belongs to track
    /// or channel i and the table columns stay aligned.
    /// </summary>
    static void AddValueAndSetItemVisibility(InfoViewItem item, string value)
    {
      item.Values.Add(value);
      if (!string.IsNullOrEmpty(value))
      {
        item.IsVisible = true;
      }
    }

    /// <summary>
    /// Finds the display setting channel with the same id and returns an accessor whose StartC is
    /// that channel's position in the display setting; returns null when the id is not present
    /// there.
    /// </summary>
    private static ImageAccessor GetImageAccessorForDimensionChannel(ImageDocument document, DimensionChannelMetadata dimensionChannel)
    {
      if (document != null && dimensionChannel != null)
      {
        DisplaySetting displaySetting = document.Metadata.DisplaySetting;
        ChannelSetting channelSetting = displaySetting.Channels.FindById(dimensionChannel.Id);
        if (channelSetting != null)
        {
          int channelIndex = displaySetting.Channels.IndexOf(channelSetting);
          SubsetBounds bounds = new SubsetBounds { StartC = channelIndex };
          return document.CreateAccessor(bounds);
        }
      }

      return null;
    }

    /// <summary>
    /// Looks the attachment up by name and parses it into an image document; a missing parent or
    /// attachment yields null.
    /// </summary>
    private static ImageDocument GetAttachedImageDocument(ImageDocument parentDocument, string attachmentName)
    {
      if (parentDocument != null)
      {
        BinaryData attachment = parentDocument.Attachments.Find(attachmentName);
        if (attachment != null)
        {
          return attachment.GetImageDocument();
        }
      }

      return null;
    }

    /// <summary>
    /// Renders one plane of an attached image. Every dimension except X, Y, C and M is reduced to
    /// size 1, so the bitmap shows all channels and tiles of the first plane of each other
    /// dimension.
    /// </summary>
    private static BitmapSource CreateBitmapFromImageDocument(ImageDocument imageDocument)
    {
      if (imageDocument != null)
      {
        ImageAccessor imageAccessor = imageDocument.CreateAccessor();

        SubsetBounds bounds = imageDocument.Bounds;
        foreach (ImageDimensionRange range in bounds)
        {
          if (range.Dimension == ImageDimension.X ||
              range.Dimension == ImageDimension.Y ||
              range.Dimension == ImageDimension.C ||
              range.Dimension == ImageDimension.M)
          {
            continue;
          }

          range.Size = 1;
        }

        return BitmapHelper.CreateBitmapSource(imageAccessor, bounds, imageDocument.Metadata.DisplaySetting, 1);
      }

      return null;
    }

    /// <summary>
    /// Builds a unique path in the user's temp folder from a new GUID and the lower-case format
    /// name, for example "&lt;guid&gt;.jpg" for the format "JPG".
    /// </summary>
    private static string GetTempFileName(string extension)
    {
      string tempFolder = System.IO.Path.GetTempPath();

      string tempName = Guid.NewGuid().ToString() + "." + extension.ToLower(CultureInfo.InvariantCulture);
      tempName = System.IO.Path.Combine(tempFolder, tempName);
      return tempName;
    }

    /// <summary>
    /// Uses the bleaching event intensity first (an array is joined into one string, a non-empty
    /// string is used as is) and falls back to the laser's bleach intensity when neither applies.
    /// </summary>
    private static string GetLaserBleachingIntensity(ImageAccessor imageAccessor)
    {
      var intensityData = DataSourceAccessor.GetData(imageAccessor, "Event.Bleaching.Intensity");
      if (intensityData is object[])
      {
        return DataSourceDefinitionViewModel.GetStringFromObjectArray((object[])intensityData, "{0}");
      }

      if (intensityData is string)
      {
        string intensity = (string)intensityData;
        if (!string.IsNullOrEmpty(intensity))
        {
          return intensity;
        }
      }

      return DataSourceAccessor.GetData(imageAccessor, "Laser.BleachIntensity") as string;
    }

    /// <summary>
    /// Updates all info view items
    /// </summary>
    private void Update()
    {
      // Sections are refreshed in a fixed order: general, file, dimension, acquisition, then the
      // metadata tree; a non-image document leaves every section as it was.
      ImageDocument document = this.Data as ImageDocument;

      if (document == null)
      {
        return;
      }

      this.UpdateGeneralInfoItems();
      this.UpdateFileInfoItems(document);
      this.UpdateDimensionInfoItems(document);
      this.UpdateAcquisitionInfoItems(document);
      this.UpdateMetadataTree();
    }

    /// <summary>
    /// Updates the general info item collection.
    /// </summary>
    private void UpdateGeneralInfoItems()
    {
      // info items are linked to MultiBinding therefore only an notification has to be fired
      this.OnPropertyChanged("GeneralInfoItems");
    }

    /// <summary>
    /// File name, type, path, size and dates are read only when the document has FileInfo; the user
    /// name row is filled in every case.
    /// </summary>
    private void UpdateFileInfoItems(ImageDocument document)
    {
      var fileNameItem = EnsureInfoItem(this.fileInfoItems, FileNameString, "File Name");
      var fileTypeItem = EnsureInfoItem(this.fileInfoItems, FileTypeString, "File Type");
      var fileRefItem = EnsureInfoItem(this.fileInfoItems, FileReferenceString, "File Reference");
      var fileSizeItem = EnsureInfoItem(this.fileInfoItems, FileSizeString, "File Size");
      var fileCreatedItem = EnsureInfoItem(this.fileInfoItems, DateCreatedString, "Date Created");
      var fileModifiedItem = EnsureInfoItem(this.fileInfoItems, DateModifiedString, "Date Modified");
      var fileUserItem = EnsureInfoItem(this.fileInfoItems, UserNameString, "User Name");

      // Additional items referring not editable info
      if (this.fileInfoItemsNonEditable == null)
      {
        // Created only on the first call and then kept; it shares the item instances with
        // fileInfoItems, so the values set below appear in both collections.
        this.fileInfoItemsNonEditable = new InfoViewItemCollection { fileNameItem, fileTypeItem, fileRefItem, fileSizeItem, fileCreatedItem, fileModifiedItem, fileUserItem };
      }

      // File information
      FileInfo fileInfo = document.FileInfo;
      if (fileInfo != null)
      {
        fileNameItem.Value = DataSourceAccessor.GetData(document, "File.Name") as string;
        fileTypeItem.Value = DataSourceAccessor.GetData(document, "File.Type") as string;
        fileRefItem.Value = DataSourceAccessor.GetData(document, "File.FullName") as string;
        fileSizeItem.Value = DataSourceAccessor.GetData(document, "File.Size") as string;
        fileCreatedItem.Value = DataSourceAccessor.GetData(document, "File.CreationTime") as string;
        fileModifiedItem.Value = DataSourceAccessor.GetData(document, "File.LastWriteTime") as string;
      }

      fileUserItem.Value = DataSourceAccessor.GetData(document, "User.DisplayName") as string;

      // Both notifications are raised because the two collections expose the same rows.
      this.OnPropertyChanged("FileInfoItems");
      this.OnPropertyChanged("FileInfoItemsNonEditable");
    }

    /// <summary>
    /// Refreshes the summary strings and their visibility flags first, then the size, bit depth and
    /// position rows, and finally the scan-related rows, which are created hidden and turned on
    /// only by a non-empty value.
    /// </summary>
    private void UpdateDimensionInfoItems(ImageDocument document)
    {
      this.UpdateTimeSeriesInfo(document);
      this.UpdateZStackInfo(document);
      this.UpdateChannelsInfo(document);
      this.UpdateTilesInfo(document);

      this.UpdateScalingItem(document);

      var sizePixelItem = EnsureInfoItem(this.dimensionInfoItems, ImageSizePixelString, "Image Size (px)");
      sizePixelItem.Value = DataSourceAccessor.GetData(document, "Image.SizePixels") as string;

      var sizeScaledItem = EnsureInfoItem(this.dimensionInfoItems, ImageSizeScaledString, "Image Size (Scaled Units)");
      sizeScaledItem.Value = DataSourceAccessor.GetData(document, "Image.SizeScaled") as string;

      var bitDepthItem = EnsureInfoItem(this.dimensionInfoItems, BitDepthString, "Bit depth");
      bitDepthItem.Value = DataSourceAccessor.GetData(document, "Image.BitDepth") as string;

      var positionItem = EnsureInfoItem(this.dimensionInfoItems, PositionString, PositionString);
      positionItem.Value = DataSourceAccessor.GetData(this.CurrentImageAccessor, "Image.StagePositionInfo") as string;
      // A document without a stage position string hides the row rather than showing an empty
      // value.
      SetVisibleIfValueIsNotNull(positionItem);

      var scanningModeItem = EnsureInfoItem(this.dimensionInfoItems, ScanningModeString, "Scanning Mode", false);
      scanningModeItem.Value = DataSourceAccessor.GetData(document, "Laser.ScanningMode") as string;
      SetVisibleIfValueIsNotNull(scanningModeItem);

      var scannerZoomItem = EnsureInfoItem(this.dimensionInfoItems, ScannerZoomString, "Scanner Zoom", false);
      scannerZoomItem.Value = DataSourceAccessor.GetData(document, "Laser.ScannerZoom") as string;
      SetVisibleIfValueIsNotNull(scannerZoomItem);

      var sampleRotationItem = EnsureInfoItem(this.dimensionInfoItems, RotationString, RotationString, false);
      sampleRotationItem.Value = DataSourceAccessor.GetData(document, "Laser.SampleRotation") as string;
      SetVisibleIfValueIsNotNull(sampleRotationItem);

      var cropStringItem = EnsureInfoItem(this.dimensionInfoItems, CropOffsetString, "Crop Offset", false);
      cropStringItem.Value = DataSourceAccessor.GetData(document, "Laser.CropOffset") as string;
      SetVisibleIfValueIsNotNull(cropStringItem);

      var pixelTimeItem = EnsureInfoItem(this.dimensionInfoItems, PixelTimeString, "Pixel Time", false);
      pixelTimeItem.Value = DataSourceAccessor.GetData(document, "Laser.PixelTime") as string;
      SetVisibleIfValueIsNotNull(pixelTimeItem);

      var lineTimeItem = EnsureInfoItem(this.dimensionInfoItems, LineTimeString, "Line Time", false);
      lineTimeItem.Value = DataSourceAccessor.GetData(document, "Laser.LineTime") as string;
      SetVisibleIfValueIsNotNull(lineTimeItem);

      var frameTimeItem = EnsureInfoItem(this.dimensionInfoItems, FrameTimeString, "Frame Time", false);
      frameTimeItem.Value = DataSourceAccessor.GetData(document, "Laser.FrameTime") as string;
      SetVisibleIfValueIsNotNull(frameTimeItem);

      var averagingItem = EnsureInfoItem(this.dimensionInfoItems, AveragingString, AveragingString, false);
      averagingItem.Value = DataSourceAccessor.GetData(document, "Laser.Averaging") as string;
      SetVisibleIfValueIsNotNull(averagingItem);

      this.OnPropertyChanged("DimensionInfoItems");
    }

    private void UpdateAcquisitionInfoItems(ImageDocument document)
    {
      this.UpdateGlobalAcquisitionInfoItems(document);
      this.UpdateInfoForTracksAndChannels(document);

      this.OnPropertyChanged("AcquisitionInfoItems");
    }

    /// <summary>
    /// Pulls the microscope-level rows from the master collection into the global collection.
    /// Optovar is shown only when it has a value, and zoom and eyepiece magnification are shown
    /// together only when a zoom value exists.
    /// </summary>
    private void UpdateGlobalAcquisitionInfoItems(ImageDocument document)
    {
      if (this.globalAcquisitionInfoItems == null)
      {
        this.globalAcquisitionInfoItems = new InfoViewItemCollection();
      }

      var microscopeItem = EnsureAcquisitionInfoItem(this.globalAcquisitionInfoItems, MicroscopeString);
      var objectiveItem = EnsureAcquisitionInfoItem(this.globalAcquisitionInfoItems, ObjectiveString);
      var optovarItem = EnsureAcquisitionInfoItem(this.globalAcquisitionInfoItems, OptovarString, false);
      var zoomItem = EnsureAcquisitionInfoItem(this.globalAcquisitionInfoItems, ZoomString, false);
      var eyepieceMagnificationItem = EnsureAcquisitionInfoItem(this.globalAcquisitionInfoItems, EyepieceTotalMagnificationString, false);

      var metaInformation = document.Metadata.Information;
      var imageInfo = metaInformation.Image;

      microscopeItem.Value = DataSourceAccessor.GetData(document, "Instrument.Microscope") as string;
      objectiveItem.Value = DataSourceAccessor.GetData(document, "Instrument.Objective") as string;
      optovarItem.Value = DataSourceAccessor.GetData(document, "Instrument.Optovar") as string;
      optovarItem.IsVisible = !string.IsNullOrEmpty(optovarItem.Value);
      zoomItem.Value = DataSourceAccessor.GetData(document, "Instrument.Zoom") as string;
      bool hasZoom = !string.IsNullOrEmpty(zoomItem.Value);

      // The eyepiece row follows the zoom value, not its own value, so it stays hidden whenever
      // zoom is empty.
      zoomItem.IsVisible = hasZoom;
      eyepieceMagnificationItem.Value = DataSourceAccessor.GetData(document, "Instrument.EyepieceTotalMagnification") as string;
      eyepieceMagnificationItem.IsVisible = hasZoom;

      this.OnPropertyChanged("GlobalAcquisitionInfoItems");
    }

    /// <summary>
    /// Chooses the layout of the acquisition section from the track and channel counts and fills
    /// the track rows, then the channel rows.
    /// </summary>
    private void UpdateInfoForTracksAndChannels(ImageDocument document)
    {
      DimensionsMetadata dimensionsMetadata = document.Metadata.Information.Image.Dimensions;
      DimensionTrackMetadataCollection trackMetadataCollection = dimensionsMetadata.Tracks;
      DimensionChannelMetadataCollection channelMetadataCollection = dimensionsMetadata.Channels;

      // Case that a LSM/SD image from AxioVision is opened
      // The metadata information are currently not filled in the correct section of the metadata.
      // In this case, try to read the information from the Experiment storage.
      if (trackMetadataCollection.Count == 0)
      {
        // Only runs when no track metadata exists; afterwards trackMetadataCollection is the same
        // object and reports the tracks just added.
        TryToReconstructTracksMetadataFromExperimentStorage(document);
      }

      int channelsCount = channelMetadataCollection.Count;
      // Track count is capped by channel count and taken from channels when there are no tracks: 3
      // channels with 0 tracks gives 3, with 5 tracks gives 3, and with 2 tracks gives 2.
      int tracksCount = trackMetadataCollection.Count > channelsCount || trackMetadataCollection.Count == 0 ? channelsCount : trackMetadataCollection.Count;

      // Zero or one track uses the track table without a Track id row. Equal counts (which
      // includes every image without tracks and with more than one channel) merge track values
      // into the channel columns; otherwise the track table shows one column per track.
      if (tracksCount <= 1)
      {
        // Remove the track info item and only display a channel info
        // Especially in this case if we have just one track, but multiple channel, the user is not able to see which channel belongs to which track
        // Therefore remove the track info column 
        // e.g. multitrack image without tracking track rows, displays 2 Tracks and 2 Channels, have to remove the TrackInfo section (see DevelopCore2_1 Trunk bug 1764)
        InfoViewItem item = this.acquisitionInfoItems[TrackIdString];
        if (item != null)
        {
          // Removal is from the master collection, so the Track id row stays out of any collection
          // that does not already hold it.
          this.acquisitionInfoItems.Remove(item);
        }

        this.FillTrackInfoItems(document, tracksCount);

        // Add channel
        var channelItem = this.acquisitionInfoItems[ChannelIdString];
        // A single channel drops the Channels id row from the master collection; with several
        // channels the row is added back under the label "Channels" if it is missing.
        if (channelsCount == 1 && channelItem != null)
        {
          // a single channel should not be displayed as Channels
          this.acquisitionInfoItems.Remove(channelItem);
        }
        else if (channelsCount > 1 && channelItem == null)
        {
          // multiple channels are displayed as Channels
          EnsureInfoItem(this.acquisitionInfoItems, ChannelIdString, "Channels");
        }
      }
      else if (channelsCount == tracksCount)
      {
        // In this case, display the track and channel information combined for each column of the table

        // Remove the track info item and only display a channel info
        InfoViewItem item = this.acquisitionInfoItems[TrackIdString];
        if (item != null)
        {
          this.acquisitionInfoItems.Remove(item);
        }

        // Track values are written into the channel collection, so each column shows the data of
        // one track next to its channel data.
        this.FillTrackInfoIntoChannelsCollection(document);
      }
      else
      {
        // A table left columns with track ids from 1 ... n and the columns show the acquisition data grouped by track
        this.FillTrackInfoItems(document, tracksCount);
      }

      // Channel rows are filled in every layout, after the track rows, so both tables are
      // refreshed on each call.
      this.FillChannelInfoItems(document, channelsCount);
      this.OnPropertyChanged("AcquisitionInfoItems");
    }

    /// <summary>
    /// Turns on the separate track table and, with more than one track, writes the ids 1 to n into
    /// the Track id row; for 3 tracks the row holds "1", "2", "3" in the current culture.
    /// </summary>
    private void FillTrackInfoItems(ImageDocument document, int tracksCount)
    {
      this.IsTracksTableDisplayed = true;

      if (this.tracksAcquisitionInfoItems == null)
      {
        this.tracksAcquisitionInfoItems = new InfoViewItemCollection();
      }

      if (tracksCount > 1)
      {
        EnsureInfoItem(this.acquisitionInfoItems, TrackIdString, "Tracks");
        InfoViewItem trackInfoItem = EnsureAcquisitionInfoItem(this.tracksAcquisitionInfoItems, TrackIdString);
        trackInfoItem.Values.Clear();
        for (int i = 1; i <= tracksCount; i++)
        {
          trackInfoItem.Values.Add(i.ToString(CultureInfo.CurrentCulture));
        }
      }

      this.FillTrackInfoIntoCollection(document, this.tracksAcquisitionInfoItems);
      this.OnPropertyChanged("TracksAcquisitionInfoItems");
    }

    /// <summary>
    /// Turns off the separate track table and makes sure the channel id row is in the channel
    /// collection before the track rows are added to it.
    /// </summary>
    private void FillTrackInfoIntoChannelsCollection(ImageDocument document)
    {
      this.IsTracksTableDisplayed = false;

      if (this.channelsAcquisitionInfoItems == null)
      {
        this.channelsAcquisitionInfoItems = new InfoViewItemCollection();
      }

      EnsureAcquisitionInfoItem(this.channelsAcquisitionInfoItems, ChannelIdString);

      this.FillTrackInfoIntoCollection(document, this.channelsAcquisitionInfoItems);
      this.OnPropertyChanged("ChannelsAcquisitionInfoItems");
    }

    /// <summary>
    /// Fills the track-level rows of the given collection. Values are cleared and most rows reset
    /// to hidden on every call, then each track (or each channel when there are no tracks) adds
    /// exactly one value per row; Reflector keeps its visibility and takes its values without
    /// switching visibility.
    /// </summary>
    private void FillTrackInfoIntoCollection(ImageDocument document, InfoViewItemCollection collection)
    {
      var illuminationItem = EnsureAcquisitionInfoItem(collection, IlluminationWavelengthString, false);
      var detectionItem = EnsureAcquisitionInfoItem(collection, DetectionWavelengthString, false);
      var reflectorItem = EnsureAcquisitionInfoItem(collection, ReflectorString);
      var beamSplitterItem = EnsureAcquisitionInfoItem(collection, BeamSplitterString, false);
      var filterExItem = EnsureAcquisitionInfoItem(collection, FilterExcitationWavelengthString, false);
      var filterEmItem = EnsureAcquisitionInfoItem(collection, FilterEmissionWavelengthString, false);
      var contrastItem = EnsureAcquisitionInfoItem(collection, ContrastMethodString, false);
      var intensityItem = EnsureAcquisitionInfoItem(collection, LampIntensityString, false);
      var pinholeItem = EnsureAcquisitionInfoItem(collection, PinholeString, false);
      var laserPowerItem = EnsureAcquisitionInfoItem(collection, LaserPowerPercentString, false);
      var laserBlankingItem = EnsureAcquisitionInfoItem(collection, LaserBlankingString, false);
      var laserWavelengthItem = EnsureAcquisitionInfoItem(collection, LaserWavelengthString, false);
      var laserBleachingIntensityItem = EnsureAcquisitionInfoItem(collection, LaserBleachingIntensityString, false);

      illuminationItem.Values.Clear();
      detectionItem.Values.Clear();
      reflectorItem.Values.Clear();
      beamSplitterItem.Values.Clear();
      filterExItem.Values.Clear();
      filterEmItem.Values.Clear();
      contrastItem.Values.Clear();
      intensityItem.Values.Clear();
      pinholeItem.Values.Clear();
      laserPowerItem.Values.Clear();
      laserBlankingItem.Values.Clear();
      laserWavelengthItem.Values.Clear();
      laserBleachingIntensityItem.Values.Clear();

      if (document.Metadata.Information.HasInstrument)
      {
        var instrument = document.Metadata.Information.Instrument;
      }

      DimensionsMetadata dimensionsMetadata = document.Metadata.Information.Image.Dimensions;
      DimensionTrackMetadataCollection trackMetadataCollection = dimensionsMetadata.Tracks;

      // Tracks are preferred; only when the document has none is each channel treated as its own
      // column below.
      if (trackMetadataCollection.Count > 0)
      {
        foreach (var trackItem in trackMetadataCollection)
        {
          ImageAccessor imageAccessor = null;

          // get image accessor for first channel found in track
          var channels = trackItem.GetChannels(dimensionsMetadata);
          // The accessor of the first channel of the track that maps to a display channel supplies
          // the whole column; if none maps, imageAccessor stays null and is passed to GetData as
          // is.
          foreach (var channel in channels)
          {
            imageAccessor = GetImageAccessorForDimensionChannel(document, channel);
            if (imageAccessor != null)
            {
              break;
            }
          }

          AddValueAndSetItemVisibility(illuminationItem, DataSourceAccessor.GetData(imageAccessor, "Image.Channel.IlluminationWavelength") as string);
          AddValueAndSetItemVisibility(detectionItem, DataSourceAccessor.GetData(imageAccessor, "Image.Channel.DetectionWavelength") as string);
          reflectorItem.Values.Add(DataSourceAccessor.GetData(imageAccessor, "Image.Channel.Reflector") as string);
          AddValueAndSetItemVisibility(beamSplitterItem, DataSourceAccessor.GetData(imageAccessor, "Image.Channel.BeamSplitters") as string);
          AddValueAndSetItemVisibility(filterEmItem, DataSourceAccessor.GetData(imageAccessor, "Image.Channel.FilterEmissionWavelength") as string);
          AddValueAndSetItemVisibility(filterExItem, DataSourceAccessor.GetData(imageAccessor, "Image.Channel.FilterExcitationWavelength") as string);
          AddValueAndSetItemVisibility(contrastItem, DataSourceAccessor.GetData(imageAccessor, "Image.Channel.ContrastMethod") as string);
          AddValueAndSetItemVisibility(intensityItem, DataSourceAccessor.GetData(imageAccessor, "Image.Channel.LightSourceIntensity") as string);
          AddValueAndSetItemVisibility(pinholeItem, DataSourceAccessor.GetData(imageAccessor, "Image.Channel.PinholeSize") as string);
          AddValueAndSetItemVisibility(laserPowerItem, DataSourceAccessor.GetData(imageAccessor, "Laser.Intensity") as string);
          AddValueAndSetItemVisibility(laserBlankingItem, DataSourceAccessor.GetData(imageAccessor, "Laser.Blanking") as string);
          AddValueAndSetItemVisibility(laserWavelengthItem, DataSourceAccessor.GetData(imageAccessor, "Laser.Wavelength") as string);
          AddValueAndSetItemVisibility(laserBleachingIntensityItem, GetLaserBleachingIntensity(imageAccessor));
        }
      }
      else
      {
        // Try to get the info from the individual channel collection item
        // This is the case if an LSM/SD file is loaded
        DimensionChannelMetadataCollection channelMetadataCollection = document.Metadata.Information.Image.Dimensions.Channels;
        // The order of channels here follows the metadata channel collection, not the sorted order
        // used for the channel rows.
        if (channelMetadataCollection.Count > 0)
        {
          foreach (var channel in channelMetadataCollection)
          {
            var imageAccessor = GetImageAccessorForDimensionChannel(document, channel);

            AddValueAndSetItemVisibility(illuminationItem, DataSourceAccessor.GetData(imageAccessor, "Image.Channel.IlluminationWavelength") as string);
            AddValueAndSetItemVisibility(detectionItem, DataSourceAccessor.GetData(imageAccessor, "Image.Channel.DetectionWavelength") as string);
            reflectorItem.Values.Add(DataSourceAccessor.GetData(imageAccessor, "Image.Channel.Reflector") as string);
            AddValueAndSetItemVisibility(beamSplitterItem, DataSourceAccessor.GetData(imageAccessor, "Image.Channel.BeamSplitters") as string);
            AddValueAndSetItemVisibility(filterEmItem, DataSourceAccessor.GetData(imageAccessor, "Image.Channel.FilterEmissionWavelength") as string);
            AddValueAndSetItemVisibility(filterExItem, DataSourceAccessor.GetData(imageAccessor, "Image.Channel.FilterExcitationWavelength") as string);
            AddValueAndSetItemVisibility(contrastItem, DataSourceAccessor.GetData(imageAccessor, "Image.Channel.ContrastMethod") as string);
            AddValueAndSetItemVisibility(intensityItem, DataSourceAccessor.GetData(imageAccessor, "Image.Channel.LightSourceIntensity") as string);
            AddValueAndSetItemVisibility(pinholeItem, DataSourceAccessor.GetData(imageAccessor, "Image.Channel.PinholeSize") as string);
            AddValueAndSetItemVisibility(laserPowerItem, DataSourceAccessor.GetData(imageAccessor, "Laser.Intensity") as string);
            AddValueAndSetItemVisibility(laserBlankingItem, DataSourceAccessor.GetData(imageAccessor, "Laser.Blanking") as string);
            AddValueAndSetItemVisibility(laserWavelengthItem, DataSourceAccessor.GetData(imageAccessor, "Laser.Wavelength") as string);
            AddValueAndSetItemVisibility(laserBleachingIntensityItem, GetLaserBleachingIntensity(imageAccessor));
          }
        }
      }

      // Runs after the fill, so it overrides any visibility the values turned on.
      if (GetIsChannelSupportDeactivated(document))
      {
        // Remove items not visible during deactivated channel support
        contrastItem.IsVisible = false;
      }
    }

    /// <summary>
    /// Fills the per-channel rows, one value per channel in the order from
    /// GetSortedChannelMetadata; name and description rows take no values here and only have their
    /// visibility set.
    /// </summary>
    private void FillChannelInfoItems(ImageDocument document, int channelsCount)
    {
      if (this.channelsAcquisitionInfoItems == null)
      {
        this.channelsAcquisitionInfoItems = new InfoViewItemCollection();
      }

      // Can be null: when a single-channel image removed the Channels row from the master
      // collection and this collection does not already hold it, no id row is written.
      InfoViewItem channelIdsInfoItem = EnsureAcquisitionInfoItem(channelsAcquisitionInfoItems, ChannelIdString);
      var channelNameItem = EnsureAcquisitionInfoItem(channelsAcquisitionInfoItems, ChannelNameString, true);
      var channelDescriptionItem = EnsureAcquisitionInfoItem(channelsAcquisitionInfoItems, ChannelDescriptionString, true);
      var dyeNameItem = EnsureAcquisitionInfoItem(channelsAcquisitionInfoItems, ChannelDyeNameString, true);
      var colorItem = EnsureAcquisitionInfoItem(channelsAcquisitionInfoItems, ChannelColorString, true);
      var excitationItem = EnsureAcquisitionInfoItem(channelsAcquisitionInfoItems, ExcitationWavelengthString, false);
      var emissionItem = EnsureAcquisitionInfoItem(channelsAcquisitionInfoItems, EmissionWavelengthString, false);
      var cameraItem = EnsureAcquisitionInfoItem(channelsAcquisitionInfoItems, CameraString);
      var cameraAdapterItem = EnsureAcquisitionInfoItem(channelsAcquisitionInfoItems, CameraAdapterString, false);
      var emGainItem = EnsureAcquisitionInfoItem(channelsAcquisitionInfoItems, EMGainString, false);
      var exposureTimeItem = EnsureAcquisitionInfoItem(channelsAcquisitionInfoItems, ExposureTimeString, false);
      var dofItem = EnsureAcquisitionInfoItem(channelsAcquisitionInfoItems, DepthOfFocusString, false);
      var sectionThikknessItem = EnsureAcquisitionInfoItem(channelsAcquisitionInfoItems, SectionThicknessString, false);
      var binningModeItem = EnsureAcquisitionInfoItem(channelsAcquisitionInfoItems, BinningModeString, false);
      var detectorTypeItem = EnsureAcquisitionInfoItem(channelsAcquisitionInfoItems, DetectorTypeString, false);
      var detectorGainItem = EnsureAcquisitionInfoItem(channelsAcquisitionInfoItems, DetectorGainString, false);
      var detectorDigitalGainItem = EnsureAcquisitionInfoItem(channelsAcquisitionInfoItems, DetectorDigitalGainString, false);
      var detectorOffsetItem = EnsureAcquisitionInfoItem(channelsAcquisitionInfoItems, DetectorOffsetString, false);

      if (channelIdsInfoItem != null)
      {
        channelIdsInfoItem.Values.Clear();
      }

      dyeNameItem.Values.Clear();
      colorItem.Values.Clear();
      excitationItem.Values.Clear();
      emissionItem.Values.Clear();
      cameraItem.Values.Clear();
      cameraAdapterItem.Values.Clear();
      emGainItem.Values.Clear();
      exposureTimeItem.Values.Clear();
      sectionThikknessItem.Values.Clear();
      dofItem.Values.Clear();
      binningModeItem.Values.Clear();
      detectorTypeItem.Values.Clear();
      detectorGainItem.Values.Clear();
      detectorDigitalGainItem.Values.Clear();
      detectorOffsetItem.Values.Clear();

      // When channel support is deactivated, name, description, dye and color rows are hidden for
      // every channel.
      if (GetIsChannelSupportDeactivated(document))
      {
        channelNameItem.IsVisible = false;
        channelDescriptionItem.IsVisible = false;
        dyeNameItem.IsVisible = false;
        colorItem.IsVisible = false;
      }

      Collection<DimensionChannelMetadata> dimensionChannelMetadatas = GetSortedChannelMetadata(document);

      if (document.Metadata.Information.HasInstrument)
      {
        var instrument = document.Metadata.Information.Instrument;
      }

      // Check whether any of the channels support laser scanning
      bool ifAnyChannelIsNonLsmMode = false;
      // The camera row starts visible if at least one channel has no laser scan info; a non-empty
      // detector value in the loop below can still switch it on.
      foreach (var item in dimensionChannelMetadatas)
      {
        if (!item.HasLaserScanInfo)
        {
          ifAnyChannelIsNonLsmMode = true;
          break;
        }
      }

      // Camera info is valid only for non-lsm images
      cameraItem.IsVisible = ifAnyChannelIsNonLsmMode;

      // Each iteration writes one value into every channel row, so Values index i always belongs
      // to channel i; for example the id row becomes "1", "2", "3" for three channels.
      for (int i = 0; i < dimensionChannelMetadatas.Count; i++)
      {
        if (channelIdsInfoItem != null)
        {
          channelIdsInfoItem.Values.Add((i + 1).ToString(CultureInfo.CurrentCulture));
        }

        var channel = dimensionChannelMetadatas[i];
        var imageAccessor = GetImageAccessorForDimensionChannel(document, channel);
        // When the channel id is not in the display setting, the accessor is created from the
        // channel's position i instead.
        if(imageAccessor == null) {
          var imageBounds = new SubsetBounds(){StartC = i};
          imageAccessor = document.CreateAccessor(imageBounds);
        }

        dyeNameItem.Values.Add(DataSourceAccessor.GetData(imageAccessor, "Image.Channel.DyeName") as string);
        colorItem.Values.Add(DataSourceAccessor.GetData(imageAccessor, "Image.Channel.Color") as string);
        AddValueAndSetItemVisibility(excitationItem, DataSourceAccessor.GetData(imageAccessor, "Image.Channel.ExcitationWavelength") as string);
        AddValueAndSetItemVisibility(emissionItem, DataSourceAccessor.GetData(imageAccessor, "Image.Channel.EmissionWavelength") as string);
        AddValueAndSetItemVisibility(cameraItem, DataSourceAccessor.GetData(imageAccessor, "Instrument.Detector") as string);
        AddValueAndSetItemVisibility(cameraAdapterItem, DataSourceAccessor.GetData(imageAccessor, "Detector.Adapter") as string);
        AddValueAndSetItemVisibility(detectorTypeItem, DataSourceAccessor.GetData(imageAccessor, "Detector.Type") as string);
        AddValueAndSetItemVisibility(emGainItem, DataSourceAccessor.GetData(imageAccessor, "Detector.EMGain") as string);
        AddValueAndSetItemVisibility(exposureTimeItem, DataSourceAccessor.GetData(imageAccessor, "Detector.ExposureTime") as string);
        AddValueAndSetItemVisibility(binningModeItem, DataSourceAccessor.GetData(imageAccessor, "Detector.Binning") as string);
        AddValueAndSetItemVisibility(detectorGainItem, DataSourceAccessor.GetData(imageAccessor, "Detector.Gain") as string);
        AddValueAndSetItemVisibility(detectorDigitalGainItem, DataSourceAccessor.GetData(imageAccessor, "Detector.DigitalGain") as string);
        AddValueAndSetItemVisibility(detectorOffsetItem, DataSourceAccessor.GetData(imageAccessor, "Detector.Offset") as string);
        AddValueAndSetItemVisibility(dofItem, DataSourceAccessor.GetData(imageAccessor, "Image.Channel.DepthOfFocus") as string);
        AddValueAndSetItemVisibility(sectionThikknessItem, DataSourceAccessor.GetData(imageAccessor, "Image.Channel.SectionThickness") as string);
      }

      // No information in any channel was found
      // Try to get information from display setting, because this state is possible
      // e.g. during reading multi track information from XAML there is no instrument and track information stored
      // -> Channel id's are not in this case valid with respect to the image that is loaded after reading the xml part
      if (dimensionChannelMetadatas.Count == 0 || dyeNameItem.Values.Count < channelsCount)
      {
        // Only the id, dye and color rows are rebuilt from the display setting, one entry per
        // channel index below channelsCount; indices past the end of the display setting channels
        // are skipped, and the other rows keep their values.
        if (channelIdsInfoItem != null)
        {
          channelIdsInfoItem.Values.Clear();
        }

        dyeNameItem.Values.Clear();
        colorItem.Values.Clear();

        for (int i = 0; i < channelsCount; i++)
        {
          if (i >= document.Metadata.DisplaySetting.Channels.Count)
          {
            continue;
          }

          ChannelSetting channelSetting = document.Metadata.DisplaySetting.Channels[i];

          if (channelIdsInfoItem != null)
          {
            channelIdsInfoItem.Values.Add((i + 1).ToString(CultureInfo.CurrentCulture));
          }

          dyeNameItem.Values.Add(channelSetting.DyeName);
          // Color is written with the invariant culture so the text does not depend on the user's
          // locale.
          colorItem.Values.Add(channelSetting.Color.ToString(CultureInfo.InvariantCulture));
        }
      }

      this.OnPropertyChanged("ChannelsAcquisitionInfoItems");
    }

    /// <summary>
    /// Returns the row from the target collection or, failing that, takes the instance from the
    /// master collection and appends it there, so both collections then hold the same object.
    /// Returns null when the master no longer holds the row either.
    /// </summary>
    private InfoViewItem EnsureAcquisitionInfoItem(InfoViewItemCollection collection, string locId)
    {
      InfoViewItem result = collection[locId];

      if (result == null)
      {
        result = this.acquisitionInfoItems[locId];

        if (result != null)
        {
          collection.Add(result);
        }
      }

      return result;
    }

    /// <summary>
    /// Forces the visibility on every call, so rows passed with false start each refresh hidden and
    /// must be switched on by a value.
    /// </summary>
    private InfoViewItem EnsureAcquisitionInfoItem(InfoViewItemCollection collection, string locId, bool isVisible)
    {
      InfoViewItem result = EnsureAcquisitionInfoItem(collection, locId);
      result.IsVisible = isVisible;

      return result;
    }
    private void UpdateChannelsInfo(ImageDocument document)
    {
      object value = DataSourceAccessor.GetData(document, "Image.ChannelInfo");
      this.channelsInfoItem = value as string;
      this.OnPropertyChanged("ChannelsInfoItem");
      // The channel summary is visible only for more than one channel; time series and z-stack
      // below follow the same rule for SizeT and SizeZ.
      this.IsChannelsItemVisible = document.Bounds.SizeC > 1;
    }

    private void UpdateTimeSeriesInfo(ImageDocument document)
    {
      object value = DataSourceAccessor.GetData(document, "Image.TimeSeriesInfo");
      this.timeSeriesInfoItem = value as string;
      this.OnPropertyChanged("TimeSeriesInfoItem");
      this.IsTimeSeriesItemVisible = document.Bounds.SizeT > 1;
    }

    private void UpdateZStackInfo(ImageDocument document)
    {
      object value = DataSourceAccessor.GetData(document, "Image.ZStackInfo");
      this.zStackInfoItem = value as string;
      this.OnPropertyChanged("ZStackInfoItem");
      this.IsZStackItemVisible = document.Bounds.SizeZ > 1;
    }

    private void UpdateTilesInfo(ImageDocument document)
    {
      object value = DataSourceAccessor.GetData(document, "Image.TilesInfo");
      this.tilesInfoItem = value as string;
      this.OnPropertyChanged("TilesInfoItem");
      // The tiles summary shows when there is more than one M or more than one S entry.
      this.IsTilesItemVisible = document.Bounds.SizeM > 1 || document.Bounds.SizeS > 1;
    }

    private void UpdateScalingItem(ImageDocument document)
    {
      object value = DataSourceAccessor.GetData(document, "Image.ScalingInfo");
      this.scalingInfoItem = value as string;
      this.OnPropertyChanged("ScalingInfoItem");
      // Scaling can be edited only if none of X, Y or Z is reciprocal; one reciprocal axis makes
      // the whole scaling read-only.
      this.isScalingEditable = !document.Metadata.Scaling["X"].IsReciprocal &&
                               !document.Metadata.Scaling["Y"].IsReciprocal &&
                               !document.Metadata.Scaling["Z"].IsReciprocal;
      this.OnPropertyChanged("IsScalingEditable");
    }

    /// <summary>
    /// Sets and connects a channel setting collection.
    /// All events raised by the channel setting collection are connected.
    /// </summary>
    /// <param name="channels">The channel setting collection that should be set and connected.</param>
    private void SetAndConnectChannels(ChannelSettingCollection channels)
    {
      // disconnect from current channels
      if (this.currentChannels != null)
      {
        // The handler is removed from the old collection first, so replacing the channels never
        // leaves two collections feeding this view model.
        this.currentChannels.CollectionItemPropertyChanged -= this.ChannelsItemPropertyChanged;
      }

      this.currentChannels = channels;
      if (this.currentChannels != null)
      {
        this.currentChannels.CollectionItemPropertyChanged += this.ChannelsItemPropertyChanged;
      }
    }

    /// <summary>
    /// Called when a channel setting property was changed.
    /// </summary>
    /// <param name="sender">The channel setting collection.</param>
    /// <param name="e">The event arguments that contain the propery name of the changed channel setting.</param>
    private void ChannelsItemPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only name and description changes mark the document's metadata as modified; every other
      // channel property change is ignored here.
      switch (e.PropertyName)
      {
        case "Name":
        case DescriptionString:
          ImageDocument document = this.Data as ImageDocument;
          if (document != null)
          {
            document.IsMetadataModified = true;
          }

          break;
      }
    }

    /// <summary>
    /// Initializes the collection items with meta data.
    /// </summary>
    private void InitializeCollectionItems()
    {
      // The order of Add and EnsureInfoItem calls fixes the order of rows in each collection. Rows
      // added directly skip the settings lookup, while those made through EnsureInfoItem read
      // their visibility from GetIsVisible.
      this.generalInfoItems = new InfoViewItemCollection();
      this.fileInfoItems = new InfoViewItemCollection();
      this.dimensionInfoItems = new InfoViewItemCollection();
      this.acquisitionInfoItems = new InfoViewItemCollection();

      // General infos
      this.generalInfoItems.Add(new InfoViewItem(null, TitleString, TitleString));
      // These five rows get no values in this class; UpdateGeneralInfoItems only raises a
      // notification for them.
      this.generalInfoItems.Add(new InfoViewItem(null, DescriptionString, DescriptionString));
      this.generalInfoItems.Add(new InfoViewItem(null, CommentString, CommentString));
      this.generalInfoItems.Add(new InfoViewItem(null, KeywordsString, KeywordsString));
      this.generalInfoItems.Add(new InfoViewItem(null, RatingString, RatingString));

      // File infos
      this.fileInfoItems.Add(new InfoViewItem(null, FileNameString, "File Name"));
      this.fileInfoItems.Add(new InfoViewItem(null, FileTypeString, "File Type"));
      this.fileInfoItems.Add(new InfoViewItem(null, FileReferenceString, "File Reference"));
      this.fileInfoItems.Add(new InfoViewItem(null, FileSizeString, "File Size"));
      this.fileInfoItems.Add(new InfoViewItem(null, DateCreatedString, "Date Created"));
      this.fileInfoItems.Add(new InfoViewItem(null, DateModifiedString, "Date Modified"));
      this.fileInfoItems.Add(new InfoViewItem(null, UserNameString, "User Name"));

      // Image infos
      this.dimensionInfoItems.Add(new InfoViewItem(null, ImageSizePixelString, "Image Size (px)"));
      this.dimensionInfoItems.Add(new InfoViewItem(null, ImageSizeScaledString, "Image Size (Scaled Units)"));
      this.dimensionInfoItems.Add(new InfoViewItem(null, BitDepthString, "Bit Depth"));
      this.dimensionInfoItems.Add(new InfoViewItem(null, PositionString, PositionString));
      EnsureInfoItem(this.dimensionInfoItems, ScanningModeString, "Scanning Mode", false);
      EnsureInfoItem(this.dimensionInfoItems, ScannerZoomString, "Scanner Zoom", false);
      EnsureInfoItem(this.dimensionInfoItems, RotationString, RotationString, false);
      EnsureInfoItem(this.dimensionInfoItems, CropOffsetString, "Crop Offset", false);
      EnsureInfoItem(this.dimensionInfoItems, PixelTimeString, "Pixel Time", false);
      EnsureInfoItem(this.dimensionInfoItems, LineTimeString, "Line Time", false);
      EnsureInfoItem(this.dimensionInfoItems, FrameTimeString, "Frame Time", false);
      EnsureInfoItem(this.dimensionInfoItems, AveragingString, AveragingString, false);

      // Acquisition Info items -> global
      this.acquisitionInfoItems.Add(new InfoViewItem(null, MicroscopeString, MicroscopeString));
      // Every acquisition row must be created here, because EnsureAcquisitionInfoItem can place
      // into the global, track and channel collections only rows that the master collection holds.
      this.acquisitionInfoItems.Add(new InfoViewItem(null, ObjectiveString, ObjectiveString));
      EnsureInfoItem(this.acquisitionInfoItems, OptovarString, OptovarString);
      EnsureInfoItem(this.acquisitionInfoItems, ZoomString, ZoomString);
      EnsureInfoItem(this.acquisitionInfoItems, EyepieceTotalMagnificationString, "Total Magnification (Eyepiece)");

      // Acquisition Info items -> track
      this.acquisitionInfoItems.Add(new InfoViewItem(null, TrackIdString, "Tracks"));
      EnsureInfoItem(this.acquisitionInfoItems, IlluminationWavelengthString, "Illumination Wavelength");
      EnsureInfoItem(this.acquisitionInfoItems, DetectionWavelengthString, "Detection Wavelength");
      this.acquisitionInfoItems.Add(new InfoViewItem(null, ReflectorString, ReflectorString));
      EnsureInfoItem(this.acquisitionInfoItems, BeamSplitterString, "Beam Splitter");
      EnsureInfoItem(this.acquisitionInfoItems, FilterExcitationWavelengthString, "Filter Excitation Wavelength");
      EnsureInfoItem(this.acquisitionInfoItems, FilterEmissionWavelengthString, "Filter Emission Wavelength");
      EnsureInfoItem(this.acquisitionInfoItems, ContrastMethodString, "Contrast Method");
      EnsureInfoItem(this.acquisitionInfoItems, LampIntensityString, "Lamp Intensity");
      EnsureInfoItem(this.acquisitionInfoItems, PinholeString, PinholeString);
      EnsureInfoItem(this.acquisitionInfoItems, LaserPowerPercentString, "Laser Power Percent");
      EnsureInfoItem(this.acquisitionInfoItems, LaserBlankingString, "Laser Blanking");
      EnsureInfoItem(this.acquisitionInfoItems, LaserWavelengthString, "Laser Wavelength");
      EnsureInfoItem(this.acquisitionInfoItems, LaserBleachingIntensityString, "Laser Bleaching Intensity");

      // Acquistion Info items -> Channel
      this.acquisitionInfoItems.Add(new InfoViewItem(null, ChannelIdString, "Channels"));
      EnsureInfoItem(this.acquisitionInfoItems, ChannelNameString, "Channel Name");
      EnsureInfoItem(this.acquisitionInfoItems, ChannelDescriptionString, "Channel Description");
      EnsureInfoItem(this.acquisitionInfoItems, ChannelDyeNameString, "Channel Dye Name");
      EnsureInfoItem(this.acquisitionInfoItems, ChannelColorString, "Channel Color");
      EnsureInfoItem(this.acquisitionInfoItems, ExcitationWavelengthString, "Excitation Wavelength");
      EnsureInfoItem(this.acquisitionInfoItems, EmissionWavelengthString, "Emission Wavelength");
      EnsureInfoItem(this.acquisitionInfoItems, CameraString, CameraString);
      EnsureInfoItem(this.acquisitionInfoItems, CameraAdapterString, "Camera Adapter");
      EnsureInfoItem(this.acquisitionInfoItems, EMGainString, "EM Gain");
      EnsureInfoItem(this.acquisitionInfoItems, ExposureTimeString, "Exposure Time");
      EnsureInfoItem(this.acquisitionInfoItems, DepthOfFocusString, "Depth of Focus");
      EnsureInfoItem(this.acquisitionInfoItems, SectionThicknessString, "Section Thickness");
      EnsureInfoItem(this.acquisitionInfoItems, BinningModeString, "Binning Mode");
      EnsureInfoItem(this.acquisitionInfoItems, DetectorTypeString, "Detector Type");
      EnsureInfoItem(this.acquisitionInfoItems, DetectorGainString, "Detector Gain");
      EnsureInfoItem(this.acquisitionInfoItems, DetectorDigitalGainString, "Detector Digital Gain");
      EnsureInfoItem(this.acquisitionInfoItems, DetectorOffsetString, "Detector Offset");
    }

    private void UpdateMetadataTree()
    {
      // Serializes the whole metadata into a new XStorage rooted at "Metadata" and exposes its
      // element as the tree; while the tree is hidden, MetadataElement keeps its last value.
      ImageDocument document = this.Data as ImageDocument;
      if (document != null && IsMetadataTreeVisible)
      {
        XStorage xstorage = new XStorage("Metadata");

        document.Metadata.SaveToXml(xstorage);

        this.MetadataElement = xstorage.StorageElement as XElement;
      }

      // Propagate IsMetadataTreeVisible changes
      this.OnPropertyChanged("IsMetadataTreeVisible");
    }

    /// <summary>
    /// Rotates the attached label by the document's LabelRotationAngle into a new document and adds
    /// it as a separate open document; for a parent named "sample.ext" the new name is "sample_"
    /// followed by BinaryDataNames.Label.
    /// </summary>
    private void CopyLabelImage()
    {
      ImageDocument imageDocument = this.Data as ImageDocument;
      if (imageDocument != null)
      {
        ImageDocument currentLabel = GetAttachedImageDocument(imageDocument, BinaryDataNames.Label);
        if (currentLabel != null)
        {
          Rotate rotate = new Rotate();
          rotate.Angle = imageDocument.LabelRotationAngle;
          rotate.Input = currentLabel;
          ImageDocument imageDocumentResult = new ImageDocument();
          rotate.Output = imageDocumentResult;
          rotate.Execute();
          // A faulted rotation is handed to LogIfFaulted rather than thrown, and the result
          // document is still named and added afterwards.
          ProcessingExceptionHelper.LogIfFaulted(this, rotate);

          imageDocumentResult.Name = System.IO.Path.GetFileNameWithoutExtension(imageDocument.Name) + "_" + BinaryDataNames.Label;
          // The document is marked modified because it exists only in memory and has no file
          // behind it yet.
          imageDocumentResult.IsModified = true;
          if (Zenlelio.Micro.Application.ApplicationContext.Current != null)
          {
            Zenlelio.Micro.Application.DocumentContainerArea.Instance.Add(imageDocumentResult);
          }
        }
      }
    }

    private void CopyPreviewImage()
    {
      ImageDocument imageDocument = this.Data as ImageDocument;
      if (imageDocument != null)
      {
        ImageDocument currentPreview = GetAttachedImageDocument(imageDocument, BinaryDataNames.SlidePreview);
        if (currentPreview != null)
        {
          // The preview is cloned without rotation; the label above is the only attachment that is
          // rotated.
          ImageDocument imageDocumentResult = currentPreview.Clone();

          imageDocumentResult.Name = System.IO.Path.GetFileNameWithoutExtension(imageDocument.Name) + "_" + BinaryDataNames.SlidePreview;
          imageDocumentResult.IsModified = true;
          if (Zenlelio.Micro.Application.ApplicationContext.Current != null)
          {
            Zenlelio.Micro.Application.DocumentContainerArea.Instance.Add(imageDocumentResult);
          }
        }
      }
    }

    /// <summary>
    /// Opens a clone of the selected attachment as a new document; it does nothing when nothing is
    /// selected or the attachment has not been parsed yet.
    /// </summary>
    private void CreateDocumentFromAttachment()
    {
      if (string.IsNullOrEmpty(this.selectedAttachmentImage))
      {
        return;
      }

      foreach (AttachmentImageItem item in this.attachmentImages)
      {
        if (item.Name == this.selectedAttachmentImage)
        {
          if (item.ImageDocument == null)
          {
            return;
          }

          // A clone is added so the cached attachment document stays untouched and can be opened
          // again.
          ImageDocument imageDocument = item.ImageDocument.Clone();
          imageDocument.IsModified = true;
          if (Zenlelio.Micro.Application.ApplicationContext.Current != null)
          {
            Zenlelio.Micro.Application.DocumentContainerArea.Instance.Add(imageDocument);
          }

          return;
        }
      }
    }

    private void UpdateContainedAttachmentImages(ImageDocument parentDocument)
    {
      this.attachmentImages.Clear();
      // The field is set directly, bypassing the setter, so no bitmap is loaded for a stale name
      // and the later assignment of the first name always counts as a change.
      this.selectedAttachmentImage = string.Empty;
      this.OnPropertyChanged("SelectedAttachmentImage");
      this.SelectedAttachmentImageBitmap = null;

      if (parentDocument != null)
      {
        // check if any attachment is containing an image document
        string dataFormat;
        foreach (BinaryData attachment in parentDocument.Attachments)
        {
          dataFormat = attachment.DataFormat;
          // Only attachments in one of these three data formats are listed; all others are
          // ignored.
          if (dataFormat == "ZISRAW" || dataFormat == "CZI" || dataFormat == "JPG")
          {
            this.attachmentImages.Add(new AttachmentImageItem { Name = attachment.Name, BinaryData = attachment });
          }
        }

        this.OnPropertyChanged("AttachmentImages");

        if (this.attachmentImages.Count > 0)
        {
          // The first image attachment is selected automatically, which through the setter loads
          // and shows its bitmap.
          this.SelectedAttachmentImage = this.attachmentImages[0].Name;
        }
      }

      this.OnPropertyChanged("AttachmentImages");
      this.OnPropertyChanged("HasAttachmentImages");
    }

    /// <summary>
    /// Finds the entry for the selected name and builds its bitmap on first use, then reuses the
    /// cached bitmap on every later selection.
    /// </summary>
    private void UpdateSelectedAttachmentImageBitmap()
    {
      if (string.IsNullOrEmpty(this.selectedAttachmentImage))
      {
        return;
      }

      foreach (AttachmentImageItem item in this.attachmentImages)
      {
        if (item.Name == this.selectedAttachmentImage)
        {
          if (item.Bitmap == null)
          {
            if (item.ImageDocument == null)
            {
              // The attachment is parsed from a temp file whose extension is the lower-cased data
              // format.
              string tempFileName = GetTempFileName(item.BinaryData.DataFormat);
              item.ImageDocument = item.BinaryData.GetImageDocument(tempFileName);
            }

            // Documents without a subtype are rendered from their first plane; documents with a
            // subtype use their stored thumbnail instead, which is null when the thumbnail is not
            // a BitmapSource.
            if (string.IsNullOrEmpty(item.ImageDocument.DocumentSubType))
            {
              item.Bitmap = CreateBitmapFromImageDocument(item.ImageDocument);
            }
            else
            {
              // retrieve bitmap from parsed thumbnail (e.g plate is not supported by CreateBitmapFromImageDocument)
              item.Bitmap = item.ImageDocument.Thumbnail as BitmapSource;
            }
          }

          this.SelectedAttachmentImageBitmap = item.Bitmap;
          break;
        }
      }
    }

    #endregion
  }
}
