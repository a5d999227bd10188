/*
 * Holds eleven Image2d working buffers for one thread's stitching work, kept together so a thread
 * can reuse them across items. Each property creates an empty Image2d the first time it is read
 * and can be replaced through its setter. Dispose releases whichever images exist at that moment.
 */
using System;

using CyriTix.Primitives;


namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// Owns every image it holds, so the caller disposes the whole state once instead of disposing
  /// the images one by one.
  /// </summary>
  public sealed class StitchingDataState : System.IDisposable
  {
    /// <summary>
    /// Shared by all instances and only used to number instances in the console message; the
    /// increment is not synchronized.
    /// </summary>
    static int id = 0;
    /// <summary>
    /// Writes the running instance number to the console each time an instance is created.
    /// </summary>
    public StitchingDataState()
    {
      System.Console.WriteLine(string.Format("StitchingDataState {0}", id++));
    }
    /// <summary>
    /// Null until first read or set; the getter then allocates an empty Image2d. The same pattern
    /// is used for every image field below.
    /// </summary>
    private Image2d fixedImage;
    public Image2d FixedImage
    {
      get
      {
        if (this.fixedImage == null)
        {
          this.fixedImage = new Image2d();
        }
        return this.fixedImage;
      }

      set
      {
        this.fixedImage = value;
      }
    }
    private Image2d movingImage;
    public Image2d MovingImage
    {
      get
      {
        if (this.movingImage == null)
        {
          this.movingImage = new Image2d();
        }
        return this.movingImage;
      }

      set
      {
        this.movingImage = value;
      }
    }
    private Image2d fixedImageCore;
    public Image2d FixedImageCore
    {
      get
      {
        if (this.fixedImageCore == null)
        {
          this.fixedImageCore = new Image2d();
        }
        return this.fixedImageCore;
      }

      set
      {
        this.fixedImageCore = value;
      }
    }
    private Image2d movingImageCore;
    public Image2d MovingImageCore
    {
      get
      {
        if (this.movingImageCore == null)
        {
          this.movingImageCore = new Image2d();
        }
        return this.movingImageCore;
      }

      set
      {
        this.movingImageCore = value;
      }
    }
    private Image2d fixedImageCoreSobel;
    public Image2d FixedImageCoreSobel
    {
      get
      {
        if (this.fixedImageCoreSobel == null)
        {
          this.fixedImageCoreSobel = new Image2d();
        }
        return this.fixedImageCoreSobel;
      }

      set
      {
        this.fixedImageCoreSobel = value;
      }
    }
    private Image2d movingImageCoreSobel;
    public Image2d MovingImageCoreSobel
    {
      get
      {
        if (this.movingImageCoreSobel == null)
        {
          this.movingImageCoreSobel = new Image2d();
        }
        return this.movingImageCoreSobel;
      }

      set
      {
        this.movingImageCoreSobel = value;
      }
    }
    private Image2d fixedImageFFT;
    public Image2d FixedImageFFT
    {
      get
      {
        if (this.fixedImageFFT == null)
        {
          this.fixedImageFFT = new Image2d();
        }
        return this.fixedImageFFT;
      }

      set
      {
        this.fixedImageFFT = value;
      }
    }
    private Image2d movingImageFFT;
    public Image2d MovingImageFFT
    {
      get
      {
        if (this.movingImageFFT == null)
        {
          this.movingImageFFT = new Image2d();
        }
        return this.movingImageFFT;
      }

      set
      {
        this.movingImageFFT = value;
      }
    }
    private Image2d fixedImageOverlap;
    public Image2d FixedImageOverlap
    {
      get
      {
        if (this.fixedImageOverlap == null)
        {
          this.fixedImageOverlap = new Image2d();
        }
        return this.fixedImageOverlap;
      }

      set
      {
        this.fixedImageOverlap = value;
      }
    }
    private Image2d movingImageOverlap;
    public Image2d MovingImageOverlap
    {
      get
      {
        if (this.movingImageOverlap == null)
        {
          this.movingImageOverlap = new Image2d();
        }
        return this.movingImageOverlap;
      }

      set
      {
        this.movingImageOverlap = value;
      }
    }
    private Image2d correlatedImage;
    public Image2d CorrelatedImage
    {
      get
      {
        if (this.correlatedImage == null)
        {
          this.correlatedImage = new Image2d();
        }
        return this.correlatedImage;
      }

      set
      {
        this.correlatedImage = value;
      }
    }

    /// <summary>
    /// Reads the fields rather than the properties, so disposing never allocates images that were
    /// never used. Each image is disposed once per call, and the fields are not set to null
    /// afterwards.
    /// </summary>
    public void Dispose()
    {
      if (this.fixedImage != null)
      {
        this.fixedImage.Dispose();
      }
      if (this.movingImage != null)
      {
        this.movingImage.Dispose();
      }
      if (this.fixedImageCore != null)
      {
        this.fixedImageCore.Dispose();
      }
      if (this.movingImageCore != null)
      {
        this.movingImageCore.Dispose();
      }
      if (this.fixedImageCoreSobel != null)
      {
        this.fixedImageCoreSobel.Dispose();
      }
      if (this.movingImageCoreSobel != null)
      {
        this.movingImageCoreSobel.Dispose();
      }
      if (this.fixedImageFFT != null)
      {
        this.fixedImageFFT.Dispose();
      }
      if (this.movingImageFFT != null)
      {
        this.movingImageFFT.Dispose();
      }
      if (this.fixedImageOverlap != null)
      {
        this.fixedImageOverlap.Dispose();
      }
      if (this.movingImageOverlap != null)
      {
        this.movingImageOverlap.Dispose();
      }
      if (this.correlatedImage != null)
      {
        this.correlatedImage.Dispose();
      }
    }

  }
}
