/*
 * Holds named 2D working images that must all share one width, height, border and source
 * rectangle, set through a SetImageSize overload before any image is added. The Add overloads
 * either create an empty image of that size or fill one from an ImageAccessor, and they reuse any
 * image already stored under the same name. AddImages splits a color source into three per-channel
 * images. Every insertion, replacement or removal keeps each item's PropertyChanged subscription
 * in step, and the Clear, Remove and name-adding paths rebuild CollectionKey from the current
 * names. Clear and Dispose dispose the contained images; Remove does not.
 */
namespace Zenlelio.Micro.Analyzing.Apl
{
  using System;
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using System.Linq;
  using System.Text;
  using System.Windows;
  using CyriTix;
  using CyriTix.Primitives;
  using Zenlelio.Micro.Interfaces;
  using System.Xml.Linq;

  public class AnalysisImage2dCollection : ObservableKeyedCollection<string, Image2d>, IDisposable
  {
    #region Constants

    /// <summary>
    /// Suffixes that AddImagesArray appends to a name base, giving for example "cellBlue",
    /// "cellGreen" and "cellRed".
    /// </summary>
    private const string ComponentRed = "Red";
    private const string ComponentGreen = "Green";
    private const string ComponentBlue = "Blue";

    #endregion // Constants

    
    #region Fields

    private bool disposed;
    /// <summary>
    /// Counter behind generated names. GenerateImageName increments it before use, so the first
    /// generated name is "xim1", and Clear never resets it.
    /// </summary>
    private int curID;

    /// <summary>
    /// Incremented by PropertyChanged1 whenever any contained item raises PropertyChanged.
    /// </summary>
    private int modificationCount;

    private int borderSize;

    private Int32Rect sourceRect;
    private int imageWidth;
    private int imageHeight;

    /// <summary>
    /// Stays false until some SetImageSize overload or SetImageSizeEmpty runs. The Add paths throw
    /// InvalidOperationException while it is false.
    /// </summary>
    private bool isSetImageSizeCalled;

    #endregion // Fields

    #region Constructors

    /// <summary>
    /// Leaves the size unset, so SetImageSize must be called before the first Add.
    /// </summary>
    public AnalysisImage2dCollection ()
    {
      curID = 0;
    }

    public AnalysisImage2dCollection(int width, int height, Int32Rect sourceRect, int borderSize)
    {
      SetImageSize(width, height, sourceRect, borderSize);
    }

    public AnalysisImage2dCollection(Int32Rect sourceRect, int borderSize)
    {
      SetImageSize(sourceRect, borderSize);
    }

    public AnalysisImage2dCollection(ImageAccessor imageAccessor, int borderSize)
    {
      SetImageSize(imageAccessor, borderSize);
    }

    public AnalysisImage2dCollection(ImageAccessor imageAccessor)
    {
      SetImageSize(imageAccessor);
    }

    public AnalysisImage2dCollection(int width, int height)
    {
      SetImageSize(width, height);
    }

    public AnalysisImage2dCollection(int width, int height, int borderSize)
    {
      SetImageSize(width, height, borderSize);
    }

    /// <summary>
    /// The finalizer path passes false, so Dispose(bool) does not touch the contained images, which
    /// may already have been finalized.
    /// </summary>
    ~AnalysisImage2dCollection()
    {
      Dispose(false);
    }

    #endregion // Constructors

    #region Events

    public event EventHandler<PropertyChangedEventArgs> CollectionItemPropertyChanged;

    #endregion // Events

    #region Properties

    public int BorderSize
    {
      get
      {
        return borderSize;
      }
      private set
      {
        borderSize = value;
      }
    }

    /// <summary>
    /// Region of the source image that AddImage and AddImagesArray copy from. Only the overloads
    /// that take a rectangle or an accessor change it, so SetImageSize(width, height) keeps the
    /// previous value.
    /// </summary>
    internal Int32Rect SourceRect            
    {
        get
        {
            return sourceRect;
        }
        private set
        {
            sourceRect = value;
        }
    }

    /// <summary>
    /// Names of all images joined in collection order with no separator, e.g. "xim1xim2".
    /// UpdateCollectionKey rebuilds it.
    /// </summary>
    internal string CollectionKey
    {
      get;
      private set;
    }

    public int ImageWidth
    {
        get
        {
            return imageWidth;
        }
    
        private set
        {
            imageWidth = value;
        }
    }

    public int ImageHeight
    {
      get
      {
        return imageHeight;
      }
    
      private set
      {
        imageHeight = value;
      }
    }

