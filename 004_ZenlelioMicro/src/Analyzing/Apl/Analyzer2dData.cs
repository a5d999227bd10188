/*
 * Keeps the shared objects of one 2-D analysis, and creates most of them only when their property
 * is first read, through the ??= getters. The SetImageSize overloads pass a size to Images,
 * TempImages and Measure, and then copy Roi.ImageOffset into Measure. Adding or removing regions
 * goes through TouchRegions, and TouchImage works the same way for images. Both raise an event
 * only when EnableNotifications is true and DisableUpdateEvent is false. Reset empties the state
 * and leaves the object usable. Dispose releases TempImages and Measure and marks the object
 * spent.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Zenlelio.Micro;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Data;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Analyzing.Apl
{
  /// <summary>
  /// PropertyChanged is raised only by the MeasureTableHeader, Region2dInstanceCollection and
  /// ImageAnalysisSetting setters.
  /// </summary>
  public class Analyzer2dData : INotifyPropertyChanged, IDisposable
  {
    /// <summary>
    /// These fields stay null until their property is first read. Reset and Dispose set some of
    /// them back to null, so the next read creates a fresh instance.
    /// </summary>
    private AnalysisImage2dCollection? images;
    private Measure2d? measure;
    private FeatureVectors? featureVectors;
    private FeatureVectorsCollection? featureVectorsCollection;
    private TableDocumentCollection? tableDocumentCollection;
    private Region2dInstanceCollection? region2dInstanceCollection;
    private Functions2dData? tempImages;
    /// <summary>
    /// Makes a second Dispose call do nothing.
    /// </summary>
    private bool disposed;
    private AnalyzerDataRoi? roi;
    /// <summary>
    /// Written only by the SetImageSize overload that takes an ImageAccessor, an Int32Rect and a
    /// border. Until then it is an all-zero rectangle.
    /// </summary>
    private Int32Rect sourceRect;
    private Regions2dCollection regionsCollection = new();
    /// <summary>
    /// Created eagerly, but Reset and Dispose assign null, so the getter can return null
    /// afterwards.
    /// </summary>
    private ImageAnalysisSetting imageAnalysisSetting = new();
    private string measureTableHeader = string.Empty;

    public event EventHandler<ImageDataUpdatedEventArgs>? ImageDataUpdated;
    public event EventHandler<RegionsUpdatedEventArgs>? RegionsUpdated;
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Gates TouchImage and TouchRegions. DisableUpdateEvent is checked separately inside the Raise
    /// methods, so a direct Raise call ignores this flag.
    /// </summary>
    public bool EnableNotifications { get; set; }
    public bool DisableUpdateEvent { get; set; }

    /// <summary>
    /// Forwards to Measure, so reading or writing it creates Measure if it does not exist yet.
    /// </summary>
    public MeasureFrame? MeasureFrame
    {
      get => Measure.MeasureFrame;
      set => Measure.MeasureFrame = value;
    }

    public Int32Rect SourceRect => sourceRect;

    public Functions2dData TempImages => tempImages ??= new();
    public Measure2d Measure => measure ??= new();
    public AnalysisImage2dCollection Images => images ??= new();

    public int ParticleSize { get; set; }
    /// <summary>
    /// Read from Images, which is created on demand, so this never returns a stale field.
    /// </summary>
    public int BorderSize => Images.BorderSize;

    public string MeasureTableHeader
    {
      get { return measureTableHeader; }
      set
      {
        measureTableHeader = value;
        OnPropertyChanged("MeasureTableHeader");
      }
    }

    public Regions2dCollection RegionsCollection
    {
      get { return regionsCollection; }
      set { regionsCollection = value; }
    }

    public FeatureVectors FeatureVectors => featureVectors ??= new();
    public FeatureVectorsCollection FeatureVectorsCollection => featureVectorsCollection ??= new();
    public TableDocumentCollection TableDocumentCollection => tableDocumentCollection ??= new();

    /// <summary>
    /// Only assignments increment ExecuteModCount. The lazy getter creates a collection without
    /// counting.
    /// </summary>
    public Region2dInstanceCollection Region2dInstanceCollection
    {
      get => region2dInstanceCollection ??= new();
      set
      {
        ExecuteModCount += 1;
        region2dInstanceCollection = value;
        OnPropertyChanged("Region2dInstanceCollection");
      }
    }

    public ImageAnalysisSetting ImageAnalysisSetting
    {
      get { return imageAnalysisSetting; }
      set
      {
        // Assigning the same setting again skips both the forward to Measure and the
        // PropertyChanged event.
        if (imageAnalysisSetting == value)
          return;
        imageAnalysisSetting = value;
        // Keeps Measure's copy in step, so measurements use the current setting.
        Measure.ImageAnalysisSetting = value;
        OnPropertyChanged("ImageAnalysisSetting");
      }
    }

    public AnalyzerDataRoi Roi => roi ??= new();
    /// <summary>
    /// Changed in this class only by the Region2dInstanceCollection setter.
    /// </summary>
    protected int ExecuteModCount { get; set; }

    #region Constructor Destructor

    public Analyzer2dData()
    {
    }

    public Analyzer2dData(ImageAccessor imageAccessor, int borderSize)
    {
      SetImageSize(imageAccessor, borderSize);
    }

    public Analyzer2dData(ImageAccessor imageAccessor)
    {
      SetImageSize(imageAccessor);
    }

    public Analyzer2dData(int width, int height)
    {
      SetImageSize(width, height);
    }

    public Analyzer2dData(int width, int height, int borderSize)
    {
      SetImageSize(width, height, borderSize);
    }

    /// <summary>
    /// Runs only if Dispose was never called. Dispose(false) touches no member objects and only
    /// sets the disposed flag.
    /// </summary>
    ~Analyzer2dData()
    {
      Dispose(false);
    }

    #endregion Constructor Destructor

    public virtual void Reset()
    {
      if (RegionsCollection.Count != 0)
        RegionsCollection.Clear();
      // Goes through the setter, so Measure also receives null and PropertyChanged fires.
      if (ImageAnalysisSetting != null)
        ImageAnalysisSetting = null;
      MeasureFrame = null;
      // The old TempImages is released here, and the next read creates a fresh instance.
      tempImages?.Dispose();
      tempImages = null;
      Measure.Reset();
      FeatureVectorsCollection.Clear();
      TableDocumentCollection.Clear();
      Region2dInstanceCollection.Clear();
      // The getter never returns null, so Images is always cleared, and is created first if
      // needed.
      if (Images != null)
        Images.Clear();
    }

    public void RaiseImageDataUpdated(string imageName, string executionTime)
    {
      if (DisableUpdateEvent)
        return;
      ImageDataUpdated?.Invoke(this, new ImageDataUpdatedEventArgs(imageName, executionTime));
    }

    public void RaiseRegionsUpdated(string name, int id)
    {
      if (DisableUpdateEvent)
        return;
      RegionsUpdated?.Invoke(this, new RegionsUpdatedEventArgs(name, id));
    }

    public object? GetAnalyzerFunctions()
    {
      // Analyzer2dFunctions is in the one library that holds this class.
      System.Reflection.Assembly? assembly = typeof(Analyzer2dData).Assembly;
      if (assembly == null)
        return null;
      // ignoreCase is true and non-public constructors are allowed. This instance is the only
      // constructor argument. The result is null when the type is not in the assembly.
      object? obj = assembly.CreateInstance("Zenlelio.Micro.Analyzing.Apl.Analyzer2dFunctions", true,
              System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.CreateInstance, null, new object[] { this }, null, null);
      return obj;
    }

    #region Image

    /// <summary>
    /// Images are sized with border 0. The rectangle is not stored, so SourceRect keeps its
    /// previous value.
    /// </summary>
    public void SetImageSize(Int32Rect sourceRect)
    {
      Images.SetImageSize(sourceRect, 0);
      TempImages.SetImageSize(sourceRect);
      Measure.SetImageSize(sourceRect);
      // The offset is copied after Measure is sized, taking whatever Roi holds at this moment.
      Measure.ImageOffset = Roi.ImageOffset;
    }

    public void SetImageSize(ImageAccessor imageAccessor, int borderSize)
    {
      Images.SetImageSize(imageAccessor, borderSize);
      TempImages.SetImageSize(imageAccessor, borderSize);
      Measure.SetImageSize(imageAccessor, borderSize);
      Measure.ImageOffset = Roi.ImageOffset;
    }

    public void SetImageSize(ImageAccessor imageAccessor, Int32Rect sourceRect, int borderSize)
    {
      // The only place that sets SourceRect. The sizing itself uses the accessor and the border,
      // not this rectangle.
      this.sourceRect = sourceRect;
      Images.SetImageSize(imageAccessor, borderSize);
      TempImages.SetImageSize(imageAccessor, borderSize);
      Measure.SetImageSize(imageAccessor, borderSize);
      Measure.ImageOffset = Roi.ImageOffset;
    }

    public void SetImageSize(ImageAccessor imageAccessor)
    {
      SetImageSize(imageAccessor, 0);
    }

    public void SetImageSize(int width, int height)
    {
      Images.SetImageSize(width, height);
      Measure.SetImageSize(width, height);
      // Width and height with no border give TempImages an explicit border of 0.
      TempImages.SetImageSize(width, height, 0);
    }

    /// <summary>
    /// Sizes only Measure and TempImages. Images keep whatever size they had before.
    /// </summary>
    public void SetImageSize(int width, int height, int borderSize)
    {
      Measure.SetImageSize(width, height, borderSize);
      TempImages.SetImageSize(width, height, borderSize);
    }

    public void RemoveAllImages()
    {
      Images.Clear();
    }

    public void RemoveImage(Image2d image)
    {
      Images.Remove(image.Name);
    }

    /// <summary>
    /// A missing name also returns 0, so a caller cannot tell it from the image at index 0.
    /// </summary>
    public int IndexOf(string name)
    {
      if (Images.Contains(name))
        return Images.IndexOf(Images[name]);
      else
        return 0;
    }

    #region "AddImage methods"

    public Image2d AddImage(string name)
    {
      return Images.Add(name);
    }

    public Image2d AddImage(string name, PixelType pixelType)
    {
      return Images.Add(name, pixelType);
    }

    public Image2d AddImage(string name, ImageAccessor imageAccessor, ImageComponent component, PixelType pixelType)
    {
      return Images.Add(name, imageAccessor, component, pixelType);
    }

    public Image2d AddImage(string name, ImageAccessor imageAccessor, ImageComponent component)
    {
      return Images.Add(name, imageAccessor, component);
    }

    public Image2d[] AddImages(string imageNameBase, ImageAccessor imageAccessor)
    {
      return Images.AddImages(imageNameBase, imageAccessor);
    }

    public Image2d AddImageRGB(string name, ImageAccessor imageAccessor)
    {
      return Images.AddRGB(name, imageAccessor);
    }

    public Image2d AddImage(string name, ImageAccessor imageAccessor)
    {
      return Images.Add(name, imageAccessor);
    }

    public Image2d AddImage()
    {
      return Images.Add();
    }

    public Image2d AddImage(PixelType pixelType)
    {
      return Images.Add(pixelType);
    }

    public Image2d AddImage(ImageAccessor imageAccessor, ImageComponent component, PixelType pixelType)
    {
      return Images.Add(imageAccessor, component, pixelType);
    }

    public Image2d AddImage(ImageAccessor imageAccessor, ImageComponent component)
    {
      return Images.Add(imageAccessor, component);
    }

    public Image2d AddImage(ImageAccessor imageAccessor)
    {
      return Images.Add(imageAccessor);
    }

    /// <summary>
    /// Returns the instance passed in, not anything the collection returns.
    /// </summary>
    internal Image2d AddImage(Image2d image)
    {
      Images.Add(image);
      return image;
    }

    #endregion "AddImage methods"

    /// <summary>
    /// Like the width/height/border overload, this leaves Images unsized.
    /// </summary>
    internal void SetImageSize(Image2d image2d, int borderSize)
    {
      Measure.SetImageSize(image2d, borderSize);
      TempImages.SetImageSize(image2d, borderSize);
    }

    /// <summary>
    /// Copies the width, height, pixel type and border but not the pixel data. The new image is
    /// left open for access.
    /// </summary>
    protected static Image2d CreateImageTmp(Image2d image)
    {
      Image2d imgTmp = new();
      imgTmp.Initialize(image.Width, image.Height, image.PixelType, image.Border);
      imgTmp.BeginAccess();
      return imgTmp;
    }

    /// <summary>
    /// The copy needs access on both images, and neither access is ended here.
    /// </summary>
    protected static Image2d CreateImageCopy(Image2d image)
    {
      // Create a copy
      Image2d img = new();
      img.Initialize(image.Width, image.Height, image.PixelType, image.Border);
      img.BeginAccess();
      image.BeginAccess();
      Copy2d.Execute(image.Data, img.Data);
      return img;
    }

    public void InflateImages(int dsize)
    {
      Images.InflateImages(dsize);
    }

    public void DeflateImages(int dsize)
    {
      Images.DeflateImages(dsize);
    }

    /// <summary>
    /// These static helpers pass straight through to Image2dCollectionHelper.
    /// </summary>
    public static ImageDocument GetImageDocument(Image2d image)
    {
      return Image2dCollectionHelper.GetImageDocument(image);
    }

    public static ImageDocument GetImageDocument(Image2d image, ImageDocument imageDoc)
    {
      return Image2dCollectionHelper.GetImageDocument(image, imageDoc);
    }

    public static ImageDocument GetImageDocument(Image2d image0, Image2d image1, Image2d image2, ImageDocument imageDoc)
    {
      return Image2dCollectionHelper.GetImageDocument(image0, image1, image2, imageDoc);
    }

    public static ImageAccessor GetImageAccessor(Image2d image, ImageAccessor imageAccessor)
    {
      return Image2dCollectionHelper.GetImageAccessor(image, imageAccessor);
    }

    protected void OnPropertyChanged(string info)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
    }

    /// <summary>
    /// Reports the image with the execution time "?", since no timing is known here. The image is
    /// returned unchanged so calls can be chained.
    /// </summary>
    protected Image2d TouchImage(Image2d zisImage)
    {
      string name = zisImage.Name;
      string executionTime = "?";
      if (EnableNotifications)
        RaiseImageDataUpdated(name, executionTime);
      return zisImage;
    }

    #endregion Image

    #region RegionsCollection

    public void RemoveAllRegions()
    {
      // The RegionsCollection setter accepts any value, so the collection may be null here.
      if (RegionsCollection != null)
      {
        RegionsCollection.Clear();
        // Null makes TouchRegions raise RegionsUpdated with a null name and id 0, which marks a
        // change to the whole collection rather than to one entry.
        TouchRegions(null);
      }
    }

    public void RemoveRegions(Regions2d regions)
    {
      RegionsCollection.Remove(regions);
      TouchRegions(null);
    }

    public Regions2d AddRegions(string name, int id)
    {
      Regions2d regions = RegionsCollection.Add(name, id);
      TouchRegions(regions);
      return regions;
    }

    public Regions2d AddRegions(Regions2d regs)
    {
      Regions2d regions = RegionsCollection.Add(regs);
      TouchRegions(regions);
      return regions;
    }

    public Regions2d AddRegions()
    {
      Regions2d regions = RegionsCollection.Add();
      TouchRegions(regions);
      return regions;
    }

    /// <summary>
    /// Returns its argument, or null when given null, whether or not an event is raised.
    /// </summary>
    protected Regions2d TouchRegions(Regions2d? regs1)
    {
      if (!EnableNotifications)
        return regs1;
      if (regs1 == null)
      {
        RaiseRegionsUpdated(null, 0);
        return null;
      }
      RaiseRegionsUpdated(regs1.Name, regs1.ID);
      return regs1;
    }

    #endregion RegionsCollection

    #region IDisposable

    public void Dispose()
    {
      Dispose(true);
      // The finalizer is suppressed because Dispose(true) has already released the members.
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// With disposing true, the settings are cleared through their properties first, so they still
    /// reach the live Measure. TempImages and Measure are disposed after that and their fields set
    /// to null. A later property read would create new, undisposed instances.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!disposed)
      {
        if (disposing)
        {
          if (regionsCollection != null)
          {
            RegionsCollection.Clear();
          }
          if (imageAnalysisSetting != null)
          {
            ImageAnalysisSetting = null;
          }
          // Clearing MeasureFrame creates Measure if it is absent. The measure != null check below
          // then disposes that new instance.
          MeasureFrame = null;
          if (tempImages != null)
          {
            TempImages.Dispose();
            tempImages = null;
          }
          if (measure != null)
          {
            Measure.Dispose();
            measure = null;
          }
          // These getters create the collections on demand, so clearing them never meets null.
          FeatureVectorsCollection.Clear();
          TableDocumentCollection.Clear();
          Region2dInstanceCollection.Clear();
        }

        // Set whether or not disposing was true, which keeps a finalizer run from repeating the
        // work.
        disposed = true;
      }
    }

    #endregion IDisposable
  }
}
