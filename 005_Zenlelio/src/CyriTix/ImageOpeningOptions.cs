using CyriTix.Codecs;

namespace CyriTix
{
  /// <summary>
  /// A set of flags and a codec choice for opening image files; every flag starts out false.
  /// </summary>
  public class ImageOpeningOptions
  {
    /// <summary>
    /// The flag is only stored here; what read-only enforces is up to the opening service.
    /// </summary>
    public bool IsReadOnly { get; set; }
    /// <summary>
    /// For file codecs the concurrent mode means every read/write access is granted. The file is
    /// opened with sharing mode in this case.
    /// </summary>
    public bool IsConcurrentMode { get; set; }
    /// <summary>
    /// Loads images row wisely means that images are loaded block wisely i.e. scanline by
    /// scanline. Please note that currently <see cref="IsLoadOnDemand" /> cannot be used when
    /// <see cref="FxImage" />s are loaded from files in raw mode that is not in a "natively
    /// supported raw" format.
    /// </summary>
    public bool IsLoadOnDemand { get; set; }
    /// <summary>
    /// For file codec the re-open mode means that the file is not access by its name, but by its file id.
    /// We are using the <see cref="M:FileIdentity.FileIdentity" /> to identify the source.
    /// </summary>
    public bool IsReopenMode { get; set; }

    /// <summary>
    /// Determines the file codec to use. If codec is <see cref="F:ImageCodecId.None" /> the
    /// codec is determined by file extension or file header. Eventually a
    /// FileCodecNotFoundException is raised.
    /// </summary>
    public ImageCodec Codec { get; set; }

    /// <summary>
    /// Should not be used by clients
    /// </summary>
    public bool IsAutoUpdateBoundsLocked { get; set; }
    /// <summary>
    /// Should not be used by clients
    /// </summary>
    public bool IsUpdateDisplaySettingLocked { get; set; }
    /// <summary>
    /// document is only representated by its downscaled version (and its meta information) in memory
    /// </summary>
    /// <example>If the image has a downscale factory of 5 multiply the lateral dimensions [xy] with 1/5</example>
    public bool UseDownscaledDataOnly { get; set; }

    /// <summary>
    /// Means the image will has only one plane in its Z-dimension in memory. 
    /// This mode works only together with <see cref="P:CyriTix.ImageOpeningOptions.UseDownscaledDataOnly" />.
    /// <example>If you want to create a Displaychannels image and if only the plane i range of Z contains initialized pixel and you want to calculate the display channel 
    /// image only for the Z-plane i this flat can be used.</example> 
    /// </summary>
    public bool UseSingleZPlaneOnly { get; set; }

    /// <summary>
    /// Tells the image service to open the image described by an RGM link as simple 1-page micro image document using the c_szImageDocumentRgmParamMasterOnly flag.
    /// </summary>
    public bool UseMasterFileOnly { get; set; }
    /// <summary>
    /// The flag is only stored here; its effect depends on the code that reads these options.
    /// </summary>
    public bool KeepBoundsOrigin { get; set; }
    public bool IsAlignXYLocked { get; set; }

    /// <summary>
    /// Means the file image is accessed using file mapping. 
    /// Not all file codecs do support file mapping so eventually an additional check somewhere has to be done.
    /// </summary>
    public bool UseFileMapping { get; set; }

    /// <summary>
    /// Means static (shared between processes) image pixels will be allocated
    /// </summary>
    public bool UseSharedPixelAccess { get; set; }

    /// <summary>
    /// tells the image service to enable file watcher capabilities for file codecs that support file watching... FxMetaLib has to be enabled in order to make a file codec watch its selected file.
    /// </summary>
    public bool EnableFileWatcher { get; set; }

    /// <summary>
    /// tells the image service to enables auto-reopening capabilities of file codecs that support it... FxMetaLib has to be enabled in order to open files automatically when they get changed
    /// </summary>
    public bool EnableAutoReopen { get; set; }
  }
}