    internal bool IsSetImageSizeCalled
    {
        get
        {
            return isSetImageSizeCalled;
        }
        private set
        {
            isSetImageSizeCalled = value;
        }
    }
    
    
    #endregion // Properties

    #region Methods

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// An empty rectangle ignores width, height and borderSize and resets everything to zero
    /// through SetImageSizeEmpty. Otherwise the given width and height are used as they are,
    /// independent of the rectangle's own size, and SourceRect is set afterwards because the inner
    /// overload leaves it alone.
    /// </summary>
    public void SetImageSize(int width, int height, Int32Rect sourceRect, int borderSize)
    {
      if (sourceRect.IsEmpty)
      {
        SetImageSizeEmpty();
        return;
      }

      SetImageSize(width, height, borderSize);
      this.SourceRect = sourceRect;  
    }

    public void SetImageSize(Int32Rect sourceRect, int borderSize)
    {
      if (sourceRect.IsEmpty)
      {
        SetImageSizeEmpty();
        return;
      }

      SetImageSize(sourceRect.Width, sourceRect.Height, borderSize);

      this.SourceRect = sourceRect;
    }

    public void SetImageSize(ImageAccessor imageAccessor, int borderSize)
    {
      if (imageAccessor == null)
      {
        SetImageSizeEmpty();
        return;
      }

      // The source rectangle covers the whole accessor from its origin. For example, bounds of
      // 1024 by 768 give Int32Rect(0, 0, 1024, 768) and images of that size.
      SubsetBounds bounds = imageAccessor.GetBounds();
      Int32Rect sourceRect = new Int32Rect(0, 0, bounds.SizeX, bounds.SizeY);
      SetImageSize(sourceRect.Width, sourceRect.Height, borderSize);
      this.SourceRect = sourceRect;
    }

    public void SetImageSize(ImageAccessor imageAccessor)
    {
      SetImageSize(imageAccessor, 0);
    }

    public void SetImageSize(int width, int height ){
        SetImageSize(width, height, 0);
    }

    /// <summary>
    /// Existing images are disposed and removed only when width, height or border actually change.
    /// Repeating the same size keeps the images and their pixels, and SourceRect is not touched
    /// here.
    /// </summary>
    public void SetImageSize(int width, int height, int borderSize)
    {
      if (((this.ImageWidth != width) || (this.ImageHeight != height) || (this.BorderSize != borderSize)))
      {
        this.Clear();
      }

      this.ImageWidth = width;
      this.ImageHeight = height;
      this.BorderSize = borderSize;
      isSetImageSizeCalled = true;
    }

    /// <summary>
    /// Linear search by name that returns the first matching position; a name that matches nothing
    /// yields -1.
    /// </summary>
    public int GetImageIndex (string name) {
        int count = Count;
        
        for (int i = 0; i < count; i++) {
            if (this[i].Name == name) 
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Hides the base Clear rather than overriding it, so images are disposed only when Clear is
    /// called through this type. base.Clear then removes them, and ClearItems drops their
    /// subscriptions.
    /// </summary>
    public new void Clear ()
    {
      foreach (Image2d image in this)
      {
        image.Dispose();
      }

      base.Clear();
      UpdateCollectionKey();
    }

    /// <summary>
    /// Looks the image up by name first and removes that instance. The removed image is not
    /// disposed.
    /// </summary>
    public bool Remove(string imageName)
    {
      bool isRemoved = base.Contains(imageName) && base.Remove(this[imageName]);
      UpdateCollectionKey();
      return isRemoved;
    }

    public Image2d Add()
    {
      return Add(GenerateImageName());
    }

    public Image2d Add(PixelType pixelType)
    {
      return Add(GenerateImageName(), pixelType);
    }

    /// <summary>
    /// The pixel type is derived from the accessor's own type by PixelHelper.GetComponentPixelType,
    /// so the stored image holds one component rather than the full pixel.
    /// </summary>
    public Image2d Add (ImageAccessor imageAccessor, ImageComponent component)
    {
      return AddImage(GenerateImageName(), imageAccessor, component, PixelHelper.GetComponentPixelType(imageAccessor.PixelType));
    }

    public Image2d Add (ImageAccessor imageAccessor)
    {
        return AddImage (GenerateImageName(), imageAccessor, ImageComponent.RGB, PixelHelper.GetComponentPixelType (imageAccessor.PixelType));
    }

    public Image2d Add (ImageAccessor imageAccessor, ImageComponent component, PixelType pixelType)
    {
      return AddImage(GenerateImageName(), imageAccessor, component, pixelType);
    }

    public Image2d Add(string imageName)
    {
      return Add(imageName, PixelType.None);
    }

    /// <summary>
    /// An image already stored under the same name is reused and reinitialized to the current size,
    /// pixel type and border. No second entry is added, so duplicate names never throw here.
    /// </summary>
    public Image2d Add(string name, PixelType pixelType)
    {
      if (isSetImageSizeCalled == false)
      {
        throw new InvalidOperationException("Call the SetImageSize(...) function previously. All images will have that size.");
      }

      if (base.Contains(name) == false)
      {
        Image2d image = new Image2d(name);
        base.Add(image);
        this.UpdateCollectionKey();
      }

      Image2d selectedImage = base[name];

      Image2dBorder border = new Image2dBorder(BorderSize);
      selectedImage.Initialize(ImageWidth, ImageHeight, pixelType, border);
      return selectedImage;
    }

    public Image2d Add(string imageName, ImageAccessor imageAccessor,
                         ImageComponent component, PixelType pixelType)
    {
      return AddImage (imageName, imageAccessor, component, pixelType);
    }

    public Image2d Add(string imageName, ImageAccessor imageAccessor,
                         ImageComponent component)
    {
      return AddImage (imageName, imageAccessor, component, PixelHelper.GetComponentPixelType (imageAccessor.PixelType));
    }

    public Image2d[] AddImages(string imageNameBase, ImageAccessor imageAccessor)
    {
        return AddImagesArray (imageNameBase, imageAccessor, PixelHelper.GetComponentPixelType (imageAccessor.PixelType));
    }

    /// <summary>
    /// Unlike the other accessor overloads, this one keeps the accessor's own pixel type and copies
    /// ImageComponent.All.
    /// </summary>
    public Image2d AddRGB(string imageName, ImageAccessor imageAccessor)
    {
        return AddImage (imageName, imageAccessor, ImageComponent.RGB, imageAccessor.PixelType);
    }

    public Image2d Add (string imageName, ImageAccessor imageAccessor)
    {
        return AddImage (imageName, imageAccessor, ImageComponent.RGB, PixelHelper.GetComponentPixelType (imageAccessor.PixelType));
    }

    /// <summary>
    /// The name is written before base.Add so that GetKeyForItem keys the image under it; an image
    /// that does not implement IImage2dExtensions keeps its own name as its key. This path neither
    /// checks the size flag nor updates CollectionKey.
    /// </summary>
    internal Image2d Add(string name, Image2d image)
    {
      IImage2dExtensions primitive = image;
      if (primitive != null)
      {
        primitive.Name = name;
      }

      base.Add(image);
      return image;
    }

    /// <summary>
    /// Resizes every image by dsize. ImageWidth, ImageHeight and BorderSize keep their values, so
    /// images added afterwards still get the old size.
    /// </summary>
    public void InflateImages (int dsize)
    {
        foreach (Image2d image in this)
        {
            image.InflateSize(dsize);
        }
    }

    public void DeflateImages (int dsize)
    {
        foreach (Image2d image in this)
        {
            image.DeflateSize(dsize);
        }
    }

    /// <summary>
    /// Nothing in this class calls this method, and item subscriptions go to PropertyChanged1.
    /// CollectionItemPropertyChanged therefore fires only when this method is invoked.
    /// </summary>
    public virtual void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      this.OnCollectionItemPropertyChanged(sender, e);
    }

    void OnCollectionItemPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // The handler is copied to a local so that an unsubscribe between the null check and the
      // call cannot leave a null delegate to invoke.
      EventHandler<PropertyChangedEventArgs> handler;
      handler = this.CollectionItemPropertyChanged;
      if (handler != null)
      {
        handler(sender, e);
      }
    }

    /// <summary>
    /// Marks the size as set, so later Add calls succeed and create zero-sized images with an empty
    /// SourceRect.
    /// </summary>
    internal void SetImageSizeEmpty()
    {
      this.Clear();

      this.ImageWidth = 0;
      this.ImageHeight = 0;
      this.BorderSize = 0;
      this.SourceRect = Int32Rect.Empty;
      isSetImageSizeCalled = true;
    }

    #endregion // Methods

    #region KeyedCollection

    /// <summary>
    /// Images are keyed by Name, so generated or caller-given names become the lookup keys.
    /// </summary>
    protected override string GetKeyForItem(Image2d item)
    {
      return item.Name;
    }

    protected override void InsertItem(int index, Image2d item)
    {
      // Subscribes only after the base insertion succeeds, so a failed insert leaves no handler
      // attached.
      base.InsertItem(index, item);
      INotifyPropertyChanged entry = item;
      if (entry != null)
      {
        entry.PropertyChanged += this.PropertyChanged1;
      }
    }

    protected override void RemoveItem(int index)
    {
      // The item is read before base.RemoveItem, while the index still points at it.
      Image2d item = this[index];
      INotifyPropertyChanged entry = item;
      if (entry != null)
      {
        entry.PropertyChanged -= this.PropertyChanged1;
      }

      base.RemoveItem(index);
    }

    protected override void ClearItems()
    {
      foreach (Image2d item in this)
      {
        INotifyPropertyChanged entry = item;
        if (entry != null)
        {
          entry.PropertyChanged -= this.PropertyChanged1;
        }
      }

      base.ClearItems();
    }

    protected override void SetItem(int index, Image2d item)
    {
      // Moves the subscription from the replaced item to the new one, keeping exactly one
      // PropertyChanged1 handler per contained item.
      Image2d currentItem = this[index];
      INotifyPropertyChanged entry = currentItem;
      if (entry != null)
      {
        entry.PropertyChanged -= this.PropertyChanged1;
      }

      INotifyPropertyChanged newEntry = item;

      if (newEntry != null)
      {
        newEntry.PropertyChanged += this.PropertyChanged1;
      }

      base.SetItem(index, item);
    }

    /// <summary>
    /// The disposed flag turns repeated calls into no-ops. Images are disposed only on the explicit
    /// Dispose path, and they stay in the collection afterwards.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (this.disposed == false)
      {
        if (disposing == true)
        {
          foreach (Image2d image in this)
          {
            image.Dispose();
          }
        }

        this.disposed = true;
      }
    }

    #endregion // KeyedCollection

    private void PropertyChanged1(object sender, PropertyChangedEventArgs e)
    {
      this.modificationCount++;
    }

    private void UpdateCollectionKey()
    {
      StringBuilder builder = new StringBuilder();
      foreach (Image2d image in this)
      {
        builder.Append(image.Name);
      }

      this.CollectionKey = builder.ToString();
    }

    private string GenerateImageName()
    {
      // The pre-increment yields "xim1", "xim2" and so on. If a generated name already exists, the
      // Add path reuses that image rather than rejecting the name.
      return String.Format("xim{0}", ++curID);
    }

    /// <summary>
    /// Creates the image under imageName if it is missing, then fills it from the accessor through
    /// SourceRect using the requested component, pixel type and BorderSize.
    /// </summary>
    private Image2d AddImage(string imageName, ImageAccessor imageAccessor,
      ImageComponent imageComponent, PixelType pixelType)
    {
      if (isSetImageSizeCalled == false)
      {
        throw new InvalidOperationException("Call the SetImageSize(...) function previously. All images will have that size.");
      }

      if (base.Contains(imageName) == false)
      {
        Image2d image = new Image2d(imageName);
        base.Add(image);
        this.UpdateCollectionKey();
      }

      Image2d selectedImage = base[imageName];

      selectedImage.SetImage(imageAccessor, SourceRect, imageComponent, pixelType, BorderSize);
      return selectedImage;
    }

    private Image2d[] AddImagesArray(string imageNameBase, ImageAccessor imageAccessor, PixelType pixelType)
    {
        if (IsSetImageSizeCalled == false)
        {
            throw new InvalidOperationException("Call the SetImageSize(...) function previously. All images will have that size.");
        }

        // Only these color layouts can be split. Any other pixel type returns null without
        // creating images, and AddImages passes that null on.
        switch (imageAccessor.PixelType) {
            case PixelType.Bgr24:
            case PixelType.Bgr48:
            case PixelType.Bgr96Float:
            case PixelType.Bgra32:
                break;
            default:
                return null;
        }

        string[] colors = new string [3];
        colors[0] = ComponentBlue;
        colors[1] = ComponentGreen;
        colors[2] = ComponentRed;

        // Indexes 0, 1 and 2 hold the Blue, Green and Red images, matching the order of colors.
        Image2d [] imageAccessors = new Image2d [3];
        
        for (int i = 0; i < colors.Length; i++)
        {
            string imageName = imageNameBase + colors[i];

            if (this.Contains(imageName) == false)
            {
                Image2d image = new Image2d(imageName);
                Add(image);
                this.UpdateCollectionKey();
            }
        
            Image2d selectedImage = this[imageName];

            imageAccessors[i] = selectedImage;
        }

        // A single call fills all three images from the accessor, each with the component pixel
        // type computed in AddImages.
        Image2d.SetImages (imageAccessors, imageAccessor, SourceRect, pixelType, BorderSize);

        return imageAccessors;
    }
  }
}
